// Plain stand-in for FastReport.NET's windows: the preview control and its window. The toolbar is a list of
// DotNetBar items (ToolBar.Items) drawn as a Windows Forms ToolStrip, drawn again each time ToolbarVisible turns
// true; the page shows the prepared page's texts at their places (the report renderer isn't rebuilt).
using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using FastReport.DevComponents.DotNetBar;
using FastReport.Export;
using FastReport.Export.Pdf;
using FastReport.Utils;

namespace FastReport
{
    public class PreviewControl : UserControl
    {
        private const int Gap = 20, Borde = 38, PageWidth = 794, PageHeight = 1123;

        private readonly Bar mToolBar = new Bar();
        private readonly ToolStrip mStrip = new ToolStrip();
        private readonly Panel mPage = new PagePanel();
        private readonly ToolStripLabel mPagina = new ToolStripLabel();
        private readonly Font mFont = new Font(FontFamily.GenericSansSerif, 9);
        private bool mToolbarVisible = true;
        private int mPageNo = 1;

        /// <summary>
        /// The report must be passed to this constructor, and PageNo relies on it. FastReport's own
        /// PreviewControl has a constructor that takes no arguments.
        /// </summary>
        public PreviewControl(Report report)
        {
            Report = report;
            mPage.Dock = DockStyle.Fill;
            mPage.AutoScroll = true;
            mPage.AutoScrollMinSize = new Size(PageWidth + 2 * Gap, PageHeight + 2 * Gap);
            mPage.BackColor = Color.Gray;
            mPage.Paint += Page_Paint;
            mStrip.Dock = DockStyle.Top;
            Controls.Add(mPage);
            Controls.Add(mStrip);

            ButtonItem save = new ButtonItem("btnSave", "Save");
            save.Tooltip = "Save";
            save.Image = Icono(Color.SteelBlue, false);
            ButtonItem prepared = new ButtonItem("btnSavePrepared", "Prepared report");
            prepared.Click += Save_Click;
            save.SubItems.Add(prepared);
            save.SubItems.Add(Formato("btnPdf", "Adobe Acrobat (PDF)", new ObjectInfo(typeof(PDFExport), "Export,Pdf")));
            save.SubItems.Add(Formato("btnFtp", "FTP", new ObjectInfo(typeof(FtpStorageClient), "Cloud,Ftp")));
            // The Email button gets no Click handler, so pressing it does nothing. In FastReport's
            // preview, this button opens the dialog that sends the report by email.
            ButtonItem email = new ButtonItem("btnEmail", "Email");
            email.Tooltip = "Email";
            email.Image = Icono(Color.Goldenrod, true);
            ButtonItem prior = new ButtonItem("btnPrior", "<");
            prior.Click += (s, e) => { PageNo--; };
            ButtonItem next = new ButtonItem("btnNext", ">");
            next.Click += (s, e) => { PageNo++; };
            foreach (BaseItem item in new BaseItem[] { save, email, prior, next }) { mToolBar.Items.Add(item); }
            PageNo = 1;
            DibujarToolBar();
        }

        public Report Report { get; private set; }
        public Bar ToolBar { get { return mToolBar; } }

        /// <summary>The page shown, from 1.</summary>
        public int PageNo
        {
            get { return mPageNo; }
            set
            {
                mPageNo = Math.Max(1, Math.Min(value, Report.PreparedPages.Count));
                mPage.Invalidate();
                mPagina.Text = "Page " + mPageNo + " of " + Report.PreparedPages.Count;
            }
        }

        public bool ToolbarVisible
        {
            get { return mToolbarVisible; }
            set
            {
                mToolbarVisible = value;
                mStrip.Visible = value;
                if (value) { DibujarToolBar(); }
            }
        }

        /// <summary>Saves the prepared pages (Report.SavePrepared).</summary>
        public void Save(string fileName)
        {
            Report.SavePrepared(fileName);
        }

        private ButtonItem Formato(string name, string text, ObjectInfo info)
        {
            ButtonItem item = new ButtonItem(name, text);
            item.Tag = info;
            item.Click += Save_Click;
            return item;
        }

        /// <summary>Rebuilds the strip from ToolBar.Items: an item with sub-items becomes a drop-down.</summary>
        private void DibujarToolBar()
        {
            mStrip.Items.Clear();
            foreach (BaseItem item in mToolBar.Items)
            {
                if (!item.Visible) { continue; }
                if (item.SubItems.Count == 0)
                {
                    mStrip.Items.Add(Elemento(new ToolStripButton(), item));
                    continue;
                }
                ToolStripDropDownButton menu = (ToolStripDropDownButton)Elemento(new ToolStripDropDownButton(), item);
                AgregarSubItems(menu, item);
                mStrip.Items.Add(menu);
            }
            mStrip.Items.Add(mPagina);
        }

        private static void AgregarSubItems(ToolStripDropDownItem menu, BaseItem item)
        {
            foreach (BaseItem sub in item.SubItems)
            {
                if (!sub.Visible) { continue; }
                ToolStripMenuItem mi = (ToolStripMenuItem)Elemento(new ToolStripMenuItem(), sub);
                AgregarSubItems(mi, sub);
                menu.DropDownItems.Add(mi);
            }
        }

        private static ToolStripItem Elemento(ToolStripItem ts, BaseItem item)
        {
            ts.Name = item.Name;
            ts.Text = item.Text;
            ts.ToolTipText = item.Tooltip;
            ts.Tag = item;
            ButtonItem button = item as ButtonItem;
            if (button != null && button.Image != null) { ts.Image = button.Image; }
            if (item.SubItems.Count == 0) { ts.Click += (s, e) => item.RaiseClick(); }
            return ts;
        }

        private void Page_Paint(object sender, PaintEventArgs e)
        {
            Point scroll = mPage.AutoScrollPosition;
            e.Graphics.FillRectangle(Brushes.White, Gap + scroll.X, Gap + scroll.Y, PageWidth, PageHeight);
            if (mPageNo > Report.PreparedPages.Count) { return; }
            foreach (PreparedObject o in Report.PreparedPages[mPageNo - 1].Objects)
            {
                e.Graphics.DrawString(o.Text, mFont, Brushes.Black, Gap + Borde + o.Left + scroll.X, Gap + Borde + o.Top + scroll.Y);
            }
        }

        /// <summary>The save formats: the prepared report (Tag null) or the export in the item's ObjectInfo.</summary>
        private void Save_Click(object sender, EventArgs e)
        {
            ObjectInfo info = ((BaseItem)sender).Tag as ObjectInfo;
            string ext = info == null ? "fpx" : info.Text.Split(',')[1].ToLower();
            using (SaveFileDialog sfd = new SaveFileDialog())
            {
                sfd.Filter = ext + " (*." + ext + ")|*." + ext;
                sfd.FileName = Path.GetFileNameWithoutExtension(Report.FileName ?? "report") + "." + ext;
                if (sfd.ShowDialog() != DialogResult.OK) { return; }
                if (info == null) { Save(sfd.FileName); }
                else
                {
                    // The export is written to the chosen file straight away. No export options
                    // dialog is shown, although FastReport's own exports show one before they
                    // save.
                    ExportBase exp = (ExportBase)Activator.CreateInstance(info.Object);
                    exp.CurPage = PageNo;
                    exp.Export(Report, sfd.FileName);
                }
            }
        }

        private static Image Icono(Color color, bool sobre)
        {
            Bitmap bmp = new Bitmap(16, 16);
            using (Graphics g = Graphics.FromImage(bmp))
            using (Pen pen = new Pen(Color.Black))
            {
                g.FillRectangle(new SolidBrush(color), 1, 3, 14, 10);
                g.DrawRectangle(pen, 1, 3, 14, 10);
                if (sobre) { g.DrawLines(pen, new[] { new Point(1, 3), new Point(8, 9), new Point(15, 3) }); }
            }
            return bmp;
        }

        private class PagePanel : Panel
        {
            public PagePanel() { DoubleBuffered = true; }
        }
    }

    /// <summary>The preview's window.</summary>
    internal class PreviewForm : Form
    {
        public PreviewForm(Report report)
        {
            Text = "Preview - " + Path.GetFileName(report.FileName ?? "");
            ClientSize = new Size(900, 700);
            Preview = new PreviewControl(report) { Dock = DockStyle.Fill };
            Controls.Add(Preview);
            // The control's handle exists before the window shows, so Invoke works as soon as the window is visible.
            IntPtr handle = Handle;
            handle = Preview.Handle;
        }

        public PreviewControl Preview { get; private set; }
    }

    /// <summary>The FTP save item's type (its ObjectInfo names it); GalriVia hides that item, so it sends nothing.</summary>
    public class FtpStorageClient
    {
    }
}
