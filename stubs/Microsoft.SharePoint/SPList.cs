// Stands in for SharePoint (Microsoft.SharePoint): lists with their items, files, forms, content types,
// fields, views, event receivers, permissions and workflow associations, in memory.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Microsoft.SharePoint.Workflow;

namespace Microsoft.SharePoint
{
    public class SPList
    {
        bool uniquePermissions;
        readonly SPRoleAssignmentCollection ownAssignments = new SPRoleAssignmentCollection();
        internal readonly SPListTemplateType BaseTemplate;
        internal readonly List<SPField> Fields = new List<SPField>();

        internal SPList(SPWeb web, string title, SPListTemplateType template)
        {
            ParentWeb = web;
            Title = title;
            BaseTemplate = template;
            RootFolder = new SPFolder(web, template == SPListTemplateType.WebPartCatalog ? "_catalogs/wp" : "Lists/" + title);
            Forms.Add(PAGETYPE.PAGE_DISPLAYFORM, RootFolder, "DispForm.aspx");
            Forms.Add(PAGETYPE.PAGE_EDITFORM, RootFolder, "EditForm.aspx");
            Forms.Add(PAGETYPE.PAGE_NEWFORM, RootFolder, "NewForm.aspx");
            Items = new SPListItemCollection(this);
            ContentTypes = new SPContentTypeCollection(this);
            string[] ct = template == SPListTemplateType.Tasks ? new[] { "Task", "0x0108" }
                : template == SPListTemplateType.WorkflowHistory ? new[] { "Workflow History", "0x0109" }
                : template == SPListTemplateType.WebPartCatalog ? new[] { "Web Part", "0x0101" } : new[] { "Item", "0x01" };
            ContentTypes.Add(new SPContentType(ct[0], new SPContentTypeId(ct[1]), null));
        }

        public Guid ID { get; } = Guid.NewGuid();
        public string Title { get; set; }
        public bool AllowDeletion { get; set; } = true;
        public bool Hidden { get; set; }
        public SPWeb ParentWeb { get; }
        public SPFolder RootFolder { get; }
        public SPFormCollection Forms { get; } = new SPFormCollection();
        public SPContentTypeCollection ContentTypes { get; }
        public SPViewCollection Views { get; } = new SPViewCollection();
        public SPEventReceiverDefinitionCollection EventReceivers { get; } = new SPEventReceiverDefinitionCollection();
        public SPListItemCollection Items { get; }
        public int ItemCount => Items.Count;
        public SPWorkflowAssociationCollection WorkflowAssociations { get; } = new SPWorkflowAssociationCollection();
        /// <summary>
        /// Always AllItems.aspx under the root folder in this stub, while SharePoint returns the
        /// URL of the list's actual default view.
        /// </summary>
        public string DefaultViewUrl => RootFolder.ServerRelativeUrl + "/AllItems.aspx";
        public SPRoleAssignmentCollection RoleAssignments => uniquePermissions ? ownAssignments : ParentWeb.RoleAssignments;

        // Settings live in this shared object, so there is nothing more to save.
        public void Update() { }

        public void Delete()
        {
            if (!AllowDeletion) throw new SPException("The list " + Title + " cannot be deleted.");
            ParentWeb.Lists.L.Remove(this);
        }

        /// <summary>
        /// clearSubscopes is ignored in this stub, unlike SharePoint, where true makes objects
        /// below the list with unique permissions inherit again.
        /// </summary>
        public void BreakRoleInheritance(bool copyRoleAssignments, bool clearSubscopes)
        {
            if (uniquePermissions) return;
            if (copyRoleAssignments) ownAssignments.L.AddRange(ParentWeb.RoleAssignments.L.Select(a => a.Copy()));
            uniquePermissions = true;
        }

        public bool DoesUserHavePermissions(SPUser user, SPBasePermissions permissionMask) => RoleAssignments.Grants(user, permissionMask);
    }

    public class SPListCollection : SPBaseCollection<SPList>
    {
        readonly SPWeb web;
        internal SPListCollection(SPWeb web) { this.web = web; }

        public SPList this[Guid uniqueID] => L.FirstOrDefault(l => l.ID == uniqueID) ?? throw new SPException("No list with id " + uniqueID);
        public SPList this[string strListName] => TryGetList(strListName) ?? throw new ArgumentException("No list titled " + strListName);
        public SPList TryGetList(string listTitle) => L.FirstOrDefault(l => string.Equals(l.Title, listTitle, StringComparison.OrdinalIgnoreCase));

        public Guid Add(string title, string description, SPListTemplateType templateType)
        {
            if (TryGetList(title) != null) throw new SPException("A list titled " + title + " already exists.");
            SPList list = new SPList(web, title, templateType);
            L.Add(list);
            return list.ID;
        }
    }

    public class SPListItem
    {
        internal SPListItem(SPList list, int id, string name, byte[] content)
        {
            ParentList = list;
            ID = id;
            Name = name;
            File = new SPFile(content);
            ContentType = list.ContentTypes.Count > 0 ? list.ContentTypes[0] : null;
        }

        internal readonly List<SPWorkflowAssociation> RunningWorkflows = new List<SPWorkflowAssociation>();
        public int ID { get; }
        public string Name { get; }
        public SPContentType ContentType { get; }
        public SPList ParentList { get; }
        public SPWeb Web => ParentList.ParentWeb;
        public SPFile File { get; }
        public bool DoesUserHavePermissions(SPUser user, SPBasePermissions permissionMask) => ParentList.DoesUserHavePermissions(user, permissionMask);
    }

    public class SPListItemCollection : SPBaseCollection<SPListItem>
    {
        readonly SPList list;
        int lastId;
        internal SPListItemCollection(SPList list) { this.list = list; }

        // A new item starts every enabled association of its list or content type set to start on create.
        internal SPListItem Add(string name, byte[] content)
        {
            SPListItem item = new SPListItem(list, ++lastId, name, content);
            L.Add(item);
            IEnumerable<SPWorkflowAssociation> associations = list.WorkflowAssociations.L;
            if (item.ContentType != null) associations = associations.Concat(item.ContentType.WorkflowAssociations.L);
            item.RunningWorkflows.AddRange(associations.Where(a => a.Enabled && a.AutoStartCreate));
            return item;
        }

        public void DeleteItemById(int id) => L.Remove(GetItemById(id));
        public SPListItem GetItemById(int id) => L.FirstOrDefault(i => i.ID == id) ?? throw new ArgumentException("Item does not exist: " + id);
    }

    public class SPFile
    {
        byte[] content;
        internal SPFile(byte[] content) { this.content = content ?? new byte[0]; }
        public byte[] OpenBinary() => (byte[])content.Clone();
        public void SaveBinary(byte[] file) { content = (byte[])file.Clone(); }
    }

    public class SPFolder
    {
        readonly string url;
        internal SPFolder(SPWeb web, string url) { this.url = url; ServerRelativeUrl = SPSite.Combine(web.ServerRelativeUrl, url); }
        public string ServerRelativeUrl { get; }
        public override string ToString() => url;
    }

    public class SPForm
    {
        internal SPForm(PAGETYPE type, string url, string serverRelativeUrl) { Type = type; Url = url; ServerRelativeUrl = serverRelativeUrl; }
        internal readonly PAGETYPE Type;
        public string Url { get; }
        public string ServerRelativeUrl { get; }
    }

    public class SPFormCollection : SPBaseCollection<SPForm>
    {
        internal SPFormCollection() { }
        internal void Add(PAGETYPE type, SPFolder folder, string page) =>
            L.Add(new SPForm(type, folder + "/" + page, folder.ServerRelativeUrl + "/" + page));
        public SPForm this[PAGETYPE formType] => L.FirstOrDefault(f => f.Type == formType);
    }

    public sealed class SPContentType
    {
        internal SPContentType(string name, SPContentTypeId id, SPList list) { Name = name; Id = id; ParentList = list; }
        public SPContentTypeId Id { get; }
        public string Name { get; set; }
        public SPUserResource NameResource { get; } = new SPUserResource();
        public SPList ParentList { get; }
        public string DisplayFormUrl { get; set; } = "";
        public string EditFormUrl { get; set; } = "";
        public string NewFormUrl { get; set; } = "";
        public SPWorkflowAssociationCollection WorkflowAssociations { get; } = new SPWorkflowAssociationCollection();
        /// <summary>
        /// Does nothing in this stub, as do the Update methods of fields, views and user resources,
        /// while SharePoint writes such changes to its database.
        /// </summary>
        public void Update() { }
        public void Delete() => ParentList?.ContentTypes.L.Remove(this);
    }

    public struct SPContentTypeId
    {
        readonly string id;
        internal SPContentTypeId(string id) { this.id = id; }
        public override string ToString() => id;
    }

    public class SPContentTypeCollection : SPBaseCollection<SPContentType>
    {
        readonly SPList list;
        internal SPContentTypeCollection(SPList list) { this.list = list; }

        public SPContentType this[int index] => L[index];
        public void Delete(SPContentTypeId id) => L.RemoveAll(c => c.Id.ToString() == id.ToString());

        // The list gets its own child of the content type, as a list content type id: parent + "00" + list id.
        public SPContentType Add(SPContentType contentType)
        {
            SPContentType child = new SPContentType(contentType.Name,
                new SPContentTypeId(contentType.Id + "00" + list.ID.ToString("N").ToUpperInvariant()), list);
            L.Add(child);
            return child;
        }
    }

    public class SPField
    {
        internal SPField(string internalName) { InternalName = internalName; Title = internalName; }
        public string InternalName { get; }
        public string Title { get; set; }
        public SPUserResource TitleResource { get; } = new SPUserResource();
        public virtual void Update() { }
    }

    public class SPUserResource
    {
        internal readonly Dictionary<int, string> Values = new Dictionary<int, string>();
        public void SetValueForUICulture(CultureInfo cultureInfo, string value) { Values[cultureInfo.LCID] = value; }
        public void Update() { }
    }

    public class SPView
    {
        internal SPView(string title) { Title = title; }
        internal readonly Guid ID = Guid.NewGuid();
        internal readonly string Title;
        public SPViewFieldCollection ViewFields { get; } = new SPViewFieldCollection();
        public void Update() { }
    }

    public class SPViewCollection : SPBaseCollection<SPView>
    {
        internal SPViewCollection() { }
        public SPView this[Guid guid] => L.FirstOrDefault(v => v.ID == guid) ?? throw new ArgumentException("No view with id " + guid);
    }

    // Holds the internal names of the view's fields.
    public class SPViewFieldCollection : SPBaseCollection<string>
    {
        internal SPViewFieldCollection() { }
        public void Add(SPField field) { if (!L.Contains(field.InternalName)) L.Add(field.InternalName); }
    }

    public class SPEventReceiverDefinition
    {
        readonly SPEventReceiverDefinitionCollection owner;
        internal SPEventReceiverDefinition(SPEventReceiverDefinitionCollection owner) { this.owner = owner; }
        public string Assembly { get; set; }
        public string Class { get; set; }
        public string Name { get; set; }
        public SPEventReceiverType Type { get; set; }
        public int SequenceNumber { get; set; }
        public SPEventReceiverSynchronization Synchronization { get; set; }
        public void Update() { if (!owner.L.Contains(this)) owner.L.Add(this); }
    }

    public class SPEventReceiverDefinitionCollection : SPBaseCollection<SPEventReceiverDefinition>
    {
        internal SPEventReceiverDefinitionCollection() { }
        public SPEventReceiverDefinition Add() => new SPEventReceiverDefinition(this);
    }
}
