/*
 * Checks the core diagnostics. TraceService builds an HTML report only when the request carries
 * trace=1 and the current user is a site admin; otherwise the report is just the table shell with
 * its caption. The test also checks that each log writer in the core and web part libraries writes
 * lines under its own area and category, each in its own format. Each expected line is compared as
 * a prefix of the last logged line, because exception lines go on with a stack trace.
 */
using System;
using System.Linq;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using RaldaDex.Class;
using Torvatec.Core.F.Class;
using Torvatec.Core.F.Features.FeatureMain;
using Torvatec.Core.SharePoint.F.FarmAdmin;
using Torvatec.Core.SharePoint.F.Log;
using Xunit;

namespace Torvatec.Tests.Core
{
    public class DiagnosticsTests : CoreTest
    {
        [Fact]
        public void TraceService_ForASiteAdminWithTrace1_BuildsTheReport()
        {
            new FeatureMainEventReceiver().FeatureInstalled(Feature(Site));
            Request("trace=1");

            var trace = new TraceService(CoreAssembly, "AnTorvatecCore");

            Assert.True(trace.IsEnabled);
            // The report is a table captioned with the solution name, with one row per item
            // checked, such as identity, edition, browser, web language and security. It has no
            // exception "Type" row.
            string report = trace.GetLog;
            Assert.StartsWith("<table", report);
            Assert.Contains("<caption>Torvatec.Core</caption>", report);
            foreach (string row in new[] { "IdentifierFull", "CoreLibraryWasDeployed", "LicensedEdition", "getBrowserInfo", "SPWeb.Language", "getSecurityInfo", @"TORVATEC\admin" })
                Assert.Contains("<td valign=\"middle\">" + row, report);
            Assert.DoesNotContain("<strong>Type: </strong>", report);
            // ClearLog empties the body and keeps the table shell.
            trace.ClearLog();
            Assert.EndsWith("<tbody></tbody></table>", trace.GetLog);
        }

        /// <summary>
        /// Either condition alone turns the report off: trace=1 for a user who is not a site admin,
        /// or a site admin with trace=0.
        /// </summary>
        [Theory]
        [InlineData("trace=1", false)]
        [InlineData("trace=0", true)]
        public void TraceService_WithoutTrace1OrForANonAdmin_IsDisabled_AndReportsNothing(string query, bool siteAdmin)
        {
            SPStandIn.SignIn(Site, SPStandIn.AddUser(Site, @"TORVATEC\user", siteAdmin));
            Request(query);
            var trace = new TraceService(CoreAssembly, "AnTorvatecCore");

            Assert.False(trace.IsEnabled);
            // The part before the header ends at the caption, and the body is empty.
            Assert.EndsWith("<caption>Torvatec.Core</caption>", trace.GetLog.Split(new[] { "<thead>" }, StringSplitOptions.None)[0]);
            Assert.EndsWith("<tbody></tbody></table>", trace.GetLog);
        }

        static readonly Exception Boom = new Exception("boom");
        /// <summary>
        /// Each constant is the area and category prefix one writer family uses. The families
        /// differ after it, in severity words such as "Warnings", "Method" or "Exception" and in
        /// separators such as ": " or "-".
        /// </summary>
        const string UslArea = "Torvatec USL Logging\tTorvatec.Core.SharePoint.F\t", BaseArea = "AnTorvatecCore\tAnTorvatecCore\t",
            UslLogArea = "TorvatecLog\tTorvatec.WebPart.AEME.F\t", DiagArea = "AnTorvatecCore\tAnTorvatecCoreDiagnostics\t";

        public static TheoryData<Action, string> Writers => new TheoryData<Action, string>
        {
            { () => Usl.WriteWarning("M", "m"), UslArea + "Warning\tHigh\tM : m" },
            { () => Usl.WriteException("M", Boom), UslArea + "Error\tUnexpected\tM : Message: boom | StackTrace: " },
            { () => AEBaseLog.WriteInfo("M", "m", typeof(Key)), BaseArea + "Info\tVerbose\tM in Torvatec.Core.SharePoint.F.FarmAdmin.Key: m" },
            { () => AEBaseLog.WriteWarning("M", "m"), BaseArea + "Warnings\tHigh\tM: m" },
            { () => AEBaseLog.WriteException("M", Boom), BaseArea + "Errors\tUnexpected\tM: boom. Stack trace: " },
            { () => new UslLog("Torvatec.WebPart.AEME.F").WriteInfo("M", "m"), UslLogArea + "Method\tVerbose\tM-m" },
            { () => new UslLog("Torvatec.WebPart.AEME.F").WriteWarning("M", "m", typeof(Key)), UslLogArea + "Warning\tHigh\tM - Torvatec.Core.SharePoint.F.FarmAdmin.Key-m" },
            { () => new UslLog("Torvatec.WebPart.AEME.F").WriteException("M", Boom), UslLogArea + "Exception\tUnexpected\tM-boom" },
            { () => Key.Set(SPFarm.Local, Guid.Empty, Key.PropertyKeySuffix.Version, "1.0"),
                DiagArea + "Info\tVerbose\t--> Added KeyValue Torvatec.00000000-0000-0000-0000-000000000000.Version: 1.0" },
            { () => { SPStandIn.SetBuildVersion("16.0.4351.1000"); SPVersion.GetInstalledEdition(); },
                DiagArea + "Warnings\tHigh\t<GetProductEdition failed to Determine a Valid MajorBuild>: 0" },
            { () => SPVersion.GetInstalledEdition(),
                DiagArea + "Errors\tUnexpected\tThe SharePoint InstalledProducts registry key could not be found or read. in Torvatec.Core.SharePoint.F.FarmAdmin.SPVersion: " },
        };

        [Theory]
        [MemberData(nameof(Writers))]
        public void EachLogWriter_WritesToTheAreaAndCategoryItDeclares(Action write, string line)
        {
            write();

            Assert.StartsWith(line, Log().Last());
        }
    }
}
