// Stand-in for the single window's SOAP services (COVE, document digitalization, value declaration MV, acuses) and for
// the w3schools temperature test service, which 005_VucemDLL and 007_BotVucem472 post to (VUCEM_SERVIDOR points them
// here). A small HTTP server on 127.0.0.1: it verifies each firmaElectronica (RSA PKCS#1 v1.5, SHA-256, ISO-8859-1 bytes
// of cadenaOriginal, against the certificado), hands out operation numbers in sequence and answers each consulta from
// what it remembers. Replies are a MIME body holding the `S:` envelope, as the real services send them.
//
// Hosting:  using (var servidor = new Stubs.VucemServer().Start()) { ... servidor.Url ... }   (0 = a free port)
// Command:  mono VucemServer.exe 8085
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Xml.Linq;

namespace Stubs
{
    public class VucemServer : IDisposable
    {
        /// <summary>Listens on http://127.0.0.1:puerto/; 0 picks a free loopback port.</summary>
        public VucemServer(int puerto = 0)
        {
            if (puerto == 0)
            {
                var libre = new TcpListener(IPAddress.Loopback, 0);
                libre.Start();
                puerto = ((IPEndPoint)libre.LocalEndpoint).Port;
                libre.Stop();
            }
            Puerto = puerto;
            listener.Prefixes.Add(Url + "/");
        }

        public int Puerto { get; }

        /// <summary>The value for VUCEM_SERVIDOR, e.g. http://127.0.0.1:8085</summary>
        public string Url => "http://127.0.0.1:" + Puerto;

        public VucemServer Start()
        {
            listener.Start();
            new Thread(Escuchar) { IsBackground = true }.Start();
            return this;
        }

        public void Stop()
        {
            if (listener.IsListening) listener.Close();
        }

        public void Dispose() => Stop();

        public static void Main(string[] args)
        {
            var servidor = new VucemServer(args.Length > 0 ? int.Parse(args[0]) : 8085).Start();
            Console.WriteLine("VucemServer escuchando en " + servidor.Url + " (Ctrl+C termina)");
            Thread.Sleep(Timeout.Infinite);
        }

        const string Soap = "http://schemas.xmlsoap.org/soap/envelope/";
        const string Cove = "http://www.ventanillaunica.gob.mx/cove/ws/oxml/";
        const string DigResp = "http://www.ventanillaunica.gob.mx/aga/digitalizar/ws/oxml/";
        const string Dig = DigResp + "DigitalizarDocumento";
        const string Res = "http://www.ventanillaunica.gob.mx/common/ws/oxml/respuesta";
        const string Ingreso = "http://ws.ingresomanifestacion.manifestacion.www.ventanillaunica.gob.mx";
        const string ConsultaMv = "http://ws.consultamanifestacion.manifestacion.www.ventanillaunica.gob.mx";
        const string W3 = "https://www.w3schools.com/xml/";

        class Operacion
        {
            public long Numero;
            public string Tipo, CadenaOriginal, EDocument;
            public DateTime Recepcion;
        }

        readonly HttpListener listener = new HttpListener();
        /// <summary>
        /// Operations are kept only in this dictionary. A new instance, or a restart of the
        /// program, answers every earlier number as not existing, while the real services keep
        /// their records.
        /// </summary>
        readonly Dictionary<long, Operacion> operaciones = new Dictionary<long, Operacion>();
        long ultimo;

        void Escuchar()
        {
            while (listener.IsListening)
            {
                HttpListenerContext ctx;
                try { ctx = listener.GetContext(); }
                catch (Exception) { return; }
                try { Atender(ctx); }
                catch (Exception ex) { Console.Error.WriteLine(ex.Message); }
            }
        }

        void Atender(HttpListenerContext ctx)
        {
            var req = ctx.Request;
            string cuerpo = new StreamReader(req.InputStream, req.ContentEncoding).ReadToEnd();
            string tipo = "text/xml; charset=utf-8", texto;
            int estado = 200;
            try
            {
                texto = Responder(req.HttpMethod, req.Url.AbsolutePath.TrimEnd('/'), cuerpo, ref tipo);
                if (texto == null)
                {
                    estado = 404;
                    texto = "No existe el servicio " + req.HttpMethod + " " + req.Url.AbsolutePath;
                }
            }
            catch (Exception ex)
            {
                // A failed request gets plain text with status 404 or 500 and no SOAP Fault
                // envelope. Under SOAP 1.1, a service sends a Fault in the body of its 500
                // replies.
                estado = 500;
                texto = "Solicitud no válida: " + ex.Message;
            }
            if (estado != 200) tipo = "text/plain; charset=utf-8";
            byte[] bytes = Encoding.UTF8.GetBytes(texto);
            ctx.Response.StatusCode = estado;
            ctx.Response.ContentType = tipo;
            ctx.Response.ContentLength64 = bytes.Length;
            ctx.Response.OutputStream.Write(bytes, 0, bytes.Length);
            ctx.Response.Close();
        }

        /// <summary>The reply text for a request, or null when no service answers that method and path.</summary>
        string Responder(string metodo, string ruta, string cuerpo, ref string tipo)
        {
            // Only the digitalization path answers a GET, and its WSDL is a bare definitions
            // element that names the service and has no types, messages, bindings or operations.
            if (metodo == "GET")
                return ruta == "/ventanilla/DigitalizarDocumentoService"
                    ? "<?xml version=\"1.0\" encoding=\"UTF-8\"?><definitions xmlns=\"http://schemas.xmlsoap.org/wsdl/\" name=\"DigitalizarDocumentoService\"/>"
                    : null;
            if (metodo != "POST") return null;

            XElement op = XDocument.Parse(cuerpo).Descendants().FirstOrDefault(e => e.Name.LocalName == "Body")?.Elements().FirstOrDefault()
                ?? throw new Exception("el sobre SOAP no trae Body con una operación");
            XElement respuesta;
            switch (ruta)
            {
                case "/xml/tempconvert.asmx": return "<?xml version=\"1.0\" encoding=\"utf-8\"?>" + Sobre("soap", Temperatura(op));
                case "/ventanilla/RecibirCoveService": respuesta = RecibirCove(op); break;
                case "/ventanilla/ConsultarRespuestaCoveService": respuesta = ConsultarCove(op); break;
                case "/ventanilla/DigitalizarDocumentoService": respuesta = Digitalizar(op); break;
                case "/IngresoManifestacionImpl/IngresoManifestacionService": respuesta = IngresarMV(op); break;
                case "/ConsultaManifestacionImpl/ConsultaManifestacionService": respuesta = ConsultarMV(op); break;
                case "/ventanilla-acuses-HA/ConsultaAcusesServiceWS": respuesta = ConsultarAcuse(op); break;
                default: return null;
            }
            string limite = "uuid:" + Guid.NewGuid();
            tipo = "multipart/related; start=\"<rootpart@vucem>\"; type=\"application/xop+xml\"; boundary=\"" + limite + "\"; start-info=\"text/xml\"";
            return "--" + limite + "\r\nContent-Id: <rootpart@vucem>\r\nContent-Type: application/xop+xml;charset=utf-8;type=\"text/xml\"\r\n"
                + "Content-Transfer-Encoding: binary\r\n\r\n<?xml version='1.0' encoding='UTF-8'?>" + Sobre("S", respuesta) + "\r\n--" + limite + "--\r\n";
        }

        static string Sobre(string prefijo, XElement contenido) =>
            new XElement(XName.Get("Envelope", Soap), new XAttribute(XNamespace.Xmlns + prefijo, Soap),
                new XElement(XName.Get("Body", Soap), contenido)).ToString(SaveOptions.DisableFormatting);

        static XElement E(string ns, string nombre, params object[] contenido) => new XElement(XName.Get(nombre, ns), contenido);

        /// <summary>The text of the first element of that local name under e, whatever its namespace.</summary>
        static string Valor(XElement e, string nombre) => e.Descendants().FirstOrDefault(x => x.Name.LocalName == nombre)?.Value;

        static string Hora(DateTime d) => d.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);

        /// <summary>Null when the request's firmaElectronica verifies against its certificado, else the error.</summary>
        static string RevisarFirma(XElement op)
        {
            string certificado = Valor(op, "certificado"), cadena = Valor(op, "cadenaOriginal"), firma = Valor(op, "firma");
            if (string.IsNullOrWhiteSpace(certificado) || string.IsNullOrEmpty(cadena) || string.IsNullOrWhiteSpace(firma))
                return "La petición no trae la firma electrónica completa (certificado, cadenaOriginal y firma).";
            try
            {
                var cert = new X509Certificate2(Convert.FromBase64String(Regex.Replace(certificado, "-----[A-Z ]+-----|\\s", "")));
                using (RSA rsa = cert.GetRSAPublicKey())
                    if (rsa.VerifyData(Encoding.GetEncoding("ISO-8859-1").GetBytes(cadena), Convert.FromBase64String(firma),
                            HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1))
                        return null;
            }
            catch (Exception ex) when (ex is FormatException || ex is CryptographicException)
            {
                return "El certificado o la firma no se pueden leer: " + ex.Message;
            }
            return "La firma electrónica no corresponde a la cadena original y al certificado.";
        }

        /// <summary>Gives the next operation number and remembers what was received under it.</summary>
        long Registrar(string tipo, string cadenaOriginal, string prefijo)
        {
            lock (operaciones)
            {
                long n = ++ultimo;
                operaciones[n] = new Operacion
                {
                    Numero = n, Tipo = tipo, CadenaOriginal = cadenaOriginal, Recepcion = DateTime.Now,
                    EDocument = prefijo + n.ToString(new string('0', 13 - prefijo.Length))
                };
                return n;
            }
        }

        /// <summary>The operation of that number and kind, or null for a number this server never gave.</summary>
        Operacion Buscar(string tipo, string numero)
        {
            lock (operaciones)
                return long.TryParse(numero?.Trim(), out long n) && operaciones.TryGetValue(n, out var o) && o.Tipo == tipo ? o : null;
        }

        static string NoExiste(string numero) => $"El número de operación {numero} no existe.";

        XElement RecibirCove(XElement op)
        {
            string error = RevisarFirma(op);
            var r = E(Cove, "solicitarRecibirCoveServicioResponse", new XAttribute(XNamespace.Xmlns + "ns2", Cove));
            if (error != null)
                r.Add(E(Cove, "mensajeInformativo", error));
            else
                r.Add(E(Cove, "numeroDeOperacion", Registrar("COVE", Valor(op, "cadenaOriginal"), "COVE")), E(Cove, "horaRecepcion", Hora(DateTime.Now)),
                    E(Cove, "mensajeInformativo", "La solicitud de COVE se recibió."));
            return r;
        }

        XElement ConsultarCove(XElement op)
        {
            string numero = Valor(op, "numeroOperacion"), error = RevisarFirma(op);
            Operacion o = error == null ? Buscar("COVE", numero) : null;
            error = error ?? (o == null ? NoExiste(numero) : null);
            return E(Cove, "solicitarConsultarRespuestaCoveServicioResponse", new XAttribute(XNamespace.Xmlns + "ns2", Cove),
                E(Cove, "respuestasOperaciones",
                    E(Cove, "numeroOperacion", numero),
                    E(Cove, "contieneError", error != null),
                    error == null ? E(Cove, "eDocument", o.EDocument) : E(Cove, "errores", E(Cove, "mensaje", error))));
        }

        /// <summary>registro (gives an operation number) and consulta (answers its eDocument), told apart by the body's element.</summary>
        XElement Digitalizar(XElement op)
        {
            bool registro = op.Name.LocalName.StartsWith("registro");
            string numero = Valor(op, "numeroOperacion"), error = RevisarFirma(op);
            Operacion o = null;
            long nuevo = 0;
            if (error == null && registro)
            {
                string archivo = Valor(op, "archivo");
                if (string.IsNullOrWhiteSpace(archivo)) error = "La petición no trae el archivo del documento.";
                else try { Convert.FromBase64String(archivo); }
                    catch (FormatException) { error = "El archivo del documento no está en Base64."; }
                if (error == null) nuevo = Registrar("Digitalizacion", Valor(op, "cadenaOriginal"), "0170");
            }
            else if (error == null && (o = Buscar("Digitalizacion", numero)) == null)
                error = NoExiste(numero);

            var respuestaBase = E(Dig, "respuestaBase", E(Res, "tieneError", error != null), error == null ? null : E(Res, "error", E(Res, "mensaje", error)));
            var ns = new object[] { new XAttribute(XNamespace.Xmlns + "ns2", DigResp), new XAttribute(XNamespace.Xmlns + "ns3", Dig), new XAttribute(XNamespace.Xmlns + "ns4", Res) };
            if (registro)
                return E(DigResp, "registroDigitalizarDocumentoServiceResponse", ns, respuestaBase, error != null ? null :
                    E(Dig, "acuse", E(Dig, "numeroOperacion", nuevo), E(Dig, "horaRecepcion", Hora(DateTime.Now)),
                        E(Dig, "mensaje", $"Se recibió el documento con el número de operación {nuevo}.")));
            return E(DigResp, "consultaDigitalizarDocumentoServiceResponse", ns, o == null ? null : new object[] {
                E(Dig, "numeroDeTramite", o.Numero), E(Dig, "eDocument", o.EDocument), E(Dig, "cadenaOriginal", o.CadenaOriginal) }, respuestaBase);
        }

        /// <summary>An MV whose firma doesn't verify gets operation number 0 and the error as its mensaje.</summary>
        XElement IngresarMV(XElement op)
        {
            string error = RevisarFirma(op);
            long numero = error == null ? Registrar("MV", Valor(op, "cadenaOriginal"), "MV") : 0;
            return E(Ingreso, "registroManifestacionResponse", new XAttribute(XNamespace.Xmlns + "ns2", Ingreso),
                new XElement("respuesta", new XElement("numeroOperacion", numero), new XElement("horaRecepcion", Hora(DateTime.Now)),
                    new XElement("mensaje", error ?? "La manifestación de valor se recibió.")));
        }

        XElement ConsultarMV(XElement op)
        {
            string numero = Valor(op, "numeroOperacion");
            Operacion o = Buscar("MV", numero);
            return E(ConsultaMv, "consultaManifestacionResponse", new XAttribute(XNamespace.Xmlns + "ns2", ConsultaMv),
                new XElement("respuesta", new XElement("numeroOperacion", numero),
                    o == null ? new XElement("mensaje", NoExiste(numero)) : new object[] {
                        new XElement("eDocument", o.EDocument), new XElement("horaRecepcion", Hora(o.Recepcion)),
                        new XElement("cadenaOriginal", o.CadenaOriginal), new XElement("mensaje", "La manifestación de valor fue aceptada.") }));
        }

        /// <summary>The acuse of an e-document this server gave (its text in Base64), looked up by idEdocument or eDocument.</summary>
        XElement ConsultarAcuse(XElement op)
        {
            string id = (Valor(op, "idEdocument") ?? Valor(op, "eDocument"))?.Trim();
            Operacion o;
            lock (operaciones) o = operaciones.Values.FirstOrDefault(x => x.EDocument == id);
            string acuse = o == null ? null : $"Acuse de recibo\neDocument: {o.EDocument}\nNúmero de operación: {o.Numero}\nRecibido: {Hora(o.Recepcion)}\nCadena original: {o.CadenaOriginal}\n";
            return E(op.Name.NamespaceName, op.Name.LocalName + "Response",
                new XElement("respuesta", new XElement("error", o == null), new XElement("mensaje", o == null ? $"El eDocument {id} no existe." : "Acuse encontrado."),
                    o == null ? null : new XElement("acuseDocumento", Convert.ToBase64String(Encoding.UTF8.GetBytes(acuse)))));
        }

        static XElement Temperatura(XElement op)
        {
            // Only CelsiusToFahrenheit is served; any other operation throws and so gets a 500.
            // The public tempconvert service also offers FahrenheitToCelsius.
            if (op.Name.LocalName != "CelsiusToFahrenheit") throw new Exception("operación no soportada: " + op.Name.LocalName);
            string f = double.TryParse(Valor(op, "Celsius"), NumberStyles.Float, CultureInfo.InvariantCulture, out double c)
                ? (c * 9 / 5 + 32).ToString(CultureInfo.InvariantCulture) : "Error";
            return new XElement(XName.Get("CelsiusToFahrenheitResponse", W3), new XAttribute("xmlns", W3), new XElement(XName.Get("CelsiusToFahrenheitResult", W3), f));
        }
    }
}
