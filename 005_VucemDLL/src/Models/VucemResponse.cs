/*
 * Result VucemService returns: success flag, raw reply on success, message on failure.
 */
namespace VucemDLL.Models
{
    public class VucemResponse
    {
        public bool Exitoso { get; set; }
        public string MensajeError { get; set; }
        public string RawResponse { get; set; }

    }
}
