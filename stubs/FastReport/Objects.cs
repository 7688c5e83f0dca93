// Plain stand-in for FastReport.NET: the report's objects as a template (.frx) loads them.
// A tree of named objects; bands and texts hold what Report.Prepare needs to print them.
using System;
using System.Collections.Generic;
using System.Globalization;
using FastReport.Utils;

namespace FastReport
{
    public class Base
    {
        internal readonly List<Base> Children = new List<Base>();

        public string Name { get; set; }
        public Base Parent { get; set; }

        /// <summary>The objects directly below this one.</summary>
        public List<Base> ChildObjects { get { return new List<Base>(Children); } }

        /// <summary>Every object below this one, depth first.</summary>
        public List<Base> AllObjects
        {
            get
            {
                List<Base> all = new List<Base>();
                foreach (Base c in Children) { all.Add(c); all.AddRange(c.AllObjects); }
                return all;
            }
        }

        internal virtual void Read(XmlItem item)
        {
            Name = item.GetProp("Name");
        }

        internal static float Number(XmlItem item, string prop)
        {
            float f;
            return float.TryParse(item.GetProp(prop), NumberStyles.Float, CultureInfo.InvariantCulture, out f) ? f : 0;
        }
    }

    public class ReportComponentBase : Base
    {
        public float Left { get; set; }
        public float Top { get; set; }
        public float Height { get; set; }
        public bool Visible { get; set; } = true;

        public event EventHandler BeforePrint;
        public event EventHandler AfterPrint;
        public event EventHandler AfterData;

        internal void OnBeforePrint() { if (BeforePrint != null) BeforePrint(this, EventArgs.Empty); }
        internal void OnAfterPrint() { if (AfterPrint != null) AfterPrint(this, EventArgs.Empty); }
        internal void OnAfterData() { if (AfterData != null) AfterData(this, EventArgs.Empty); }

        internal override void Read(XmlItem item)
        {
            base.Read(item);
            Left = Number(item, "Left");
            Top = Number(item, "Top");
            Height = Number(item, "Height");
            Visible = item.GetProp("Visible") != "false";
        }
    }

    public class ReportPage : Base { }

    /// <summary>A band prints its objects once; the report's title, headers and footers load as this.</summary>
    public class BandBase : ReportComponentBase { }

    /// <summary>Prints once per row of its data source (the rows of the relation's child rows when nested).</summary>
    public class DataBand : BandBase
    {
        public string DataSource { get; set; }

        internal override void Read(XmlItem item)
        {
            base.Read(item);
            DataSource = item.GetProp("DataSource");
        }
    }

    /// <summary>Prints after its parent band, each time the parent prints.</summary>
    public class ChildBand : BandBase { }

    /// <summary>Prints before the rows of the DataBand it sits in.</summary>
    public class DataHeaderBand : BandBase { }

    /// <summary>Prints after the rows of the DataBand it sits in.</summary>
    public class DataFooterBand : BandBase { }

    public class TextObject : ReportComponentBase
    {
        public string Text { get; set; }
        public object Value { get; set; }
        public FastReport.Format.FormatBase Format { get; set; } = new FastReport.Format.GeneralFormat();

        internal override void Read(XmlItem item)
        {
            base.Read(item);
            Text = item.GetProp("Text");
        }
    }

    public class PictureObject : ReportComponentBase
    {
        public string DataColumn { get; set; }
        public string ImageLocation { get; set; }

        internal override void Read(XmlItem item)
        {
            base.Read(item);
            DataColumn = item.GetProp("DataColumn");
            ImageLocation = item.GetProp("ImageLocation");
        }
    }
}
