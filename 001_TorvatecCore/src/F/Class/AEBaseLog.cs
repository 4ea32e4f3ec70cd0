namespace Torvatec.Core.F.Class
{
    #region using

    using Microsoft.SharePoint;
    using Microsoft.SharePoint.Administration;
    using System;
    using System.Collections.Generic;

    #endregion using

    /// <summary>
    /// This class is to capture all relevant diagnostic messages under the SPDiagnostics and display
    /// them in the Central Administration / Diagnostics Logging settings page for each farm.
    /// </summary>
    public class AEBaseLog : SPDiagnosticsServiceBase
    {
        /// <summary>
        /// An instance of the LogService base class
        /// </summary>
        private static AEBaseLog _logService;

        /// <summary>
        /// The constructor
        /// </summary>
        public AEBaseLog()
            : base(AEBaseLog.AreaName, SPFarm.Local)
        {
        }

        /// <summary>
        /// The Area name property
        /// </summary>
        public static string AreaName = "AnTorvatecCore";

        /// <summary>
        /// A static method to provide the base LogSErvice instance
        /// </summary>
        public static AEBaseLog LogSerivce
        {
            get
            {
                // Created lazily on first use, so the farm is only touched once something is
                // logged; the check is not synchronised, so two threads arriving together may each
                // build an instance and the last one written wins.
                if (_logService == null)
                {
                    _logService = new AEBaseLog();
                }

                return _logService;
            }
        }

        /// <summary>
        /// Providing the required areas and category to implement at the diagostic logging
        /// </summary>
        /// <returns>A list of SPDiagnostics area object to create it during the usage with the LogService class</returns>
        protected override IEnumerable<SPDiagnosticsArea> ProvideAreas()
        {
            // Every Write method below looks categories up by the literal names "Info", "Errors"
            // and "Warnings"; renaming one here without changing those lookups breaks that lookup
            // at log time.
            List<SPDiagnosticsArea> areas = new List<SPDiagnosticsArea>
            {
                new SPDiagnosticsArea(
                    AEBaseLog.AreaName,
                    new List<SPDiagnosticsCategory>
                        {
                            new SPDiagnosticsCategory(
                                "Info", TraceSeverity.Verbose, EventSeverity.Information),
                            new SPDiagnosticsCategory(
                                "Errors", TraceSeverity.Unexpected, EventSeverity.Error),
                            new SPDiagnosticsCategory(
                                "Warnings", TraceSeverity.High, EventSeverity.Warning)
                        })
            };

            return areas;
        }
        
        /// <summary>
        /// Method to log an info trace
        /// </summary>
        /// <param name="methodName">The method that produced this trace</param>
        /// <param name="message">The message to log</param>
        public static void WriteInfo(string methodName, string message)
        {
            // The category is looked up again on every call instead of being cached, so each trace
            // goes through the Areas collection built from ProvideAreas.
            SPDiagnosticsCategory cat = AEBaseLog.LogSerivce.Areas[AEBaseLog.AreaName].Categories["Info"];
            // Event id 0 is used for every trace; the method name is prefixed so entries can still
            // be told apart, e.g. "FeatureInstalled: installing...".
            AEBaseLog.LogSerivce.WriteTrace(0, cat, TraceSeverity.Verbose, methodName + ": " + message);
        }
        /// <summary>
        /// Method to log an info trace with Class name
        /// </summary>
        /// <param name="methodName">The method that produced this trace</param>
        /// <param name="message">The message to log</param>
        /// <param name="className">The class instance that produced this trace</param>
        public static void WriteInfo(string methodName, string message, Type className)
        {
            // The caller's full type name is appended, e.g. "Set in Torvatec.Core.F.Class.X", and
            // the rest of the message is unchanged.
            string method = String.Format("{0} in {1}", methodName, className.FullName);
            SPDiagnosticsCategory cat = AEBaseLog.LogSerivce.Areas[AEBaseLog.AreaName].Categories["Info"];
            AEBaseLog.LogSerivce.WriteTrace(0, cat, TraceSeverity.Verbose, method + ": " + message);
        }

        /// <summary>
        /// Method to log a warning trace
        /// </summary>
        /// <param name="methodName">The method that produced this trace</param>
        /// <param name="message">The message to log</param>
        public static void WriteWarning(string methodName, string message)
        {
            // Warnings are written at High trace severity to match the category declared in
            // ProvideAreas.
            SPDiagnosticsCategory cat = AEBaseLog.LogSerivce.Areas[AEBaseLog.AreaName].Categories["Warnings"];
            AEBaseLog.LogSerivce.WriteTrace(0, cat, TraceSeverity.High, methodName + ": " + message);
        }

        /// <summary>
        /// Method to log a warning trace with class name
        /// </summary>
        /// <param name="methodName">The method that produced this trace</param>
        /// <param name="message">The message to log</param>
        /// <param name="className">The class instance that produced this trace</param>
        public static void WriteWarning(string methodName, string message, Type className)
        {
            string method = String.Format("{0} in {1}", methodName, className.FullName);
            SPDiagnosticsCategory cat = AEBaseLog.LogSerivce.Areas[AEBaseLog.AreaName].Categories["Warnings"];
            AEBaseLog.LogSerivce.WriteTrace(0, cat, TraceSeverity.High, method + ": " + message);
        }
        /// <summary>
        /// Method to log an exception thrown during execution. 
        /// </summary>
        /// <param name="methodName">The method that produced this trace</param>
        /// <param name="exception">The exception being thrown</param>
        public static void WriteException(string methodName, Exception exception)
        {
            // The stack trace is folded into the same line; for an exception that was never thrown
            // it is null and the text after "Stack trace:" is left empty.
            string message = String.Format(
                "{0}. Stack trace: {1}",
                exception.Message,
                exception.StackTrace);
            // Errors use Unexpected severity, the level the "Errors" category was registered with.
            var cat = AEBaseLog.LogSerivce.Areas[AEBaseLog.AreaName].Categories["Errors"];
            AEBaseLog.LogSerivce.WriteTrace(0, cat, TraceSeverity.Unexpected, methodName + ": " + message);
        }
        /// <summary>
        /// Method to log an exception thrown during execution with class name. 
        /// </summary>
        /// <param name="methodName">The method that produced this trace</param>
        /// <param name="exception">The exception being thrown</param>
        /// <param name="className">The class instance that produced this trace</param>
        public static void WriteException(string methodName, Exception exception, Type className)
        {
            // The exception argument must not be null, because its Message and StackTrace are read
            // with no check.
            string method = String.Format("{0} in {1}", methodName, className.FullName);

            string message = String.Format(
                "{0}. Stack trace: {1}",
                exception.Message,
                exception.StackTrace);
            var cat = AEBaseLog.LogSerivce.Areas[AEBaseLog.AreaName].Categories["Errors"];
            AEBaseLog.LogSerivce.WriteTrace(0, cat, TraceSeverity.Unexpected, method + ": " + message);
        }
    }
}
