/*
 * Returns the inner text of the first soap:Body element, matched case-insensitively and lazily up
 * to its first closing tag, or the whole input when none is found.
 */
using System.Text.RegularExpressions;

namespace VucemDLL.Utils
{
    public static class XmlHelper
    {
        public static string ExtractSoapBody(string xml)
        {
            var match = Regex.Match(xml, @"<soap:Body[^>]*>([\s\S]*?)<\/soap:Body>", RegexOptions.IgnoreCase);
            if (!match.Success)
                return xml; // Devuelve completo si no encuentra Body
            return match.Groups[1].Value;
        }
    }
}
