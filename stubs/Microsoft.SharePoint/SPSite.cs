// Stands in for SharePoint (Microsoft.SharePoint): request context, site collections, users, roles,
// features and security, all held in memory in SPFarm.Local (one farm per AppDomain).
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Web;
using System.Web.Configuration;
using Microsoft.SharePoint.Administration;

namespace Microsoft.SharePoint
{
    public enum PAGETYPE { PAGE_DISPLAYFORM, PAGE_EDITFORM, PAGE_NEWFORM, PAGE_DISPLAYFORMDIALOG, PAGE_EDITFORMDIALOG, PAGE_NEWFORMDIALOG, PAGE_DIALOGVIEW }

    [Flags]
    public enum SPBasePermissions : ulong
    {
        EmptyMask = 0, ViewListItems = 0x1, AddListItems = 0x2, EditListItems = 0x4, DeleteListItems = 0x8, OpenItems = 0x20,
        ManageLists = 0x800, ViewPages = 0x20000, ManageWeb = 0x40000000, FullMask = 0x7FFFFFFFFFFFFFFF
    }

    public enum SPRoleType { None, Guest, Reader, Contributor, WebDesigner, Administrator, Editor }
    public enum SPEventReceiverType { ItemAdding = 1, ItemUpdating = 2, ItemDeleting = 3, ItemAdded = 10001, ItemUpdated = 10002, ItemDeleted = 10003 }
    public enum SPEventReceiverSynchronization { Default, Synchronous, Asynchronous }
    public enum SPListTemplateType { GenericList = 100, Tasks = 107, WebPartCatalog = 113, WorkflowHistory = 140 }

    /// <summary>List-backed base of the stand-in collections.</summary>
    public abstract class SPBaseCollection<T> : IEnumerable<T>
    {
        internal readonly List<T> L = new List<T>();
        public int Count => L.Count;
        public IEnumerator<T> GetEnumerator() => L.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => L.GetEnumerator();
    }

    public sealed class SPContext
    {
        SPContext() { }

        public SPSite Site { get; private set; }
        public SPWeb Web { get; private set; }
        public bool IsPopUI { get; private set; }

        public static SPContext Current => GetContext(HttpContext.Current);

        // The site collection holding the request path, the web at that path; cached per request.
        public static SPContext GetContext(HttpContext context)
        {
            if (context == null) return null;
            if (context.Items[typeof(SPContext)] is SPContext c) return c;
            string path = context.Request.Path;
            SPSite site = SPFarm.Local.FindSite(path);
            if (site == null) return null;
            c = new SPContext { Site = new SPSite(site, site.FindWeb(path)), IsPopUI = context.Request.QueryString["IsDlg"] == "1" };
            c.Web = c.Site.OpenWeb();
            context.Items[typeof(SPContext)] = c;
            return c;
        }
    }

    public class SPSite : IDisposable
    {
        // Root is the site collection itself; other SPSite objects are handles opened at a web.
        internal readonly SPSite Root;
        readonly SPWeb opened;
        internal string Authority, Path;
        internal readonly List<SPWeb> Webs = new List<SPWeb>();
        internal readonly Dictionary<string, SPUser> Users = new Dictionary<string, SPUser>(StringComparer.OrdinalIgnoreCase);
        internal SPUser SignedIn;
        readonly SPFeatureCollection features = new SPFeatureCollection();

        SPSite(Uri url)
        {
            Root = this;
            Authority = url.GetLeftPart(UriPartial.Authority);
            Path = "/" + url.AbsolutePath.Trim('/');
            opened = new SPWeb(this, Path, null);
            Webs.Add(opened);
            opened.Lists.L.Add(new SPList(opened, "Web Part Gallery", SPListTemplateType.WebPartCatalog) { AllowDeletion = false });
        }

        internal SPSite(SPSite root, SPWeb web) { Root = root; opened = web; }

        public SPSite(string requestUrl)
        {
            string path = new Uri(requestUrl).AbsolutePath;
            Root = SPFarm.Local.FindSite(path) ?? throw new FileNotFoundException("No site collection at " + requestUrl);
            opened = Root.FindWeb(path);
        }

        internal static SPSite Create(string url) => new SPSite(new Uri(url));

        public SPWeb RootWeb => Root.Webs[0];
        public SPWeb OpenWeb() => opened;
        public string ServerRelativeUrl => Root.Path;
        public string Url => Root.Authority + (Root.Path == "/" ? "" : Root.Path);
        public SPFeatureCollection Features => Root.features;
        public string MakeFullUrl(string strUrl) => strUrl.Contains("://") ? strUrl : Root.Authority + strUrl;

        /// <summary>
        /// Only the Web Part Gallery is created with a site collection, so asking for any other
        /// catalog type throws here, where a SharePoint site collection has several catalogs.
        /// </summary>
        public SPList GetCatalog(SPListTemplateType typeCatalog) =>
            RootWeb.Lists.L.FirstOrDefault(l => l.BaseTemplate == typeCatalog) ?? throw new SPException("No catalog of type " + typeCatalog);

        /// <summary>
        /// Does nothing, so the handle stays usable afterwards; SharePoint's SPSite.Dispose
        /// releases the unmanaged resources behind the object.
        /// </summary>
        public void Dispose() { }

        internal SPWeb FindWeb(string path) =>
            Root.Webs.Where(w => Holds(w.ServerRelativeUrl, path)).OrderByDescending(w => w.ServerRelativeUrl.Length).First();

        internal static bool Holds(string root, string path) =>
            root == "/" || path.Equals(root, StringComparison.OrdinalIgnoreCase) || path.StartsWith(root + "/", StringComparison.OrdinalIgnoreCase);

        internal static string Combine(string a, string b) => a.TrimEnd('/') + "/" + b.TrimStart('/');
    }

    public abstract class SPPrincipal
    {
        internal SPPrincipal(string name) { Name = name; }
        internal string Name;
    }

    public sealed class SPUser : SPPrincipal
    {
        internal SPUser(string login) : base(login) { }
        public string LoginName => Name;
        public bool IsSiteAdmin { get; internal set; }
    }

    public sealed class SPGroup : SPPrincipal
    {
        internal SPGroup(string name) : base(name) { }
        internal readonly List<SPUser> Members = new List<SPUser>();
    }

    public sealed class SPRoleDefinition
    {
        internal SPRoleDefinition(string name, SPRoleType type, SPBasePermissions permissions) { Name = name; Type = type; Permissions = permissions; }
        public string Name { get; }
        internal SPRoleType Type;
        internal SPBasePermissions Permissions;
    }

    public class SPRoleDefinitionCollection : SPBaseCollection<SPRoleDefinition>
    {
        internal SPRoleDefinitionCollection()
        {
            // These masks use only the few permissions this enum defines, so every role but Full
            // Control holds far fewer rights than SharePoint's default role definitions of the
            // same names.
            const SPBasePermissions read = SPBasePermissions.ViewListItems | SPBasePermissions.OpenItems | SPBasePermissions.ViewPages;
            const SPBasePermissions contribute = read | SPBasePermissions.AddListItems | SPBasePermissions.EditListItems | SPBasePermissions.DeleteListItems;
            L.Add(new SPRoleDefinition("Full Control", SPRoleType.Administrator, SPBasePermissions.FullMask));
            L.Add(new SPRoleDefinition("Design", SPRoleType.WebDesigner, contribute | SPBasePermissions.ManageLists));
            L.Add(new SPRoleDefinition("Edit", SPRoleType.Editor, contribute | SPBasePermissions.ManageLists));
            L.Add(new SPRoleDefinition("Contribute", SPRoleType.Contributor, contribute));
            L.Add(new SPRoleDefinition("Read", SPRoleType.Reader, read));
            L.Add(new SPRoleDefinition("Limited Access", SPRoleType.Guest, SPBasePermissions.ViewPages));
        }

        public SPRoleDefinition GetByType(SPRoleType roleType) =>
            L.FirstOrDefault(d => d.Type == roleType) ?? throw new SPException("No role definition of type " + roleType);

        public SPRoleDefinition this[string name] =>
            L.FirstOrDefault(d => d.Name == name) ?? throw new SPException("No role definition named " + name);
    }

    public class SPRoleDefinitionBindingCollection : SPBaseCollection<SPRoleDefinition>
    {
        internal SPRoleDefinitionBindingCollection() { }
        public void Add(SPRoleDefinition roleDefinition) => L.Add(roleDefinition);
    }

    public sealed class SPRoleAssignment
    {
        public SPRoleAssignment(SPPrincipal principal) { Member = principal; }
        internal readonly SPPrincipal Member;
        public SPRoleDefinitionBindingCollection RoleDefinitionBindings { get; } = new SPRoleDefinitionBindingCollection();

        internal SPRoleAssignment Copy()
        {
            SPRoleAssignment copy = new SPRoleAssignment(Member);
            copy.RoleDefinitionBindings.L.AddRange(RoleDefinitionBindings.L);
            return copy;
        }
    }

    public class SPRoleAssignmentCollection : SPBaseCollection<SPRoleAssignment>
    {
        internal SPRoleAssignmentCollection() { }
        public void Add(SPRoleAssignment roleAssignment) => L.Add(roleAssignment);
        public void Remove(SPPrincipal member) => L.RemoveAll(a => a.Member == member);

        // The user's permissions: all of them for a site admin, else those bound to the user or their groups.
        internal bool Grants(SPUser user, SPBasePermissions mask)
        {
            if (user == null) return false;
            if (user.IsSiteAdmin) return true;
            SPBasePermissions held = SPBasePermissions.EmptyMask;
            foreach (SPRoleAssignment a in L)
                if (a.Member == user || (a.Member is SPGroup g && g.Members.Contains(user)))
                    foreach (SPRoleDefinition d in a.RoleDefinitionBindings.L) held |= d.Permissions;
            return (held & mask) == mask;
        }
    }

    public class SPFeature
    {
        internal SPFeature(Guid id, object parent, SPFeatureDefinition definition) { Id = id; Parent = parent; Definition = definition; }
        internal readonly Guid Id;
        public object Parent { get; }
        public SPFeatureDefinition Definition { get; }
    }

    public class SPFeatureCollection : SPBaseCollection<SPFeature>
    {
        internal SPFeatureCollection() { }
        public SPFeature this[Guid featureId] => L.FirstOrDefault(f => f.Id == featureId);
    }

    public abstract class SPFeatureReceiver
    {
        public virtual void FeatureActivated(SPFeatureReceiverProperties properties) { }
        public virtual void FeatureDeactivating(SPFeatureReceiverProperties properties) { }
        public virtual void FeatureInstalled(SPFeatureReceiverProperties properties) { }
        public virtual void FeatureUninstalling(SPFeatureReceiverProperties properties) { }
        public virtual void FeatureUpgrading(SPFeatureReceiverProperties properties, string upgradeActionName, IDictionary<string, string> parameters) { }
    }

    public sealed class SPFeatureReceiverProperties
    {
        internal SPFeatureReceiverProperties(SPFeature feature) { Feature = feature; }
        public SPFeature Feature { get; }
        public SPFeatureDefinition Definition => Feature.Definition;
    }

    public class SPItemEventReceiver
    {
        [ThreadStatic] static bool firingDisabled;

        protected bool EventFiringEnabled
        {
            get { return !firingDisabled; }
            set { firingDisabled = !value; }
        }
    }

    public class SPException : Exception
    {
        public SPException(string message) : base(message) { }
    }

    public static class SPSecurity
    {
        public delegate void CodeToRunElevated();

        public static AuthenticationMode AuthenticationMode
        {
            get
            {
                try { return ((AuthenticationSection)WebConfigurationManager.GetSection("system.web/authentication")).Mode; }
                catch (Exception) { return AuthenticationMode.Windows; }
            }
        }

        /// <summary>
        /// Runs the delegate on the caller's own identity with nothing changed, unlike SharePoint,
        /// which runs it as the application pool account.
        /// </summary>
        public static void RunWithElevatedPrivileges(CodeToRunElevated secureCode) => secureCode();
    }
}

namespace Microsoft.SharePoint.Security
{
    // Placeholder so that the namespace exists.
    [AttributeUsage(AttributeTargets.All)]
    public sealed class SharePointPermissionAttribute : Attribute { }
}
