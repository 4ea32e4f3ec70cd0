/*
 * Checks the AELists helpers: each test builds a site, web and lists through SPStandIn and the
 * inherited NewList, calls AELists, then reads the lists, content types, views and receivers back.
 * The first test also follows, in call order, the messages AELists logs. The content-type test
 * reads the full last log line to see its level. Form URLs are checked as server-relative paths
 * with the Source parameter URL-encoded.
 */
using System;
using System.Linq;
using ALTEVEL.SharePoint.Core.AESolution;
using Microsoft.SharePoint;
using Xunit;

namespace Torvatec.Tests.Altevel
{
    /// <summary>
    /// Web is the fixture's default root web. Messages() gives the text of each logged message, and
    /// Log() gives the full log lines with the Usl prefix and a tab-separated level.
    /// </summary>
    public class ListsTests : AltevelTest
    {
        [Fact]
        public void ASolutionSetsUpItsListThroughAELists()
        {
            SPSite site = SPStandIn.CreateSite("http://127.0.0.1/sites/a");
            SPWeb web = site.RootWeb;
            SPList tasks = NewList(web, "Tasks", SPListTemplateType.Tasks), docs = NewList(web, "Docs");
            SPField field = SPStandIn.AddField(docs, "Status");
            Guid view = SPStandIn.AddView(docs, "All");

            AELists.RemoveDefaultContentTypes(docs);
            AELists.AddContentType(web, docs, tasks.ContentTypes[0]);
            AELists.AddViewField(docs, field, view);
            AELists.AddEventReceiver(docs, "Added", typeof(AELists).Assembly, "X.Receiver", SPEventReceiverType.ItemAdded, SPEventReceiverSynchronization.Synchronous, 100);
            AELists.SetListAllowDelete(web, "Lists/Docs", false);

            SPContentType task = docs.ContentTypes.Single();
            Assert.Equal("Task", task.Name);
            // The content-type overload points at the list's NewForm with ContentTypeId. Source is
            // URL-encoded, so /back becomes %2fback.
            Assert.Equal("/sites/a/Lists/Docs/NewForm.aspx?ContentTypeId=" + task.Id + "&Source=%2fback", AELists.ListItemFormUrl(task, PAGETYPE.PAGE_NEWFORM, "/back"));
            // The list-and-item overload puts the item ID, 4, where the content-type overload puts
            // ContentTypeId.
            Assert.Equal("/sites/a/Lists/Docs/DispForm.aspx?ID=4&Source=%2fback", AELists.ListItemFormUrl(docs, 4, PAGETYPE.PAGE_DISPLAYFORM, "/back"));
            Assert.Equal(new[] { "Status" }, docs.Views[view].ViewFields);
            SPEventReceiverDefinition receiver = docs.EventReceivers.Single();
            // Comparing one tuple shows every receiver property at once on a mismatch. Assembly is
            // stored as the assembly's full name.
            Assert.Equal((typeof(AELists).Assembly.FullName, "X.Receiver", "Added", SPEventReceiverType.ItemAdded, 100, SPEventReceiverSynchronization.Synchronous),
                (receiver.Assembly, receiver.Class, receiver.Name, receiver.Type, receiver.SequenceNumber, receiver.Synchronization));
            Assert.False(docs.AllowDeletion);
            Assert.True(AELists.ListExists(web, "Lists/Docs"));

            AELists.DeleteList(web, "Lists/Docs");

            Assert.False(AELists.ListExists(web, "Lists/Docs"));
            // Four messages, not six: AddViewField and SetListAllowDelete add nothing to Messages
            // on success.
            Assert.Equal(new[] { "Default content type Item removed from list : Docs", "Content type Task added to list : Docs",
                "Add EventReceiver [Added] to list : /sites/a/Lists/Docs", "List successfully deleted : Lists/Docs" }, Messages());
        }

        /// <summary>
        /// Each dialog form type maps to the same list form as its plain type, with IsDlg=1
        /// appended. PAGE_DIALOGVIEW has no list form, so an empty string is expected, and
        /// string.Format leaves it empty.
        /// </summary>
        [Theory]
        [InlineData(PAGETYPE.PAGE_DISPLAYFORMDIALOG, "/Lists/Docs/DispForm.aspx?ContentTypeId={0}&Source=%2fback&IsDlg=1")]
        [InlineData(PAGETYPE.PAGE_EDITFORMDIALOG, "/Lists/Docs/EditForm.aspx?ContentTypeId={0}&Source=%2fback&IsDlg=1")]
        [InlineData(PAGETYPE.PAGE_NEWFORMDIALOG, "/Lists/Docs/NewForm.aspx?ContentTypeId={0}&Source=%2fback&IsDlg=1")]
        [InlineData(PAGETYPE.PAGE_DIALOGVIEW, "")]
        public void ListItemFormUrl_DialogTypesOpenTheListFormWithIsDlg_AMissingFormGivesNone(PAGETYPE form, string expected)
        {
            // The list is on the fixture's root web, so the expected paths start at /Lists without
            // a /sites/a prefix.
            SPContentType item = NewList(Web, "Docs").ContentTypes[0];

            Assert.Equal(string.Format(expected, item.Id), AELists.ListItemFormUrl(item, form, "/back"));
        }

        [Fact]
        public void ContentTypes_AreAddedOnceWithAWarning_AndRemovedByTheIdTheyDeriveFrom()
        {
            SPList docs = NewList(Web, "Docs");
            SPContentType task = NewList(Web, "Tasks", SPListTemplateType.Tasks).ContentTypes[0];

            AELists.AddContentType(Web, docs, task);
            // The second add must leave a single copy and log a High-level warning as the last log
            // line.
            AELists.AddContentType(Web, docs, task);
            Assert.Equal(new[] { "Item", "Task" }, docs.ContentTypes.Select(c => c.Name));
            Assert.Equal(Usl + "Warning\tHigh\tContent type Task already exists in the list : Docs", Log().Last());

            // Task's id is passed, and the list's copy, whose id derives from it, is removed. Item
            // stays.
            AELists.RemoveContentTypes(docs, task.Id);

            Assert.Equal(new[] { "Item" }, docs.ContentTypes.Select(c => c.Name));
        }

        [Fact]
        public void UpdateTitles_SetTheResourceTokenAndAValuePerSiteLanguage()
        {
            SPList docs = NewList(Web, "Docs");
            SPField field = SPStandIn.AddField(docs, "State");
            SPContentType item = docs.ContentTypes[0];
            SPStandIn.AddLanguage(Web, 1033);
            SPStandIn.AddLanguage(Web, 1031);

            // Both calls set a $Resources token built from the resource file and key, and they
            // fill the title resource with the resource's value in each of the two added
            // languages.
            AELists.UpdateFieldTitle(Web, field, "Titles", "Status");
            AELists.UpdateContentTypeTitle(Web, item, "Titles", "Status");

            Assert.Equal("$Resources:Titles, Status", field.Title);
            // The content type's Name reads back as the plain value, while the field's Title keeps
            // the token.
            Assert.Equal("Status", item.Name);
            foreach (SPUserResource resource in new[] { field.TitleResource, item.NameResource })
                Assert.Equal(new[] { "Status", "Zustand" }, new[] { 1033, 1031 }.Select(lcid => SPStandIn.GetValue(resource, lcid)));
        }

        [Fact]
        public void SetListAllowDelete_OnAMissingList_DoesNothing()
        {
            // On a list url that does not exist, the call must neither throw nor create the list.
            AELists.SetListAllowDelete(Web, "Lists/None", true);

            Assert.False(AELists.ListExists(Web, "Lists/None"));
        }
    }
}
