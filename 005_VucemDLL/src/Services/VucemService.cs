/*
 * Wraps SoapVucemClient so callers get a VucemResponse instead of an exception. A successful POST
 * sets Exitoso and RawResponse. Any exception, including the one SoapVucemClient throws for a
 * non-success status or a timeout, sets Exitoso false and MensajeError to its message.
 */
using System;
using System.Threading.Tasks;
using VucemDLL.Models;

namespace VucemDLL.Services
{
    public class VucemService
    {
        private readonly SoapVucemClient _soapClient;
        public VucemService(string endpoint)
        {
            _soapClient = new SoapVucemClient(endpoint);
        }
        public async Task<VucemResponse> EnviarPeticionAsync(string rutaXml, string soapAction = "")
        {
            try
            {
                string responseXml = await _soapClient.EnviarSoapAsync(rutaXml, soapAction);
                
                return new VucemResponse
                {
                    Exitoso = true,
                    RawResponse = responseXml
                };
            }
            catch (Exception ex)
            {
                return new VucemResponse
                {
                    Exitoso = false,
                    MensajeError = ex.Message
                };
            }

        }
    }
}
