// Host example (plays SharePoint's/IIS's part): hands one HTTP request to ASP.NET and collects status, headers and body.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Web;
using System.Web.Hosting;

namespace ExampleHost
{
    /// <summary>
    /// Serves one request. The constructor takes the parsed request, and Run starts ASP.NET on it
    /// and waits. The overrides answer ASP.NET's questions from the stored fields while collecting
    /// its status, headers and body into the HostResponse that Run returns. Each instance holds one
    /// request's state, and output and done are never reset.
    /// </summary>
    internal class WorkerRequest : SimpleWorkerRequest
    {
        readonly string method, host, path;
        readonly int port;
        readonly Dictionary<string, string> headers;
        readonly byte[] body;
        readonly MemoryStream output = new MemoryStream();
        readonly ManualResetEvent done = new ManualResetEvent(false);
        readonly HostResponse response = new HostResponse();

        /// <summary>
        /// The base receives the unescaped path, without its leading slash, as the page. It also
        /// gets a writer that discards text, since the overrides below collect the response.
        /// </summary>
        public WorkerRequest(string method, string path, string query, Dictionary<string, string> headers, byte[] body)
            : base(Uri.UnescapeDataString(path).TrimStart('/'), query, TextWriter.Null)
        {
            this.method = method;
            this.path = Uri.UnescapeDataString(path);
            this.headers = headers;
            this.body = body ?? new byte[0];
            // This is written into the caller's dictionary itself; for example, a 12-byte body
            // sets Content-Length to "12". An empty body leaves the header as it came.
            if (this.body.Length > 0) this.headers["Content-Length"] = this.body.Length.ToString();
            // A Host header is required, or the lookup throws. "localhost:8080" gives host
            // "localhost" and port 8080, while "localhost" alone gives port 80.
            string[] hp = headers["Host"].Split(':');
            host = hp[0];
            port = hp.Length > 1 ? int.Parse(hp[1]) : 80;
        }

        public HostResponse Run()
        {
            // On a thread of its own: when a page catches Response.End's ThreadAbortException, Mono leaves the abort
            // pending on the thread, to strike after the request; it must not strike the caller.
            new Thread(() => HttpRuntime.ProcessRequest(this)) { IsBackground = true }.Start();
            // Waits at most two minutes for EndOfRequest. After a timeout, Run returns whatever
            // status, headers and body ASP.NET had sent by then.
            done.WaitOne(TimeSpan.FromMinutes(2));
            response.Body = output.ToArray();
            return response;
        }

        public override string GetHttpVerbName() { return method; }
        public override string GetUriPath() { return path; }
        public override string GetFilePath() { return path; }
        /// <summary>
        /// An empty path info makes ASP.NET treat the whole path as the file path.
        /// </summary>
        public override string GetPathInfo() { return ""; }
        public override string GetFilePathTranslated() { return MapPath(path); }
        public override string GetServerName() { return host; }
        public override int GetLocalPort() { return port; }
        public override string GetRemoteAddress() { return "127.0.0.1"; }
        public override string GetLocalAddress() { return "127.0.0.1"; }

        public override string GetKnownRequestHeader(int index)
        {
            string value;
            return headers.TryGetValue(GetKnownRequestHeaderName(index), out value) ? value : null;
        }

        public override string GetUnknownRequestHeader(string name)
        {
            string value;
            return headers.TryGetValue(name, out value) ? value : null;
        }

        public override string[][] GetUnknownRequestHeaders()
        {
            // Unknown headers are those for which GetKnownRequestHeaderIndex returns -1.
            return headers.Where(h => GetKnownRequestHeaderIndex(h.Key) < 0).Select(h => new[] { h.Key, h.Value }).ToArray();
        }

        public override byte[] GetPreloadedEntityBody() { return body; }
        public override int GetPreloadedEntityBodyLength() { return body.Length; }
        public override int GetTotalEntityBodyLength() { return body.Length; }
        public override bool IsEntireEntityBodyIsPreloaded() { return true; }
        /// <summary>
        /// The whole body was handed over as preloaded, so there is never more to read.
        /// </summary>
        public override int ReadEntityBody(byte[] buffer, int size) { return 0; }

        public override void SendStatus(int statusCode, string statusDescription)
        {
            response.Status = statusCode;
            response.StatusText = statusDescription;
        }

        public override void SendKnownResponseHeader(int index, string value)
        {
            // Known headers are stored by name like the rest, so all headers land in one list in
            // the order sent, and repeated names stay as separate entries.
            SendUnknownResponseHeader(GetKnownResponseHeaderName(index), value);
        }

        public override void SendUnknownResponseHeader(string name, string value)
        {
            response.Headers.Add(new KeyValuePair<string, string>(name, value));
        }

        public override void SendResponseFromMemory(byte[] data, int length) { output.Write(data, 0, length); }

        public override void SendResponseFromFile(string filename, long offset, long length)
        {
            byte[] data = File.ReadAllBytes(filename);
            // A negative length means up to the end of the file: a 100-byte file at offset 10 with
            // length -1 gives 90 bytes.
            output.Write(data, (int)offset, length < 0 ? data.Length - (int)offset : (int)length);
        }

        public override void SendResponseFromFile(IntPtr handle, long offset, long length) { throw new NotSupportedException(); }
        public override void FlushResponse(bool finalFlush) { }
        public override void EndOfRequest() { done.Set(); }
    }
}
