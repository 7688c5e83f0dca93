/*
 * Posts a SOAP file to a URL and fills a caller-chosen ResponseClass subtype with the raw body and
 * the status. An HTTP error status does not throw here: Success is just false and RawResponse
 * keeps the body. Only exceptions, such as a missing file or a network failure, set ErrorMessage.
 */
using System;
using System.IO;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using VucemDLL.Models;
using VucemDLL.Utils;

namespace VucemDLL.Services
{
    public interface IWebServiceClient
    {
        Task<TResponse> SendAsync<TResponse>(string url, string soapAction, string rutaXml)
            where TResponse : ResponseClass, new();
    }

    public class WebServiceClient : IWebServiceClient
    {
        /// <summary>
        /// One HttpClient is created per instance and reused by every SendAsync call on it.
        /// </summary>
        private readonly HttpClient _httpClient;

        public WebServiceClient()
        {
            _httpClient = new HttpClient();
        }

        public async Task<TResponse> SendAsync<TResponse>(string url, string soapAction, string rutaXml)
        where TResponse : ResponseClass, new()
{
    TResponse responseObj = new TResponse();

    try
    {
        if (!File.Exists(rutaXml))
        {
            throw new FileNotFoundException("No se encontró el archivo XML", rutaXml);
        }

        string xmlContent = File.ReadAllText(rutaXml, Encoding.UTF8);

        Logger.Info("Enviando XML SOAP desde archivo: " + rutaXml);

        var content = new StringContent(xmlContent, Encoding.UTF8, "text/xml");
        content.Headers.Add("SOAPAction", soapAction);

        string servidor = Environment.GetEnvironmentVariable("VUCEM_SERVIDOR");
        // When VUCEM_SERVIDOR is set, its scheme, host and port replace the URL's while the path
        // and query are kept. For example, a URL ending in /ventanilla/Servicio?wsdl is sent to
        // that same path on the configured server.
        if (!string.IsNullOrEmpty(servidor)) url = new Uri(new Uri(servidor), new Uri(url).PathAndQuery).ToString();
        var response = await _httpClient.PostAsync(url, content);
        string responseString = await response.Content.ReadAsStringAsync();

        responseObj.RawResponse = responseString;
        responseObj.Success = response.IsSuccessStatusCode;

        Logger.Info("Respuesta recibida: " + responseString);

        return responseObj;
    }
    catch (Exception ex)
    {
        Logger.Error("Error enviando SOAP", ex);
        responseObj.Success = false;
        responseObj.ErrorMessage = ex.Message;
        return responseObj;
    }
}

    }
}
