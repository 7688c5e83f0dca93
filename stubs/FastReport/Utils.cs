// Plain stand-in for FastReport.NET's utilities: the locale call, the global settings, a small XML reader and the
// description of a registered object (an export in the preview's menus).
using System;
using System.Collections.Generic;
using System.IO;

namespace FastReport.Utils
{
    public static class Res
    {
        /// <summary>Taken and not used: the stand-in's windows are in English.</summary>
        public static void LoadLocale(string locale)
        {
        }
    }

    public class DesignerRestrictions
    {
        public bool DontCreateReport { get; set; }
        public bool DontShowRecentFiles { get; set; }
        public bool DontLoadReport { get; set; }
    }

    public class DesignerSettings
    {
        public DesignerRestrictions Restrictions { get; } = new DesignerRestrictions();
    }

    public class EmailSettings
    {
        public bool AllowUI { get; set; } = true;
        public bool EnableSSL { get; set; }
        public bool UseMAPI { get; set; }
        public string Host { get; set; }
        public int Port { get; set; } = 25;
        public string UserName { get; set; }
        public string Password { get; set; }
        public string Name { get; set; }
        public string Address { get; set; }
        public string MessageTemplate { get; set; }
    }

    public static class Config
    {
        public static DesignerSettings DesignerSettings { get; } = new DesignerSettings();
        public static EmailSettings EmailSettings { get; } = new EmailSettings();
    }

    public class ObjectInfo
    {
        public ObjectInfo(Type obj, string text)
        {
            Object = obj;
            Text = text;
        }

        public Type Object { get; set; }
        public string Text { get; set; }
    }

    /// <summary>An element: its name, its attributes (GetProp) and its child elements.</summary>
    public class XmlItem
    {
        private readonly Dictionary<string, string> mProps = new Dictionary<string, string>();

        public string Name { get; private set; }
        public List<XmlItem> Items { get; } = new List<XmlItem>();

        /// <summary>The attribute's value; "" when it is absent.</summary>
        public string GetProp(string name)
        {
            string value;
            return mProps.TryGetValue(name, out value) ? value : "";
        }

        internal static XmlItem Read(System.Xml.XmlElement e)
        {
            XmlItem item = new XmlItem { Name = e.Name };
            foreach (System.Xml.XmlAttribute a in e.Attributes) item.mProps[a.Name] = a.Value;
            foreach (System.Xml.XmlNode n in e.ChildNodes)
            {
                // Only child elements are kept. Any text or CDATA inside an element is dropped,
                // whereas FastReport's own XmlItem keeps an element's text in its Value property.
                if (n is System.Xml.XmlElement) item.Items.Add(Read((System.Xml.XmlElement)n));
            }
            return item;
        }
    }

    public class XmlDocument
    {
        public XmlItem Root { get; private set; }

        public void Load(string fileName)
        {
            using (FileStream stream = File.OpenRead(fileName))
            {
                Load(stream);
            }
        }

        public void Load(Stream stream)
        {
            System.Xml.XmlDocument doc = new System.Xml.XmlDocument();
            doc.Load(stream);
            Root = XmlItem.Read(doc.DocumentElement);
        }
    }
}
