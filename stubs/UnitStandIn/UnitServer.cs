// Stand-in for the unit (an IP camera), which cannot be had here: a small HTTP server on 127.0.0.1 that
// answers GET /api/param.cgi?req=<name> with <name>=<value> from its own table, 401 without the right
// credentials (Basic), 404 otherwise.
using System;
using System.Collections.Generic;
using System.Net;
using System.Text;
using System.Threading.Tasks;

namespace UnitStandIn
{
    /// <summary>HTTP server standing in for the unit.</summary>
    public class UnitServer : IDisposable
    {
        private readonly HttpListener m_listener = new HttpListener();
        private readonly string m_expectedAuthorization;

        /// <summary>The unit's parameters.</summary>
        public Dictionary<string, string> Parameters { get; } = new Dictionary<string, string>
        {
            { "Network.1.MacAddress", "00:40:8C:12:34:56" },
            { "Properties.Firmware.Version", "5.51.1" },
            { "Brand.ProdShortName", "Lantedor Q1615" },
        };

        /// <summary>Starts answering on 127.0.0.1 at the given port with the given credentials.</summary>
        public UnitServer(int port, string userName, string password)
        {
            m_expectedAuthorization = "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes(userName + ":" + password));
            m_listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            m_listener.Start();
            Task.Run(Serve);
        }

        private async Task Serve()
        {
            while (m_listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = await m_listener.GetContextAsync();
                }
                catch (Exception)
                {
                    return;
                }
                Answer(context);
            }
        }

        private void Answer(HttpListenerContext context)
        {
            HttpListenerResponse response = context.Response;
            string body = "";
            if (context.Request.Headers["Authorization"] != m_expectedAuthorization)
            {
                response.StatusCode = 401;
                response.AddHeader("WWW-Authenticate", "Basic realm=\"unit\"");
            }
            else if (context.Request.Url.AbsolutePath != "/api/param.cgi" || context.Request.QueryString.GetValues("req") == null)
            {
                response.StatusCode = 404;
            }
            else
            {
                foreach (string name in context.Request.QueryString.GetValues("req"))
                {
                    if (!Parameters.TryGetValue(name, out string value))
                    {
                        response.StatusCode = 404;
                        body = "";
                        break;
                    }
                    body += name + "=" + value + "\n";
                }
            }
            byte[] bytes = Encoding.UTF8.GetBytes(body);
            response.ContentLength64 = bytes.Length;
            response.OutputStream.Write(bytes, 0, bytes.Length);
            response.Close();
        }

        /// <summary>Stops the server.</summary>
        public void Dispose()
        {
            m_listener.Close();
        }
    }
}
