// Plain stand-in for FastReport.NET's windows: the toolbar items of its preview (the DotNetBar
// item classes that FastReport ships). They only hold what the preview's strip shows and raise
// Click; PreviewControl draws them as a Windows Forms ToolStrip.
using System;
using System.Drawing;

namespace FastReport.DevComponents.DotNetBar
{
    public class BaseItem
    {
        private readonly SubItemsCollection mSubItems = new SubItemsCollection();

        public string Name { get; set; }
        public string Text { get; set; }
        public string Tooltip { get; set; }
        public object Tag { get; set; }
        public bool Visible { get; set; } = true;
        public SubItemsCollection SubItems { get { return mSubItems; } }

        public event EventHandler Click;

        /// <summary>Raises Click, as a press on the item's button does.</summary>
        public void RaiseClick()
        {
            if (Click != null) { Click(this, EventArgs.Empty); }
        }
    }

    public class ButtonItem : BaseItem
    {
        public ButtonItem() { }
        public ButtonItem(string name, string text) { Name = name; Text = text; }

        public Image Image { get; set; }
        public bool AutoExpandOnClick { get; set; }
        public bool AutoExpandMenuItem { get; set; }
    }

    public class SubItemsCollection : System.Collections.ObjectModel.Collection<BaseItem> { }

    /// <summary>A tool bar: its items, in order.</summary>
    public class Bar
    {
        private readonly SubItemsCollection mItems = new SubItemsCollection();
        public SubItemsCollection Items { get { return mItems; } }
    }
}
