using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Web;
using Microsoft.SharePoint;
using Torvatec.Core.F.Features.FeatureMain;
using Torvatec.Core.SharePoint.F.General;

// Attributes read by the AssemblyAttributes test, each value distinct.
[assembly: AssemblyTitle("Tests title")]
[assembly: AssemblyDescription("Tests description")]
[assembly: AssemblyCompany("Tests company")]
[assembly: AssemblyProduct("Tests product")]
[assembly: AssemblyCopyright("Tests copyright")]
[assembly: AssemblyTrademark("Tests trademark")]
[assembly: AssemblyVersion("1.2.3.4")]
[assembly: AssemblyFileVersion("2.3.4.5")]
[assembly: AssemblyInformationalVersion("3.4-test")]
[assembly: AssemblyReleaseDate("03.04.2014")]

namespace System.Runtime.CompilerServices
{
    [AttributeUsage(AttributeTargets.Method)]
    internal sealed class ModuleInitializerAttribute : Attribute { }
}

namespace Torvatec.Tests.Core
{
    internal static class RegistrySandbox
    {
        // Mono's registry (read by SPVersion) lives in files; before any test touches it, point it at a temp folder.
        [ModuleInitializer]
        internal static void Init() =>
            Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", Path.Combine(Path.GetTempPath(), "torvatec-tests-registry"));
    }

    /// <summary>A fresh stand-in farm of build 15.0, a site collection at http://127.0.0.1/ with a signed-in site admin,
    /// and a fresh ULS log file, for each test.</summary>
    public abstract class CoreTest : IDisposable
    {
        protected static readonly Assembly CoreAssembly = typeof(FeatureMainEventReceiver).Assembly;
        protected static readonly Guid CoreId = CoreLibrary.CoreSolutionID;
        protected static readonly string ProductVersion =
            CoreAssembly.GetCustomAttribute<AssemblyInformationalVersionAttribute>().InformationalVersion;

        protected readonly string UlsLog = Path.GetTempFileName();
        protected readonly SPSite Site;

        protected CoreTest()
        {
            Environment.SetEnvironmentVariable("SP_ULS_LOG", UlsLog);
            HttpContext.Current = null;
            SPStandIn.ResetFarm();
            SPStandIn.SetBuildVersion("15.0.4569.1000");
            Site = SPStandIn.CreateSite("http://127.0.0.1/");
            SPStandIn.SignIn(Site, SPStandIn.AddUser(Site, @"TORVATEC\admin", true));
        }

        public void Dispose()
        {
            HttpContext.Current = null;
            File.Delete(UlsLog);
        }

        /// <summary>The ULS lines without their time: service, area, category, severity, message (tab-separated).</summary>
        protected string[] Log() => File.ReadAllLines(UlsLog).Select(l => l.Substring(l.IndexOf('\t') + 1)).ToArray();

        /// <summary>The receiver properties SharePoint hands the core's features (solution: the core).</summary>
        protected static SPFeatureReceiverProperties Feature(object parent) => SPStandIn.ActivateFeature(parent, Guid.NewGuid(), CoreId);

        /// <summary>A request to the site's root as the current request.</summary>
        protected static void Request(string query) =>
            HttpContext.Current = new HttpContext(new HttpRequest("", "http://127.0.0.1/?" + query, query), new HttpResponse(new StringWriter()));
    }
}
