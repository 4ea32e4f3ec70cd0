// Host example (plays SharePoint's part): serves the site on http://127.0.0.1:PORT (env var PORT or appSetting Port, default 8080).
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Net;

namespace ExampleHost
{
    internal static class Program
    {
        static int port;
        static SiteHost site;

        static void Main()
        {
            // PORT wins over the Port appSetting, which wins over 8080. A value that is not a
            // number makes int.Parse throw before anything listens.
            port = int.Parse(Environment.GetEnvironmentVariable("PORT") ?? ConfigurationManager.AppSettings["Port"] ?? "8080");
            site = SiteHost.Create(null, port);
            var listener = new HttpListener();
            // Listens on the loopback address only, so the site can be reached only from this
            // machine.
            listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            listener.Start();
            Console.WriteLine("Serving http://127.0.0.1:" + port + "/ (Ctrl+C stops)");
            while (true)
            {
                // Requests are served one at a time: GetContext blocks, and a failure while
                // serving is logged and its connection aborted without stopping the loop.
                HttpListenerContext context = listener.GetContext();
                try { Serve(context); }
                catch (Exception ex) { Console.Error.WriteLine(ex); context.Response.Abort(); }
            }
        }

        static void Serve(HttpListenerContext context)
        {
            HttpListenerRequest request = context.Request;
            var headers = new Dictionary<string, string>();
            // Each header name maps to the value string from the collection. The dictionary's
            // default comparer makes later lookups by name case-sensitive.
            foreach (string name in request.Headers) headers[name] = request.Headers[name];
            byte[] body = null;
            if (request.HasEntityBody)
            {
                var ms = new MemoryStream();
                request.InputStream.CopyTo(ms);
                body = ms.ToArray();
            }
            HostResponse answer;
            try { answer = site.Process(request.HttpMethod, request.RawUrl, headers, body); }
            catch (AppDomainUnloadedException)
            {
                // ASP.NET restarts the application when bin or web.config change: set it up anew (the farm starts afresh).
                site = SiteHost.Create(null, port);
                // The same request is tried once more on the new site. If that also fails, the
                // exception reaches Main, which aborts the connection.
                answer = site.Process(request.HttpMethod, request.RawUrl, headers, body);
            }
            Console.WriteLine("{0} {1} -> {2}", request.HttpMethod, request.RawUrl, answer.Status);

            HttpListenerResponse response = context.Response;
            response.StatusCode = answer.Status;
            foreach (var h in answer.Headers)
            {
                switch (h.Key.ToLowerInvariant())
                {
                    case "content-type": response.ContentType = h.Value; break;
                    // These headers are skipped because HttpListener writes them itself; the
                    // length is taken from the body below.
                    case "content-length": case "transfer-encoding": case "connection": case "keep-alive": case "server": case "date": break;
                    default: response.Headers.Add(h.Key, h.Value); break;
                }
            }
            response.ContentLength64 = answer.Body.Length;
            response.OutputStream.Write(answer.Body, 0, answer.Body.Length);
            response.Close();
        }
    }
}
