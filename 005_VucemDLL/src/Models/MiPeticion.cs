/*
 * Request type with user and action text, plus the inherited texto.
 */
namespace VucemDLL.Models
{
    public class MiPeticion : RequestClass
    {
        public string Usuario { get; set; }
        public string Accion { get; set; }
    }
}
