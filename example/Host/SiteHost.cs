// Host example (plays SharePoint's part): the ASP.NET application over example/site, with the stand-in farm set up inside it.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Reflection;
using System.Web;
using System.Web.Hosting;
using Microsoft.SharePoint;
using Torvatec.Core.F.Features.FeatureCore;
using Torvatec.Core.F.Features.FeatureMain;
using Torvatec.WebPart.Aeme.F.Features.Main;
using Torvatec.WebPart.Aeme.F.WebPartMain;

namespace ExampleHost
{
    /// <summary>The site: create it with <see cref="Create"/>, then send requests with <see cref="Process(string, string, string, string)"/>.</summary>
    public class SiteHost : MarshalByRefObject
    {
        /// <summary>The ID of the tiles web part on Default.aspx.</summary>
        public const string WebPartId = "g_5c0e7a3d_2f41_4b8e_9d6a_1e7f3c2b8a90";

        string authority;

        /// <summary>Creates the ASP.NET application over the site folder (default: example/site) and sets the farm up in it.</summary>
        public static SiteHost Create(string sitePath = null, int port = 8080)
        {
            sitePath = Path.GetFullPath(sitePath ?? FindSite());
            SiteHost host = (SiteHost)ApplicationHost.CreateApplicationHost(typeof(SiteHost), "/", sitePath);
            host.Setup("127.0.0.1:" + port, AppDomain.CurrentDomain.BaseDirectory);
            return host;
        }

        /// <summary>Sends a request; formBody (application/x-www-form-urlencoded) makes it carry a body, cookies is a Cookie header ("a=1; b=2").</summary>
        public HostResponse Process(string method, string pathAndQuery, string formBody = null, string cookies = null)
        {
            var headers = new Dictionary<string, string>();
            if (formBody != null) headers["Content-Type"] = "application/x-www-form-urlencoded";
            if (cookies != null) headers["Cookie"] = cookies;
            return Process(method, pathAndQuery, headers, formBody == null ? null : Encoding.UTF8.GetBytes(formBody));
        }

        /// <summary>Sends a request with the given headers (Host, default the site's, gives server name and port) and body.</summary>
        public HostResponse Process(string method, string pathAndQuery, Dictionary<string, string> headers, byte[] body)
        {
            headers = new Dictionary<string, string>(headers ?? new Dictionary<string, string>(), StringComparer.OrdinalIgnoreCase);
            if (!headers.ContainsKey("Host")) headers["Host"] = authority;
            int q = pathAndQuery.IndexOf('?');
            string path = q < 0 ? pathAndQuery : pathAndQuery.Substring(0, q);
            string query = q < 0 ? "" : pathAndQuery.Substring(q + 1);
            return new WorkerRequest(method, path, query, headers, body).Run();
        }

        /// <summary>Runs code inside the application's AppDomain, where the farm lives (e.g. to read it after a request).
        /// The delegate and the result cross AppDomains: use a lambda capturing nothing (C# closures are not serializable)
        /// and a serializable result; hand values in through the overload's argument.</summary>
        public T Run<T>(Func<T> code) { return code(); }

        /// <summary>As <see cref="Run{T}(Func{T})"/>, with a serializable argument for the code.</summary>
        public T Run<TArg, T>(Func<TArg, T> code, TArg arg) { return code(arg); }

        public override object InitializeLifetimeService() { return null; }

        // SharePoint's part before the first request: farm, site collection, user, gallery, deployed solutions, feature receivers.
        void Setup(string authority, string callerDirectory)
        {
            this.authority = authority;
            // The caller's assemblies (e.g. a test's lambdas given to Run) load from the caller's folder.
            AppDomain.CurrentDomain.AssemblyResolve += (sender, e) =>
            {
                string file = Path.Combine(callerDirectory, new AssemblyName(e.Name).Name + ".dll");
                return File.Exists(file) ? Assembly.Load(File.ReadAllBytes(file)) : null;
            };
            Reset();
        }

        /// <summary>Sets the farm up afresh, as on start (e.g. between tests): personalization, farm, site, features, navigation.</summary>
        public void Reset()
        {
            SPStandIn.ResetFarm();
            Assembly core = typeof(FeatureMainEventReceiver).Assembly, webPart = typeof(WebPartMain).Assembly;
            var coreInfo = new Torvatec.Core.SharePoint.F.General.SolutionInfo(core, "AnTorvatecCore");
            var webPartInfo = new ALTEVEL.SharePoint.Core.AEUtilities.SolutionInfo(webPart, "Torvatec.WebPart.Aeme.F");
            SPStandIn.AddSolution(coreInfo.SolutionsId, "torvatec.core.wsp", true);
            SPStandIn.AddSolution(webPartInfo.SolutionsId, "torvatec.webpart.aeme.f.wsp", true);

            SPSite site = SPStandIn.CreateSite("http://" + authority + "/");
            SPStandIn.SignIn(site, SPStandIn.AddUser(site, Environment.UserName, true));
            SPStandIn.AddFile(site.GetCatalog(SPListTemplateType.WebPartCatalog), "Torvatec.WebPart.Aeme.F.WebPartMain.webPart", Encoding.UTF8.GetBytes(
                "<webParts><webPart xmlns=\"http://schemas.microsoft.com/WebPart/v3\"><metaData><type name=\"" + typeof(WebPartMain).AssemblyQualifiedName
                + "\" /></metaData><data><properties><property name=\"Title\" type=\"string\">Tiles navigation</property></properties></data></webPart></webParts>"));

            var features = new List<KeyValuePair<SPFeatureReceiver, SPFeatureReceiverProperties>>
            {
                Feature(new FeatureMainEventReceiver(), site, coreInfo.FeatureId, coreInfo.SolutionsId),
                Feature(new FeatureCoreEventReceiver(), site, typeof(FeatureCoreEventReceiver).GUID, coreInfo.SolutionsId),
                Feature(new MainEventReceiver(), site, webPartInfo.FeatureId, webPartInfo.SolutionsId),
            };
            features.ForEach(f => f.Key.FeatureInstalled(f.Value));
            features.ForEach(f => f.Key.FeatureActivated(f.Value));

            // The sample navigation, as the data source editor part saves it: on the web part and in the root web's property bag.
            string navigation = File.ReadAllText(Path.Combine(HttpRuntime.AppDomainAppPath, "App_Data", "navigation.xml"));
            Microsoft.SharePoint.WebPartPages.PersonalizationStore.Set(WebPartId, "PropertyDataSource", navigation);
            SaveProperty(WebPartId, "DataSourceConfig", navigation);
        }

        /// <summary>Saves a web part's setting in the root web's property bag through the code's own (internal) AEProperties.Save.</summary>
        public void SaveProperty(string webPartId, string key, string value)
        {
            Type properties = typeof(WebPartMain).Assembly.GetType("Torvatec.WebPart.Aeme.F.WebPartMain.Class.AEProperties", true);
            properties.GetMethod("Save", BindingFlags.Static | BindingFlags.NonPublic).Invoke(null, new object[] {
                new SPSite("http://" + authority + "/").RootWeb, Enum.Parse(properties.GetNestedType("PropertyKey", BindingFlags.NonPublic), key), webPartId, value });
        }

        static KeyValuePair<SPFeatureReceiver, SPFeatureReceiverProperties> Feature(SPFeatureReceiver receiver, SPSite site, Guid featureId, Guid solutionId)
        {
            return new KeyValuePair<SPFeatureReceiver, SPFeatureReceiverProperties>(receiver, SPStandIn.ActivateFeature(site, featureId, solutionId));
        }

        static string FindSite()
        {
            for (var dir = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory); dir != null; dir = dir.Parent)
            {
                string site = Path.Combine(dir.FullName, "example", "site");
                if (Directory.Exists(site)) return site;
            }
            throw new DirectoryNotFoundException("example/site");
        }
    }

    /// <summary>What came back: status, headers, body.</summary>
    [Serializable]
    public class HostResponse
    {
        public int Status = 200;
        public string StatusText = "OK";
        public List<KeyValuePair<string, string>> Headers = new List<KeyValuePair<string, string>>();
        public byte[] Body;

        public string Text { get { return Encoding.UTF8.GetString(Body); } }

        public string Header(string name)
        {
            return Headers.Where(h => string.Equals(h.Key, name, StringComparison.OrdinalIgnoreCase)).Select(h => h.Value).FirstOrDefault();
        }
    }
}
