/*
 * Fills a FastReportProxy in a fixed order. It declares the tables, fields and a one-to-many
 * relation, closes the metadata, then adds rows. After that it loads the template, wires the two
 * callbacks, names the outputs and opens the preview. The template path is the first argument, or
 * Facturas.frx beside the executable when none is given.
 */
using System;
using System.IO;
using GalriVia;
using WL;

namespace GalriViaExample
{
    /// <summary>
    /// Does the WinDev program's part: data, template, EDI items, the two procedures through 001_WL's delegates,
    /// the tabular file and the export name, then the preview.
    /// </summary>
    class Program
    {
        /// <summary>
        /// Runs Main on a single-threaded apartment thread, which Windows Forms and COM windows
        /// opened from this thread require.
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            string frx = args.Length > 0 ? args[0] : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Facturas.frx");
            // A fixed name in the user's temp folder, so every run points at the same file.
            string tabular = Path.Combine(Path.GetTempPath(), "GalriViaTabular.xlsx");
            FastReportProxy reporte = new FastReportProxy();

            reporte.AddTable("Factura");
            reporte.AddField("Factura", "Folio", FastReportProxy.TYPE_INTEGER);
            reporte.AddField("Factura", "Cliente", FastReportProxy.TYPE_TEXT);
            reporte.AddField("Factura", "Fecha", FastReportProxy.TYPE_DATETIME);
            reporte.AddTable("Partida");
            reporte.AddField("Partida", "Folio", FastReportProxy.TYPE_INTEGER);
            reporte.AddField("Partida", "Producto", FastReportProxy.TYPE_TEXT);
            reporte.AddField("Partida", "Cantidad", FastReportProxy.TYPE_INTEGER);
            reporte.AddField("Partida", "Precio", FastReportProxy.TYPE_DECIMAL);
            // Links Factura to Partida on equal Folio: invoice 1001 gets its two items and invoice
            // 1002 gets one.
            reporte.AddRelation1M("FacturaPartida", "Factura", "Folio", "Partida", "Folio");
            // Closes the table and field definitions before any row is added.
            reporte.FinishMetadata();
            // The date is given as a 14-digit string rather than a DateTime.
            Factura(reporte, 1001, "Aceros del Norte", "20240115093000");
            // The price is passed as a double, though Precio is declared as a decimal field.
            Partida(reporte, 1001, "Lámina galvanizada", 12, 450.5);
            Partida(reporte, 1001, "Tornillo 3/8", 500, 1.25);
            Factura(reporte, 1002, "Textiles Galri", "20240203170000");
            Partida(reporte, 1002, "Hilo poliéster", 40, 88);

            reporte.LoadTemplate(frx);
            reporte.AddEDI("EDI-ADUANA", "Enviar a la aduana");
            reporte.AddEDI("EDI-CLIENTE", "Enviar al cliente");
            // Each CWLDelegate wrapper holds a lambda over an argument array, and GetDelegate
            // turns it into the delegate type the proxy expects. Here MenuSelected gets one string
            // and SendReport gets two, and both handlers only print what they receive.
            reporte.OnEDIClick = (MenuSelected)new CWLDelegate_void_MenuSelected_string
            {
                Procedure = p => Console.WriteLine("OnEDIClick(" + p[0] + ")")
            }.GetDelegate();
            reporte.OnSendReportClick = (SendReport)new CWLDelegate_void_SendReport_string_string
            {
                Procedure = p => Console.WriteLine("OnSendReportClick(" + p[0] + ", " + p[1] + ")")
            }.GetDelegate();
            reporte.SetTabularExportTemporaryFile(tabular);
            reporte.SetExportFileName("Facturas");
            // Tells the user where the tabular file will appear; the program writes nothing to
            // that path itself.
            Console.WriteLine("Tabular Excel (written when the preview opens): " + tabular);
            reporte.Preview();
        }

        /// <summary>
        /// Adds one row: RowCreate opens a row of the named table, the setters fill fields by name,
        /// and RowFinish ends the row. Partida below follows the same pattern.
        /// </summary>
        static void Factura(FastReportProxy r, int folio, string cliente, string fecha)
        {
            r.RowCreate("Factura");
            r.RowSetInteger("Folio", folio);
            r.RowSetString("Cliente", cliente);
            r.RowSetDateTime("Fecha", fecha);
            r.RowFinish();
        }

        static void Partida(FastReportProxy r, int folio, string producto, int cantidad, double precio)
        {
            r.RowCreate("Partida");
            r.RowSetInteger("Folio", folio);
            r.RowSetString("Producto", producto);
            r.RowSetInteger("Cantidad", cantidad);
            r.RowSetDecimal("Precio", precio);
            r.RowFinish();
        }
    }
}
