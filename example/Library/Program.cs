// Library example: sets up a stand-in SharePoint farm, calls the Torvatec core (001) and the ALTEVEL core (002) on it, prints what they return.
using System;
using System.Data;
using System.IO;
using ALTEVEL.SharePoint.Core.AELog;
using ALTEVEL.SharePoint.Core.AESolution;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using Torvatec.Core.F.Features.FeatureMain;
using Torvatec.Core.SharePoint.F.FarmAdmin;
using Torvatec.Core.SharePoint.F.General;
using Torvatec.Core.SharePoint.F.License;
using AESolutionInfo = ALTEVEL.SharePoint.Core.AEUtilities.SolutionInfo;
using AESPVersion = ALTEVEL.SharePoint.Core.AEUtilities.SPVersion;

namespace ExampleLibrary
{
    internal static class Program
    {
        enum Setting { Theme }

        // A calling solution's property bag, at site collection level.
        class SettingsBag : AEPropertyBag
        {
            public SettingsBag(SPSite site) : base(site, new AEUslLog("ExampleLibrary")) { }
        }

        static void Main()
        {
            // The farm (SharePoint 2013 unless SP_BUILD_VERSION says otherwise), a site collection with the current user as site admin, the core solution deployed.
            if (string.IsNullOrEmpty(Environment.GetEnvironmentVariable("SP_ULS_LOG")))
                Environment.SetEnvironmentVariable("SP_ULS_LOG", Path.Combine(Path.GetTempPath(), "library-example-uls.log"));
            SPSite site = SPStandIn.CreateSite("http://127.0.0.1/");
            SPStandIn.SignIn(site, SPStandIn.AddUser(site, Environment.UserName, true));
            var core = new SolutionInfo(typeof(FeatureMainEventReceiver).Assembly, "AnTorvatecCore");
            SPStandIn.AddSolution(core.SolutionsId, "torvatec.core.wsp", true);

            // 001: the core's install receiver, as SharePoint runs it, then the library's queries.
            new FeatureMainEventReceiver().FeatureInstalled(SPStandIn.ActivateFeature(site, core.FeatureId, core.SolutionsId));
            var library = new CoreLibrary(SPFarm.Local, core.MinCoreLibraryVersion);
            Console.WriteLine("Core library: " + library.RequiredAction + ": " + library.ReturnMessage);
            using (var solutions = new Solutions(SPFarm.Local))
                foreach (DataRowView row in solutions.GetTorvatecSolutions)
                    Console.WriteLine("Registered solution: " + row[Solutions.SolutionDisplayName] + " (" + row[Solutions.SolutionRegistration] + ")");
            var licence = new ValidatorV3(core.SolutionsId, core.ProductCode);
            Console.WriteLine("Licence: " + licence.LicensedEdition + ", enabled " + licence.IsEnabled + ", expires " + licence.ExpirationDate.ToString("yyyy-MM-dd"));

            // 002: the ALTEVEL core on the same farm.
            var solution = new AESolutionInfo(typeof(AELists).Assembly, "Torvatec.WebPart.Aeme.F");
            Console.WriteLine("Solution: " + solution.Title + " " + solution.AssemblyVersion + ", id " + solution.SolutionsId + ", SharePoint " + AESPVersion.ProductVersionLong);
            SPWeb web = site.RootWeb;
            SPList tasks = web.Lists[web.Lists.Add("Tasks", "Example tasks", SPListTemplateType.Tasks)];
            AELists.SetListAllowDelete(web, "Lists/Tasks", false);
            Console.WriteLine("List Lists/Tasks: exists " + AELists.ListExists(web, "Lists/Tasks") + ", deletable " + tasks.AllowDeletion);
            Console.WriteLine("New task form: " + AELists.ListItemFormUrl(tasks.ContentTypes[0], PAGETYPE.PAGE_NEWFORMDIALOG, "/"));
            var bag = new SettingsBag(site);
            bag.Save(Setting.Theme, "dark");
            Console.WriteLine("Property " + bag.GetPropertyBagPrefix + Setting.Theme + " = " + bag.Get(Setting.Theme));
            Console.WriteLine("Layouts file: " + new AESites("ExampleLibrary").GetFileFromSiteLayout(web, "app.js"));
        }
    }
}
