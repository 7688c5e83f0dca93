/*
 * Integration tests that run the bot against SQLite databases built from schema.sql and check the
 * rows, folders and errors it leaves behind. xUnit creates a new instance of the class for each
 * test, so each test gets its own temp folder, its own company with a certificate and key in
 * DatosEmisor, and its own stub server. Tests seed data with Factura, Emisor and Pdf, run either
 * single Worker passes (Pasada) or the full Service1 loop, and read results back through Sql. Fijo
 * replaces the stub with a listener that gives one fixed reply, for tests that need a particular
 * answer.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Threading;
using System.Threading.Tasks;
using Bot_Vucem_472;
using Bot_Vucem_472.Models;
using Microsoft.Data.Sqlite;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Generators;
using Org.BouncyCastle.Crypto.Operators;
using Org.BouncyCastle.Math;
using Org.BouncyCastle.OpenSsl;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.X509;
using Xunit;

namespace BotVucem472.Tests
{
    /// <summary>
    /// Companies made from schema.sql in a temp folder, each with its invoice and consolidated folders, and the
    /// single window's stand-in on a free loopback port (VUCEM_SERVIDOR points the bot at it).
    /// </summary>
    public class BotVucem472Tests : IDisposable
    {
        /// <summary>
        /// The Guid keeps concurrent runs apart. Every company database and folder is created under
        /// this path, so deleting it in Dispose removes them all.
        /// </summary>
        readonly string dir = Path.Combine(Path.GetTempPath(), "bot007" + Guid.NewGuid().ToString("N"));
        readonly Stubs.VucemServer servidor = new Stubs.VucemServer().Start();
        readonly Empresa empresa;
        /// <summary>
        /// This stays null unless a test calls Fijo, which is why Dispose closes it with ?. instead
        /// of calling Close directly.
        /// </summary>
        HttpListener fijo;

        public BotVucem472Tests()
        {
            // Environment variables are process-wide, and Fijo overwrites this one later, so the
            // most recent value is the one in effect.
            Environment.SetEnvironmentVariable("VUCEM_SERVIDOR", servidor.Url);
            empresa = NuevaEmpresa("empresa", true);
            var (cer, key) = Certificado();
            Emisor(empresa, cer, key);
        }

        public void Dispose()
        {
            servidor.Dispose();
            fijo?.Close();
            // An IOException, such as a file still held open, is swallowed. The folder is then
            // left in the temp directory so that the test outcome does not depend on cleanup.
            try { Directory.Delete(dir, true); } catch (IOException) { }
        }

        /// <summary>
        /// BaseDatos is a path with no extension, and Sql appends ".db" to it. Running schema.sql
        /// on that path creates the database file, because a Microsoft.Data.Sqlite connection
        /// creates a missing file by default.
        /// </summary>
        Empresa NuevaEmpresa(string nombre, bool activo)
        {
            var e = new Empresa
            {
                Nombre = nombre, BaseDatos = Path.Combine(dir, nombre), Activo = activo, RfcConsulta = "",
                PathRefere = Path.Combine(dir, nombre + "refere"), PathConsolid = Path.Combine(dir, nombre + "consolid"),
                CorreoNotificacion = "bot@empresa.example"
            };
            Directory.CreateDirectory(e.PathRefere);
            Directory.CreateDirectory(e.PathConsolid);
            Sql(e, File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "schema.sql")));
            return e;
        }

        /// <summary>
        /// Only EmpresasBot changes between tests. The server, user and password values are fixed.
        /// </summary>
        static Configuracion Config(params Empresa[] empresas) =>
            new Configuracion { Servidor = "localhost", Usuario = "sa", Password = "", EmpresasBot = empresas.ToList() };

        static Task Pasada(params Empresa[] empresas) => new Worker().RecorrerEmpresas(Config(empresas));

        static List<object[]> Sql(Empresa e, string sql, params object[] valores)
        {
            using (var cn = new SqliteConnection("Data Source=" + e.BaseDatos + ".db"))
            {
                cn.Open();
                var cmd = cn.CreateCommand();
                cmd.CommandText = sql;
                for (int i = 0; i < valores.Length; i++) cmd.Parameters.AddWithValue("@p" + i, valores[i]);
                var filas = new List<object[]>();
                using (var r = cmd.ExecuteReader())
                    while (r.Read())
                    {
                        var fila = new object[r.FieldCount];
                        r.GetValues(fila);
                        // DBNull is mapped to null so that assertions can compare whole rows, for
                        // example new object[] { "R", null }.
                        filas.Add(fila.Select(v => v is DBNull ? null : v).ToArray());
                    }
                return filas;
            }
        }

        /// <summary>
        /// MOD "1", TIPO "2", SUBTIPO "3" and ADICIONAL31 "2024-03-05" are the values
        /// CarpetaFactura builds its folder name from. A null procesada is boxed as null and then
        /// replaced with DBNull, so ADICIONAL38 is stored as NULL.
        /// </summary>
        static void Factura(Empresa e, int unico, string factura, int? procesada = null) =>
            Sql(e, "INSERT INTO GLO_REFERE_UNICO (UNICO, MOD, TIPO, SUBTIPO, FACTURA, ADICIONAL31, ADICIONAL38) VALUES (@p0, @p1, @p2, @p3, @p4, @p5, @p6)",
                unico, "1", "2", "3", factura, "2024-03-05", (object)procesada ?? DBNull.Value);

        /// <summary>
        /// The PEM text is stored as UTF-8 bytes. userCove equals the certificate's CN that
        /// Certificado writes.
        /// </summary>
        static void Emisor(Empresa e, string cer, string key) =>
            Sql(e, "INSERT INTO DatosEmisor (archivoCer, archivoKey, rutaArchivoKey, userCove) VALUES (@p0, @p1, @p2, @p3)",
                System.Text.Encoding.UTF8.GetBytes(cer), System.Text.Encoding.UTF8.GetBytes(key), "secreto", "PRUEBA010101AAA");

        /// <summary>A self-signed certificate and its private key, both PEM.</summary>
        static (string cer, string key) Certificado()
        {
            // A fresh 1024-bit RSA pair is created on every call, so two calls give certificates
            // and keys that do not belong together.
            var gen = new RsaKeyPairGenerator();
            gen.Init(new KeyGenerationParameters(new SecureRandom(), 1024));
            AsymmetricCipherKeyPair par = gen.GenerateKeyPair();
            var cg = new X509V3CertificateGenerator();
            var nombre = new X509Name("CN=PRUEBA010101AAA");
            cg.SetSerialNumber(BigInteger.One);
            cg.SetIssuerDN(nombre);
            cg.SetSubjectDN(nombre);
            // The validity window runs from one day ago to one year ahead, so it covers the moment
            // the test runs.
            cg.SetNotBefore(DateTime.UtcNow.AddDays(-1));
            cg.SetNotAfter(DateTime.UtcNow.AddYears(1));
            cg.SetPublicKey(par.Public);
            // Issuer and subject are the same name, and the certificate is signed with its own
            // private key, which makes it self-signed.
            return (Pem(cg.Generate(new Asn1SignatureFactory("SHA256WITHRSA", par.Private))), Pem(par.Private));
        }

        static string Pem(object o)
        {
            var sw = new StringWriter();
            var w = new PemWriter(sw);
            w.WriteObject(o);
            // The PemWriter's writer is flushed before reading the StringWriter so that the whole
            // PEM block is present in the result.
            w.Writer.Flush();
            return sw.ToString();
        }

        /// <summary>A small PDF of its own content, so each file has its own hash.</summary>
        static string Pdf(string carpeta, string nombre)
        {
            Directory.CreateDirectory(carpeta);
            string ruta = Path.Combine(carpeta, nombre);
            // The content includes the full path, so files with the same name in different folders
            // still hash differently.
            File.WriteAllText(ruta, "%PDF-1.4\n% " + ruta + "\n%%EOF\n");
            return ruta;
        }

        /// <summary>
        /// This gives uppercase hex with the dashes removed, for example bytes 0A 1B become "0A1B",
        /// which is the form compared against the HASH column.
        /// </summary>
        static string Hash(string ruta)
        {
            using (var sha1 = SHA1.Create())
                return BitConverter.ToString(sha1.ComputeHash(File.ReadAllBytes(ruta))).Replace("-", "");
        }

        /// <summary>Points the bot at a server that answers every request with texto, keeping each request's SOAPAction.</summary>
        void Fijo(string texto, List<string> acciones = null)
        {
            // Binding to port 0 asks the OS for a free port. The listener is stopped only so that
            // HttpListener can take that port.
            var libre = new TcpListener(IPAddress.Loopback, 0);
            libre.Start();
            string url = "http://127.0.0.1:" + ((IPEndPoint)libre.LocalEndpoint).Port;
            libre.Stop();
            fijo = new HttpListener();
            // HttpListener requires each prefix to end with "/".
            fijo.Prefixes.Add(url + "/");
            fijo.Start();
            Environment.SetEnvironmentVariable("VUCEM_SERVIDOR", url);
            // The loop serves requests until Dispose closes the listener. GetContext then throws,
            // which ends the background task.
            Task.Run(() =>
            {
                for (var l = fijo; ;)
                {
                    var c = l.GetContext();
                    // Requests are recorded only when a list was passed. A request without a
                    // SOAPAction header is recorded as null.
                    acciones?.Add(c.Request.Headers["SOAPAction"]);
                    byte[] b = System.Text.Encoding.UTF8.GetBytes(texto);
                    c.Response.OutputStream.Write(b, 0, b.Length);
                    c.Response.Close();
                }
            });
        }

        /// <summary>
        /// For example, invoice F001 with Factura's values gives "2024_03_05_1_2_3_F001". The test
        /// with "F/001" expects the slash to be dropped from the folder name.
        /// </summary>
        string CarpetaFactura(Empresa e, string factura) => Path.Combine(e.PathRefere, "2024_03_05_1_2_3_" + factura);

        [Fact]
        public async Task ElServicioRegistraEnviaYCompletaUnaFactura()
        {
            Factura(empresa, 1, "F001");
            // bot_digit.ini is written as JSON next to the test binaries for Service1 to read.
            // ReadIni keeps running until the token is cancelled.
            File.WriteAllText(Path.Combine(AppContext.BaseDirectory, "bot_digit.ini"), Newtonsoft.Json.JsonConvert.SerializeObject(Config(empresa)));
            var cts = new CancellationTokenSource();
            var servicio = Task.Run(() => new Service1().ReadIni(cts.Token));
            string carpeta = CarpetaFactura(empresa, "F001");
            try
            {
                // The test waits up to 60 s (600 × 100 ms) for the invoice folder, places a PDF in
                // it, and then waits up to 120 s for a row with status E.
                for (int i = 0; i < 600 && !Directory.Exists(carpeta); i++) await Task.Delay(100);
                Pdf(carpeta, "5-factura.pdf");
                for (int i = 0; i < 1200 && Sql(empresa, "SELECT 1 FROM VUC_DIGITALIZACION WHERE ESTATUS = @p0", "E").Count == 0; i++) await Task.Delay(100);
            }
            finally
            {
                // Cancelling and awaiting inside finally stops the service even if one of the
                // waits throws.
                cts.Cancel();
                await servicio;
            }
            var fila = Sql(empresa, "SELECT ESTATUS, NO_OPERACION, EDOCUMENT, NOMBRE_ARCHIVO FROM VUC_DIGITALIZACION").Single();
            Assert.Equal("E", fila[0]);
            Assert.Matches("^[0-9]+$", (string)fila[1]);
            Assert.StartsWith("0170", (string)fila[2]);
            // The "5-" prefix is expected to be removed from the stored file name. ADICIONAL37 is
            // expected to be set to 1 once the folder exists.
            Assert.Equal("factura.pdf", fila[3]);
            Assert.Equal(1L, Sql(empresa, "SELECT ADICIONAL37 FROM GLO_REFERE_UNICO").Single()[0]);
        }

        [Fact]
        public async Task CadaPasadaAvanzaRegistroOperacionYEDocument()
        {
            Factura(empresa, 1, "F/001");
            // The seeded rows, UNICO 41 in VUC_DIGITALIZACION and Unico 9 in VUC_CATEGORIAS, make
            // new rows take the next numbers: 42–45 and 10–11.
            Sql(empresa, "INSERT INTO VUC_DIGITALIZACION (UNICO, ESTATUS) VALUES (@p0, @p1); INSERT INTO VUC_CATEGORIAS (Unico, Adicional41) VALUES (@p2, @p1)", 41, "C", 9);

            // The first pass is expected only to create the folder and mark ADICIONAL37. The
            // seeded row stays the only row.
            await Pasada(empresa);
            string carpeta = CarpetaFactura(empresa, "F001");
            Assert.True(Directory.Exists(carpeta));
            Assert.Equal(1L, Sql(empresa, "SELECT ADICIONAL37 FROM GLO_REFERE_UNICO").Single()[0]);
            Assert.Single(Sql(empresa, "SELECT * FROM VUC_DIGITALIZACION"));

            // The names cover each prefix case: "5-2400123-a" gives type 5 and pedimento 2400123;
            // "2400123-b" gives only the pedimento; "7-c" gives only type 7; "d" gives neither.
            var pdfs = new[] { "5-2400123-a.pdf", "2400123-b.pdf", "7-c.pdf", "d.pdf" }.Select(n => Pdf(carpeta, n)).ToList();
            // The consolidated file sits in a subfolder and is still expected to be found.
            // "1-2-3.pdf" is expected to produce no row, since only two new category rows appear.
            string consolidado = Pdf(Path.Combine(empresa.PathConsolid, "sub"), "10-consol.pdf");
            Pdf(empresa.PathConsolid, "e.pdf");
            Pdf(empresa.PathConsolid, "1-2-3.pdf");
            await Pasada(empresa);

            var filas = Sql(empresa, "SELECT NOMBRE_ARCHIVO, TIPO_DOCTO_VUCEM, PEDIMENTO, MOD || TIPO || SUBTIPO || FACTURA, HASH, RUTA_BINARIO, UNICO, ESTATUS, NO_OPERACION, FECHA_TRANSMISION FROM VUC_DIGITALIZACION WHERE UNICO > @p0 ORDER BY NOMBRE_ARCHIVO", 41);
            Assert.Equal(new[] { "a.pdf|5|2400123", "b.pdf||2400123", "c.pdf|7|", "d.pdf||" }, filas.Select(f => $"{f[0]}|{f[1]}|{f[2]}"));
            // "123F001" is MOD, TIPO, SUBTIPO and FACTURA joined, so the invoice is stored as F001
            // even though it was seeded as "F/001".
            Assert.All(filas, f => Assert.Equal("123F001", f[3]));
            Assert.Equal(pdfs.Select(Hash), filas.Select(f => (string)f[4]));
            Assert.Equal(pdfs, filas.Select(f => (string)f[5]));
            // UNICO comes back as a double. The values are sorted because the order of assignment
            // is not checked.
            Assert.Equal(new[] { 42.0, 43, 44, 45 }, filas.Select(f => (double)f[6]).OrderBy(u => u));
            Assert.All(filas, f => { Assert.Equal("O", f[7]); Assert.NotEmpty((string)f[8]); Assert.NotNull(f[9]); });

            var categorias = Sql(empresa, "SELECT Descripcion, Adicional22, Adicional25, Adicional26, Unico, Adicional41, Adicional23 FROM VUC_CATEGORIAS WHERE Unico > @p0 ORDER BY Descripcion", 9);
            Assert.Equal(new[] { "consol.pdf|10", "e.pdf|" }, categorias.Select(f => $"{f[0]}|{f[1]}"));
            Assert.Equal(Hash(consolidado), categorias[0][2]);
            Assert.Equal(consolidado, categorias[0][3]);
            Assert.Equal(new[] { 10.0, 11 }, categorias.Select(f => (double)f[4]).OrderBy(u => u));
            Assert.All(categorias, f => { Assert.Equal("O", f[5]); Assert.NotEmpty((string)f[6]); });

            // A third pass is expected to move every row from O to E with an eDocument starting
            // "0170", and to log no errors.
            await Pasada(empresa);
            Assert.All(Sql(empresa, "SELECT ESTATUS, EDOCUMENT FROM VUC_DIGITALIZACION WHERE UNICO > @p0", 41), f => { Assert.Equal("E", f[0]); Assert.StartsWith("0170", (string)f[1]); });
            Assert.All(Sql(empresa, "SELECT Adicional41, Adicional24 FROM VUC_CATEGORIAS WHERE Unico > @p0", 9), f => { Assert.Equal("E", f[0]); Assert.StartsWith("0170", (string)f[1]); });
            Assert.Empty(Sql(empresa, "SELECT * FROM VUC_ERRORES"));
        }

        [Fact]
        public async Task UnaRespuestaConErrorEscribeVucErroresYMarcaF()
        {
            var otra = NuevaEmpresa("otra", true);
            // Certificado is called twice, so the certificate and the key come from different key
            // pairs. The test expects errors that mention "firma".
            Emisor(otra, Certificado().cer, Certificado().key);
            Factura(otra, 1, "F001");
            // The seeded error row 7 makes the new error rows take UNICO 8 and 9.
            Sql(otra, "INSERT INTO VUC_ERRORES (UNICO, TABLA) VALUES (@p0, @p1)", 7, "X");
            Pdf(CarpetaFactura(otra, "F001"), "5-a.pdf");
            Pdf(otra.PathConsolid, "10-b.pdf");

            await Pasada(otra);

            Assert.Equal("F", Sql(otra, "SELECT ESTATUS FROM VUC_DIGITALIZACION").Single()[0]);
            Assert.Equal("F", Sql(otra, "SELECT Adicional41 FROM VUC_CATEGORIAS").Single()[0]);
            var errores = Sql(otra, "SELECT TABLA, ADICIONAL5, ERRORES, UNICO FROM VUC_ERRORES WHERE UNICO > @p0 ORDER BY UNICO", 7);
            Assert.Equal(new[] { "VUC_DIGITALIZACION|1", "VUC_CATEGORIAS|1" }, errores.Select(f => $"{f[0]}|{f[1]}"));
            Assert.All(errores, f => Assert.Contains("firma", (string)f[2]));
            Assert.Equal(new[] { 8.0, 9 }, errores.Select(f => (double)f[3]));

            // After a second pass there are still two new errors, so rows already marked F are
            // expected not to be sent again.
            await Pasada(otra);
            Assert.Equal(2, Sql(otra, "SELECT * FROM VUC_ERRORES WHERE UNICO > @p0", 7).Count);
        }

        [Fact]
        public async Task ConElServicioCaidoNoSeEnviaNada()
        {
            // The stub is stopped before the pass. Dispose calls Dispose on it a second time at
            // the end of the test.
            servidor.Dispose();
            Factura(empresa, 1, "F001");
            Sql(empresa, "INSERT INTO VUC_DIGITALIZACION (UNICO, ESTATUS, RUTA_BINARIO) VALUES (@p0, @p1, @p2)", 1, "R", Pdf(dir, "x.pdf"));
            Pdf(CarpetaFactura(empresa, "F001"), "5-a.pdf");
            Pdf(empresa.PathConsolid, "10-b.pdf");

            await Pasada(empresa);

            // The folder step is expected to still run and set ADICIONAL37, while the R row keeps
            // no operation number and no consolidated rows are added.
            Assert.Equal(1L, Sql(empresa, "SELECT ADICIONAL37 FROM GLO_REFERE_UNICO").Single()[0]);
            var fila = Sql(empresa, "SELECT ESTATUS, NO_OPERACION FROM VUC_DIGITALIZACION").Single();
            Assert.Equal(new object[] { "R", null }, fila);
            Assert.Empty(Sql(empresa, "SELECT * FROM VUC_CATEGORIAS"));
        }

        [Fact]
        public async Task SeSaltanLaEmpresaInactivaYLaFacturaProcesada()
        {
            var inactiva = NuevaEmpresa("inactiva", false);
            Factura(inactiva, 1, "F001");
            // ADICIONAL38 = 1 marks F001 as processed. Only F002's file is expected to be
            // registered.
            Factura(empresa, 1, "F001", procesada: 1);
            Factura(empresa, 2, "F002");
            Pdf(CarpetaFactura(empresa, "F001"), "5-a.pdf");
            Pdf(CarpetaFactura(empresa, "F002"), "5-b.pdf");

            await Pasada(inactiva, empresa);

            Assert.Empty(Directory.GetDirectories(inactiva.PathRefere));
            Assert.Null(Sql(inactiva, "SELECT ADICIONAL37 FROM GLO_REFERE_UNICO").Single()[0]);
            Assert.Equal("F002|b.pdf", Sql(empresa, "SELECT FACTURA || @p0 || NOMBRE_ARCHIVO FROM VUC_DIGITALIZACION", "|").Single()[0]);
        }

        [Fact]
        public async Task UnaPasadaQueFallaNoTerminaElServicioYDetenerloSi()
        {
            Factura(empresa, 1, "F001");
            // With the consolidated folder removed, the passes that run during the 2 s wait below
            // happen while it is missing.
            Directory.Delete(empresa.PathConsolid);
            File.WriteAllText(Path.Combine(AppContext.BaseDirectory, "bot_digit.ini"), Newtonsoft.Json.JsonConvert.SerializeObject(Config(empresa)));
            var cts = new CancellationTokenSource();
            var servicio = Task.Run(() => new Service1().ReadIni(cts.Token));
            string carpeta = CarpetaFactura(empresa, "F001");
            for (int i = 0; i < 600 && !Directory.Exists(carpeta); i++) await Task.Delay(100);
            await Task.Delay(2000);
            Directory.CreateDirectory(empresa.PathConsolid);
            Pdf(carpeta, "5-factura.pdf");
            // The test waits up to 60 s, stopping early if the service task finishes. The
            // assertions then require that it is still running and has sent the file.
            for (int i = 0; i < 600 && !servicio.IsCompleted && Sql(empresa, "SELECT 1 FROM VUC_DIGITALIZACION WHERE ESTATUS = @p0", "E").Count == 0; i++) await Task.Delay(100);
            Assert.False(servicio.IsCompleted);
            Assert.Single(Sql(empresa, "SELECT 1 FROM VUC_DIGITALIZACION WHERE ESTATUS = @p0", "E"));
            cts.Cancel();
            // After cancellation the service must finish within 30 s. The WhenAny result shows
            // which task completed first.
            Assert.Same(servicio, await Task.WhenAny(servicio, Task.Delay(30000)));
        }

        [Fact]
        public async Task UnArchivoQueYaNoEstaVaAVucErroresYLosDemasSeEnvian()
        {
            Factura(empresa, 1, "F001");
            string movido = Path.Combine(dir, "movido.pdf");
            // Both seeded rows, with UNICO 1, point at a file that was never created. Because the
            // query orders by UNICO, they come first, expected as F, ahead of the new rows
            // expected as O.
            Sql(empresa, "INSERT INTO VUC_DIGITALIZACION (UNICO, ESTATUS, RUTA_BINARIO) VALUES (@p0, @p1, @p2); INSERT INTO VUC_CATEGORIAS (Unico, Adicional41, Adicional26) VALUES (@p0, @p1, @p2)", 1, "R", movido);
            Pdf(CarpetaFactura(empresa, "F001"), "5-a.pdf");
            Pdf(empresa.PathConsolid, "10-b.pdf");

            await Pasada(empresa);

            Assert.Equal(new[] { "F", "O" }, Sql(empresa, "SELECT ESTATUS FROM VUC_DIGITALIZACION ORDER BY UNICO").Select(f => f[0]));
            Assert.Equal(new[] { "F", "O" }, Sql(empresa, "SELECT Adicional41 FROM VUC_CATEGORIAS ORDER BY Unico").Select(f => f[0]));
            var errores = Sql(empresa, "SELECT TABLA, ADICIONAL5, ERRORES FROM VUC_ERRORES ORDER BY UNICO");
            Assert.Equal(new[] { "VUC_DIGITALIZACION|1", "VUC_CATEGORIAS|1" }, errores.Select(f => $"{f[0]}|{f[1]}"));
            // Each error text is expected to include the missing file's name.
            Assert.All(errores, f => Assert.Contains("movido.pdf", (string)f[2]));
        }

        [Fact]
        public async Task UnaConsultaSinErrorNiEDocumentEsperaLaSiguientePasada()
        {
            // The fixed reply reports tieneError false and contains no eDocument. It answers every
            // request, so it serves as the reply for both tables.
            Fijo("<?xml version='1.0'?><S:Envelope xmlns:S='http://schemas.xmlsoap.org/soap/envelope/'><S:Body><n:consultaDigitalizarDocumentoServiceResponse xmlns:n='http://www.ventanillaunica.gob.mx/aga/digitalizar/ws/oxml/'>"
                + "<d:respuestaBase xmlns:d='http://www.ventanillaunica.gob.mx/aga/digitalizar/ws/oxml/DigitalizarDocumento'><r:tieneError xmlns:r='http://www.ventanillaunica.gob.mx/common/ws/oxml/respuesta'>false</r:tieneError></d:respuestaBase>"
                + "</n:consultaDigitalizarDocumentoServiceResponse></S:Body></S:Envelope>");
            // Rows already in O with operation number "5" go straight to the status query.
            Sql(empresa, "INSERT INTO VUC_DIGITALIZACION (UNICO, ESTATUS, NO_OPERACION) VALUES (@p0, @p1, @p2); INSERT INTO VUC_CATEGORIAS (Unico, Adicional41, Adicional23) VALUES (@p0, @p1, @p2)", 1, "O", "5");

            await Pasada(empresa);

            Assert.Equal(new object[] { "O", null }, Sql(empresa, "SELECT ESTATUS, EDOCUMENT FROM VUC_DIGITALIZACION").Single());
            Assert.Equal(new object[] { "O", null }, Sql(empresa, "SELECT Adicional41, Adicional24 FROM VUC_CATEGORIAS").Single());
            Assert.Empty(Sql(empresa, "SELECT * FROM VUC_ERRORES"));
        }

        [Fact]
        public async Task LaPeticionLlevaSuSoapAction()
        {
            var acciones = new List<string>();
            Fijo("ok", acciones);
            var respuesta = await new Bot_Vucem_472.Services.VucemService("https://www.ventanillaunica.gob.mx/ventanilla/DigitalizarDocumentoService")
                .EnviarPeticionAsync("<a/>", "\"urn:digitalizar\"");
            Assert.Equal("ok", respuesta.RawResponse);
            Assert.Equal(new[] { "\"urn:digitalizar\"" }, acciones);
        }
    }
}
