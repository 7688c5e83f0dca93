/*
 * Drives FastReportProxy's modal preview and designer windows. Reporte builds an invoice schema
 * joined to its line items by Folio, one invoice with two lines, the nested Plantilla template,
 * and an EDI entry. It also wires WinDev-style delegates that record each call in mLlamadas. Each
 * test opens a window through Conducir and reads or clicks toolbar items on the UI thread. It then
 * checks the recorded calls, the tabular xlsx file read back by LeerHoja from its raw XML, or the
 * number of formats restored.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Forms;
using GalriVia;
using WL;
using Xunit;

namespace GalriVia.Tests
{
    /// <summary>
    /// The preview and designer windows are modal: a driver thread finds the open form, acts on it through
    /// Invoke, then closes it. The tests share one class so the windows open one at a time.
    /// </summary>
    public class PreviewTests
    {
        /// <summary>
        /// Factura holds Folio and a date-formatted Fecha, with Partida nested inside it. Fecha's
        /// Date format is the only format the template sets.
        /// </summary>
        private const string Plantilla = @"<?xml version=""1.0"" encoding=""utf-8""?>
<Report>
  <ReportPage Name=""Page1"">
    <DataBand Name=""Factura"" Height=""18.9"" DataSource=""Factura"">
      <TextObject Name=""Folio"" Width=""75.6"" Height=""18.9"" Text=""[Factura.Folio]""/>
      <TextObject Name=""Fecha"" Left=""75.6"" Width=""113.4"" Height=""18.9"" Text=""[Factura.Fecha]"" Format=""Date"" Format.Format=""dd/MM/yyyy""/>
      <DataBand Name=""Partida"" Height=""18.9"" DataSource=""Partida"">
        <TextObject Name=""Producto"" Left=""37.8"" Width=""226.8"" Height=""18.9"" Text=""[Partida.Producto]""/>
        <TextObject Name=""Precio"" Left=""302.4"" Width=""94.5"" Height=""18.9"" Text=""[Partida.Precio]""/>
      </DataBand>
    </DataBand>
  </ReportPage>
</Report>";

        /// <summary>
        /// Holds what the delegate procedures received, in the order the menu items were clicked.
        /// Each test has its own list.
        /// </summary>
        private readonly List<string> mLlamadas = new List<string>();

        public PreviewTests()
        {
            // xunit runs a shadow copy of GalriVia.dll; its DllImport("xlsx") looks for libxlsx.so beside that copy.
            string copia = Path.Combine(Path.GetDirectoryName(typeof(FastReportProxy).Assembly.Location), "libxlsx.so");
            // The copy is made only when missing, because File.Copy throws if the destination
            // already exists.
            if (!File.Exists(copia)) { File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "libxlsx.so"), copia); }
        }

        private FastReportProxy Reporte(string tabular)
        {
            FastReportProxy r = new FastReportProxy();
            r.AddTable("Factura");
            r.AddField("Factura", "Folio", FastReportProxy.TYPE_INTEGER);
            r.AddField("Factura", "Fecha", FastReportProxy.TYPE_DATETIME);
            r.AddTable("Partida");
            r.AddField("Partida", "Folio", FastReportProxy.TYPE_INTEGER);
            r.AddField("Partida", "Producto", FastReportProxy.TYPE_TEXT);
            r.AddField("Partida", "Precio", FastReportProxy.TYPE_DECIMAL);
            // The Folio relation places both Partida rows (Folio 7) under invoice 7.
            r.AddRelation1M("FacturaPartida", "Factura", "Folio", "Partida", "Folio");
            r.FinishMetadata();
            Fila(r, "Factura", 7, "20240115093000", null, 0);
            Fila(r, "Partida", 7, null, "Lamina", 450.5);
            Fila(r, "Partida", 7, null, "Tornillo", 1.25);
            r.LoadTemplateString(Plantilla);
            // The first argument, "EDI1", is the value the EDI click later hands to the procedure.
            r.AddEDI("EDI1", "Aduana");
            // As a WinDev program does, through 001_WL's delegates: their procedures get GalriVia's arguments.
            r.OnEDIClick = (MenuSelected)new CWLDelegate_void_MenuSelected_string { Procedure = p => mLlamadas.Add("EDI " + p[0]) }.GetDelegate();
            r.OnSendReportClick = (SendReport)new CWLDelegate_void_SendReport_string_string
            {
                // The send procedure gets a file path and a name. It records the name, whether the
                // file exists at call time and its first five characters, for example
                // "Facturas.pdf True %PDF-".
                Procedure = p => mLlamadas.Add(p[1] + " " + File.Exists((string)p[0]) + " " + File.ReadAllText((string)p[0]).Substring(0, 5))
            }.GetDelegate();
            r.SetTabularExportTemporaryFile(tabular);
            // "Facturas" becomes the base of the sent file names, such as Facturas.pdf and
            // Facturas.fpx.
            r.SetExportFileName("Facturas");
            return r;
        }

        private static void Fila(FastReportProxy r, string tabla, int folio, string fecha, string producto, double precio)
        {
            r.RowCreate(tabla);
            r.RowSetInteger("Folio", folio);
            // Only Factura rows get a date, and only Partida rows get a product and price. Unset
            // columns stay blank.
            if (fecha != null) { r.RowSetDateTime("Fecha", fecha); }
            if (producto != null) { r.RowSetString("Producto", producto); r.RowSetDecimal("Precio", precio); }
            r.RowFinish();
        }

        /// <summary>Runs abrir (which shows a modal window) while a thread waits for listo, runs accion and closes the window.</summary>
        private static void Conducir(Action abrir, Func<Form, bool> listo, Action<Form> accion)
        {
            Exception error = null;
            Thread driver = new Thread(() =>
            {
                // The thread gives up after 30 seconds and reports a timeout through error.
                DateTime limite = DateTime.Now.AddSeconds(30);
                Form form = null;
                try
                {
                    // listo runs on the UI thread through Invoke, because controls may only be
                    // touched on their own thread. Until a form is found and ready, the loop
                    // sleeps 50 ms and searches again. The IsHandleCreated filter is needed
                    // because Invoke requires a window handle.
                    while (form == null || !(bool)form.Invoke(new Func<bool>(() => listo(form))))
                    {
                        if (DateTime.Now > limite) { throw new TimeoutException("The window didn't get ready"); }
                        Thread.Sleep(50);
                        form = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Visible && f.IsHandleCreated);
                    }
                    form.Invoke(new Action(() => accion(form)));
                }
                catch (Exception ex) { error = ex; }
                // The form is closed even after a failure, so the modal call in abrir returns and
                // Join can finish.
                if (form != null) { form.Invoke(new Action(form.Close)); }
            });
            // As a background thread, a stuck driver does not keep the process alive.
            driver.IsBackground = true;
            driver.Start();
            // abrir blocks the test thread until the driver closes the modal window.
            abrir();
            driver.Join();
            // The driver's exception is rethrown on the test thread so the test fails with it.
            if (error != null) { throw error; }
        }

        private static ToolStrip Strip(Form form)
        {
            // The toolbar is taken as the first ToolStrip among the children of the form's first
            // control.
            return (ToolStrip)form.Controls[0].Controls.Cast<Control>().First(c => c is ToolStrip);
        }

        private static string[] Textos(ToolStripItemCollection items)
        {
            return items.Cast<ToolStripItem>().Select(i => i.Text).ToArray();
        }

        private static ToolStripDropDownItem Menu(Form form, string texto)
        {
            return (ToolStripDropDownItem)Strip(form).Items.Cast<ToolStripItem>().First(i => i.Text == texto);
        }

        private static bool ConEnviar(Form form)
        {
            // The window counts as ready once the Enviar menu is on the toolbar.
            return Strip(form).Items.Cast<ToolStripItem>().Any(i => i.Text == "Enviar");
        }

        [Fact]
        public void Preview_AddsEdiAndEnviarMenus_AndTheirItemsCallTheProcedures()
        {
            string tabular = Path.GetTempFileName() + ".xlsx";
            FastReportProxy r = Reporte(tabular);
            string[] barra = null, guardar = null, enviar = null;
            Conducir(r.Preview, ConEnviar, form =>
            {
                barra = Textos(Strip(form).Items);
                guardar = Textos(Menu(form, "Save").DropDownItems);
                ToolStripDropDownItem menuEnviar = Menu(form, "Enviar");
                enviar = Textos(menuEnviar.DropDownItems);
                Menu(form, "EDI").DropDownItems[0].PerformClick();
                // The PDF item is found by a partial text match and the prepared-report item by
                // exact text. The clicks come after the EDI click, so the recorded calls follow
                // that order.
                menuEnviar.DropDownItems.Cast<ToolStripItem>().First(i => i.Text.Contains("PDF")).PerformClick();
                menuEnviar.DropDownItems.Cast<ToolStripItem>().First(i => i.Text == "Prepared report").PerformClick();
            });
            File.Delete(tabular);

            // The email button and the *Client exports are hidden; Enviar mirrors Save's visible items.
            Assert.Equal(new[] { "Save", "Enviar", "EDI" }, barra.Take(3));
            Assert.DoesNotContain("Email", barra);
            Assert.Equal("Tabular Excel", guardar[0]);
            Assert.DoesNotContain("FTP", guardar);
            Assert.Equal(guardar, enviar);
            Assert.Equal(new[] { "EDI EDI1", "Facturas.pdf True %PDF-", "Facturas.fpx True <?xml" }, mLlamadas);
        }

        [Fact]
        public void Preview_WritesTheTabularFile_NestedRowsRepeatTheirParent()
        {
            string tabular = Path.GetTempFileName() + ".xlsx";
            FastReportProxy r = Reporte(tabular);
            Conducir(r.Preview, ConEnviar, form => { });

            List<string[]> filas = LeerHoja(tabular);
            File.Delete(tabular);
            // The header row holds the column names in band order, each as a shared string.
            Assert.Equal(new[] { "s:Folio", "s:Fecha", "s:Producto", "s:Precio" }, filas[0]);
            // 2024-01-15 is serial day 45306.
            Assert.Equal(new[] { "n:7", "n:45306", "s:Lamina", "n:450.5" }, filas[1]);
            Assert.Equal(new[] { "n:7", "n:45306", "s:Tornillo", "n:1.25" }, filas[2]);
            // There are three rows: the header plus one per line item. The invoice's values repeat
            // on each nested row instead of getting a row of their own.
            Assert.Equal(3, filas.Count);
        }

        [Fact]
        public void Preview_TabularFile_ASiblingBandContinuesTheRowAtItsColumn_NumbersInvariant()
        {
            string tabular = Path.GetTempFileName() + ".xlsx";
            FastReportProxy r = new FastReportProxy();
            foreach (string tabla in new[] { "Factura", "Partida", "Pago" })
            {
                r.AddTable(tabla);
                r.AddField(tabla, "Folio", FastReportProxy.TYPE_INTEGER);
                r.AddField(tabla, "Fecha", FastReportProxy.TYPE_DATETIME);
                r.AddField(tabla, "Producto", FastReportProxy.TYPE_TEXT);
                r.AddField(tabla, "Precio", FastReportProxy.TYPE_DECIMAL);
            }
            r.AddRelation1M("FacturaPartida", "Factura", "Folio", "Partida", "Folio");
            r.AddRelation1M("FacturaPago", "Factura", "Folio", "Pago", "Folio");
            r.FinishMetadata();
            Fila(r, "Factura", 7, "20240115093000", null, 0);
            Fila(r, "Partida", 7, null, "Lamina", 450.5);
            Fila(r, "Pago", 7, null, "Efectivo", 100);
            Fila(r, "Pago", 7, null, "Tarjeta", 351.75);
            // The replace adds a Pago band as Partida's sibling inside Factura. Its Forma and
            // Importe columns follow Partida's in the sheet.
            r.LoadTemplateString(Plantilla.Replace("</DataBand>\n    </DataBand>", "</DataBand>\n      <DataBand Name=\"Pago\" DataSource=\"Pago\">" +
                "<TextObject Name=\"Forma\" Text=\"[Pago.Producto]\"/><TextObject Name=\"Importe\" Text=\"[Pago.Precio]\"/></DataBand>\n    </DataBand>"));
            r.SetTabularExportTemporaryFile(tabular);
            System.Globalization.CultureInfo cultura = Thread.CurrentThread.CurrentCulture;
            // es-ES writes decimals with a comma, so n:450.5 and n:351.75 show the sheet stores
            // numbers culture-invariant. The finally block restores the original culture.
            Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("es-ES");
            try { Conducir(r.Preview, ConEnviar, form => { }); }
            finally { Thread.CurrentThread.CurrentCulture = cultura; }

            List<string[]> filas = LeerHoja(tabular);
            File.Delete(tabular);
            Assert.Equal(new[] { "s:Folio", "s:Fecha", "s:Producto", "s:Precio", "s:Forma", "s:Importe" }, filas[0]);
            // Pago's first row goes on Partida's; its next one repeats the invoice, with Partida's columns blank.
            Assert.Equal(new[] { "n:7", "n:45306", "s:Lamina", "n:450.5", "s:Efectivo", "n:100" }, filas[1]);
            Assert.Equal(new[] { "n:7", "n:45306", "", "", "s:Tarjeta", "n:351.75" }, filas[2]);
            Assert.Equal(3, filas.Count);
        }

        [Fact]
        public void Preview_AgainAndAfterAccumulate_AddsEachMenuOnce()
        {
            // null gives no tabular file for these previews.
            FastReportProxy r = Reporte(null);
            Action mirar = () =>
            {
                int vistas = 0;
                string[] barra = null;
                // The window is read a while after Enviar shows, so a second toolbar change would be seen.
                Conducir(r.Preview, form => ConEnviar(form) && ++vistas > 10, form => { barra = Textos(Strip(form).Items); });
                Assert.Equal(new[] { "Save", "Enviar", "EDI" }, barra.Take(3));
                Assert.Single(barra, "Enviar");
                Assert.Single(barra, "EDI");
            };
            // The report is previewed once, again, and again after Accumulate(false). Each later
            // view must still show Enviar and EDI exactly once.
            Conducir(r.Preview, ConEnviar, form => { });
            mirar();
            r.Accumulate(false);
            mirar();
        }

        /// <summary>The first sheet's rows, each cell as "s:text" or "n:number", a blank cell (not written) as "".</summary>
        private static List<string[]> LeerHoja(string xlsx)
        {
            string hoja, textos;
            using (ZipArchive zip = new ZipArchive(File.OpenRead(xlsx)))
            {
                // Only the first sheet and the shared-string table are read, both as raw XML.
                hoja = new StreamReader(zip.GetEntry("xl/worksheets/sheet1.xml").Open()).ReadToEnd();
                textos = new StreamReader(zip.GetEntry("xl/sharedStrings.xml").Open()).ReadToEnd();
            }
            // Shared strings are kept in file order, so a cell's numeric index selects its text.
            string[] compartidos = Regex.Matches(textos, "<t[^>]*>(.*?)</t>").Cast<Match>().Select(m => m.Groups[1].Value).ToArray();
            return Regex.Matches(hoja, "<row[^>]*>(.*?)</row>").Cast<Match>().Select(row =>
            {
                List<string> celdas = new List<string>();
                // The pattern takes only single-letter column references, so it covers columns A
                // to Z.
                foreach (Match c in Regex.Matches(row.Groups[1].Value, "<c r=\"([A-Z])\\d+\"([^>]*)>(?:<v>(.*?)</v>)?</c>"))
                {
                    // Skipped columns are padded with "", so each position matches its column
                    // letter. A row with cells A, B, E and F gets blanks for C and D.
                    while (celdas.Count < c.Groups[1].Value[0] - 'A') { celdas.Add(""); }
                    // t="s" marks a shared-string index. Any other cell keeps its raw value as a
                    // number.
                    celdas.Add(c.Groups[2].Value.Contains("t=\"s\"") ? "s:" + compartidos[int.Parse(c.Groups[3].Value)] : "n:" + c.Groups[3].Value);
                }
                return celdas.ToArray();
            }).ToList();
        }

        [Fact]
        public void Design_RestoresTheFormats_AndShowsTheReportObjects()
        {
            FastReportProxy r = Reporte(null);
            string[] nodos = null;
            // The designer window is recognised by its title, and its first control is the tree of
            // report objects.
            Conducir(r.Design, f => f.Text.StartsWith("Designer"), form => { nodos = Nodos(((TreeView)form.Controls[0]).Nodes).ToArray(); });
            // Opening the designer also restores formats: 1 here, Fecha's Date, which is the only
            // format in the template.
            Assert.Equal(1, r.GetTotalRestored());
            Assert.Equal(new[] { "Page1 (ReportPage)", "Factura (DataBand)", "Folio (TextObject)", "Fecha (TextObject)",
                "Partida (DataBand)", "Producto (TextObject)", "Precio (TextObject)" }, nodos);
        }

        private static IEnumerable<string> Nodos(TreeNodeCollection nodos)
        {
            // The walk is depth-first, each node followed by its children, so bands list the
            // objects they contain.
            return nodos.Cast<TreeNode>().SelectMany(n => new[] { n.Text }.Concat(Nodos(n.Nodes)));
        }
    }
}
