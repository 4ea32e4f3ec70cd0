using System;

namespace ALTEVEL.SharePoint.Core
{
    /// <summary>
    /// USL log functionality for solutions.
    /// </summary>
    internal class Usl : Microsoft.SharePoint.Administration.SPDiagnosticsServiceBase
    {
        /// <summary>
        /// Special ALTEVEL area used for logging, must not contain any spaces.
        /// </summary>
        internal static string AreaName = "ALTEVEL.SharePoint.Core";

        /// <summary>
        /// Holds the one and only logService.
        /// </summary>
        private static Usl logService;

        /// <summary>
        /// Initializes a new instance of the <see cref="Usl"/> class.
        /// </summary>
        internal Usl()
            : base("Torvatec USL Logging", Microsoft.SharePoint.Administration.SPFarm.Local)
        {
        }

        /// <summary>
        /// Gets LogService.
        /// </summary>
        internal static Usl LogService
        {
            // The first read creates the single farm-wide diagnostics service and every later read
            // returns that same instance; the check is not locked, so two first calls at once can
            // each build one.
            get
            {
                // A null field here means no log call has reached the service yet.
                if (logService == null)
                {
                    logService = new Usl();
                }

                // Callers always get a non-null instance from this getter.
                return logService;
            }
        }

        /// <summary>
        /// Provides service areas fro USL log.
        /// </summary>
        /// <returns>List of defined areas.</returns>
        protected override System.Collections.Generic.IEnumerable<Microsoft.SharePoint.Administration.SPDiagnosticsArea> ProvideAreas()
        {
            // Create lists of diagnostics areas, categories and performance counters
            System.Collections.Generic.List<Microsoft.SharePoint.Administration.SPDiagnosticsArea> areas = new System.Collections.Generic.List<Microsoft.SharePoint.Administration.SPDiagnosticsArea>
            {
                new Microsoft.SharePoint.Administration.SPDiagnosticsArea(
                    Usl.AreaName,
                    new System.Collections.Generic.List<Microsoft.SharePoint.Administration.SPDiagnosticsCategory>
                    {
                        new Microsoft.SharePoint.Administration.SPDiagnosticsCategory("Info", Microsoft.SharePoint.Administration.TraceSeverity.Verbose, Microsoft.SharePoint.Administration.EventSeverity.Information),
                        new Microsoft.SharePoint.Administration.SPDiagnosticsCategory("Error", Microsoft.SharePoint.Administration.TraceSeverity.Unexpected, Microsoft.SharePoint.Administration.EventSeverity.Error),
                        new Microsoft.SharePoint.Administration.SPDiagnosticsCategory("Warning", Microsoft.SharePoint.Administration.TraceSeverity.High, Microsoft.SharePoint.Administration.EventSeverity.Warning)
                    })
            };

            // One area holding three categories; Info writes as Verbose trace and Information
            // event, Warning as High and Warning, Error as Unexpected and Error.
            return areas;
        }

        #region ULS Logs

        /// <summary>
        /// Log a debug message.
        /// </summary>
        /// <param name="methodName">Method the log was emitted from.</param>
        /// <param name="message">Message to log.</param>
        internal static void WriteInfoDebug(string methodName, string message)
        {
        }

        /// <summary>
        /// Log a debug message.
        /// </summary>
        /// <param name="methodName">Method the log was emitted from.</param>
        /// <param name="message">Message to log.</param>
        /// <param name="className">Instance which invokes this log.</param>
        internal static void WriteInfoDebug(string methodName, string message, Type className)
        {
        }

        /// <summary>
        /// Log a debug message.
        /// </summary>
        /// <param name="methodName">Method the log was emitted from.</param>
        /// <param name="message">Message to log.</param>
        internal static void WriteWarningDebug(string methodName, string message)
        {
        }

        /// <summary>
        /// Log a debug message.
        /// </summary>
        /// <param name="methodName">Method the log was emitted from.</param>
        /// <param name="message">Message to log.</param>
        /// <param name="className">Instance which invokes this log.</param>
        internal static void WriteWarningDebug(string methodName, string message, Type className)
        {
        }

        /// <summary>
        /// Debug log message of an unexpected error.
        /// </summary>
        /// <param name="methodName">Method the log was emitted from.</param>
        /// <param name="exception">Exception that occurred.</param>
        internal static void WriteExceptionDebug(string methodName, Exception exception)
        {
        }

        /// <summary>
        /// Debug log message of an unexpected error.
        /// </summary>
        /// <param name="methodName">Method the log was emitted from.</param>
        /// <param name="exception">Exception that occurred.</param>
        /// <param name="className">Instance which invokes this log.</param>
        internal static void WriteExceptionDebug(string methodName, Exception exception, Type className)
        {
        }
        #endregion
    }
}
