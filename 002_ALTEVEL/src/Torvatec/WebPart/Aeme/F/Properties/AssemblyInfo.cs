using System.Reflection;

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
