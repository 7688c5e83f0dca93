/*
 * Holds a temperature-conversion SOAP reply; the result element's text is kept as a string in
 * Fahrenheit.
 */
using System.Xml.Serialization;

namespace VucemDLL.Models
{
    [XmlRoot("CelsiusToFahrenheitResponse", Namespace = "https://www.w3schools.com/xml/")]
    public class CelsiusToFahrenheitResponse : ResponseClass
    {
        [XmlElement("CelsiusToFahrenheitResult")]
        public string Fahrenheit { get; set; }
    }
}
