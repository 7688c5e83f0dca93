using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using System.Xml.Linq;
using Bot_Vucem_472.Data;
using Bot_Vucem_472.Models;

namespace Bot_Vucem_472.Utils
{
    /// <summary>
    /// Builds the registration envelope for a VUC_DIGITALIZACION row, as Worker.CrearXMLOperacion
    /// does for VUC_CATEGORIAS.
    /// </summary>
    internal class CrearXML
    {
        public async Task<string> Valor(MillenniumContext db, VUC_DIGITALIZACION registro, DatosEmisor datosEmisor, Empresa empresa)
        {
            XNamespace soapenv = "http://schemas.xmlsoap.org/soap/envelope/";
            XNamespace dig = "http://www.ventanillaunica.gob.mx/aga/digitalizar/ws/oxml/DigitalizarDocumento";
            XNamespace res = "http://www.ventanillaunica.gob.mx/common/ws/oxml/respuesta";
            XNamespace wsse = "http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-wssecurity-secext-1.0.xsd";

            string nombre = Path.GetFileNameWithoutExtension(registro.NOMBRE_ARCHIVO);
            string CadenaOriginal = "|" + datosEmisor.UserCove + "|" + empresa.CorreoNotificacion + "|" + registro.TIPO_DOCTO_VUCEM + "|" + nombre + "|";
            if (empresa.RfcConsulta != null && empresa.RfcConsulta != "")
            {
                CadenaOriginal += empresa.RfcConsulta + "|";
            }
            CadenaOriginal += registro.HASH + "|";

            string archivoBase64 = Convert.ToBase64String(File.ReadAllBytes(registro.RUTA_BINARIO));

            string certificadoPEM = Desencriptar.DecryptFromBase64ToString(Encoding.UTF8.GetString(datosEmisor.ArchivoCer));
            certificadoPEM = certificadoPEM.Replace("-----BEGIN CERTIFICATE-----", "");
            certificadoPEM = certificadoPEM.Replace("-----END CERTIFICATE-----", "");
            certificadoPEM = certificadoPEM.Replace("\n", "");
            string ArchivoKey = Desencriptar.DecryptFromBase64ToString(Encoding.UTF8.GetString(datosEmisor.ArchivoKey));
            string password = Desencriptar.DecryptFromBase64ToString(datosEmisor.RutaArchivoKey);

            var rsa = await new Worker().CargarRSADesdePEMString(ArchivoKey);
            var sello = Convert.ToBase64String(rsa.SignData(Encoding.GetEncoding("ISO-8859-1").GetBytes(CadenaOriginal), HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1));

            XElement bodyRegistro = new XElement(soapenv + "Envelope",
                new XAttribute(XNamespace.Xmlns + "soapenv", soapenv),
                new XAttribute(XNamespace.Xmlns + "dig", dig),
                new XAttribute(XNamespace.Xmlns + "res", res),
                new XElement(soapenv + "Header",
                    new XElement(wsse + "Security",
                        new XAttribute(soapenv + "mustUnderstand", "1"),
                        new XAttribute(XNamespace.Xmlns + "wsse", wsse),
                        new XElement(wsse + "UsernameToken",
                            new XElement(wsse + "Username", datosEmisor.UserCove),
                            new XElement(wsse + "Password",
                                new XAttribute("Type", "http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-username-token-profile-1.0#PasswordText"),
                                password)))),
                new XElement(soapenv + "Body",
                    new XElement(dig + "registroDigitalizarDocumentoServiceRequest",
                        new XElement(dig + "correoElectronico", empresa.CorreoNotificacion),
                        new XElement(dig + "documento",
                            new XElement(dig + "idTipoDocumento", registro.TIPO_DOCTO_VUCEM),
                            new XElement(dig + "nombreDocumento", nombre),
                            string.IsNullOrWhiteSpace(empresa.RfcConsulta) ? null : new XElement(dig + "rfcConsulta", empresa.RfcConsulta),
                            new XElement(dig + "archivo", archivoBase64)),
                        new XElement(dig + "peticionBase",
                            new XElement(res + "firmaElectronica",
                                new XElement(res + "certificado", certificadoPEM),
                                new XElement(res + "cadenaOriginal", CadenaOriginal),
                                new XElement(res + "firma", sello))))));

            return new XDocument(new XDeclaration("1.0", "UTF-8", null), bodyRegistro).ToString(SaveOptions.DisableFormatting);
        }
    }
}
