/*
 * Sends test SOAP requests and returns the replies as text. EnviarPeticionCelFan blocks on
 * EnviarPeticionCelFanAsync, which posts an XML file through WebServiceClient. ConsultarPedimentos
 * posts a fixed XML file to the acuses web service through VucemService, then trims a MIME-wrapped
 * reply down to its SOAP envelope with ExtraerXmlDeMime.
 */
using System;
using System.Threading.Tasks;
using VucemDLL.Models;
using VucemDLL.Utils;

namespace VucemDLL.Services
{
    public class EnviarPetciones
    {

        public string PruebaRetornoString()
        {
            return "PruebaExitosa";
        }

        public string EnviarPeticionCelFan(string rutaXML, string endpoint)
        {
            // Task.Run moves the async work to the thread pool, so blocking here cannot wait on
            // the caller's synchronization context. GetAwaiter().GetResult() rethrows the original
            // exception instead of an AggregateException.
            return Task.Run(() => EnviarPeticionCelFanAsync(rutaXML, endpoint)).GetAwaiter().GetResult();
        }

        public async Task<string> EnviarPeticionCelFanAsync(string rutaXML, string endpoint)
        {

            string soapAction = "https://www.w3schools.com/xml/CelsiusToFahrenheit";


            WebServiceClient enviarPeticion = new WebServiceClient();
            var response = await enviarPeticion.SendAsync<CelsiusToFahrenheitResponse>(endpoint, soapAction, rutaXML);


            // The result is three lines: True or False, the raw reply, then the error message or
            // an empty line.
            return response.Success.ToString() + "\n" + response.RawResponse + "\n" + (response.ErrorMessage ?? "");
        }


        public string ConsultarPedimentos(string username, string password)
        {
            string url = "https://www.ventanillaunica.gob.mx/ventanilla-acuses-HA/ConsultaAcusesServiceWS?wsdl";
            var service = new VucemService(url);

            var response = service.EnviarPeticionAsync(@"C:\Users\usuario\Documents\Procesos\Vucem\Pruebas\Prueba1.xml", "http://www.ventanillaunica.gob.mx/ventanilla/ConsultaAcusesService/consultarAcuseCove").GetAwaiter().GetResult();

            string resultado = "";

            if (response.Exitoso)
            {
                System.Console.WriteLine("Respuesta recibida correctamente:");
                System.Console.WriteLine(response.RawResponse);
                resultado = response.RawResponse;
            }
            else
            {
                System.Console.WriteLine("Error:");
                System.Console.WriteLine(response.MensajeError);
                resultado = response.MensajeError;
            }


            // A reply with no XML declaration or no closing envelope, as a plain error message, is
            // returned as it is.
            return ExtraerXmlDeMime(resultado) ?? resultado;
        }

        /// <summary>
        /// Returns the text from the first "&lt;?xml" through the end of the first
        /// "&lt;/S:Envelope&gt;", both matched case-insensitively, or null when either is absent.
        /// For MIME boundary lines around "&lt;?xml
        /// ...?&gt;&lt;S:Envelope&gt;...&lt;/S:Envelope&gt;", only the XML part is kept.
        /// </summary>
        private string ExtraerXmlDeMime(string rawResponse)
        {
            if (string.IsNullOrWhiteSpace(rawResponse))
                return null;

            int startIndex = rawResponse.IndexOf("<?xml", StringComparison.OrdinalIgnoreCase);
            if (startIndex < 0)
                return null;

            // Buscar el cierre del Envelope SOAP
            int endIndex = rawResponse.IndexOf("</S:Envelope>", StringComparison.OrdinalIgnoreCase);
            if (endIndex < 0)
                return null;

            endIndex += "</S:Envelope>".Length;

            return rawResponse.Substring(startIndex, endIndex - startIndex).Trim();
        }


    }




}
