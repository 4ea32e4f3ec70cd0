/*
 * Drives the core and main feature event receivers directly, using properties from Feature(...),
 * and checks what they leave behind. For the core receiver that is the Info log lines each event
 * writes. For the main receiver it is the farm property keys that installing, upgrading and
 * uninstalling set, keep or reset. Registration is read back through the Status property after
 * each receiver call, so every assertion sees the state that call produced. The order of calls
 * within a test matters: the reinstall and uninstall checks depend on an earlier FeatureInstalled
 * or Initialize.Set having written the keys.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using Torvatec.Core.F.Features.FeatureCore;
using Torvatec.Core.F.Features.FeatureMain;
using Torvatec.Core.SharePoint.F.FarmAdmin;
using Torvatec.Core.SharePoint.F.License;
using Xunit;
using K = Torvatec.Core.SharePoint.F.FarmAdmin.Key.PropertyKeySuffix;

namespace Torvatec.Tests.Core
{
    public class FeatureTests : CoreTest
    {
        /// <summary>
        /// Prefix shared by every Info line the core receiver writes: tab-separated fields ending
        /// in a tab, so the message text follows directly after it.
        /// </summary>
        const string UslInfo = "Torvatec USL Logging\tTorvatec.Core.SharePoint.F\tInfo\tVerbose\t";

        /// <summary>
        /// An expression-bodied property, so it is evaluated each time an assertion reads it rather
        /// than once.
        /// </summary>
        static Initialize.RegistrationStatus Status => Initialize.GetRegistrationStatus(SPFarm.Local, CoreId);

        [Fact]
        public void EachCoreFeatureEventLogsStartingAndFinished()
        {
            var receiver = new FeatureCoreEventReceiver();
            // The parent here is the root web, which FeatureUpgrading uses to log the web it
            // upgrades; the next test passes the site instead and gets an error.
            SPFeatureReceiverProperties properties = Feature(Site.RootWeb);
            receiver.FeatureInstalled(properties);
            receiver.FeatureActivated(properties);
            // Upgrade action name with an empty parameter dictionary.
            receiver.FeatureUpgrading(properties, "Upgrade", new Dictionary<string, string>());
            receiver.FeatureDeactivating(properties);
            receiver.FeatureUninstalling(properties);

            // The expected log follows the call order. Upgrading adds two lines, for the executing
            // user and the web URL, and only Uninstalling writes Finished without the "()".
            Assert.Equal(new[]
            {
                "FeatureInstalled : Starting", "FeatureInstalled() : Finished",
                "FeatureActivated : Starting", "FeatureActivated() : Finished",
                "FeatureUpgrading : Starting", @"Executed by User : TORVATEC\admin", "Upgrading on Web : http://127.0.0.1",
                "FeatureUpgrading() : Finished",
                "FeatureDeactivating : Starting", "FeatureDeactivating() : Finished",
                "FeatureUninstalling : Starting", "FeatureUninstalling : Finished"
            }.Select(m => UslInfo + m), Log());
        }

        [Fact]
        public void FeatureCoreUpgrading_WhenTheParentIsNoWeb_LogsTheErrorAndFinishes()
        {
            // With the site rather than a web as parent, the upgrade fails inside the receiver,
            // and the test expects that to be logged rather than thrown.
            new FeatureCoreEventReceiver().FeatureUpgrading(Feature(Site), "Upgrade", new Dictionary<string, string>());

            string[] log = Log();
            // Three lines: Starting, then the Error/Unexpected line carrying the exception
            // message, then Finished, which shows that Finished is still written after the
            // failure.
            Assert.Equal(3, log.Length);
            Assert.StartsWith("Torvatec USL Logging\tTorvatec.Core.SharePoint.F\tError\tUnexpected\tFeatureUpgrading() : Message: ", log[1]);
            Assert.Equal(UslInfo + "FeatureUpgrading() : Finished", log[2]);
        }

        [Fact]
        public void FeatureInstalled_RegistersTheCoreInTheFarm()
        {
            new FeatureMainEventReceiver().FeatureInstalled(Feature(Site));

            SPFarm farm = SPFarm.Local;
            Assert.Equal(Initialize.RegistrationStatus.Installed, Status);
            // Installing writes the registration footprint, the current version, the assembly's
            // full name and the solution id under the core's id.
            Assert.Equal(Initialize.RegistrationFootPrint, Key.Get(farm, CoreId, K.Registration));
            Assert.Equal(ProductVersion, Key.Get(farm, CoreId, K.Version));
            Assert.Equal(CoreAssembly.FullName, Key.Get(farm, CoreId, K.Assembly));
            Assert.Equal(CoreId.ToString(), Key.Get(farm, CoreId, K.SolutionId));
            // Key.Get gives an empty string for the licence key, so a fresh install records no
            // key.
            Assert.Equal("", Key.Get(farm, CoreId, K.LicenseKey));
            // The install date is read back through the licence validator and must fall within the
            // last minute, so install stores the current UTC time.
            Assert.InRange(new ValidatorV3(CoreId, "0000f").InstallDate, DateTime.UtcNow.AddMinutes(-1), DateTime.UtcNow);
        }

        [Fact]
        public void FeatureInstalled_OnASharePoint2010Farm_RefusesWithTheCompatibilityMessage()
        {
            // A 14.x build makes the farm report SharePoint 2010, which the main feature does not
            // accept.
            SPStandIn.SetBuildVersion("14.0.7015.1000");

            var ex = Assert.Throws<SPException>(() => new FeatureMainEventReceiver().FeatureInstalled(Feature(Site)));
            // The refusal message lists the accepted editions, each followed by "; ".
            Assert.Equal(string.Format(SPAddResourceStrings.CONSIsDenied, "2013 Foundation; 2013 Standard; 2013 Enterprise; "), ex.Message);
            // A refused install leaves nothing registered.
            Assert.Equal(Initialize.RegistrationStatus.NeverInstalled, Status);
        }

        [Fact]
        public void Reinstalling_KeepsTheFirstInstallDate()
        {
            var receiver = new FeatureMainEventReceiver();
            SPFeatureReceiverProperties properties = Feature(Site);
            receiver.FeatureInstalled(properties);
            string installDate = Key.Get(SPFarm.Local, CoreId, K.InstallDate);
            // The pause means a rewritten install date would differ from the first one; without it
            // the equality below could pass even if reinstalling overwrote the date.
            Thread.Sleep(20);

            receiver.FeatureUninstalling(properties);
            receiver.FeatureInstalled(properties);

            Assert.Equal(Initialize.RegistrationStatus.Installed, Status);
            Assert.Equal(installDate, Key.Get(SPFarm.Local, CoreId, K.InstallDate));
        }

        [Fact]
        public void UpgradeRegistersTheAssemblyVersion_UninstallWarnsOfDependantsAndResets()
        {
            var receiver = new FeatureMainEventReceiver();
            SPFeatureReceiverProperties properties = Feature(Site);
            Initialize.Set(CoreId, "Torvatec.Core, Version=0.9.0.0", "0.9.0.0", "");
            Guid dependant = Guid.NewGuid();
            // A deployed solution registered with the core's id as its last Initialize.Set
            // argument, which makes it a dependant of the core.
            SPStandIn.AddSolution(dependant, "torvatec.webpart.wsp", true);
            Initialize.Set(dependant, "Torvatec.WebPart", "1.0.0.0", CoreId.ToString());

            receiver.FeatureUpgrading(properties, "Upgrade", new Dictionary<string, string>());
            Assert.Equal(ProductVersion, Key.Get(SPFarm.Local, CoreId, K.Version));
            Assert.Equal(CoreAssembly.FullName, Key.Get(SPFarm.Local, CoreId, K.Assembly));

            receiver.FeatureUninstalling(properties);
            Assert.Equal(Initialize.RegistrationStatus.Uninstalled, Status);
            // Uninstalling with a dependant writes exactly one High warning naming the solution
            // and its status, and still resets the registration.
            Assert.Single(Log(), l => l.StartsWith("AnTorvatecCore\tAnTorvatecCore\tWarnings\tHigh\t")
                && l.Contains("--> torvatec.webpart.wsp Online"));
        }

        [Fact]
        public void FeatureUninstalling_WithoutDependants_LogsNoDependencyAndResets()
        {
            var receiver = new FeatureMainEventReceiver();
            SPFeatureReceiverProperties properties = Feature(Site);
            receiver.FeatureInstalled(properties);

            receiver.FeatureUninstalling(properties);

            Assert.Equal(Initialize.RegistrationStatus.Uninstalled, Status);
            // With no dependant, only a Verbose note is logged and no warning line appears at all.
            Assert.Contains("AnTorvatecCore\tAnTorvatecCore\tInfo\tVerbose\tWriteCheckedDependencyError: No core dependency found", Log());
            Assert.DoesNotContain(Log(), l => l.Contains("\tWarnings\t"));
        }
    }
}
