/*
 * Tests FastReportProxy end to end. A schema is declared with AddTable, AddField and relations,
 * then closed with FinishMetadata. Rows are filled one at a time between RowCreate and RowFinish.
 * A template built inline by Frx, Band and Text is loaded, and the printed output is checked by
 * exporting a PDF and pulling out each text operator in order. Further tests cover loading the
 * schema from DataSet XML, clearing data versus metadata, saving and restoring template formats,
 * accumulating and reloading prepared reports, and Close.
 */
using System;
using System.Data;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using GalriVia;
using Xunit;

namespace GalriVia.Tests
{
    public class FastReportProxyTests
    {
        /// <summary>
        /// Frx wraps the bands in a minimal report with an empty dictionary and one page. Text
        /// appends its format attributes raw, so Custom's output goes straight into the tag.
        /// </summary>
        static string Frx(string bands) { return "<?xml version=\"1.0\" encoding=\"utf-8\"?><Report><Dictionary/><ReportPage Name=\"Page1\">" + bands + "</ReportPage></Report>"; }
        static string Band(string name, string table, string inner) { return "<DataBand Name=\"" + name + "\" DataSource=\"" + table + "\">" + inner + "</DataBand>"; }
        static string Text(string name, string text, string format = "") { return "<TextObject Name=\"" + name + "\" Text=\"" + text + "\" " + format + "/>"; }
        static string Custom(string f) { return "Format=\"Custom\" Format.Format=\"" + f + "\""; }

        static string Pdf(FastReportProxy p)
        {
            string f = Path.GetTempFileName();
            try
            {
                p.ExportPdf(f);
                // Each byte maps to one char, so the regex in Printed can scan the PDF operators
                // without any text decoding.
                string pdf = new string(File.ReadAllBytes(f).Select(b => (char)b).ToArray());
                Assert.StartsWith("%PDF-", pdf);
                return pdf;
            }
            finally { File.Delete(f); }
        }

        /// <summary>The texts ExportPdf printed, in order, joined by "|".</summary>
        static string Printed(FastReportProxy p)
        {
            // The pattern matches a PDF literal string followed by Tj, allowing backslash escapes
            // inside it. The second replace drops each escaping backslash, so "(a\)b) Tj" yields
            // "a)b".
            return string.Join("|", Regex.Matches(Pdf(p), @"\(((?:\\.|[^\\)])*)\) Tj").Cast<Match>()
                .Select(m => Regex.Replace(m.Groups[1].Value, @"\\(.)", "$1")));
        }

        static FastReportProxy Table(string table, params string[] fields)
        {
            FastReportProxy p = new FastReportProxy();
            p.AddTable(table);
            // Every field is text. AddField returns true only for a table that exists.
            foreach (string f in fields) { Assert.True(p.AddField(table, f, FastReportProxy.TYPE_TEXT)); }
            return p;
        }

        static void Row(FastReportProxy p, string table, params string[] colVals)
        {
            Assert.True(p.RowCreate(table));
            // colVals alternates column name and value, so it must have an even length.
            for (int i = 0; i < colVals.Length; i += 2) { Assert.True(p.RowSetString(colVals[i], colVals[i + 1])); }
            Assert.True(p.RowFinish());
        }

        [Fact]
        public void AddFieldTypesAndUnknownCode()
        {
            FastReportProxy p = new FastReportProxy();
            p.AddTable("T");
            Assert.True(p.AddField("T", "S", FastReportProxy.TYPE_TEXT));
            Assert.True(p.AddField("T", "D", FastReportProxy.TYPE_DATETIME));
            Assert.True(p.AddField("T", "I", FastReportProxy.TYPE_INTEGER));
            Assert.True(p.AddField("T", "N", FastReportProxy.TYPE_DECIMAL));
            Assert.True(p.AddField("T", "U", 99));
            // A table that was never added makes AddField return false.
            Assert.False(p.AddField("Nope", "S", FastReportProxy.TYPE_TEXT));
            p.FinishMetadata();
            p.RowCreate("T");
            p.RowSetString("S", "texto");
            // The date text is yyyyMMddHHmmss, so 20240131235959 is 2024-01-31 23:59:59. The
            // format then shows it as 23:59.
            p.RowSetDateTime("D", "20240131235959");
            p.RowSetInteger("I", 7);
            p.RowSetDecimal("N", 1.5);
            p.RowSetString("U", "7");
            p.RowFinish();
            p.LoadTemplateString(Frx(Band("B", "T", Text("S", "[T.S]") + Text("D", "[T.D]", Custom("yyyy-MM-dd HH:mm")) +
                Text("I", "[T.I]", Custom("000")) + Text("N", "[T.N]", Custom("0.00")) + Text("U", "[T.U]", Custom("000")))));
            // The unknown code made a text column: the numeric format leaves it as it is.
            Assert.Equal("texto|2024-01-31 23:59|007|1.50|7", Printed(p));
        }

        /// <summary>
        /// Builds relation R from master M with n keys (K1..Kn) to detail. The last detail column
        /// is passed separately, so a test can give a bad name.
        /// </summary>
        static bool Relation(FastReportProxy p, int n, string detail, string lastColumn)
        {
            switch (n)
            {
            case 1: return p.AddRelation1M("R", "M", "K1", detail, lastColumn);
            case 2: return p.AddRelation1M_2("R", "M", "K1", "K2", detail, "K1", lastColumn);
            case 3: return p.AddRelation1M_3("R", "M", "K1", "K2", "K3", detail, "K1", "K2", lastColumn);
            default: return p.AddRelation1M_4("R", "M", "K1", "K2", "K3", "K4", detail, "K1", "K2", "K3", lastColumn);
            }
        }

        [Theory]
        [InlineData(1)]
        [InlineData(2)]
        [InlineData(3)]
        [InlineData(4)]
        public void RelationsNestDetailRowsUnderTheirMaster(int n)
        {
            // The keys are K1..Kn. The master also has Name and the detail has Item.
            string[] keys = Enumerable.Range(1, n).Select(i => "K" + i).ToArray();
            FastReportProxy p = Table("M", keys.Concat(new[] { "Name" }).ToArray());
            p.AddTable("D");
            foreach (string k in keys.Concat(new[] { "Item" })) { p.AddField("D", k, FastReportProxy.TYPE_TEXT); }
            // An unknown detail table and an unknown detail column (Item2) both fail. Only the
            // third call adds R.
            Assert.False(Relation(p, n, "Nope", "K" + n));
            Assert.False(Relation(p, n, "D", "Item2"));
            Assert.True(Relation(p, n, "D", "K" + n));
            p.FinishMetadata();
            // Masters differ only in their last key; so do their details.
            Func<string, string, string[]> row = (last, value) => keys.SelectMany(k => new[] { k, k == "K" + n ? last : "1" }).Concat(new[] { value == null ? "Name" : "Item", value }).ToArray();
            Row(p, "M", row("2", null).Take(2 * n).Concat(new[] { "Name", "m2" }).ToArray());
            Row(p, "M", row("1", null).Take(2 * n).Concat(new[] { "Name", "m1" }).ToArray());
            // The details are added out of order: c and b belong to master 2, and a belongs to
            // master 1.
            Row(p, "D", row("2", "c"));
            Row(p, "D", row("1", "a"));
            Row(p, "D", row("2", "b"));
            p.LoadTemplateString(Frx(Band("BM", "M", Text("TM", "[M.Name]") + Band("BD", "D", Text("TD", "[D.Item]")))));
            // Masters print in the order they were added, each one's details in theirs.
            Assert.Equal("m2|c|b|m1|a", Printed(p));
        }

        [Fact]
        public void OneRowOpenAtATime()
        {
            FastReportProxy p = Table("T", "S");
            // With no open row, every setter and RowFinish return false.
            Assert.False(p.RowSetString("S", "x"));
            Assert.False(p.RowSetDateTime("S", "20240101000000"));
            Assert.False(p.RowSetInteger("S", 1));
            Assert.False(p.RowSetDecimal("S", 1));
            Assert.False(p.RowSetNull("S"));
            Assert.False(p.RowFinish());
            Assert.False(p.RowCreate("Nope"));
            Assert.True(p.RowCreate("T"));
            // A second RowCreate fails while a row is still open. It succeeds again after
            // RowFinish.
            Assert.False(p.RowCreate("T"));
            Assert.True(p.RowFinish());
            Assert.True(p.RowCreate("T"));
        }

        [Fact]
        public void RowSetDateTimeReadsFourteenCharactersAndStoresNullOnBadText()
        {
            FastReportProxy p = new FastReportProxy();
            p.AddTable("T");
            p.AddField("T", "D", FastReportProxy.TYPE_DATETIME);
            p.FinishMetadata();
            // Only the first 14 characters are read, so the trailing 123 is ignored. "2024-01-31"
            // and null both store null and print empty, which gives the two trailing separators.
            foreach (string v in new[] { "20240131235959123", "2024-01-31", null })
            {
                p.RowCreate("T");
                Assert.True(p.RowSetDateTime("D", v));
                p.RowFinish();
            }
            p.LoadTemplateString(Frx(Band("B", "T", Text("D", "[T.D]", Custom("yyyy-MM-dd HH:mm:ss")))));
            Assert.Equal("2024-01-31 23:59:59||", Printed(p));
        }

        [Fact]
        public void MetaLoadReadsTablesWithTheirSchema()
        {
            string f = Path.GetTempFileName();
            try
            {
                DataSet ds = new DataSet("Datos");
                DataTable t = ds.Tables.Add("T");
                t.Columns.Add("S", typeof(string));
                t.Columns.Add("I", typeof(int));
                t.Rows.Add("desde xml", 7);
                ds.WriteXml(f, XmlWriteMode.WriteSchema);
                FastReportProxy p = new FastReportProxy();
                p.MetaLoad(f);
                p.FinishMetadata();
                p.LoadTemplateString(Frx(Band("B", "T", Text("S", "[T.S]") + Text("I", "[T.I]", Custom("000")))));
                Assert.Equal("desde xml|007", Printed(p));
            }
            finally { File.Delete(f); }
        }

        [Fact]
        public void DataClearKeepsTablesAndMetaClearDropsThem()
        {
            FastReportProxy p = Table("T", "S");
            p.FinishMetadata();
            Row(p, "T", "S", "uno");
            p.LoadTemplateString(Frx(Band("B", "T", Text("S", "[T.S]"))));
            Assert.Equal("uno", Printed(p));
            // DataClear drops only the rows. The table and the loaded template stay, so "dos"
            // prints alone.
            p.DataClear();
            Row(p, "T", "S", "dos");
            Assert.Equal("dos", Printed(p));
            p.AddTable("D");
            p.AddField("D", "S", FastReportProxy.TYPE_TEXT);
            Assert.True(p.AddRelation1M("R", "T", "S", "D", "S"));
            // MetaClear drops the tables and the relation, so RowCreate and AddField on T both
            // fail.
            p.MetaClear();
            Assert.False(p.RowCreate("T"));
            Assert.False(p.AddField("T", "S", FastReportProxy.TYPE_TEXT));
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void TemplateFormatsAreKeptAndRestoredByExportPdf(bool fromFile)
        {
            FastReportProxy p = new FastReportProxy();
            p.AddTable("T");
            p.AddField("T", "N", FastReportProxy.TYPE_DECIMAL);
            p.AddField("T", "D", FastReportProxy.TYPE_DATETIME);
            p.FinishMetadata();
            p.RowCreate("T");
            p.RowSetDecimal("N", 1234.5);
            p.RowSetDateTime("D", "20240131080000");
            p.RowFinish();
            // These attributes mean one decimal, a comma as decimal separator, a dot as group
            // separator, and no locale.
            string number = "Format.UseLocale=\"false\" Format.DecimalDigits=\"1\" Format.DecimalSeparator=\",\" Format.GroupSeparator=\".\" Format.NegativePattern=\"1\"";
            // Two objects are named A, the second with Custom "0". Formats are saved by name, so A
            // is listed once, as Number. H's General format is not saved.
            string frx = Frx(Band("B", "T",
                Text("A", "[T.N]", "Format=\"Number\" " + number) +
                Text("B", "[T.D]", "Format=\"Date\" Format.Format=\"dd/MM/yyyy\"") +
                Text("C", "[T.N]", "Format=\"Currency\" " + number + " Format.CurrencySymbol=\"$\" Format.PositivePattern=\"0\"") +
                Text("D", "[T.N]", Custom("0")) +
                Text("E", "[T.N]", "Format=\"Percent\"") +
                Text("F", "x", "Format=\"Boolean\" Format.TrueText=\"Si\" Format.FalseText=\"No\"") +
                Text("G", "[T.D]", "Format=\"Time\" Format.Format=\"HH:mm\"") +
                Text("H", "[T.N]", "Format=\"General\"") + Text("I", "[T.N]", "Format=\"Number\"") + Text("A", "[T.N]", Custom("0"))));
            string f = Path.GetTempFileName();
            try
            {
                File.WriteAllText(f, frx);
                if (fromFile) { p.LoadTemplate(f); } else { p.LoadTemplateString(frx); }
            }
            finally { File.Delete(f); }
            // E and I leave out Format.UseLocale, as a template does for the locale's own format.
            Assert.Equal("A = Number, B = Date, C = Currency, D = Custom, E = Percent, F = Boolean, G = Time, I = Number", p.GetFormatSaved());
            // Nothing is restored until an export runs.
            Assert.Equal(0, p.GetTotalRestored());
            string printed = Printed(p);
            // The export restores 9 objects: the eight saved names, with A counted twice.
            Assert.Equal(9, p.GetTotalRestored());
            // D's Custom "0" prints 1235. The second A would do the same, but it ends as
            // "1.234,5", so the saved Number format for A was applied to both objects.
            Assert.StartsWith("1.234,5|31/01/2024|$1.234,5|1235|", printed);
            Assert.EndsWith("|x|08:00|1234.5|" + 1234.5.ToString("N") + "|1.234,5", printed);
        }

        [Fact]
        public void AccumulatedPagesKeepTheTemplateFormats_AndAreExportedAndLoadedAgain()
        {
            FastReportProxy p = Table("T", "S");
            p.AddField("T", "D", FastReportProxy.TYPE_DATETIME);
            p.FinishMetadata();
            // The template is loaded before any rows here. Each Accumulate call follows one batch
            // of data.
            p.LoadTemplateString(Frx(Band("B", "T", Text("S", "[T.S]") + Text("D", "[T.D]", "Format=\"Date\" Format.Format=\"dd/MM/yyyy\""))));
            Action<string, string> fila = (texto, fecha) => { p.RowCreate("T"); p.RowSetString("S", texto); p.RowSetDateTime("D", fecha); p.RowFinish(); };
            fila("primero", "20250304081500");
            p.Accumulate(false);
            p.DataClear();
            fila("segundo", "20250305000000");
            p.Accumulate(true);
            string f = Path.GetTempFileName();
            try
            {
                // q is a new proxy with no schema or template. Its dd/MM/yyyy dates show that the
                // template formats travel inside the prepared file.
                p.ExportPrepared(f);
                FastReportProxy q = new FastReportProxy();
                q.LoadPrepared(f);
                Assert.Equal("primero|04/03/2025|segundo|05/03/2025", Printed(q));
                // "/Count 2" in the PDF page tree means the two accumulated batches came out as
                // two pages.
                Assert.Contains("/Count 2", Pdf(q));
            }
            finally { File.Delete(f); }
        }

        [Fact]
        public void LoaderListsTheLoadedAssemblies()
        {
            // Each loaded assembly appears as "Name=..."; only the presence of the two names is
            // checked.
            string loaded = FastReportLoader.Load();
            Assert.Contains("GalriVia=", loaded);
            Assert.Contains("FastReport=", loaded);
        }

        [Fact]
        public void CloseDropsTheDataAndTheTabularFile_AndATemplateLoadsAgain()
        {
            FastReportProxy p = Table("T", "S");
            string f = Path.GetTempFileName();
            // GetTempFileName creates the file, so it exists until Close deletes it. Close also
            // drops the tables, so RowCreate fails afterwards.
            p.SetTabularExportTemporaryFile(f);
            p.Close();
            Assert.False(File.Exists(f));
            Assert.False(p.RowCreate("T"));
            // A template loaded after Close has its formats saved again, and only S's Custom is
            // listed.
            p.LoadTemplateString(Frx(Band("B", "T", Text("S", "[T.S]", Custom("0")))));
            Assert.Equal("S = Custom", p.GetFormatSaved());
        }
    }
}
