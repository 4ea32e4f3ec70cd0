using System.Reflection;

// Read by SolutionInfo and AssemblyAttributes (title, company, versions); the registered
// core version is the informational version.
[assembly: AssemblyTitle("Torvatec.Core")]
[assembly: AssemblyDescription("Torvatec core library for SharePoint farm solutions")]
[assembly: AssemblyCompany("Torvatec")]
[assembly: AssemblyProduct("Torvatec.Core.SP")]
[assembly: AssemblyCopyright("Copyright (c) Torvatec")]
[assembly: AssemblyTrademark("0000f")]
[assembly: AssemblyVersion("1.0.0.0")]
[assembly: AssemblyFileVersion("1.0.0.0")]
[assembly: AssemblyInformationalVersion("1.0.0.0")]
