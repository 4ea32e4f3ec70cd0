using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Web;
using ExampleHost;
using Microsoft.SharePoint;
using Microsoft.SharePoint.WebPartPages;
using Torvatec.WebPart.Aeme.F.WebPartMain;
using Xunit;

namespace Torvatec.Tests.Host
{
    /// <summary>One host example (the ASP.NET application over example/site with the stand-in farm) for the "Host"
    /// collection: creating it is slow. <see cref="Reset"/> sets the farm up afresh, logging to <see cref="UlsLog"/>.</summary>
    public class HostFixture : IDisposable
    {
        public const string Url = "http://127.0.0.1:8080/";
        public readonly string UlsLog = Path.GetTempFileName();
        public readonly SiteHost Site;

        public HostFixture()
        {
            Environment.SetEnvironmentVariable("SP_ULS_LOG", UlsLog);
            Site = SiteHost.Create();
        }

        /// <summary>An empty ULS log, then the host's setup again: fresh farm, site, personalization, features, seeded navigation.</summary>
        public void Reset()
        {
            Environment.SetEnvironmentVariable("SP_ULS_LOG", UlsLog);
            File.WriteAllText(UlsLog, "");
            Site.Reset();
        }

        public string Get(string pathAndQuery) => Site.Process("GET", pathAndQuery).Text;

        public void Dispose() => File.Delete(UlsLog);
    }

    [CollectionDefinition("Host")]
    public class HostCollection : ICollectionFixture<HostFixture> { }

    /// <summary>Tests through the host: each starts from a fresh setup. Values cross into the site's AppDomain as arguments
    /// of non-capturing lambdas.</summary>
    [Collection("Host")]
    public abstract class HostTest
    {
        protected const string Id = SiteHost.WebPartId, Sub = "/_Layouts/16/Torvatec.WebPart.AEME.F/SubNavigation.aspx";
        protected readonly HostFixture Host;

        protected HostTest(HostFixture host)
        {
            Host = host;
            host.Reset();
        }

        protected string Get(string pathAndQuery) => Host.Get(pathAndQuery);

        /// <summary>The tiles rendered, in order: "title|link|launch behaviour".</summary>
        protected static string[] Tiles(string html) =>
            Regex.Matches(html, "<a class=\"ms-tileview-tile\" href=\"([^\"]*)\" target=\"[^\"]*\" data-launch=\"([^\"]*)\">.*?<div class=\"ms-tileview-tile-title\">([^<]*)</div>")
                .Cast<Match>().Select(m => HttpUtility.HtmlDecode(m.Groups[3].Value) + "|" + HttpUtility.HtmlDecode(m.Groups[1].Value) + "|" + m.Groups[2].Value).ToArray();

        /// <summary>A [Personalizable] value of the page's tiles web part, as the tool pane keeps it.</summary>
        protected void Personalize(string property, object value) =>
            Host.Site.Run(a => { PersonalizationStore.Set(Id, (string)a[0], a[1]); return 0; }, new[] { property, value });

        /// <summary>A web part setting in the root web's property bag (key: an AEProperties.PropertyKey name), as the editor saves it.</summary>
        protected void Bag(string webPartId, string key, string value) => Host.Site.SaveProperty(webPartId, key, value);

        /// <summary>The signed-in user (the process's) as site administrator or not.</summary>
        protected void SiteAdmin(bool isAdmin) =>
            Host.Site.Run(a => SPStandIn.AddUser(new SPSite(HostFixture.Url), Environment.UserName, a).IsSiteAdmin, isAdmin);
    }
}
