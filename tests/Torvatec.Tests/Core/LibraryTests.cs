/*
 * Exercises the read-side helpers of the core library against a farm prepared through SPStandIn,
 * Initialize and Key. These cover solution info from assembly attributes, CoreLibrary's verdict on
 * what the core solution needs, farm property keys, the list of registered solutions and their
 * dependants, the SharePoint version and edition, server lists, and assembly attribute reading.
 * Each test seeds the farm state first (solutions added, keys set, build version or registry
 * values written) and only then builds or queries the helper under test. Registry-based cases
 * write under HKLM and delete the parent tree in finally, so no product ids linger for later
 * tests.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using Microsoft.Win32;
using Torvatec.Core.F.Features.FeatureMain;
using Torvatec.Core.SharePoint.F;
using Torvatec.Core.SharePoint.F.FarmAdmin;
using Torvatec.Core.SharePoint.F.General;
using Torvatec.Core.SharePoint.F.License;
using Xunit;
using A = Torvatec.Core.SharePoint.F.General.AssemblyAttributes.Attributes;
using K = Torvatec.Core.SharePoint.F.FarmAdmin.Key.PropertyKeySuffix;

namespace Torvatec.Tests.Core
{
    public class LibraryTests : CoreTest
    {
        [Fact]
        public void TheQueriesDescribeTheInstalledCore()
        {
            // The core must be added and deployed as well as registered; otherwise CoreLibrary
            // reports Repair or Install instead of Nothing (see the last theory).
            SPStandIn.AddSolution(CoreId, "torvatec.core.wsp", true);
            new FeatureMainEventReceiver().FeatureInstalled(Feature(Site));

            // The solution id and product code are read from the core assembly.
            var info = new SolutionInfo(CoreAssembly, "AnTorvatecCore");
            Assert.Equal(CoreId, info.SolutionsId);
            Assert.Equal("0000f", info.ProductCode);
            // The minimum core version taken from the assembly equals the installed one, so no
            // action is needed.
            var core = new CoreLibrary(SPFarm.Local, info.MinCoreLibraryVersion);
            Assert.Equal(CoreLibrary.Action.Nothing, core.RequiredAction);
            Assert.Equal(ProductVersion, core.CurrentVersionInstalled);
            // Solutions is disposable; the single row shows the core is the only registered
            // solution here.
            using (var solutions = new Solutions(SPFarm.Local))
                Assert.Equal(Initialize.RegistrationFootPrint, solutions.GetTorvatecSolutions.Cast<DataRowView>().Single()[Solutions.SolutionRegistration]);
            // Property names are namespaced per solution, so only the part after the last dot is
            // compared, sorted, giving the six keys an install writes.
            Assert.Equal(new[] { "Assembly", "InstallDate", "LicenseKey", "Registration", "SolutionId", "Version" },
                Key.GetAllProperties(SPFarm.Local, CoreId).Keys.Select(k => k.Split('.').Last()).OrderBy(k => k));
            // Without a build set by the test, the farm reports a 2013 Foundation build and a
            // single server, the local machine, which is both the only front end and the email
            // server.
            Assert.Equal(2013, SPVersion.ProductVersionLong);
            Assert.Equal(SPVersion.BaseEdition.Foundation, SPVersion.GetInstalledEdition());
            Assert.Equal(1, Servers.NumberFrontEndServers);
            Assert.Equal(new[] { Environment.MachineName }, Servers.FrontEndServers);
            Assert.Equal(Environment.MachineName, Servers.EmailServer);
        }

        [Fact]
        public void Servers_CountOnlyApplicationAndSingleServers()
        {
            // The local machine already counts. The Application-role server is added to the front
            // ends but the WebFrontEnd-role server is not, which gives a count of 2.
            SPStandIn.AddServer("APP1", SPServerRole.Application);
            SPStandIn.AddServer("WFE1", SPServerRole.WebFrontEnd);

            Assert.Equal(2, Servers.NumberFrontEndServers);
            Assert.Equal(new[] { Environment.MachineName, "APP1" }, Servers.FrontEndServers);
        }

        [Fact]
        public void Key_SetReplacesAValue_GetAllPropertiesKeepsToTheSolution()
        {
            SPFarm farm = SPFarm.Local;
            Guid one = Guid.NewGuid(), other = Guid.NewGuid();
            Key.Set(farm, one, K.Version, "1.0");
            // A second Set on the same key replaces the value rather than adding another entry.
            Key.Set(farm, one, K.Version, "2.0");
            Key.Set(farm, other, K.Version, "3.0");

            Assert.Equal("2.0", Key.Get(farm, one, K.Version));
            // A key that was never set reads as an empty string.
            Assert.Equal("", Key.Get(farm, one, K.LicenseKey));
            // GetAllProperties returns only the keys of the given id, named by GetKeyNameSpace, so
            // the value stored for the other id does not appear.
            Assert.Equal(new Dictionary<string, string> { { Key.GetKeyNameSpace(one, K.Version), "2.0" } }, Key.GetAllProperties(farm, one));
        }

        [Fact]
        public void Solutions_ListsRegisteredSolutionsByNameDescending_AndTheDependantsOfTheCore()
        {
            Guid alpha = Guid.NewGuid(), beta = Guid.NewGuid();
            SPStandIn.AddSolution(alpha, "alpha.wsp", true);
            SPStandIn.AddSolution(beta, "beta.wsp", false);
            // gamma is added to the farm but never registered through Initialize.Set, so it is not
            // listed.
            SPStandIn.AddSolution(Guid.NewGuid(), "gamma.wsp", true);
            Initialize.Set(alpha, "Alpha", "1.0.0.0", "");
            // Only beta names the core's id as its dependency, which makes it the core's one
            // dependant even though it was added undeployed.
            Initialize.Set(beta, "Beta", "1.0.0.0", CoreId.ToString());

            using (var solutions = new Solutions(SPFarm.Local))
            {
                // Listed in descending display-name order: beta before alpha.
                Assert.Equal(new[] { "beta.wsp", "alpha.wsp" },
                    solutions.GetTorvatecSolutions.Cast<DataRowView>().Select(r => r[Solutions.SolutionDisplayName]));
                Assert.True(solutions.HasCoreDependency(CoreId));
                Assert.Equal(new Dictionary<string, string> { { "beta.wsp", "Online" } }, solutions.CoreDependentSolutions(CoreId));
                // ReturnMessage fills the dependency-check resource with one "--> name status"
                // line per dependant, each ending in a newline.
                Assert.Equal(string.Format(ResourceText.GetString("MSG_DEPENDENCY_CHECK"), "--> beta.wsp Online\n"), solutions.ReturnMessage);
                // An id that no solution depends on has no dependants.
                Assert.False(solutions.HasCoreDependency(Guid.NewGuid()));
            }
        }

        [Theory]
        [InlineData("14.0.7015.1000", 2010, 14)]
        [InlineData("15.0.4569.1000", 2013, 15)]
        [InlineData("16.0.4351.1000", 0, 16)]
        public void SPVersion_ReadsTheFarmBuild(string build, int year, int major)
        {
            // For example, 15.0.4569.1000 gives year 2013 and major 15, while a 16.x build gives
            // year 0 but still its major version.
            SPStandIn.SetBuildVersion(build);

            Assert.Equal(year, SPVersion.ProductVersionLong);
            Assert.Equal(major, SPVersion.ProductVersionShort);
            Assert.Equal(build, SPVersion.SPBuild);
        }

        [Theory]
        [InlineData("15.0", SPVersion.BaseEdition.Standard, "C5D855EE-F32B-4A1C-97A8-F0A28CE02F9C")]
        [InlineData("15.0", SPVersion.BaseEdition.Enterprise, "9FF54EBC-8C12-47D7-854F-3865D4BE8118", "B7D84C2B-0754-49E4-B7BE-7EE321DCE0A9")]
        [InlineData("15.0", SPVersion.BaseEdition.Foundation, "35466B1A-B17B-4DFB-A703-F74E2A1F5F5E")]
        [InlineData("14.0", SPVersion.BaseEdition.Enterprise, "88BED06D-8C6B-4E62-AB01-546D6005FE97")]
        public void SPVersion_GetInstalledEdition_TakesTheHighestInstalledProduct(string major, SPVersion.BaseEdition edition, params string[] products)
        {
            // Only the major version selects the registry path that GetInstalledEdition reads, so
            // the rest of the build is zeros.
            SPStandIn.SetBuildVersion(major + ".0.0");
            string path = @"SOFTWARE\Microsoft\Shared Tools\Web Server Extensions\" + major + @"\WSS\InstalledProducts";
            try
            {
                using (RegistryKey key = Registry.LocalMachine.CreateSubKey(path))
                {
                    // Each product id is written as a string value; the extra DWORD value checks
                    // that values which are not product strings are skipped. The Enterprise row
                    // with two ids checks that the higher edition wins.
                    for (int i = 0; i < products.Length; i++) key.SetValue("P" + i, products[i]);
                    key.SetValue("NotAProduct", 1, RegistryValueKind.DWord);
                }

                Assert.Equal(edition, SPVersion.GetInstalledEdition());
            }
            finally
            {
                // Removes the whole parent tree, including anything above the version key; false
                // means no exception if it is already gone.
                Registry.LocalMachine.DeleteSubKeyTree(@"SOFTWARE\Microsoft\Shared Tools\Web Server Extensions", false);
            }
        }

        [Theory]
        [InlineData(A.Assemblyname, "Torvatec.Tests")]
        [InlineData(A.Title, "Tests title")]
        [InlineData(A.Description, "Tests description")]
        [InlineData(A.Company, "Tests company")]
        [InlineData(A.Product, "Tests product")]
        [InlineData(A.Copyright, "Tests copyright")]
        [InlineData(A.Trademark, "Tests trademark")]
        [InlineData(A.AssemblyVersion, "1.2.3.4")]
        [InlineData(A.AssemblyFileVersion, "2.3.4.5")]
        [InlineData(A.AssemblyProductVersion, "3.4-test")]
        [InlineData(A.ReleaseDate, "2014-04-03")]
        public void AssemblyAttributes_GetReadsEachAttribute(A attribute, string expected)
        {
            // Reads from the test assembly itself, whose attributes carry the expected values.
            object value = AssemblyAttributes.Get(typeof(LibraryTests).Assembly, attribute);

            // ReleaseDate comes back as a DateTime, so it is formatted as a date; every other
            // attribute is compared through ToString.
            Assert.Equal(expected, value is DateTime date ? date.ToString("yyyy-MM-dd") : value.ToString());
        }

        [Fact]
        public void AssemblyAttributes_WithoutAReleaseDate_GivesMaxValue() =>
            Assert.Equal(DateTime.MaxValue, AssemblyAttributes.Get(CoreAssembly, A.ReleaseDate));

        /// <summary>
        /// Cases in order: not added gives Install; added but undeployed, or deployed but
        /// unregistered, gives Repair; an older registered version gives Update; the same version
        /// gives Nothing; an empty version makes the check fail and report Install with the
        /// exception text.
        /// </summary>
        [Theory]
        [InlineData(false, false, null, CoreLibrary.Action.Install, "Solution {0}-{1} is not installed.")]
        [InlineData(true, false, null, CoreLibrary.Action.Repair, "Solution {0}-{1} is not installed.")]
        [InlineData(true, true, null, CoreLibrary.Action.Repair, "Solution {0}-{1} requires completing installation.")]
        [InlineData(true, true, "0.9.0.0", CoreLibrary.Action.Update, "Solution {0}-{1} requires an update from version 0.9.0.0 to 1.0.0.0.")]
        [InlineData(true, true, "0.10.0.0", CoreLibrary.Action.Update, "Solution {0}-{1} requires an update from version 0.10.0.0 to 1.0.0.0.")]
        [InlineData(true, true, "1.0.0.0", CoreLibrary.Action.Nothing, "Solution {0}-{1} is correctly installed and functioning (core library version 1.0.0.0).")]
        [InlineData(true, true, "", CoreLibrary.Action.Install, "An unexpected condition occurred while checking the installation status of {0}-{1}.  Exception: ")]
        public void CoreLibrary_TellsWhatTheCoreSolutionNeeds(bool added, bool deployed, string registeredVersion, CoreLibrary.Action action, string message)
        {
            // The deployed flag only matters when the solution is added.
            if (added) SPStandIn.AddSolution(CoreId, "torvatec.core.wsp", deployed);
            // A null version means the core is never registered at all.
            if (registeredVersion != null) Initialize.Set(CoreId, "Torvatec.Core", registeredVersion, "");

            var core = new CoreLibrary(SPFarm.Local, "1.0.0.0");

            Assert.Equal(action, core.RequiredAction);
            // The message is matched by prefix because the last case appends the exception's
            // message after "Exception: ".
            Assert.StartsWith(string.Format(message, CoreLibrary.CoreSolutionName, CoreId), core.ReturnMessage);
        }
    }
}
