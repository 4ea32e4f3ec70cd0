using System;
using System.Globalization;
using Microsoft.SharePoint.Administration;
using Torvatec.Core.SharePoint.F.FarmAdmin;

namespace Torvatec.Core.SharePoint.F.License
{
    /// <summary>
    /// Keeps a solution's install date in the farm properties (the InstallDate key, as round-trip text)
    /// </summary>
    internal class CharCodeMapper
    {
        /// <summary>
        /// Records the install date at the first registration; a later registration keeps it
        /// </summary>
        internal static void SqlServersDiagnostics(SPFarm farm, Guid solutionID, string licenseKeyString)
        {
            if (Key.Get(farm, solutionID, Key.PropertyKeySuffix.InstallDate) == string.Empty)
            {
                Key.Set(farm, solutionID, Key.PropertyKeySuffix.InstallDate, DateTime.UtcNow.ToString("o", CultureInfo.InvariantCulture));
            }
        }

        /// <summary>
        /// Gets the recorded install date; throws when none is recorded
        /// </summary>
        internal static DateTime SqlServersDiagnostics(SPFarm farm, Guid solutionID)
        {
            return DateTime.Parse(Key.Get(farm, solutionID, Key.PropertyKeySuffix.InstallDate), CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind);
        }
    }
}
