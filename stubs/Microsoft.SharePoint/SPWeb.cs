// Stands in for SharePoint (Microsoft.SharePoint.SPWeb): one shared in-memory object per web,
// still usable after Dispose.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Microsoft.SharePoint.Workflow;

namespace Microsoft.SharePoint
{
    public class SPWeb : IDisposable
    {
        internal SPWeb(SPSite site, string serverRelativeUrl, SPWeb parent)
        {
            Site = site;
            ServerRelativeUrl = serverRelativeUrl;
            // Subwebs share the parent's role definition and role assignment collections by
            // reference, so their permissions are always inherited; SharePoint lets a web break
            // inheritance and keep its own.
            RoleDefinitions = parent?.RoleDefinitions ?? new SPRoleDefinitionCollection();
            RoleAssignments = parent?.RoleAssignments ?? new SPRoleAssignmentCollection();
            Lists = new SPListCollection(this);
        }

        internal readonly string ServerRelativeUrl;
        internal readonly SPRoleAssignmentCollection RoleAssignments;
        internal readonly SPFeatureCollection Features = new SPFeatureCollection();
        internal readonly List<CultureInfo> UICultures = new List<CultureInfo>();

        public Guid ID { get; } = Guid.NewGuid();
        public SPSite Site { get; }
        public string Url => Site.Authority + (ServerRelativeUrl == "/" ? "" : ServerRelativeUrl);
        public bool IsRootWeb => Site.RootWeb == this;
        public SPUser CurrentUser => Site.SignedIn;
        public bool UserIsSiteAdmin => CurrentUser != null && CurrentUser.IsSiteAdmin;
        public bool UserIsWebAdmin => DoesUserHavePermissions(SPBasePermissions.ManageWeb);
        public uint Language { get; internal set; } = 1033;
        public bool IsMultilingual => UICultures.Count > 0;
        public IEnumerable<CultureInfo> SupportedUICultures => UICultures;
        public Hashtable AllProperties { get; } = new Hashtable();
        public bool AllowUnsafeUpdates { get; set; }
        public SPListCollection Lists { get; }
        public SPRoleDefinitionCollection RoleDefinitions { get; }
        public SPWorkflowTemplateCollection WorkflowTemplates { get; } = new SPWorkflowTemplateCollection();

        // The property bag lives in this shared object, so there is nothing more to save.
        public void Update() { }

        public void Dispose() { }

        public SPList GetList(string strUrl)
        {
            string path = strUrl.Contains("://") ? new Uri(strUrl).AbsolutePath : strUrl;
            path = "/" + string.Join("/", path.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries));
            return Lists.L.FirstOrDefault(l => l.RootFolder.ServerRelativeUrl.Equals(path, StringComparison.OrdinalIgnoreCase))
                ?? throw new FileNotFoundException("No list at " + strUrl);
        }

        public bool DoesUserHavePermissions(string login, SPBasePermissions permissionMask)
        {
            Site.Users.TryGetValue(login ?? "", out SPUser user);
            return RoleAssignments.Grants(user, permissionMask);
        }

        public bool DoesUserHavePermissions(SPBasePermissions permissionMask) => RoleAssignments.Grants(CurrentUser, permissionMask);
    }
}
