/*
 * Covers the solution helpers. SolutionInfo reads assembly metadata, and AEFeature and the web
 * part's clean-up class remove and rewrite .webpart files in the site's web part gallery.
 * SPVersion derives the product year and the installed edition from the farm build and the
 * InstalledProducts registry key. The file also checks the line format AEUslLog writes and the
 * scope that turns item event firing off. Gallery lookups ignore the case of the name, as the
 * mixed-case file names show.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Text;
using ALTEVEL.SharePoint.Core.AELog;
using ALTEVEL.SharePoint.Core.AESolution;
using ALTEVEL.SharePoint.Core.AEUtilities;
using Microsoft.SharePoint;
using Microsoft.Win32;
using Xunit;

namespace Torvatec.Tests.Altevel
{
    public class SolutionHelperTests : AltevelTest
    {
        /// <summary>
        /// The clean-up class is reached by its full type name and its members are called through
        /// Invoke.
        /// </summary>
        const string CleanUp = "Torvatec.WebPart.Aeme.F.Class.Base.AEBaseFeatureCleanUp";

        /// <summary>
        /// The site's web part gallery, fetched again on every read so each assertion sees the
        /// current items.
        /// </summary>
        SPList Gallery => Site.GetCatalog(SPListTemplateType.WebPartCatalog);

        [Fact]
        public void ASolutionDescribesItself_AndRemovesItsWebPartFromTheGallery()
        {
            var info = new SolutionInfo(WebPartAssembly, "Torvatec.WebPart.Aeme.F");
            SPStandIn.AddFile(Gallery, "Other.webpart", null);
            SPStandIn.AddFile(Gallery, "Sample.webPart", null);

            // A lower-case name still removes "Sample.webPart", because the name match ignores
            // case.
            AEFeature.RemoveWebPartFromGallery(Site, "sample.webpart");

            // These values come from WebPartAssembly's metadata, and IdentifierFull equals Asm.
            Assert.Equal((Asm, "AEME tiles navigation web part", "1.0.0.0", "1"), (info.IdentifierFull, info.Title, info.AssemblyVersion, info.FileVersionRevision));
            Assert.Equal(("{dd5d02ab-7018-4e58-a9ff-631aa94c7384}", "Site", "15.0.0.0"), (info.ProductCode, info.Scope, info.MinCoreLibraryVersion));
            Assert.Equal(new Guid("4af53d79-d7fd-44d2-955e-b34a02be0131"), info.SolutionsId);
            Assert.Equal(new Guid("f0e99801-4835-4984-ad9a-bb451eeabf9f"), info.FeatureId);
            // Both values come from the farm build: SPBuild is the full build string and
            // ProductVersionLong is the year, so a major version of 15 gives 2013.
            Assert.Equal((2013, "15.0.4569.1000"), (SPVersion.ProductVersionLong, SPVersion.SPBuild));
            Assert.Equal(new[] { "Other.webpart" }, Gallery.Items.Select(i => i.Name));
            // The name is logged first, and then the result of the deletion.
            Assert.Equal(new[] { "WebPart Name : sample.webpart", "Deleting Web Part : WebPart successfully deleted from the gallery" }, Messages());
        }

        /// <summary>
        /// The last log line shows the outcome. A part that is not there gives a warning, and an
        /// empty gallery stops after the name is logged. A match in any case logs success.
        /// AEFeature and the clean-up class write the same lines.
        /// </summary>
        [Theory]
        [InlineData(false, "Other.webpart", "Warning\tHigh\tDeleting Web Part : Could not find the web part in the gallery")]
        [InlineData(false, null, "Info\tVerbose\tWebPart Name : Sample.webpart")]
        [InlineData(true, "SAMPLE.webpart", "Info\tVerbose\tDeleting Web Part : WebPart successfully deleted from the gallery")]
        [InlineData(true, "Other.webpart", "Warning\tHigh\tDeleting Web Part : Could not find the web part in the gallery")]
        [InlineData(true, null, "Info\tVerbose\tWebPart Name : Sample.webpart")]
        public void RemoveWebPartFromGallery_WarnsWhenMissing_AndSkipsAnEmptyGallery(bool cleanUp, string inGallery, string lastLine)
        {
            if (inGallery != null) SPStandIn.AddFile(Gallery, inGallery, null);

            if (cleanUp) Invoke(CleanUp, "RemoveWebPartFromGallery", Site, "Sample.webpart");
            else AEFeature.RemoveWebPartFromGallery(Site, "Sample.webpart");

            // Usl is the area prefix of each logged line, and only the final line is compared.
            Assert.Equal(Usl + lastLine, Log().Last());
            Assert.DoesNotContain(Gallery.Items, i => i.Name.Equals("Sample.webpart", StringComparison.OrdinalIgnoreCase));
        }

        [Fact]
        public void SetWebPartFromGallery_MovesTheImagePathsToThe15Hive()
        {
            // The two image paths differ only in case.
            SPListItem part = SPStandIn.AddFile(Gallery, "Sample.webpart", Encoding.UTF8.GetBytes("<i>/_Layouts/Images/a.png /_layouts/images/b.png</i>"));

            Invoke(CleanUp, "SetWebPartFromGallery", Site, "sample.webpart");

            // Only the "/_Layouts/Images/" spelling gets 15 inserted after "_Layouts"; the
            // lower-case path is left as it was.
            Assert.Equal("<i>/_Layouts/15/Images/a.png /_layouts/images/b.png</i>", Encoding.UTF8.GetString(part.File.OpenBinary()));
        }

        /// <summary>
        /// A major version of 14 maps to 2010 and a major version of 16 maps to 2016.
        /// </summary>
        [Theory]
        [InlineData("14.0.7015.1000", 2010)]
        [InlineData("16.0.4351.1000", 2016)]
        public void SPVersion_ReadsTheYearFromTheFarmBuild(string build, int year)
        {
            SPStandIn.SetBuildVersion(build);

            Assert.Equal(year, SPVersion.ProductVersionLong);
        }

        /// <summary>
        /// Each case sets the build and writes the listed product codes into the InstalledProducts
        /// key of the matching hive. The expected edition is the highest one found; for example,
        /// the 15.0 case that lists two codes expects Standard.
        /// </summary>
        [Theory]
        [InlineData("15.0", "15.0", SPVersion.BaseEdition.Enterprise, "B7D84C2B-0754-49E4-B7BE-7EE321DCE0A9")]
        [InlineData("15.0", "15.0", SPVersion.BaseEdition.Standard, "9FF54EBC-8C12-47D7-854F-3865D4BE8118", "CBF97833-C73A-4BAF-9ED3-D47B3CFF51BE")]
        [InlineData("14.0", "14.0", SPVersion.BaseEdition.Enterprise, "D5595F62-449B-4061-B0B2-0CBAD410BB51")]
        [InlineData("16.0", "16.0", SPVersion.BaseEdition.Standard, "C5D855EE-F32B-4A1C-97A8-F0A28CE02F9C")]
        [InlineData("15.0", "15.0", SPVersion.BaseEdition.Foundation, "35466B1A-B17B-4DFB-A703-F74E2A1F5F5E")]
        public void SPVersion_GetInstalledEdition_TakesTheHighestProductInTheHiveOfTheBuild(string build, string hive, SPVersion.BaseEdition edition, params string[] products)
        {
            SPStandIn.SetBuildVersion(build + ".0.0");
            // The product table is built on its first read: make each case a first read.
            typeof(SPVersion).GetField("products", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
            try
            {
                using (RegistryKey key = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\Microsoft\Shared Tools\Web Server Extensions\" + hive + @"\WSS\InstalledProducts"))
                {
                    for (int i = 0; i < products.Length; i++) key.SetValue("P" + i, products[i]);
                    // A DWORD value sits beside the product strings, and the expected edition
                    // shows that it is not counted as a product.
                    key.SetValue("NotAProduct", 1, RegistryValueKind.DWord);
                }

                Assert.Equal(edition, SPVersion.GetInstalledEdition());
            }
            finally
            {
                // Runs even when the assertion fails. Passing false means a tree that is already
                // gone is not an error.
                Registry.LocalMachine.DeleteSubKeyTree(@"SOFTWARE\Microsoft\Shared Tools\Web Server Extensions", false);
            }
        }

        /// <summary>
        /// Each entry pairs a writer call with the expected line after the area and category. The
        /// line holds severity and level, then the method name, then the type's full name in
        /// brackets when a type is given, then the message. Exceptions add the exception message
        /// and a stack trace label.
        /// </summary>
        public static TheoryData<Action<AEUslLog>, string> Writers => new TheoryData<Action<AEUslLog>, string>
        {
            { log => log.WriteInfo("M", "m"), "Info\tVerbose\tM : m" },
            { log => log.WriteInfo("M", "m", typeof(AELists)), "Info\tVerbose\tM [ALTEVEL.SharePoint.Core.AESolution.AELists] : m" },
            { log => log.WriteWarning("M", "m"), "Warning\tHigh\tM : m" },
            { log => log.WriteWarning("M", "m", typeof(AELists)), "Warning\tHigh\tM [ALTEVEL.SharePoint.Core.AESolution.AELists] : m" },
            { log => log.WriteException("M", new Exception("boom")), "Error\tUnexpected\tM : Message: boom | StackTrace: " },
            { log => log.WriteException("M", new Exception("boom"), typeof(AELists)), "Error\tUnexpected\tM [ALTEVEL.SharePoint.Core.AESolution.AELists] : Message: boom | StackTrace: " },
        };

        [Theory]
        [MemberData(nameof(Writers))]
        public void UslLog_WritesUnderTheSolutionsArea(Action<AEUslLog> write, string line)
        {
            // The solution name passed to the constructor becomes the category that follows the
            // fixed area name.
            write(new AEUslLog("My.Solution"));

            // Single requires that one call writes exactly one line.
            Assert.Equal("AE USL Logging\tMy.Solution\t" + line, Log().Single());
        }

        /// <summary>
        /// Exposes the protected EventFiringEnabled flag, so the test can read the current firing
        /// state.
        /// </summary>
        class Receiver : SPItemEventReceiver
        {
            public bool Firing => EventFiringEnabled;
        }

        [Fact]
        public void DisabledItemEventsScope_TurnsEventFiringOff_AndRestoresWhatItFound()
        {
            var receiver = new Receiver();

            // The scopes are nested. Disposing the inner scope restores the "off" state the outer
            // scope set, and only disposing the outer scope turns firing back on.
            using (new AEEventReceiver.DisabledItemEventsScope())
            {
                using (new AEEventReceiver.DisabledItemEventsScope())
                    Assert.False(receiver.Firing);
                Assert.False(receiver.Firing);
            }

            Assert.True(receiver.Firing);
        }
    }
}
