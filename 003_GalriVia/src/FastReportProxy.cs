/*
 * Wraps one FastReport report and one DataSet so a caller can describe tables, columns and
 * relations, fill rows one at a time, load a template, and then design, preview, accumulate or
 * export the result. The expected order is: build the metadata, then FinishMetadata registers
 * every table and relation with the report; fill rows through RowCreate, the RowSet methods and
 * RowFinish; then load a template. Loading a template captures the TextObject formats into
 * mFormats, and RestoreFormat writes them back before design, preview, accumulation and PDF
 * export. During preview a worker thread waits for the preview toolbar and then, on the UI thread,
 * adds EDI, tabular Excel and send menus, whose clicks reach the caller through OnEDIClick and
 * OnSendReportClick. Close resets the per-report state so the same instance can load another
 * report.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using System.Data;
using System.Threading;
using FastReport;
using FastReport.Utils;
using System.Windows.Forms;
using DevComponents = FastReport.DevComponents;

namespace GalriVia
{
    public class FastReportProxy
    {
        /// <summary>
        /// Type codes accepted by AddField: they give string, DateTime, int and double columns, and
        /// any other code gives a string column.
        /// </summary>
        public const int TYPE_TEXT = 0;
        public const int TYPE_DATETIME = 1;
        public const int TYPE_INTEGER = 2;
        public const int TYPE_DECIMAL = 3;

        //meta data
        private DataSet mDataSet;
        /// <summary>
        /// The report every public method acts on; it is created once in the constructor, and Close
        /// clears it rather than replacing it.
        /// </summary>
        private Report mReport;
        /// <summary>
        /// Table that the open row will be added to; RowCreate sets it and RowFinish uses it.
        /// </summary>
        private DataTable mCurrentTable;
        /// <summary>
        /// Row being filled between RowCreate and RowFinish; a non-null value means a row is open,
        /// and the RowSet methods return false while it is null.
        /// </summary>
        private DataRow mCurrentRow;
        /// <summary>
        /// True once the report holds prepared pages, from LoadPrepared or Accumulate; Preview then
        /// shows those pages instead of running the report again.
        /// </summary>
        private bool mPrepared;

        //formatos
        private Dictionary<string, FastReport.Format.FormatBase> mFormats = new Dictionary<string, FastReport.Format.FormatBase>() { };
        //EDI
        private List<EDIReport> mEDI = new List<EDIReport>();

        /// <summary>
        /// Receives the Name of the clicked EDI item, which is the id given to AddEDI. btn_Click
        /// invokes it directly, so a handler is needed whenever AddEDI has been used.
        /// </summary>
        public MenuSelected OnEDIClick;
        /// <summary>
        /// Receives the path of the exported temporary file and the display name (export name plus
        /// extension) after a send sub-item produces a file.
        /// </summary>
        public SendReport OnSendReportClick;

        /// <summary>
        /// Builds a spreadsheet from band data: SaveFormat declares every report object to it, and
        /// while the report runs each band's AfterData hands it the band just filled.
        /// </summary>
        private TabularExport mTabularExport;
        /// <summary>
        /// Path the tabular export writes to during preview; while it is null no tabular export is
        /// set up and no Tabular Excel item is added. Close deletes the file and resets the path.
        /// </summary>
        private string mTabularExportTemporaryFile;

        /// <summary>
        /// Maps a picture object's name to its original DataColumn. po_AfterPrint blanks
        /// DataColumn, so po_BeforePrint needs this map to find the column again for the next row.
        /// </summary>
        private Dictionary<string, string> mPictureColumns = new Dictionary<string, string>();
        /// <summary>
        /// Picture objects whose print events are hooked; the list keeps each one from being hooked
        /// twice and lets Close unhook them all.
        /// </summary>
        private List<PictureObject> mPictureObjects = new List<PictureObject>();

        private string mFtpServer;
        private string mFtpUser;
        private string mFtpPassword;

        /// <summary>
        /// Base name for files produced by the send menu; btnEnviar_Click uses "Reporte" when it is
        /// empty.
        /// </summary>
        private string mReportExportName;

        /// <summary>
        /// Number of TextObjects whose format the last RestoreFormat run put back; GetTotalRestored
        /// reads it.
        /// </summary>
        private int mTotalRestored;

        public FastReportProxy()
        {
            // Only the containers are created here; settings come from the Configure and Set
            // methods.
            mDataSet = new DataSet();
            mReport = new Report();
            mTabularExport = new TabularExport();
        }
        public void FileName(string fileName)
        {
            // Only sets the file name on the current report, the same as NewReport; nothing is
            // loaded.
            mReport.FileName = fileName;
        }

        public void AddEDI(string id, string name)
        {
            // Each entry becomes a sub-item of the EDI toolbar menu built in UpdateUI, with the id
            // as the item Name. Duplicates are not checked, and Close keeps the list.
            EDIReport edi = new EDIReport();
            edi.Id = id;
            edi.Text = name;
            mEDI.Add(edi);
        }
        /*
         Se invoca con el locale deseado: es-CD, it, ...
         */
        public static void LoadLocale(string locale)
        {
            // Loads into FastReport's static resources, so the locale applies to every report in
            // the process, not only this instance.
            Res.LoadLocale(locale);
        }
        /*
         Configura el reporte
         */
        public void Configure()
        {
            // These restrictions are static configuration and affect every designer opened in the
            // process: the user can't create a new report, load another file or see recent files,
            // so the designer stays on the report loaded here.
            FastReport.Utils.Config.DesignerSettings.Restrictions.DontCreateReport = true;
            FastReport.Utils.Config.DesignerSettings.Restrictions.DontShowRecentFiles = true;
            FastReport.Utils.Config.DesignerSettings.Restrictions.DontLoadReport = true;
        }

        public void SetEmailSettings(bool allowUI, bool useSSL, bool useMAPI, string server, int port, string username, string password)
        {
            // These are static FastReport email settings shared by every report in the process,
            // not per instance.
            FastReport.Utils.Config.EmailSettings.AllowUI = allowUI;
            FastReport.Utils.Config.EmailSettings.EnableSSL = useSSL;
            FastReport.Utils.Config.EmailSettings.UseMAPI = useMAPI;
            FastReport.Utils.Config.EmailSettings.Host = server;
            FastReport.Utils.Config.EmailSettings.Port = port;
            FastReport.Utils.Config.EmailSettings.UserName = username;
            FastReport.Utils.Config.EmailSettings.Password = password;
        }

        public void SetFtpSettings(string server, string user, string password)
        {
            mFtpServer = server;
            mFtpUser = user;
            mFtpPassword = password;
        }

        public void SetExportFileName(string name)
        {
            mReportExportName = name;
        }

        /*
         Configura el info de email
         */
        public void SetEmailData(string senderName, string senderAddress, string message)
        {
            // Also written to the static email configuration: the sender name, the sender address
            // and the message template.
            FastReport.Utils.Config.EmailSettings.Name = senderName;
            FastReport.Utils.Config.EmailSettings.Address = senderAddress;
            FastReport.Utils.Config.EmailSettings.MessageTemplate = message;
        }

        /*
         Leemos el meta data
         */
        public void MetaLoad(string fileName)
        {
            // ReadSchema builds tables, columns and relations from the schema inside the file and
            // loads any rows it holds. If the schema names a table that is already in the set,
            // ReadXml throws, so MetaClear should come first when reloading.
            mDataSet.ReadXml(fileName, XmlReadMode.ReadSchema);
        }

        /*
         limpiamos el dataset
         */
        public void MetaClear()
        {
            // Rows are cleared and relations removed before the tables. A table that still takes
            // part in a relation's foreign key cannot be removed, so Reset drops those first.
            mDataSet.Clear();
            mDataSet.Relations.Clear();
            mDataSet.Reset();
        }

        /*
         Llevamos el control de los datos
         */
        public void DataClear() {
            // Removes only the rows. Tables, columns, relations and what FinishMetadata registered
            // all stay, so the same metadata can be filled again.
            mDataSet.Clear();
        }

        /*
         crea la tabla
         */
        public void AddTable(string name)
        {
            // Tables.Add throws when a table with this name already exists.
            DataTable tbl = new DataTable(name);
            mDataSet.Tables.Add(tbl);
        }
        /*
         Agrega la columna a la tabla
         */
        public bool AddField(string tblName, string name, int type)
        {
            // string is the default, so an unknown type code still produces a text column.
            Type tipo = typeof(string);
            switch (type)
            {
            case TYPE_TEXT: { tipo = typeof(string); break; }
            case TYPE_DATETIME: { tipo = typeof(DateTime); break; }
            case TYPE_INTEGER: { tipo = typeof(int); break; }
            case TYPE_DECIMAL: { tipo = typeof(double); break; }
            }
            // A missing table returns false. A duplicate column name makes Columns.Add throw
            // instead, and Columns.Add returns the new column on success, so the result is true.
            if (!mDataSet.Tables.Contains(tblName)) { return false; }
            return mDataSet.Tables[tblName].Columns.Add(name, tipo) != null;
        }
        /*
         crea la relacion 1 master -- muchos details
         */
        public bool AddRelation1M(string name, string tbl1, string col1, string tbl2, string col2)
        {
            // These checks return false where Relations.Add would throw for a missing table or
            // column. This overload of Add also creates a unique constraint on the master column
            // and a foreign key on the detail column. Master values must then be unique, and a
            // detail row whose key matches no master row makes the Rows.Add in RowFinish throw.
            if (!mDataSet.Tables.Contains(tbl1)) { return false; }
            if (!mDataSet.Tables.Contains(tbl2)) { return false; }
            DataTable tblM = mDataSet.Tables[tbl1];
            DataTable tblD = mDataSet.Tables[tbl2];
            if (!tblM.Columns.Contains(col1)) { return false; }
            if (!tblD.Columns.Contains(col2)) { return false; }
            return mDataSet.Relations.Add(name, tblM.Columns[col1], tblD.Columns[col2]) != null;
        }
        /*
         crea la relacion 1 master -- muchos details
         */
        public bool AddRelation1M_2(string name, string tbl1, string col1, string col12, string tbl2, string col2, string col22)
        {
            // Same checks and constraints as AddRelation1M, for a two-column key; the columns pair
            // by position (col1 with col2, col12 with col22), and each pair must have matching
            // types.
            if (!mDataSet.Tables.Contains(tbl1)) { return false; }
            if (!mDataSet.Tables.Contains(tbl2)) { return false; }
            DataTable tblM = mDataSet.Tables[tbl1];
            DataTable tblD = mDataSet.Tables[tbl2];
            if (!tblM.Columns.Contains(col1)) { return false; }
            if (!tblD.Columns.Contains(col2)) { return false; }
            if (!tblM.Columns.Contains(col12)) { return false; }
            if (!tblD.Columns.Contains(col22)) { return false; }
            DataColumn[] colsM = { tblM.Columns[col1], tblM.Columns[col12] };
            DataColumn[] colsD = { tblD.Columns[col2], tblD.Columns[col22] };
            return mDataSet.Relations.Add(name, colsM, colsD) != null;
        }
        /*
         crea la relacion 1 master -- muchos details
         */
        public bool AddRelation1M_3(string name, string tbl1, string col1, string col12, string col13, string tbl2, string col2, string col22, string col23)
        {
            // Three-column version of the same checks; the columns pair by position, as col1–col2,
            // col12–col22 and col13–col23.
            if (!mDataSet.Tables.Contains(tbl1)) { return false; }
            if (!mDataSet.Tables.Contains(tbl2)) { return false; }
            DataTable tblM = mDataSet.Tables[tbl1];
            DataTable tblD = mDataSet.Tables[tbl2];
            if (!tblM.Columns.Contains(col1)) { return false; }
            if (!tblD.Columns.Contains(col2)) { return false; }
            if (!tblM.Columns.Contains(col12)) { return false; }
            if (!tblD.Columns.Contains(col22)) { return false; }
            if (!tblM.Columns.Contains(col13)) { return false; }
            if (!tblD.Columns.Contains(col23)) { return false; }
            DataColumn[] colsM = { tblM.Columns[col1], tblM.Columns[col12], tblM.Columns[col13] };
            DataColumn[] colsD = { tblD.Columns[col2], tblD.Columns[col22], tblD.Columns[col23] };
            return mDataSet.Relations.Add(name, colsM, colsD) != null;
        }
        /*
         crea la relacion 1 master -- muchos details
         */
        public bool AddRelation1M_4(string name,
            string tbl1, string col1, string col12, string col13, string col14,
            string tbl2, string col2, string col22, string col23, string col24)
        {
            // Four-column version; the columns pair by position in the same way, and every name is
            // checked before any DataColumn is looked up.
            if (!mDataSet.Tables.Contains(tbl1)) { return false; }
            if (!mDataSet.Tables.Contains(tbl2)) { return false; }
            DataTable tblM = mDataSet.Tables[tbl1];
            DataTable tblD = mDataSet.Tables[tbl2];
            if (!tblM.Columns.Contains(col1)) { return false; }
            if (!tblD.Columns.Contains(col2)) { return false; }
            if (!tblM.Columns.Contains(col12)) { return false; }
            if (!tblD.Columns.Contains(col22)) { return false; }
            if (!tblM.Columns.Contains(col13)) { return false; }
            if (!tblD.Columns.Contains(col23)) { return false; }
            if (!tblM.Columns.Contains(col14)) { return false; }
            if (!tblD.Columns.Contains(col24)) { return false; }
            DataColumn[] colsM = { tblM.Columns[col1], tblM.Columns[col12], tblM.Columns[col13], tblM.Columns[col14] };
            DataColumn[] colsD = { tblD.Columns[col2], tblD.Columns[col22], tblD.Columns[col23], tblD.Columns[col24] };
            return mDataSet.Relations.Add(name, colsM, colsD) != null;
        }
        /*
         Define el fin del meta data
         */
        public void FinishMetadata()
        {
            // Each table is registered under its own name and its data source is enabled so the
            // report can use it. Call this after every table and relation exists, because later
            // additions are not registered.
            for (int i = 0; i < mDataSet.Tables.Count; i++)
            {
                DataTable tbl = mDataSet.Tables[i];
                mReport.RegisterData(tbl, tbl.TableName);
                mReport.GetDataSource(tbl.TableName).Enabled = true;
            }
            // Relations are registered in a second loop after all tables, because a relation
            // refers to tables that are already registered.
            for (int i = 0; i < mDataSet.Relations.Count; i++)
            {
                DataRelation rel = mDataSet.Relations[i];
                mReport.RegisterData(rel, rel.RelationName);
            }
            // Runs after every table and relation has been registered.
            mReport.Dictionary.UpdateRelations();
        }

        /*
         Crea una fila para llenar
         */
        public bool RowCreate(string tblName)
        {
            // Only one row can be open at a time: a second RowCreate before RowFinish returns
            // false and leaves the first row as it was.
            if (mCurrentRow != null) { return false; }
            if (!mDataSet.Tables.Contains(tblName)) { return false; }
            mCurrentTable = mDataSet.Tables[tblName];
            // NewRow gives a detached row with the column defaults; the table does not contain it
            // until RowFinish.
            mCurrentRow = mCurrentTable.NewRow();
            return true;
        }
        /*
         Pone un string en la columna
         */
        public bool RowSetString(string colName, string val)
        {
            if (mCurrentRow == null) { return false; }
            // A null string is stored as DBNull. A column name missing from the table makes the
            // DataRow indexer throw, which holds for every RowSet method.
            if (val == null) { mCurrentRow[colName] = DBNull.Value; }
            else { mCurrentRow[colName] = val; }
            return true;
        }
        /*
         Pone un fecha-hora en la columna
         */
        public bool RowSetDateTime(string colName, string val)
        {
            if (mCurrentRow == null) { return false; }
            // The value must use the pattern yyyyMMddHHmmss. Text past 14 characters is cut off,
            // so a 17-character value keeps only its first 14. Shorter or malformed text fails to
            // parse, the catch stores DBNull, and the method still returns true.
            if (val != null && val.Length > 14) { val = val.Substring(0, 14); }
            try
            {
                if (val == null) { mCurrentRow[colName] = DBNull.Value; }
                else { mCurrentRow[colName] = DateTime.ParseExact(val, "yyyyMMddHHmmss", System.Globalization.CultureInfo.InvariantCulture); }
            }
            catch
            {
                mCurrentRow[colName] = DBNull.Value;
            }
            return true;
        }
        /*
         Pone un entero en la columna
         */
        public bool RowSetInteger(string colName, int val)
        {
            // Returns false without storing anything when no row is open.
            if (mCurrentRow == null) { return false; }
            mCurrentRow[colName] = val;
            return true;
        }
        /*
         Pone un decimal en la columna
         */
        public bool RowSetDecimal(string colName, double val)
        {
            // The double is stored as given; conversion to the column type is left to the DataRow
            // indexer.
            if (mCurrentRow == null) { return false; }
            mCurrentRow[colName] = val;
            return true;
        }
        /*
         Pone un nulo en la columna
         */
        public bool RowSetNull(string colName)
        {
            // Explicit null for any column type; the RowSet methods for strings and dates store
            // the same DBNull for null or bad input.
            if (mCurrentRow == null) { return false; }
            mCurrentRow[colName] = DBNull.Value;
            return true;
        }
        /*
         Agrega la fila a la tabla correspondiente
         */
        public bool RowFinish()
        {
            // mCurrentRow is cleared only after Rows.Add succeeds. If Add throws, for example on a
            // relation constraint, the row stays open and RowCreate keeps returning false until a
            // later RowFinish succeeds.
            if (mCurrentRow == null || mCurrentTable == null) { return false; }
            mCurrentTable.Rows.Add(mCurrentRow);
            mCurrentRow = null;
            return true;
        }

        /*
         Carga el reporte
         */
        public void LoadTemplate(string tplFile)
        {
            // After loading, SaveFormat captures formats from the report objects and declares them
            // to the tabular export. Then SaveXmlFormat reads the same file as XML and adds
            // formats only for names that are still missing, so formats taken from the objects
            // win.
            mReport.Load(tplFile);
            SaveFormat();

            SaveXmlFormat(tplFile);
        }
        public void LoadTemplateString(string content)
        {
            // Same two-step capture as LoadTemplate, with the XML read from the string itself
            // instead of a file.
            mReport.LoadFromString(content);
            SaveFormat();

            SaveXmlMemFormat(content);
        }
        public void LoadPrepared(string prepFile)
        {
            // Formats are captured from the loaded pages' report, and mPrepared makes Preview show
            // these pages instead of running the report.
            mReport.LoadPrepared(prepFile);
            SaveFormat();
            mPrepared = true;
        }
        public void NewReport(string fileName)
        {
            // Sets only the file name: the current report, data and saved formats are kept.
            mReport.FileName = fileName;
        }
        /*
         Diseña el reporte
         */
        public void Design()
        {
            // Formats are put back before the designer opens, so text objects keep their saved
            // formats while being edited.
            RestoreFormat();
            mReport.Design(true);
        }
        /*
         Previsulaiza el reporte
         */
        public void Preview()
        {
            RestoreFormat();
            // The tabular export is wired before the report runs, so that each band's AfterData
            // writes a row while pages are built.
            if (mTabularExportTemporaryFile != null)
            {
                SetupTabularExport();
            }
            if (mPrepared)
            {
                // ShowPrepared doesn't run the report, so FinishReport doesn't fire: its handlers run here.
                if (mTabularExportTemporaryFile != null) { FinishTabularExport(); }
                // Starts the toolbar thread before ShowPrepared; with prepared pages the tabular
                // export has already been ended on the line above, because no bands run.
                mReport_FinishReport(mReport, EventArgs.Empty);
                // The true argument shows the preview modally; the thread started above polls
                // until this preview form is visible.
                mReport.ShowPrepared(true);
            }
            else
            {
                // Two passes let values such as the total page count be known when the final pages
                // are built. The handler removes itself after one run, so each Preview subscribes
                // again.
                mReport.DoublePass = true;
                mReport.FinishReport += mReport_FinishReport;
                mReport.Show(true);
            }
        }
        /*
         Acumula las paginas del reporte al previso (no activa Preview todavia)
         */
        public void Accumulate(bool accumulate)
        {
            // With true, the new pages are appended to those already prepared; with false,
            // preparation starts over. Setting mPrepared makes Preview show the result without
            // running the report again.
            RestoreFormat();
            mReport.Prepare(accumulate);
            mPrepared = true;
        }
        /*
         Exporta a pdf
         */
        public void ExportPdf(string filename)
        {
            // Formats are restored first so the PDF shows them; ShowProgress false keeps the
            // export from opening a progress window.
            RestoreFormat();
            FastReport.Export.Pdf.PDFExport export = new FastReport.Export.Pdf.PDFExport();
            export.ShowProgress = false;
            export.Export(mReport, filename);
        }
        /*
         Guarda en formato prepared
         */
        public void ExportPrepared(string filename)
        {
            // Saves the current prepared pages as they are; no formats are restored first.
            mReport.SavePrepared(filename);
        }
        /*
         Cuando se pide enviar el reporte
         */
        void btnEnviar_Click(object sender, EventArgs e)
        {
            // GetTempFileName gives a unique path ending in .tmp. With export name "Ventas" and
            // the tabular item, file becomes "<temp>.tmp.Ventas.xlsx" and the name passed on
            // becomes "Ventas.xlsx".
            if (string.IsNullOrEmpty(mReportExportName)) { mReportExportName = "Reporte"; }
            string file = System.IO.Path.GetTempFileName();
            // Only the name is kept: the empty file GetTempFileName made is deleted.
            File.Delete(file);
            file = file + "." + mReportExportName + ".";
            string nombre = mReportExportName + ".";
            string ext = "";
            // Tag picks the export: "tabular", null for the preview's own prepared format, or an
            // ObjectInfo naming an export class. The check compares references, and it matches
            // because it uses the same literal as the Tag set in UpdateUI and identical literals
            // are one interned string.
            if ((sender as DevComponents.DotNetBar.ButtonItem).Tag == (object)"tabular")
            {
                ext = "xlsx";
                file = file + "xlsx";
                try
                {
                    ExportTabular(file);
                }
                catch (Exception ex)
                {
                    System.Windows.Forms.MessageBox.Show(ex.Message);
                    return;
                }
            }
            // A null Tag saves the preview's pages in the prepared .fpx format.
            if ((sender as DevComponents.DotNetBar.ButtonItem).Tag == null)
            {
                ext = "fpx";
                file = file + "fpx";
                try { mReport.Preview.Save(file); }
                catch (Exception ex)
                {
                    System.Windows.Forms.MessageBox.Show(ex.Message);
                    return;
                }
            }
            // The export class is created by reflection from ObjectInfo. CurPage passes the page
            // shown in the preview to exports limited to the current page, and AllowOpenAfter
            // false keeps the new file from being opened.
            ObjectInfo info = (sender as DevComponents.DotNetBar.ButtonItem).Tag as ObjectInfo;
            if (info != null)
            {
                FastReport.Export.ExportBase exp = Activator.CreateInstance(info.Object) as FastReport.Export.ExportBase;
                exp.CurPage = this.mReport.Preview.PageNo;
                exp.AllowOpenAfter = false;
                exp.ShowProgress = true;

                try
                {
                    // The extension is the lower-cased second comma-separated part of the item
                    // text. "richtext", "text" and "image" become rtf, txt and jpg, and any other
                    // part is used as is, so text "X,Pdf" gives pdf. Text without a comma throws,
                    // and the catch reports it.
                    ext = info.Text.Split(',')[1].ToLower();
                    if (ext == "richtext") { ext = "rtf"; }
                    if (ext == "text") { ext = "txt"; }
                    if (ext == "image") { ext = "jpg"; }
                    file = file + ext;
                    exp.Export(this.mReport.Preview.Report, file);
                }
                catch (Exception ex)
                {
                    System.Windows.Forms.MessageBox.Show(ex.Message);
                    return;
                }
            }
            // The callback runs only when the export produced a file; each failing branch above
            // shows its message and returns first. This method doesn't delete the temporary file.
            if (System.IO.File.Exists(file))
            {
                nombre = nombre + ext;
                OnSendReportClick(file, nombre);
            }
        }
        /*
         Agrega el boton para el envio de los reportes
         */
        private void AgregarBotonEnviar(DevComponents.DotNetBar.SubItemsCollection toolbarItems, DevComponents.DotNetBar.ButtonItem btnSave, DevComponents.DotNetBar.ButtonItem btnSend)
        {
            // Builds a "Enviar" dropdown placed right after Save. It copies the text, tag, tooltip
            // and image of each visible Save sub-item but sends their clicks to btnEnviar_Click,
            // with Tag telling that handler which export to run.
            int index = toolbarItems.IndexOf(btnSave);
            DevComponents.DotNetBar.ButtonItem mainItem = new DevComponents.DotNetBar.ButtonItem();
            mainItem.Text = "Enviar";
            mainItem.Tooltip = "Enviar por EDI";
            mainItem.AutoExpandOnClick = true;
            // The icon is copied from the email button that UpdateUI hides.
            mainItem.Image = (System.Drawing.Image)btnSend.Image.Clone();
            foreach (DevComponents.DotNetBar.ButtonItem item in btnSave.SubItems)
            {
                // Items hidden in UpdateUI, such as the Client exports, get no send copy.
                if (item.Visible)
                {
                    DevComponents.DotNetBar.ButtonItem subitem = new DevComponents.DotNetBar.ButtonItem();
                    subitem.Text = item.Text;
                    subitem.Tag = item.Tag;
                    subitem.Tooltip = item.Tooltip;
                    subitem.Image = item.Image;
                    subitem.Click += new System.EventHandler(btnEnviar_Click);
                    mainItem.SubItems.Add(subitem);
                }
            }
            toolbarItems.Insert(index + 1, mainItem);
        }
        /*
         Esto ocurre cuando se termina de generar el reporte
         */
        private void mReport_FinishReport(object sender, EventArgs e)
        {
            // Each Preview subscribes again, so the handler serves one run only.
            mReport.FinishReport -= mReport_FinishReport;
            // The preview isn't on screen yet when this handler runs (on the prepared path it is
            // called before ShowPrepared), so a worker thread waits for it.
            Thread th = new Thread(() => { this.ChangeUI(); });
            th.Start();
        }
        private void ChangeUI()
        {
            try
            {
                // Polls every 10 ms until the preview, its toolbar and a visible parent form exist
                // and the toolbar holds an item named btnSave. There is no timeout, so the loop
                // ends only then or on an exception, which is swallowed.
                bool toolbarReady = false;
                while (!toolbarReady)
                {
                    Thread.Sleep(10);
                    if (mReport.Preview != null && mReport.Preview.ToolBar != null && mReport.Preview.ParentForm.Visible)
                    {
                        System.Console.WriteLine(mReport.Preview.ParentForm.Visible);
                        foreach (DevComponents.DotNetBar.BaseItem item in mReport.Preview.ToolBar.Items)
                        {
                            if (item != null && item.Name == "btnSave")
                            {
                                toolbarReady = true;
                                break;
                            }
                        }
                    }
                }
                // Invoke runs UpdateUI on the preview's UI thread, where the toolbar items can be
                // changed.
                mReport.Preview.Invoke(new ThreadStart(this.UpdateUI));
            }
            catch (Exception)
            {
            }
        }
        private void UpdateUI()
        {
            try
            {
                // The Save and Email buttons are found by their Name among the toolbar's button
                // items.
                DevComponents.DotNetBar.SubItemsCollection controls = mReport.Preview.ToolBar.Items;
                DevComponents.DotNetBar.ButtonItem btnsave = null;
                DevComponents.DotNetBar.ButtonItem btnemail = null;
                int max = -1;
                foreach (object o in controls)
                {
                    DevComponents.DotNetBar.ButtonItem btn = o as DevComponents.DotNetBar.ButtonItem;
                    if (btn != null)
                    {
                        if (btn.Name == "btnSave") { btnsave = btn; }
                        else if (btn.Name == "btnEmail") { btnemail = btn; }
                        int index = controls.IndexOf(btn);
                        if (index > max) { max = index; }
                    }
                }
                // The email button is hidden; the send dropdown built below replaces it and reuses
                // its icon.
                btnemail.Visible = false;
                // EDI report send
                if (mEDI.Count > 0)
                {

                    // The EDI menu is inserted right after Save, with one sub-item per AddEDI
                    // entry, in the order they were added.
                    DevComponents.DotNetBar.ButtonItem mainItem = new DevComponents.DotNetBar.ButtonItem("EDI", "EDI");
                    mainItem.AutoExpandMenuItem = true;
                    mainItem.AutoExpandOnClick = true;
                    for (int i = 0; i < mEDI.Count; ++i)
                    {
                        DevComponents.DotNetBar.ButtonItem item = new DevComponents.DotNetBar.ButtonItem(mEDI[i].Id, mEDI[i].Text);
                        item.Click += new System.EventHandler(this.btn_Click);
                        mainItem.SubItems.Add(item);
                    }

                    controls.Insert(controls.IndexOf(btnsave) + 1, mainItem);
                }
                // Tabular Excel
                if (mTabularExportTemporaryFile != null && File.Exists(mTabularExportTemporaryFile))
                {
                    DevComponents.DotNetBar.ButtonItem item = new DevComponents.DotNetBar.ButtonItem("Tabular Excel", "Tabular Excel");
                    item.Click += new EventHandler(btn_TabularExport);
                    item.Tag = "tabular";
                    btnsave.SubItems.Insert(0, item);
                }
                //Ocultar las exportaciones Client
                foreach (DevComponents.DotNetBar.ButtonItem item in btnsave.SubItems)
                {
                    ObjectInfo info = item.Tag as ObjectInfo;
                    if (info != null && info.Object.Name.EndsWith("Client"))
                    {
                        item.Visible = false;
                    }
                }
                //Agregar el Enviar
                AgregarBotonEnviar(controls, btnsave, btnemail);
            }
            catch (Exception) { }
            // Hiding and showing the toolbar makes it redraw with the new items; this runs even
            // when the block above failed.
            mReport.Preview.ToolbarVisible = false;
            mReport.Preview.ToolbarVisible = true;
        }
        /*
         Pulsaron el boton correspondiente a un EDI
         */
        void btn_Click(object sender, EventArgs e)
        {
            // The Name was set from the EDI id when UpdateUI created the item.
            DevComponents.DotNetBar.ButtonItem item = sender as DevComponents.DotNetBar.ButtonItem;
            if (item != null)
            {
                OnEDIClick(item.Name);
            }
        }
        /*
         Cierra el reporte
         */
        public void Close()
        {
            // Unhooking keeps the old picture objects from calling into this instance on later
            // prints.
            foreach (PictureObject po in mPictureObjects)
            {
                po.BeforePrint -= new EventHandler(po_BeforePrint);
                po.AfterPrint -= new EventHandler(po_AfterPrint);
            }
            mPictureObjects.Clear();
            MetaClear();
            // The report, data, formats and picture map are cleared, while the EDI list, email
            // settings, export name and callbacks are kept.
            mReport.Clear();
            mPrepared = false;
            mCurrentRow = null;
            mCurrentTable = null;
            mFormats.Clear();
            mPictureColumns.Clear();
            // A fresh exporter drops the declarations from the previous template; SaveFormat
            // declares the next template's objects to it.
            if (mTabularExport != null)
            {
                mTabularExport = new TabularExport();
            }
            // The temporary file is deleted and the path reset, so no tabular export is wired
            // until SetTabularExportTemporaryFile is called again.
            if (mTabularExportTemporaryFile != null && File.Exists(mTabularExportTemporaryFile))
            {
                File.Delete(mTabularExportTemporaryFile);
            }
            mTabularExportTemporaryFile = null;
        }

        private void SaveXmlFormat(string fileName)
        {
            // Uses FastReport's own XmlDocument; the walk starts at Root to find formats stored as
            // attributes of the template's TextObject elements.
            XmlDocument doc = new XmlDocument();
            doc.Load(fileName);
            SaveXmlItem(doc.Root);
        }
        private void SaveXmlMemFormat(string xmlData)
        {
            // The template string is turned into UTF-8 bytes so the same XmlDocument loader can
            // read it from memory.
            MemoryStream stream = new MemoryStream(Encoding.UTF8.GetBytes(xmlData));
            XmlDocument doc = new XmlDocument();
            doc.Load(stream);
            SaveXmlItem(doc.Root);
        }
        private void SaveXmlItem(XmlItem item)
        {
            // Only TextObject elements whose Format is set and is not Auto or General are used,
            // and a name that already has a saved format is skipped.
            if (item.Name == "TextObject")
            {
                string name = item.GetProp("Name");
                string format = item.GetProp("Format");
                if (format != null && format != string.Empty && format != "Auto" && format != "General")
                {
                    //Nuevo
                    if (!mFormats.ContainsKey(name))
                    {
                        FastReport.Format.FormatBase f = null;
                        // Format names other than these cases leave f null, and nothing is stored.
                        switch (format)
                        {
                        case "Number":
                            FastReport.Format.NumberFormat numberFormat = new FastReport.Format.NumberFormat();
                            // UseLocale is off only when the attribute reads "false"; only then
                            // are the explicit digits, separators and patterns read, and the
                            // numbers among them go through int.Parse.
                            numberFormat.UseLocale = !item.GetProp("Format.UseLocale").Equals("false");
                            if (!numberFormat.UseLocale)
                            {
                                numberFormat.DecimalDigits = int.Parse(item.GetProp("Format.DecimalDigits"));
                                numberFormat.DecimalSeparator = item.GetProp("Format.DecimalSeparator");
                                numberFormat.GroupSeparator = item.GetProp("Format.GroupSeparator");
                                numberFormat.NegativePattern = int.Parse(item.GetProp("Format.NegativePattern"));
                            }
                            f = numberFormat;
                            break;
                        case "Custom":
                            FastReport.Format.CustomFormat customFormat = new FastReport.Format.CustomFormat();
                            customFormat.Format = item.GetProp("Format.Format");
                            f = customFormat;
                            break;
                        case "Currency":
                            FastReport.Format.CurrencyFormat currencyFormat = new FastReport.Format.CurrencyFormat();
                            currencyFormat.UseLocale = !item.GetProp("Format.UseLocale").Equals("false");
                            if (!currencyFormat.UseLocale)
                            {
                                currencyFormat.DecimalDigits = int.Parse(item.GetProp("Format.DecimalDigits"));
                                currencyFormat.DecimalSeparator = item.GetProp("Format.DecimalSeparator");
                                currencyFormat.GroupSeparator = item.GetProp("Format.GroupSeparator");
                                currencyFormat.CurrencySymbol = item.GetProp("Format.CurrencySymbol");
                                currencyFormat.PositivePattern = int.Parse(item.GetProp("Format.PositivePattern"));
                                currencyFormat.NegativePattern = int.Parse(item.GetProp("Format.NegativePattern"));
                            }
                            f = currencyFormat;
                            break;
                        case "Date":
                            FastReport.Format.DateFormat dateFormat = new FastReport.Format.DateFormat();
                            dateFormat.Format = item.GetProp("Format.Format");
                            f = dateFormat;
                            break;
                        case "Time":
                            FastReport.Format.TimeFormat timeFormat = new FastReport.Format.TimeFormat();
                            timeFormat.Format = item.GetProp("Format.Format");
                            f = timeFormat;
                            break;
                        case "Percent":
                            FastReport.Format.PercentFormat percentFormat = new FastReport.Format.PercentFormat();
                            percentFormat.UseLocale = !item.GetProp("Format.UseLocale").Equals("false");
                            if (!percentFormat.UseLocale)
                            {
                                percentFormat.DecimalDigits = int.Parse(item.GetProp("Format.DecimalDigits"));
                                percentFormat.DecimalSeparator = item.GetProp("Format.DecimalSeparator");
                                percentFormat.GroupSeparator = item.GetProp("Format.GroupSeparator");
                                percentFormat.PercentSymbol = item.GetProp("Format.PercentSymbol");
                                percentFormat.PositivePattern = int.Parse(item.GetProp("Format.PositivePattern"));
                                percentFormat.NegativePattern = int.Parse(item.GetProp("Format.NegativePattern"));
                            }
                            f = percentFormat;
                            break;
                        case "Boolean":
                            FastReport.Format.BooleanFormat booleanFormat = new FastReport.Format.BooleanFormat();
                            booleanFormat.TrueText = item.GetProp("Format.TrueText");
                            booleanFormat.FalseText = item.GetProp("Format.FalseText");
                            f = booleanFormat;
                            break;
                        }
                        if (f != null)
                        {
                            mFormats[name] = f;
                        }
                    }
                }
            }
            // Recursion reaches objects nested inside pages and bands.
            foreach (XmlItem obj in item.Items)
            {
                SaveXmlItem(obj);
            }
        }
        /*
         guarda los formatos personalizados ya que el estandar de fastreport no quedan bien guardados
         */
        private void SaveFormat()
        {
            // Cleared so that formats from a previous template don't apply to the new one.
            mFormats.Clear();
            foreach (Base obj in mReport.ChildObjects)
            {
                SaveFormat(obj);
            }
        }
        private void SaveFormat(Base parent)
        {
            foreach (Base obj in parent.AllObjects)
            {
                // Every object reached is declared to the tabular export, not only text objects.
                mTabularExport.Declare(obj);
                // The type must match exactly, so subclasses of TextObject are skipped.
                // GeneralFormat is skipped because that is the state RestoreFormat repairs, and
                // the clone keeps later edits to the object out of the saved copy.
                if (obj.GetType() == typeof(TextObject))
                {
                    if (mFormats.ContainsKey(obj.Name)) { continue; }
                    TextObject to = (TextObject)obj;
                    if (to.Format.GetType() == typeof(FastReport.Format.GeneralFormat)) { continue; }
                    mFormats[to.Name] = to.Format.Clone();
                }
                SaveFormat(obj);
            }
        }
        /*
         establece los formatos de los textos
         */
        private void RestoreFormat()
        {
            // Reset before the empty check, so the count shows this run even when nothing is
            // saved.
            mTotalRestored = 0;
            if (mFormats.Count == 0) { return; }
            foreach (Base obj in mReport.ChildObjects)
            {
                RestoreFormat(obj);
            }
        }
        private void RestoreFormat(Base parent)
        {
            foreach (Base obj in parent.AllObjects)
            {
                if (obj.GetType() == typeof(TextObject))
                {
                    // A format is put back only where the object now has GeneralFormat, and
                    // formats set any other way are left alone. If "Text1" was saved as Number and
                    // now shows General, it gets a clone of the Number format and the count rises
                    // by one.
                    if (!mFormats.ContainsKey(obj.Name)) { continue; }
                    TextObject to = (TextObject)obj;
                    if (to.Format.GetType() != typeof(FastReport.Format.GeneralFormat)) { continue; }
                    to.Format = mFormats[to.Name].Clone();
                    mTotalRestored++;
                }
                else if (!mReport.IsDesigning)
                {
                    if (obj.GetType() == typeof(PictureObject))
                    {
                        PictureObject pObj = (PictureObject)obj;
                        if (pObj.DataColumn != null && pObj.DataColumn != string.Empty && !mPictureObjects.Contains(pObj))
                        {
                            pObj.BeforePrint += po_BeforePrint;
                            pObj.AfterPrint += po_AfterPrint;
                            mPictureColumns[pObj.Name] = pObj.DataColumn;
                            mPictureObjects.Add(pObj);
                        }
                    }
                }
                RestoreFormat(obj);
            }
        }

        /*
         autogestion
         */
        private void po_AfterPrint(object sender, EventArgs e)
        {
            // Both fields are blanked after each print so the next BeforePrint decides again; the
            // column name survives in mPictureColumns.
            PictureObject po = (PictureObject)sender;
            po.ImageLocation = "";
            po.DataColumn = "";
        }
        private void po_BeforePrint(object sender, EventArgs e)
        {
            PictureObject po = (PictureObject)sender;
            // Reads the current row's value from the original column. A string is taken as a file
            // path, and the picture is hidden when no file exists there. Any other value,
            // including DBNull, gives the object back its DataColumn so it binds to the column
            // itself.
            object val = mReport.GetColumnValue(mPictureColumns[po.Name]);
            if (val.GetType() == typeof(string))
            {
                po.ImageLocation = (string)val;
                po.DataColumn = "";
                po.Visible = File.Exists((string)val);
            }
            else
            {
                po.ImageLocation = "";
                po.DataColumn = mPictureColumns[po.Name];
            }
        }

        public string GetFormatSaved() {
            // Builds "name = format" pairs joined by ", ", for example "Text1 = <format name>,
            // Text2 = <format name>"; the result is empty when nothing is saved.
            string res = "";
            foreach (string val in mFormats.Keys) {
                if (res.Length > 0) { res += ", "; }
                res += val + " = " + mFormats[val].Name;
            }
            return res;
        }
        public int GetTotalRestored() { return mTotalRestored; }

        /**
         * TABULAR REPORT
         */
        private void SetupTabularExport()
        {
            // Start opens the output on the temporary file, every band's AfterData sends it the
            // band just filled, and FinishReport closes it.
            mTabularExport.Start(mTabularExportTemporaryFile);
            foreach (Base obj in mReport.AllObjects)
            {
                BandBase band = obj as BandBase;
                if (band != null)
                {
                    band.AfterData += te_AfterData;
                }
            }
            mReport.FinishReport += re_FinishReport;
        }

        private void FinishTabularExport()
        {
            // Removes the handlers added in SetupTabularExport, then End finishes the file. It
            // runs once per preview, either from re_FinishReport or directly for prepared pages.
            foreach (Base obj in mReport.AllObjects)
            {
                BandBase band = obj as BandBase;
                if (band != null)
                {
                    band.AfterData -= te_AfterData;
                }
            }
            mReport.FinishReport -= re_FinishReport;
            mTabularExport.End();
        }

        private void re_FinishReport(object sender, EventArgs e)
        {
            // Runs when the report finishes, so the export is ended only after every band has been
            // sent.
            FinishTabularExport();
        }

        private void te_AfterData(object sender, EventArgs e)
        {
            // The sender is the band whose data was just printed.
            mTabularExport.Print(sender as BandBase);
        }

        public void SetTabularExportTemporaryFile(string file)
        {
            // Must be set before Preview for the tabular export to be wired and its menu item
            // shown.
            mTabularExportTemporaryFile = file;
        }

        private void ExportTabular(string fileName)
        {
            // Any existing target is replaced. The temporary file is copied, not moved, so it can
            // be exported again until Close deletes it.
            if (File.Exists(fileName))
            {
                File.Delete(fileName);
            }
            File.Copy(mTabularExportTemporaryFile, fileName);
        }

        private void btn_TabularExport(object sender, EventArgs e)
        {
            if (!File.Exists(mTabularExportTemporaryFile)) { return; }
            // Offers only .xlsx, with "data" as the suggested name; the copy happens only when the
            // user confirms.
            SaveFileDialog sfd = new SaveFileDialog();
            sfd.Filter = "Excel (*.xlsx)|*.xlsx";
            sfd.RestoreDirectory = true;
            sfd.Title = "Guardar Excel como...";
            sfd.AddExtension = true;
            sfd.DefaultExt = "xlsx";
            sfd.FileName = "data";
            if (sfd.ShowDialog() == DialogResult.OK)
            {
                ExportTabular(sfd.FileName);
            }
        }
    }
}
