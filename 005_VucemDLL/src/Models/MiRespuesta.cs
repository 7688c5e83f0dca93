/*
 * Response type adding one result string to ResponseClass's status fields.
 */
namespace VucemDLL.Models
{
    public class MiRespuesta : ResponseClass
    {
        public string Resultado { get; set; }
    }
}
