/*
 * Drives the web part's pages through a hosted site and checks what they produce. Feature
 * activation and deactivation are checked by the messages they write to the ULS log. The About
 * editor part's product block is checked against the assembly's own attributes and resources. The
 * redirect handler is checked for status, Location header and body, one case per query string. The
 * trace report must appear only when a site administrator asks for it. The log tests depend on
 * order: activation has already written four lines, so the deactivation test skips them before
 * comparing its own.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Resources;
using Microsoft.SharePoint;
using Torvatec.WebPart.Aeme.F.Features.Main;
using Torvatec.WebPart.Aeme.F.WebPartMain;
using Xunit;

namespace Torvatec.Tests.Host
{
    /// <summary>The web part feature, the About editor part, the redirect handler and the trace report, through the host.</summary>
    public class PagesTests : HostTest
    {
        const string Redirect = "/_Layouts/15/Torvatec.WebPart.AEME.F/RedirectHandler.aspx";

        public PagesTests(HostFixture host) : base(host) { }

        /// <summary>
        /// Keeps only the web part's Info lines from the host's tab-separated ULS log and returns
        /// the last field of each, the message, so lines from other categories or levels never
        /// reach the assertions.
        /// </summary>
        string[] WebPartLog() => File.ReadAllLines(Host.UlsLog).Where(l => l.Contains("\tAE USL Logging\tTorvatec.WebPart.AEME.F\tInfo\t"))
            .Select(l => l.Split('\t').Last()).ToArray();

        [Fact]
        public void Feature_InstallLogsTheWorkspace_ActivationLogs_DeactivationRemovesTheWebPartFromTheGallery()
        {
            string user = Environment.UserName;
            // These four activation lines are in the log before the test body runs; the user line
            // expects the account the tests run under.
            Assert.Equal(new[]
            {
                "Using Build Workspace : SP16F", "FeatureActivated [Microsoft.SharePoint.SPFeatureReceiver] : Starting",
                "Executed by User : " + user, "Activated on Web : http://127.0.0.1:8080"
            }, WebPartLog());

            // The catalog is listed before and after the deactivation call within one site run,
            // and the two listings are joined with ';' so a single string shows what deactivating
            // removed.
            string gallery = Host.Site.Run(() =>
            {
                var site = new SPSite(HostFixture.Url);
                Func<string> names = () => string.Join(",", site.GetCatalog(SPListTemplateType.WebPartCatalog).Items.Select(i => i.Name));
                string before = names();
                // The receiver gets a feature activated on this site under a fresh id, and its
                // deactivation deletes the web part file from the catalog.
                new MainEventReceiver().FeatureDeactivating(SPStandIn.ActivateFeature(site, Guid.NewGuid(), Guid.Empty));
                return before + ";" + names();
            });

            // The single web part file is there before, and nothing is left after.
            Assert.Equal("Torvatec.WebPart.Aeme.F.WebPartMain.webPart;", gallery);
            // Skip(4) drops the activation lines asserted above, so only the deactivation messages
            // are compared, in the order they were written.
            Assert.Equal(new[]
            {
                "FeatureDeactivating : Starting", "Executed by User : " + user, "Deactivating on Web : http://127.0.0.1:8080",
                "WebPart Name : Torvatec.WebPart.Aeme.F.WebPartMain.webPart", "Deleting Web Part : WebPart successfully deleted from the gallery"
            }, WebPartLog().Skip(4));
        }

        [Fact]
        public void AboutEditorPart_ShowsProductTitleVersionRevisionCodeAndWelcomeLink()
        {
            Assembly assembly = typeof(WebPartMain).Assembly;
            // The product link is read from the assembly's resources, so the expectation follows
            // whatever link the build embeds.
            string welcome = new ResourceManager("Torvatec.WebPart.Aeme.F.Properties.Resources", assembly).GetString("ProductWelcomeLink");

            string html = Get("/Default.aspx?ToolPaneView=2");

            Assert.Contains("<summary>AEME</summary>", html);
            Assert.Contains("</br>&nbsp;WebPart " + assembly.GetCustomAttribute<AssemblyTitleAttribute>().Title
                + "</br>&nbsp;Version: " + assembly.GetCustomAttribute<AssemblyInformationalVersionAttribute>().InformationalVersion
                + "&nbsp;Rev. " + assembly.GetCustomAttribute<AssemblyFileVersionAttribute>().Version.Split('.')[3]
                + "</br>&nbsp;Code: " + assembly.GetName().Name
                + "</br><a href=\"" + welcome + "\" target=\"_blank\" style=\"color:#0000FF;\">&nbsp;Product page</a>", html);
        }

        /// <summary>
        /// Without IsDlg the handler answers 302 to AERedirect, with or without AETarget; with
        /// IsDlg=1 it answers 200 with a script that navigates the parent frame; with no parameters
        /// it answers 200 with a warning.
        /// </summary>
        [Theory]
        [InlineData("?AERedirect=http://x.example/a", 302, "http://x.example/a", null)]
        [InlineData("?AERedirect=http://x.example/a&AETarget=Main", 302, "http://x.example/a", null)]
        [InlineData("?AERedirect=http://x.example/a&AETarget=Main&IsDlg=1", 200, null, "<script type='text/javascript'>window.frameElement.navigateParent('http://x.example/a')</script>")]
        [InlineData("", 200, null, "AETarget Url Parameter not defined")]
        public void RedirectHandler_RedirectsOrNavigatesTheParentFromADialog_OrWarnsWithoutTarget(string query, int status, string location, string text)
        {
            // The handler is processed through the host directly, so the raw status and headers
            // can be read.
            ExampleHost.HostResponse response = Host.Site.Process("GET", Redirect + query);

            Assert.Equal(status, response.Status);
            // A null expected location asserts that the response has no Location header.
            Assert.Equal(location, response.Header("Location"));
            if (text != null) Assert.Contains(text, response.Text);
        }

        /// <summary>
        /// The report needs both AETrace and a site administrator, and it also appears on the sub
        /// navigation page.
        /// </summary>
        [Theory]
        [InlineData("/Default.aspx?AETrace=1", true, true)]
        [InlineData(Sub + "?AEMEConfig=0&AEMESourceWebPartId=" + Id + "&AETrace=1", true, true)]
        [InlineData("/Default.aspx", true, false)]
        [InlineData("/Default.aspx?AETrace=1", false, false)]
        public void Trace_OnlyWithAETraceForASiteAdmin_AppendsTheReport(string url, bool siteAdmin, bool report)
        {
            SiteAdmin(siteAdmin);

            string html = Get(url);

            // The tiles render in every case, so the report is added to the page rather than
            // replacing it.
            Assert.Contains("ms-tileview-tile", html);
            Assert.Equal(report, html.Contains("<h3>Trace Log Report [Torvatec.WebPart.AEME.F]</h3>"));
            if (!report) return;
            // Each row is a label cell followed by a value cell; for Environment and
            // AuthenticationInfo() only the opening value cell is checked.
            foreach (string row in new[] { "Product Title</td><td>AEME tiles navigation web part", "Product Scope</td><td>Site", "Environment</td><td>",
                "AuthenticationInfo()</td><td>", "Current SP User</td><td>" + Environment.UserName })
                Assert.Contains("<td>" + row + "</td>", html);
            Assert.DoesNotContain("System base caption", html);
        }
    }
}
