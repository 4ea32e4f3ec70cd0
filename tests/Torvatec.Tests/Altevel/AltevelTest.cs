using System;
using System.Collections;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Web;
using System.Web.Configuration;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using Microsoft.SharePoint;
using Torvatec.Tests.Core;

namespace Torvatec.Tests.Altevel
{
    /// <summary>The core fixture (fresh farm, root site with a signed-in site admin, fresh ULS log) plus requests, pages
    /// and calls into the web part assembly's internal classes.</summary>
    public abstract class AltevelTest : CoreTest
    {
        protected const string Asm = "Torvatec.WebPart.AEME.F", Usl = "AE USL Logging\t" + Asm + "\t";
        protected static readonly Assembly WebPartAssembly = typeof(ALTEVEL.SharePoint.Core.Parameters).Assembly;

        protected AltevelTest()
        {
            // A config read under a hand-made HttpContext (here or in another test) leaves Mono's config path cache with
            // no path for "/", and every later config read in the AppDomain fails: start from an empty cache.
            ((Hashtable)typeof(WebConfigurationManager).GetField("configPaths", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null)).Clear();
        }

        protected SPWeb Web => Site.RootWeb;

        /// <summary>The messages of the ULS lines.</summary>
        protected string[] Messages() => Log().Select(l => l.Split('\t').Last()).ToArray();

        protected SPList NewList(SPWeb web, string title, SPListTemplateType type = SPListTemplateType.GenericList) =>
            web.Lists[web.Lists.Add(title, "", type)];

        /// <summary>A request to url as the current request, and a page bound to it (Mono's Page takes its request
        /// from a context set by its pipeline: set it here, with a header for stylesheets).</summary>
        protected static Page Open(string url)
        {
            HttpContext.Current = null;
            var page = new Page();
            // Mono keys web resource URLs from the machineKey section, read once on first use: under a hand-made
            // HttpContext that read fails, so make the first use outside one.
            page.ClientScript.GetWebResourceUrl(typeof(Page), "warm");
            var uri = new Uri(url);
            HttpContext.Current = new HttpContext(new HttpRequest("", url, uri.Query.TrimStart('?')), new HttpResponse(new StringWriter()));
            Invoke(page, "SetContext", HttpContext.Current);
            Invoke(page, "SetHeader", new HtmlHead());
            return page;
        }

        /// <summary>Calls a non-public method: of target, or static of the type named (in the web part assembly) when target is a string.</summary>
        protected static object Invoke(object target, string method, params object[] args)
        {
            Type type = target is string name ? WebPartAssembly.GetType(name, true) : target.GetType();
            var flags = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static | BindingFlags.Instance;
            try { return type.GetMethod(method, flags).Invoke(target is string ? null : target, args); }
            catch (TargetInvocationException e) { throw e.InnerException; }
        }

        /// <summary>A member of an internal enum of the web part assembly.</summary>
        protected static object Enum(string type, string member) => System.Enum.Parse(WebPartAssembly.GetType(type, true), member);
    }
}
