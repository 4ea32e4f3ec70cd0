/*
 * Writes messages to the SharePoint diagnostics log under one area, whose name is given at
 * construction, with three fixed categories: Info, Warning and Error. ProvideAreas declares that
 * area and its categories. Every Write method then looks the category up again by area name and
 * category name before calling WriteTrace, so the strings in both places must stay identical. A
 * single static instance can be reused through LogSerivce and is shared by all callers in the
 * process.
 */
using Microsoft.SharePoint.Administration;
using System.Collections.Generic;

namespace ALTEVEL.SharePoint.Core.AELog
{
    public class AEUslLog : SPDiagnosticsServiceBase
    {
        /// <summary>
        /// Shared by all instances. LogSerivce keeps at most one logger here and swaps it for a new
        /// one whenever a different area name is asked for.
        /// </summary>
        private static AEUslLog logService;
        protected string areaName = "AE Solution";

        /// <summary>
        /// The base service is always named "AE USL Logging" on the local farm and only the area
        /// differs. The constructor always overwrites the field's default area name, so a
        /// constructed instance never uses that default.
        /// </summary>
        public AEUslLog(string assemblyName) : base("AE USL Logging", SPFarm.Local)
        {
            this.areaName = assemblyName;
        }

        public AEUslLog LogSerivce(string assemblyName)
        {
            // A cached logger of another area is replaced, so each caller logs under its own name.
            if (logService == null || logService.areaName != assemblyName)
            {
                logService = new AEUslLog(assemblyName);
            }

            return logService;
        }

        /// <summary>
        /// Builds a single area named after areaName. Each category's trace severity matches the
        /// one its Write methods pass, e.g. Warning is traced as High and logged as a Warning
        /// event.
        /// </summary>
        protected override IEnumerable<SPDiagnosticsArea> ProvideAreas()
        {
            List<SPDiagnosticsArea> areas = new List<SPDiagnosticsArea>
                {
                    new SPDiagnosticsArea(
                        this.areaName,
                        new List<SPDiagnosticsCategory>
                            {
                                new SPDiagnosticsCategory("Info", TraceSeverity.Verbose, EventSeverity.Information),
                                new SPDiagnosticsCategory("Error", TraceSeverity.Unexpected, EventSeverity.Error),
                                new SPDiagnosticsCategory("Warning", TraceSeverity.High, EventSeverity.Warning)
                            })
                };
            return areas;
        }

        public void WriteInfo(string methodName, string message)
        {
            SPDiagnosticsCategory spDiagnosticsCategory = this.Areas[this.areaName].Categories["Info"];
            this.WriteTrace(0, spDiagnosticsCategory, TraceSeverity.Verbose, methodName + " : " + message);
        }

        public void WriteInfo(string methodName, string message, System.Type className)
        {
            // The type name is added in brackets, e.g. methodName "Save" with type System.String
            // gives "Save [System.String] : message".
            string sName = string.Format("{0} [{1}]", methodName, className.FullName);

            SPDiagnosticsCategory spDiagnosticsCategory = this.Areas[this.areaName].Categories["Info"];
            this.WriteTrace(0, spDiagnosticsCategory, TraceSeverity.Verbose, sName + " : " + message);
        }

        public void WriteWarning(string methodName, string message)
        {
            SPDiagnosticsCategory spDiagnosticsCategory = this.Areas[this.areaName].Categories["Warning"];
            this.WriteTrace(0, spDiagnosticsCategory, TraceSeverity.High, methodName + " : " + message);
        }

        public void WriteWarning(string methodName, string message, System.Type className)
        {
            string sName = string.Format("{0} [{1}]", methodName, className.FullName);

            SPDiagnosticsCategory spDiagnosticsCategory = this.Areas[this.areaName].Categories["Warning"];
            this.WriteTrace(0, spDiagnosticsCategory, TraceSeverity.High, sName + " : " + message);
        }

        public void WriteException(string methodName, System.Exception exception)
        {
            // Only the Message and StackTrace of the outer exception go into the text. Inner
            // exceptions are not written.
            string sException = string.Format("Message: {0} | StackTrace: {1}", exception.Message, exception.StackTrace);

            SPDiagnosticsCategory spDiagnosticsCategory = this.Areas[this.areaName].Categories["Error"];
            this.WriteTrace(0, spDiagnosticsCategory, TraceSeverity.Unexpected, methodName + " : " + sException);
        }

        public void WriteException(string methodName, System.Exception exception, System.Type className)
        {
            string sName = string.Format("{0} [{1}]", methodName, className.FullName);
            string sException = string.Format("Message: {0} | StackTrace: {1}", exception.Message, exception.StackTrace);

            SPDiagnosticsCategory spDiagnosticsCategory = this.Areas[this.areaName].Categories["Error"];
            this.WriteTrace(0, spDiagnosticsCategory, TraceSeverity.Unexpected, sName + " : " + sException);
        }
    }
}
