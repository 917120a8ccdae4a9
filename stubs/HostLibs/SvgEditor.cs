// Stand-in for the host's graphic editor library (SVGLibEditor): display formats, the empty work sheet,
// a plain editor dialog, the web page exporter and the multi-language comment dialog.

using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using System.Xml.Linq;
using IXRIRIO.E33_Utils;
using SA_GProManageDpLib;

namespace SVGLibEditor
{
    /// <summary>The display formats a graphic can be made for.</summary>
    public static class Display
    {
        public class Definition
        {
            public class Browser
            {
                public Browser(string strTarget, Size size) { Target = strTarget; Size = size; }
                public string Target { get; }
                public Size Size { get; }
            }

            public Definition(string strID, string strFormat, Size size, Browser medium, bool bUsedAsNewContainer)
            {
                ID = strID; Format = strFormat; Size = size; Medium = medium; UsedAsNewContainer = bUsedAsNewContainer;
            }

            public string ID { get; }
            public string Format { get; }
            public Size Size { get; }
            public Browser Medium { get; }
            public bool UsedAsNewContainer { get; }

            public override string ToString() { return Format + " (" + Size.Width + " x " + Size.Height + ")"; }
        }

        private class Entry
        {
            public Definition Def;
            public string ExtCompress, ExtPlain;
        }

        /// <summary>The browser page, the 6610 panel and the GE6611 wide panel.</summary>
        private static readonly Entry[] s_entries =
        {
            new Entry { Def = new Definition("5E0F6A3C-2B71-4D8E-9A47-3C1B0D8E6F21", "Browser 16:9", new Size(1920, 1080),
                new Definition.Browser("Browser", new Size(1920, 1080)), false), ExtCompress = "jpv", ExtPlain = "xpv" },
            new Entry { Def = new Definition("8C3D2E91-47A5-4F0B-B6E2-91D7A4C35B08", "Panel 6610", new Size(800, 480),
                new Definition.Browser("Panel 6610", new Size(800, 480)), true), ExtCompress = "jgui", ExtPlain = "xgui" },
            new Entry { Def = new Definition("BEA0415A-1B2A-4CB3-AB45-A184467BBC78", "GE6611 21:9", new Size(2560, 1080),
                new Definition.Browser("GE6611", new Size(2560, 1080)), true), ExtCompress = "jgui", ExtPlain = "xgui" },
        };

        public static IEnumerable<Definition> SupportedDisplay { get { return s_entries.Select(e => e.Def); } }

        public static Definition GetDisplayDefinition(string strID)
        {
            return s_entries.FirstOrDefault(e => e.Def.ID == strID)?.Def;
        }

        /// <summary>The format's text; an unknown ID is given back as it is.</summary>
        public static string GetDisplayText(string strID)
        {
            Definition def = GetDisplayDefinition(strID);
            return def != null ? def.ToString() : strID;
        }

        /// <summary>File extensions (compact / readable) of a format's page file; "" or unknown is the browser page.</summary>
        public static void GetFileExtension(ref string strExtCompress, ref string strExtPlain, string strID)
        {
            Entry e = s_entries.FirstOrDefault(x => x.Def.ID == strID) ?? s_entries[0];
            strExtCompress = e.ExtCompress;
            strExtPlain = e.ExtPlain;
        }

        /// <summary>An empty work sheet in the format's size; "" or unknown gives the default work sheet.</summary>
        public static StringBuilder GetEmptyGrafikDataWithFormat(string strID)
        {
            Definition def = GetDisplayDefinition(strID);
            return def == null ? DlgXamlVecEditor.GetDefaultWorkSheet() : WorkSheet.Create(def.ID, def.Size);
        }

        internal static Definition Default { get { return s_entries[0].Def; } }
    }

    /// <summary>The editor's graphic data: a GraphicWorkSheet with GraphicContentControlItem children
    /// (each with Id, Kind, Bounds "x y w h", optional DataPoint and Text).</summary>
    internal static class WorkSheet
    {
        internal static StringBuilder Create(string strFormat, Size size)
        {
            var doc = new XDocument(new XDeclaration("1.0", "utf-8", null),
                new XElement("GraphicWorkSheet",
                    new XAttribute("Version", "1.0"), new XAttribute("Format", strFormat),
                    new XAttribute("Width", size.Width), new XAttribute("Height", size.Height),
                    new XAttribute("Background", "#FFFFFFFF")));
            return new StringBuilder(doc.Declaration + Environment.NewLine + doc.ToString());
        }

        /// <summary>The data points linked in graphic data: DataPoint elements of a work sheet and
        /// ixririo:id of the ixririo:cfg elements of an SVG plan ("0x…" hex or decimal; 0 is no link).</summary>
        internal static List<uint> UsedDataPoints(XDocument doc)
        {
            var ids = new List<uint>();
            XName cfg = SL_SvgObjectLib.SvgXDocument.IXRIRIO_XNAME("cfg");
            XName id = SL_SvgObjectLib.SvgXDocument.IXRIRIO_XNAME("id");
            IEnumerable<string> values = doc.Descendants("DataPoint").Select(e => e.Value)
                .Concat(doc.Descendants(cfg).Select(e => (string)e.Attribute(id)));
            foreach (string s in values)
            {
                uint v;
                string t = (s ?? "").Trim();
                bool ok = t.StartsWith("0x", StringComparison.OrdinalIgnoreCase)
                    ? uint.TryParse(t.Substring(2), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out v)
                    : uint.TryParse(t, NumberStyles.Integer, CultureInfo.InvariantCulture, out v);
                if (ok && v != 0 && !ids.Contains(v)) ids.Add(v);
            }
            return ids;
        }
    }

    /// <summary>The graphic editor: shows a graphic's name, comment and work sheet for editing. On OK the name and
    /// comment go to the description provider, the animations (items and their data points) to the editor manager,
    /// and GrafikData holds the checked new data.</summary>
    public class DlgXamlVecEditor : Form
    {
        private readonly TextBox m_txtData, m_txtName, m_txtComment;
        private readonly Label m_lblInfo;
        private readonly string m_strOriginal, m_strName, m_strComment;
        private readonly IRequestDescriptionGrafik m_iDescription;
        private readonly IVecEditorManager m_iManager;

        public static StringBuilder GetDefaultWorkSheet()
        {
            return WorkSheet.Create("", Display.Default.Size);
        }

        public DlgXamlVecEditor(uint uiID, string strFormat, string strGrafikData, IRequestDescriptionGrafik iDescription, IVecEditorManager iManager)
        {
            ID = uiID;
            Format = strFormat ?? "";
            m_iDescription = iDescription;
            m_iManager = iManager;
            m_strOriginal = string.IsNullOrEmpty(strGrafikData) ? Display.GetEmptyGrafikDataWithFormat(Format).ToString() : strGrafikData;
            GrafikData = m_strOriginal;
            m_strName = iDescription.GetName(uiID) ?? "";
            m_strComment = iDescription.GetComment(uiID) ?? "";

            Text = (m_strName.Length > 0 ? m_strName : "0x" + uiID.ToString("X8")) + (Format.Length > 0 ? " - " + Display.GetDisplayText(Format) : "");
            ClientSize = new Size(760, 560);
            StartPosition = FormStartPosition.CenterParent;

            var head = new TableLayoutPanel { Dock = DockStyle.Top, Height = 84, ColumnCount = 2, RowCount = 3 };
            head.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 90));
            head.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100));
            m_txtName = new TextBox { Dock = DockStyle.Fill, Text = m_strName };
            m_txtComment = new TextBox { Dock = DockStyle.Fill, Text = m_strComment };
            m_lblInfo = new Label { Dock = DockStyle.Fill, TextAlign = ContentAlignment.MiddleLeft };
            head.Controls.Add(new Label { Text = "Name", TextAlign = ContentAlignment.MiddleLeft }, 0, 0);
            head.Controls.Add(m_txtName, 1, 0);
            head.Controls.Add(new Label { Text = "Comment", TextAlign = ContentAlignment.MiddleLeft }, 0, 1);
            head.Controls.Add(m_txtComment, 1, 1);
            head.Controls.Add(m_lblInfo, 1, 2);

            m_txtData = new TextBox { Dock = DockStyle.Fill, Multiline = true, ScrollBars = ScrollBars.Both, WordWrap = false,
                Font = new Font(FontFamily.GenericMonospace, 9f), Text = m_strOriginal };
            m_txtData.TextChanged += (s, e) => ShowInfo();
            var ok = new Button { Text = "OK", Width = 90 };
            var cancel = new Button { Text = "Cancel", Width = 90, DialogResult = DialogResult.Cancel };
            ok.Click += (s, e) => Accept();
            // Das Fenster ist nicht modal: DialogResult allein schließt es nicht.
            cancel.Click += (s, e) => Close();
            var buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, Height = 36, FlowDirection = FlowDirection.RightToLeft };
            buttons.Controls.Add(cancel);
            buttons.Controls.Add(ok);
            Controls.Add(m_txtData);
            Controls.Add(head);
            Controls.Add(buttons);
            CancelButton = cancel;
            ShowInfo();
        }

        public uint ID { get; }
        public string Format { get; }
        public string GrafikData { get; private set; }

        private void ShowInfo()
        {
            try
            {
                XDocument doc = XDocument.Parse(m_txtData.Text);
                XElement r = doc.Root;
                m_lblInfo.Text = string.Format("{0} x {1}, {2} item(s), {3} data point(s)",
                    (string)r.Attribute("Width") ?? (string)r.Attribute("width"), (string)r.Attribute("Height") ?? (string)r.Attribute("height"),
                    r.Elements("GraphicContentControlItem").Count(), WorkSheet.UsedDataPoints(doc).Count);
            }
            catch (System.Xml.XmlException ex)
            {
                m_lblInfo.Text = ex.Message;
            }
        }

        private void Accept()
        {
            XDocument doc;
            try
            {
                doc = XDocument.Parse(m_txtData.Text);
            }
            catch (System.Xml.XmlException ex)
            {
                MessageBox.Show(this, ex.Message, Text, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }
            if (m_txtName.Text != m_strName)
            {
                if (!m_iDescription.IsValidName(ID, m_txtName.Text))
                {
                    MessageBox.Show(this, m_txtName.Text, Text, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    return;
                }
                m_iDescription.SetName(ID, m_txtName.Text);
            }
            if (m_txtComment.Text != m_strComment) m_iDescription.SetComment(ID, m_txtComment.Text);
            GrafikData = m_txtData.Text;
            m_iManager.SetListConfiguredAnimation(GrafikData != m_strOriginal ? 1 : 0, BuildAnimations(doc));
            DialogResult = DialogResult.OK;
            Close();
        }

        /// <summary>One animation per work sheet item (key: its Id) with its data point; what was known of an
        /// unchanged animation is kept.</summary>
        private ListConfiguredAnimation.DataConfiguredAnimation BuildAnimations(XDocument doc)
        {
            ListConfiguredAnimation.DataConfiguredAnimation old = m_iManager.GetListConfiguredAnimation(Format);
            Display.Definition def = Display.GetDisplayDefinition(Format);
            var dca = new ListConfiguredAnimation.DataConfiguredAnimation { IdGrafikFormat = Format, TextGrafikFormat = def != null ? def.Format : "" };
            foreach (XElement item in doc.Root.Elements("GraphicContentControlItem"))
            {
                string key = ((string)item.Element("Id") ?? "").Trim();
                if (key.Length == 0 || dca.Tab.ContainsKey(key)) continue;
                List<uint> dp = WorkSheet.UsedDataPoints(new XDocument(new XElement(item)));
                uint id = dp.Count > 0 ? dp[0] : 0;
                ListConfiguredAnimation.ItemConfiguredAnimation prev = null;
                if (old != null && old.Tab.TryGetValue(key, out prev) && prev.ID == id)
                    dca.Tab.Add(key, prev);
                else
                    dca.Tab.Add(key, new ListConfiguredAnimation.ItemConfiguredAnimation { ID = id, PropertiesChanged = prev != null });
            }
            return dca;
        }
    }

    /// <summary>Writes a graphic's page files for the web: the readable file (indented XML) and the compact file
    /// (one line when SvgCompressXml is set), both carrying a PageIni element with the export settings.</summary>
    public class ExportWebDataVecEditor
    {
        public class DataCreator
        {
            public DataCreator(string strNameAnlage, uint uiID, string strData, string strFileCompress, string strFilePlain, string strFormatID, string strRatio)
            {
                NameAnlage = strNameAnlage; ID = uiID; Data = strData; FileCompress = strFileCompress; FilePlain = strFilePlain;
                FormatID = strFormatID; Ratio = strRatio;
            }
            public string NameAnlage { get; }
            public uint ID { get; }
            public string Data { get; }
            public string FileCompress { get; }
            public string FilePlain { get; }
            public string FormatID { get; }
            public string Ratio { get; }
        }

        public class IniCreator
        {
            public string FileNameExtension { get; set; } = "";
            public string VorlageJavaScript { get; set; } = "";
            public uint ConfigFlags { get; set; }
            public IRequestDatenpunkte IFRequestdatenpunkte { get; set; }
            public IRequestLanguageSupport IFRequestLangSupport { get; set; }
            public IRequestDescriptionGrafik IFRequestDescription { get; set; }
        }

        /// <summary>Writes both files; gives "" on success, otherwise the error text.</summary>
        public static string CreateWebDataForBrowser(DataCreator data, IniCreator ini)
        {
            if (string.IsNullOrWhiteSpace(data.Data)) return "graphic 0x" + data.ID.ToString("X8") + " has no data";
            XDocument doc;
            try
            {
                doc = XDocument.Parse(data.Data);
            }
            catch (System.Xml.XmlException ex)
            {
                return "graphic 0x" + data.ID.ToString("X8") + ": " + ex.Message;
            }

            List<uint> used = WorkSheet.UsedDataPoints(doc);
            foreach (uint dp in used) ini.IFRequestdatenpunkte.SetUsedDPinSVG(dp, data.ID);

            string script = Path.GetFileName(ini.VorlageJavaScript);
            if ((ini.ConfigFlags & (uint)SFU.ConfigCompress.IniCompressJScriptAsSMX) != 0)
                script = Path.ChangeExtension(script, "smx");

            var pageIni = new XElement("PageIni",
                new XAttribute("Project", data.NameAnlage ?? ""),
                new XAttribute("ID", "0x" + data.ID.ToString("X8")),
                new XAttribute("Name", ini.IFRequestDescription?.GetName(data.ID) ?? ""),
                new XAttribute("Format", data.FormatID),
                new XAttribute("Ratio", data.Ratio),
                new XAttribute("DataExtension", ini.FileNameExtension),
                new XAttribute("Script", script),
                new XAttribute("ConfigFlags", "0x" + ini.ConfigFlags.ToString("X8")),
                new XAttribute("UsedDP", string.Join(" ", used.Select(u => "0x" + u.ToString("X8")))));
            if ((ini.ConfigFlags & (uint)SFU.ConfigCompress.IniWrite_DevelopFlag) != 0)
                pageIni.Add(new XAttribute("Develop", "1"));
            doc.Root.AddFirst(pageIni);

            bool bCompact = (ini.ConfigFlags & (uint)SFU.ConfigCompress.SvgCompressXml) != 0;
            var utf8 = new UTF8Encoding(false);
            string decl = "<?xml version=\"1.0\" encoding=\"utf-8\"?>";
            File.WriteAllText(data.FilePlain, decl + Environment.NewLine + doc.Root.ToString(SaveOptions.None), utf8);
            File.WriteAllText(data.FileCompress, decl + (bCompact ? "" : Environment.NewLine) + doc.Root.ToString(bCompact ? SaveOptions.DisableFormatting : SaveOptions.None), utf8);
            return "";
        }
    }

    /// <summary>Edits a comment text (all its languages as stored) for the item named by its path.</summary>
    public class DlgEditMultiLanguageComment : Form
    {
        private readonly TextBox m_txt;

        public DlgEditMultiLanguageComment(string strPath, string strText)
        {
            Text = strPath ?? "";
            ClientSize = new Size(520, 260);
            StartPosition = FormStartPosition.CenterParent;
            ChangedText = strText ?? "";
            m_txt = new TextBox { Dock = DockStyle.Fill, Multiline = true, ScrollBars = ScrollBars.Vertical, AcceptsReturn = true, Text = ChangedText };
            var ok = new Button { Text = "OK", Width = 90, DialogResult = DialogResult.OK };
            var cancel = new Button { Text = "Cancel", Width = 90, DialogResult = DialogResult.Cancel };
            ok.Click += (s, e) => ChangedText = m_txt.Text;
            var buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, Height = 36, FlowDirection = FlowDirection.RightToLeft };
            buttons.Controls.Add(cancel);
            buttons.Controls.Add(ok);
            Controls.Add(m_txt);
            Controls.Add(new Label { Dock = DockStyle.Top, Height = 22, Text = strPath ?? "" });
            Controls.Add(buttons);
            CancelButton = cancel;
        }

        /// <summary>The text as given, or as edited when the dialog was closed with OK.</summary>
        public string ChangedText { get; private set; }
    }
}
