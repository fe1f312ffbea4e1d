using System;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;

namespace Lantedor.UnitCertificationTool.Utils
{
    /// <summary>
    /// Sends requests to the unit over HTTP or HTTPS with its credentials.
    /// </summary>
    public class HttpClient
    {
        private readonly System.Net.Http.HttpClient m_client;
        private string m_response = string.Empty;

        /// <summary>
        /// Constructor
        /// </summary>
        public HttpClient(string ipAddress, int httpPort, string userName, string password, bool useHttps, int httpsPort, bool acceptSelfSignedCertificate)
        {
            IpAddress = ipAddress;
            HttpPort = httpPort;
            UseHttps = useHttps;
            HttpsPort = httpsPort;

            var handler = new HttpClientHandler { Credentials = new NetworkCredential(userName, password), PreAuthenticate = true };
            if (acceptSelfSignedCertificate)
            {
                handler.ServerCertificateCustomValidationCallback = (request, certificate, chain, errors) => true;
            }
            m_client = new System.Net.Http.HttpClient(handler);
        }

        /// <summary>Address of the unit</summary>
        public string IpAddress { get; }

        /// <summary>HTTP port of the unit</summary>
        public int HttpPort { get; }

        /// <summary>True when the requests go over HTTPS</summary>
        public bool UseHttps { get; }

        /// <summary>HTTPS port of the unit</summary>
        public int HttpsPort { get; }

        /// <summary>
        /// Sends GET cgi + parameters to the unit and keeps the body of its answer.
        /// </summary>
        /// <exception cref="HttpClientException">The unit could not be reached or did not answer with success.</exception>
        public async Task SendGetRequest(string cgi, string parameters)
        {
            string uri = (UseHttps ? "https://" : "http://") + IpAddress + ":" + (UseHttps ? HttpsPort : HttpPort) + cgi + parameters;
            HttpResponseMessage response;
            try
            {
                response = await m_client.GetAsync(uri);
            }
            catch (Exception e) when (e is HttpRequestException || e is TaskCanceledException)
            {
                throw new HttpClientException($"GET {uri} failed: {e.GetBaseException().Message}", e);
            }

            using (response)
            {
                m_response = await response.Content.ReadAsStringAsync();
                if (!response.IsSuccessStatusCode)
                {
                    throw new HttpClientException($"GET {uri} answered {(int)response.StatusCode} {response.ReasonPhrase}");
                }
            }
        }

        /// <summary>
        /// Gets the body of the last answer.
        /// </summary>
        public string GetResponse()
        {
            return m_response;
        }
    }
}
