/*
 * Sends a SOAP XML request through a SoapVucemClient bound to one endpoint at construction, and
 * wraps the outcome in a VucemResponse.
 */
using System;
using Bot_Vucem_472.Models;
using System.Threading.Tasks;


namespace Bot_Vucem_472.Services
{
    public class VucemService
    {
        private readonly SoapVucemClient _soapClient;

        public VucemService(string endpoint)
        {
            _soapClient = new SoapVucemClient(endpoint);
        }

        /// <summary>
        /// The soapAction is passed on unchanged, empty by default.
        /// </summary>
        public async Task<VucemResponse> EnviarPeticionAsync(string xmlRequest, string soapAction = "")
        {
            try
            {
                string respuesta = await _soapClient.EnviarSoapAsync(xmlRequest, soapAction);

                return new VucemResponse
                {
                    Exitoso = true,
                    RawResponse = respuesta
                };
            }
            catch (Exception ex)
            {
                // Any exception becomes a response with Exitoso false and the exception message,
                // so callers check Exitoso instead of catching.
                return new VucemResponse
                {
                    Exitoso = false,
                    MensajeError = ex.Message
                };
            }
        }
    }
}
