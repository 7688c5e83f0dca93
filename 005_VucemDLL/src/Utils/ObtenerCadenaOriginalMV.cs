/*
 * Builds a pipe-delimited string from a manifestation XML file. ObtenerCadenaOriginal finds
 * informacionManifestacion under ws:registroManifestacion and walks each child other than
 * firmaElectronica depth-first with RecorrerNodos. That walk appends every leaf element's text
 * followed by "|", and leaves whose name contains "fecha" pass through FormatearFecha first. The
 * result starts with one extra "|", and is empty when the node is missing.
 */
using System;
using System.IO;
using System.Text;
using System.Xml;

namespace VucemDLL.Utils
{
    public class ObtenerCadenaOriginalMV
    {
        /// <summary>
        /// Reads the XML from the file at rutaXML.
        /// </summary>
        public string ObtenerCadenaOriginal(string rutaXML)
        {
            string contenido = File.ReadAllText(rutaXML);

            XmlDocument doc = new XmlDocument();
            doc.LoadXml(contenido);

            XmlNamespaceManager nsmgr = new XmlNamespaceManager(doc.NameTable);
            nsmgr.AddNamespace("soapenv", "http://schemas.xmlsoap.org/soap/envelope/");
            nsmgr.AddNamespace("ws", "http://ws.ingresomanifestacion.manifestacion.www.ventanillaunica.gob.mx");

            // The unprefixed informacionManifestacion step matches only an element in no
            // namespace, while registroManifestacion must be in the ws namespace.
            XmlNode info = doc.SelectSingleNode("//ws:registroManifestacion/informacionManifestacion", nsmgr);
            if (info == null)
            {
                Console.WriteLine("No se encontró informacionManifestacion");
                return "";
            }

            StringBuilder valores = new StringBuilder();

            foreach (XmlNode nodo in info.ChildNodes)
            {
                if (nodo.Name != "firmaElectronica")
                {
                    RecorrerNodos(nodo, valores);
                }
            }

            // Two leaves holding A and B give "|A|B|".
            return "|" + valores.ToString();
        }

        private static void RecorrerNodos(XmlNode nodo, StringBuilder sb)
        {
            // Text, comment and whitespace nodes stop here, so the recursion into a leaf's
            // children adds nothing.
            if (nodo.NodeType != XmlNodeType.Element)
                return;

            // Nodo hoja si ningún hijo es elemento
            bool esHoja = true;
            foreach (XmlNode hijo in nodo.ChildNodes)
            {
                if (hijo.NodeType == XmlNodeType.Element)
                {
                    esHoja = false;
                    break;
                }
            }

            if (esHoja)
            {
                string valor = nodo.InnerText;

                // Detecta si el nodo contiene "fecha" (case-insensitive) y formatea la fecha
                if (nodo.Name.IndexOf("fecha", StringComparison.OrdinalIgnoreCase) >= 0)
                {
                    valor = FormatearFecha(valor);
                }

                // An empty leaf still appends "|", so empty fields keep their position in the
                // string.
                sb.Append(valor + "|");
            }

            // Recorrer hijos recursivamente
            foreach (XmlNode hijo in nodo.ChildNodes)
            {
                RecorrerNodos(hijo, sb);
            }
        }

        private static string FormatearFecha(string fecha)
        {
            if (string.IsNullOrWhiteSpace(fecha))
                return fecha;

            // Detecta formato ISO "yyyy-MM-ddTHH:mm:ssZ"
            if (fecha.Length >= 20 && fecha[4] == '-' && fecha[7] == '-' && fecha[10] == 'T' && fecha[19] == 'Z')
            {
                if (DateTime.TryParseExact(fecha.Substring(0, 10),
                    "yyyy-MM-dd",
                    System.Globalization.CultureInfo.InvariantCulture,
                    System.Globalization.DateTimeStyles.None,
                    out DateTime dt))
                {
                    // formatear como dd/MM/yyyy
                    return dt.ToString("dd/MM/yyyy");
                }
                else
                {
                    return fecha; // si no se puede parsear, devuelve original
                }
            }

            // Si no es fecha ISO, devolver texto original
            return fecha;
        }
    }
}
