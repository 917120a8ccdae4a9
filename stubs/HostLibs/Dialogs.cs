// Stand-in for the host's property dialogs (SaPluginInterface): data point properties, general values of a
// curve / data point, and the visibility rule of a data point. Plain WinForms dialogs that edit working copies.

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using IXRIRIO.E33_Utils.GrafPro;
using IXRIRIO.GrafPro.BACnet;
using IXRIRIO.GrafPro.DataBase;
using Newtonsoft.Json;
using Northwoods.Go;

namespace SaPluginInterface
{
    /// <summary>Working copies (JSON round trip of the object's own type) and the common dialog layout.</summary>
    internal static class DlgUtil
    {
        private static readonly JsonSerializerSettings s_settings = new JsonSerializerSettings
        {
            TypeNameHandling = TypeNameHandling.Auto,
            ObjectCreationHandling = ObjectCreationHandling.Replace,
        };

        public static object Copy(object obj)
        {
            if (obj == null)
                return null;
            return JsonConvert.DeserializeObject(JsonConvert.SerializeObject(obj, s_settings), obj.GetType(), s_settings);
        }

        /// <summary>Writes the serialisable values of <paramref name="src"/> into <paramref name="dst"/>.</summary>
        public static void CopyInto(object src, object dst)
        {
            JsonConvert.PopulateObject(JsonConvert.SerializeObject(src, s_settings), dst, s_settings);
        }

        /// <summary>Lays out a dialog with a property grid over <paramref name="obj"/> and OK/Cancel buttons.</summary>
        public static PropertyGrid SetupGridDialog(Form dlg, string title, object obj, bool bEditable, params Button[] extra)
        {
            dlg.Text = title;
            dlg.StartPosition = FormStartPosition.CenterParent;
            dlg.ClientSize = new Size(460, 420);
            dlg.MinimizeBox = dlg.MaximizeBox = false;
            dlg.ShowInTaskbar = false;

            var grid = new PropertyGrid { Dock = DockStyle.Fill, ToolbarVisible = false };
            if (obj != null && !bEditable)
                TypeDescriptor.AddAttributes(obj, ReadOnlyAttribute.Yes);
            grid.SelectedObject = obj;
            AddButtons(dlg, bEditable, extra);
            dlg.Controls.Add(grid);
            grid.BringToFront();
            return grid;
        }

        /// <summary>OK (accept) and Cancel at the bottom of <paramref name="dlg"/>, then the extra buttons.</summary>
        public static void AddButtons(Form dlg, bool bOkEnabled, params Button[] extra)
        {
            var panel = new FlowLayoutPanel { Dock = DockStyle.Bottom, FlowDirection = FlowDirection.RightToLeft, Height = 36, Padding = new Padding(4) };
            var cancel = new Button { Text = "Abbrechen", DialogResult = DialogResult.Cancel };
            var ok = new Button { Text = "OK", DialogResult = DialogResult.OK, Enabled = bOkEnabled };
            panel.Controls.Add(cancel);
            panel.Controls.Add(ok);
            foreach (Button b in extra)
                panel.Controls.Add(b);
            dlg.Controls.Add(panel);
            dlg.AcceptButton = ok;
            dlg.CancelButton = cancel;
        }
    }

    /// <summary>The view a property dialog was opened from (its document).</summary>
    public partial class GoObjectInfo
    {
        public GoObjectInfo(IEditDpProp editDpProp, ISaGoUpdateWithObject updateWithObject, GoObject goObject = null)
        {
            EditDpProp = editDpProp;
        }

        public IEditDpProp EditDpProp { get; }
    }

    /// <summary>Properties of one data point; edits a working copy that the caller applies after OK.</summary>
    public partial class Dlg_DpProp : Form
    {
        public Dlg_DpProp(GoObjectInfo info, IBACnet_Object obj, bool bEditable)
        {
            IFbGraphDoc doc = info?.EditDpProp?.IFDoc;
            WorkingCopy = DlgUtil.Copy(obj);
            bool bCanEdit = bEditable && WorkingCopy != null && !(doc != null && doc.OnlineBetrieb());
            string title = doc != null ? doc.NameAnlage : "";
            DlgUtil.SetupGridDialog(this, title, WorkingCopy, bCanEdit);
        }

        /// <summary>The edited copy of the data point (same type as the one given).</summary>
        public object WorkingCopy { get; }
    }

    /// <summary>Comment, text and user role of a curve or data point.</summary>
    public partial class Dlg_GeneralValue : Form
    {
        public class GeneralValueData
        {
            public string Kommentar { get; set; }
            public string Text { get; set; }
            public KeyValuePair<string, int> SecurityRole { get; set; }
        }

        private readonly TextBox m_tbKommentar;
        private readonly TextBox m_tbText;
        private readonly ComboBox m_cbRole;
        private readonly List<KeyValuePair<string, int>> m_listRoles = new List<KeyValuePair<string, int>>();

        public Dlg_GeneralValue(uint uiID, string strTyp, string strName, string strKommentar, string strText, KeyValuePair<string, int> securityRole, Form owner = null)
        {
            Owner = owner;
            Text = strTyp + " - " + strName;
            StartPosition = FormStartPosition.CenterParent;
            ClientSize = new Size(440, 260);
            MinimizeBox = MaximizeBox = false;
            ShowInTaskbar = false;

            var table = new TableLayoutPanel { Dock = DockStyle.Fill, ColumnCount = 2, Padding = new Padding(6) };
            table.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 110));
            table.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100));

            m_tbKommentar = new TextBox { Text = strKommentar ?? "", Dock = DockStyle.Fill };
            m_tbText = new TextBox { Text = strText ?? "", Dock = DockStyle.Fill, Multiline = true, Height = 60, ScrollBars = ScrollBars.Vertical };
            m_cbRole = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Dock = DockStyle.Fill };

            m_listRoles.AddRange(GrafProSecurityRoles.GetRoles);
            if (!m_listRoles.Contains(securityRole))
                m_listRoles.Insert(0, securityRole);
            foreach (KeyValuePair<string, int> role in m_listRoles)
                m_cbRole.Items.Add(LangUtils.Translate(role.Key));
            m_cbRole.SelectedIndex = m_listRoles.IndexOf(securityRole);

            AddRow(table, "ID", new Label { Text = "0x" + uiID.ToString("X8"), AutoSize = true });
            AddRow(table, "Typ", new Label { Text = strTyp ?? "", AutoSize = true });
            AddRow(table, "Name", new Label { Text = strName ?? "", AutoSize = true });
            AddRow(table, "Kommentar", m_tbKommentar);
            AddRow(table, "Text", m_tbText);
            AddRow(table, "Benutzerrolle", m_cbRole);

            Controls.Add(table);
            DlgUtil.AddButtons(this, true);
        }

        private static void AddRow(TableLayoutPanel table, string caption, Control ctrl)
        {
            table.Controls.Add(new Label { Text = caption, AutoSize = true, Anchor = AnchorStyles.Left | AnchorStyles.Top, Margin = new Padding(3, 6, 3, 0) });
            table.Controls.Add(ctrl);
        }

        /// <summary>The values as edited in the dialog.</summary>
        public GeneralValueData EditedData
        {
            get
            {
                return new GeneralValueData
                {
                    Kommentar = m_tbKommentar.Text,
                    Text = m_tbText.Text,
                    SecurityRole = m_listRoles[Math.Max(0, m_cbRole.SelectedIndex)],
                };
            }
        }
    }

    /// <summary>Edits, creates or removes the visibility rule of a data point.</summary>
    public partial class DlgEditVisiDependency : Form
    {
        private readonly PropertyGrid m_grid;

        public DlgEditVisiDependency(DpInfo.SourceDpVisibilityDependency visiDependency, string strName, Anlage anlage)
        {
            VisiDependency = DlgUtil.Copy(visiDependency) as DpInfo.SourceDpVisibilityDependency;

            var btnNew = new Button { Text = "Neu", AutoSize = true };
            var btnRemove = new Button { Text = "Entfernen", AutoSize = true };
            btnNew.Click += (s, e) => { if (VisiDependency == null) SetRule(new DpInfo.SourceDpVisibilityDependency()); };
            btnRemove.Click += (s, e) => SetRule(null);

            m_grid = DlgUtil.SetupGridDialog(this, strName, VisiDependency, true, btnRemove, btnNew);
        }

        private void SetRule(DpInfo.SourceDpVisibilityDependency rule)
        {
            VisiDependency = rule;
            m_grid.SelectedObject = rule;
        }

        /// <summary>The edited rule; null when the data point has (or keeps) no rule.</summary>
        public DpInfo.SourceDpVisibilityDependency VisiDependency { get; private set; }
    }
}
