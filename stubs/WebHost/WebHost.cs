// Stand-in for xsp4: Debian's mono-xsp4 (4.2) does not start on its Mono 6.8 (it needs TLS types that
// Mono.Security no longer has). This serves one ASP.NET application folder on 127.0.0.1 through
// System.Web's own hosting API (ApplicationHost, HttpRuntime) and HttpListener.
// Usage: mono WebHost.exe --port 8080 --root SITE (SITE/bin must hold a copy of WebHost.exe).
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Threading;
using System.Web;
using System.Web.Hosting;

public class WebHost : MarshalByRefObject
{
    public static void Main(string[] args)
    {
        int port = int.Parse(args[Array.IndexOf(args, "--port") + 1]);
        string root = Path.GetFullPath(args[Array.IndexOf(args, "--root") + 1]);
        Console.WriteLine("Listening on http://127.0.0.1:" + port + "/");
        while (true)
        {
            // ASP.NET unloads its application domain now and then (recompilations, changed files): start a new one.
            var host = (WebHost)ApplicationHost.CreateApplicationHost(typeof(WebHost), "/", root);
            try { host.Serve(port); }
            catch (AppDomainUnloadedException) { }
        }
    }

    public override object InitializeLifetimeService() { return null; }

    // Runs inside the application's domain until the domain is unloaded.
    public void Serve(int port)
    {
        var listener = new HttpListener();
        listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
        listener.Start();
        var unloaded = new ManualResetEvent(false);
        Thread.GetDomain().DomainUnload += (s, e) => { listener.Close(); unloaded.Set(); };
        listener.BeginGetContext(Accept, listener);
        unloaded.WaitOne();
    }

    static void Accept(IAsyncResult result)
    {
        var listener = (HttpListener)result.AsyncState;
        HttpListenerContext context;
        try { context = listener.EndGetContext(result); }
        catch (ObjectDisposedException) { return; }
        catch (HttpListenerException) { return; }
        listener.BeginGetContext(Accept, listener);
        ThreadPool.QueueUserWorkItem(_ => new Request(context).Run());
    }

    class Request : SimpleWorkerRequest
    {
        readonly HttpListenerContext context;
        readonly byte[] body;
        readonly string page;
        readonly MemoryStream output = new MemoryStream();
        readonly ManualResetEvent ended = new ManualResetEvent(false);

        public Request(HttpListenerContext context)
            : base("", context.Request.Url.Query.TrimStart('?'), null)
        {
            this.context = context;
            page = Page(context.Request.Url.AbsolutePath);
            var buffer = new MemoryStream();
            context.Request.InputStream.CopyTo(buffer);
            body = buffer.ToArray();
        }

        // The page below the application root; a folder gets its Default.aspx.
        static string Page(string path)
        {
            string page = Uri.UnescapeDataString(path).TrimStart('/');
            string physical = Path.Combine(HttpRuntime.AppDomainAppPath, page);
            if (Directory.Exists(physical) && File.Exists(Path.Combine(physical, "Default.aspx")))
                page = Path.Combine(page, "Default.aspx");
            return page;
        }

        public void Run()
        {
            HttpRuntime.ProcessRequest(this);
            ended.WaitOne();
        }

        public override string GetUriPath() { return "/" + page; }
        public override string GetFilePath() { return "/" + page; }
        /// <summary>
        /// Path info is always empty, so a URL such as page.aspx/extra is looked up as one file
        /// named by the whole path instead of having its trailing part split off.
        /// </summary>
        public override string GetPathInfo() { return ""; }
        public override string GetFilePathTranslated() { return Path.Combine(HttpRuntime.AppDomainAppPath, page); }
        public override string GetHttpVerbName() { return context.Request.HttpMethod; }
        /// <summary>
        /// Fixed at HTTP/1.1; the version the client actually sent, which
        /// HttpListenerRequest.ProtocolVersion holds, is not passed on.
        /// </summary>
        public override string GetHttpVersion() { return "HTTP/1.1"; }
        public override string GetRawUrl() { return context.Request.RawUrl; }
        public override string GetRemoteAddress() { return context.Request.RemoteEndPoint.Address.ToString(); }
        public override int GetRemotePort() { return context.Request.RemoteEndPoint.Port; }
        public override string GetLocalAddress() { return context.Request.LocalEndPoint.Address.ToString(); }
        public override int GetLocalPort() { return context.Request.LocalEndPoint.Port; }
        public override string GetServerName() { return context.Request.Url.Host; }
        public override byte[] GetPreloadedEntityBody() { return body; }
        public override bool IsEntireEntityBodyIsPreloaded() { return true; }
        public override int ReadEntityBody(byte[] buffer, int size) { return 0; }
        public override string GetKnownRequestHeader(int index) { return context.Request.Headers[GetKnownRequestHeaderName(index)]; }
        public override string GetUnknownRequestHeader(string name) { return context.Request.Headers[name]; }

        public override string[][] GetUnknownRequestHeaders()
        {
            var headers = new List<string[]>();
            foreach (string name in context.Request.Headers.AllKeys)
                if (GetKnownRequestHeaderIndex(name) < 0)
                    headers.Add(new[] { name, context.Request.Headers[name] });
            return headers.ToArray();
        }

        public override void SendStatus(int statusCode, string statusDescription)
        {
            context.Response.StatusCode = statusCode;
            context.Response.StatusDescription = statusDescription;
        }

        public override void SendKnownResponseHeader(int index, string value)
        {
            SendUnknownResponseHeader(GetKnownResponseHeaderName(index), value);
        }

        public override void SendUnknownResponseHeader(string name, string value)
        {
            switch (name.ToLowerInvariant())
            {
                // These headers are dropped rather than passed on: HttpListener writes its own,
                // and the length comes from the buffered output in EndOfRequest.
                case "content-length": case "transfer-encoding": case "connection": case "keep-alive": case "server": case "date": break;
                case "content-type": context.Response.ContentType = value; break;
                case "location": context.Response.RedirectLocation = value; break;
                default: context.Response.Headers.Add(name, value); break;
            }
        }

        public override void SendResponseFromMemory(byte[] data, int length) { output.Write(data, 0, length); }

        public override void SendResponseFromFile(string filename, long offset, long length)
        {
            using (var file = File.OpenRead(filename))
            {
                file.Seek(offset, SeekOrigin.Begin);
                var data = new byte[length < 0 ? file.Length - offset : length];
                file.Read(data, 0, data.Length);
                output.Write(data, 0, data.Length);
            }
        }

        public override void SendResponseFromFile(IntPtr handle, long offset, long length)
        {
            // Sending from a file handle is not supported here and always throws.
            throw new NotSupportedException();
        }

        /// <summary>
        /// Flushes send nothing: all output stays in the buffer until EndOfRequest, so a response
        /// is never streamed while the page is still running.
        /// </summary>
        public override void FlushResponse(bool finalFlush) { }

        public override void EndOfRequest()
        {
            try
            {
                context.Response.ContentLength64 = output.Length;
                output.WriteTo(context.Response.OutputStream);
                context.Response.Close();
            }
            catch (HttpListenerException) { }
            ended.Set();
        }
    }
}
