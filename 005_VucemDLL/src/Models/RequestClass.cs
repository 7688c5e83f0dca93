/*
 * Abstract base for request models; carries only one text property, texto.
 */
namespace VucemDLL.Models
{
    public abstract class RequestClass
    {
        
        public string texto { get; set; }
    }

}
