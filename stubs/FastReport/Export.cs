// Plain stand-in for FastReport.NET: the exports of the prepared pages. PDFExport is a plain PDF writer, a page
// per prepared page holding its printed texts in Helvetica (the report renderer isn't rebuilt).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace FastReport.Export
{
    public abstract class ExportBase
    {
        public int CurPage { get; set; }
        public bool AllowOpenAfter { get; set; } = true;
        public bool ShowProgress { get; set; } = true;

        /// <summary>
        /// Writes the report's prepared pages (after Prepare or LoadPrepared) to the file. A report with none is
        /// prepared for this export only, so each such export prints the data as it is then.
        /// </summary>
        public void Export(Report report, string fileName)
        {
            bool own = report.PreparedPages.Count == 0;
            if (own) report.Prepare();
            using (FileStream stream = File.Create(fileName))
            {
                Export(report, stream);
            }
            if (own) report.PreparedPages.Clear();
        }

        public abstract void Export(Report report, Stream stream);
    }
}

namespace FastReport.Export.Pdf
{
    public class PDFExport : FastReport.Export.ExportBase
    {
        private const float Margin = 28.35f, PageWidth = 595.28f, PageHeight = 841.89f, FontSize = 9;

        public override void Export(Report report, Stream stream)
        {
            List<PreparedPage> pages = report.PreparedPages;
            List<long> offsets = new List<long>();
            MemoryStream pdf = new MemoryStream();
            Action<string> write = s => { byte[] b = Latin1(s); pdf.Write(b, 0, b.Length); };
            Action<string> obj = s => { offsets.Add(pdf.Length); write(offsets.Count + " 0 obj\n" + s + "\nendobj\n"); };

            write("%PDF-1.4\n");
            obj("<< /Type /Catalog /Pages 2 0 R >>");
            StringBuilder kids = new StringBuilder();
            for (int i = 0; i < pages.Count; i++) kids.Append(4 + 2 * i).Append(" 0 R ");
            obj("<< /Type /Pages /Kids [" + kids + "] /Count " + pages.Count + " >>");
            obj("<< /Type /Font /Subtype /Type1 /BaseFont /Helvetica /Encoding /WinAnsiEncoding >>");
            for (int i = 0; i < pages.Count; i++)
            {
                obj("<< /Type /Page /Parent 2 0 R /MediaBox [0 0 " + N(PageWidth) + " " + N(PageHeight) + "] /Resources << /Font << /F1 3 0 R >> >> /Contents " + (5 + 2 * i) + " 0 R >>");
                string content = Content(pages[i]);
                obj("<< /Length " + Latin1(content).Length + " >>\nstream\n" + content + "\nendstream");
            }
            long xref = pdf.Length;
            write("xref\n0 " + (offsets.Count + 1) + "\n0000000000 65535 f \n");
            foreach (long o in offsets) write(o.ToString("D10") + " 00000 n \n");
            write("trailer\n<< /Size " + (offsets.Count + 1) + " /Root 1 0 R >>\nstartxref\n" + xref + "\n%%EOF\n");
            pdf.WriteTo(stream);
        }

        /// <summary>Each text at its place (pixels at 96 dpi to points), a line per text line.</summary>
        private static string Content(PreparedPage page)
        {
            StringBuilder sb = new StringBuilder();
            foreach (PreparedObject o in page.Objects)
            {
                string[] lines = (o.Text ?? "").Replace("\r", "").Split('\n');
                for (int k = 0; k < lines.Length; k++)
                {
                    float x = Margin + o.Left * 0.75f;
                    float y = PageHeight - Margin - o.Top * 0.75f - FontSize - k * (FontSize + 2);
                    string text = lines[k].Replace("\\", "\\\\").Replace("(", "\\(").Replace(")", "\\)");
                    sb.Append("BT /F1 ").Append(N(FontSize)).Append(" Tf ").Append(N(x)).Append(' ').Append(N(y))
                      .Append(" Td (").Append(text).Append(") Tj ET\n");
                }
            }
            return sb.ToString();
        }

        private static string N(float f)
        {
            return f.ToString("0.##", CultureInfo.InvariantCulture);
        }

        private static byte[] Latin1(string s)
        {
            byte[] b = new byte[s.Length];
            for (int i = 0; i < s.Length; i++) b[i] = s[i] < 256 ? (byte)s[i] : (byte)'?';
            return b;
        }
    }
}
