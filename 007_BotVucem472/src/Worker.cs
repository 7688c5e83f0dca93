/*
 * Runs one pass of a document digitalization bot. For each active company in the configuration it
 * opens a database context, builds the table services on it, creates invoice folders, registers
 * new PDFs found on disk, and then submits pending records to the VUCEM
 * DigitalizarDocumentoService. The service fields are reassigned for each company and every later
 * method reads them, so RecorrerEmpresas must set them before any other method runs. Rows in
 * VUC_DIGITALIZACION and VUC_CATEGORIAS go through the same two-step protocol: a signed
 * registration request returns an operation number, and a later signed query with that number
 * returns an e-document. Each request carries a WS-Security username token and a cadena original
 * signed with the emitter's RSA key. Each response is cut out of its MIME wrapper and deserialized
 * into Envelope, and errors become VUC_ERRORES rows with status F, except the message saying the
 * operation is still processing.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Serialization;
using Bot_Vucem_472.Data;
using Bot_Vucem_472.Models;
using static Bot_Vucem_472.Models.RespuestaVucemDigitalizacionXML;
using Bot_Vucem_472.Services;
using Bot_Vucem_472.Utils;

namespace Bot_Vucem_472
{
    /// <summary>
    /// The per-company services are held in fields, so every Recorrer and EnviarVucem method reads
    /// whatever RecorrerEmpresas assigned last. Two companies cannot be processed at once on one
    /// instance without one overwriting the other's services.
    /// </summary>
    internal class Worker
    {

        /// <summary>
        /// In this class these fields are assigned only inside RecorrerEmpresas, once per active
        /// company, and each wraps that company's context. Until then they are null.
        /// </summary>
        public GloUnicoRefereService gloUnicoRefereService;
        public VucDigitalizacionService vucDigitalizacionService;
        public VucCategoriasService vucCategoriasService;
        public VucErroresService vucErroresService;
        public DatosEmisorService datosEmisorService;
        /// <summary>
        /// Replaced with a new CrearXML for each VUC_DIGITALIZACION row that still needs
        /// registering.
        /// </summary>
        public CrearXML crearXML;
        private bool vucemDisponible;
        /// <summary>
        /// Only stores the flag; the services stay null until RecorrerEmpresas runs.
        /// </summary>
        public Worker(bool vucemDisponible)
        {
            this.vucemDisponible = vucemDisponible;
        }
        /// <summary>
        /// Processes companies in the order of config.EmpresasBot and skips inactive ones. For each
        /// company the folder pass always runs, while the two disk scans and two send passes run
        /// only after CheckVucem.RevisarServicio reports the service available. Companies run one
        /// after another, and no exception is caught here, so an exception from any pass leaves
        /// this method and later companies in the list are not reached in that run.
        /// </summary>
        public async Task RecorrerEmpresas(Configuracion config)
        {


            foreach (var empresa in config.EmpresasBot)
            {
                if (empresa.Activo)
                {
                    // The context is disposed when this company's block ends. Each pass is awaited
                    // before the next starts, so all of them have finished by then.
                    using var db = ConectarBaseDatos(config, empresa);
                    gloUnicoRefereService = new GloUnicoRefereService(db);
                    vucDigitalizacionService = new VucDigitalizacionService(db);
                    vucCategoriasService = new VucCategoriasService(db);
                    vucErroresService = new VucErroresService(db);
                    datosEmisorService = new DatosEmisorService(db);



                    // Runs before the service check, so new invoice folders are created even when
                    // the service is down.
                    await CrearCarpetasFacturas(db, empresa);

                    // The availability check is made once per company here, and each send pass
                    // repeats it just before sending.
                    bool ok = await CheckVucem.RevisarServicio();

                    if (ok)
                    {

                        // The two disk scans insert rows before the two send passes load their
                        // pending lists, so the send passes read a table that already holds this
                        // run's new files.
                        await RecorrerCarpetas(db, empresa);
                        await RecorrerCarpetasGlobales(db, empresa);
                        await RecorrerVUCDIGITALIZACION(db, empresa);
                        await RecorrerVUCCATEGORIAS(db, empresa);
                    }
                }
            }
        }

        /// <summary>
        /// Creates one folder under empresa.PathRefere for each invoice returned by
        /// GetAllWithoutFolder, then flags the invoice. The folder name is the ADICIONAL31 date as
        /// yyyy_MM_dd followed by MOD, TIPO, SUBTIPO and the extracted invoice, all joined by '_'.
        /// This is the exact layout that RecorrerCarpetas later splits back into seven parts, so a
        /// '_' inside any of those four values would shift the parts it reads.
        /// </summary>
        private async Task CrearCarpetasFacturas(MillenniumContext db, Empresa empresa)
        {



            // GetAllWithoutFolder decides which invoices need a folder; this method applies no
            // filter of its own.
            List<GLO_REFERE_UNICO> FacturasSinCarpeta = await gloUnicoRefereService.GetAllWithoutFolder();

            foreach (var factura in FacturasSinCarpeta)
            {
                // The yyyy_MM_dd form gives three integer parts, which RecorrerCarpetas parses
                // into a date and sorts on.
                var FechaCarpeta = factura.ADICIONAL31.ToString("yyyy_MM_dd");
                var NombreCarpeta = $"{FechaCarpeta}_{factura.MOD}_{factura.TIPO}_{factura.SUBTIPO}_{GloUnicoRefereService.ExtraerFactura(factura.FACTURA)}";
                // Directory.CreateDirectory returns without error when the folder already exists,
                // so an invoice handled twice does not make this line fail.
                System.IO.Directory.CreateDirectory(System.IO.Path.Combine(empresa.PathRefere, NombreCarpeta));
                // The flag is set only after the folder exists, and each invoice is saved on its
                // own. If the loop stops midway, the invoices already handled stay flagged and the
                // rest remain for the next run.
                factura.ADICIONAL37 = 1;
                await gloUnicoRefereService.UpdateAsync(factura);
            }



        }
        /// <summary>
        /// Registers every PDF under empresa.PathConsolid, searched recursively, as a
        /// VUC_CATEGORIAS row with status R, unless a row with the same file hash in Adicional25
        /// already exists. The file name supplies the document type and the name, and
        /// RecorrerVUCCATEGORIAS later sends these rows.
        /// </summary>
        private async Task RecorrerCarpetasGlobales(MillenniumContext db, Empresa empresa)
        {
            var logManager = new TextLog();


            // GetFiles collects the full file list before the loop starts, and
            // SearchOption.AllDirectories includes PDFs in every subfolder.
            foreach (string archivo in System.IO.Directory.GetFiles(empresa.PathConsolid, "*.pdf", System.IO.SearchOption.AllDirectories))
            {
                // The whole table is reloaded for every file. A row added for an earlier file in
                // this scan is therefore seen once AddAsync has stored it, and a second copy of
                // the same PDF elsewhere under the folder is not registered again.
                List<VUC_CATEGORIAS> EdocumentsOperacion = await vucCategoriasService.GetAll();
                // The SHA-1 hex digest is the only identity used. Renaming or moving a file keeps
                // its hash, while changing any byte makes it a new document.
                string hashArchivo = await ObtenerHash160(archivo);
                if (!EdocumentsOperacion.Any(d => d.Adicional25 == hashArchivo))
                {
                    // The name, extension included, is split on '-'. 'T-name.pdf' gives
                    // descripcion 'T' and nombre 'name.pdf', while 'name.pdf' gives only nombre
                    // and leaves the type empty. The extension stays in Descripcion and is removed
                    // later when the request is built.
                    var partes = System.IO.Path.GetFileName(archivo).Split('-');

                    var descripcion = "";
                    var nombre = "";

                    switch (partes.Length)
                    {

                        case 1:
                            nombre = partes.Length > 0 ? partes[0] : string.Empty;
                            break;

                        case 2:
                            descripcion = partes.Length > 0 ? partes[0] : string.Empty;
                            nombre = partes.Length > 1 ? partes[1] : string.Empty;
                            break;
                        // Names with two or more '-' are logged and get no row, so the same file
                        // is logged again on every run until it is renamed.
                        default:
                            logManager.WriteLog($"El Archivo:'{archivo}' no se pudo procesar, el nombre del documento deberia cumplir la estructura TipoEdoc-NombreArchivo.pdf", true);
                            continue;
                    }

                    // Adicional26 keeps the full path because CrearXMLOperacion reads the PDF from
                    // it at send time. If the file is moved or deleted before then, that read
                    // throws an IOException and the row is marked F.
                    VUC_CATEGORIAS categoria = new VUC_CATEGORIAS
                    {
                        Adicional25 = hashArchivo,
                        Fecha_Mod_Sqldatehandle = DateTime.Now,
                        Hora_Mod_Sqldatehandle = DateTime.Now,
                        Adicional41 = "R",
                        Adicional22 = descripcion,
                        Descripcion = nombre,
                        Adicional26 = archivo
                    };
                    await vucCategoriasService.AddAsync(categoria);
                }

            }

        }
        /// <summary>
        /// Sends pending VUC_CATEGORIAS rows through the two-step protocol. A row with no operation
        /// number in Adicional23 is registered, a row with an operation number but no e-document in
        /// Adicional24 is queried, and a row with both is skipped. Nothing is sent when there is no
        /// secondary emitter or no pending row, and the service is checked once more right before
        /// sending.
        /// </summary>
        private async Task RecorrerVUCCATEGORIAS(MillenniumContext db, Empresa empresa)
        {

            List<VUC_CATEGORIAS> RegistrosDigitalizar = await vucCategoriasService.GetRegistrosDigitalizar();


            // The secondary emitter supplies the user name, certificate, private key and password
            // used to sign every request in this pass.
            DatosEmisor datosEmisor = await datosEmisorService.GetSecundario();

            var logManager = new TextLog();

            logManager.WriteLog($"Iniciando proceso de VUC_CATEGORIAS para la empresa: {empresa.Nombre}", false);

            // When the pending list is empty or no emitter is found, the method ends here without
            // the extra service check.
            if (datosEmisor != null && RegistrosDigitalizar.Count > 0)
            {

                var okVucem = await CheckVucem.RevisarServicio();

                if (!okVucem)
                {

                    return;
                }



                foreach (VUC_CATEGORIAS registro in RegistrosDigitalizar)
                {

                    // Null and empty both mean the row has not been registered yet.
                    if (registro.Adicional23 == "" || registro.Adicional23 == null)
                    {

                        string xml;
                        // Only IOException, such as a missing PDF at Adicional26, is turned into
                        // an error row. Any other exception from building or signing leaves this
                        // method and ends the run.
                        try
                        {
                            xml = await CrearXMLOperacion(db, registro, datosEmisor, empresa);
                        }
                        catch (IOException ex)
                        {
                            // Unico is converted through its text and must parse as an int; a
                            // value beyond int range throws OverflowException before the error row
                            // is written.
                            VUC_ERRORES registroError = new VUC_ERRORES()
                            {
                                ADICIONAL5 = int.Parse(registro.Unico.ToString()),
                                TABLA = "VUC_CATEGORIAS",
                                ERRORES = ex.Message
                            };
                            await vucErroresService.AddAsync(registroError);
                            registro.Adicional41 = "F";
                            await vucCategoriasService.UpdateAsync(registro);
                            continue;
                        }
                        // Accion, not the URL, tells EnviarVucem to read the registration part of
                        // the response. On success EnviarVucem stores the operation number in
                        // Adicional23, so the next run queries this row instead of registering it
                        // again.
                        await EnviarVucem(xml, "https://www.ventanillaunica.gob.mx:443/ventanilla/DigitalizarDocumentoService", "Digitalizacion", registro);
                        logManager.WriteLog("Se envio a Vucem para Num Operacion", false);

                    }
                    else if (registro.Adicional24 == "" || registro.Adicional24 == null)
                    {
                        // The query carries only the signed operation number. When the e-document
                        // is ready, EnviarVucem stores it in Adicional24, and this method skips
                        // the row from then on.
                        string xml = await CrearXMLConsultaOperacion(db, registro, datosEmisor, empresa);
                        await EnviarVucem(xml, "https://www.ventanillaunica.gob.mx/ventanilla/DigitalizarDocumentoService", "Consulta", registro);
                        logManager.WriteLog("Se envio a Vucem para Num E-Doc", false);
                    }

                }

            }




        }

        /// <summary>
        /// Builds the query request for a VUC_CATEGORIAS row that already has an operation number.
        /// The signed cadena original is '|' + UserCove + '|' + Adicional23 + '|', so for user 'U'
        /// and operation '123' it is '|U|123|'. The same text goes into cadenaOriginal and is
        /// signed with the emitter key. The certificate travels as its Base64 body, with the PEM
        /// header, footer and newlines removed.
        /// </summary>
        private async Task<string> CrearXMLConsultaOperacion(MillenniumContext db, VUC_CATEGORIAS registro, DatosEmisor datosEmisor, Empresa empresa)
        {
            var logManager = new TextLog();
            logManager.WriteLog("Creando XML de consulta operacion para VUC_CATEGORIAS", true);
            XNamespace soapenv = "http://schemas.xmlsoap.org/soap/envelope/";
            XNamespace dig = "http://www.ventanillaunica.gob.mx/aga/digitalizar/ws/oxml/DigitalizarDocumento";
            XNamespace res = "http://www.ventanillaunica.gob.mx/common/ws/oxml/respuesta";
            XNamespace wsse = "http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-wssecurity-secext-1.0.xsd";

            string CadenaOriginal = "|" + datosEmisor.UserCove + "|";
            CadenaOriginal += registro.Adicional23 + "|";


            // ArchivoCer holds text bytes. They are read as UTF-8 and handed to Desencriptar,
            // whose result is the PEM certificate.
            var certificadoPEMEncriptada = System.Text.Encoding.UTF8.GetString(datosEmisor.ArchivoCer);

            logManager.WriteLog("Desencriptando certificado PEM para VUC_CATEGORIAS", true);
            string certificadoPEM = Desencriptar.DecryptFromBase64ToString(certificadoPEMEncriptada);


            certificadoPEM = certificadoPEM.Replace("-----BEGIN CERTIFICATE-----", "");
            certificadoPEM = certificadoPEM.Replace("-----END CERTIFICATE-----", "");
            certificadoPEM = certificadoPEM.Replace("\n", "");
            var ArchivoKeyEncriptada = System.Text.Encoding.UTF8.GetString(datosEmisor.ArchivoKey);

            logManager.WriteLog("Desencriptando PEM para VUC_CATEGORIAS", true);
            // ArchivoKey decrypts to the PEM text of the private key, which
            // CargarRSADesdePEMString parses inside Sellar.
            string ArchivoKey = Desencriptar.DecryptFromBase64ToString(ArchivoKeyEncriptada);

            logManager.WriteLog("Desencriptando password para VUC_CATEGORIAS", true);
            // The WS-Security password is the decrypted value of RutaArchivoKey and is used as it
            // comes out, with no further change.
            string password = Desencriptar.DecryptFromBase64ToString(datosEmisor.RutaArchivoKey);


            // The signature covers CadenaOriginal exactly as built above, so the text must not
            // change between here and the cadenaOriginal element.
            var sello = await Sellar(CadenaOriginal, ArchivoKey);
            logManager.WriteLog("Cadena original creada y sellada para VUC_CATEGORIAS", true);
            // The header carries the user name and password as a plain-text UsernameToken marked
            // mustUnderstand. The body carries the operation number next to the certificate,
            // cadena original and signature.
            var doc = new XDocument(
                new XElement(soapenv + "Envelope",
                    new XAttribute(XNamespace.Xmlns + "soapenv", soapenv),
                    new XAttribute(XNamespace.Xmlns + "dig", dig),
                    new XAttribute(XNamespace.Xmlns + "res", res),

                    // Header con WS-Security
                    new XElement(soapenv + "Header",
                        new XElement(wsse + "Security",
                            new XAttribute(soapenv + "mustUnderstand", "1"),
                            new XAttribute(XNamespace.Xmlns + "wsse", wsse),

                            new XElement(wsse + "UsernameToken",
                                new XElement(wsse + "Username", datosEmisor.UserCove),
                                new XElement(wsse + "Password",
                                    new XAttribute("Type", "http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-username-token-profile-1.0#PasswordText"),
                                    password
                )
                            )
                        )
                    ),

                    new XElement(soapenv + "Body",
                        new XElement(dig + "consultaDigitalizarDocumentoServiceRequest",
                            new XElement(dig + "numeroOperacion", registro.Adicional23),

                            new XElement(dig + "peticionBase",
                                new XElement(res + "firmaElectronica",
                                    new XElement(res + "certificado", certificadoPEM),
                                    new XElement(res + "cadenaOriginal", CadenaOriginal),
                                    new XElement(res + "firma", sello)

                                )
                            )
                        )
                    )
                )
            );

            // XDocument.ToString indents the output and writes no XML declaration.
            return doc.ToString();

        }

        /// <summary>
        /// Builds the registration request for a VUC_CATEGORIAS row, including the whole PDF. The
        /// cadena original lists UserCove, CorreoNotificacion, Adicional22, the name without
        /// extension, RfcConsulta when set, and the hash, each closed by '|'. With user 'U', mail
        /// 'C', type 'T', Descripcion 'doc.pdf', no RFC and hash 'H' it is '|U|C|T|doc|H|'. The
        /// body repeats these values, so a change to one side has to be matched on the other.
        /// </summary>
        internal async Task<string> CrearXMLOperacion(MillenniumContext db, VUC_CATEGORIAS registro, DatosEmisor datosEmisor, Empresa empresa)
        {
            var logManager = new TextLog();
            logManager.WriteLog("Creando XML de operacion para VUC_CATEGORIAS", true);
            XNamespace soapenv = "http://schemas.xmlsoap.org/soap/envelope/";
            XNamespace dig = "http://www.ventanillaunica.gob.mx/aga/digitalizar/ws/oxml/DigitalizarDocumento";
            XNamespace res = "http://www.ventanillaunica.gob.mx/common/ws/oxml/respuesta";
            XNamespace wsse = "http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-wssecurity-secext-1.0.xsd";

            string CadenaOriginal = "|" + datosEmisor.UserCove + "|";


            CadenaOriginal += empresa.CorreoNotificacion + "|";


            CadenaOriginal += registro.Adicional22 + "|";
            CadenaOriginal += Path.GetFileNameWithoutExtension(registro.Descripcion) + "|";
            // The RFC segment is added only when RfcConsulta is neither null nor empty; without it
            // the cadena has one segment fewer.
            if (empresa.RfcConsulta != null && empresa.RfcConsulta != "")
            {
                //poner previamente en tabla RFC DEL Digitalizador
                CadenaOriginal += empresa.RfcConsulta + "|";
            }
            // Adicional25 is the uppercase SHA-1 hex that RecorrerCarpetasGlobales stored for the
            // file, not a hash computed here, so the signed value reflects the file's content at
            // scan time.
            CadenaOriginal += registro.Adicional25 + "|";


            var archivoCompleto = registro.Adicional26;
            // The whole PDF is loaded into memory and Base64-encoded, which makes it about 4/3 of
            // its size in the request. A missing file at Adicional26 throws, and the callers record
            // it in VUC_ERRORES.
            byte[] archivoBytes = File.ReadAllBytes(archivoCompleto);
            string archivoBase64 = Convert.ToBase64String(archivoBytes);




            // The certificate, key and password are decoded and decrypted the same way as in
            // CrearXMLConsultaOperacion.
            var certificadoPemEncriptados = System.Text.Encoding.UTF8.GetString(datosEmisor.ArchivoCer);


            logManager.WriteLog("Desencriptando certificado PEM para VUC_CATEGORIAS", true);
            string certificadoPEM = Desencriptar.DecryptFromBase64ToString(certificadoPemEncriptados);
            logManager.WriteLog("PEM Desencriptada para VUC_CATEGORIAS", true);
            certificadoPEM = certificadoPEM.Replace("-----BEGIN CERTIFICATE-----", "");
            certificadoPEM = certificadoPEM.Replace("-----END CERTIFICATE-----", "");
            certificadoPEM = certificadoPEM.Replace("\n", "");



            var ArchivoKeyEncriptada = System.Text.Encoding.UTF8.GetString(datosEmisor.ArchivoKey);

            var ArchivoKey = Desencriptar.DecryptFromBase64ToString(ArchivoKeyEncriptada);

            logManager.WriteLog("Desencriptando password para VUC_CATEGORIAS", false);
            string password = Desencriptar.DecryptFromBase64ToString(datosEmisor.RutaArchivoKey);
            logManager.WriteLog("Password desencriptado para VUC_CATEGORIAS", false);

            logManager.WriteLog("Sellando cadena original para VUC_CATEGORIAS", false);
            var sello = await Sellar(CadenaOriginal, ArchivoKey);
            logManager.WriteLog("Cadena original creada y sellada para VUC_CATEGORIAS", false);
            // The documento element holds idTipoDocumento, nombreDocumento, an optional
            // rfcConsulta and archivo with the Base64 PDF. When RfcConsulta is null or whitespace
            // the conditional yields null, which XElement drops, so no empty rfcConsulta element
            // is written.
            XElement bodyRegistro = new XElement(soapenv + "Envelope",
                    new XAttribute(XNamespace.Xmlns + "soapenv", soapenv),
                    new XAttribute(XNamespace.Xmlns + "dig", dig),
                    new XAttribute(XNamespace.Xmlns + "res", res),

                    // Header con WS-Security
                    new XElement(soapenv + "Header",
                        new XElement(wsse + "Security",
                            new XAttribute(soapenv + "mustUnderstand", "1"),
                            new XAttribute(XNamespace.Xmlns + "wsse", wsse),

                            new XElement(wsse + "UsernameToken",
                                new XElement(wsse + "Username", datosEmisor.UserCove),
                                new XElement(wsse + "Password",
                                    new XAttribute("Type", "http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-username-token-profile-1.0#PasswordText"),
                                    password
                )
                            )
                        )
                    ),

                    new XElement(soapenv + "Body",
                        new XElement(dig + "registroDigitalizarDocumentoServiceRequest",
                            new XElement(dig + "correoElectronico", empresa.CorreoNotificacion),

                            new XElement(dig + "documento",
                              new XElement(dig + "idTipoDocumento", registro.Adicional22),
                              new XElement(dig + "nombreDocumento", Path.GetFileNameWithoutExtension(registro.Descripcion)),
                              string.IsNullOrWhiteSpace(empresa.RfcConsulta) ? null : new XElement(dig + "rfcConsulta", empresa.RfcConsulta),
                              new XElement(dig + "archivo", archivoBase64)
                          ),

                            new XElement(dig + "peticionBase",
                                new XElement(res + "firmaElectronica",
                                    new XElement(res + "certificado", certificadoPEM),
                                    new XElement(res + "cadenaOriginal", CadenaOriginal),
                                    new XElement(res + "firma", sello)

                                )
                            )
                        )
                    )
                );


            XDocument doc = new XDocument(
                  new XDeclaration("1.0", "UTF-8", null),
                    bodyRegistro);

            // DisableFormatting keeps the output on one line, so no indentation whitespace is
            // added around the long Base64 archivo value.
            return doc.ToString(SaveOptions.DisableFormatting);

        }

        /// <summary>
        /// Sends pending VUC_DIGITALIZACION rows the same way RecorrerVUCCATEGORIAS handles its
        /// table. An empty NO_OPERACION means register, an empty EDOCUMENT means query, and a row
        /// with both set is skipped. The registration XML comes from CrearXML.Valor, and this pass
        /// writes no log lines.
        /// </summary>
        private async Task RecorrerVUCDIGITALIZACION(MillenniumContext db, Empresa empresa)
        {

            List<VUC_DIGITALIZACION> RegistrosDigitalizar = await vucDigitalizacionService.GetRegistrosDigitalizar();
            DatosEmisor datosEmisor = await datosEmisorService.GetSecundario();

            if (datosEmisor != null && RegistrosDigitalizar.Count > 0)
            {
                var okVucem = await CheckVucem.RevisarServicio();



                if (!okVucem)
                {
                    return;
                }
                foreach (VUC_DIGITALIZACION registro in RegistrosDigitalizar)
                {


                    if (registro.NO_OPERACION == "" || registro.NO_OPERACION == null)
                    {
                        crearXML = new CrearXML();
                        string xml;
                        try
                        {
                            // Only an IOException from CrearXML.Valor is caught here and becomes
                            // an error row with ESTATUS F; other exceptions leave the method.
                            xml = await crearXML.Valor(db, registro, datosEmisor, empresa);
                        }
                        catch (IOException ex)
                        {
                            VUC_ERRORES registroError = new VUC_ERRORES()
                            {
                                ADICIONAL5 = int.Parse(registro.UNICO.ToString()),
                                TABLA = "VUC_DIGITALIZACION",
                                ERRORES = ex.Message
                            };
                            await vucErroresService.AddAsync(registroError);
                            registro.ESTATUS = "F";
                            await vucDigitalizacionService.UpdateAsync(registro);
                            continue;
                        }
                        // On success EnviarVucem stores the operation number in NO_OPERACION, sets
                        // ESTATUS to O and records FECHA_TRANSMISION, so the next run queries this
                        // row.
                        await EnviarVucem(xml, "https://www.ventanillaunica.gob.mx:443/ventanilla/DigitalizarDocumentoService", "Digitalizacion", registro);

                    }
                    else if (registro.EDOCUMENT == "" || registro.EDOCUMENT == null)
                    {
                        // The query uses CrearXMLConsulta, which signs NO_OPERACION.
                        string xml = await CrearXMLConsulta(db, registro, datosEmisor, empresa);
                        await EnviarVucem(xml, "https://www.ventanillaunica.gob.mx/ventanilla/DigitalizarDocumentoService", "Consulta", registro);
                    }

                }

            }


        }

        /// <summary>
        /// Builds the query request for a VUC_DIGITALIZACION row. It matches
        /// CrearXMLConsultaOperacion except that the operation number comes from NO_OPERACION, so
        /// the cadena original is '|' + UserCove + '|' + NO_OPERACION + '|'. Nothing is logged
        /// here.
        /// </summary>
        private async Task<string> CrearXMLConsulta(MillenniumContext db, VUC_DIGITALIZACION registro, DatosEmisor datosEmisor, Empresa empresa)
        {

            XNamespace soapenv = "http://schemas.xmlsoap.org/soap/envelope/";
            XNamespace dig = "http://www.ventanillaunica.gob.mx/aga/digitalizar/ws/oxml/DigitalizarDocumento";
            XNamespace res = "http://www.ventanillaunica.gob.mx/common/ws/oxml/respuesta";
            XNamespace wsse = "http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-wssecurity-secext-1.0.xsd";

            string CadenaOriginal = "|" + datosEmisor.UserCove + "|";
            CadenaOriginal += registro.NO_OPERACION + "|";


            var certificadoPEMEncriptada = System.Text.Encoding.UTF8.GetString(datosEmisor.ArchivoCer);

            string certificadoPEM = Desencriptar.DecryptFromBase64ToString(certificadoPEMEncriptada);


            certificadoPEM = certificadoPEM.Replace("-----BEGIN CERTIFICATE-----", "");
            certificadoPEM = certificadoPEM.Replace("-----END CERTIFICATE-----", "");
            certificadoPEM = certificadoPEM.Replace("\n", "");
            var ArchivoKeyEncriptada = System.Text.Encoding.UTF8.GetString(datosEmisor.ArchivoKey);

            string ArchivoKey = Desencriptar.DecryptFromBase64ToString(ArchivoKeyEncriptada);

            string password = Desencriptar.DecryptFromBase64ToString(datosEmisor.RutaArchivoKey);


            var sello = await Sellar(CadenaOriginal, ArchivoKey);

            var doc = new XDocument(
                new XElement(soapenv + "Envelope",
                    new XAttribute(XNamespace.Xmlns + "soapenv", soapenv),
                    new XAttribute(XNamespace.Xmlns + "dig", dig),
                    new XAttribute(XNamespace.Xmlns + "res", res),

                    // Header con WS-Security
                    new XElement(soapenv + "Header",
                        new XElement(wsse + "Security",
                            new XAttribute(soapenv + "mustUnderstand", "1"),
                            new XAttribute(XNamespace.Xmlns + "wsse", wsse),

                            new XElement(wsse + "UsernameToken",
                                new XElement(wsse + "Username", datosEmisor.UserCove),
                                new XElement(wsse + "Password",
                                    new XAttribute("Type", "http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-username-token-profile-1.0#PasswordText"),
                                    password
                )
                            )
                        )
                    ),

                    new XElement(soapenv + "Body",
                        new XElement(dig + "consultaDigitalizarDocumentoServiceRequest",
                            new XElement(dig + "numeroOperacion", registro.NO_OPERACION),

                            new XElement(dig + "peticionBase",
                                new XElement(res + "firmaElectronica",
                                    new XElement(res + "certificado", certificadoPEM),
                                    new XElement(res + "cadenaOriginal", CadenaOriginal),
                                    new XElement(res + "firma", sello)

                                )
                            )
                        )
                    )
                )
            );

            return doc.ToString();

        }


        /// <summary>
        /// Posts the request for a VUC_DIGITALIZACION row and applies the result to it. Accion
        /// 'Digitalizacion' reads the Registro part of the response, and any other value reads the
        /// Consulta part. A found operation number or e-document is saved and the result of
        /// UpdateAsync is returned; every other outcome returns false. Service messages become
        /// VUC_ERRORES rows with ESTATUS F, except the exact text saying the operation number is
        /// still processing, which returns false at once and leaves the row for a later run.
        /// </summary>
        private async Task<bool> EnviarVucem(string xml, string endpoint, string Accion, VUC_DIGITALIZACION registro)
        {


            var servicio = new VucemService(endpoint);

            VucemResponse respuesta;
            if (endpoint == "Digitalizacion")
            {
                respuesta = await servicio.EnviarPeticionAsync(xml, "");
            }
            else
            {
                respuesta = await servicio.EnviarPeticionAsync(xml, "");
            }

            // Even when Exitoso is true, service-level errors still have to be read from
            // TieneError inside the body.
            if (respuesta.Exitoso)
            {
                // ExtraerXmlDeMime returns null or an empty string when no envelope is found.
                // LeerRespuesta then throws, and the exception leaves this method.
                string xmlExtraido = await ExtraerXmlDeMime(respuesta.RawResponse);
                Envelope RespuestaVucem = await LeerRespuesta(xmlExtraido);

                // en Accion va el tipo de operacion a enviar o si es consulta de operacion
                if (Accion == "Digitalizacion")
                {
                    //Si no tiene ningun error en la respuesta lo procesa
                    if (RespuestaVucem.Body.Registro.RespuestaBase.TieneError == false)
                    {
                        // A reply with no error flag and no NumeroOperacion falls through to the
                        // checks on Acuse.Mensaje.
                        if (RespuestaVucem.Body.Registro.Acuse.NumeroOperacion != null && RespuestaVucem.Body.Registro.Acuse.NumeroOperacion != "")
                        {
                            registro.NO_OPERACION = RespuestaVucem.Body.Registro.Acuse.NumeroOperacion;
                            registro.ESTATUS = "O";
                            // FECHA_TRANSMISION is set only here, on a registration success for
                            // this table.
                            registro.FECHA_TRANSMISION = DateTime.Now;
                            return await vucDigitalizacionService.UpdateAsync(registro);

                        }
                        else if (RespuestaVucem.Body.Registro.Acuse.Mensaje == $"El número de operación {registro.NO_OPERACION} se encuentra procesando.")
                        {
                            return false;
                        }
                        else
                        {
                            VUC_ERRORES registroError = new VUC_ERRORES()
                            {
                                ADICIONAL5 = int.Parse(registro.UNICO.ToString()),
                                TABLA = "VUC_DIGITALIZACION",
                                ERRORES = RespuestaVucem.Body.Registro.Acuse.Mensaje
                            };
                            await vucErroresService.AddAsync(registroError);
                            registro.ESTATUS = "F";
                            await vucDigitalizacionService.UpdateAsync(registro);
                            return false;
                        }
                    }
                    //se procesan los errores de la operacion
                    else
                    {

                        // Each message is handled in order: it gets its own error row and the row
                        // is saved as F each time. If the processing message comes after other
                        // messages, those earlier ones are already stored and the row is already F
                        // when the method returns.
                        foreach (string error in RespuestaVucem.Body.Registro.RespuestaBase.Error.Mensaje)
                        {
                            if (error == $"El número de operación {registro.NO_OPERACION} se encuentra procesando.")
                            {
                                return false;
                            }
                            VUC_ERRORES registroError = new VUC_ERRORES()
                            {
                                ADICIONAL5 = int.Parse(registro.UNICO.ToString()),
                                TABLA = "VUC_DIGITALIZACION",
                                ERRORES = error
                            };

                            await vucErroresService.AddAsync(registroError);
                            registro.ESTATUS = "F";
                            await vucDigitalizacionService.UpdateAsync(registro);
                        }
                        return false;

                    }

                }
                else
                {

                    //Si no tiene ningun error en la respuesta lo procesa
                    if (RespuestaVucem.Body.Consulta.RespuestaBase.TieneError == false)
                    {
                        // A successful query without an e-document is treated through the error
                        // list. That list may be null when TieneError is false, and then the record
                        // waits for a later run.
                        if (RespuestaVucem.Body.Consulta.EDocument != null && RespuestaVucem.Body.Consulta.EDocument != "")
                        {
                            // EDOCUMENT and ESTATUS E are saved together, and from then on
                            // RecorrerVUCDIGITALIZACION skips the row.
                            registro.EDOCUMENT = RespuestaVucem.Body.Consulta.EDocument;
                            registro.ESTATUS = "E";
                            return await vucDigitalizacionService.UpdateAsync(registro);

                        }
                        else
                        {

                            foreach (string error in RespuestaVucem.Body.Consulta.RespuestaBase.Error?.Mensaje ?? new List<string>())
                            {
                                if (error == $"El número de operación {registro.NO_OPERACION} se encuentra procesando.")
                                {
                                    return false;
                                }
                                VUC_ERRORES registroError = new VUC_ERRORES()
                                {
                                    ADICIONAL5 = int.Parse(registro.UNICO.ToString()),
                                    TABLA = "VUC_DIGITALIZACION",
                                    ERRORES = error
                                };
                                await vucErroresService.AddAsync(registroError);
                                registro.ESTATUS = "F";
                                await vucDigitalizacionService.UpdateAsync(registro);
                            }
                            return false;
                        }

                    }
                    else
                    {

                        // Each message gets the same per-message handling as the registration
                        // errors: every message before a processing message becomes its own error
                        // row.
                        foreach (string error in RespuestaVucem.Body.Consulta.RespuestaBase.Error.Mensaje)
                        {
                            if (error == $"El número de operación {registro.NO_OPERACION} se encuentra procesando.")
                            {
                                return false;
                            }
                            VUC_ERRORES registroError = new VUC_ERRORES()
                            {
                                ADICIONAL5 = int.Parse(registro.UNICO.ToString()),
                                TABLA = "VUC_DIGITALIZACION",
                                ERRORES = error
                            };
                            await vucErroresService.AddAsync(registroError);
                            registro.ESTATUS = "F";
                            await vucDigitalizacionService.UpdateAsync(registro);
                        }

                        return false;
                    }
                }




            }
            else
            {
                // When the call itself fails, MensajeError is compared with the processing text.
                // Otherwise it is stored as the error and the row is set to ESTATUS F.
                if (respuesta.MensajeError == $"El número de operación {registro.NO_OPERACION} se encuentra procesando.")
                {
                    return false;
                }
                VUC_ERRORES registroError = new VUC_ERRORES()
                {
                    ADICIONAL5 = int.Parse(registro.UNICO.ToString()),
                    TABLA = "VUC_DIGITALIZACION",
                    ERRORES = respuesta.MensajeError
                };
                await vucErroresService.AddAsync(registroError);
                registro.ESTATUS = "F";
                await vucDigitalizacionService.UpdateAsync(registro);
                return false;
            }

        }

        /// <summary>
        /// Follows the same flow as the VUC_DIGITALIZACION overload, applied to VUC_CATEGORIAS.
        /// Adicional23 takes the operation number, Adicional24 the e-document, and Adicional41 the
        /// status O, E or F. No transmission date is stored, and registration errors and transport
        /// failures are also written to the text log.
        /// </summary>
        private async Task<bool> EnviarVucem(string xml, string endpoint, string Accion, VUC_CATEGORIAS registro)
        {


            var servicio = new VucemService(endpoint);

            VucemResponse respuesta;
            if (endpoint == "Digitalizacion")
            {
                respuesta = await servicio.EnviarPeticionAsync(xml, "");
            }
            else
            {
                respuesta = await servicio.EnviarPeticionAsync(xml, "");
            }

            if (respuesta.Exitoso)
            {
                string xmlExtraido = await ExtraerXmlDeMime(respuesta.RawResponse);
                Envelope RespuestaVucem = await LeerRespuesta(xmlExtraido);

                // en Accion va el tipo de operacion a enviar o si es consulta de operacion
                if (Accion == "Digitalizacion")
                {
                    //Si no tiene ningun error en la respuesta lo procesa
                    if (RespuestaVucem.Body.Registro.RespuestaBase.TieneError == false)
                    {
                        if (RespuestaVucem.Body.Registro.Acuse.NumeroOperacion != null && RespuestaVucem.Body.Registro.Acuse.NumeroOperacion != "")
                        {
                            registro.Adicional23 = RespuestaVucem.Body.Registro.Acuse.NumeroOperacion;
                            registro.Adicional41 = "O";
                            return await vucCategoriasService.UpdateAsync(registro);

                        }
                        else if (RespuestaVucem.Body.Registro.Acuse.Mensaje == $"El número de operación {registro.Adicional23} se encuentra procesando.")
                        {
                            return false;
                        }
                        else
                        {
                            VUC_ERRORES registroError = new VUC_ERRORES()
                            {
                                ADICIONAL5 = int.Parse(registro.Unico.ToString()),
                                TABLA = "VUC_CATEGORIAS",
                                ERRORES = RespuestaVucem.Body.Registro.Acuse.Mensaje
                            };

                            await vucErroresService.AddAsync(registroError);
                            registro.Adicional41 = "F";
                            await vucCategoriasService.UpdateAsync(registro);
                            return false;
                        }
                    }
                    //se procesan los errores de la operacion
                    else
                    {
                        var logManager = new TextLog();
                        foreach (string error in RespuestaVucem.Body.Registro.RespuestaBase.Error.Mensaje)
                        {

                            if (error == $"El número de operación {registro.Adicional23} se encuentra procesando.")
                            {
                                return false;
                            }
                            VUC_ERRORES registroError = new VUC_ERRORES()
                            {
                                ADICIONAL5 = int.Parse(registro.Unico.ToString()),
                                TABLA = "VUC_CATEGORIAS",
                                ERRORES = error
                            };

                            // The whole message list is logged once per message, so two messages
                            // give four log lines.
                            foreach (string err in RespuestaVucem.Body.Registro.RespuestaBase.Error.Mensaje)
                            {
                                logManager.WriteLog($"Error VUC_CATEGORIAS: {err}", true);
                            }
                            await vucErroresService.AddAsync(registroError);
                            registro.Adicional41 = "F";
                            await vucCategoriasService.UpdateAsync(registro);
                        }
                        return false;

                    }

                }
                else
                {

                    //Si no tiene ningun error en la respuesta lo procesa
                    if (RespuestaVucem.Body.Consulta.RespuestaBase.TieneError == false)
                    {
                        if (RespuestaVucem.Body.Consulta.EDocument != null && RespuestaVucem.Body.Consulta.EDocument != "")
                        {
                            registro.Adicional24 = RespuestaVucem.Body.Consulta.EDocument;
                            registro.Adicional41 = "E";
                            return await vucCategoriasService.UpdateAsync(registro);

                        }
                        else
                        {

                            foreach (string error in RespuestaVucem.Body.Consulta.RespuestaBase.Error?.Mensaje ?? new List<string>())
                            {
                                if (error == $"El número de operación {registro.Adicional23} se encuentra procesando.")
                                {
                                    return false;
                                }
                                VUC_ERRORES registroError = new VUC_ERRORES()
                                {
                                    ADICIONAL5 = int.Parse(registro.Unico.ToString()),
                                    TABLA = "VUC_CATEGORIAS",
                                    ERRORES = error
                                };

                                await vucErroresService.AddAsync(registroError);
                                registro.Adicional41 = "F";
                                await vucCategoriasService.UpdateAsync(registro);
                            }
                            return false;
                        }

                    }
                    else
                    {

                        foreach (string error in RespuestaVucem.Body.Consulta.RespuestaBase.Error.Mensaje)
                        {
                            if (error == $"El número de operación {registro.Adicional23} se encuentra procesando.")
                            {
                                return false;
                            }
                            VUC_ERRORES registroError = new VUC_ERRORES()
                            {
                                ADICIONAL5 = int.Parse(registro.Unico.ToString()),
                                TABLA = "VUC_CATEGORIAS",
                                ERRORES = error
                            };

                            await vucErroresService.AddAsync(registroError);
                            registro.Adicional41 = "F";
                            await vucCategoriasService.UpdateAsync(registro);
                        }

                        return false;
                    }
                }




            }
            else
            {
                var logManager = new TextLog();
                // The raw response is logged before the processing check, so a still-processing
                // reply is logged too.
                logManager.WriteLog($"Error en Envio a Vucem:{respuesta.RawResponse}", true);
                if (respuesta.MensajeError == $"El número de operación {registro.Adicional23} se encuentra procesando.")
                {
                    return false;
                }
                VUC_ERRORES registroError = new VUC_ERRORES()
                {
                    ADICIONAL5 = int.Parse(registro.Unico.ToString()),
                    TABLA = "VUC_CATEGORIAS",
                    ERRORES = respuesta.MensajeError
                };

                await vucErroresService.AddAsync(registroError);
                registro.Adicional41 = "F";
                await vucCategoriasService.UpdateAsync(registro);
                return false;
            }

        }
        /// <summary>
        /// Deserializes the extracted SOAP envelope into Envelope. DTDs are prohibited and no
        /// resolver is set, so DOCTYPE declarations are rejected and no external resource is
        /// fetched. A null input makes StringReader throw ArgumentNullException, and an empty one
        /// makes Deserialize throw InvalidOperationException; neither is caught in this class.
        /// </summary>
        private async Task<Envelope> LeerRespuesta(string xmlExtraido)
        {
            XmlSerializer serializer = new XmlSerializer(typeof(Envelope));
            using (StringReader reader = new StringReader(xmlExtraido))
            using (XmlReader xmlReader = XmlReader.Create(reader, new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null }))
            {
                return (Envelope)serializer.Deserialize(xmlReader);
            }
        }
        /// <summary>
        /// Cuts the SOAP envelope out of a response that may be wrapped in MIME parts. It takes the
        /// text from the first '&lt;?xml' through the end of the first '&lt;/S:Envelope&gt;',
        /// finding both without regard to case. For 'headers&lt;?xml
        /// ...?&gt;&lt;S:Envelope&gt;...&lt;/S:Envelope&gt;--boundary' it returns the part from
        /// '&lt;?xml' to the closing tag. It returns null for blank input and an empty string when
        /// either marker is missing; an envelope closed with another prefix, or one with no
        /// declaration, counts as missing.
        /// </summary>
        private async Task<string> ExtraerXmlDeMime(string rawResponse)
        {
            if (string.IsNullOrWhiteSpace(rawResponse))
                return null;

            int startIndex = rawResponse.IndexOf("<?xml", StringComparison.OrdinalIgnoreCase);
            if (startIndex < 0)
                return "";

            int endIndex = rawResponse.IndexOf("</S:Envelope>", StringComparison.OrdinalIgnoreCase);
            if (endIndex < 0)
                return "";
            // The end index moves past the closing tag so that the tag is kept in the result. If
            // the closing tag came before the declaration, the length would be negative and
            // Substring would throw.
            endIndex += "</S:Envelope>".Length;

            return rawResponse.Substring(startIndex, endIndex - startIndex).Trim();
        }
        /// <summary>
        /// Signs the cadena original. Its ISO-8859-1 bytes are signed with RSA over SHA-256 using
        /// PKCS#1 v1.5 padding, and the signature is returned as Base64. Characters outside
        /// ISO-8859-1 are encoded as '?', so they are signed as '?'.
        /// </summary>
        private async Task<string> Sellar(string cadenaOriginal, string pem)
        {
            // Convertir la cadena a bytes en ISO-8859-1
            byte[] data = Encoding.GetEncoding("ISO-8859-1").GetBytes(cadenaOriginal);

            // Crear RSA con SHA256
            var rsa = await CargarRSADesdePEMString(pem); // tu clave del emisor
            var firma = rsa.SignData(data, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);

            // Convertir a Base64
            return Convert.ToBase64String(firma);
        }
        /// <summary>
        /// Reads the first PEM object from the text with BouncyCastle and converts it to a .NET
        /// RSA. A key-pair block gives its private half, which must be an RSA CRT key or the cast
        /// throws. A bare private-key block is converted directly. Any other object, or none, ends
        /// in the exception below.
        /// </summary>
        public async Task<RSA> CargarRSADesdePEMString(string pemString)
        {
            var reader = new Org.BouncyCastle.OpenSsl.PemReader(new StringReader(pemString));
            var obj = reader.ReadObject();

            if (obj is Org.BouncyCastle.Crypto.AsymmetricCipherKeyPair kp)
            {
                return Org.BouncyCastle.Security.DotNetUtilities.ToRSA(
                    (Org.BouncyCastle.Crypto.Parameters.RsaPrivateCrtKeyParameters)kp.Private);
            }
            else if (obj is Org.BouncyCastle.Crypto.Parameters.RsaPrivateCrtKeyParameters prv)
            {
                return Org.BouncyCastle.Security.DotNetUtilities.ToRSA(prv);
            }

            throw new Exception("El string PEM no contiene una PRIVATE KEY válida.");
        }
        /// <summary>
        /// Walks the invoice folders directly under empresa.PathRefere, oldest first, and registers
        /// their PDFs in VUC_DIGITALIZACION. Only folders whose names start with three integer
        /// parts separated by '_' are taken; those parts are read as year, month and day and used
        /// for ordering. Each folder must then have at least seven parts, read as MOD, TIPO,
        /// SUBTIPO and FACTURA, which is the layout CrearCarpetasFacturas writes.
        /// </summary>
        private async Task RecorrerCarpetas(MillenniumContext db, Empresa empresa)
        {
            var listaCarpetas = Directory.GetDirectories(empresa.PathRefere)
               .Select(dir => new DirectoryInfo(dir))
               .Where(d =>
               {
                   var partes = d.Name.Split('_');
                   return partes.Length >= 3 &&
                          int.TryParse(partes[0], out _) &&
                          int.TryParse(partes[1], out _) &&
                          int.TryParse(partes[2], out _);
               })
               .Select(d =>
               {
                   // The filter only checks that the parts are integers. A value such as month 13
                   // passes it, and then new DateTime throws ArgumentOutOfRangeException, which
                   // stops the scan.
                   var partes = d.Name.Split('_');
                   //año,mes,dia
                   var fecha = new DateTime(int.Parse(partes[0]), int.Parse(partes[1]), int.Parse(partes[2]));
                   return new { Info = d, Fecha = fecha };
               })
               .OrderBy(x => x.Fecha) // aquí los ordenas por fecha
               .ToList();

            foreach (var carpeta in listaCarpetas)
            {
                // The folder's own name, whatever the base path looks like.
                string carpetaTrabajo = carpeta.Info.Name;
                Carpeta datosCarpeta = new Carpeta();
                string[] partes = carpetaTrabajo.Split('_');
                // A folder with only the three date parts passes the filter but has no part 3, so
                // this read throws IndexOutOfRangeException. Parts beyond the seventh are ignored.
                datosCarpeta.Mod = partes[3];
                datosCarpeta.Tipo = partes[4];
                datosCarpeta.Subtipo = partes[5];
                datosCarpeta.Factura = partes[6];
                datosCarpeta.Fecha = carpeta.Fecha;
                // A folder is skipped whole, PDFs included, when FacturaProcesada reports its
                // invoice as processed.
                if (!await gloUnicoRefereService.FacturaProcesada(datosCarpeta.Mod, datosCarpeta.Tipo, datosCarpeta.Subtipo, datosCarpeta.Factura))
                {
                    // The existing rows for this invoice are loaded once per folder and serve as
                    // the duplicate list for its files.
                    List<VUC_DIGITALIZACION> DocumentosDigitales = await vucDigitalizacionService.GetallByModTipoSubtipoFactura(datosCarpeta.Mod, datosCarpeta.Tipo, datosCarpeta.Subtipo, datosCarpeta.Factura);
                    foreach (string archivo in Directory.GetFiles(carpeta.Info.FullName, "*.pdf", SearchOption.AllDirectories))
                    {
                        string hashArchivo = await ObtenerHash160(archivo);
                        // Duplicates are checked only within this invoice. The same file in two
                        // invoice folders is registered once per invoice, and files added earlier
                        // in this loop join the list, so copies inside one folder are registered
                        // once.
                        if (!DocumentosDigitales.Any(d => d.HASH == hashArchivo))
                        {
                            // The file name, extension included, is split on '-'. One part gives
                            // only the name, and three parts give type, pedimento and name. With
                            // two parts, the first is a pedimento when it is longer than three
                            // characters and a type code otherwise, so 'AB-f.pdf' sets documento
                            // 'AB' and '1234-f.pdf' sets pedimento '1234'. With four or more parts
                            // no case matches, all three values stay empty, and the row is still
                            // inserted.
                            var partesNombre = Path.GetFileName(archivo).Split('-');

                            var documento = "";
                            var pedimento = "";
                            var nombreArchivo = "";

                            switch (partesNombre.Length)
                            {

                                case 1:
                                    nombreArchivo = partesNombre.Length > 0 ? partesNombre[0] : string.Empty;
                                    break;

                                case 2:
                                    if (partesNombre[0].Length > 3)
                                    {
                                        pedimento = partesNombre.Length > 0 ? partesNombre[0] : string.Empty;
                                    }
                                    else
                                    {
                                        documento = partesNombre.Length > 0 ? partesNombre[0] : string.Empty;
                                    }
                                    nombreArchivo = partesNombre.Length > 1 ? partesNombre[1] : string.Empty;
                                    break;
                                case 3:

                                    documento = partesNombre.Length > 0 ? partesNombre[0] : string.Empty;
                                    pedimento = partesNombre.Length > 1 ? partesNombre[1] : string.Empty;
                                    nombreArchivo = partesNombre.Length > 2 ? partesNombre[2] : string.Empty;
                                    break;
                            }
                            // New rows start with ESTATUS R, keep the full path in RUTA_BINARIO
                            // and keep the extension in NOMBRE_ARCHIVO. Both date-and-time fields
                            // take the current moment.
                            VUC_DIGITALIZACION vuc_digitalizacion = new VUC_DIGITALIZACION
                            {
                                MOD = datosCarpeta.Mod,
                                TIPO = datosCarpeta.Tipo,
                                SUBTIPO = datosCarpeta.Subtipo,
                                FACTURA = datosCarpeta.Factura,
                                HASH = hashArchivo,
                                FECHA_MOD_SQLDATEHANDLE = DateTime.Now,
                                HORA_MOD_SQLDATEHANDLE = DateTime.Now,
                                ESTATUS = "R",
                                TIPO_DOCTO_VUCEM = documento,
                                PEDIMENTO = pedimento,
                                NOMBRE_ARCHIVO = nombreArchivo,
                                RUTA_BINARIO = archivo
                            };
                            await vucDigitalizacionService.AddAsync(vuc_digitalizacion);
                            DocumentosDigitales.Add(vuc_digitalizacion);
                        }

                    }
                }
            }
        }

        /// <summary>
        /// Builds a SQL Server connection string in which only the database name comes from the
        /// company; server, user and password come from the shared configuration. The caller owns
        /// the returned context and disposes it.
        /// </summary>
        private MillenniumContext ConectarBaseDatos(Configuracion config, Empresa empresa)
        {
            var connectionString =
            "Server=" + config.Servidor +
            ";Database=" + empresa.BaseDatos +
            ";User Id=" + config.Usuario +
            ";Password=" + config.Password +
            ";TrustServerCertificate=True;";

            return new MillenniumContext(connectionString);
        }
        /// <summary>
        /// Hashes the whole file with SHA-1, reading it as a stream. The 20 bytes become 40
        /// uppercase hex characters once the dashes that BitConverter puts between bytes are
        /// removed. FileShare.ReadWrite lets the file be read while another process has it open for
        /// writing. Both disk scans compare this value with stored hashes to find duplicates.
        /// </summary>
        public static async Task<string> ObtenerHash160(string rutaPdf)
        {
            using (var stream = new FileStream(rutaPdf, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            using (var sha1 = System.Security.Cryptography.SHA1.Create())
            {
                var bytes = sha1.ComputeHash(stream);
                return BitConverter.ToString(bytes).Replace("-", "").ToUpper();
            }
        }
        /// <summary>
        /// Leaves vucemDisponible false and all services null until RecorrerEmpresas assigns them.
        /// </summary>
        public Worker() { }
    }
}
