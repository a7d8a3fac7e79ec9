/*
 * Hosts the example shop without IIS. Main starts the DirectLink server on port+1 and the shop on
 * the given port, then blocks forever. The shop's constructor lays out the web root, creates an
 * ASP.NET application domain running ShopHost, and starts an HttpListener loop that passes each
 * request to Serve on its own task. Serve buffers the request and hands its method, path, query,
 * headers and body across the domain boundary to ShopHost.Process. Process runs the request
 * through HttpRuntime with a WorkerRequest that gathers status, headers and body into a ShopReply,
 * which Serve copies into the listener's response.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using System.Web;
using System.Web.Hosting;

namespace Shop
{
    /// <summary>
    /// Lays out the shop's web root and serves it on 127.0.0.1: ASP.NET runs in-process
    /// (ApplicationHost) and HttpListener hands each request to it.
    /// </summary>
    public class ShopServer : IDisposable
    {
        private readonly HttpListener listener = new HttpListener();
        /// <summary>
        /// Proxy to the ShopHost inside the ASP.NET application domain. Every call on it crosses
        /// the domain boundary.
        /// </summary>
        private readonly ShopHost host;

        public string Url { get; private set; }

        public static void Main(string[] args)
        {
            // The port is read only from "--port N" as the first two arguments, otherwise 5080 is
            // used. With "--port 6000" the shop listens on 6000 and DirectLink on 6001. A
            // non-numeric N makes int.Parse throw.
            var port = args.Length > 1 && args[0] == "--port" ? int.Parse(args[1]) : 5080;
            using (var directLink = new DirectLink.DirectLinkServer(port + 1))
            using (var shop = new ShopServer(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "wwwroot"), port))
            {
                Console.WriteLine("Shop: " + shop.Url);
                Console.WriteLine("DirectLink stand-in (enter it as the DirectLink Url): " + directLink.Url);
                // Keeps the process alive. The using blocks end only when the process is killed,
                // so Dispose does not run on a normal exit.
                Thread.Sleep(Timeout.Infinite);
            }
        }

        /// <summary>
        /// Copies the program's assemblies to root/bin (this one as Shop.dll, where ASP.NET looks
        /// for controllers), the site and the plugin's files; App_Data under root is kept.
        /// </summary>
        public ShopServer(string root, int port)
        {
            var program = AppDomain.CurrentDomain.BaseDirectory;
            // The copying must come before CreateApplicationHost, which loads the ShopHost type's
            // assembly from the new application's bin folder.
            Directory.CreateDirectory(Path.Combine(root, "bin"));
            foreach (var dll in Directory.GetFiles(program, "*.dll"))
                File.Copy(dll, Path.Combine(root, "bin", Path.GetFileName(dll)), true);
            // ASP.NET loads assemblies from bin by the .dll extension, so the executable is copied
            // a second time under that name.
            File.Copy(Path.Combine(program, "Shop.exe"), Path.Combine(root, "bin", "Shop.dll"), true);
            CopyTree(Path.Combine(program, "Site"), root);
            CopyTree(Path.Combine(program, "Plugins"), Path.Combine(root, "Plugins"));
            // Starts ASP.NET in a new application domain with root as its physical path and "/" as
            // its virtual path. What comes back is a proxy, not a local object.
            host = (ShopHost)ApplicationHost.CreateApplicationHost(typeof(ShopHost), "/", Path.GetFullPath(root));
            Url = "http://127.0.0.1:" + port + "/";
            // The URL ends in "/", as HttpListener requires of its prefixes.
            listener.Prefixes.Add(Url);
            listener.Start();
            // The loop runs in the background, so the constructor returns once the listener has
            // started.
            Task.Run(() => Listen());
        }

        /// <summary>
        /// Copies every file under from into the same relative place under to, overwriting existing
        /// files. For example, from "C:\app\Site" turns "C:\app\Site\Views\Index.cshtml" into
        /// to\Views\Index.cshtml. The from folder must exist and must not end in a separator,
        /// because Length + 1 cuts one separator character.
        /// </summary>
        private static void CopyTree(string from, string to)
        {
            foreach (var file in Directory.GetFiles(from, "*", SearchOption.AllDirectories))
            {
                var target = Path.Combine(to, file.Substring(from.Length + 1));
                Directory.CreateDirectory(Path.GetDirectoryName(target));
                File.Copy(file, target, true);
            }
        }

        private void Listen()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    // GetContext blocks until a request arrives. Closing the listener in Dispose
                    // makes it throw, which ends the loop.
                    context = listener.GetContext();
                }
                catch (HttpListenerException)
                {
                    return;
                }
                // Each request is served on its own task, so a slow request does not hold up
                // accepting the next one.
                Task.Run(() => Serve(context));
            }
        }

        private void Serve(HttpListenerContext context)
        {
            var request = context.Request;
            var body = new MemoryStream();
            // The whole body is read into memory, because it crosses into the ASP.NET domain as
            // one byte array.
            request.InputStream.CopyTo(body);
            // The headers are flattened into name and value string pairs, a form that can be
            // passed across the domain boundary.
            var headers = request.Headers.AllKeys.Select(k => new[] { k, request.Headers[k] }).ToArray();
            var reply = host.Process(request.HttpMethod, request.Url.AbsolutePath, request.Url.Query.TrimStart('?'),
                headers, body.ToArray(), request.Url.Port);
            var response = context.Response;
            response.StatusCode = reply.Status;
            foreach (var header in reply.Headers)
            {
                // Content-Type goes through the ContentType property. Content-Length and
                // Transfer-Encoding are dropped, because the length is set from the complete
                // buffered body below.
                if (header[0] == "Content-Type") response.ContentType = header[1];
                else if (header[0] != "Content-Length" && header[0] != "Transfer-Encoding") response.AppendHeader(header[0], header[1]);
            }
            response.ContentLength64 = reply.Body.Length;
            response.OutputStream.Write(reply.Body, 0, reply.Body.Length);
            response.Close();
        }

        public void Dispose()
        {
            // Closing the listener first stops the accept loop. Stop then unloads the ASP.NET
            // domain.
            listener.Close();
            host.Stop();
        }
    }

    /// <summary>
    /// Serializable so that Process returns it to the listener's domain as a copy. Status stays 200
    /// unless ASP.NET calls SendStatus.
    /// </summary>
    [Serializable]
    public class ShopReply
    {
        public int Status = 200;
        public List<string[]> Headers = new List<string[]>();
        public byte[] Body;
    }

    /// <summary>
    /// Runs in the ASP.NET application's domain and feeds it one request at a time.
    /// </summary>
    public class ShopHost : MarshalByRefObject
    {
        /// <summary>
        /// Returning null gives the remoting proxy an unlimited lease. Otherwise an idle ShopHost
        /// could be collected by its lease expiring, and later calls through the proxy would fail.
        /// </summary>
        public override object InitializeLifetimeService()
        {
            return null;
        }

        public ShopReply Process(string verb, string path, string query, string[][] headers, byte[] body, int port)
        {
            var worker = new WorkerRequest(verb, path, query, headers, body, port);
            // ProcessRequest can return before the request has finished, so Process waits for
            // EndOfRequest before reading the output.
            HttpRuntime.ProcessRequest(worker);
            worker.Done.Wait();
            worker.Reply.Body = worker.Output.ToArray();
            return worker.Reply;
        }

        public void Stop()
        {
            HttpRuntime.UnloadAppDomain();
        }
    }

    internal class WorkerRequest : SimpleWorkerRequest
    {
        private readonly string verb, path, query;
        private readonly string[][] headers;
        private readonly byte[] body;
        private readonly int port;
        /// <summary>
        /// Reply, Output and Done are filled by ASP.NET's callbacks below, then read by
        /// ShopHost.Process once Done is set.
        /// </summary>
        public readonly ShopReply Reply = new ShopReply();
        public readonly MemoryStream Output = new MemoryStream();
        public readonly ManualResetEventSlim Done = new ManualResetEventSlim();

        public WorkerRequest(string verb, string path, string query, string[][] headers, byte[] body, int port)
            : base(path.TrimStart('/'), query, TextWriter.Null)
        {
            this.verb = verb;
            this.path = path;
            this.query = query;
            this.headers = headers;
            this.body = body;
            this.port = port;
        }

        public override string GetHttpVerbName() { return verb; }
        public override string GetUriPath() { return path; }
        public override string GetFilePath() { return path; }
        /// <summary>
        /// No path info is split off: the whole path is treated as the file path.
        /// </summary>
        public override string GetPathInfo() { return ""; }
        public override string GetQueryString() { return query; }
        /// <summary>
        /// A "?" is added only when there is a query: "/checkout/completed/5" with an empty query
        /// stays as it is.
        /// </summary>
        public override string GetRawUrl() { return query.Length > 0 ? path + "?" + query : path; }
        public override int GetLocalPort() { return port; }
        public override string GetServerName() { return "127.0.0.1"; }
        public override string GetLocalAddress() { return "127.0.0.1"; }
        public override byte[] GetPreloadedEntityBody() { return body; }
        /// <summary>
        /// The whole body is supplied up front, so ASP.NET never has to ask for more body data.
        /// </summary>
        public override bool IsEntireEntityBodyIsPreloaded() { return true; }
        public override int GetPreloadedEntityBodyLength() { return body.Length; }
        public override int GetTotalEntityBodyLength() { return body.Length; }

        private string Header(string name)
        {
            // Header names match case-insensitively and the first match wins. A header that is not
            // present gives null.
            return headers.Where(h => string.Equals(h[0], name, StringComparison.OrdinalIgnoreCase)).Select(h => h[1]).FirstOrDefault();
        }

        public override string GetKnownRequestHeader(int index)
        {
            return Header(GetKnownRequestHeaderName(index));
        }

        public override string GetUnknownRequestHeader(string name)
        {
            return Header(name);
        }

        public override string[][] GetUnknownRequestHeaders()
        {
            // The unknown headers are those that have no index in ASP.NET's list of known request
            // headers.
            return headers.Where(h => GetKnownRequestHeaderIndex(h[0]) < 0).ToArray();
        }

        public override void SendStatus(int statusCode, string statusDescription) { Reply.Status = statusCode; }
        public override void SendKnownResponseHeader(int index, string value) { Reply.Headers.Add(new[] { GetKnownResponseHeaderName(index), value }); }
        public override void SendUnknownResponseHeader(string name, string value) { Reply.Headers.Add(new[] { name, value }); }
        /// <summary>
        /// Response bytes accumulate in Output, and Process copies them into Reply.Body after the
        /// request ends.
        /// </summary>
        public override void SendResponseFromMemory(byte[] data, int length) { Output.Write(data, 0, length); }
        public override void SendResponseFromFile(string filename, long offset, long length)
        {
            using (var file = File.OpenRead(filename))
            {
                file.Seek(offset, SeekOrigin.Begin);
                // A negative length means reading to the end of the file: with a 1000-byte file,
                // offset 200 and length -1, it reads 800 bytes.
                var data = new byte[length < 0 ? file.Length - offset : length];
                file.Read(data, 0, data.Length);
                Output.Write(data, 0, data.Length);
            }
        }
        /// <summary>
        /// Releases the Done.Wait in Process.
        /// </summary>
        public override void EndOfRequest() { Done.Set(); }
    }
}
