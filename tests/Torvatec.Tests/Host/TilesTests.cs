/*
 * Renders the tiles web part's main view on Default.aspx and its sub navigation page through the
 * host, and compares each tile as a title|link|launch-mode string. Without personalization both
 * views read the default configuration. The Navigation data set, stored in the site property bag
 * under another web part id, feeds both views in the other tests: the main view lists enabled
 * main-level rows by Order, and the sub view lists enabled rows whose NavParent is the AEMEConfig
 * row. Sub page links carry AEMESourceWebPartId and AEMEConfig so the next request finds the same
 * configuration, and AEMEInitCall=false marks a later call.
 */
using System;
using System.Linq;
using System.Web;
using Xunit;

namespace Torvatec.Tests.Host
{
    /// <summary>The main view of the tiles web part and the sub navigation page, through Default.aspx and SubNavigation.aspx.</summary>
    public class TilesTests : HostTest
    {
        const string NoTiles = "No available tiles on this level", Evaluation = "Evaluation Version";

        public TilesTests(HostFixture host) : base(host) { }

        /// <summary>
        /// Builds one Navigation row: level gets "Navigation" appended, so "Main" becomes
        /// MainNavigation; Enabled is written as lowercase true or false; Description and
        /// InternalName repeat the title.
        /// </summary>
        static string Row(int order, string title, string level, string type, string link = "", string mode = "MainPage", string parent = "", bool enabled = true) =>
            $"<Navigation><Title>{title}</Title><Enabled>{enabled.ToString().ToLower()}</Enabled><NavLevel>{level}Navigation</NavLevel><NavType>{type}</NavType>"
            + $"<NavParent>{parent}</NavParent><Link>{link}</Link><Description>{title}</Description><ImageUrl>/i.png</ImageUrl><Order>{order}</Order>"
            + $"<LaunchMode>{mode}</LaunchMode><InternalName>{title}</InternalName></Navigation>";

        // Rows 0-4 main entries (one disabled), 5-10 sub entries: of row 0 (one disabled) and one of row 1.
        static readonly string Navigation = "<NewDataSet>" + string.Concat(
            Row(4, "Tools", "Main", "Navigation"),
            Row(1, "Portal", "Main", "DirectLink", "http://portal.example/"),
            Row(3, "Mail", "Main", "DirectLink", "http://mail.example/", "NewPage"),
            Row(2, "Form", "Main", "DirectLink", "/Form.aspx", "Dialog"),
            Row(0, "Old", "Main", "DirectLink", "http://old.example/", enabled: false),
            Row(3, "Wiki", "Sub", "DirectLink", "http://wiki.example/", "NewPage", "0"),
            Row(1, "Apply", "Sub", "DirectLink", "/Apply.aspx?a=1", "Dialog", "0"),
            Row(2, "Home", "Sub", "DirectLink", "http://home.example/?a=1&amp;b=2", "MainPage", "0"),
            Row(4, "More", "Sub", "Navigation", parent: "0"),
            Row(0, "Off", "Sub", "DirectLink", "http://off.example/", parent: "0", enabled: false),
            Row(5, "Elsewhere", "Sub", "DirectLink", "http://elsewhere.example/", parent: "1")) + "</NewDataSet>";

        [Fact]
        public void MainView_ShowsTheEnabledMainEntriesInOrder()
        {
            // The default configuration yields two tiles, and Departments opens the sub page in a
            // dialog at AEMEConfig=0 with an empty color parameter.
            string html = Get("/Default.aspx");

            Assert.Equal(new[]
            {
                "News|http://www.example.com/news|OpenInNewWindow",
                "Departments|" + Sub + "?AEMEConfig=0&AEMESourceWebPartId=" + Id + "&color=|OpenInSamePageWrappedInDialog"
            }, Tiles(html));
            Assert.DoesNotContain(NoTiles, html);
        }

        [Fact]
        public void MainView_GlobalConfigWebPartId_ShowsThatConfigurationFromTheSiteBag_WithLinksPerLaunchMode()
        {
            // The data set is stored under web part id "Other", and the personalization points
            // this web part at it, so the main view reads that configuration instead of its own.
            Bag("Other", "DataSourceConfig", Navigation);
            Personalize("PropertyGlobalConfigWebPartGuid", "Other");

            // Tiles follow Order (Portal 1, Form 2, Mail 3, Tools 4) and Old is left out because
            // it is disabled. MainPage maps to OpenInSamePage, Dialog to
            // OpenInSamePageWrappedInDialog and NewPage to OpenInNewWindow. Tools, a Navigation
            // row and first in the data set, links to the sub page at AEMEConfig=0.
            Assert.Equal(new[]
            {
                "Portal|http://portal.example/|OpenInSamePage",
                "Form|/Form.aspx|OpenInSamePageWrappedInDialog",
                "Mail|http://mail.example/|OpenInNewWindow",
                "Tools|" + Sub + "?AEMEConfig=0&AEMESourceWebPartId=Other&color=|OpenInSamePageWrappedInDialog"
            }, Tiles(Get("/Default.aspx")));
        }

        [Fact]
        public void BackgroundColor_StylesTheTiles_AndTheSubNavigationItOpens()
        {
            const string Style = "<style>.ms-tileview-tile-content {background-color:#336699} </style>";
            Personalize("PropertyBackgroundColor", "#336699");

            string main = Get("/Default.aspx");
            // Index 1 is the Departments tile, whose link leads to the sub navigation page.
            string link = Tiles(main)[1].Split('|')[1];

            Assert.Contains(Style, main);
            // The colour travels in the link with '¬' in place of '#', and the sub page writes it
            // back with '#' in the same style.
            Assert.EndsWith("&color=¬336699", link);
            Assert.Contains(Style, Get(link));
        }

        [Theory]
        [InlineData("")]
        [InlineData("<NewDataSet><Navigation><Title>Off</Title><Enabled>false</Enabled><NavLevel>MainNavigation</NavLevel></Navigation></NewDataSet>")]
        public void MainView_WithoutTilesToShow_WarnsNoTilesAvailable(string dataSource)
        {
            // An empty data source and one whose only row is disabled both leave no tile, and the
            // warning is shown instead.
            Personalize("PropertyDataSource", dataSource);

            string html = Get("/Default.aspx");

            Assert.Empty(Tiles(html));
            Assert.Contains(NoTiles, html);
        }

        [Theory]
        [InlineData(31, true)]
        [InlineData(30, false)]
        public void MainView_WithoutLicenceKey_ShowsTheEvaluationMessage_After30DaysFromInstall(int installedDaysAgo, bool message)
        {
            // Installed 31 days ago shows the expired notice and 30 days does not, so the period
            // ends only after more than 30 days.
            Personalize("InstallDate", DateTime.Now.AddDays(-installedDaysAgo));

            string html = Get("/Default.aspx");

            Assert.Equal(message, html.Contains("<br>30 day Evaluation period has expired!<br><b><a href='http://www.exampleco.example/apps/page.asp?Q=5849'><font color=#cc0000>" + Evaluation));
        }

        [Fact]
        public void SubNavigation_FromTheMainTile_ShowsTheEntrysTitleAndChildren()
        {
            // Follows the Departments link from the main view, a first call because it carries no
            // AEMEInitCall.
            string html = Get(Tiles(Get("/Default.aspx"))[1].Split('|')[1]);

            // The view's own script manager writes its scripts inside the form, not before the document.
            Assert.StartsWith("<!DOCTYPE html>", html);
            Assert.Contains("<h2>Departments</h2>", html);
            // In the sub view a MainPage link is routed through AEMERedirect with its target
            // URL-encoded. A Dialog link gets IsDlg, AEMEInitCall, AEMESourceWebPartId and
            // AEMEConfig appended, joined with '&' when it already has a query, as with Finance.
            Assert.Equal(new[]
            {
                "Human resources|" + Sub + "?AEMERedirect=http%3a%2f%2fwww.example.com%2fhr&AEMELaunchMode=MainPage|OpenInSamePage",
                "Finance|/Default.aspx?IsDlg=1&AEMEInitCall=false&AEMESourceWebPartId=" + Id + "&AEMEConfig=0|OpenInSamePage"
            }, Tiles(html));
            // Called from the metro navigation, first call: the close control only; no licence notice off the main page.
            Assert.Contains("<ul><li id='ctrlReturn' class='AEME_Control_menu'><a href='#' onclick='window.frameElement.commonModalDialogClose(0, 0);'>", html);
            // A first call offers no back control.
            Assert.DoesNotContain("history.back()", html);
            // The evaluation notice belongs to the main page only.
            Assert.DoesNotContain(Evaluation, html);
        }

        [Fact]
        public void SubNavigation_ShowsOnlyTheEnabledChildrenOfTheEntry_InOrder_WithLinksPerType_AndBackControlOnLaterCalls()
        {
            Bag("Other", "DataSourceConfig", Navigation);

            // AEMEInitCall=false marks a later call inside the dialog, which changes the return
            // control asserted below.
            string html = Get(Sub + "?AEMEConfig=0&AEMESourceWebPartId=Other&AEMEInitCall=false");

            Assert.Contains("<h2>Tools</h2>", html);
            // Off is disabled and Elsewhere's parent is row 1, so both are left out, and the rest
            // follow Order 1 to 4. More is row 8 of the data set, so its link carries AEMEConfig=8
            // for its own children, plus IsDlg=1.
            Assert.Equal(new[]
            {
                "Apply|/Apply.aspx?a=1&IsDlg=1&AEMEInitCall=false&AEMESourceWebPartId=Other&AEMEConfig=0|OpenInSamePage",
                "Home|" + Sub + "?AEMERedirect=http%3a%2f%2fhome.example%2f%3fa%3d1%26b%3d2&AEMELaunchMode=MainPage|OpenInSamePage",
                "Wiki|http://wiki.example/|OpenInNewWindow",
                "More|" + Sub + "?AEMEConfig=8&AEMESourceWebPartId=Other&AEMEInitCall=false&IsDlg=1|OpenInSamePage"
            }, Tiles(html));
            // On later calls the return control goes back in history, while a close control is
            // still rendered.
            Assert.Contains("<ul><li id='ctrlReturn' class='AEME_Control_menu'><a href='#' onclick='history.back()'>", html);
            Assert.Contains("commonModalDialogClose", html);
            // The Home tile's target arrives whole, its own query included.
            Assert.Equal("<script type='text/javascript'>window.frameElement.navigateParent('" + HttpUtility.JavaScriptStringEncode("http://home.example/?a=1&b=2") + "')</script>", Get(Tiles(html)[1].Split('|')[1]));
        }

        [Fact]
        public void SubNavigation_WithoutEntry_ShowsTheMainEntriesAndNoNavControls()
        {
            // Without AEMEConfig the sub page lists the main-level entries. Departments' link
            // there also gets AEMEInitCall=false and IsDlg=1.
            string html = Get(Sub + "?AEMESourceWebPartId=" + Id);

            Assert.Equal(new[]
            {
                "News|http://www.example.com/news|OpenInNewWindow",
                "Departments|" + Sub + "?AEMEConfig=0&AEMESourceWebPartId=" + Id + "&AEMEInitCall=false&IsDlg=1|OpenInSamePage"
            }, Tiles(html));
            Assert.DoesNotContain("ctrlReturn", html);
        }

        [Fact]
        public void SubNavigation_BackAndCloseTiles_WhenTheSiteBagSaysSo()
        {
            // The flags are read from the bag under this web part's id, as the string "True".
            Bag(Id, "ShowBackButton", "True");
            Bag(Id, "ShowCloseButton", "True");
            Bag(Id, "CloseButtonImageUrl", "/close.png");

            string html = Get(Sub + "?AEMEConfig=0&AEMESourceWebPartId=" + Id);
            string[] tiles = Tiles(html);

            // The two children of Departments are framed by the Back tile first and the Close tile
            // last, four tiles in all.
            Assert.Equal(4, tiles.Length);
            Assert.Equal("Back-image url|" + Sub + "?AEMECommand=Back&AEMERedirect=Back|OpenInSamePage", tiles[0]);
            Assert.Equal("Close-image url|" + Sub + "?AEMECommand=Close&AEMERedirect=Close|OpenInSamePage", tiles[3]);
            // The Close tile shows the image URL configured in the bag.
            Assert.Contains("<img src=\"/close.png\" alt=\"\" /><div class=\"ms-tileview-tile-title\">Close-image url", html);
        }

        [Theory]
        [InlineData("AEMERedirect=http://x.example/a&AEMELaunchMode=MainPage", "window.frameElement.navigateParent('http://x.example/a')")]
        [InlineData("AEMERedirect=http://x.example/a&AEMELaunchMode=NewPage", "window.open('http://x.example/a')")]
        [InlineData("AEMECommand=Back&AEMERedirect=Back", "javascript:history.back();")]
        [InlineData("AEMECommand=Close&AEMERedirect=Close", "window.frameElement.commitPopup();")]
        public void SubNavigation_RedirectAndCommands_AnswerWithTheirScriptOnly(string query, string script)
        {
            // The response body is exactly one script element, with no page markup around it.
            Assert.Equal("<script type='text/javascript'>" + script + "</script>", Get(Sub + "?" + query));
        }

        [Theory]
        [InlineData("AEMEConfig=0&AEMESourceWebPartId=Missing", "Global configuration list could not be created.")]
        [InlineData("AEMERedirect=", "No URL for the Main SharePoint Site could be found.  Please contact support")]
        public void SubNavigation_WithoutDataSourceOrDestination_EndsInTheErrorPage(string query, string message)
        {
            // A web part id with no bag entry and an empty AEMERedirect both end in the bare error
            // page, with the message HTML-encoded.
            Assert.Equal("<html><head><title>Error</title></head><body><h1>Error</h1><p>" + HttpUtility.HtmlEncode(message) + "</p></body></html>",
                Get(Sub + "?" + query));
        }
    }
}
