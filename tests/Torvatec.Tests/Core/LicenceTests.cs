/*
 * Checks how ValidatorV3 judges a core installation that has no licence key or an unusable one.
 * Without a key, the core runs a 30-day trial counted from the recorded install date and is
 * blocked once that period has passed. Keys that fail the validator's checks are blocked at once.
 * Each test writes the registration and install date into the farm keys before building the
 * validator, which reads them.
 */
using System;
using Microsoft.SharePoint.Administration;
using Torvatec.Core.F.Features.FeatureMain;
using Torvatec.Core.SharePoint.F.FarmAdmin;
using Torvatec.Core.SharePoint.F.General;
using Torvatec.Core.SharePoint.F.License;
using Xunit;

namespace Torvatec.Tests.Core
{
    // No valid licence key is made here: every key below is refused by the check.
    public class LicenceTests : CoreTest
    {
        [Fact]
        public void WithoutAKey_TheInstalledCoreRunsItsThirtyDayTrial()
        {
            // Installing records the install date as now, so the trial has just begun.
            new FeatureMainEventReceiver().FeatureInstalled(Feature(Site));
            var info = new SolutionInfo(CoreAssembly, "AnTorvatecCore");

            var licence = new ValidatorV3(info.SolutionsId, info.ProductCode);

            Assert.True(licence.IsEnabled);
            // During the trial the edition reads "Expiration" and 9999 front-end servers are
            // allowed.
            Assert.Equal("Expiration", licence.LicensedEdition);
            Assert.Equal(9999, licence.LicensedFrontendServers);
            Assert.Null(licence.ErrorMessageOutput);
            Assert.Matches("Expiration detected after (29|30) days\\.", licence.StatusTag());
        }

        [Fact]
        public void WithoutAKey_FortyDaysAfterTheRecordedInstall_IsBlocked()
        {
            Initialize.Set(CoreId, CoreAssembly.FullName, ProductVersion, "");
            var installed = DateTime.UtcNow.AddDays(-40);
            // The install date is stored in round-trip "o" format; 40 days back is past the 30-day
            // trial.
            Key.Set(SPFarm.Local, CoreId, Key.PropertyKeySuffix.InstallDate, installed.ToString("o"));

            var licence = new ValidatorV3(CoreId, "0000f");

            Assert.False(licence.IsEnabled);
            Assert.Equal("Blocked", licence.LicensedEdition);
            // The expiry is the install date plus 30 days, compared by date only.
            Assert.Equal(installed.AddDays(30).Date, licence.ExpirationDate.Date);
            Assert.Contains("<strong>Expiration detected.</strong>", licence.StatusTag());
        }

        [Theory]
        [InlineData("XXXX-LK-1-2-3-4", "Incorrect License")]
        [InlineData("0000f-LK-1-2-3-0", null)]
        public void AKeyForAnotherProductOrWithAWrongChecksum_IsExpired(string key, string error)
        {
            Initialize.Set(CoreId, CoreAssembly.FullName, ProductVersion, key);

            var licence = new ValidatorV3(CoreId, "0000f");

            Assert.False(licence.IsEnabled);
            Assert.Equal("Blocked", licence.LicensedEdition);
            Assert.True(licence.ExpirationDate < DateTime.Now);
            Assert.Equal(error, licence.ErrorMessageOutput);
            // The status tag shows the error message in bold, or the expiration text when there is
            // none.
            Assert.Contains("<strong>" + (error ?? "Expiration detected.") + "</strong>", licence.StatusTag());
        }
    }
}
