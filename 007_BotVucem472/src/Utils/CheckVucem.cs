/*
 * Sends a GET to the digitization endpoint, to whatever address Destino gives for it, and returns
 * true for a 2xx reply; any other status, a wait past 30 seconds or any thrown error gives false.
 */
using System;
using System.Net.Http;
using System.Threading.Tasks;
using Bot_Vucem_472.Services;

namespace Bot_Vucem_472.Utils
{
    /// <summary>
    /// Tells whether the single window's digitization service answers.
    /// </summary>
    public static class CheckVucem
    {
        public static async Task<bool> RevisarServicio()
        {
            try
            {
                using (var httpClient = new HttpClient { Timeout = TimeSpan.FromSeconds(30) })
                {
                    // When VUCEM_SERVIDOR is set, Destino swaps in that scheme, host and port and
                    // keeps the service's path.
                    var response = await httpClient.GetAsync(SoapVucemClient.Destino("https://www.ventanillaunica.gob.mx/ventanilla/DigitalizarDocumentoService"));
                    return response.IsSuccessStatusCode;
                }
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
