/*
 * Writes trace messages to the SharePoint unified logging service under one custom area that holds
 * Info, Warning and Error categories. Each static write method gets the shared service instance,
 * finds its category by name among the areas this class declares, and writes the method name and
 * message joined by " : ".
 */
using Microsoft.SharePoint.Administration;
using System;
using System.Collections.Generic;

namespace RaldaDex.Class
{
    public class Usl : SPDiagnosticsServiceBase
    {
        /// <summary>
        /// The same name declares the area and finds it when writing, so the two stay matched.
        /// </summary>
        public static string AreaName = "Torvatec.Core.SharePoint.F";

        private static Usl logService;
        public Usl() : base("Torvatec USL Logging", SPFarm.Local) { }

        public static Usl LogSerivce
        {
            get
            {
                // The first access creates the instance, and later accesses reuse it.
                if (logService == null)
                {
                    logService = new Usl();
                }
                return logService;
            }
        }

        protected override IEnumerable<SPDiagnosticsArea> ProvideAreas()
        {
            List<SPDiagnosticsArea> areas = new List<SPDiagnosticsArea>();
            List<SPDiagnosticsCategory> categories = new List<SPDiagnosticsCategory>();
            // These category names must match the strings the write methods look up.
            categories.Add(new SPDiagnosticsCategory("Info", TraceSeverity.Verbose, EventSeverity.Information));
            categories.Add(new SPDiagnosticsCategory("Error", TraceSeverity.Unexpected, EventSeverity.Error));
            categories.Add(new SPDiagnosticsCategory("Warning", TraceSeverity.High, EventSeverity.Warning));
            areas.Add(new SPDiagnosticsArea(AreaName, categories));
            return areas;
        }
        
        public static void WriteInfo(string methodName, string message)
        {
            var logCategory = LogSerivce.Areas[AreaName].Categories["Info"];
            LogSerivce.WriteTrace(0, logCategory, TraceSeverity.Verbose, methodName + " : " + message);
        }

        public static void WriteWarning(string methodName, string message)
        {
            var logCategory = LogSerivce.Areas[AreaName].Categories["Warning"];
            LogSerivce.WriteTrace(0, logCategory, TraceSeverity.High, methodName + " : " + message);
        }

        public static void WriteException(string methodName, Exception exception)
        {
            // For a method "Save" and message "boom", the trace reads "Save : Message: boom |
            // StackTrace: ...".
            string message = string.Format("Message: {0} | StackTrace: {1}", exception.Message, exception.StackTrace);
            var logCategory = LogSerivce.Areas[AreaName].Categories["Error"];
            LogSerivce.WriteTrace(0, logCategory, TraceSeverity.Unexpected, methodName + " : " + message);
        }
    }
}
