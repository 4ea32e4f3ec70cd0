#region using

using Microsoft.SharePoint.Administration;
using System;

#endregion using

/// <summary>
/// The writers of the diagnostics logging service; each call writes one trace line to its area.
/// </summary>
internal sealed partial class DiagnosticsLogService
{
    /// <summary>
    /// The shared instance of the service, created on first use
    /// </summary>
    internal static DiagnosticsLogService LogService
    {
        get
        {
            if (logService == null)
            {
                logService = new DiagnosticsLogService();
            }

            return logService;
        }
    }

    /// <summary>
    /// Writes an info trace
    /// </summary>
    /// <param name="methodName">The method that produced this trace</param>
    /// <param name="message">The message to log</param>
    internal static void WriteInfo(string methodName, string message)
    {
        DiagnosticsLogService.Write("Info", TraceSeverity.Verbose, methodName + ": " + message);
    }

    /// <summary>
    /// Writes an info trace
    /// </summary>
    /// <param name="title">The title of this trace</param>
    /// <param name="message">The message to log</param>
    internal static void Trace(string title, string message)
    {
        DiagnosticsLogService.Write("Info", TraceSeverity.Verbose, title + ": " + message);
    }

    /// <summary>
    /// Writes a warning trace
    /// </summary>
    /// <param name="title">The title of this trace</param>
    /// <param name="message">The message to log</param>
    internal static void TraceWarning(string title, string message)
    {
        DiagnosticsLogService.Write("Warnings", TraceSeverity.High, title + ": " + message);
    }

    /// <summary>
    /// Writes an exception with the class that caught it
    /// </summary>
    /// <param name="title">The title of this trace</param>
    /// <param name="exception">The exception being thrown</param>
    /// <param name="className">The class that produced this trace</param>
    internal static void Trace(string title, Exception exception, Type className)
    {
        string source = String.Format("{0} in {1}", title, className.FullName);
        string message = String.Format("{0}. Stack trace: {1}", exception.Message, exception.StackTrace);
        DiagnosticsLogService.Write("Errors", TraceSeverity.Unexpected, source + ": " + message);
    }

    /// <summary>
    /// Writes an event of the library (registration, status) as an info trace
    /// </summary>
    /// <param name="title">The title of this event</param>
    /// <param name="message">The message to log</param>
    internal static void WriteEvent(string title, string message)
    {
        DiagnosticsLogService.Write("Info", TraceSeverity.Verbose, title + ": " + message);
    }

    /// <summary>
    /// Writes an exception event
    /// </summary>
    /// <param name="title">The title of this event</param>
    /// <param name="exception">The exception being thrown</param>
    internal static void WriteEvent(string title, Exception exception)
    {
        string message = String.Format("{0}. Stack trace: {1}", exception.Message, exception.StackTrace);
        DiagnosticsLogService.Write("Errors", TraceSeverity.Unexpected, title + ": " + message);
    }

    /// <summary>
    /// Writes one line in the given category of the service's area
    /// </summary>
    private static void Write(string categoryName, TraceSeverity severity, string output)
    {
        SPDiagnosticsCategory cat = DiagnosticsLogService.LogService.Areas[DiagnosticsLogService.AreaName].Categories[categoryName];
        DiagnosticsLogService.LogService.WriteTrace(0, cat, severity, output);
    }
}
