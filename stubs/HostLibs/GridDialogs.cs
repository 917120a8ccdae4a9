// Stand-in for the host's control library dialogs (GProWpfCtrlLib), as plain WinForms dialogs.
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace GProWpfCtrlLib
{
    /// <summary>Dialog that lists the plant's CPU stations with a check box each (activated or not).</summary>
    public partial class CtrlEditActivatedStationProzessview : Form
    {
        public partial class CpuItem
        {
            public uint Station { get; set; }
            public string IpAdress { get; set; }
            public string GerateTyp { get; set; }
            public bool Activated { get; set; }
            public override string ToString() => $"{Station}  {GerateTyp}  {IpAdress}";
        }

        private readonly Dictionary<uint, CpuItem> m_tabCpu;
        private readonly List<CpuItem> m_listCpu;
        private readonly CheckedListBox m_list = new CheckedListBox { Dock = DockStyle.Fill, CheckOnClick = true, IntegralHeight = false };

        public CtrlEditActivatedStationProzessview(Dictionary<uint, CpuItem> tabCpu)
        {
            m_tabCpu = tabCpu ?? new Dictionary<uint, CpuItem>();
            m_listCpu = m_tabCpu.Values.OrderBy(x => x.Station).ToList();
            Text = "Stationen";
            StartPosition = FormStartPosition.CenterParent;
            FormBorderStyle = FormBorderStyle.SizableToolWindow;
            ClientSize = new Size(360, 300);
            foreach (CpuItem item in m_listCpu) m_list.Items.Add(item, item.Activated);
            Controls.Add(m_list);
            SaPluginInterface.DlgUtil.AddButtons(this, true);
        }

        /// <summary>true when confirmed with OK; the check marks are then written to the CpuItems.</summary>
        public new bool? ShowDialog()
        {
            if (base.ShowDialog() != DialogResult.OK) return false;
            for (int i = 0; i < m_listCpu.Count; i++) m_listCpu[i].Activated = m_list.GetItemChecked(i);
            return true;
        }

        public Dictionary<uint, CpuItem> Result => m_tabCpu;
    }

    /// <summary>Information dialog with a text, a detail text and up to two answer buttons.</summary>
    public partial class CtrlDlgInfoAndResponse : Form
    {
        public class DefinitionSize
        {
            public int Width { get; set; }
            public int Height { get; set; }
        }

        public class DefinitionButtons
        {
            public string Btn2 { get; set; }
        }

        private readonly string m_strBtn1;
        private readonly Label m_lblText = new Label { Dock = DockStyle.Top, AutoSize = false, Height = 80, Padding = new Padding(6) };
        private readonly TextBox m_txtInfo = new TextBox { Dock = DockStyle.Fill, Multiline = true, ReadOnly = true, ScrollBars = ScrollBars.Both, WordWrap = false };
        private readonly FlowLayoutPanel m_buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, Height = 38, FlowDirection = FlowDirection.RightToLeft, Padding = new Padding(4) };

        public CtrlDlgInfoAndResponse(string strTitle, string strText, string strBtn1)
        {
            m_strBtn1 = strBtn1;
            Text = strTitle;
            m_lblText.Text = strText;
            StartPosition = FormStartPosition.CenterParent;
            ClientSize = new Size(500, 400);
            Controls.Add(m_txtInfo);
            Controls.Add(m_lblText);
            Controls.Add(m_buttons);
        }

        public string TextInfo { get => m_txtInfo.Text; set => m_txtInfo.Text = value; }

        public DefinitionSize ExtSize
        {
            set { if (value != null) Size = new Size(value.Width, value.Height); }
        }

        public DefinitionButtons ExtButton { get; set; }

        /// <summary>Key of the button the dialog was closed with (null when closed otherwise).</summary>
        public string DialogResponse { get; private set; }

        /// <summary>true when one of the answer buttons closed the dialog.</summary>
        public new bool? ShowDialog()
        {
            DialogResponse = null;
            m_buttons.Controls.Clear();
            if (!string.IsNullOrEmpty(ExtButton?.Btn2)) AddButton(ExtButton.Btn2);
            if (!string.IsNullOrEmpty(m_strBtn1)) AddButton(m_strBtn1);
            base.ShowDialog();
            return DialogResponse != null;
        }

        private void AddButton(string strKey)
        {
            var btn = new Button { Text = IXRIRIO.E33_Utils.GrafPro.LangUtils.TranslateCond(strKey), AutoSize = true, MinimumSize = new Size(80, 26) };
            btn.Click += (s, e) => { DialogResponse = strKey; Close(); };
            m_buttons.Controls.Add(btn);
        }
    }
}
