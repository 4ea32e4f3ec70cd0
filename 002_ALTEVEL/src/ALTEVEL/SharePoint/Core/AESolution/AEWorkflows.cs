/*
 * Finds, checks and creates workflow associations on SharePoint lists and content types, and
 * builds the URL of a workflow's initiation form for a list item. Every lookup matches an
 * association by its BaseId, the id of the template it was created from, and takes the first
 * match. An instance holds the web and a logger named after the solution. The nested Setup class
 * uses both through its parent instance: it creates the hidden task and history lists, then adds
 * associations that point at them, so the lists should be created before associations are added.
 */
namespace ALTEVEL.SharePoint.Core.AESolution
{
    using Microsoft.SharePoint;
    using Microsoft.SharePoint.Utilities;
    using Microsoft.SharePoint.Workflow;
    using System;
    using System.Collections.Generic;
    using System.Diagnostics.CodeAnalysis;
    using System.Web;
    using System.Web.UI;

    /// <summary>
    /// Advanced Workflow Configuration Logic
    /// </summary>
    public class AEWorkflows
    {
        /// <summary>
        /// Type of Workflow Association
        /// </summary>
        public enum WorkflowBasedTypes
        {
            ListBased,
            ContentTypeBased
        }

        /// <summary>
        /// AE USL Logging
        /// </summary>
        protected ALTEVEL.SharePoint.Core.AELog.AEUslLog aeUslLog;

        /// <summary>
        /// Current SPWeb
        /// </summary>
        protected SPWeb currentWeb;

        /// <summary>
        /// AE SharePoint Workflow Handling (Initialize sub classes)
        /// </summary>
        /// <param name="solutionAssemblyName">Current Solution Name</param>
        /// <param name="currentWeb">Current SPWeb</param>
        public AEWorkflows(string solutionAssemblyName, SPWeb currentWeb)
        {
            // Each AEWorkflows builds its own logger instead of taking the shared one from
            // LogSerivce, so its messages go to the area named by solutionAssemblyName.
            this.aeUslLog = new Core.AELog.AEUslLog(solutionAssemblyName);
            this.currentWeb = currentWeb;
        }

        /// <summary>
        /// Despite the parameter name, the id is compared with BaseId, so a template id is
        /// expected. A null list gives false rather than an exception.
        /// </summary>
        public static bool WorkflowIsAssociatedToList(Microsoft.SharePoint.SPList currList, Guid workflowInstanceId)
        {
            if (currList == null)
            {
                return false;
            }

            foreach (SPWorkflowAssociation wfAssoc in currList.WorkflowAssociations)
            {
                if (wfAssoc.BaseId == workflowInstanceId)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Returns the first association whose BaseId equals the id, or null when none matches.
        /// Unlike WorkflowIsAssociatedToList it has no null check on the list.
        /// </summary>
        public static SPWorkflowAssociation GetWorkflowInstanceForAssociatedList(Microsoft.SharePoint.SPList currList, Guid workflowInstanceId)
        {
            SPWorkflowAssociation spWorkflowAssociation = null;

            foreach (SPWorkflowAssociation wfAssoc in currList.WorkflowAssociations)
            {
                if (wfAssoc.BaseId == workflowInstanceId)
                {
                    spWorkflowAssociation = wfAssoc;
                    break;
                }
            }

            return spWorkflowAssociation;
        }

        /// <summary>
        /// Copies the associations into a new List, so adding to or removing from the result leaves
        /// the list's own collection unchanged.
        /// </summary>
        public static List<SPWorkflowAssociation> GetAllAssociatedWorkflowsInList(Microsoft.SharePoint.SPList currList)
        {
            List<SPWorkflowAssociation> workflowAssociations = new List<SPWorkflowAssociation>();

            foreach (SPWorkflowAssociation wfAssoc in currList.WorkflowAssociations)
            {
                workflowAssociations.Add(wfAssoc);
            }

            return workflowAssociations;
        }

        /// <summary>
        /// The same BaseId test as WorkflowIsAssociatedToList, run on the content type's
        /// associations. A null content type gives false.
        /// </summary>
        public static bool WorkflowIsAssociatedToContentType(Microsoft.SharePoint.SPContentType currContentType, Guid workflowBaseId)
        {
            if (currContentType == null)
            {
                return false;
            }

            foreach (SPWorkflowAssociation wfAssoc in currContentType.WorkflowAssociations)
            {
                if (wfAssoc.BaseId == workflowBaseId)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Returns the first association on the content type with a matching BaseId, or null.
        /// </summary>
        public static SPWorkflowAssociation GetWorkflowInstanceForAssociatedContentType(Microsoft.SharePoint.SPContentType currContentType, Guid workflowBaseId)
        {
            SPWorkflowAssociation spWorkflowAssociation = null;

            foreach (SPWorkflowAssociation wfAssoc in currContentType.WorkflowAssociations)
            {
                if (wfAssoc.BaseId == workflowBaseId)
                {
                    spWorkflowAssociation = wfAssoc;
                    break;
                }
            }

            return spWorkflowAssociation;
        }

        /// <summary>
        /// Uses the item's own content type. InitiationFormUrl resolves content-type based
        /// associations this way.
        /// </summary>
        public static SPWorkflowAssociation GetWorkflowInstanceForAssociatedContentType(SPListItem item, Guid workflowBaseId)
        {
            SPWorkflowAssociation spWorkflowAssociation = null;

            foreach (SPWorkflowAssociation wfAssoc in item.ContentType.WorkflowAssociations)
            {
                if (wfAssoc.BaseId == workflowBaseId)
                {
                    spWorkflowAssociation = wfAssoc;
                    break;
                }
            }

            return spWorkflowAssociation;
        }

        public static List<SPWorkflowAssociation> GetAllAssociatedWorkflowsInContentType(SPContentType currContentType)
        {
            List<SPWorkflowAssociation> workflowAssociations = new List<SPWorkflowAssociation>();

            foreach (SPWorkflowAssociation wfAssoc in currContentType.WorkflowAssociations)
            {
                workflowAssociations.Add(wfAssoc);
            }

            return workflowAssociations;
        }

        /// <summary>
        /// Counts the item's active workflows through the workflow manager and logs the count, with
        /// the item ID placed in the method-name slot. For example, item 7 with two workflows logs
        /// "Number of running workflows on item 7 : 2". Any count above zero returns true.
        /// </summary>
        public static bool CheckIfWorklowOnItemIsRunning(string solutionAssemblyName, SPWorkflowManager wfmanager, SPListItem item)
        {
            ALTEVEL.SharePoint.Core.AELog.AEUslLog aeUslLog = new Core.AELog.AEUslLog(solutionAssemblyName);

            int nWorkFlows = wfmanager.GetItemActiveWorkflows(item).Count;
            aeUslLog.WriteInfo(string.Format("Number of running workflows on item {0}", item.ID), nWorkFlows.ToString());

            if (nWorkFlows == 0)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Reads listId, itemId, itemRecurrenceId and Identifier from the request, then loads the
        /// list and the item from the current web. It checks the association according to
        /// workflowBasedOn and fills the association's InstantiationUrl with query parameters. Each
        /// failed check throws ArgumentNullException with a localized message. The recurrence and
        /// Identifier values are URL-encoded before they are inserted.
        /// </summary>
        public string InitiationFormUrl(Page currentPage, WorkflowBasedTypes workflowBasedOn, Guid workflowBaseId, string workflowFormPageName)
        {
            string listGuid = Convert.ToString(currentPage.Request["listId"]);
            int itemID = Convert.ToInt32(currentPage.Request["itemId"]);
            string itemRecurrenceId = HttpUtility.UrlEncode(Convert.ToString(currentPage.Request["itemRecurrenceId"]));
            string commandActionCancel = HttpUtility.UrlEncode(Convert.ToString(currentPage.Request["Identifier"]));

            SPList currentList = this.currentWeb.Lists[new Guid(listGuid)];
            SPListItem currentListItem = currentList.Items.GetItemById(itemID);

            // The association check runs before the lookup. A missing association therefore
            // produces the localized message instead of a null assoc being dereferenced below.
            if (workflowBasedOn == WorkflowBasedTypes.ContentTypeBased)
            {
                if (!(WorkflowIsAssociatedToContentType(currentListItem.ContentType, workflowBaseId)))
                {
                    throw new ArgumentNullException(string.Format(AEStyle.AELocalize.GetLocalizedValuesFromCore("WorkflowHandlerValidationNoWorkflowFormFound")));
                }
            }
            else if (workflowBasedOn == WorkflowBasedTypes.ListBased)
            {
                if (!(WorkflowIsAssociatedToList(currentList, workflowBaseId)))
                {
                    throw new ArgumentNullException(string.Format(AEStyle.AELocalize.GetLocalizedValuesFromCore("WorkflowHandlerValidationNoWorkflowFormFound")));
                }
            }

            SPWorkflowAssociation assoc = null;

            if (workflowBasedOn == WorkflowBasedTypes.ContentTypeBased)
            {
                assoc = GetWorkflowInstanceForAssociatedContentType(currentListItem, workflowBaseId);
            }
            else if (workflowBasedOn == WorkflowBasedTypes.ListBased)
            {
                assoc = GetWorkflowInstanceForAssociatedList(currentList, workflowBaseId);
            }

            // An association without an internal name is reported the same way as a missing form.
            // A disabled association is rejected with its own message.
            if (string.IsNullOrEmpty(assoc.InternalName))
            {
                throw new ArgumentNullException(string.Format(AEStyle.AELocalize.GetLocalizedValuesFromCore("WorkflowHandlerValidationNoWorkflowFormFound")));
            }

            if (!(assoc.Enabled))
            {
                throw new ArgumentNullException(string.Format(AEStyle.AELocalize.GetLocalizedValuesFromCore("WorkflowHandlerValidationInstanceNotEnabled")));
            }

            if (currentList == null)
            {
                throw new ArgumentNullException(string.Format(AEStyle.AELocalize.GetLocalizedValuesFromCore("WorkflowHandlerValidationNoListFound"), currentList.ID));
            }

            if (currentListItem == null)
            {
                throw new ArgumentNullException(string.Format(AEStyle.AELocalize.GetLocalizedValuesFromCore("WorkflowHandlerValidationNoItemFound"), currentList.Title, currentListItem));
            }

            // For example, InstantiationUrl U, list id L, item 5 and association id A give
            // "U?List=L&ID=5&RecurrenceID=..&TemplateID={A}&Command=..". The association id is
            // wrapped in braces.
            string url = string.Format("{0}?List={1}&ID={2}&RecurrenceID={3}&TemplateID={4}&Command={5}", assoc.InstantiationUrl, currentList.ID, itemID, itemRecurrenceId, "{" + assoc.Id + "}", commandActionCancel);
            // Drops the first nine characters of the formatted string, which all come from the
            // start of InstantiationUrl, so the returned URL begins after them.
            url = url.Remove(0, 9);

            // pass isdlg parameter when IsDlg is 1
            foreach (string qsParam in currentPage.Page.Request.QueryString.AllKeys)
            {
                // Every query key that contains "isdlg" in any letter case and has the value 1
                // appends "&IsDlg=1", once for each such key. The form then opens in dialog mode
                // when the calling page did.
                if (qsParam.ToLower().Contains("isdlg") && currentPage.Request.QueryString[qsParam] == @"1")
                {
                    url += "&IsDlg=1";
                }
            }

            return url;
        }

        /// <summary>
        /// Enable a workflow
        /// </summary>
        /// <param name="contentType"></param>
        /// <param name="workflowBaseId"></param>
        public static void EnableWorkflow(SPContentType contentType, Guid workflowBaseId)
        {
            foreach (SPWorkflowAssociation singleAssociation in contentType.WorkflowAssociations)
            {
                // Compares the BaseId as a string prefix. Both sides are Guids formatted the same
                // way and of equal length, so the test only passes for an equal id.
                if (singleAssociation.BaseId.ToString().StartsWith(workflowBaseId.ToString()))
                {
                    // The change is saved through the content type's association collection. The
                    // loop stops after the first match, so only one association is enabled.
                    singleAssociation.Enabled = true;
                    contentType.WorkflowAssociations.Update(singleAssociation);
                    break;
                }
            }
        }

        /// <summary>
        /// Creates the hidden task and history lists named at construction, and binds workflow
        /// templates to lists or content types with those lists. It reaches currentWeb and aeUslLog
        /// through the AEWorkflows it was given. As a nested class it may read them even though
        /// they are protected.
        /// </summary>
        public class Setup
        {
            protected AEWorkflows aeWorkflows;
            protected string listNameWorkflowTasks;
            protected string listNameWorkflowHistorie;

            public Setup(AEWorkflows aeWorkflows, string listNameWorkflowTasks, string listNameWorkflowHistorie)
            {
                this.aeWorkflows = aeWorkflows;
                this.listNameWorkflowTasks = listNameWorkflowTasks;
                this.listNameWorkflowHistorie = listNameWorkflowHistorie;
            }

            /// <summary>
            /// Create Internal List "Workflow Task" for current web
            /// </summary>
            public void CreateWorkflowListTask()
            {
                string listDescription = "Internal list for workflow tasks";

                // The list is only created when no list with that title exists, so repeated calls
                // leave an existing list untouched. After Add, the list is fetched again by name
                // to set its Title, hide it and save it.
                if (this.aeWorkflows.currentWeb.Lists.TryGetList(listNameWorkflowTasks) == null)
                {
                    this.aeWorkflows.aeUslLog.WriteInfo("Workflow Task not existing", string.Format("Creating list: {0}", this.listNameWorkflowTasks));
                    this.aeWorkflows.currentWeb.Lists.Add(listNameWorkflowTasks, listDescription, Microsoft.SharePoint.SPListTemplateType.Tasks);

                    SPList newListWorkflowTask = this.aeWorkflows.currentWeb.Lists[listNameWorkflowTasks];
                    newListWorkflowTask.Title = listNameWorkflowTasks;
                    newListWorkflowTask.Hidden = true;
                    newListWorkflowTask.Update();
                }
            }

            /// <summary>
            /// Create Internal List "Workflow History" for current web
            /// </summary>
            public void CreateWorkflowListHistory()
            {
                string listDescription = "Internal list for workflow history logs";

                // Same pattern as CreateWorkflowListTask, but using the workflow history template.
                if (this.aeWorkflows.currentWeb.Lists.TryGetList(listNameWorkflowHistorie) == null)
                {
                    this.aeWorkflows.aeUslLog.WriteInfo("Workflow History not existing", string.Format("Creating list: {0}", listNameWorkflowHistorie));
                    this.aeWorkflows.currentWeb.Lists.Add(listNameWorkflowHistorie, listDescription, Microsoft.SharePoint.SPListTemplateType.WorkflowHistory);

                    SPList newListWorkflowHistory = this.aeWorkflows.currentWeb.Lists[listNameWorkflowHistorie];
                    newListWorkflowHistory.Title = listNameWorkflowHistorie;
                    newListWorkflowHistory.Hidden = true;
                    newListWorkflowHistory.Update();
                }
            }

            /// <summary>
            /// Add Workflow Assiciation to List
            /// </summary>
            /// <param name="workflowInstanceId">GUID Workflow Instance</param>
            /// <param name="listBindToWorkflow">List to bind the Workflow to</param>
            public void AddWorkflowAssociationToList(Guid workflowInstanceId, SPList listBindToWorkflow)
            {
                this.aeWorkflows.aeUslLog.WriteInfo("Add Workflow Association to list if not exists", string.Format("Web: {0} | WorkflowInstance: {1} | List: {2}", this.aeWorkflows.currentWeb.Url, workflowInstanceId, listBindToWorkflow.DefaultViewUrl));

                // The template is looked up in the web by the given id. The check below compares
                // the same id with BaseId, so an existing binding of that template makes the call
                // do nothing.
                SPWorkflowTemplate spWorkflowTemplate = this.aeWorkflows.currentWeb.WorkflowTemplates[workflowInstanceId];

                if (AEWorkflows.WorkflowIsAssociatedToList(listBindToWorkflow, workflowInstanceId))
                {
                    return;
                }

                // The task and history lists are fetched with TryGetList. If the two Create
                // methods have not run, null is passed for them.
                SPWorkflowAssociation newListWorkflowAssociation = SPWorkflowAssociation.CreateListAssociation(spWorkflowTemplate, spWorkflowTemplate.Name, this.aeWorkflows.currentWeb.Lists.TryGetList(this.listNameWorkflowTasks), this.aeWorkflows.currentWeb.Lists.TryGetList(this.listNameWorkflowHistorie));

                // Manual start and automatic start on create and on change are all switched off.
                newListWorkflowAssociation.AllowManual = false;
                newListWorkflowAssociation.AutoStartChange = false;
                newListWorkflowAssociation.AutoStartCreate = false;

                listBindToWorkflow.WorkflowAssociations.Add(newListWorkflowAssociation);
            }

            /// <summary>
            /// Add Workflow Association to content type (i.e. Project)
            /// </summary>
            /// <param name="workflowInstanceId">GUID Workflow Instance</param>
            /// <param name="contentTypeBindToWorkflow">Content type to bind the Workflow to</param>
            public void AddWorkflowAssociationContentType(Guid workflowInstanceId, SPContentType contentTypeBindToWorkflow)
            {
                this.aeWorkflows.aeUslLog.WriteInfo("Add Workflow Association to content type if not exists", string.Format("Web: {0} | WorkflowInstance: {1} | Content Type: {2}", this.aeWorkflows.currentWeb.Url, workflowInstanceId, contentTypeBindToWorkflow.Name));

                SPWorkflowTemplate spWorkflowTemplate = this.aeWorkflows.currentWeb.WorkflowTemplates[workflowInstanceId];

                if (AEWorkflows.WorkflowIsAssociatedToContentType(contentTypeBindToWorkflow, workflowInstanceId))
                {
                    return;
                }

                // Unlike the list variant, this reads the task and history lists through the list
                // indexer, so both must already exist.
                SPWorkflowAssociation newListWorkflowAssociation = SPWorkflowAssociation.CreateListContentTypeAssociation(spWorkflowTemplate, spWorkflowTemplate.Name, this.aeWorkflows.currentWeb.Lists[this.listNameWorkflowTasks], this.aeWorkflows.currentWeb.Lists[this.listNameWorkflowHistorie]);

                newListWorkflowAssociation.AllowManual = false;
                newListWorkflowAssociation.AutoStartChange = false;
                newListWorkflowAssociation.AutoStartCreate = false;

                contentTypeBindToWorkflow.WorkflowAssociations.Add(newListWorkflowAssociation);
            }
        }
    }
}
