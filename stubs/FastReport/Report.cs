// Plain stand-in for FastReport.NET: the report engine. It loads a template (.frx) into objects, runs its
// bands over the registered data into prepared pages (printed texts with their place) and saves or loads
// those pages as plain XML. The windows (preview, designer) are in Windows/.
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;
using FastReport.Utils;
using XmlDocument = FastReport.Utils.XmlDocument;

namespace FastReport
{
    /// <summary>A printed text: its place (pixels at 96 dpi, in the page's printable area) and text.</summary>
    public class PreparedObject
    {
        public float Left { get; set; }
        public float Top { get; set; }
        public string Text { get; set; }
    }

    public class PreparedPage
    {
        public List<PreparedObject> Objects { get; } = new List<PreparedObject>();
    }

    public partial class Report : Base
    {
        /// <summary>The printable height of an A4 page with 10 mm margins, in pixels at 96 dpi.</summary>
        internal const float PageHeight = 277 / 25.4f * 96;

        private PreparedPage mPage;
        private float mY;

        public string FileName { get; set; }
        public bool DoublePass { get; set; }
        public Dictionary Dictionary { get; } = new Dictionary();
        public List<PreparedPage> PreparedPages { get; } = new List<PreparedPage>();

        public event EventHandler FinishReport;

        internal void OnFinishReport()
        {
            if (FinishReport != null) FinishReport(this, EventArgs.Empty);
        }

        public void Load(string fileName)
        {
            XmlDocument doc = new XmlDocument();
            doc.Load(fileName);
            Load(doc);
            FileName = fileName;
        }

        public void LoadFromString(string xml)
        {
            XmlDocument doc = new XmlDocument();
            doc.Load(new MemoryStream(Encoding.UTF8.GetBytes(xml)));
            Load(doc);
        }

        /// <summary>Replaces the objects; the registered data and the prepared pages stay.</summary>
        private void Load(XmlDocument doc)
        {
            Children.Clear();
            // Only ReportPage items load here, unlike FastReport, which also reads the template's
            // dictionary and script.
            foreach (XmlItem item in doc.Root.Items)
            {
                if (item.Name == "ReportPage") LoadObject(this, item);
            }
        }

        private static void LoadObject(Base parent, XmlItem item)
        {
            Base obj;
            switch (item.Name)
            {
                case "ReportPage": obj = new ReportPage(); break;
                case "DataBand": obj = new DataBand(); break;
                case "ChildBand": obj = new ChildBand(); break;
                case "DataHeaderBand": obj = new DataHeaderBand(); break;
                case "DataFooterBand": obj = new DataFooterBand(); break;
                case "TextObject": obj = new TextObject(); break;
                case "PictureObject": obj = new PictureObject(); break;
                default: obj = item.Name.EndsWith("Band") ? new BandBase() : new ReportComponentBase(); break;
            }
            obj.Read(item);
            obj.Parent = parent;
            parent.Children.Add(obj);
            if (obj is ReportPage || obj is BandBase)
            {
                foreach (XmlItem child in item.Items) LoadObject(obj, child);
            }
        }

        public void Clear()
        {
            Children.Clear();
            Dictionary.Clear();
            PreparedPages.Clear();
        }

        public void RegisterData(DataTable data, string name)
        {
            DataSourceBase ds = Dictionary.FindDataSource(name);
            if (ds == null)
            {
                ds = new DataSourceBase { Name = name };
                Dictionary.DataSources.Add(ds);
            }
            ds.Table = data;
            ds.CurrentRow = null;
        }

        public void RegisterData(DataRelation data, string name)
        {
            Relation r = Dictionary.Relations.Find(x => x.Name == name);
            if (r == null)
            {
                r = new Relation { Name = name };
                Dictionary.Relations.Add(r);
            }
            r.DataRelation = data;
        }

        public DataSourceBase GetDataSource(string alias)
        {
            return Dictionary.FindDataSource(alias);
        }

        /// <summary>The value of "DataSource.Column" in the row being printed; null when there is none.</summary>
        public object GetColumnValue(string complexName)
        {
            object value;
            return TryGetColumnValue(complexName, out value) ? value : null;
        }

        private bool TryGetColumnValue(string complexName, out object value)
        {
            value = null;
            foreach (DataSourceBase ds in Dictionary.DataSources)
            {
                if (ds.Table == null || !complexName.StartsWith(ds.Name + ".")) continue;
                string column = complexName.Substring(ds.Name.Length + 1);
                if (!ds.Table.Columns.Contains(column)) continue;
                if (ds.CurrentRow != null) value = ds.CurrentRow[column];
                return true;
            }
            return false;
        }

        public bool Prepare()
        {
            return Prepare(false);
        }

        /// <summary>Prints every page's bands into prepared pages, after the earlier ones when append is true.</summary>
        public bool Prepare(bool append)
        {
            if (!append) PreparedPages.Clear();
            foreach (Base page in Children)
            {
                mPage = new PreparedPage();
                PreparedPages.Add(mPage);
                mY = 0;
                foreach (Base band in page.Children)
                {
                    if (band is BandBase) RunBand((BandBase)band);
                }
            }
            OnFinishReport();
            return true;
        }

        private void RunBand(BandBase band)
        {
            DataBand data = band as DataBand;
            if (data == null || string.IsNullOrEmpty(data.DataSource))
            {
                PrintBand(band);
                return;
            }
            DataSourceBase ds = GetDataSource(data.DataSource);
            if (ds == null || !ds.Enabled || ds.Table == null) return;
            foreach (Base b in band.Children) if (b is DataHeaderBand) PrintBand((BandBase)b);
            foreach (DataRow row in Rows(data, ds))
            {
                ds.CurrentRow = row;
                PrintBand(band);
            }
            foreach (Base b in band.Children) if (b is DataFooterBand) PrintBand((BandBase)b);
        }

        /// <summary>A nested band gets the child rows of the relation from its master band's row; others all rows, in the order added.</summary>
        private DataRow[] Rows(DataBand band, DataSourceBase ds)
        {
            for (Base p = band.Parent; p != null; p = p.Parent)
            {
                DataBand master = p as DataBand;
                DataSourceBase mds = master == null || string.IsNullOrEmpty(master.DataSource) ? null : GetDataSource(master.DataSource);
                if (mds == null || mds.CurrentRow == null) continue;
                Relation r = Dictionary.Relations.Find(x => x.ParentDataSource == mds && x.ChildDataSource == ds);
                if (r != null) return mds.CurrentRow.GetChildRows(r.DataRelation);
            }
            return ds.Table.Rows.Cast<DataRow>().ToArray();
        }

        private void PrintBand(BandBase band)
        {
            if (!band.Visible) return;
            band.OnBeforePrint();
            List<ReportComponentBase> objects = new List<ReportComponentBase>();
            List<string> texts = new List<string>();
            foreach (Base b in band.Children)
            {
                ReportComponentBase obj = b as ReportComponentBase;
                if (obj == null || obj is BandBase) continue;
                obj.OnBeforePrint();
                objects.Add(obj);
                // Only text objects produce printed output here. Pictures and all other objects
                // are skipped, unlike FastReport, which renders them too.
                texts.Add(obj is TextObject ? GetData((TextObject)obj) : null);
            }
            band.OnAfterData();
            float height = band.Height > 0 ? band.Height : 18.9f;
            // Pages break at a fixed A4 height with 10 mm margins, whatever the template's page
            // says, unlike FastReport, which uses each ReportPage's paper size and margins.
            if (mY + height > PageHeight && mY > 0)
            {
                mPage = new PreparedPage();
                PreparedPages.Add(mPage);
                mY = 0;
            }
            for (int i = 0; i < objects.Count; i++)
            {
                if (objects[i].Visible && texts[i] != null)
                {
                    mPage.Objects.Add(new PreparedObject { Left = band.Left + objects[i].Left, Top = mY + objects[i].Top, Text = texts[i] });
                }
                objects[i].OnAfterPrint();
            }
            mY += height;
            band.OnAfterPrint();
            foreach (Base b in band.Children)
            {
                if (b is BandBase && !(b is DataHeaderBand) && !(b is DataFooterBand)) RunBand((BandBase)b);
            }
        }

        /// <summary>
        /// Fills the text's [DataSource.Column] parts with their values through its format and gives the printed
        /// text. A text that is one column alone takes that column's value as Value; another takes the text.
        /// </summary>
        private string GetData(TextObject text)
        {
            string source = text.Text ?? "";
            object single = null;
            int found = 0;
            // Only bracketed DataSource.Column names of a registered table are filled; any other
            // bracketed expression stays as written. FastReport, by contrast, evaluates such
            // expressions through its script.
            string printed = Regex.Replace(source, @"\[([^\[\]]+)\]", m =>
            {
                object value;
                if (!TryGetColumnValue(m.Groups[1].Value, out value)) return m.Value;
                found++;
                single = value;
                return text.Format.FormatValue(value);
            });
            bool alone = found == 1 && source.StartsWith("[") && source.EndsWith("]") && source.IndexOf('[', 1) < 0;
            text.Value = alone ? single : printed;
            return printed;
        }

        public void SavePrepared(string fileName)
        {
            using (XmlWriter w = XmlWriter.Create(fileName, new XmlWriterSettings { Indent = true }))
            {
                w.WriteStartElement("PreparedReport");
                foreach (PreparedPage page in PreparedPages)
                {
                    w.WriteStartElement("Page");
                    foreach (PreparedObject o in page.Objects)
                    {
                        w.WriteStartElement("Text");
                        w.WriteAttributeString("Left", o.Left.ToString(CultureInfo.InvariantCulture));
                        w.WriteAttributeString("Top", o.Top.ToString(CultureInfo.InvariantCulture));
                        w.WriteAttributeString("Text", o.Text);
                        w.WriteEndElement();
                    }
                    w.WriteEndElement();
                }
                w.WriteEndElement();
            }
        }

        /// <summary>Replaces the prepared pages with those of a file SavePrepared wrote.</summary>
        public void LoadPrepared(string fileName)
        {
            XmlDocument doc = new XmlDocument();
            doc.Load(fileName);
            PreparedPages.Clear();
            foreach (XmlItem p in doc.Root.Items)
            {
                PreparedPage page = new PreparedPage();
                foreach (XmlItem t in p.Items)
                {
                    page.Objects.Add(new PreparedObject { Left = Number(t, "Left"), Top = Number(t, "Top"), Text = t.GetProp("Text") });
                }
                PreparedPages.Add(page);
            }
        }
    }
}
