/*
 * Signs XML requests for VUCEM web services, posts them and returns the reply's XML. Most sending
 * methods follow one path: get the original string (from the vucem.xslt stylesheet, from
 * ObtenerCadenaOriginalMV, or from the file itself), sign it with Sellar using the PEM key in
 * Llave.FormatoPEM, write the signature and sometimes the string back into the file with an
 * EditarXML method, post the rewritten file through VucemService, and cut the SOAP envelope out of
 * the reply with ExtraerXmlDeMime. The file at rutaXML is overwritten in place and then read again
 * for sending, so editing must finish before the post.
 */
using System;
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.XPath;
using System.Xml.Xsl;
using System.Xml.Linq;
using System.Xml.Serialization;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Linq;
using System.Net.Http;
using System.Xml.Schema;
using VucemDLL.Models;
using VucemDLL.Utils;
using Org.BouncyCastle.OpenSsl;
using System.Net.Http.Headers;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Cms;

namespace VucemDLL.Services
{
    /// <summary>
    /// Has no fields: each call re-reads the key from Llave.FormatoPEM and makes its own
    /// VucemService, so calls on one instance share nothing but the files they touch.
    /// </summary>
    public class Llamadas
    {
             /// <summary>
             /// Sends a COVE. The original string comes from applying vucem.xslt to the file; it
             /// and its signature are written into the file, which is then posted. Returns the
             /// extracted envelope, else the raw reply or error text, and null only when that text
             /// is empty.
             /// </summary>
             public string EnviarCove(string rutaXML) //Recibe el XML con la información a enviar
        {
            TextLog.WriteLog("Entro a EnviarCove");
            //Carga el xml
            var doc = new System.Xml.XPath.XPathDocument(XmlReader.Create(new System.IO.StringReader(File.ReadAllText(rutaXML)), new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null })); 

            //Carga el XSLT
            var transform = new System.Xml.Xsl.XslCompiledTransform();

            //Ruta Base del proyecto
            string baseDir = AppDomain.CurrentDomain.BaseDirectory;

            //Concatena
            string rutaXSLT = Path.Combine(baseDir, "vucem.xslt");
            // The stylesheet is looked up in the application base directory, not the working
            // directory, so vucem.xslt must sit beside the executable; if it is missing this
            // throws before the file is signed or changed.
            transform.Load(rutaXSLT); //Carga el xslt
            var writer = new System.IO.StringWriter(); //Objeto
            var resultadoXml = System.Xml.XmlWriter.Create(writer, transform.OutputSettings); //Objeto
            // The transform output is the original string, not XML: the stylesheet's text output
            // settings write it unescaped to a StringWriter, read back as text.
            transform.Transform(doc, null, resultadoXml); //Realiza la transformación
         


            string cadenaOriginal = writer.ToString(); //Aqi se guarda la cadena original
            // Only "\n" is removed, so "|a|\n|b|" becomes "|a||b|"; any "\r" stays in the string
            // and is signed and written with it.
            cadenaOriginal = cadenaOriginal.Replace("\n", ""); //Formateada

    
            // 5. Firmar XML
            string firma = this.Sellar(cadenaOriginal);

            // 4. Editar XML
            EditarXMLCove(rutaXML,cadenaOriginal, firma); //Formatea en txt, xslt, xml

            //Preparar petición y llamar a cliente SOAP (ejemplo síncrono)
            var servicio = new VucemService("https://www.ventanillaunica.gob.mx/ventanilla/RecibirCoveService");

            // Blocks until the POST ends or SoapVucemClient's 120-second timeout passes. Failures
            // do not throw here: VucemService turns them into Exitoso false with the exception
            // text in MensajeError.
            VucemResponse response = servicio.EnviarPeticionAsync(rutaXML).GetAwaiter().GetResult();
            string rawResponse = "";
            // Both branches fill rawResponse, so the code below treats a reply body and an error
            // message alike.
            if (response.Exitoso)
            {   
                Console.WriteLine("Respuesta recibida correctamente:");
                TextLog.WriteLog("respuesta recibida correctamente de : "+ rutaXML +"\n");
                Console.WriteLine(response.RawResponse);
                TextLog.WriteLog("rawResponse : " + response.RawResponse + "\n");
                rawResponse = response.RawResponse;
            }
            else
            {
                Console.WriteLine("Error:");
                TextLog.WriteLog("Error de : " + rutaXML + "\n");
                Console.WriteLine(response.MensajeError);
                TextLog.WriteLog("rawResponse : " + response.MensajeError + "\n");
                rawResponse = response.MensajeError;
            }

            string xmlCompleto = ExtraerXmlDeMime(rawResponse);

            // Example: a MIME reply yields only its "<?xml … </S:Envelope>" part, while an HTTP
            // error text without those markers is returned whole. If rawResponse is "",
            // xmlCompleto (null) is returned.
            if (string.IsNullOrEmpty(xmlCompleto) && rawResponse != "")
            {
                return rawResponse;
            }
            return xmlCompleto;
        }
        /// <summary>
        /// Sends a document for digitalization. The caller supplies the original string; only its
        /// signature is written into the file before posting.
        /// </summary>
        public string EnviarDigitalizacion(string rutaXML, string cadenaOriginal)
        {
         
            HashDocumento.ObtenerHash160(rutaXML);
            string firma = this.Sellar(cadenaOriginal);

            // The file must already hold a firma element in the respuesta namespace; otherwise
            // EditarXMLDigitalizacion throws and nothing is sent.
            EditarXMLDigitalizacion(rutaXML, firma);

            var servicio = new VucemService("https://www.ventanillaunica.gob.mx:443/ventanilla/DigitalizarDocumentoService");

            VucemResponse response = servicio.EnviarPeticionAsync(rutaXML).GetAwaiter().GetResult();

            // The fallback here is by null: with no envelope the raw text is returned, so "" comes
            // back when the reply and the error are both empty.
            string rawResponse="";
            if (response.Exitoso)
            {
                Console.WriteLine("Respuesta recibida correctamente:");
                Console.WriteLine(response.RawResponse);
                rawResponse = response.RawResponse;

            }
            else
            {
                Console.WriteLine("Error:");
                Console.WriteLine(response.MensajeError);
                rawResponse=response.MensajeError;
            }
            

            // Aquí extraes el XML de "<soap:Envelope>..." hasta el final

            return ExtraerXmlDeMime(rawResponse) ?? rawResponse;
        }
        /// <summary>
        /// Cuts from the first "&lt;?xml" through the end of the first "&lt;/S:Envelope&gt;", both
        /// found case-insensitively, dropping the MIME boundaries and part headers around the
        /// envelope. Returns null for blank input or when either marker is missing, so an envelope
        /// written with another prefix, such as soap:Envelope, is not extracted. A result is never
        /// "", since it starts with "&lt;?xml".
        /// </summary>
        private string ExtraerXmlDeMime(string rawResponse)
{
    if (string.IsNullOrWhiteSpace(rawResponse))
        return null;

    // Busca desde <?xml
    int inicio = rawResponse.IndexOf("<?xml", StringComparison.OrdinalIgnoreCase);
    if (inicio < 0)
        return null;

    // Busca hasta </S:Envelope>
    int fin = rawResponse.IndexOf("</S:Envelope>", StringComparison.OrdinalIgnoreCase);
    if (fin < 0)
        return null;

    // Adds the tag's 13 characters so the closing tag is kept: if it starts at index 500, the cut
    // ends before index 513. If that tag appears before "<?xml", the length is negative and
    // Substring throws ArgumentOutOfRangeException.
    fin = fin + "</S:Envelope>".Length;

    string xmlExtraido = rawResponse.Substring(inicio, fin - inicio);
    return xmlExtraido.Trim();
}

        private RespuestaVucemDigitalizacionXML.Envelope LeerRespuesta(string xmlExtraido)
{
    var serializer = new XmlSerializer(typeof(RespuestaVucemDigitalizacionXML.Envelope));
    using (var reader = new StringReader(xmlExtraido))
    {
        return (RespuestaVucemDigitalizacionXML.Envelope)serializer.Deserialize(reader);
    }
}

        /// <summary>
        /// Re-signs and posts a digitalization query: the original string is read from the
        /// cadenaOriginal element already in the file (respuesta namespace), signed, and only the
        /// signature is written back.
        /// </summary>
        public string ConsultarDigitalizacion(string rutaXML)
    {
        // 1. Cargar XML y extraer la cadena original desde el XML
        XDocument doc = XDocument.Load(rutaXML);
        XNamespace ns = "http://www.ventanillaunica.gob.mx/aga/digitalizar/ws/oxml/DigitalizarDocumento";
        XNamespace ns2 = "http://www.ventanillaunica.gob.mx/common/ws/oxml/respuesta";
        // With no such element, cadenaOriginal is null and Sellar throws ArgumentNullException
        // from GetBytes before the file is touched.
        string cadenaOriginal = doc.Descendants(ns2 + "cadenaOriginal").FirstOrDefault()?.Value;

        // 2. Generar firma
        string firma = this.Sellar(cadenaOriginal);

        // 3. Editar el XML: insertar la firma en el nodo correspondiente
        EditarXMLDigitalizacion(rutaXML, firma);

        // 4. Enviar la petición
        var servicio = new VucemService("https://www.ventanillaunica.gob.mx/ventanilla/DigitalizarDocumentoService");

        VucemResponse response = servicio.EnviarPeticionAsync(rutaXML).GetAwaiter().GetResult();

        string rawResponse = "";

        if (response.Exitoso)
        {
            Console.WriteLine("Respuesta recibida correctamente:");
            Console.WriteLine(response.RawResponse);
            rawResponse = response.RawResponse;
        }
        else
        {
            Console.WriteLine("Error:");
            Console.WriteLine(response.MensajeError);
            rawResponse = response.MensajeError;
        }

        return ExtraerXmlDeMime(rawResponse) ?? rawResponse;
    }




    /// <summary>
    /// Submits an MV: the original string comes from ObtenerCadenaOriginalMV, is signed, checked
    /// against the key, and written with its signature into the unqualified cadenaOriginal and
    /// firma elements before posting to the submission endpoint. Returns as EnviarCove does.
    /// </summary>
    public string EnviarMV(string rutaXML) {

        // 1. Generar la cadena original desde el XML
        var obtenerCadena = new ObtenerCadenaOriginalMV();
        string cadenaOriginal = obtenerCadena.ObtenerCadenaOriginal(rutaXML);
        // 2. Limpiar saltos de línea (si los hay)
        cadenaOriginal = cadenaOriginal.Replace("\n", "");

        // 3. Generar el sello digital
        string SelloDigital = Sellar(cadenaOriginal);
        DesencriptarSello(SelloDigital,cadenaOriginal);
        // 4. Editar el XML insertando el sello y cadena original
        EditarXMLMV(rutaXML, cadenaOriginal, SelloDigital);

        // 5. Preparar petición y llamar a cliente SOAP
        var servicio = new VucemService("https://privados.ventanillaunica.gob.mx/IngresoManifestacionImpl/IngresoManifestacionService?wsdl");

        // Obtén el resultado síncronamente
        VucemResponse response = servicio.EnviarPeticionAsync(rutaXML).GetAwaiter().GetResult();
        string rawResponse = "";
        if (response.Exitoso)
        {   
            Console.WriteLine("Respuesta recibida correctamente:");
            Console.WriteLine(response.RawResponse);
            rawResponse = response.RawResponse;
        }
        else
        {
            Console.WriteLine("Error:");
            Console.WriteLine(response.MensajeError);
            rawResponse = response.MensajeError;
        }
        string xmlCompleto = ExtraerXmlDeMime(rawResponse);

        if (string.IsNullOrEmpty(xmlCompleto) && rawResponse != "")
        {
            return rawResponse;
        }
        return xmlCompleto;
    }

/// <summary>
/// Loads the file, sets the text of the first cadenaOriginal and firma elements in the cove oxml
/// namespace, and saves over the same path. If either element is absent, the assignment throws
/// NullReferenceException before Save, so the file stays unchanged.
/// </summary>
private void EditarXMLCove(string rutaXML, string cadenaOriginal, string sello)
{
    var xmlDoc = new XmlDocument();
    xmlDoc.Load(rutaXML);

    // Manejar namespaces para seleccionar nodos correctamente
    var nsmgr = new XmlNamespaceManager(xmlDoc.NameTable);
    nsmgr.AddNamespace("oxml", "http://www.ventanillaunica.gob.mx/cove/ws/oxml/");

    var cadenaOriginalNode = xmlDoc.SelectSingleNode("//oxml:cadenaOriginal", nsmgr);
    var firmaNode = xmlDoc.SelectSingleNode("//oxml:firma", nsmgr);

    // InnerText stores the value as plain text, so characters such as & or < are escaped on save
    // rather than parsed as markup.
    cadenaOriginalNode.InnerText = cadenaOriginal;
    firmaNode.InnerText = sello;

    // XmlDocument drops whitespace-only text between elements on load (PreserveWhitespace is
    // false), so the saved file may differ in layout from the input.
    xmlDoc.Save(rutaXML);
}


/// <summary>
/// Writes only the signature into the first firma element of the respuesta namespace; any
/// cadenaOriginal in the file is left as it was.
/// </summary>
private void EditarXMLDigitalizacion(string rutaXML, string firma)
{
   

    var xmlDoc = new XmlDocument();
    xmlDoc.Load(rutaXML);

    // Usar XmlNamespaceManager para navegar nodos con namespaces
    var nsmgr = new XmlNamespaceManager(xmlDoc.NameTable);
    nsmgr.AddNamespace("res", "http://www.ventanillaunica.gob.mx/common/ws/oxml/respuesta");


    var firmaNode = xmlDoc.SelectSingleNode("//res:firma", nsmgr);
    firmaNode.InnerText = firma;

    xmlDoc.Save(rutaXML);
}

/// <summary>
/// Prefix-less XPath names match only elements in no namespace; if the file puts cadenaOriginal or
/// firma under a default xmlns they are not found and the assignment throws.
/// </summary>
private void EditarXMLMV(string rutaXML, string cadenaOriginal, string sello)
{
    var xmlDoc = new XmlDocument();
    xmlDoc.Load(rutaXML);

    // Usar SelectSingleNode directamente sin namespaces, ya que las etiquetas no tienen namespace
    var cadenaOriginalNode = xmlDoc.SelectSingleNode("//cadenaOriginal");
    var firmaNode = xmlDoc.SelectSingleNode("//firma");


    cadenaOriginalNode.InnerText = cadenaOriginal;
    firmaNode.InnerText = sello;

    xmlDoc.Save(rutaXML);
}


/// <summary>
/// Encodes the string as ISO-8859-1, one byte per character ("|á|" gives 7C E1 7C; characters
/// outside Latin-1 become "?"), signs it with RSA PKCS#1 v1.5 over SHA-256, and returns Base64. A
/// 2048-bit key gives a 256-byte signature, or 344 Base64 characters. The key is parsed again on
/// every call.
/// </summary>
private string Sellar(string cadenaOriginal)
{
    string llavePem=Llave.FormatoPEM;
    byte[] cadenaBytes = Encoding.GetEncoding("ISO-8859-1").GetBytes(cadenaOriginal);

    RSA rsa = CargarRSADesdePEMString(llavePem);
    byte[] firma = rsa.SignData(cadenaBytes, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);

    return Convert.ToBase64String(firma);
}
/// <summary>
/// Verifies a Base64 signature against the string using the same key, encoding, hash and padding as
/// Sellar, and returns true on a match. Text that is not valid Base64 throws FormatException.
/// </summary>
private bool DesencriptarSello(string sello, string CadenaOriginal)
{
    byte[] cadenaOriginalBytes = Encoding.GetEncoding("ISO-8859-1").GetBytes(CadenaOriginal);
    byte[] selloBytes = Convert.FromBase64String(sello);

    RSA rsa = CargarRSADesdePEMString(Llave.FormatoPEM);
    bool firmaValida = rsa.VerifyData(cadenaOriginalBytes, selloBytes, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
    return firmaValida;
}
/// <summary>
/// Same steps as EnviarMV up to saving the signed file, but nothing is sent; returns the saved
/// file's full text.
/// </summary>
public string FirmarXML(string rutaXML) {

        // 1. Generar la cadena original desde el XML
        var obtenerCadena = new ObtenerCadenaOriginalMV();
        string cadenaOriginal = obtenerCadena.ObtenerCadenaOriginal(rutaXML);
        // 2. Limpiar saltos de línea (si los hay)
        cadenaOriginal = cadenaOriginal.Replace("\n", "");

        // 3. Generar el sello digital
        string SelloDigital = Sellar(cadenaOriginal);
        DesencriptarSello(SelloDigital,cadenaOriginal);
        // 4. Editar el XML insertando el sello y cadena original
        EditarXMLMV(rutaXML, cadenaOriginal, SelloDigital);

            // 6. (Opcional) Leer el XML actualizado y retornarlo como string
        string xmlFirmado = File.ReadAllText(rutaXML);

        return xmlFirmado;
    }
   /// <summary>
   /// Reads the first PEM object and accepts either a key pair or bare RSA CRT private parameters.
   /// Anything else throws, including the null PemReader gives when there is no PEM block. The
   /// result is a .NET RSA that signs with the private key and verifies with its public half.
   /// </summary>
   public System.Security.Cryptography.RSA CargarRSADesdePEMString(string pemString)
{
    using (var stringReader = new System.IO.StringReader(pemString))
    {
        var pemReader = new Org.BouncyCastle.OpenSsl.PemReader(stringReader);
        var pemObject = pemReader.ReadObject();

        Org.BouncyCastle.Crypto.Parameters.RsaPrivateCrtKeyParameters privateKeyParams;

        if (pemObject is Org.BouncyCastle.Crypto.AsymmetricCipherKeyPair keyPair)
        {
            // Caso para pkcs8 (PRIVATE KEY)
            privateKeyParams = (Org.BouncyCastle.Crypto.Parameters.RsaPrivateCrtKeyParameters)keyPair.Private;
        }
        else if (pemObject is Org.BouncyCastle.Crypto.Parameters.RsaPrivateCrtKeyParameters crtKey)
        {
            // Caso para pkcs1 (RSA PRIVATE KEY)
            privateKeyParams = crtKey;
        }
        else
        {
            throw new Exception("El string PEM no contiene una PRIVATE KEY válida.");
        }

        return Org.BouncyCastle.Security.DotNetUtilities.ToRSA(privateKeyParams);
    }
}


        /// <summary>
        /// Signs with SHA256withRSA using a key read from a fixed PEM file, over UTF-8 bytes rather
        /// than Sellar's ISO-8859-1: "á" is signed as C3 A1 here but as E1 there, so non-ASCII
        /// strings give different input bytes.
        /// </summary>
        private string NuevoSellar(string cadenaOriginal, string pem, string password)
        {
            string rutaCertificado = "C:\\Users\\PC\\Documents\\PruebasDLLVucem\\certificado.cer";
            var cert = new X509Certificate2(rutaCertificado);

            Org.BouncyCastle.Crypto.AsymmetricKeyParameter privateKey;
            using (var reader = File.OpenText("C:\\Users\\PC\\Documents\\PruebasDLLVucem\\llave.key"))
            {
                privateKey = (Org.BouncyCastle.Crypto.AsymmetricKeyParameter)new Org.BouncyCastle.OpenSsl.PemReader(reader).ReadObject();
            }

            byte[] dataBytes = System.Text.Encoding.UTF8.GetBytes(cadenaOriginal);

            var signer = Org.BouncyCastle.Security.SignerUtilities.GetSigner("SHA256withRSA");
            signer.Init(true, privateKey);
            signer.BlockUpdate(dataBytes, 0, dataBytes.Length);
            var signature = signer.GenerateSignature();

            return Convert.ToBase64String(signature);

        }

        /// <summary>
        /// Re-signs and posts a COVE query: the cadenaOriginal element (cove namespace) is read
        /// from the file, signed, and written back unchanged together with the signature. A missing
        /// element makes Sellar throw, since the string is null.
        /// </summary>
        public string EnviarCoveConsulta(string rutaXML)
            {
               TextLog.WriteLog("Entro a ConsultarCove\n");
                XDocument doc = XDocument.Load(rutaXML);
                XNamespace ns = "http://www.ventanillaunica.gob.mx/cove/ws/oxml/";
                string cadenaOriginal = doc.Descendants(ns + "cadenaOriginal").FirstOrDefault()?.Value;

             string firma = this.Sellar(cadenaOriginal);

            EditarXMLCove(rutaXML,cadenaOriginal, firma);
            
            var servicio = new VucemService("https://www.ventanillaunica.gob.mx/ventanilla/ConsultarRespuestaCoveService");
             VucemResponse response = servicio.EnviarPeticionAsync(rutaXML).GetAwaiter().GetResult();
             string rawResponse="";
            if (response.Exitoso)
            {
                Console.WriteLine("Respuesta recibida correctamente:");
                TextLog.WriteLog("respuesta recibida correctamente de : "+ rutaXML);
                TextLog.WriteLog("rawResponse : "+response.RawResponse);
                Console.WriteLine(response.RawResponse);
                rawResponse=response.RawResponse;

            }
            else
            {
                Console.WriteLine("Error:");
                 TextLog.WriteLog("Error de : "+ rutaXML);
                TextLog.WriteLog("rawResponse : "+response.MensajeError);
                Console.WriteLine(response.MensajeError);
                rawResponse=response.MensajeError;
            }
            string xmlCompleto = ExtraerXmlDeMime(rawResponse);

            if (string.IsNullOrEmpty(xmlCompleto) && rawResponse != "")
            {
                return rawResponse;
            }
            return xmlCompleto;
        }

        /// <summary>
        /// Posts the file unchanged to the MV query endpoint, with no signing. Loading it first
        /// makes malformed XML throw XmlException before anything is sent.
        /// </summary>
        public string EnviarMVConsulta(string rutaXML) {
            TextLog.WriteLog("Entro a EnviarMVConsulta");
                XDocument doc = XDocument.Load(rutaXML);

                var servicio = new VucemService("https://privados.ventanillaunica.gob.mx/ConsultaManifestacionImpl/ConsultaManifestacionService?wsdl");
                VucemResponse response = servicio.EnviarPeticionAsync(rutaXML).GetAwaiter().GetResult();

                  string rawResponse="";
                  string resultado="";
            if (response.Exitoso)
            {   
                Console.WriteLine("Respuesta recibida correctamente:");
                TextLog.WriteLog("Respuesta recibida correctamente:");
                Console.WriteLine(response.RawResponse);
                TextLog.WriteLog(response.RawResponse);
                rawResponse = response.RawResponse;
                
            }
            else
            {
                Console.WriteLine("Error:");
                TextLog.WriteLog("Error:");
                Console.WriteLine(response.MensajeError);
                TextLog.WriteLog(response.MensajeError);
                rawResponse = response.MensajeError;
               
            }
            resultado = ExtraerXmlDeMime(rawResponse);
            // Same fallback as EnviarCove: a null result gives way to non-empty raw text, and when
            // rawResponse is "" the null result is returned.
            if(resultado=="" || resultado==null)
            {
                if(rawResponse!=""){
                    return rawResponse;
                }
            }
            return resultado;

        }

        /// <summary>
        /// Submits an MV and then queries it, or only queries, depending on the file name. Unless
        /// the submission path returns early (no envelope, no numeroOperacion, or "0"), an unsigned
        /// query envelope for the operation number is built, saved beside the input and posted, and
        /// EnviarMVConsulta's result is returned.
        /// </summary>
        public string EnviarYConsultarMV(string rutaXML) {
            TextLog.WriteLog("\nEntro a EnviarYConsultarMV");
            string fileName = Path.GetFileName(rutaXML);//Obtiene el nombre del archivo
            string usuario = "";
            string contraseña = "";
            string numeroOperacion = "";

            string xmlCompleto = "";

        TextLog.WriteLog("\nRuta del archivo: " + rutaXML);
        TextLog.WriteLog("\nNombre del archivo:" + fileName);
           if (fileName.StartsWith("ConsultarMV"))
            {
                TextLog.WriteLog("\nEntro al if si es consulta");
                  // The query-only file is plain text: user on its first line, password on the
                  // second, operation number on the third; any further lines are ignored.
                  var lines = File.ReadAllLines(rutaXML);
                    // With fewer than three lines all three stay "", and a query with empty
                    // credentials and number is still built and sent.
                    if (lines.Length >= 3)
                    {
                         TextLog.WriteLog("\nEntro al if de lineas.length >=3");
                        usuario = lines[0];
                        contraseña = lines[1];
                        numeroOperacion = lines[2];
                    }
            }
        else {
            TextLog.WriteLog("\nEntro al else no es consulta(es envio)");
            var obtenerCadena = new ObtenerCadenaOriginalMV();

                /*==================== ESTE BLOQUE ES PARA ENVIAR LA PETICION ===========================*/
                string cadenaOriginal = obtenerCadena.ObtenerCadenaOriginal(rutaXML);
                cadenaOriginal = cadenaOriginal.Replace("\n", "");

                XDocument doc = XDocument.Load(rutaXML);
                XNamespace ns = "http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-wssecurity-secext-1.0.xsd";
                // Credentials come from the first WS-Security Username and Password in the
                // submission file; if they are missing, the values are null and the query gets
                // empty elements.
                usuario = doc.Descendants(ns + "Username").FirstOrDefault()?.Value;
                contraseña = doc.Descendants(ns + "Password").FirstOrDefault()?.Value;

                // 4. Firmar el XML e insertar el sello y cadena original
                
                string SelloDigital = Sellar(cadenaOriginal);

                DesencriptarSello(SelloDigital,cadenaOriginal);
                EditarXMLMV(rutaXML, cadenaOriginal, SelloDigital);

                 var servicio = new VucemService("https://privados.ventanillaunica.gob.mx/IngresoManifestacionImpl/IngresoManifestacionService?wsdl");
                VucemResponse response = servicio.EnviarPeticionAsync(rutaXML).GetAwaiter().GetResult();
                string rawResponse="";
            if (response.Exitoso)
            {
                Console.WriteLine("Respuesta recibida correctamente:");
                TextLog.WriteLog("\n recibida correctamente de : "+ rutaXML + "\n");
                TextLog.WriteLog("\nrawResponse : "+response.RawResponse+ "\n");
                Console.WriteLine(response.RawResponse);
                rawResponse=response.RawResponse;

            }
            else
            {
                Console.WriteLine("Error:");
                TextLog.WriteLog("\nError de : "+ rutaXML + "\n");
                TextLog.WriteLog("\nrawResponse : " + response.MensajeError + "\n");
                Console.WriteLine(response.MensajeError);
                rawResponse=response.MensajeError;
            }
            // Only a failed send with message text writes a file: the text is appended to
            // "<name>-resultado_Mensaje_Error.txt" beside the input (mv1.xml gives
            // mv1-resultado_Mensaje_Error.txt), so repeated failures accumulate in it.
            if (!response.Exitoso && rawResponse !="" )
            {
                string baseName = Path.GetFileNameWithoutExtension(rutaXML);
                File.AppendAllText(Path.GetDirectoryName(rutaXML) + "\\" + baseName + "-resultado_Mensaje_Error.txt", rawResponse);
            }

                /*==================== ESTE BLOQUE ES HASTA AQUI ===========================*/

                xmlCompleto =  ExtraerXmlDeMime(rawResponse);
                // With no envelope to cut out, the raw text (HTTP error or exception message) is returned.
                if (string.IsNullOrEmpty(xmlCompleto) && rawResponse != "")
                {
                    return rawResponse;
                }
        }
        
            // Everything from here is caught as one block, including parsing the reply, saving the
            // query file and the query itself. On any exception the submission envelope is
            // returned, or "" in query-only mode.
            try{
                // In the query-file path xmlCompleto is still "", so parsing is skipped and the
                // number from the file is used.
                if (xmlCompleto != ""){
                    // The name is looked up without a namespace, so only an unqualified
                    // numeroOperacion is found; a qualified one counts as missing.
                    var numeroOperacionNode = XDocument.Parse(xmlCompleto)
                    .Descendants("numeroOperacion")
                    .FirstOrDefault();

            // Si el nodo no existe, regresa la respuesta tal cual
                if (numeroOperacionNode == null)
                {
                    return xmlCompleto;
                }

                numeroOperacion = numeroOperacionNode.Value.Trim();

                // Si es literalmente "0", regresa la respuesta tal cual
                if (numeroOperacion == "0")
                {
                    return xmlCompleto;
                }
                }

                /* ESTE ES EL BLOQUE PARA OBTENER EL XML DE CONSULTA, QUE SOLO REQUIERE EL NUMERO DE OPERACIÓN, NO EL XML COMPLETO DE ENVIO DE MV ENTONCES SE VUELVE A GENERAR EL XML */

            string idTimestamp = "Timestamp-" + System.Guid.NewGuid().ToString();
            // Created is the current UTC time to the second with a literal Z, and Expires is two
            // minutes later, e.g. ...T10:15:30Z and ...T10:17:30Z.
            string FechaCreacion = DateTime.UtcNow.ToString("yyyy-MM-ddTHH:mm:ssZ");
            string FechaExpiracion = DateTime.UtcNow.AddMinutes(2).ToString("yyyy-MM-ddTHH:mm:ssZ");

            XNamespace soapEnv = "http://schemas.xmlsoap.org/soap/envelope/";
            XNamespace ws = "http://ws.consultamanifestacion.manifestacion.www.ventanillaunica.gob.mx";
            XNamespace wsu = "http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-wssecurity-utility-1.0.xsd";
            XNamespace wsse = "http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-wssecurity-secext-1.0.xsd";

            // The Timestamp Id gets a new GUID each time. datosManifestacion and numeroOperacion
            // have no namespace, so they are written unqualified inside the ws-prefixed
            // consultaManifestacion.
            var xmlDoc = new XDocument(
                new XElement(soapEnv + "Envelope",
                    new XAttribute(XNamespace.Xmlns + "soapenv", soapEnv),
                    new XAttribute(XNamespace.Xmlns + "ws", ws),
                    new XAttribute(XNamespace.Xmlns + "wsu", wsu),
                    new XElement(soapEnv + "Header",
                        new XElement(wsse + "Security",
                            new XAttribute(XNamespace.Xmlns + "wsse", wsse),
                            new XElement(wsse + "UsernameToken",
                                new XAttribute(XNamespace.Xmlns + "wsu", wsu),
                                new XElement(wsse + "Username", usuario),
                                new XElement(wsse + "Password", new XAttribute("Type", "http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-username-token-profile-1.0#PasswordText"), contraseña)
                            ),
                            new XElement(wsu + "Timestamp",
                                new XAttribute(wsu + "Id", idTimestamp),
                                new XElement(wsu + "Created", FechaCreacion),
                                new XElement(wsu + "Expires", FechaExpiracion)
                            )
                        )
                    ),
                    new XElement(soapEnv + "Body",
                        new XElement(ws + "consultaManifestacion",
                            new XElement("datosManifestacion",
                                new XElement("numeroOperacion", numeroOperacion)
                            )
                        )
                    )
                )
            );
            string baseName2 = Path.GetFileNameWithoutExtension(rutaXML);
            // The query goes to "<name>-resultado NoOperacion.xml" beside the input, replacing any
            // earlier one; mv1.xml gives "mv1-resultado NoOperacion.xml". That saved path is what
            // gets posted next.
            string rutaSalida = Path.GetDirectoryName(rutaXML) + "\\" + baseName2 + "-resultado NoOperacion.xml";
            xmlDoc.Save(rutaSalida);


            return EnviarMVConsulta(rutaSalida);
        }
        catch {
            return xmlCompleto;
        }
    }

    }
}
