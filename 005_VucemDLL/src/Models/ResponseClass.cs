/*
 * Base for the responses WebServiceClient fills: status, raw body and error message.
 */
namespace VucemDLL.Models
{
    public abstract class ResponseClass
    {
        public bool Success { get; set; }
        public string RawResponse { get; set; }
        public string ErrorMessage { get; set; }
    }
}
