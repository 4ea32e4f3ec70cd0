/*
 * Works out the license state of one solution. A constructor gathers the farm, solution ID,
 * product code and license key, which is either read from the farm or passed in, plus an install
 * date. licenseManagerInitialize then turns the key into a numeric license code and an expiry
 * date, and licenseVersionCodeEvaluation looks that code up in a fixed table to set the edition,
 * the allowed front-end server count and IsEnabled. StatusTag later builds an HTML notice from the
 * same state. Any exception during construction is logged and kept in ErrorMessageOutput, and
 * fields not yet set keep their defaults, so IsEnabled stays false.
 */
using System;
using System.Data;
using System.Linq;
using Torvatec.Core.SharePoint.F.FarmAdmin;

using Microsoft.SharePoint.Administration;

namespace Torvatec.Core.SharePoint.F.License
{
    public class ValidatorV3
    {
        protected bool isEnabled;
        protected SPFarm currentFarm;
        protected Guid solutionSolutionID;
        protected string solutionProductCode;
        protected DateTime installDate;
        protected DateTime expirationDate;
        protected string licenseKey;
        /// <summary>
        /// Holds a value from the LicenseCode column of the table in licenseVersionCodeEvaluation;
        /// StatusTag also branches on it.
        /// </summary>
        protected int licenseVersionCode;
        protected int licensedFrontendServers;
        protected string licensedEdition;
        protected string errorMessageOutput;

        public ValidatorV3(Guid solutionId, string productCode)
        {
            try
            {
                currentFarm = SPFarm.Local;
                solutionSolutionID = solutionId;
                solutionProductCode = productCode;

                licenseKey = Key.Get(currentFarm, solutionSolutionID, Key.PropertyKeySuffix.LicenseKey);

                // A solution that was never registered has no stored install date, so the trial
                // period is counted from the current time.
                if (Initialize.GetRegistrationStatus(SPFarm.Local, solutionId) == Initialize.RegistrationStatus.NeverInstalled)
                {
                    installDate = DateTime.UtcNow;
                }
                else
                {
                    installDate = CharCodeMapper.SqlServersDiagnostics(currentFarm, solutionId);
                }

                this.licenseManagerInitialize();
            }
            catch (Exception e)
            {
                errorMessageOutput = ResourceText.Get("Torvatec solution license manager, 7)");
                DiagnosticsLogService.WriteEvent(errorMessageOutput, e);
            }

        }

        /// <summary>
        /// Same as the first constructor, except that it uses the given key instead of reading the
        /// one stored in the farm.
        /// </summary>
        public ValidatorV3(Guid solutionId, string productCode, string licenseKey)
        {
            try
            {
                currentFarm = SPFarm.Local;
                solutionSolutionID = solutionId;
                solutionProductCode = productCode;
                this.licenseKey = licenseKey;

                if (Initialize.GetRegistrationStatus(SPFarm.Local, solutionId) == Initialize.RegistrationStatus.NeverInstalled)
                {
                    installDate = DateTime.UtcNow;
                }
                else
                {
                    installDate = CharCodeMapper.SqlServersDiagnostics(currentFarm, solutionId);
                }

                this.licenseManagerInitialize();
            }
            catch (Exception e)
            {
                errorMessageOutput = ResourceText.Get("Torvatec solution license manager, 7)");
                DiagnosticsLogService.WriteEvent(errorMessageOutput, e);
            }

        }

        public string ErrorMessageOutput
        {
            get { return errorMessageOutput; }
        }

        public DateTime ExpirationDate
        {
            get { return expirationDate; }
        }

        public DateTime InstallDate
        {
            get { return installDate; }
        }

        public string LicenseKey
        {
            get { return licenseKey; }
        }

        public string LicensedEdition
        {
            get { return licensedEdition; }
        }

        public int LicensedFrontendServers
        {
            get { return licensedFrontendServers; }
        }

        public bool IsEnabled
        {
            get { return isEnabled; }
        }

        /// <summary>
        /// Starts from code 1 with no expiry, then takes one of three paths: no key means a 30-day
        /// window from the install date, a key with a wrong prefix or checksum is expired as of
        /// yesterday, and a valid key sets the code and expiry from its fields.
        /// </summary>
        private void licenseManagerInitialize()
        {
            licenseVersionCode = 1;
            expirationDate = DateTime.MaxValue;

            if (!string.IsNullOrEmpty(licenseKey))
            {
                // The key is expected to have six dash-separated fields: product code, "LK", d1,
                // d2, license code and checksum. Fewer fields throw IndexOutOfRangeException and
                // non-numeric fields throw FormatException, and the constructor catches both.
                string[] licValues = licenseKey.Split(new char[] { '-' });
                if ((licValues[0] == solutionProductCode) && (licValues[1] == "LK"))
                {
                    int d1 = int.Parse(licValues[2]);
                    int d2 = int.Parse(licValues[3]);
                    int ex = int.Parse(licValues[4]);
                    // Builds v from the third and fourth characters of the product code, counting
                    // 'A' as 1; for a code ending in "AB" this gives 1*1000 + 2 = 1002. The
                    // product code therefore needs at least four characters.
                    int v = (licValues[0][2] - 64) * 1000 + (licValues[0][3] - 64);
                    // With d1=100, d2=25000, ex=30 and v=1002 the sum is 26132, and 26132 % 999 =
                    // 158, which must equal the sixth field.
                    int chksum = (d1 + d2 + ex + v) % 999;
                    if (licValues[0] == "EA-9999")
                        chksum = (d1 + d2) % 99;
                    if (chksum == int.Parse(licValues[5]))
                    {
                        licenseVersionCode = ex;

                        // d2 counts days from this fixed origin, so the expiry date is the origin
                        // plus d2, and the key stays current while today's day count is at most
                        // d2.
                        DateTime origDate = new DateTime(1951, 10, 17);
                        TimeSpan t = DateTime.Now - origDate;
                        int currentDay = t.Days;
                        expirationDate = origDate.AddDays(d2);
                        if (currentDay <= d2)
                        {
                            if (ex == 11)
                                licenseVersionCode = ex;
                        }
                        else
                        {
                            licenseVersionCode = 1;
                            expirationDate = DateTime.Now.AddDays(-1);
                        }
                        licenseVersionCode = ex;
                    }
                    else
                        expirationDate = DateTime.Now.AddDays(-1);  // 1 day in the past
                }
                else
                {
                    // Either the first field does not match this solution's product code or the
                    // second field is not "LK".
                    errorMessageOutput = "Incorrect License";
                    expirationDate = DateTime.Now.AddDays(-1);  // 1 day in the past
                }
            }
            else
            {
                // TimeSpan.Days truncates toward zero, so if the install date was 10 days ago
                // remainingDays is 20 and the code is 0, and a window that ended less than a full
                // day ago still gives 0 and keeps code 0.
                TimeSpan t = (installDate.AddDays(30) - DateTime.Today);
                int remainingDays = t.Days;
                expirationDate = installDate.AddDays(30);
                if (remainingDays >= 0)
                    licenseVersionCode = 0;
                else
                    licenseVersionCode = 1;
            }

            licenseVersionCodeEvaluation(licenseVersionCode);
        }

        /// <summary>
        /// Finds the single table row whose LicenseCode matches. A code missing from the table,
        /// such as 15, makes First throw InvalidOperationException, which reaches the constructor's
        /// catch and leaves IsEnabled false.
        /// </summary>
        private string licenseVersionCodeEvaluation(int testVersionCode)
        {
            string statusTag = string.Empty;

            using (DataTable licensesAvailable = new DataTable())
            {
                try
                {
                    DataRowCollection rows = licensesAvailable.Rows;

                    licensesAvailable.Columns.Add("LicenseCode", typeof(int));
                    licensesAvailable.Columns.Add("EditionName", typeof(string));
                    licensesAvailable.Columns.Add("NumberFrontEnds", typeof(int));

                    rows.Add(0, "Expiration", 9999);
                    rows.Add(1, "Blocked", 9999);
                    rows.Add(10, "Trial", 9999);
                    rows.Add(11, "Extended Eval", 9999);
                    rows.Add(12, "Revision Upgrade", 9999);
                    rows.Add(13, "License Upgrade", 9999);

                    rows.Add(20, "Trial", 1);
                    rows.Add(21, "Trial", 3);
                    rows.Add(22, "Trial", 10);
                    rows.Add(29, "Trial", 9999);

                    rows.Add(30, "Revision", 1);
                    rows.Add(31, "Revision", 3);
                    rows.Add(32, "Revision", 10);
                    rows.Add(39, "Revision", 9999);

                    this.licensedFrontendServers = (from DataRow d in licensesAvailable.Rows
                                                    where (int)d["LicenseCode"] == testVersionCode
                                                    select (int)d["NumberFrontEnds"]).First();

                    this.licensedEdition = (from DataRow d in licensesAvailable.Rows
                                            where (int)d["LicenseCode"] == testVersionCode
                                            select (string)d["EditionName"]).First();

                    // Only code 1 disables the solution; every other code in the table, including
                    // 0 during the trial window, enables it.
                    if (licenseVersionCode == 1)
                        isEnabled = false;
                    else
                        isEnabled = true;
                }
                finally
                {
                    licensesAvailable.Dispose();
                }
            }

            return statusTag;
        }

        /// <summary>
        /// Returns an HTML notice for the current code, or an empty string when nothing needs
        /// showing. A stored error message replaces the standard text, and codes not handled below,
        /// such as 2 to 9 or 14 to 19, produce nothing.
        /// </summary>
        public string StatusTag()
        {
            string htmlTag = string.Empty;

            if (licenseVersionCode == 0)
            {
                // The days left are worked out again from today, so the notice counts down on each
                // call.
                TimeSpan t = (installDate.AddDays(30) - DateTime.Today);
                int d = t.Days;
                string s = "Expiration detected after " + d.ToString() + " days.";
                if (!string.IsNullOrEmpty(errorMessageOutput))
                    s = errorMessageOutput;
                htmlTag = "<div style=\"text-align: left; color: red\"><strong>" + s + "</strong></div>";
            }
            else if (licenseVersionCode == 1)
            {
                string s = "Expiration detected.";
                if (!string.IsNullOrEmpty(errorMessageOutput))
                    s = errorMessageOutput;
                htmlTag = string.Format("<div style=\"text-align: left; color: red\"><strong>{0}</strong></div>", s);
            }
            else if (licenseVersionCode == 11)
            {
                string s = "The Extended Evaluation expires on ";
                // The date is formatted with the current culture's short date pattern.
                s += ExpirationDate.ToShortDateString();
                s += ".";
                if (!string.IsNullOrEmpty(errorMessageOutput))
                    s = errorMessageOutput;
                htmlTag = "<div style=\"text-align: left; color: red\"><strong>" + s + "</strong></div>";

            }
            else if ((licenseVersionCode == 10) || (licenseVersionCode == 12) || (licenseVersionCode == 13))
            {
                htmlTag = string.Empty;
            }
            else if (licenseVersionCode >= 20)
            {
                // Compares the farm's live front-end count with the allowance from the table: code
                // 21 allows 3, so 4 servers produce the warning and 3 do not.
                int currentWFEServers = Servers.NumberFrontEndServers;
                if (currentWFEServers <= licensedFrontendServers)
                    htmlTag = string.Empty;
                else
                {
                    string s = "You have " + currentWFEServers + " Front End Servers but your license is authorized for " + licensedFrontendServers + " Front End servers";
                    if (!string.IsNullOrEmpty(errorMessageOutput))
                        s = errorMessageOutput;
                    htmlTag = "<div style=\"text-align: left; color: red\"><strong>" + s + "</strong></div>";
                }
            }

            return htmlTag;
        }


    }

}
