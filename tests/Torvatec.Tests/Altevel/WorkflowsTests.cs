/*
 * Exercises AEWorkflows on a web that has one workflow template. The Setup helper creates hidden
 * task and history lists and associates the template with a list or a content type. Static lookups
 * then find those associations and tell whether a workflow runs on an item. InitiationFormUrl
 * builds the link to the initiation form from the current request's query. The constructor gives
 * each test a fresh template ID and a new Docs list.
 */
using System;
using System.Linq;
using ALTEVEL.SharePoint.Core.AESolution;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Workflow;
using Xunit;
using Based = ALTEVEL.SharePoint.Core.AESolution.AEWorkflows.WorkflowBasedTypes;

namespace Torvatec.Tests.Altevel
{
    public class WorkflowsTests : AltevelTest
    {
        /// <summary>
        /// Each test gets a new ID, because xUnit creates a new class instance for every test, so
        /// no association carries over from another test.
        /// </summary>
        readonly Guid approval = Guid.NewGuid();
        readonly SPList docs;

        public WorkflowsTests()
        {
            // The template's initiation form is IniWrkflIP.aspx, and that page name begins the URL
            // that InitiationFormUrl returns.
            SPStandIn.AddWorkflowTemplate(Web, approval, "Approval", "_layouts/IniWrkflIP.aspx");
            docs = NewList(Web, "Docs");
        }

        /// <summary>
        /// Each call builds a new AEWorkflows and Setup on Web, using the same task and history
        /// list names.
        /// </summary>
        AEWorkflows.Setup Setup() => new AEWorkflows.Setup(new AEWorkflows(Asm, Web), "WfTasks", "WfHistory");

        [Fact]
        public void ASolutionSetsUpItsWorkflowOnce_AndFindsItsAssociations()
        {
            SPContentType item = docs.ContentTypes[0];

            // Setup runs twice, yet Single() finds one association on each target and only one
            // "not existing" message per list, so the second pass adds nothing.
            for (int i = 0; i < 2; i++)
            {
                AEWorkflows.Setup setup = Setup();
                setup.CreateWorkflowListTask();
                setup.CreateWorkflowListHistory();
                setup.AddWorkflowAssociationToList(approval, docs);
                setup.AddWorkflowAssociationContentType(approval, item);
            }

            Assert.True(Web.Lists["WfTasks"].Hidden && Web.Lists["WfHistory"].Hidden);
            SPWorkflowAssociation onList = AEWorkflows.GetAllAssociatedWorkflowsInList(docs).Single(), onType = AEWorkflows.GetAllAssociatedWorkflowsInContentType(item).Single();
            // The association is created with manual start and both auto-starts turned off.
            Assert.Equal(("Approval", false, false, false), (onList.InternalName, onList.AllowManual, onList.AutoStartCreate, onList.AutoStartChange));
            Assert.True(AEWorkflows.WorkflowIsAssociatedToList(docs, approval));
            Assert.True(AEWorkflows.WorkflowIsAssociatedToContentType(item, approval));
            Assert.False(AEWorkflows.WorkflowIsAssociatedToList(docs, Guid.NewGuid()));
            // The lookups return the same association object that the list holds, not a copy.
            Assert.Same(onList, AEWorkflows.GetWorkflowInstanceForAssociatedList(docs, approval));
            Assert.Same(onType, AEWorkflows.GetWorkflowInstanceForAssociatedContentType(item, approval));
            SPListItem file = SPStandIn.AddFile(docs, "a.txt", null);
            // An item's lookup goes through the item's content type, so it finds the content type
            // association.
            Assert.Same(onType, AEWorkflows.GetWorkflowInstanceForAssociatedContentType(file, approval));
            // No auto-start is enabled, so no workflow is running on the new file.
            Assert.False(AEWorkflows.CheckIfWorklowOnItemIsRunning(Asm, new SPWorkflowManager(), file));
            Assert.Equal(new[] { "Workflow Task not existing : Creating list: WfTasks", "Workflow History not existing : Creating list: WfHistory" },
                Messages().Where(m => m.Contains("not existing")));
        }

        [Fact]
        public void EnableWorkflow_EnablesTheContentTypeAssociation_WhichThenRunsOnNewItems()
        {
            SPContentType item = docs.ContentTypes[0];
            AEWorkflows.Setup setup = Setup();
            setup.CreateWorkflowListTask();
            setup.CreateWorkflowListHistory();
            setup.AddWorkflowAssociationContentType(approval, item);
            SPWorkflowAssociation association = item.WorkflowAssociations.Single();
            association.Enabled = false;
            // The association is disabled but set to start on create, and the first file is added
            // while it is still disabled.
            association.AutoStartCreate = true;
            SPListItem before = SPStandIn.AddFile(docs, "a.txt", null);

            AEWorkflows.EnableWorkflow(item, approval);

            Assert.True(association.Enabled);
            // The file added before enabling has no running workflow. A file added after
            // EnableWorkflow starts one.
            Assert.False(AEWorkflows.CheckIfWorklowOnItemIsRunning(Asm, new SPWorkflowManager(), before));
            Assert.True(AEWorkflows.CheckIfWorklowOnItemIsRunning(Asm, new SPWorkflowManager(), SPStandIn.AddFile(docs, "b.txt", null)));
        }

        /// <summary>
        /// Trace for the first file (ID 1): List is taken from listId, ID from itemId, RecurrenceID
        /// is empty, TemplateID is the association ID in braces, Command is the value of
        /// Identifier, and IsDlg=1 is copied from the query.
        /// </summary>
        [Theory]
        [InlineData(Based.ListBased)]
        [InlineData(Based.ContentTypeBased)]
        public void InitiationFormUrl_IsBuiltFromTheAssociation_PassingIsDlgOn(Based basedOn)
        {
            AEWorkflows.Setup setup = Setup();
            setup.CreateWorkflowListTask();
            setup.CreateWorkflowListHistory();
            setup.AddWorkflowAssociationToList(approval, docs);
            setup.AddWorkflowAssociationContentType(approval, docs.ContentTypes[0]);
            SPListItem file = SPStandIn.AddFile(docs, "a.txt", null);
            SPWorkflowAssociation association = (basedOn == Based.ListBased ? docs.WorkflowAssociations : docs.ContentTypes[0].WorkflowAssociations).Single();
            var page = Open("http://127.0.0.1/_layouts/Start.aspx?listId=" + docs.ID + "&itemId=" + file.ID + "&Identifier=Cancel&IsDlg=1");

            string url = new AEWorkflows(Asm, Web).InitiationFormUrl(page, basedOn, approval, "Start.aspx");

            Assert.Equal("IniWrkflIP.aspx?List=" + docs.ID + "&ID=1&RecurrenceID=&TemplateID={" + association.Id + "}&Command=Cancel&IsDlg=1", url);
        }

        /// <summary>
        /// Each failure throws ArgumentNullException with the message text as ParamName. No
        /// association gives "No workflow form found.", and a disabled list association gives "The
        /// workflow is not enabled."
        /// </summary>
        [Theory]
        [InlineData(Based.ListBased, false, "No workflow form found.")]
        [InlineData(Based.ContentTypeBased, false, "No workflow form found.")]
        [InlineData(Based.ListBased, true, "The workflow is not enabled.")]
        public void InitiationFormUrl_RefusesAWorkflowNotAssociatedOrNotEnabled(Based basedOn, bool associated, string message)
        {
            if (associated)
            {
                Setup().AddWorkflowAssociationToList(approval, docs);
                docs.WorkflowAssociations.Single().Enabled = false;
            }
            SPListItem file = SPStandIn.AddFile(docs, "a.txt", null);
            var page = Open("http://127.0.0.1/_layouts/Start.aspx?listId=" + docs.ID + "&itemId=" + file.ID);

            var error = Assert.Throws<ArgumentNullException>(() => new AEWorkflows(Asm, Web).InitiationFormUrl(page, basedOn, approval, "Start.aspx"));

            Assert.Equal(message, error.ParamName);
        }
    }
}
