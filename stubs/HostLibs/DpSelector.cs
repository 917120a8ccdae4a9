// Stand-in for the host's data-point selection library (SA_GProManageDpLib): selector list, drop-down and dialog as plain WinForms controls.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace SA_GProManageDpLib
{
    public enum SelectionMode { Single_Selection, MULTI_CLICK, MultiExtended = MULTI_CLICK }
    /// <summary>DP_GLOB/Both: the search looks at name and comment; Link_over_Point: at the name only.</summary>
    public enum SearchListMode { DP_GLOB, Both = DP_GLOB, Link_over_Point }
    public enum SearchListCaseSensitive { INSENSITIVE, NonSensitive = INSENSITIVE, Ignore_Case = INSENSITIVE }

    /// <summary>Called with the selector as sender and the chosen entries; true closes the selector.</summary>
    public delegate bool OnActionMultiDpSelector(object sender, List<ItemDpSelector> selItems);

    /// <summary>Description of one data point handed to the editor and the selector.</summary>
    public partial class ItemDpObject
    {
        public class FilterObject
        {
            public FilterObject(List<string> listFilter) { Filter = listFilter ?? new List<string>(); }
            public List<string> Filter { get; }
        }

        public ItemDpObject(uint uiId, string strName, string strObjectType, string strDescription, string strProperties, string strText)
            : this(uiId, strName, strObjectType, strDescription, strProperties, strText, false, false, false) { }

        public ItemDpObject(uint uiId, string strName, string strObjectType, string strDescription, string strProperties, string strText,
                            bool bIsPara, bool bIsListPara, bool bIsKennlinie)
        {
            Id = uiId;
            Name = strName ?? "";
            ObjectType = strObjectType ?? "";
            Properties = strProperties ?? "";
            IsPara = bIsPara;
        }

        public uint Id { get; }
        public string Name { get; }
        public string ObjectType { get; }
        public string Properties { get; }
        public bool IsPara { get; }

        /// <summary>true without filter entries, else when the object type contains one of them (case ignored).</summary>
        public bool UseFilter(FilterObject oFilter)
        {
            if (oFilter.Filter.Count == 0) return true;
            return oFilter.Filter.Any(f => !string.IsNullOrEmpty(f) && ObjectType.IndexOf(f, StringComparison.OrdinalIgnoreCase) >= 0);
        }
    }

    public partial class ItemDpObjectEx : ItemDpObject
    {
        public ItemDpObjectEx(uint uiId, string strName, string strTyp, string strDescription, string strProperties, string strText,
                              object oScrollSchritt, KeyValuePair<string, int> securityRole)
            : base(uiId, strName, strTyp, strDescription, strProperties, strText) { }
    }

    /// <summary>One entry of a selector list.</summary>
    public partial class ItemDpSelector
    {
        public ItemDpSelector(uint uiId, string strName, string strComment, string strImage, ItemDpObject oDpObject)
        {
            Id = uiId;
            Name = strName ?? "";
            Comment = strComment ?? "";
            Image = strImage;
            DpObject = oDpObject;
        }
        public uint Id { get; }
        public string Name { get; }
        public string Comment { get; }
        public string Image { get; }
        public ItemDpObject DpObject { get; }
        public override string ToString() => Name;
    }

    /// <summary>Entries and their images for a selector.</summary>
    public partial class ItemDpSelectorList
    {
        internal readonly List<ItemDpSelector> Items = new List<ItemDpSelector>();
        internal readonly Dictionary<string, Image> Images = new Dictionary<string, Image>();

        public void AddItem(uint uiId, string strName, string strComment)
        {
            Items.Add(new ItemDpSelector(uiId, strName, strComment, null, null));
        }

        public void AddItemEx(ItemDpObject oDpObject, string strComment, string strImage)
        {
            Items.Add(new ItemDpSelector(oDpObject.Id, oDpObject.Name, strComment, strImage, oDpObject));
        }

        public void AddImage(string strKey, Image image)
        {
            if (strKey != null && image != null && !Images.ContainsKey(strKey)) Images.Add(strKey, image);
        }
    }

    public partial interface InterfaceDpSelector
    {
        event OnActionMultiDpSelector DoActionMultiSelect;
        SelectionMode ModeSelection { get; set; }
        SearchListMode Mode { get; set; }
        SearchListCaseSensitive CaseSensitive { get; set; }
        bool UseRegEx { get; set; }
        string SearchString { get; set; }
        object MyTag { get; set; }
        void InitializeListSelector(ItemDpSelectorList list, Dictionary<uint, object> tabInList);
    }

    /// <summary>Search box and list of entries; entries already in use are shown grey.</summary>
    internal class DpSelectorPanel : UserControl, InterfaceDpSelector
    {
        private readonly TextBox m_search = new TextBox { Dock = DockStyle.Top };
        private readonly ListView m_list = new ListView
        {
            Dock = DockStyle.Fill, View = View.Details, FullRowSelect = true, HideSelection = false, MultiSelect = false
        };
        private ItemDpSelectorList m_items = new ItemDpSelectorList();
        private Dictionary<uint, object> m_tabInList = new Dictionary<uint, object>();
        private SelectionMode m_modeSelection;

        public event OnActionMultiDpSelector DoActionMultiSelect;
        internal event EventHandler Done;

        public DpSelectorPanel(bool bWithButton)
        {
            m_list.Columns.Add("Name", 220);
            m_list.Columns.Add("Kommentar", 200);
            m_list.SmallImageList = new ImageList();
            m_list.DoubleClick += (s, e) => Apply();
            m_list.KeyDown += (s, e) => { if (e.KeyCode == Keys.Enter) Apply(); };
            m_search.TextChanged += (s, e) => Fill();
            Controls.Add(m_list);
            Controls.Add(m_search);
            if (bWithButton)
            {
                var btn = new Button { Text = "Einfügen", Dock = DockStyle.Bottom };
                btn.Click += (s, e) => Apply();
                Controls.Add(btn);
            }
        }

        public SelectionMode ModeSelection
        {
            get => m_modeSelection;
            set { m_modeSelection = value; m_list.MultiSelect = value != SelectionMode.Single_Selection; }
        }
        public SearchListMode Mode { get; set; }
        public SearchListCaseSensitive CaseSensitive { get; set; }
        public bool UseRegEx { get; set; }
        public string SearchString { get => m_search.Text; set => m_search.Text = value ?? ""; }
        public object MyTag { get; set; }

        public void InitializeListSelector(ItemDpSelectorList list, Dictionary<uint, object> tabInList)
        {
            m_items = list ?? new ItemDpSelectorList();
            m_tabInList = tabInList ?? new Dictionary<uint, object>();
            m_list.SmallImageList.Images.Clear();
            foreach (var kvp in m_items.Images) m_list.SmallImageList.Images.Add(kvp.Key, kvp.Value);
            Fill();
        }

        /// <summary>Case is ignored (the plug-in searches neither case-sensitively nor with regular expressions).</summary>
        private bool Matches(ItemDpSelector item) =>
            ShowsSearch(item.Name) || (Mode != SearchListMode.Link_over_Point && ShowsSearch(item.Comment));

        private bool ShowsSearch(string strText) => strText.IndexOf(m_search.Text, StringComparison.OrdinalIgnoreCase) >= 0;

        private void Fill()
        {
            m_list.BeginUpdate();
            m_list.Items.Clear();
            foreach (ItemDpSelector item in m_items.Items.Where(Matches))
            {
                var lvi = new ListViewItem(new[] { item.Name, item.Comment }) { Tag = item, ImageKey = item.Image ?? "" };
                if (m_tabInList.ContainsKey(item.Id)) lvi.ForeColor = SystemColors.GrayText;
                m_list.Items.Add(lvi);
            }
            m_list.EndUpdate();
        }

        /// <summary>Hands the chosen entries to DoActionMultiSelect.</summary>
        internal void Apply()
        {
            List<ItemDpSelector> sel = m_list.SelectedItems.Cast<ListViewItem>().Select(l => (ItemDpSelector)l.Tag).ToList();
            if (sel.Count == 0) return;
            bool bDone = DoActionMultiSelect == null || DoActionMultiSelect(this, sel);
            if (bDone) Done?.Invoke(this, EventArgs.Empty);
        }
    }

    /// <summary>Drop-down of a menu item that holds a data-point selector.</summary>
    public partial class ToolStripDropDownContainer : ToolStripDropDown
    {
        private readonly DpSelectorPanel m_panel = new DpSelectorPanel(true) { Size = new Size(440, 340) };

        public ToolStripDropDownContainer()
        {
            var host = new ToolStripControlHost(m_panel) { AutoSize = false, Size = m_panel.Size, Margin = Padding.Empty, Padding = Padding.Empty };
            Padding = Padding.Empty;
            Items.Add(host);
            m_panel.Done += (s, e) => Close();
        }

        public InterfaceDpSelector Selector => m_panel;
    }

    /// <summary>Dialog to choose one (or several) entries of a selector list.</summary>
    public partial class DlgDpSelector : Form
    {
        private readonly DpSelectorPanel m_panel = new DpSelectorPanel(false) { Dock = DockStyle.Fill };

        public DlgDpSelector(string strTitle, ItemDpSelectorList list, SelectionMode modeSelection, SearchListMode mode,
                             SearchListCaseSensitive caseSensitive, bool bUseRegEx, string strSearch, Dictionary<uint, object> tabInList)
        {
            Text = strTitle;
            StartPosition = FormStartPosition.CenterParent;
            ClientSize = new Size(480, 420);
            m_panel.ModeSelection = modeSelection;
            m_panel.Mode = mode;
            m_panel.SearchString = strSearch;
            m_panel.InitializeListSelector(list, tabInList);
            m_panel.DoActionMultiSelect += (s, sel) => { SelItem = sel[0]; return true; };
            m_panel.Done += (s, e) => { DialogResult = DialogResult.OK; Close(); };

            var ok = new Button { Text = "OK", Anchor = AnchorStyles.Right | AnchorStyles.Top, Size = new Size(80, 26), Location = new Point(300, 6) };
            ok.Click += (s, e) => m_panel.Apply();
            var cancel = new Button { Text = "Abbrechen", DialogResult = DialogResult.Cancel, Anchor = AnchorStyles.Right | AnchorStyles.Top, Size = new Size(80, 26), Location = new Point(390, 6) };
            var bottom = new Panel { Dock = DockStyle.Bottom, Height = 38, Width = ClientSize.Width };
            bottom.Controls.Add(ok);
            bottom.Controls.Add(cancel);
            Controls.Add(m_panel);
            Controls.Add(bottom);
            CancelButton = cancel;
        }

        /// <summary>The chosen entry (first of the selection).</summary>
        public ItemDpSelector SelItem { get; private set; }

        /// <summary>true when an entry was chosen and confirmed.</summary>
        public new bool? ShowDialog()
        {
            SelItem = null;
            return base.ShowDialog() == DialogResult.OK && SelItem != null;
        }
    }

    /// <summary>Small window that shows a message while a long job runs.</summary>
    public partial class WaitWindowEx : Form
    {
        /// <summary>The plug-in gives no title: the caption is the window's title.</summary>
        public WaitWindowEx(string strTitle, string strCaption, string strMessage)
        {
            Text = strCaption;
            FormBorderStyle = FormBorderStyle.FixedToolWindow;
            ControlBox = false;
            ShowInTaskbar = false;
            TopMost = true;
            StartPosition = FormStartPosition.CenterScreen;
            ClientSize = new Size(340, 90);
            Controls.Add(new Label
            {
                Dock = DockStyle.Fill, TextAlign = ContentAlignment.MiddleCenter, Text = strMessage
            });
            Show();
            Refresh();
        }

        /// <summary>Closes the window (the plug-in never asks to activate the form that was active before).</summary>
        public void Stop(bool bActivateOwner) => Close();
    }
}

namespace SA_GProManageDpLib
{
    /// <summary>Navigation target: an input signal; its plan is the one of the function block it comes from.</summary>
    public partial class ItemDPObjectWithVerbData : SaPluginInterface.IGoObjectNavigateData
    {
        private readonly IXRIRIO.GrafPro.Datentypen.CSaGPItemDatenpunkt m_datenpunkt;
        public ItemDPObjectWithVerbData(IXRIRIO.GrafPro.Datentypen.CSaGPItemDatenpunkt oDatenpunkt) { m_datenpunkt = oDatenpunkt; }
        public uint IdPlan => NavigatePlan.OfFb(m_datenpunkt.Source, a => a.FbCfg.SIG.Items.Contains(m_datenpunkt));
    }

    /// <summary>Navigation target: the connection of a parameter to a function block (the block's plan).</summary>
    public partial class ItemParaObjectWithVerbData : SaPluginInterface.IGoObjectNavigateData
    {
        private readonly IXRIRIO.GrafPro.Datentypen.CSaGPItemParameterConnection m_connection;
        public ItemParaObjectWithVerbData(IXRIRIO.GrafPro.Datentypen.CSaGPItemParameterConnection oConnection) { m_connection = oConnection; }
        public uint IdPlan => NavigatePlan.OfFb(m_connection.IdFB, a => a.FbCfg.PARA.Items.Any(p => p.Verbindungen.Contains(m_connection)));
    }

    internal static class NavigatePlan
    {
        /// <summary>Plan of function block uiIdFb in the loaded plant that holds the object (0 when not found).</summary>
        internal static uint OfFb(uint uiIdFb, Func<IXRIRIO.GrafPro.DataBase.Anlage, bool> holdsObject)
        {
            IXRIRIO.GrafPro.DataBase.Anlage anlage = IXRIRIO.GrafPro.Daten.Anlagen.FirstOrDefault(holdsObject);
            int? idPlan = anlage?.FbCfg.GetFB(uiIdFb)?.IdPlan;
            return idPlan > 0 ? (uint)idPlan.Value : 0;
        }
    }
}
