using System.Reflection;
using System.Web.UI;

// Read by SolutionInfo, the About editor part and the trace report (title, company, versions).
[assembly: AssemblyTitle("AEME tiles navigation web part")]
[assembly: AssemblyDescription("ALTEVEL core library and the AEME tiles navigation web part")]
[assembly: AssemblyCompany("Torvatec")]
[assembly: AssemblyProduct("Torvatec.WebPart.AEME.F")]
[assembly: AssemblyCopyright("Copyright (c) Torvatec")]
[assembly: AssemblyTrademark("AEME")]
[assembly: AssemblyVersion("1.0.0.0")]
[assembly: AssemblyFileVersion("1.0.0.1")]
[assembly: AssemblyInformationalVersion("1.0.0.0")]

// The severity images AEDialogMessage shows through AEPictures.Severity, served by WebResource.axd.
[assembly: WebResource("Torvatec.SharePoint.Core.Images.SeverityInfo16x16.png", "image/png")]
[assembly: WebResource("Torvatec.SharePoint.Core.Images.SeverityWarning16x16.png", "image/png")]
[assembly: WebResource("Torvatec.SharePoint.Core.Images.SeverityError16x16.png", "image/png")]
[assembly: WebResource("Torvatec.SharePoint.Core.Images.SeveritySuccess16x16.png", "image/png")]
[assembly: WebResource("Torvatec.SharePoint.Core.Images.SeverityRestriction16x16.png", "image/png")]
[assembly: WebResource("Torvatec.SharePoint.Core.Images.SeverityQuestion16x16.png", "image/png")]
