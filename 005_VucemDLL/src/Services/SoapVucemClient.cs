using System;
using System.IO;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace VucemDLL.Services
{
    public class SoapVucemClient
    {
        private readonly string _endpoint;

        public SoapVucemClient(string endpoint)
        {
            // VUCEM_SERVIDOR (e.g. http://127.0.0.1:8085) takes the scheme, host and port; the endpoint keeps its path.
            string servidor = Environment.GetEnvironmentVariable("VUCEM_SERVIDOR");
            _endpoint = string.IsNullOrEmpty(servidor) ? endpoint : new Uri(new Uri(servidor), new Uri(endpoint).PathAndQuery).ToString();
        }

        public async Task<string> EnviarSoapAsync(string rutaXml, string soapAction = "")
        {
            string xmlContent = File.ReadAllText(rutaXml);

            using (var httpClient = new HttpClient())
            {
                // Sets a 120-second limit per request. TaskCanceledException on timeout surfaces
                // to VucemService as a failed response.
                httpClient.Timeout = TimeSpan.FromSeconds(120);

                // Sent as UTF-8, the encoding the file is read in and XML's default, whatever the
                // machine's ANSI code page.
                var content = new StringContent(xmlContent, Encoding.UTF8, "text/xml");

                if (!string.IsNullOrEmpty(soapAction))
                {
                    content.Headers.Add("SOAPAction", soapAction);
                }
                var response = await httpClient.PostAsync(_endpoint, content);
                string responseContent = await response.Content.ReadAsStringAsync();

                // Non-2xx replies throw with status and body, and the caller keeps only the
                // exception message.
                if (!response.IsSuccessStatusCode)
                {
                    throw new Exception($"Error SOAP {response.StatusCode}: {responseContent}");
                }

                return responseContent; // ← Retorna solo la respuesta
            }
        }
    }


}
