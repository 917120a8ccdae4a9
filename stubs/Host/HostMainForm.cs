// Stand-in host program: the main window of the engineering program that loads the plug-in. It shows the plug-in's
// trees, opens the plug-in's forms on the trees' selection notices, and offers the host functions the plug-in calls
// (graphic editor, status line, delete checks). It stands in for the real host and does only the host's part.
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using IXRIRIO.E33_Utils;
using IXRIRIO.E33_Utils.GrafPro;
using IXRIRIO.GrafPro;
using IXRIRIO.GrafPro.Bibliothek;
using IXRIRIO.GrafPro.DataBase;
using ObsaNor;
using PluginAnlageVisualization;
using SaPluginInterface;
using SVGLibEditor;

namespace ObsaNorHost
{
    public class HostMainForm : Form, ICtlMain, ISaPluginHost, ISaPluginMainForm, IMainForm, IAppFormFunc, IMessengerNotify
    {
        public const string GuidWebboard = "DBF3B77F-D0B1-41ED-B576-941584FD984D";

        private readonly Plugin m_plugin = new Plugin();
        private readonly ITreeViewVisu m_tree;
        private readonly GpMessengerClient m_mailCli;
        private readonly StatusStrip m_status = new StatusStrip();
        private readonly ToolStripStatusLabel m_statusText = new ToolStripStatusLabel();
        // Zugriffsstring -> offenes Formular
        private readonly Dictionary<string, IFormAnlageVisualization> m_forms = new Dictionary<string, IFormAnlageVisualization>();
        // Grafiken, die gerade im Editor offen sind
        private readonly HashSet<uint> m_openEditors = new HashSet<uint>();

        public HostMainForm()
        {
            Text = "ObsaNor Host - " + Daten.ProjektOrdner;
            IsMdiContainer = true;
            ClientSize = new Size(1200, 800);

            Globals.AppForm = this;
            m_tree = m_plugin.CreateInstanceTreeView(this);
            Control treeControl = m_tree.GetControl;
            treeControl.Dock = DockStyle.Fill;
            Panel left = new Panel { Dock = DockStyle.Left, Width = 320 };
            left.Controls.Add(treeControl);
            m_status.Items.Add(m_statusText);
            Controls.Add(left);
            Controls.Add(new Splitter { Dock = DockStyle.Left });
            Controls.Add(m_status);

            m_tree.InitializeTreeControl();
            m_mailCli = Globals.GrafProMessenger.CreateClient(this);
        }

        /// <summary>Fills the trees: one PlantDataChanged notice for each loaded plant; the last one shown is the current plant.</summary>
        public void LoadPlants()
        {
            foreach (Anlage anl in Daten.Anlagen)
            {
                // the tree shows the plant of the last notice: that is the plant the host works on
                Daten.CurrentProjekt = anl;
                Globals.GrafProMessenger.RaiseSyncNotify(this, new SaPlugInEventArgs(EventHint.PlantDataChanged, anl.Name, 0, anl));
            }
        }

        public ITreeViewVisu Tree => m_tree;
        public IEnumerable<IFormAnlageVisualization> OpenForms => m_forms.Values;

        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            m_mailCli.Terminate();
            m_tree.DisposeTreeControl();
            base.OnFormClosed(e);
        }

        #region Formulare öffnen
        /// <summary>Opens the form for ident with its data, as an MDI child; an already open form with the same
        /// ident and data re-reads its data and is brought to the front instead. strDatenIdent (default: strIdent)
        /// is the ident handed to SetVisuCfgData: the structure form gets the selected node's kind there.</summary>
        public IFormAnlageVisualization OpenForm(string strIdent, string strAnlage, object data, string strDatenIdent = null)
        {
            strDatenIdent = strDatenIdent ?? strIdent;
            string strKey = strDatenIdent + "|" + strAnlage + "|" + DataKey(data);
            IFormAnlageVisualization existing = m_forms.Values.FirstOrDefault(f => (string)((Form)f.IFrmView).Tag == strKey);
            if (existing != null)
            {
                existing.RestoreDataInView();
                ((Form)existing.IFrmView).Activate();
                return existing;
            }
            IFormAnlageVisualization frm = m_plugin.CreateInstance(strIdent, this);
            if (frm == null)
                return null;
            frm.Initialize();
            frm.SetVisuCfgData(strAnlage, strDatenIdent, data);
            Form form = (Form)frm.IFrmView;
            form.Tag = strKey;
            form.MdiParent = this;
            m_forms[((ISaFrmView)frm).FrmAccessString()] = frm;
            form.Show();
            frm.UpdateFormAnlageVisu();
            return frm;
        }

        private static string DataKey(object data)
        {
            if (data is ISvgVisuData d) return d.KonfigurationsGuid + "|" + d.DatenBlattGuid;
            if (data is ISvgVisuEnum e) return e.KonfigurationsGuid;
            return "";
        }

        private void OpenFromHint(SaVisualCfgHint hint)
        {
            VisuTag tag = hint?.Daten as VisuTag;
            if (tag == null)
                return;
            // The page tree's nodes carry their configuration (GUID_Konfig is set only after the notice, and to ""
            // when the plant node is selected).
            string strKonfig = tag.Guid;
            VisuTagBlatt blatt = tag as VisuTagBlatt;
            switch (hint.Hint)
            {
                case EventHint.TFKonfigSelected:
                    Anlage anl = Daten.GetProjekt(tag.NameAnlage);
                    List<ISvgVisuEnum> list = anl.VISUAL_ENUM.GetListVisuObjects().Select(c => (ISvgVisuEnum)new HostVisuEnum(anl.Name, c.KonfigurationsGuid)).ToList();
                    OpenForm("AVS", tag.NameAnlage, list);
                    // Die untere Baumansicht zeigt keine Konfiguration mehr.
                    Globals.GrafProMessenger.RaiseSyncNotify(this, new SaPlugInEventArgs(EventHint.VISUAL_VisuCfgChanged, "Host", 0,
                        new SaVisualCfgHint(EventHint.Hint_ProzessView_RemoveItem, 0, tag, hint.KeyPressed)));
                    break;
                case EventHint.VisuPlanSelected:
                    OpenForm("CVS", tag.NameAnlage, new HostVisuEnum(tag.NameAnlage, tag.Guid));
                    // Die untere Baumansicht zeigt die Seiten der gewählten Konfiguration.
                    Globals.GrafProMessenger.RaiseSyncNotify(this, new SaPlugInEventArgs(EventHint.VISUAL_VisuCfgChanged, "Host", 0,
                        new SaVisualCfgHint(EventHint.Hint_ProzessView_ItemData, 0, tag, hint.KeyPressed)));
                    break;
                case EventHint.Hint_ProzessView_ItemData:
                    OpenForm("UTK", tag.NameAnlage, new HostVisuEnum(tag.NameAnlage, strKonfig), tag.TagNode.ToString());
                    break;
                case EventHint.Hint_ProzessView_SelPlan:
                    if (blatt != null)
                        OpenForm("PTK", tag.NameAnlage, new HostVisuData(tag.NameAnlage, strKonfig, blatt.DatenBlattGuid));
                    break;
                case EventHint.Hint_ProzessView_SelGrafik:
                    if (tag.TagNode == VisuTag.tagNode.TN_GROUP || tag.TagNode == VisuTag.tagNode.TN_GRPFIXED)
                        OpenForm("KGK", tag.NameAnlage, new HostVisuEnum(tag.NameAnlage, strKonfig), tag.TagNode.ToString());
                    break;
                case EventHint.Hint_ProzessView_SelVisuStandardFolder:
                    OpenForm("KTK", tag.NameAnlage, new HostVisuEnum(tag.NameAnlage, strKonfig), tag.TagNode.ToString());
                    break;
                case EventHint.Hint_ProzessView_SelVisuSpecialFolder:
                    if (blatt != null)
                        OpenForm(blatt.DatenBlattGuid == GuidWebboard ? "WG" : "DSBE", tag.NameAnlage, new HostVisuData(tag.NameAnlage, strKonfig, blatt.DatenBlattGuid));
                    break;
                case EventHint.Hint_ProzessView_SelVisuTableFolder:
                    if (blatt != null)
                        OpenForm("CTK", tag.NameAnlage, new HostVisuData(tag.NameAnlage, strKonfig, blatt.DatenBlattGuid));
                    break;
            }
        }

        public uint ClientMessengerNotify(object source, SaPlugInEventArgs args, bool bUseInvokeRequired)
        {
            if (args.Hint == EventHint.Internal_ProcessViewCommand || args.Hint == EventHint.Hint_VisuKonfig_SubEvent)
            {
                OpenFromHint(args.Daten as SaVisualCfgHint);
                // Der Baum behält die Tastatur (F2, Entf), auch wenn ein Formular geöffnet wurde.
                (source as Control)?.Focus();
            }
            else if (args.Hint == EventHint.PROJEKT_CHANGED)
            {
                // Die Konfigurationen im Baum zeigen ihre Zuordnung neu, die anderen Formulare der Anlage lesen neu.
                string strAnlage = Daten.CurrentProjekt.Name;
                m_mailCli.RaiseSyncNotify(this, new SaPlugInEventArgs(EventHint.SaPlantNodeName_Changed, strAnlage));
                // der Schlüssel eines Formulars (Form.Tag) ist "Ident|Anlage|Daten"
                foreach (IFormAnlageVisualization frm in m_forms.Values
                    .Where(f => f.IFrmView != source && ((string)((Form)f.IFrmView).Tag).Split('|')[1] == strAnlage).ToList())
                    frm.RestoreDataInView();
            }
            return 0;
        }
        #endregion

        #region ICtlMain, ISaPluginMainForm, IMainForm
        public ISaPluginHost PluginHost => this;
        public IMainForm MainForm => this;

        public void RemoveFrm(string strAccessString)
        {
            m_forms.Remove(strAccessString);
        }

        public void MdiTitlePage(ISaFrmView frm)
        {
            Form form = frm as Form;
            if (form != null && form.MdiParent == this && ActiveMdiChild == form)
                WriteStatusMessage(form.Text);
        }
        #endregion

        #region IAppFormFunc
        public void AddWaiter(int iTyp, string strKey, string strMessage, object oParam1 = null, object oParam2 = null)
        {
            WriteStatusMessage(strMessage);
        }

        public void WriteStatusMessage(string strMessage)
        {
            m_statusText.Text = strMessage ?? "";
        }

        public void EditXamlVecGraphic(string strAnlage, uint uiIdGrafik, ItemMultiDisplayFormatObjectGrafik format)
        {
            OpenEditor(strAnlage, uiIdGrafik, format);
        }

        public void EditXamlVecGraphic(string strAnlage, string strKonfigurationsGuid, string strDatenBlattGuid, ItemDpVisuGrid item)
        {
            if (item != null)
                OpenEditor(strAnlage, item.ID, null);
        }

        public bool CanDeleteXamlVecGraphic(uint uiIdGrafik)
        {
            return !m_openEditors.Contains(uiIdGrafik);
        }

        /// <summary>A node may be deleted unless one of its graphics is open in the editor; without nodes (null), as
        /// for a whole configuration, nothing may be deleted while any graphic is open in the editor.</summary>
        public bool CanDeleteNodeVisuHierarchie(Hashtable tabNodes)
        {
            if (tabNodes == null)
                return m_openEditors.Count == 0;
            foreach (object o in tabNodes.Values)
            {
                VisuTagBlattGrafik tag = ((Crownwood.DotNetMagic.Controls.Node)o).Tag as VisuTagBlattGrafik;
                if (tag != null && m_openEditors.Contains(tag.IdGrafik))
                    return false;
            }
            return true;
        }

        /// <summary>
        /// The host's graphic editor (modeless): takes its data from ProxyDataGrafikEditor and, on OK, writes the
        /// edited graphic and what GetEditorManagerData reports back to the graphic and stores the plant.
        /// </summary>
        public DlgXamlVecEditor OpenEditor(string strAnlage, uint uiIdGrafik, ItemMultiDisplayFormatObjectGrafik format)
        {
            Anlage anl = Daten.GetProjekt(strAnlage);
            CSaGPItemVisuObjektGrafik grafik = anl?.VISUAL_ENUM.GetItemGrafik(uiIdGrafik);
            if (grafik == null || m_openEditors.Contains(uiIdGrafik))
                return null;
            string strFormat = format != null ? format.ID : "";
            ProxyDataGrafikEditor proxy = new ProxyDataGrafikEditor(uiIdGrafik, strFormat, strAnlage);
            string strData = format != null ? SFU.DecompressString(format.CompessedData) : grafik.VisuCfg;
            DlgXamlVecEditor dlg = new DlgXamlVecEditor(uiIdGrafik, strFormat, strData, proxy, proxy);
            m_openEditors.Add(uiIdGrafik);
            dlg.FormClosed += (s, e) =>
            {
                m_openEditors.Remove(uiIdGrafik);
                if (dlg.DialogResult == DialogResult.OK)
                    WriteBackEditor(anl, grafik, format, dlg, proxy);
                proxy.Dispose();
            };
            dlg.Show(this);
            return dlg;
        }

        public static void WriteBackEditor(Anlage anl, CSaGPItemVisuObjektGrafik grafik, ItemMultiDisplayFormatObjectGrafik format, DlgXamlVecEditor dlg, ProxyDataGrafikEditor proxy)
        {
            if (format != null)
            {
                format.CompessedData = SFU.CompressString(dlg.GrafikData);
                grafik.VisuCfgExt.SetMultiDisplayFormatObjectGrafik(format, true);
            }
            else
                grafik.VisuCfg = dlg.GrafikData;
            // Name und Kommentar hält der Proxy nur; nicht Geändertes meldet GetEditorManagerData als null.
            grafik.Name = proxy.GetName(grafik.ID);
            grafik.Text = proxy.GetComment(grafik.ID);
            if (proxy.GetEditorManagerData(out string strConfiguredDP, out string strMultiLang))
            {
                if (strConfiguredDP != null) grafik.VisuConfiguredDP = strConfiguredDP;
                if (strMultiLang != null) grafik.VisuMultiLang = strMultiLang;
            }
            grafik.Update();
            anl.store("GrafikEditor");
            Globals.GrafProMessenger.RaiseSyncNotify(null, new SaPlugInEventArgs(EventHint.UpdatePropertyView, anl.Name, 0, new Hashtable { { (int)grafik.ID, null } }));
            Globals.GrafProMessenger.RaiseSyncNotify(null, new SaPlugInEventArgs(EventHint.VISU_DIRTY_CHANGED_EDIT_DIRECT, anl.Name));
            Globals.GrafProMessenger.RaiseSyncNotify(null, new SaPlugInEventArgs(EventHint.VecVisuEditorChanged, anl.Name));
        }
        #endregion
    }
}
