/*
 * Drives the data source editor over HTTP the way a browser would: each test opens Default.aspx
 * with ToolPaneView=2, posts changed form fields back, and reads grid rows, red messages and
 * stored values out of the returned HTML. The field page holds the latest response and is the
 * state every helper shares. Fields rebuilds the form from page, Post sends that form back and
 * replaces page with the answer, and Rows, Messages and Stored read the result, so Open must run
 * before any Post. Personalize sets web part properties before opening, so the editor starts from
 * a known configuration. Stored reads what Apply or OK saved in the web part and in the root web's
 * property bag.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using ExampleHost;
using Microsoft.SharePoint;
using Microsoft.SharePoint.WebPartPages;
using Torvatec.Tests.Host;
using Xunit;

namespace Torvatec.Tests.Editor
{
    /// <summary>The data source editor part in the host example's edit mode, driven as a browser posts its form.</summary>
    public class DataSourceEditorTests : HostTest
    {
        /// <summary>
        /// Control names of the editor part and of its grid, built from the web part Id; rows are
        /// addressed as G + "r{n}$", the insert form as "insert$" and the edit form as "edit$".
        /// </summary>
        const string Part = "ToolPane$" + Id + "_editorPartDataSource$", G = Part + Id + "_editorPartDataSourceDSgrid$";
        /// <summary>
        /// Restore is the box whose pasted XML replaces the grid on Apply, GlobalId holds the
        /// global configuration web part id, and Apply is the tool pane's Apply button.
        /// </summary>
        const string Restore = Part + "ctl02$AEInput", GlobalId = Part + "ctl01$AEInput", Apply = "ToolPane$BtnApply";
        /// <summary>
        /// A one-entry configuration, a top-level direct link, in the XML form the editor saves.
        /// </summary>
        const string Solo = "<NewDataSet><Navigation><Title>Solo</Title><Enabled>true</Enabled><NavLevel>MainNavigation</NavLevel><NavType>DirectLink</NavType>"
            + "<NavParent /><Link>/solo</Link><Description /><ImageUrl /><Order>1</Order><LaunchMode>MainPage</LaunchMode><InternalName>Solo</InternalName></Navigation></NewDataSet>";

        /// <summary>
        /// The last page returned; every helper reads it and Open and Post replace it.
        /// </summary>
        string page;

        public DataSourceEditorTests(HostFixture host) : base(host) { }

        [Fact]
        public void AnEntryAddedInEditModeAndAppliedBecomesATileOnTheMainPage()
        {
            Open();
            // Order 0 puts the new entry ahead of the default tiles, and the NewPage launch mode
            // shows on the tile as OpenInNewWindow.
            Insert("InternalName", "Help", "Title", "Help desk", "NavType", "DirectLink", "Link", "https://help.example.com", "LaunchMode", "NewPage", "Order", "0");
            Post(Apply, "Apply");

            // Only the new tile is compared in full; the default News and Departments tiles are
            // compared by their first field.
            Assert.Equal(new[] { "Help desk|https://help.example.com|OpenInNewWindow", "News", "Departments" }, Tiles(Get("/Default.aspx")).Select(t => t.StartsWith("Help") ? t : t.Split('|')[0]));
        }

        [Fact]
        public void OpeningEditMode_LoadsTheWebPartsConfigurationAndGlobalIdIntoTheEditor()
        {
            Personalize("PropertyDataSource", Solo);
            Personalize("PropertyGlobalConfigWebPartGuid", "g_source");
            Open();

            // A top-level entry with no parent shows &nbsp; in the parent column.
            Assert.Equal(new[] { "Solo|Solo|Top Level|&nbsp;" }, Rows());
            Assert.Equal("g_source", Fields()[GlobalId]);
        }

        [Fact]
        public void AddingAnEntry_ShowsItInTheGridWithItsLevelAndParentByName()
        {
            Open();
            // NavParent is given as a row index, 0, and the grid shows that parent by name,
            // Departments.
            Insert("InternalName", "Payroll", "Title", "Payroll", "NavLevel", "SubNavigation", "NavParent", "0", "NavType", "DirectLink", "Link", "/sites/hr/payroll");

            Assert.Equal("Payroll|Payroll|Sub Level|Departments", Rows().Last());
            Assert.Equal(new[] { "New element inserted" }, Messages());
        }

        [Fact]
        public void AnInternalNameAlreadyInTheGrid_IsRefusedWithTheUniqueNameMessage_OnInsertAndOnRename()
        {
            Open();
            string[] before = Rows();
            // News already exists at the top level, so the insert is refused and the grid is
            // unchanged.
            Insert("InternalName", "News", "Title", "Other news");
            Assert.Equal(before, Rows());
            Assert.Equal(new[] { "Error: This Title exists already in this level: News" }, Messages());

            // Image buttons post their click coordinates as .x and .y; this opens row 0,
            // Departments, and tries to rename it to News.
            Post(G + "r0$EditButton.x", "1", G + "r0$EditButton.y", "1");
            Post(G + "edit$InternalNameEditor", "News", G + "edit$UpdateButton", "Update");
            Assert.Equal(before, Rows());
            Assert.Equal(new[] { "Error: This Title exists already in this level: News" }, Messages());
            // The edit form stays open with the refused name still in it.
            Assert.Equal("News", Fields()[G + "edit$InternalNameEditor"]);
        }

        [Fact]
        public void AnEmptyTitleOrALinkThatIsNotHttpRootOrUnc_IsRefusedByItsValidator()
        {
            Open();
            string[] before = Rows();
            Insert("InternalName", "Blank", "Title", "");
            Assert.Equal(new[] { "Field is empty!" }, Messages());
            Assert.Equal(before, Rows());

            // Cancel closes the insert form so the next Insert opens a fresh one.
            Post(G + "insert$CancelButton", "Cancel");
            // An ftp link is refused by the link validator while the grid stays as it was.
            Insert("InternalName", "Ftp", "Title", "Ftp", "NavType", "DirectLink", "Link", "ftp://files.example.com");
            Assert.StartsWith("Destination Url is not valid", Messages().Single());
            Assert.Equal(before, Rows());
        }

        [Fact]
        public void EditingAndDeletingAnEntry_ChangeTheGridWithTheirSuccessMessages()
        {
            Open();
            // Row 1 is News; after the title is updated it stays in place.
            Post(G + "r1$EditButton.x", "1", G + "r1$EditButton.y", "1");
            Post(G + "edit$TitleEditor", "Company news", G + "edit$UpdateButton", "Update");
            Assert.Equal("News|Company news|Top Level|&nbsp;", Rows()[1]);
            Assert.Equal(new[] { "Item updated" }, Messages());
            // After Update the edit form is gone from the page.
            Assert.DoesNotContain(G + "edit$UpdateButton", page);

            // Deleting row 4 leaves the four entries listed below.
            Post(G + "r4$DeleteButton", "Delete");
            Assert.Equal(new[] { "Departments", "News", "HR", "Finance" }, Rows().Select(r => r.Split('|')[0]));
            Assert.Equal(new[] { "Item deleted" }, Messages());
        }

        [Fact]
        public void DeletingAnEntry_KeepsTheParentsOfTheEntriesBehindIt_AndItsOwnEntriesLoseTheirParent()
        {
            // Three entries: Home, Teams, and Wiki, whose NavParent 1 points at Teams by row
            // index.
            Personalize("PropertyDataSource", "<NewDataSet><Navigation><NavLevel>MainNavigation</NavLevel><NavType>DirectLink</NavType><InternalName>Home</InternalName></Navigation>"
                + "<Navigation><NavLevel>MainNavigation</NavLevel><NavType>Navigation</NavType><InternalName>Teams</InternalName></Navigation>"
                + "<Navigation><NavLevel>SubNavigation</NavLevel><NavType>DirectLink</NavType><NavParent>1</NavParent><InternalName>Wiki</InternalName></Navigation></NewDataSet>");
            Open();

            // Deleting Home at row 0 moves Teams to index 0, yet Wiki still shows Teams as its
            // parent, so parent indexes behind the deleted row are shifted down by one.
            Post(G + "r0$DeleteButton", "Delete");
            Assert.Equal(new[] { "Teams|&nbsp;|Top Level|&nbsp;", "Wiki|&nbsp;|Sub Level|Teams" }, Rows());
            // Deleting Teams leaves Wiki with no parent.
            Post(G + "r0$DeleteButton", "Delete");
            Assert.Equal(new[] { "Wiki|&nbsp;|Sub Level|&nbsp;" }, Rows());
        }

        [Fact]
        public void ANewWebPart_SavesItsFirstEntry_ANavigationEntryWithItsSubNavigationLink()
        {
            // null clears PropertyDataSource before the editor opens.
            Personalize("PropertyDataSource", null);
            Open();
            Insert("InternalName", "Teams", "Title", "Teams", "NavType", "Navigation");
            Post(Apply, "Apply");

            // A Navigation entry gets no typed link; the saved Link points to SubNavigation.aspx
            // with the entry's internal name.
            Assert.Contains("<Link>/_Layouts/Torvatec.WebPart.AEME.F/SubNavigation.aspx?AEMEConfig=Teams</Link>", Stored()[0]);
            // The tile links to Sub with the entry's index 0 and the web part id, opened in a
            // dialog on the same page.
            Assert.Equal("Teams|" + Sub + "?AEMEConfig=0&AEMESourceWebPartId=" + Id + "&color=|OpenInSamePageWrappedInDialog", Tiles(Get("/Default.aspx")).Single());
        }

        [Fact]
        public void Ok_SavesTheGridsXmlToTheWebPartAndToTheSitePropertyBag()
        {
            Open();
            Post(G + "r4$DeleteButton", "Delete");
            Post("ToolPane$BtnOK", "OK");

            string[] stored = Stored();
            // The web part property and the site property bag hold the same XML.
            Assert.Equal(stored[0], stored[1]);
            Assert.Equal(new[] { "Departments", "News", "HR", "Finance" }, Regex.Matches(stored[0], "<InternalName>(.*?)</").Cast<Match>().Select(m => m.Groups[1].Value));
            // OK closes the tool pane, while Apply keeps it open.
            Assert.DoesNotContain("ms-ToolPaneOuter", page);
        }

        [Fact]
        public void TextPastedIntoTheRestoreBox_WinsOverTheGridOnApply_Once()
        {
            Open();
            // Restore and Apply are posted together: the pasted XML is stored unchanged in both
            // places and the grid reloads from it.
            Post(Restore, Solo, Apply, "Apply");
            Assert.Equal(new[] { Solo, Solo }, Stored().Take(2));
            Assert.Equal(new[] { "Solo|Solo|Top Level|&nbsp;" }, Rows());
            // The box is emptied after use, so the next Apply saves from the grid.
            Assert.Equal("", Fields()[Restore]);

            Post(Apply, "Apply");
            string[] stored = Stored();
            Assert.Equal(stored[0], stored[1]);
            // The second save is the grid's own serialization, which differs from the pasted text
            // but keeps the Solo entry.
            Assert.NotEqual(Solo, stored[0]);
            Assert.Contains("<InternalName>Solo</InternalName>", stored[0]);
        }

        [Fact]
        public void TheGlobalConfigurationId_IsSavedToTheWebPartOnApply()
        {
            Open();
            Post(GlobalId, "g_source", Apply, "Apply");

            // The third stored value is the web part's global configuration id.
            Assert.Equal("g_source", Stored()[2]);
        }

        /// <summary>
        /// Loads the page in edit mode into page, which every other helper works on.
        /// </summary>
        void Open() => page = Get("/Default.aspx?ToolPaneView=2");

        // Opens the insert form, picks level and type as a browser does (each change posts back), then inserts.
        void Insert(params string[] values)
        {
            // Opening the insert form renders its editors into page, where the later posts fill
            // them.
            Post(G + "cmd$InitInsertButton", "Add new record");
            // values alternates field name and value. NavLevel and NavType are posted first, one
            // at a time with __EVENTTARGET set to that dropdown, because each change posts back
            // and redraws the form.
            for (int i = 0; i < values.Length; i += 2)
                if (values[i] == "NavLevel" || values[i] == "NavType")
                    Post(G + "insert$" + values[i] + "Editor", values[i + 1], "__EVENTTARGET", G + "insert$" + values[i] + "Editor");
            // Then every pair goes into one post with the insert button, each name becoming
            // insert$<Name>Editor; for example, ("InternalName", "Help") posts G +
            // "insert$InternalNameEditor" = "Help".
            Post(values.Select((v, i) => i % 2 == 0 ? G + "insert$" + v + "Editor" : v).Concat(new[] { G + "insert$PerformInsertButton", "Insert" }).ToArray());
        }

        // Posts the page's form with every field a browser sends, changed by the given name/value pairs; follows a redirect.
        void Post(params string[] changes)
        {
            // Starts from what the current page would submit, so hidden fields such as view state
            // go with every post.
            Dictionary<string, string> fields = Fields();
            // Each name/value pair overrides an existing field or adds a new one.
            for (int i = 0; i < changes.Length; i += 2)
                fields[changes[i]] = changes[i + 1];
            // The form action is HTML-encoded in the markup, for instance &amp; in its query, so
            // it is decoded before use.
            string action = WebUtility.HtmlDecode(Regex.Match(page, "<form[^>]*action=\"([^\"]*)\"").Groups[1].Value);
            // The body is built as form-urlencoded text, with each name and value escaped by
            // EscapeDataString.
            HostResponse response = Host.Site.Process("POST", "/" + action,
                string.Join("&", fields.Select(f => Uri.EscapeDataString(f.Key) + "=" + Uri.EscapeDataString(f.Value))));
            page = response.Status == 302 ? Get(new Uri(new Uri("http://host/"), response.Header("Location")).PathAndQuery) : response.Text;
        }

        Dictionary<string, string> Fields()
        {
            var fields = new Dictionary<string, string>();
            // Each input's attributes become a dictionary with decoded values, and a missing type
            // counts as text.
            foreach (Match input in Regex.Matches(page, "<input\\b([^>]*)>"))
            {
                Dictionary<string, string> a = Regex.Matches(input.Groups[1].Value, "(\\w+)=\"([^\"]*)\"").Cast<Match>()
                    .ToDictionary(m => m.Groups[1].Value, m => WebUtility.HtmlDecode(m.Groups[2].Value));
                string type = a.ContainsKey("type") ? a["type"] : "text";
                // Buttons are left out because only the clicked one is sent, and Post adds that
                // one; a checkbox is sent only when checked, as "on" if it has no value.
                if (a.ContainsKey("name") && type != "submit" && type != "image" && type != "button" && (type != "checkbox" || a.ContainsKey("checked")))
                    fields[a["name"]] = a.ContainsKey("value") ? a["value"] : type == "checkbox" ? "on" : "";
            }
            // A select sends its selected option or, when none is marked, its first option; a
            // select with no options sends nothing.
            foreach (Match select in Regex.Matches(page, "<select\\b[^>]*name=\"([^\"]*)\"[^>]*>(.*?)</select>", RegexOptions.Singleline))
            {
                Match option = Regex.Match(select.Groups[2].Value, "<option selected=\"selected\" value=\"([^\"]*)\"");
                if (!option.Success) option = Regex.Match(select.Groups[2].Value, "<option[^>]*value=\"([^\"]*)\"");
                if (option.Success) fields[select.Groups[1].Value] = WebUtility.HtmlDecode(option.Groups[1].Value);
            }
            // A browser drops the line break right after <textarea>.
            foreach (Match area in Regex.Matches(page, "<textarea\\b[^>]*name=\"([^\"]*)\"[^>]*>\r?\n?(.*?)</textarea>", RegexOptions.Singleline))
                fields[area.Groups[1].Value] = WebUtility.HtmlDecode(area.Groups[2].Value);
            // Later matches with the same name overwrite earlier ones, so the last field in the
            // page wins.
            return fields;
        }

        // The grid's data rows as "InternalName|Title|Level|Parent".
        string[] Rows() => Regex.Matches(page, "DSgrid_r\\d+\">(.*?)</tr>", RegexOptions.Singleline).Cast<Match>()
            .Select(r => Regex.Matches(r.Groups[1].Value, "<td[^>]*>(.*?)</td>").Cast<Match>().Select(c => c.Groups[1].Value).ToArray())
            .Select(c => string.Join("|", c[0], c[1], c[3], c[4])).ToArray();

        // The grid's messages and the validators' errors shown.
        string[] Messages() => Regex.Matches(page, "<span style='color:red'>(.*?)</span>").Cast<Match>().Select(m => m.Groups[1].Value).ToArray();

        // The web part's PropertyDataSource, the root web's property bag entry for its id, and its global configuration id.
        string[] Stored() => Host.Site.Run(() =>
        {
            // Runs inside the host site so the SharePoint objects are read there, from the root
            // web at the host URL.
            SPWeb web = new SPSite(HostFixture.Url).RootWeb;
            // The property bag key ends in _<Id>_DataSourceConfig, and Single requires exactly one
            // such key.
            string key = web.AllProperties.Keys.Cast<string>().Single(k => k.EndsWith("_" + Id + "_DataSourceConfig"));
            // Returned in the order the tests index: data source XML, the property bag copy, then
            // the global configuration id.
            return new[] { (string)PersonalizationStore.Get(Id, "PropertyDataSource"), (string)web.AllProperties[key],
                (string)PersonalizationStore.Get(Id, "PropertyGlobalConfigWebPartGuid") };
        });
    }
}
