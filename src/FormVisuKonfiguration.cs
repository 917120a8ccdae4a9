/*
 * Shows one visualization configuration of a plant as a property grid with four rows: plant name,
 * configuration name, a combo box for the station assignment, and the number of activated CPU
 * stations. SetVisuCfgData stores the plant name, identifier and configuration object, then builds
 * the grid. Edits are written back into the object's Eigenschaften property string through
 * Ixririo_BACnetXmlAtt, and the current project is then stored. Initialize attaches a messenger
 * client and a language handler, and Terminate, called from OnClosed, detaches both. Project I/O
 * and undo/redo messages refresh the object and the activated-CPU cell. The static helpers convert
 * between the semicolon-separated "ActivatedStation" property and a per-station dictionary, where
 * null means every station is active.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using IXRIRIO.E33_Utils;
using IXRIRIO.E33_Utils.GrafPro;
using IXRIRIO.E33_Utils.Exception;
using IXRIRIO.GrafPro.DataBase;
using IXRIRIO.MSGrid;
using IXRIRIO.GrafPro.Bibliothek;
using IXRIRIO.GrafPro;
using IXRIRIO.GrafPro.BACnet;
using PluginAnlageVisualization;
using SaPluginInterface;
using GProWpfCtrlLib;
using System.Drawing.Design;


namespace ObsaNor
{
    /// <summary>
    /// Anzeige der Visuelement-Konfiguration einer Anlage
    /// </summary>
    public class FormVisuKonfiguration : System.Windows.Forms.Form, IXRIRIO.E33_Utils.GrafPro.IMessengerNotify, IFormAnlageVisualization, ISaFrmVisuView, ISaFrmView
    {
        private GpMessengerClient m_MailCli = null;             // Mailerclient für die Anlinkung an das GProMessenger-Subsystem
        private ColumnHeader m_columnHeader1;
        private ColumnHeader m_columnHeader2;
        private SaPluginInterface.ISaPluginMainForm m_iFPlugin = null; // Interface zur Anlage
        private CMSGrid m_cmsGrid;
        /// <summary>
        /// Filled once in the constructor; FrmAccessString builds this form's registration key from
        /// it, so every instance gets its own key.
        /// </summary>
        private string m_strGUID = "";              // GUID für die Identifierung der Instanz
        private string m_strNameAnlage = "";
        private string m_strIdent = "";             // GFC | TFC
        /// <summary>
        /// Stays null until SetVisuCfgData receives an ISvgVisuEnum. RestoreDataInView,
        /// UpdateFormAnlageVisu and KonfigurationsGuid check for null before using it.
        /// </summary>
        private ISvgVisuEnum m_visuEnum = null;
        private System.ComponentModel.IContainer components = null;


        /// <param name="iFPlugin">Interfce Anlage</param>
        public FormVisuKonfiguration(ISaPluginMainForm iFPlugin)
        {
            // The plugin interface is only used to reach the main form through the MainForm
            // property.
            m_iFPlugin = iFPlugin;

            Guid guid = System.Guid.NewGuid();
            m_strGUID = guid.ToString();

            InitializeComponent();
        }


        public void Initialize()
        {
            // The client is created only on the first call, so calling Initialize again does not
            // create a second messenger client.
            if (m_MailCli == null) m_MailCli = Globals.GrafProMessenger.CreateClient(this);
            // Removing the handler before adding it keeps it registered exactly once when
            // Initialize runs more than once. Removing with a new delegate instance works because
            // delegates compare by target and method.
            LangUtils.Manager.doUpdateLanguage -= new CLanguageResourceManagerEx.OnUpdateLanguage(UpdateLanguage);
            LangUtils.Manager.doUpdateLanguage += new CLanguageResourceManagerEx.OnUpdateLanguage(UpdateLanguage);
            UpdateLanguage();
        }

        public void Terminate()
        {
            // Repeated calls are harmless. Nulling the client lets a later Initialize create a new
            // one.
            if (m_MailCli != null)
            {
                m_MailCli.Terminate();
                m_MailCli = null;  // Rückmeldung abmelden
            }
            LangUtils.Manager.doUpdateLanguage -= new CLanguageResourceManagerEx.OnUpdateLanguage(UpdateLanguage);
        }

        protected override void OnClosed(EventArgs evt)
        {
            // The messenger client is detached before the base close and before the form is
            // removed under the same key FrmAccessString returns.
            Terminate();
            base.OnClosed(evt);
            MainForm.RemoveFrm(FrmAccessString());
        }


        private void CreateMyGrid()
        {
            // Runs before any grid work, ahead of the first dereference of m_visuEnum further
            // down.
            IXRIRIO.E33_Utils.Exception.Func.CHECK(m_visuEnum == null, 0xafc8, "FormVisuKonfiguration::SetVisuCfgData(): visuData is null or invalid" );

            this.SuspendLayout();
            // These colours replace the ones InitializeComponent set, so every row starts with the
            // read-only colour. Only the two editable cells below override their own background.
            m_cmsGrid.BackColor = MsGridUtils.GRID_COLOR_Background;
            m_cmsGrid.rowBackColor = MsGridUtils.CELL_COLOR_ReadOnly;
            m_cmsGrid.alternateRowBackColor = MsGridUtils.CELL_COLOR_ReadOnly;

            MsGridUtils.SetDefault(m_cmsGrid);
            MsGridUtils.Clear(m_cmsGrid);
            MsGridUtils.Alternate(m_cmsGrid, false);

            CGridRow grow = null;

            // The grid caption and the widened row-header column hold the translated labels of the
            // rows built below.
            m_cmsGrid.Text = LangUtils.Translate("m_ctrl_EA_Bezeichnung");
            m_cmsGrid.rowHeadersWidth = 180;

            CGridColumnHeader header1 = new CGridColumnHeader();
            header1.text = LangUtils.Translate("m_ctrl_EA_Wert");
            header1.width = 350;

            m_cmsGrid.columnHeaders.Add(header1);

            grow = new CGridRow(LangUtils.TranslateCond("$GrafPro.ProjektName"));
            CGridTextCell gcell1 = new CGridTextCell();
            // Each value cell carries a tag string. UpdateGrid, cmsGrid_endCellEdit and
            // cmsGrid_MouseDoubleClick find their cells by these exact strings, so a renamed tag
            // must be changed in all of them.
            gcell1.tag = "$GrafPro.ProjektName";
            gcell1.backColor = MsGridUtils.CELL_COLOR_ReadOnly;
            gcell1.Value = m_strNameAnlage;
            grow.cells.Add(gcell1);
            m_cmsGrid.rows.Add(grow);

            //--- wg. GFC Funktionsmoeglichkeit einer Zuornung
            grow = new CGridRow(LangUtils.Translate("GrafPro.FormAnlageVisu.NameKonfiguration"));
            CGridTextCell gcell2 = new CGridTextCell();
            gcell2.tag = "GrafPro.FormAnlageVisu.NameKonfiguration";
            gcell2.backColor = MsGridUtils.CELL_COLOR_ReadOnly;
            gcell2.Value = m_visuEnum.NameKonfiguration;
            grow.cells.Add(gcell2);
            m_cmsGrid.rows.Add(grow);

            grow = new CGridRow(LangUtils.Translate("GrafPro.FormAnlageVisu.Zuordnung"));
            List<string> liMaxStations = new List<string>();
            liMaxStations.Add(LangUtils.Translate("GrafPro.FormAnlageVisu.NichtZuordnet"));              // '0', es wird keine Station unterstuetzt
            liMaxStations.Add(LangUtils.Translate("GrafPro.FormAnlageVisu.DefaultZuordnung"));           // 'FFFF', der Wert wird auf alle Visu-Pages in der Anlage uebertagen, ggf. verliert man die Aufgeloesten Stationsangaben

            // After the two fixed entries, the combo gets one entry per CPU in HwInfo.CpuListe
            // order, as the plain station number. Duplicate station numbers are not filtered out.
            List<CpuInfo> liCpuInfo = HwInfo.CpuListe;
            foreach (CpuInfo item in liCpuInfo)
            {
                liMaxStations.Add(item.Station.ToString());
            }

            // Maps the stored AssocToStation value to the displayed text: "FFFF" shows the
            // default-assignment text, "0" or an empty value shows the not-assigned text, and any
            // other value such as "3" is shown unchanged. cmsGrid_endCellEdit performs the reverse
            // mapping.
            string strVal = LangUtils.Translate("GrafPro.FormAnlageVisu.NichtZuordnet");
            Ixririo_BACnetXmlAtt bacxmlAtt = new Ixririo_BACnetXmlAtt(m_visuEnum.Eigenschaften);
            string strAssocToStation = bacxmlAtt.GetBACnetProp("AssocToStation");
            if (strAssocToStation == "FFFF") strVal = LangUtils.Translate("GrafPro.FormAnlageVisu.DefaultZuordnung");
            else if (strAssocToStation == "0") strVal = LangUtils.Translate("GrafPro.FormAnlageVisu.NichtZuordnet");
            else if (strAssocToStation == "") strVal = LangUtils.Translate("GrafPro.FormAnlageVisu.NichtZuordnet");
            else
            {
                strVal = strAssocToStation;
            }

            CGridComboBoxCell gcell3 = new CGridComboBoxCell();
            gcell3.tag = "GrafPro.FormAnlageVisu.Zuordnung";
            gcell3.backColor = MsGridUtils.ROW_COLOR_Background;
            MsGridUtils.SetComboBoxItems(gcell3, liMaxStations);
            gcell3.listComboBox = true;
            gcell3.readOnly = false;
            gcell3.Value = strVal;
            // The assignment can only be changed when the registry value VisualCfgSubTyp is
            // greater than 1; otherwise the combo is shown disabled.
            gcell3.enabled = (IXRIRIO.GrafPro.Registry.Daten.VisualCfgSubTyp > 1);
            grow.cells.Add(gcell3);
            m_cmsGrid.rows.Add(grow);

            grow = new CGridRow(LangUtils.Translate("GrafPro.FormAnlageVisu.AktivatedCPUs"));
            Ixririo_BACnetXmlAtt att = new Ixririo_BACnetXmlAtt(m_visuEnum.Eigenschaften);
            // The same three-way display logic is repeated in UpdateGrid and must stay in sync
            // with it. For example, CPUs 1, 2 and 5 with the property "1;5" give the string "1;5",
            // so the cell shows the count "2".
            Dictionary<uint, CtrlEditActivatedStationProzessview.CpuItem> dicActivatedCPUs = CreateDicActivatedStation("ActivatedStation", att, HwInfo.CpuListe);
            string strActivatedCPUs = CreateStringFromDicActivatedStation(dicActivatedCPUs);
            string strValueGrid;
            if (strActivatedCPUs is null) strValueGrid = LangUtils.Translate("GrafPro.FormAnlageVisu.AktivatedCPUs_All");
            else if (strActivatedCPUs == "") strValueGrid = LangUtils.Translate("GrafPro.FormAnlageVisu.AktivatedCPUs_None");
            else strValueGrid = dicActivatedCPUs.Values.Where(x => x.Activated == true).ToList().Count.ToString();

            CGridTextCell gcell4 = new CGridTextCell();
            gcell4.tag = "GrafPro.FormAnlageVisu.AktivatedCPUs";
            gcell4.backColor = MsGridUtils.ROW_COLOR_Background;
            gcell4.Value = strValueGrid;
            // Although the cell is editable, cmsGrid_endCellEdit cancels every edit except the
            // assignment combo. The activated stations are changed through the double-click dialog
            // instead.
            gcell4.readOnly = false;
            grow.cells.Add(gcell4);
            m_cmsGrid.rows.Add(grow);

            m_cmsGrid.Update();
            this.ResumeLayout(false);
        }

        protected void UpdateGrid()
        {
            // Refreshes only the activated-CPU cell from the current Eigenschaften string. The
            // name and assignment rows keep the values CreateMyGrid gave them.
            m_cmsGrid.SuspendLayout();
            foreach (CGridRow row in m_cmsGrid.rows)
            {
                foreach (CGridCell cell in row.cells)
                {
                    string strID = cell.tag as string;
                    if (strID == "GrafPro.FormAnlageVisu.AktivatedCPUs")
                    {
                        Ixririo_BACnetXmlAtt att = new Ixririo_BACnetXmlAtt(m_visuEnum.Eigenschaften);
                        Dictionary<uint, CtrlEditActivatedStationProzessview.CpuItem> dicActivatedCPUs = CreateDicActivatedStation("ActivatedStation", att, HwInfo.CpuListe);
                        string strActivatedCPUs = CreateStringFromDicActivatedStation(dicActivatedCPUs);
                        string strValue;
                        if (strActivatedCPUs is null) strValue = LangUtils.Translate("GrafPro.FormAnlageVisu.AktivatedCPUs_All");
                        else if (strActivatedCPUs == "") strValue = LangUtils.Translate("GrafPro.FormAnlageVisu.AktivatedCPUs_None");
                        else strValue = dicActivatedCPUs.Values.Where(x => x.Activated == true).ToList().Count.ToString();

                        // The value is written only if the tagged cell really is a text cell.
                        if (cell is CGridTextCell) ((CGridTextCell)cell).Value = strValue;
                    }
                }
            }
            m_cmsGrid.ResumeLayout();
        }

        /// <summary>
        ///  aktivierte Stationsnummern der SPS-Stationen editieren
        /// </summary>
        private void DoEditCpuListe()
        {
            // The dictionary is serialized before the dialog so the result can be compared with it
            // as a string. The project is written only when the station set actually changes.
            Ixririo_BACnetXmlAtt att = new Ixririo_BACnetXmlAtt(m_visuEnum.Eigenschaften);
            Dictionary<uint, CtrlEditActivatedStationProzessview.CpuItem> dicActivatedCPUs = CreateDicActivatedStation("ActivatedStation", att, HwInfo.CpuListe);
            string strStringOld = CreateStringFromDicActivatedStation(dicActivatedCPUs);

            CtrlEditActivatedStationProzessview ctrl = new CtrlEditActivatedStationProzessview(dicActivatedCPUs);
            bool? bEdit = ctrl.ShowDialog();
            // Continues only if the dialog returns true; a null or false result leaves everything
            // unchanged.
            if (bEdit.HasValue && bEdit.HasValue && bEdit.Value)
            {
                string strStringNew = CreateStringFromDicActivatedStation(ctrl.Result);
                if (strStringOld != strStringNew)
                {
                    // A null string means all stations are active. The property is then removed,
                    // because CreateDicActivatedStation treats a missing property as "all
                    // activated".
                    if (strStringNew is null) att.DeleteBACnetProp("ActivatedStation");
                    else att.SetBACnetProp(strStringNew, "ActivatedStation");
                    // The modified attribute set is serialized back into the configuration object,
                    // then the project is stored with a change description and the cell is
                    // redrawn.
                    m_visuEnum.Eigenschaften = att.BuildPropertyString();
                    Daten.CurrentProjekt.store("aktivierte Station(en) geaendert");
                    UpdateGrid();
                }
            }
        }

        #region IFormAnlageVisualization
        /// <summary>
        /// The view object handed to the host is this form itself.
        /// </summary>
        public object IFrmView => this;

        /// <summary>
        /// Übergabe der Visualelement-Konfigurationsdaten an die View, der Name für die Bezeichung der Ansicht wird für den Tablauftrag generiert, auf der Ansicht wird der Name nicht gezeigt
        /// </summary>
        public void SetVisuCfgData(string strAnlage, string strIdent, object visuEnum)
        {
            m_strNameAnlage = strAnlage;
            m_strIdent = strIdent;
            // Any object that is not an ISvgVisuEnum leaves m_visuEnum null.
            m_visuEnum = visuEnum as ISvgVisuEnum;

            CreateMyGrid();
        }

        /// <summary>
        /// Rückgabe der Visualelement-Konfigurationsdaten
        /// </summary>
        public object GetVisuCfgData()
        {
            // Returns the same object the grid edits modify in place.
            return m_visuEnum;
        }
        /// <summary>
        ///  Änderung in Atributen der Kage eingetretten?
        /// </summary>
        public bool VisuCfgDataChanged()
        {
            // wird nie geändert in den FCs
            return false;
        }

        /// <summary>
        /// UpdateFormAnlageVisu
        /// </summary>
        public void UpdateFormAnlageVisu()
        {
            // Builds the caption as "plant / configuration", for example "A1 / Cfg2", or only the
            // plant name when there is no configuration object. The main form is then told to
            // update the MDI title.
            System.Text.StringBuilder rs = new System.Text.StringBuilder();
            rs.Append(m_strNameAnlage);
            if (m_visuEnum is not null)
            {
                rs.Append(" / ");
                rs.Append(m_visuEnum.NameKonfiguration);
            }
            this.Text = rs.ToString();
            MainForm.MdiTitlePage(this);
        }


        /// <summary>
        /// RestoreDataInView
        /// </summary>
        public void RestoreDataInView()
        {
            // Does nothing before SetVisuCfgData has set a configuration. Refresh runs first so
            // the caption and the grid read the updated object.
            if (m_visuEnum is not null)
            {
                m_visuEnum.Refresh();
                UpdateFormAnlageVisu();
                UpdateGrid();
            }
        }
        #endregion

        #region Helper

        private IMainForm MainForm
        {
            get
            {
                // Null when no plugin interface was passed to the constructor.
                return m_iFPlugin?.MainForm;
            }
        }


        // Update the ressource based texts
        private void UpdateLanguage()
        {
            // handled in SetVisuCfgData()
        }

        #endregion

        #region MessengerNotify

        /// <summary>
        /// ClientMessengerNotify
        /// </summary>
        public uint ClientMessengerNotify(Object source, IXRIRIO.E33_Utils.GrafPro.SaPlugInEventArgs args, bool bUseInvokeRequired)
        {
            // Calls from another thread are re-sent to the UI thread with Invoke. The re-entered
            // call sees InvokeRequired as false and runs the switch.
            if (bUseInvokeRequired && InvokeRequired)
            {
                Invoke(new IXRIRIO.E33_Utils.GrafPro.GpMessengerClient.MessengerNotifyDelegate(ClientMessengerNotify), new object[] { source, args, bUseInvokeRequired });
            }
            else
            {
                // Only project I/O events and undo/redo reload the view; plant close and
                // tree-update hints are accepted without action.
                switch (args.Hint)
                {
                    case EventHint.PROJEKT_EA_EVENT:
                        RestoreDataInView();
                        break;

                    case EventHint.PROJEKT_UNDO_REDO:
                        RestoreDataInView();
                        break;

                    case EventHint.ANLAGE_CLOSE: // Wenn eineAnlage geschlossen wird, 
                        break;

                    case EventHint.TREE_UPDATE_REQUESTED:
                        break;
                }
            }

            // Returns 0 for every hint, including those that are not handled.
            return 0;
        }
        #endregion

        private void cmsGrid_endCellEdit(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // An edit that is already cancelled is left as it is.
            if (e.Cancel) return;

            // The plant is looked up by the name from SetVisuCfgData. Without it, or without a
            // configuration, the edit is cancelled at the end of the method.
            Anlage prj = Daten.GetProjekt(m_strNameAnlage);
            if (m_visuEnum is not null && prj is not null)
            {
                CGridCell cell = sender as CGridCell;
                if (cell is not null)
                {
                    // Only the assignment combo is accepted here; every other cell edit falls
                    // through to the cancellation below.
                    if (cell is CGridComboBoxCell && (string)cell.tag == "GrafPro.FormAnlageVisu.Zuordnung")
                    {
                        // Stationsnummer
                        string strStation = ((CGridComboBoxCell)cell).Value;
                        // Reverse mapping of the displayed text: default text gives "FFFF",
                        // not-assigned text gives "0", and a number is normalized through int
                        // parsing. For example, "07" becomes "7", and text that cannot be parsed
                        // becomes "0".
                        string strStationNbr = "0";
                        if (strStation == LangUtils.Translate("GrafPro.FormAnlageVisu.DefaultZuordnung")) strStationNbr = "FFFF";
                        else if (strStation == LangUtils.Translate("GrafPro.FormAnlageVisu.NichtZuordnet")) strStationNbr = "0";
                        else
                        {
                            if (!int.TryParse(strStation, out int nbr)) nbr = 0;
                            strStationNbr = nbr.ToString();
                        }

                        // Before a station (or "FFFF") is assigned, every entry the project
                        // returns for that value is reset to "0". The new value is written to this
                        // configuration afterwards, so it survives even if the project also
                        // returned this entry in that list.
                        if (strStationNbr != "0")
                        {
                            List<CSaGPItemVisuObjektEnum> itemsVisuEnum = prj.VISUAL_ENUM.GetItemTabVisu(strStationNbr);
                            if (itemsVisuEnum.Count > 0)
                            {
                                // Station in TabVisu vorhanden, alle loeschen
                                foreach (CSaGPItemVisuObjektEnum visuEnum in itemsVisuEnum)
                                {
                                    Ixririo_BACnetXmlAtt bacxmlAtt = new Ixririo_BACnetXmlAtt(visuEnum.Eigenschaften);
                                    bacxmlAtt.SetBACnetProp("0", "AssocToStation");       // nicht assoiziert
                                    visuEnum.Eigenschaften = bacxmlAtt.BuildPropertyString();
                                }
                            }
                        }

                        Ixririo_BACnetXmlAtt bacxmlAtt2 = new Ixririo_BACnetXmlAtt(m_visuEnum.Eigenschaften);
                        bacxmlAtt2.SetBACnetProp(strStationNbr, "AssocToStation");
                        m_visuEnum.Eigenschaften = bacxmlAtt2.BuildPropertyString();

                        // Other views are notified of the project change before the project is
                        // stored. The return skips the cancellation at the end.
                        Globals.GrafProMessenger.RaiseSyncNotify(this, new SaPlugInEventArgs(EventHint.PROJEKT_CHANGED, (string)null));
                        Daten.CurrentProjekt.store("Zuordnung Station geaendert");
                        return;
                    }
                }
            }
            e.Cancel = true;
        }

        private void cmsGrid_MouseDoubleClick(object sender, MouseEventArgs e)
        {
            CGridRow row;
            CGridCell cell;

            // Only a left double-click on the grid is handled. The tag of the clicked cell decides
            // the action, and only the activated-CPU cell has one.
            if (sender is not null && e is not null && sender is CMSGrid && e.Button == MouseButtons.Left)
            {
                int col = MsGridUtils.GetRowCell(sender as CMSGrid, e, out row, out cell);
                if (cell is not null && cell.tag is not null)
                {
                    switch (cell.tag.ToString())
                    {
                        case "GrafPro.FormAnlageVisu.AktivatedCPUs": // aktivierte Stationsnummern der SPS-Stationen
                            {
                                DoEditCpuListe();
                            }
                            break;
                        default:
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// aktivierte Stationen der nach Typ S bzw. nach Typ U unterstützen CPUs vorbesetzen
        /// </summary>
        static public Dictionary<uint, CtrlEditActivatedStationProzessview.CpuItem> CreateDicActivatedStation(string strNameProperty, Ixririo_BACnetXmlAtt att, List<CpuInfo> listCPUs)
        {
            // Every known CPU starts as not activated, keyed by station number. If two CPUs share
            // a station, the first one wins.
            Dictionary<uint, CtrlEditActivatedStationProzessview.CpuItem> dicActivatedCPUs = new Dictionary<uint, CtrlEditActivatedStationProzessview.CpuItem>();
            // default
            foreach (CpuInfo cpuInfo in listCPUs)
            {
                if (!dicActivatedCPUs.ContainsKey(cpuInfo.Station)) dicActivatedCPUs.Add(cpuInfo.Station, new CtrlEditActivatedStationProzessview.CpuItem() { Station = cpuInfo.Station, IpAdress = cpuInfo.IpAdr, GerateTyp = cpuInfo.Geraet.Name, Activated = false });
            }
            // If the property is missing, all stations are activated. If it is present, only the
            // listed stations are. An empty value leaves all of them off.
            bool bUsePropertyValue = att.IsBACnetPropAvailable(strNameProperty);
            if (!bUsePropertyValue)
            {
                foreach (var key in dicActivatedCPUs.Keys.ToList()) dicActivatedCPUs[key].Activated = true;
            }
            else
            {
                string strStationTmpList = att.GetBACnetProp(strNameProperty).Trim();
                if (!string.IsNullOrWhiteSpace(strStationTmpList)) // ";" darf wg. us.Parse() im Ctrl nicht enthalten sein (z.B. '65535;')
                {
                    // Entries that are not unsigned numbers, or that name no known station, are
                    // ignored. For example, CPUs 1, 2 and 3 with "2;9;x" activate only station 2.
                    string[] strList = strStationTmpList.Split(';');
                    foreach (var strCpu in strList)
                    {
                        if (uint.TryParse(strCpu, out uint uiStation))
                        {
                            if (dicActivatedCPUs.ContainsKey(uiStation)) dicActivatedCPUs[uiStation].Activated = true;
                        }
                    }
                }
            }

            return dicActivatedCPUs;
        }

        /// <returns>null: alle Stationen aktiviert; "": keine Station aktiviert; sonst Liste aller aktivierten StationsNr</returns>
        static public string CreateStringFromDicActivatedStation(Dictionary<uint, CtrlEditActivatedStationProzessview.CpuItem> dicActivatedCPUs)
        {
            StringBuilder sb = new StringBuilder();
            int nCntActivated = 0;
            // Entries are sorted by station number so the string is the same no matter how the
            // dictionary was filled.
            List<CtrlEditActivatedStationProzessview.CpuItem> list = dicActivatedCPUs.Values.OrderBy(x => x.Station).ToList();
            foreach (var item in list)
            {
                if (item.Activated)
                {
                    sb.Append(item.Station.ToString() + ";");
                    ++nCntActivated;
                }
            }

            // All entries activated gives null. This also applies to an empty dictionary, where
            // both counts are 0.
            if (list.Count == nCntActivated) return null;
            string strString1 = sb.ToString().Trim();
            if (!string.IsNullOrEmpty(strString1))
            {
                // Drops the trailing separator. For example, active stations 5 and 1 with 2
                // inactive give "1;5"; none active gives "".
                if (strString1.EndsWith(";")) strString1 = strString1.Substring(0, strString1.Length - 1);
            }

            return strString1;
        }

        #region ISaFrmView
        public int ID => 0;

        public string AnlageName => m_strNameAnlage;

        /// <summary>
        /// No stored position or zoom is offered; pos and scale are left untouched.
        /// </summary>
        public bool FrmRestoreInfo(ref PointF pos, ref float scale)
        {
            return false;
        }

        public void FrmSelected()
        {
        }

        /// <summary>
        /// The same key is used by MainForm.RemoveFrm in OnClosed.
        /// </summary>
        public string FrmAccessString()
        {
            // eindeutiger Key basiert auf Client-Identifier und viusueller GFC-View
            return "CVS:" + m_strGUID;
        }

        public Image Image
        {
            get
            {
                Image image = null;
                // The icon depends only on the prefix of the identifier from SetVisuCfgData; any
                // other prefix gives no image.
                if (m_strIdent.StartsWith("GFC")) image = ImageLib.GetInstanceImage("16_layout_center.png");
                else if (m_strIdent.StartsWith("TFC")) image = ImageLib.GetInstanceImage("16_row.png");

                return image;
            }
        }

        public string Ident
        {
            get { return m_strIdent; }
        }

        public string KonfigurationsGuid
        {
            // Empty when no configuration has been set.
            get { return (m_visuEnum is not null) ? m_visuEnum.KonfigurationsGuid : ""; }
        }
        // Für TFC irrelevant
        public string DatenBlattGuid
        {
            // Always empty for this view.
            get { return ""; }
        }
        #endregion

        protected override void Dispose(bool disposing)
        {
            // Disposes the designer container before the base form cleans up.
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Designer layout for the grid. The endCellEdit and MouseDoubleClick handlers wired here
        /// are the only paths through which the user changes the configuration.
        /// </summary>
        private void InitializeComponent()
        {
            IXRIRIO.MSGrid.CNotifyList<IXRIRIO.MSGrid.CGridColumnHeader> cNotifyListColumnHeaders = new IXRIRIO.MSGrid.CNotifyList<IXRIRIO.MSGrid.CGridColumnHeader>();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FormVisuKonfiguration));
            IXRIRIO.MSGrid.CMSGridState cmsGridState1 = new IXRIRIO.MSGrid.CMSGridState();
            IXRIRIO.MSGrid.CNotifyList<IXRIRIO.MSGrid.CGridRow> cNotifyListRows = new IXRIRIO.MSGrid.CNotifyList<IXRIRIO.MSGrid.CGridRow>();
            IXRIRIO.MSGrid.CNotifyList<int> cNotifyListSelectedRowIndexes = new IXRIRIO.MSGrid.CNotifyList<int>();
            IXRIRIO.MSGrid.CNotifyList<IXRIRIO.MSGrid.CGridRow> cNotifyListSelectedRows = new IXRIRIO.MSGrid.CNotifyList<IXRIRIO.MSGrid.CGridRow>();
            this.m_columnHeader1 = new System.Windows.Forms.ColumnHeader();
            this.m_columnHeader2 = new System.Windows.Forms.ColumnHeader();
            this.m_cmsGrid = new CMSGrid();
            this.SuspendLayout();
            //
            // m_cmsGrid
            //
            this.m_cmsGrid.AllowDrop = true;
            this.m_cmsGrid.alternateRowBackColor = System.Drawing.Color.FromArgb(225, 225, 255);
            this.m_cmsGrid.BackColor = System.Drawing.SystemColors.ControlDark;
            this.m_cmsGrid.columnHeaderHeight = 22;
            this.m_cmsGrid.columnHeaders = cNotifyListColumnHeaders;
            resources.ApplyResources(this.m_cmsGrid, "m_cmsGrid");
            this.m_cmsGrid.drawBorder = true;
            this.m_cmsGrid.focusedCellPosition = new System.Drawing.Point(-1, -1);
            this.m_cmsGrid.gridState = cmsGridState1;
            this.m_cmsGrid.highlightColor = System.Drawing.SystemColors.Highlight;
            this.m_cmsGrid.highlightTextColor = System.Drawing.SystemColors.HighlightText;
            this.m_cmsGrid.multiselect = false;
            this.m_cmsGrid.Name = "m_cmsGrid";
            this.m_cmsGrid.rowBackColor = System.Drawing.Color.LightYellow;
            this.m_cmsGrid.rowHeadersWidth = 30;
            this.m_cmsGrid.rowHeight = 22;
            this.m_cmsGrid.rows = cNotifyListRows;
            this.m_cmsGrid.selectedRow = null;
            this.m_cmsGrid.selectedRowIndex = -1;
            this.m_cmsGrid.selectedRowIndexes = cNotifyListSelectedRowIndexes;
            this.m_cmsGrid.selectedRows = cNotifyListSelectedRows;
            this.m_cmsGrid.textFormatFlags = System.Windows.Forms.TextFormatFlags.Default;
            this.m_cmsGrid.toolTip = null;
            this.m_cmsGrid.endCellEdit += new System.ComponentModel.CancelEventHandler(this.cmsGrid_endCellEdit);
            this.m_cmsGrid.MouseDoubleClick += new System.Windows.Forms.MouseEventHandler(this.cmsGrid_MouseDoubleClick);
            this.m_cmsGrid.toolTipText = "";
            //
            // FormVisuKonfiguration
            //
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.m_cmsGrid);
            this.Name = "FormVisuKonfiguration";
            this.ResumeLayout(false);
        }
    }
}
