/*
 * Runs each VucemDLL command through the program's Main with the argument list a command line
 * would give: command, output path, input path, a base64 PEM private key, and an optional cadena.
 * Each test starts its own VucemServer and temporary directory, and points VUCEM_SERVIDOR at that
 * server until Dispose clears it. The helpers write SOAP request files whose firmaElectronica has
 * an empty firma. AssertFirmado then reads the same file back to confirm the command wrote
 * cadenaOriginal and a SHA256withRSA firma over it. One RSA key pair and a self-signed certificate
 * over its public key are made once and used by every test except the mismatch test.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;
using System.Xml.Linq;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Generators;
using Org.BouncyCastle.Crypto.Operators;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Math;
using Org.BouncyCastle.OpenSsl;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.X509;
using Stubs;
using VucemDLL.Utils;
using Xunit;

namespace VucemDLL.Tests
{
    /// <summary>
    /// Each command through VucemDLL.exe's Main against the stand-in hosted in-process (VUCEM_SERVIDOR points at it),
    /// then the rules the commands rest on. One class, so the process-wide key and setting are never shared at once.
    /// </summary>
    public class ProgramTests : IDisposable
    {
        /// <summary>
        /// Static, so the 2048-bit pair is generated once for the class; Ejecutar passes its
        /// private half to every command.
        /// </summary>
        static readonly AsymmetricCipherKeyPair Par = NuevaLlave(2048);
        /// <summary>
        /// Base64 DER of a certificate over Par's public key; FirmaE puts it in certificado by
        /// default, and Verifica takes the public key from it.
        /// </summary>
        static readonly string Certificado = CertificadoDe(Par);
        /// <summary>
        /// The start tag is left open: each request helper appends its own namespace declarations
        /// and the closing '&gt;'.
        /// </summary>
        const string S = "<soapenv:Envelope xmlns:soapenv=\"http://schemas.xmlsoap.org/soap/envelope/\" ";
        /// <summary>
        /// USUARIO1 in this header is also the first field of expected cadenas such as
        /// |USUARIO1|1|.
        /// </summary>
        const string Wsse = "<soapenv:Header><wsse:Security xmlns:wsse=\"http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-wssecurity-secext-1.0.xsd\">"
            + "<wsse:UsernameToken><wsse:Username>USUARIO1</wsse:Username><wsse:Password>clave</wsse:Password></wsse:UsernameToken></wsse:Security></soapenv:Header><soapenv:Body>";
        const string Fin = "</soapenv:Body></soapenv:Envelope>";
        const string Oxml = "xmlns:oxml=\"http://www.ventanillaunica.gob.mx/cove/ws/oxml/\">";
        const string Dig = "xmlns:dig=\"http://www.ventanillaunica.gob.mx/aga/digitalizar/ws/oxml/DigitalizarDocumento\" xmlns:res=\"http://www.ventanillaunica.gob.mx/common/ws/oxml/respuesta\">";
        /// <summary>
        /// Passed to Digitalizacion as an extra argument; the tests expect the command to sign
        /// exactly this text rather than build one.
        /// </summary>
        const string CadenaDig = "|USUARIO1|correo@ejemplo.mx|1|factura|";

        /// <summary>
        /// A field initializer, so each test instance gets a new server; the tests expect its first
        /// operation to be numbered 1.
        /// </summary>
        readonly VucemServer servidor = new VucemServer().Start();
        readonly string dir = Path.Combine(Path.GetTempPath(), "vucemdll-" + Guid.NewGuid());

        public ProgramTests()
        {
            Directory.CreateDirectory(dir);
            // The variable is process-wide and is read when Main runs, not when the server starts.
            Environment.SetEnvironmentVariable("VUCEM_SERVIDOR", servidor.Url);
        }

        public void Dispose()
        {
            // Una_respuesta_sin_sobre_se_escribe_tal_cual also stops the server mid-test, so Stop
            // runs twice there.
            servidor.Stop();
            Environment.SetEnvironmentVariable("VUCEM_SERVIDOR", null);
            Directory.Delete(dir, true);
        }

        // ---- one test a command ----

        [Fact]
        public void Cove_firma_la_cadena_de_vucem_xslt_y_escribe_el_numero_de_operacion()
        {
            string entrada = Cove();
            // The command builds this cadena from the comprobante: tipoOperacion, fechaExpedicion
            // and the emisor nombre, then an empty field that lines up with the empty domicilio.
            string salida = Ejecutar("Cove", entrada);
            Assert.Equal("1", Valor(salida, "numeroDeOperacion"));
            AssertFirmado(entrada, "|TOCE.IMP|2025-01-15|Proveedor SA||");
        }

        [Fact]
        public void Cove_firma_el_texto_de_los_datos_no_su_forma_escapada()
        {
            // The file holds entities; the expected cadena and the verified firma use the decoded
            // characters & and <, not the markup.
            string entrada = Cove("Hijos &amp; Cía &lt;SA&gt;");
            Assert.Equal("1", Valor(Ejecutar("Cove", entrada), "numeroDeOperacion"));
            AssertFirmado(entrada, "|TOCE.IMP|2025-01-15|Hijos & Cía <SA>||");
        }

        [Fact]
        public void Cove_envia_en_utf8_desde_un_equipo_sin_locale_utf8()
        {
            // Under LC_ALL=C Mono's Encoding.Default is ASCII: the body must still carry the ñ its firma covers.
            string entrada = Cove("Muñoz SA");
            string salida = Path.Combine(dir, "c.out");
            // A child process is needed so that LC_ALL=C is in effect when mono starts; setting it
            // inside this process would not change Encoding.Default here.
            var p = new ProcessStartInfo("mono", $"\"{Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "VucemDLL.exe")}\" Cove \"{salida}\" \"{entrada}\" {Llave64()}") { UseShellExecute = false };
            p.EnvironmentVariables["LC_ALL"] = "C";
            // The exit code is not checked; the output file and the signed input are what must be
            // right.
            using (var proceso = Process.Start(p)) proceso.WaitForExit();
            Assert.Equal("La solicitud de COVE se recibió.", Valor(File.ReadAllText(salida), "mensajeInformativo"));
            // Verification uses ISO-8859-1 bytes, where ñ is a single byte, so it only passes if
            // the program signed that same encoding.
            AssertFirmado(entrada, "|TOCE.IMP|2025-01-15|Muñoz SA||");
        }

        [Fact]
        public void ConsultaCove_firma_la_cadena_del_archivo_y_escribe_el_edocument()
        {
            // Creates operation 1 on the server so that the query below has something to find.
            Ejecutar("Cove", Cove());
            // Here the cadena is already in the file, and the command signs what it finds there.
            string entrada = Archivo("consultacove.xml", S + Oxml + Wsse + "<oxml:solicitarConsultarRespuestaCoveServicio><oxml:numeroOperacion>1</oxml:numeroOperacion>"
                + FirmaE("oxml:", "|USUARIO1|1|") + "</oxml:solicitarConsultarRespuestaCoveServicio>" + Fin);
            string salida = Ejecutar("ConsultaCove", entrada);
            Assert.Equal("false", Valor(salida, "contieneError"));
            Assert.Equal("COVE000000001", Valor(salida, "eDocument"));
            AssertFirmado(entrada, "|USUARIO1|1|");
        }

        [Fact]
        public void Digitalizacion_firma_la_cadena_dada_y_escribe_el_acuse()
        {
            string entrada = Digitalizacion(CadenaDig);
            // Through Ejecutar's params array, the cadena reaches Main as the fifth argument.
            string salida = Ejecutar("Digitalizacion", entrada, CadenaDig);
            Assert.Equal("false", Valor(salida, "tieneError"));
            Assert.Equal("1", Valor(salida, "numeroOperacion"));
            AssertFirmado(entrada, CadenaDig);
        }

        [Fact]
        public void ConsultaDigitalizacion_escribe_el_edocument_de_la_operacion()
        {
            Ejecutar("Digitalizacion", Digitalizacion(CadenaDig), CadenaDig);
            string entrada = ConsultaDigitalizacion("1");
            string salida = Ejecutar("ConsultaDigitalizacion", entrada);
            Assert.Equal("false", Valor(salida, "tieneError"));
            Assert.Equal("0170000000001", Valor(salida, "eDocument"));
            // The reply echoes the cadena signed by the earlier Digitalizacion call.
            Assert.Equal(CadenaDig, Valor(salida, "cadenaOriginal"));
            AssertFirmado(entrada, "|USUARIO1|1|");
        }

        [Fact]
        public void MV_firma_la_cadena_original_y_escribe_el_numero_de_operacion()
        {
            string entrada = MV("mv.xml");
            string salida = Ejecutar("MV", entrada);
            Assert.Equal("1", Valor(salida, "numeroOperacion"));
            // The ObtenerCadenaOriginalMV rules in action: rfc, fechaPago rewritten as 15/01/2025,
            // then total, with the firmaElectronica block left out.
            AssertFirmado(entrada, "|XAXX010101000|15/01/2025|1000.00|");
        }

        [Fact]
        public void ConsultaMV_envia_el_archivo_tal_cual_y_escribe_el_edocument()
        {
            Ejecutar("MV", MV("mv.xml"));
            string entrada = ConsultaMV("1");
            // The content is saved first to show that ConsultaMV sends the file without signing or
            // rewriting it.
            string antes = File.ReadAllText(entrada);
            string salida = Ejecutar("ConsultaMV", entrada);
            Assert.Equal("MV00000000001", Valor(salida, "eDocument"));
            Assert.Equal(antes, File.ReadAllText(entrada));
        }

        [Fact]
        public void EnviarYConsultarMV_envia_y_consulta_el_numero_que_recibe()
        {
            string entrada = MV("envio.xml");
            string salida = Ejecutar("EnviarYConsultarMV", entrada);
            Assert.Equal("MV00000000001", Valor(salida, "eDocument"));
            AssertFirmado(entrada, "|XAXX010101000|15/01/2025|1000.00|");
            // A send also leaves a file next to the input, named after it with "-resultado
            // NoOperacion.xml", which carries the operation number.
            Assert.Equal("1", Valor(File.ReadAllText(Path.Combine(dir, "envio-resultado NoOperacion.xml")), "numeroOperacion"));
        }

        [Fact]
        public void EnviarYConsultarMV_con_archivo_ConsultarMV_consulta_su_numero()
        {
            Ejecutar("MV", MV("mv.xml"));
            string entrada = Path.Combine(dir, "ConsultarMV.txt");
            // A file named ConsultarMV.txt makes the command query only; its lines are username,
            // password and operation number, and the file written beside it carries the first and
            // last of those.
            File.WriteAllText(entrada, "USUARIO1\nclave\n1\n");
            string salida = Ejecutar("EnviarYConsultarMV", entrada);
            Assert.Equal("MV00000000001", Valor(salida, "eDocument"));
            string consulta = File.ReadAllText(Path.Combine(dir, "ConsultarMV-resultado NoOperacion.xml"));
            Assert.Equal("USUARIO1", Valor(consulta, "Username"));
            Assert.Equal("1", Valor(consulta, "numeroOperacion"));
        }

        [Fact]
        public void FirmarMV_escribe_el_archivo_firmado_sin_enviarlo()
        {
            string entrada = MV("mv.xml");
            string salida = Ejecutar("FirmarMV", entrada);
            // The output is the signed input file itself; the later query for operation 1 must
            // fail, since nothing was sent.
            Assert.Equal(File.ReadAllText(entrada), salida);
            AssertFirmado(entrada, "|XAXX010101000|15/01/2025|1000.00|");
            Assert.Contains("no existe", Ejecutar("ConsultaMV", ConsultaMV("1")));
        }

        [Fact]
        public void PruebaClima_escribe_la_conversion()
        {
            string entrada = Archivo("clima.xml", S + ">" + "<soapenv:Body><CelsiusToFahrenheit xmlns=\"https://www.w3schools.com/xml/\"><Celsius>100</Celsius></CelsiusToFahrenheit>" + Fin);
            string salida = Ejecutar("PruebaClima", entrada);
            // The first line is the success flag and the second is the response; 100 °C × 9/5 + 32
            // = 212 °F.
            Assert.StartsWith("True\n", salida);
            Assert.Equal("212", Valor(XmlHelper.ExtractSoapBody(salida.Split('\n')[1]), "CelsiusToFahrenheitResult"));
        }

        [Fact]
        public void PruebaDescargaPDF_escribe_su_resultado()
        {
            // Its request is a fixed Windows file, not here: the error carries no envelope and is written as it is.
            Assert.Contains("Prueba1.xml", Ejecutar("PruebaDescargaPDF", "no se usa"));
        }

        // ---- the rules the commands rest on ----

        [Fact]
        public void ObtenerCadenaOriginalMV_hojas_en_orden_sin_firmaElectronica_y_fechas_iso_como_dd_MM_yyyy()
        {
            string archivo = Archivo("cadena.xml", S + "xmlns:ws=\"http://ws.ingresomanifestacion.manifestacion.www.ventanillaunica.gob.mx\"><soapenv:Body><ws:registroManifestacion><informacionManifestacion>"
                + "<a>1</a><firmaElectronica><firma>x</firma></firmaElectronica><b><c>2</c><vacio/><d><e>3</e></d></b>"
                + "<fechaPago>2024-03-05T10:00:00Z</fechaPago><fechaTexto>2024-03-05</fechaTexto><f>2024-03-05T10:00:00Z</f>"
                + "</informacionManifestacion></ws:registroManifestacion>" + Fin);
            // The leaves are taken in document order, and the firmaElectronica subtree is skipped.
            // The empty vacio element still gives an empty field (the "||"). Only fechaPago is
            // rewritten from ISO to dd/MM/yyyy, while f, which holds the same ISO text, stays as
            // it is.
            Assert.Equal("|1|2||3|05/03/2024|2024-03-05|2024-03-05T10:00:00Z|", new ObtenerCadenaOriginalMV().ObtenerCadenaOriginal(archivo));
            // With no leaves the result is an empty string, not a lone pipe; the file need not be
            // a SOAP envelope.
            Assert.Equal("", new ObtenerCadenaOriginalMV().ObtenerCadenaOriginal(Archivo("otro.xml", "<registroManifestacion><informacionManifestacion/></registroManifestacion>")));
        }

        [Fact]
        public void Una_firma_que_no_verifica_se_rechaza()
        {
            // An MV signed with a key other than its certificado's gets operation 0, which EnviarYConsultarMV hands back as is.
            string mv = MV("envio.xml", CertificadoDe(NuevaLlave(1024)));
            string salida = Ejecutar("EnviarYConsultarMV", mv);
            Assert.Equal("0", Valor(salida, "numeroOperacion"));
            Assert.Contains("no corresponde", Valor(salida, "mensaje"));
            // When the send returns operation 0, no result file is written.
            Assert.False(File.Exists(Path.Combine(dir, "envio-resultado NoOperacion.xml")));
        }

        [Fact]
        public void Una_respuesta_sin_sobre_se_escribe_tal_cual()
        {
            // A body with no envelope gets HTTP 500, and the program writes that error text
            // itself.
            Assert.StartsWith("Error SOAP InternalServerError: Solicitud no válida", Ejecutar("ConsultaMV", Archivo("sinsobre.xml", "<consulta/>")));
            string entrada = ConsultaDigitalizacion("1");
            // With the server stopped the request cannot connect; the command must still write
            // something rather than leave the file empty.
            servidor.Stop();
            Assert.NotEqual("", Ejecutar("ConsultaDigitalizacion", entrada));
        }

        [Fact]
        public void Un_archivo_de_entrada_que_falta()
        {
            string falta = Path.Combine(dir, "falta.xml");
            // Cove lets FileNotFoundException escape Main and writes no output file, while
            // PruebaClima catches the same case and writes False, an empty line and a message.
            Assert.Throws<FileNotFoundException>(() => Ejecutar("Cove", falta));
            Assert.False(File.Exists(Path.Combine(dir, "Cove.out")));
            Assert.Equal("False\n\nNo se encontró el archivo XML", Ejecutar("PruebaClima", falta));
        }

        // ---- helpers ----

        /// <summary>Runs VucemDLL.exe's Main with the key as its command line carries it; returns the output file.</summary>
        string Ejecutar(string comando, string entrada, params string[] cadena)
        {
            string salida = Path.Combine(dir, comando + ".out");
            string llave = Llave64();
            // Main is static and non-public, so it is found by reflection in the assembly that
            // holds Llave. GetResult rethrows the Task's exception itself rather than a wrapper,
            // which is what lets Assert.Throws see FileNotFoundException.
            MethodInfo main = typeof(Llave).Assembly.GetType("VucemDLL.Program").GetMethod("Main", BindingFlags.NonPublic | BindingFlags.Static);
            ((Task)main.Invoke(null, new object[] { new[] { comando, salida, entrada, llave }.Concat(cadena).ToArray() })).GetAwaiter().GetResult();
            return File.ReadAllText(salida);
        }

        /// <summary>
        /// The command-line form of the key: the private key's PEM text, encoded as UTF-8, then
        /// base64 so it fits in one argument.
        /// </summary>
        static string Llave64() => Convert.ToBase64String(Encoding.UTF8.GetBytes(Pem(Par.Private)));

        string Archivo(string nombre, string texto)
        {
            string ruta = Path.Combine(dir, nombre);
            File.WriteAllText(ruta, texto);
            return ruta;
        }

        /// <summary>
        /// p is the element prefix including its colon, or empty for MV. firma is left empty for
        /// the command to fill, and cadenaOriginal is empty wherever the command is expected to
        /// compute it.
        /// </summary>
        static string FirmaE(string p, string cadena, string certificado = null) =>
            $"<{p}firmaElectronica><{p}certificado>{certificado ?? Certificado}</{p}certificado><{p}cadenaOriginal>{cadena}</{p}cadenaOriginal><{p}firma/></{p}firmaElectronica>";

        string Cove(string nombre = "Proveedor SA") => Archivo("cove.xml", S + Oxml + Wsse + "<oxml:solicitarRecibirCoveServicio><oxml:comprobantes><oxml:tipoOperacion>TOCE.IMP</oxml:tipoOperacion>"
            + $"<oxml:fechaExpedicion>2025-01-15</oxml:fechaExpedicion><oxml:emisor><oxml:nombre>{nombre}</oxml:nombre><oxml:domicilio/></oxml:emisor>"
            + FirmaE("oxml:", "") + "</oxml:comprobantes></oxml:solicitarRecibirCoveServicio>" + Fin);

        string Digitalizacion(string cadena) => Archivo("digitalizacion.xml", S + Dig + Wsse + "<dig:registroDigitalizarDocumentoServiceRequest>"
            + "<dig:correoElectronico>correo@ejemplo.mx</dig:correoElectronico><dig:documento><dig:idTipoDocumento>1</dig:idTipoDocumento>"
            + "<dig:nombreDocumento>factura</dig:nombreDocumento><dig:archivo>JVBERi0xLjQ=</dig:archivo></dig:documento>"
            + "<dig:peticionBase>" + FirmaE("res:", cadena) + "</dig:peticionBase></dig:registroDigitalizarDocumentoServiceRequest>" + Fin);

        string ConsultaDigitalizacion(string numero) => Archivo("consultadig.xml", S + Dig + Wsse + "<dig:consultaDigitalizarDocumentoServiceRequest>"
            + $"<dig:numeroOperacion>{numero}</dig:numeroOperacion><dig:peticionBase>" + FirmaE("res:", $"|USUARIO1|{numero}|")
            + "</dig:peticionBase></dig:consultaDigitalizarDocumentoServiceRequest>" + Fin);

        string MV(string nombre, string certificado = null) => Archivo(nombre, S + "xmlns:ws=\"http://ws.ingresomanifestacion.manifestacion.www.ventanillaunica.gob.mx\">"
            + Wsse + "<ws:registroManifestacion><informacionManifestacion>" + FirmaE("", "", certificado)
            + "<importadorExportador><rfc>XAXX010101000</rfc></importadorExportador><valor><fechaPago>2025-01-15T00:00:00Z</fechaPago><total>1000.00</total></valor>"
            + "</informacionManifestacion></ws:registroManifestacion>" + Fin);

        string ConsultaMV(string numero) => Archivo("consultamv.xml", S + "xmlns:ws=\"http://ws.consultamanifestacion.manifestacion.www.ventanillaunica.gob.mx\">"
            + Wsse + $"<ws:consultaManifestacion><datosManifestacion><numeroOperacion>{numero}</numeroOperacion></datosManifestacion></ws:consultaManifestacion>" + Fin);

        /// <summary>
        /// Matches the first descendant by local name in any namespace; if there is none, First
        /// throws InvalidOperationException and the test fails.
        /// </summary>
        static string Valor(string xml, string nombre) => XDocument.Parse(xml).Descendants().First(e => e.Name.LocalName == nombre).Value;

        /// <summary>The input file now holds the original string and a firma over it that the certificate's key verifies.</summary>
        static void AssertFirmado(string archivo, string cadena)
        {
            string xml = File.ReadAllText(archivo);
            Assert.Equal(cadena, Valor(xml, "cadenaOriginal"));
            // The original string is compared first, then the firma is checked over that string's
            // ISO-8859-1 bytes.
            Assert.True(Verifica(Encoding.GetEncoding("ISO-8859-1").GetBytes(cadena), Convert.FromBase64String(Valor(xml, "firma"))));
        }

        static bool Verifica(byte[] datos, byte[] firma)
        {
            ISigner s = SignerUtilities.GetSigner("SHA256withRSA");
            // The public key comes from the shared Certificado, so this checks against Par even
            // when the file carried another certificate.
            s.Init(false, new X509CertificateParser().ReadCertificate(Convert.FromBase64String(Certificado)).GetPublicKey());
            s.BlockUpdate(datos, 0, datos.Length);
            return s.VerifySignature(firma);
        }

        static AsymmetricCipherKeyPair NuevaLlave(int bits)
        {
            var g = new RsaKeyPairGenerator();
            g.Init(new KeyGenerationParameters(new SecureRandom(), bits));
            return g.GenerateKeyPair();
        }

        static string CertificadoDe(AsymmetricCipherKeyPair par)
        {
            var g = new X509V3CertificateGenerator();
            // Serial 1 with equal issuer and subject makes it self-signed, valid from a day before
            // now until a year after.
            g.SetSerialNumber(BigInteger.One);
            g.SetIssuerDN(new X509Name("CN=Prueba VUCEM"));
            g.SetSubjectDN(new X509Name("CN=Prueba VUCEM"));
            g.SetNotBefore(DateTime.UtcNow.AddDays(-1));
            g.SetNotAfter(DateTime.UtcNow.AddYears(1));
            g.SetPublicKey(par.Public);
            // Signed with the pair's own private key; GetEncoded gives DER bytes, and these are
            // base64-encoded for the certificado element.
            return Convert.ToBase64String(g.Generate(new Asn1SignatureFactory("SHA256WITHRSA", par.Private)).GetEncoded());
        }

        static string Pem(object o)
        {
            var texto = new StringWriter();
            var w = new PemWriter(texto);
            w.WriteObject(o);
            // The PemWriter's writer is flushed so all of the PEM text is in the StringWriter
            // before it is read.
            w.Writer.Flush();
            return texto.ToString();
        }
    }
}
