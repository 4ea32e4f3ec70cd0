#region using

using Microsoft.SharePoint.Administration;
using System.Collections.Generic;

#endregion using

/// <summary>
/// Diagnostics logging service used for the environment compatibility check.
/// </summary>
internal sealed partial class DiagnosticsLogService : SPDiagnosticsServiceBase
{
    /// <summary>
    /// The shared instance of the service
    /// </summary>
    private static DiagnosticsLogService logService;

    /// <summary>
    /// The constructor
    /// </summary>
    internal DiagnosticsLogService()
        : base("AnTorvatecCore", SPFarm.Local)
    {
    }

    /// <summary>
    /// The Area name property
    /// </summary>
    internal static string AreaName = "AnTorvatecCoreDiagnostics";

    /// <summary>
    /// Providing the required areas and category to implement at the diagostic logging
    /// </summary>
    /// <returns>A list of SPDiagnostics area object</returns>
    protected override IEnumerable<SPDiagnosticsArea> ProvideAreas()
    {
        // The service is registered under "AnTorvatecCore" but provides the area
        // "AnTorvatecCoreDiagnostics", so its categories appear under that second name in the
        // logging settings.
        List<SPDiagnosticsArea> areas = new List<SPDiagnosticsArea>
        {
            new SPDiagnosticsArea(
                DiagnosticsLogService.AreaName,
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
}
