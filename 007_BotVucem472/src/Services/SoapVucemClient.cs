using System;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace Bot_Vucem_472.Services
{
    public class SoapVucemClient
    {
        private readonly string _endpoint;

        public SoapVucemClient(string endpoint)
        {
            _endpoint = endpoint;
        }

        /// <summary>
        /// With VUCEM_SERVIDOR set (e.g. http://127.0.0.1:8085), the call goes to that scheme, host
        /// and port, keeping the endpoint's own path.
        /// </summary>
        public static string Destino(string endpoint)
        {
            var servidor = Environment.GetEnvironmentVariable("VUCEM_SERVIDOR");
            if (string.IsNullOrEmpty(servidor))
                return endpoint;
            var destino = new Uri(servidor);
            return new UriBuilder(endpoint) { Scheme = destino.Scheme, Host = destino.Host, Port = destino.Port }.Uri.ToString();
        }

        /// <summary>
        /// Posts the XML text as text/xml. A non-2xx reply throws with its status and body.
        /// </summary>
        public async Task<string> EnviarSoapAsync(string xml, string soapAction = "")
        {
            using (var httpClient = new HttpClient())
            {
                httpClient.Timeout = TimeSpan.FromSeconds(120);
                var content = new StringContent(xml, Encoding.UTF8, "text/xml");
                if (!string.IsNullOrEmpty(soapAction))
                {
                    content.Headers.Add("SOAPAction", soapAction);
                }
                var response = await httpClient.PostAsync(Destino(_endpoint), content);
                string responseContent = await response.Content.ReadAsStringAsync();
                if (!response.IsSuccessStatusCode)
                {
                    throw new Exception($"Error SOAP {response.StatusCode}: {responseContent}");
                }
                return responseContent;
            }
        }
    }
}
