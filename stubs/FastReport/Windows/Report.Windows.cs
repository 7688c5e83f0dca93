// Plain stand-in for FastReport.NET's windows: the report's preview window (Show, ShowPrepared) and a plain
// designer window that lists the report's objects (Design); the real designer isn't rebuilt.
using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

namespace FastReport
{
    public partial class Report
    {
        /// <summary>The open preview's control; null while no preview is open.</summary>
        public PreviewControl Preview { get; private set; }

        /// <summary>True while the designer window is open.</summary>
        public bool IsDesigning { get; private set; }

        /// <summary>Prepares the report (FinishReport fires) and shows its pages.</summary>
        public void Show(bool modal)
        {
            Prepare();
            Mostrar(modal);
        }

        /// <summary>Shows the prepared pages, preparing them first when there are none.</summary>
        public void ShowPrepared(bool modal)
        {
            // The pages come from an earlier run, which already fired FinishReport.
            if (PreparedPages.Count == 0) { Prepare(); }
            Mostrar(modal);
        }

        private void Mostrar(bool modal)
        {
            PreviewForm form = new PreviewForm(this);
            Preview = form.Preview;
            form.FormClosed += (s, e) => { Preview = null; };
            if (!modal)
            {
                form.Show();
                return;
            }
            using (form) { form.ShowDialog(); }
        }

        /// <summary>Opens the designer window: the report's objects as a tree.</summary>
        public void Design(bool modal)
        {
            Form form = new Form();
            form.Text = "Designer - " + Path.GetFileName(FileName ?? "");
            form.ClientSize = new Size(500, 600);
            TreeView tree = new TreeView { Dock = DockStyle.Fill };
            foreach (Base obj in ChildObjects) { tree.Nodes.Add(Nodo(obj)); }
            tree.ExpandAll();
            form.Controls.Add(tree);
            form.FormClosed += (s, e) => { IsDesigning = false; };
            IsDesigning = true;
            if (!modal)
            {
                form.Show();
                return;
            }
            using (form) { form.ShowDialog(); }
        }

        private static TreeNode Nodo(Base obj)
        {
            TreeNode node = new TreeNode(obj.Name + " (" + obj.GetType().Name + ")");
            foreach (Base child in obj.ChildObjects) { node.Nodes.Add(Nodo(child)); }
            return node;
        }
    }
}
