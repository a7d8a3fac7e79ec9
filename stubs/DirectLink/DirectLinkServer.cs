// Stand-in for the gateways' DirectLink maintenance API, a payment service that cannot be had here.
// It listens on 127.0.0.1 and answers each post with an ncresponse XML reply for the posted order
// and PAYID. It answers unpaid (status 5, authorised but not captured) unless a test's own call
// sets Status.
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Security;
using System.Text;
using System.Threading.Tasks;
using System.Web;

namespace DirectLink
{
    public class DirectLinkServer : IDisposable
    {
        private readonly HttpListener listener = new HttpListener();

        public string Status { get; set; } = "5";
        public string Url { get; private set; }

        /// <summary>
        /// Listens on the given port, or on a free one for 0.
        /// </summary>
        public DirectLinkServer(int port)
        {
            Url = "http://127.0.0.1:" + (port == 0 ? FreePort() : port) + "/ncol/test/maintenancedirect.asp";
            listener.Prefixes.Add(Url.Substring(0, Url.LastIndexOf('/') + 1));
            listener.Start();
            Task.Run(() =>
            {
                while (listener.IsListening)
                {
                    try
                    {
                        Answer(listener.GetContext());
                    }
                    catch (HttpListenerException)
                    {
                        return;
                    }
                }
            });
        }

        public static int FreePort()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            var port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }

        private void Answer(HttpListenerContext context)
        {
            var form = HttpUtility.ParseQueryString(new StreamReader(context.Request.InputStream).ReadToEnd());
            var xml = string.Format("<?xml version=\"1.0\"?><ncresponse orderID=\"{0}\" PAYID=\"{1}\" NCSTATUS=\"0\" NCERROR=\"0\" STATUS=\"{2}\"></ncresponse>",
                SecurityElement.Escape(form["orderID"] ?? ""), SecurityElement.Escape(form["PAYID"] ?? ""), Status);
            var data = Encoding.UTF8.GetBytes(xml);
            context.Response.ContentType = "text/xml";
            context.Response.ContentLength64 = data.Length;
            context.Response.OutputStream.Write(data, 0, data.Length);
            context.Response.Close();
        }

        public void Dispose()
        {
            listener.Close();
        }
    }
}
