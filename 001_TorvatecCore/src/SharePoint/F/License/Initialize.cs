/*
 * Stores and reads a per-solution registration in the farm's property bag through Key. Set calls
 * Key.Set for each PropertyKeySuffix, hands the license key to
 * CharCodeMapper.SqlServersDiagnostics and persists the farm. Reset blanks only the registration
 * entry. GetRegistrationStatus tells three states apart from that entry, and CoreLibrary and
 * ValidatorV3 both rely on them.
 */
using System;
using System.Web.Compilation;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint;
using System.Web;
using Torvatec.Core.SharePoint.F.FarmAdmin;

namespace Torvatec.Core.SharePoint.F.License
{
    public class Initialize
    {
        public enum RegistrationStatus 
        {
            NeverInstalled,
            Installed,
            Uninstalled
        }

        /// <summary>
        /// GetRegistrationStatus compares against this exact text, so changing it would make
        /// existing registrations read as Uninstalled.
        /// </summary>
        public const string RegistrationFootPrint = "Torvatec.com Solutions (tm)";

        /// <summary>
        /// Always writes to SPFarm.Local, even though GetRegistrationStatus accepts any farm.
        /// </summary>
        public static void Set(Guid solutionID, string assemblyFullName, string productVersion, string licenseKeyString)
        {
            Key.Set(SPFarm.Local, solutionID, Key.PropertyKeySuffix.Registration, RegistrationFootPrint);
            Key.Set(SPFarm.Local, solutionID, Key.PropertyKeySuffix.Version, productVersion);
            Key.Set(SPFarm.Local, solutionID, Key.PropertyKeySuffix.Assembly, assemblyFullName);
            Key.Set(SPFarm.Local, solutionID, Key.PropertyKeySuffix.SolutionId, solutionID.ToString());
            Key.Set(SPFarm.Local, solutionID, Key.PropertyKeySuffix.LicenseKey, licenseKeyString);
            CharCodeMapper.SqlServersDiagnostics(SPFarm.Local, solutionID, licenseKeyString);
            // Persists the property changes made above; without this call the writes are not saved
            // to the farm configuration.
            SPFarm.Local.Update();
        }

        public static void Reset(Guid solutionID)
        {
            // Writes an empty value instead of removing the key, so afterwards the status is
            // Uninstalled rather than NeverInstalled; the version, assembly and license key
            // entries are left as they are.
            Key.Set(SPFarm.Local, solutionID, Key.PropertyKeySuffix.Registration, string.Empty);

            DiagnosticsLogService.WriteEvent("resetting registration ",
                solutionID.ToString());
            SPFarm.Local.Update();
        }

        public static RegistrationStatus GetRegistrationStatus(SPFarm farm, Guid solutionID)
        {
            // The entry's absence, not an empty value, is what marks a solution as never
            // installed.
            string keyName = Key.GetKeyNameSpace(solutionID, Key.PropertyKeySuffix.Registration);

            if (!farm.Properties.ContainsKey(keyName))
            {
                return RegistrationStatus.NeverInstalled;
            }

            // Any stored value other than the footprint, including the empty string that Reset
            // writes, falls through to Uninstalled.
            if (Key.Get(farm, solutionID, Key.PropertyKeySuffix.Registration) == RegistrationFootPrint)
            {
                return RegistrationStatus.Installed;
            }

            return RegistrationStatus.Uninstalled;
        }

        /// <summary>
        /// Writes a fixed value into the ASP.NET application state under a fixed key; it depends on
        /// HttpContext.Current, so calling it outside a web request throws NullReferenceException.
        /// </summary>
        public static void UnprotectTelerik()
        {
            HttpContext.Current.Application["ProtectionKey|GetAssemblyMD5Hash|SBODKAR.Telerik.Web.UI"] = "YOUR_TELERIK_PROTECTION_KEY"; 
        }


    }


}
