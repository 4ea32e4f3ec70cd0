// Stands in for SharePoint (Microsoft.SharePoint.Utilities): resource lookup in the loaded assemblies,
// plain error/access-denied pages, redirects and encoding.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Resources;
using System.Web;

namespace Microsoft.SharePoint.Utilities
{
    [Flags]
    public enum SPRedirectFlags { Default = 0 }

    public static class SPUtility
    {
        const string ResourcePrefix = "$Resources:";
        static readonly Dictionary<string, ResourceManager> managers = new Dictionary<string, ResourceManager>(StringComparer.OrdinalIgnoreCase);

        // "$Resources:key" from the resource named defaultResourceFile, in the culture of language, then neutral;
        // the source text unchanged when there is no such resource or key.
        public static string GetLocalizedString(string source, string defaultResourceFile, uint language)
        {
            if (source == null || !source.StartsWith(ResourcePrefix, StringComparison.OrdinalIgnoreCase)) return source;
            ResourceManager manager = FindResource(defaultResourceFile);
            if (manager == null) return source;
            CultureInfo culture;
            try { culture = new CultureInfo((int)language); }
            catch (ArgumentException) { culture = CultureInfo.InvariantCulture; }
            try { return manager.GetString(source.Substring(ResourcePrefix.Length), culture) ?? source; }
            catch (MissingManifestResourceException) { return source; }
        }

        // The embedded resource whose base name is the file name or ends with "." + file name.
        static ResourceManager FindResource(string file)
        {
            if (string.IsNullOrEmpty(file)) return null;
            lock (managers)
            {
                if (managers.TryGetValue(file, out ResourceManager found)) return found;
                string exact = file + ".resources", tail = "." + exact;
                foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies().Where(a => !a.IsDynamic))
                {
                    string name;
                    try { name = assembly.GetManifestResourceNames().FirstOrDefault(n => n.Equals(exact, StringComparison.OrdinalIgnoreCase) || n.EndsWith(tail, StringComparison.OrdinalIgnoreCase)); }
                    catch (NotSupportedException) { continue; }
                    if (name != null) return managers[file] = new ResourceManager(name.Substring(0, name.Length - ".resources".Length), assembly);
                }
                return null;
            }
        }

        public static bool Redirect(string url, SPRedirectFlags flags, HttpContext context)
        {
            context.Response.Redirect(url, true);
            return true;
        }

        public static void TransferToErrorPage(string message) => EndRequest(200, "Error", message, new SPException(message));

        public static void HandleAccessDenied(Exception ex) => EndRequest(403, "Access denied", "Access denied.", ex ?? new UnauthorizedAccessException());

        // Writes a plain page and ends the request; never returns normally (throws when there is no request
        // or when Response.End returns, as it does on a hand-made HttpContext).
        static void EndRequest(int status, string title, string message, Exception ex)
        {
            HttpContext context = HttpContext.Current;
            if (context != null)
            {
                HttpResponse response = context.Response;
                response.Clear();
                response.StatusCode = status;
                response.ContentType = "text/html";
                response.Write("<html><head><title>" + title + "</title></head><body><h1>" + title + "</h1><p>"
                    + HttpUtility.HtmlEncode(message) + "</p></body></html>");
                response.End();
            }
            throw ex;
        }

        public static string GetUrlFileName(string url)
        {
            if (string.IsNullOrEmpty(url)) return url;
            int end = url.IndexOfAny(new[] { '?', '#' });
            if (end >= 0) url = url.Substring(0, end);
            return url.Substring(url.LastIndexOf('/') + 1);
        }
    }

    public class SPHttpUtility
    {
        public static string HtmlEncode(string valueToEncode) => HttpUtility.HtmlEncode(valueToEncode);
    }

    public class SPEncode
    {
        public static string HtmlEncode(string str) => HttpUtility.HtmlEncode(str);
        public static string UrlEncode(string str) => HttpUtility.UrlEncode(str);
    }
}
