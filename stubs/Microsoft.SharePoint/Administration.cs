// Stands in for SharePoint (Microsoft.SharePoint.Administration): the in-memory local farm, its servers
// and solutions, and the diagnostics service that appends trace lines to a text file (the ULS log stand-in).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;

namespace Microsoft.SharePoint.Administration
{
    public enum TraceSeverity { Unexpected = 10, High = 20, Verbose = 100 }
    public enum EventSeverity { Error = 40, Warning = 50, Information = 80 }
    public enum SPServerRole { WebFrontEnd = 1, Application = 2, SingleServer = 3 }
    public enum SPObjectStatus { Online, Disabled, Offline, Unprovisioning, Provisioning, Upgrading }
    public enum SPSolutionDeploymentState { NotDeployed, GlobalDeployed, WebApplicationDeployed, GlobalAndWebApplicationDeployed }

    public class SPFarm
    {
        static readonly object sync = new object();
        static SPFarm local;

        internal SPFarm()
        {
            BuildVersion = new Version(Setting("SP_BUILD_VERSION", "SPBuildVersion", "15.0.4569.1000"));
            Servers.L.Add(new SPServer(Environment.MachineName, SPServerRole.SingleServer));
            AdministrationWebApplication = new SPAdministrationWebApplication(new SPOutboundMailServiceInstance(Servers.L[0]));
        }

        public static SPFarm Local
        {
            // Always yields a farm, creating it on first use. In SharePoint, Local is null on a
            // server that has not joined a farm.
            get { lock (sync) return local ?? (local = new SPFarm()); }
            internal set { lock (sync) local = value; }
        }

        public Version BuildVersion { get; internal set; }
        public Hashtable Properties { get; } = new Hashtable();
        public SPServerCollection Servers { get; } = new SPServerCollection();
        public SPSolutionCollection Solutions { get; } = new SPSolutionCollection();

        // Properties live in this object for the life of the AppDomain, so there is nothing more to save.
        public void Update() { }

        internal readonly List<SPSite> Sites = new List<SPSite>();
        internal readonly SPAdministrationWebApplication AdministrationWebApplication;

        internal SPSite FindSite(string path) =>
            Sites.Where(s => SPSite.Holds(s.Path, path)).OrderByDescending(s => s.Path.Length).FirstOrDefault();

        // Environment variable first, then appSettings (unreadable under a hand-made HttpContext), then the default.
        internal static string Setting(string variable, string appSetting, string fallback)
        {
            string value = Environment.GetEnvironmentVariable(variable);
            if (string.IsNullOrEmpty(value))
                try { value = ConfigurationManager.AppSettings[appSetting]; }
                catch (Exception) { value = null; }
            return string.IsNullOrEmpty(value) ? fallback : value;
        }
    }

    public sealed class SPServer
    {
        internal SPServer(string address, SPServerRole role) { Address = address; Role = role; }
        public SPServerRole Role { get; }
        public string Address { get; }
    }

    public class SPServerCollection : SPBaseCollection<SPServer> { internal SPServerCollection() { } }

    public class SPAdministrationWebApplication
    {
        internal SPAdministrationWebApplication(SPOutboundMailServiceInstance mail) { OutboundMailServiceInstance = mail; }
        public static SPAdministrationWebApplication Local => SPFarm.Local.AdministrationWebApplication;
        public SPOutboundMailServiceInstance OutboundMailServiceInstance { get; }
        /// <summary>
        /// Always an empty string in this stub, unlike SharePoint, which gives the farm's
        /// configured sender address.
        /// </summary>
        public string OutboundMailSenderAddress { get; } = "";
    }

    public class SPOutboundMailServiceInstance
    {
        internal SPOutboundMailServiceInstance(SPServer server) { Server = server; }
        public SPServer Server { get; }
    }

    public sealed class SPSolution
    {
        internal SPSolution(Guid solutionId, string displayName, bool deployed) { SolutionId = solutionId; DisplayName = displayName; Deployed = deployed; }
        public Guid SolutionId { get; }
        public Guid Id => SolutionId;
        public string DisplayName { get; }
        public bool Deployed { get; }
        public SPObjectStatus Status { get; internal set; } = SPObjectStatus.Online;
        public SPSolutionDeploymentState DeploymentState => Deployed ? SPSolutionDeploymentState.GlobalDeployed : SPSolutionDeploymentState.NotDeployed;
    }

    public class SPSolutionCollection : SPBaseCollection<SPSolution> { internal SPSolutionCollection() { } }

    public class SPFeatureDefinition
    {
        internal SPFeatureDefinition(Guid solutionId) { SolutionId = solutionId; }
        public Guid SolutionId { get; }
        public SPObjectStatus Status { get; set; } = SPObjectStatus.Online;
    }

    public abstract class SPDiagnosticsServiceBase
    {
        static readonly object fileLock = new object();
        readonly string name;
        SPDiagnosticsCollection<SPDiagnosticsArea> areas;

        protected SPDiagnosticsServiceBase(string name, SPFarm parent) { this.name = name; }

        protected abstract IEnumerable<SPDiagnosticsArea> ProvideAreas();

        // Built on first use: subclasses set what ProvideAreas reads after this constructor.
        public SPDiagnosticsCollection<SPDiagnosticsArea> Areas =>
            areas ?? (areas = new SPDiagnosticsCollection<SPDiagnosticsArea>(ProvideAreas(), a => a.Name));

        // One tab-separated line: time, service, area, category, severity, message (newlines become spaces).
        public void WriteTrace(uint id, SPDiagnosticsCategory category, TraceSeverity severity, string output, params object[] data)
        {
            string message = data != null && data.Length > 0 ? string.Format(output, data) : output;
            string line = string.Join("\t", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff"), name, category?.Area?.Name,
                category?.Name, severity.ToString(), (message ?? "").Replace("\r\n", " ").Replace('\n', ' ').Replace('\r', ' '));
            lock (fileLock) File.AppendAllText(SPFarm.Setting("SP_ULS_LOG", "SPUlsLog", "uls.log"), line + Environment.NewLine);
        }
    }

    public class SPDiagnosticsArea
    {
        public SPDiagnosticsArea(string name, IEnumerable<SPDiagnosticsCategory> categories)
        {
            Name = name;
            Categories = new SPDiagnosticsCollection<SPDiagnosticsCategory>(categories, c => c.Name);
            foreach (SPDiagnosticsCategory category in Categories) category.Area = this;
        }

        internal readonly string Name;
        public SPDiagnosticsCollection<SPDiagnosticsCategory> Categories { get; }
    }

    public class SPDiagnosticsCategory
    {
        /// <summary>
        /// The trace and event defaults are ignored in this stub, unlike SharePoint, where the
        /// category keeps them as its default severities.
        /// </summary>
        public SPDiagnosticsCategory(string name, TraceSeverity traceDefault, EventSeverity eventDefault) { Name = name; }
        internal readonly string Name;
        internal SPDiagnosticsArea Area;
    }

    public class SPDiagnosticsCollection<T> : SPBaseCollection<T>
    {
        readonly Func<T, string> nameOf;
        internal SPDiagnosticsCollection(IEnumerable<T> items, Func<T, string> nameOf) { L.AddRange(items ?? new T[0]); this.nameOf = nameOf; }
        public T this[string name] => L.FirstOrDefault(i => nameOf(i) == name);
    }
}
