// Stands in for SharePoint (Microsoft.SharePoint.Workflow): workflow templates and associations in memory.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Microsoft.SharePoint.Workflow
{
    public sealed class SPWorkflowAssociation
    {
        SPWorkflowAssociation(SPWorkflowTemplate template, string name)
        {
            BaseId = template.Id;
            InternalName = name;
            InstantiationUrl = template.InstantiationUrl;
        }

        public Guid BaseId { get; }
        public Guid Id { get; } = Guid.NewGuid();
        public string InternalName { get; }
        public string InstantiationUrl { get; }
        public bool Enabled { get; set; } = true;
        public bool AllowManual { get; set; }
        public bool AutoStartChange { get; set; }
        public bool AutoStartCreate { get; set; }

        /// <summary>
        /// The task and history lists are ignored, so the association keeps no link to them, unlike
        /// SharePoint, which records both on the association.
        /// </summary>
        public static SPWorkflowAssociation CreateListAssociation(SPWorkflowTemplate baseTemplate, string name, SPList taskList, SPList historyList) =>
            new SPWorkflowAssociation(baseTemplate, name);

        public static SPWorkflowAssociation CreateListContentTypeAssociation(SPWorkflowTemplate baseTemplate, string name, SPList taskList, SPList historyList) =>
            new SPWorkflowAssociation(baseTemplate, name);
    }

    public class SPWorkflowAssociationCollection : SPBaseCollection<SPWorkflowAssociation>
    {
        internal SPWorkflowAssociationCollection() { }

        public SPWorkflowAssociation Add(SPWorkflowAssociation workflowAssociation)
        {
            L.Add(workflowAssociation);
            return workflowAssociation;
        }

        // Associations keep their settings in memory; only one of this collection can be updated.
        public void Update(SPWorkflowAssociation workflowAssociation)
        {
            if (!L.Contains(workflowAssociation)) throw new ArgumentException("The association is not in this collection.");
        }
    }

    public class SPWorkflowTemplate
    {
        internal SPWorkflowTemplate(Guid id, string name, string instantiationUrl) { Id = id; Name = name; InstantiationUrl = instantiationUrl; }
        internal readonly Guid Id;
        internal readonly string InstantiationUrl;
        public string Name { get; }
    }

    public class SPWorkflowTemplateCollection : SPBaseCollection<SPWorkflowTemplate>
    {
        internal SPWorkflowTemplateCollection() { }
        public SPWorkflowTemplate this[Guid templateId] => L.FirstOrDefault(t => t.Id == templateId);
    }

    public class SPWorkflowManager
    {
        /// <summary>
        /// Returns the item's running associations, whereas SharePoint's collection holds
        /// SPWorkflow instances.
        /// </summary>
        public SPWorkflowCollection GetItemActiveWorkflows(SPListItem item) => new SPWorkflowCollection(item.RunningWorkflows);
    }

    // The associations whose workflows run on an item.
    public class SPWorkflowCollection : SPBaseCollection<SPWorkflowAssociation>
    {
        internal SPWorkflowCollection(IEnumerable<SPWorkflowAssociation> running) { L.AddRange(running); }
    }
}
