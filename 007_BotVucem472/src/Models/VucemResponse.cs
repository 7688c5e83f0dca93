namespace Bot_Vucem_472.Models
{
    /// <summary>
    /// Outcome of a portal call.
    /// </summary>
    public class VucemResponse
    {
        public bool Exitoso { get; set; }
        public string MensajeError { get; set; }
        /// <summary>
        /// RawResponse holds the full reply XML so it can be inspected when parsing fails.
        /// </summary>
        public string RawResponse { get; set; } // aqui guardamos el XML completo original
    }
}
