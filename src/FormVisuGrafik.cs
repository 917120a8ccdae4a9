/*
 * Shows the vector graphics of one plant configuration data sheet in a grouped ListView and lets
 * the user edit, insert, delete, reorder and assign security roles to them. SetVisuCfgData stores
 * the plant name and the ISvgVisuData, then builds the grid through CreateMyGrid. The first group
 * is decoded from the hex-encoded SOAP list in VisuCfgValue; the second comes from the plant's
 * graphic catalogue, ordered by a sort table stored per configuration. Insert, delete and reorder
 * change the ListView first and then serialize the affected group back into VisuCfgValue or the
 * sort table before storing the project. Role changes write to the catalogue graphic and broadcast
 * a messenger notification, and notifications marshalled to the UI thread rebuild the grid or
 * refresh single rows through DoUpdateVisibleDP. Initialize must run before messages are expected,
 * and OnClosed calls Terminate to release the messenger client and the language handler.
 */
using Newtonsoft.Json;
using Northwoods.Go;
using PluginAnlageVisualization;
using IXRIRIO.E33_Utils;
using IXRIRIO.E33_Utils.GrafPro;
using IXRIRIO.E33_Utils.Timer;
using IXRIRIO.E33_Utils.Trace;
using IXRIRIO.GrafPro;
using IXRIRIO.GrafPro.Bibliothek;
using IXRIRIO.GrafPro.BACnet;
using IXRIRIO.GrafPro.DataBase;
using IXRIRIO.GrafPro.DbUtils;
using SaPluginInterface;
using SVGLibEditor;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Formatters.Soap;
using System.Text;
using System.Windows.Forms;
using SA_GProManageDpLib;

namespace ObsaNor
{
    /// <summary>
    /// Implements several host interfaces at once. Members of the diagram-document interfaces that
    /// this list view has no use for return neutral values such as 0, false or null, or throw.
    /// </summary>
    public class FormVisuGrafik : Form, IXRIRIO.E33_Utils.GrafPro.IMessengerNotify, IFormAnlageVisualization, ISaFrmVisuView, ISaFrmView, ISaGoUpdateWithObject, IEditDpProp, IFbGraphDoc
    {
        /// <summary>
        /// Sort-index bands written into the hidden last sub-item of each row. Graphic-group rows
        /// get 100000 upward in stored order, and plant-graphic rows get 200000 plus their stored
        /// position. 199999 and 299999 place a row after the others of its band.
        /// ListViewItemComparer compares these integers, so the bands keep the two groups' rows
        /// apart when the list is sorted.
        /// </summary>
        public const int StartIndexBereichGrafik = 100000;
        public const int EndIndexBereichGrafik = 199999;
        public const int StartIndexBereichAnlageGrafik = 200000;
        public const int EndIndexBereichAnlagenGrafik = 299999;
    #region Liste der DiffViews/Dashboard-Console

        /// <summary>
        /// One menu item shared by every context menu and by HandleAddDP. Its Tag is reset to the
        /// current selection each time before it is added to a menu, and
        /// toolStripInsertGrafik_Click reads that Tag to choose the insert position.
        /// </summary>
        private ToolStripMenuItem toolStripInsertGrafik = null;

    #endregion

        /// <summary>
        /// Messenger client, created once in Initialize and released in Terminate. Null means the
        /// view currently receives no messenger notifications through it.
        /// </summary>
        private GpMessengerClient m_MailCli = null;
        /// <summary>
        /// Plugin host given to the constructor. The MainForm property reads through it, and a null
        /// host makes MainForm null.
        /// </summary>
        private ISaPluginMainForm m_iFPlugin = null;
        /// <summary>
        /// Random GUID created per instance. FrmAccessString prefixes it with PTK:, so each open
        /// view has its own access string.
        /// </summary>
        private string m_strGUID = "";
        private string m_strNameAnlage = "";
        private string m_strIdent = "";
        /// <summary>
        /// Data sheet being edited, null until SetVisuCfgData. Most handlers dereference it without
        /// a null check, so they assume SetVisuCfgData ran first.
        /// </summary>
        private ISvgVisuData m_VisuData = null;
        /// <summary>
        /// Counter reported by VisuCfgDataChanged; RestoreDataInView sets it back to zero.
        /// </summary>
        private uint m_uiChanges = 0;

        public FormVisuGrafik(ISaPluginMainForm iFPlugin)
        {
            m_iFPlugin = iFPlugin;
            Guid newGuid = Guid.NewGuid();
            m_strGUID = newGuid.ToString();
            InitializeComponent();

            // Column headers carry translation keys in their Tag, set in InitializeComponent.
            // Headers without a string Tag keep their designer text.
            foreach (ColumnHeader header in listViewVisuDP.Columns)
            {
                if(header.Tag != null && header.Tag is string)
                    header.Text = LangUtils.Translate((string)header.Tag);
            }


            // Created once here. Its click handler is attached only in this constructor, so
            // reusing the item in every context menu does not add further handlers.
            toolStripInsertGrafik = new ToolStripMenuItem(LangUtils.Manager["GrafPro.ViewCmInsertGrafik"], ImageLib.GetInstanceImage("16_palette_add.png"), new EventHandler(toolStripInsertGrafik_Click));
            toolStripInsertGrafik.Name = "toolStripInsertGrafik";

            // The image list starts empty; CreateItemRow adds one image per distinct image key on
            // demand.
            listViewVisuDP.SmallImageList = new ImageList();
            // The parameterless comparer has no column, so it orders rows by the integer in the
            // last sub-item's Tag. With ascending sorting, rows therefore follow their band index.
            listViewVisuDP.ListViewItemSorter = new ListViewItemComparer();
            listViewVisuDP.Sorting = SortOrder.Ascending;
            listViewVisuDP.DragVersion = ListViewWithReordering.UseDragVersion.V2;
            // Fires after a drag reorder. The handler persists the new order of both groups and
            // stores the project.
            listViewVisuDP.Reordered += new ListViewWithReordering.ReorderEventHandler(listViewVisuDP_Reordered);
            listViewVisuDP.ShowItemToolTips = true;
        }

        /// <summary>
        /// Order matters here. Terminate detaches the messenger client and language handler first,
        /// the base class then closes the form, and the main form entry is removed last using the
        /// same access string that identifies this instance.
        /// </summary>
        protected override void OnClosed(EventArgs evt)
        {
            Terminate();
            base.OnClosed(evt);
            MainForm.RemoveFrm(FrmAccessString());
        }

        /// <summary>
        /// Can be called more than once. The client is only created while m_MailCli is null, and
        /// the handler is removed before it is added so it is never registered twice.
        /// UpdateLanguage then runs once immediately.
        /// </summary>
        public void Initialize()
        {
            if (m_MailCli == null)
                m_MailCli = Globals.GrafProMessenger.CreateClient(this);
            
            LangUtils.Manager.doUpdateLanguage -= UpdateLanguage;
            LangUtils.Manager.doUpdateLanguage += UpdateLanguage;
            UpdateLanguage();
        }

        /// <summary>
        /// Undoes Initialize. A second call finds m_MailCli null and only repeats the unsubscribe.
        /// </summary>
        public void Terminate()
        {
            if (m_MailCli != null)
            {
                m_MailCli.Terminate();
                m_MailCli = null;
            }
            LangUtils.Manager.doUpdateLanguage -= UpdateLanguage;
        }

        /// Hilfsfunktion fuer VECtoBG
        /// <summary>
        /// Sucht alle noch nicht zugeordneten WEB-Grafiken in der Anlage
        /// </summary>
        /// <param name="objAnl"></param>
        /// <returns></returns>
        public static Dictionary<uint, ItemDpVisuGrid> CreateListUsed_Web_Grafik(IXRIRIO.GrafPro.DataBase.Anlage objAnl)
        {
            var listItems = new Dictionary<uint, ItemDpVisuGrid>();
            // The plant's graphic catalogue supplies the candidate list; each pair carries the
            // graphic ID and its catalogue object.
            List<KeyValuePair<uint, CSaGPItemVisuObjektGrafik>> listGraf = objAnl.VISUAL_ENUM.GetListVisuObjektGrafik(true);
            foreach (KeyValuePair<uint, CSaGPItemVisuObjektGrafik> pair in listGraf)
            {
                // Keyed by graphic ID, so if the catalogue lists an ID twice the first entry wins.
                // Each grid item gets row index -1 and, as comment, the DefaultKommentar text for
                // the current language taken from the graphic's JSON text.
                if (!listItems.ContainsKey(pair.Key))
                    listItems.Add(pair.Key, new ItemDpVisuGrid(-1, pair.Key, pair.Value.Name, SaTextExt.GetFromJsonStringEx(pair.Value.Text, "DefaultKommentar", "", LangUtils.Language)));
            }

            return listItems;
        }

        
        /// <summary>
        /// Writes the list into the object's VisuCfgValue in the same hex/Base64/SOAP form that
        /// GetAllGrafikObjectInFolder reads back. Returns false only when vod is null. A null list
        /// makes the ArrayList constructor throw ArgumentNullException before anything is written.
        /// </summary>
        public static bool SetAllGrafikObjectInFolder(CSaGPItemVisuObjektData vod, List<ItemDpVisuGrid> list)
        {
            if (vod != null)
            {
                var ordList = new ArrayList(list);
                var serList = SerializeVisuData(ordList);
                vod.VisuCfgValue = serList;
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Inverse of SetAllGrafikObjectInFolder. A null object, an undecodable value, or entries
        /// that do not convert to ItemDpVisuGrid yield fewer or no entries, but the result is never
        /// null.
        /// </summary>
        public static List<ItemDpVisuGrid> GetAllGrafikObjectInFolder(CSaGPItemVisuObjektData vod)
        {
            var arr = new List<ItemDpVisuGrid>();
            if (vod != null)
            {
                var ordList = DeserializeVisuData(vod.VisuCfgValue);
                if (ordList != null)
                {
                    foreach (object item in ordList)
                    {
                        var dpEntry = ItemDpVisuGrid.ConvertTo(item, typeof(ItemDpVisuGrid)) as ItemDpVisuGrid;
                        if (dpEntry != null)
                            arr.Add(dpEntry);
                    }
                }
            }

            return arr;
        }

        /// <summary>
        /// Projects the folder's grid items to their IDs, keeping order and any duplicates.
        /// </summary>
        protected static List<uint> GetAllGrafikInFolder(CSaGPItemVisuObjektData vod)
        {
            var arr = GetAllGrafikObjectInFolder(vod).ConvertAll(x => x.ID);
            return arr;
        }
        /// <summary>
        /// Returns a new dictionary holding every graphic from tabGraf except those already listed
        /// in either of the configuration's two graphic data sheets. A null tabGraf gives an empty
        /// result, and tabGraf itself is not changed. Example: tabGraf {1,2,3} with folder IDs
        /// [2,2] gives {1,3}.
        /// </summary>
        public static Dictionary<uint, ItemDpVisuGrid> RemoveAllGrafikInSpecialFolders(Dictionary<uint, ItemDpVisuGrid> tabGraf,
                                                                                       string strKonfigurationGUID, 
                                                                                       IXRIRIO.GrafPro.DataBase.Anlage objAnl)
        {

            var result = new Dictionary<uint, ItemDpVisuGrid>();
            var removeGrafik = new Dictionary<uint, object>();
            
            // Both special sheets of this configuration are read. A null sheet object yields an
            // empty list in GetAllGrafikObjectInFolder, so it contributes no IDs.
            List<uint> arrIDs = GetAllGrafikInFolder(objAnl.VISUAL_ENUM.GetDatenBlatt(strKonfigurationGUID, "4E7D691A-DA56-465A-A2F9-16705E615ABC"));
            arrIDs.AddRange(GetAllGrafikInFolder(objAnl.VISUAL_ENUM.GetDatenBlatt(strKonfigurationGUID, "DBF3B77F-D0B1-41ED-B576-941584FD984D")));
                      
            foreach (uint uiID in arrIDs)
            {
                // removeGrafik is used as a set. The duplicate check stops Add from throwing when
                // both sheets, or one sheet twice, list the same ID.
                if (!removeGrafik.ContainsKey(uiID))
                    removeGrafik.Add(uiID, null);
            }        
            
            // Only keys absent from the set are copied, and the values are passed through as the
            // same grid item objects.
            if(tabGraf != null)
            {
                var enumTie = tabGraf.GetEnumerator();
                while (enumTie.MoveNext())
                {
                    if (!removeGrafik.ContainsKey(enumTie.Current.Key))  
                        result.Add(enumTie.Current.Key, enumTie.Current.Value);
                }
            }
            return result;
        }

        /// <summary>
        /// Liefert einen WPF oder Winforms-Windowsform zurueck, der eine Benutzerschnittstelle zum Ansehen
        /// und Manipulieren dieser VisuCfg-Konfigurationsdaten zur Verfuegung stellt.
        /// </summary>
        public Object IFrmView { get { return this; } }

        /// <summary>
        /// Entry point from the host; it must precede any other use, because CreateMyGrid and the
        /// handlers read m_VisuData. The plant name and ident are kept for titles, lookups and the
        /// interface properties.
        /// </summary>
        public void SetVisuCfgData(string strAnlage, string strIdent, Object visuData)
        {
            m_strNameAnlage = strAnlage;
            m_strIdent = strIdent;
            m_VisuData  = visuData as ISvgVisuData;
            // The cast leaves null when visuData is not an ISvgVisuData. That null test is handed
            // to CHECK with code 45000 before the grid is built.
            IXRIRIO.E33_Utils.Exception.Func.CHECK(m_VisuData == null, 45000u, "ObsaNor::FormVisuGrafik::SetVisuCfgData(): visuData is null or invalid");
            CreateMyGrid();
        }

        public Object GetVisuCfgData()
        {
            return m_VisuData;
        }

        public Boolean VisuCfgDataChanged()
        {
            return m_uiChanges != 0;
        }

        /// <summary>
        /// Builds the title from plant, configuration name and hierarchy path joined by " / ".
        /// Example: plant A, configuration K and path X/Y give "A / K / X/Y". Without data only the
        /// plant name is shown. MdiTitlePage then passes the form to the main form after the title
        /// is set.
        /// </summary>
        public void UpdateFormAnlageVisu()
        {
            var sbuTitel = new StringBuilder();
            sbuTitel.Append(m_strNameAnlage);
            if (m_VisuData != null)
            {
                sbuTitel.Append(" / ");
                sbuTitel.Append(m_VisuData.NameKonfiguration);
                sbuTitel.Append(" / ");
                string strFullPath = TreeViewVisuPMHierarchie.VisuHierarchie.GetFullPath(Daten.GetProjekt(m_strNameAnlage), 
                                                                                         m_VisuData.KonfigurationsGuid, 
                                                                                         m_VisuData.DatenBlattGuid);
                sbuTitel.Append(strFullPath);
            }                
            this.Text = sbuTitel.ToString();
            MainForm.MdiTitlePage(this);
        }

        /// <summary>
        /// Discards unsaved edits by letting the data object refresh, clears the change counter,
        /// and rebuilds rows and title. The debug trace reports the elapsed milliseconds in place
        /// of $t$. Nothing happens before SetVisuCfgData.
        /// </summary>
        public void RestoreDataInView()
        {
            if (m_VisuData != null)
            {
                // Daten zuruecksetzen
                m_VisuData.Refresh();
                m_uiChanges = 0;

                // Controls wiederherstellen
                var ti = new CalcTimeSpan();
                CreateMyGrid();
                UpdateFormAnlageVisu();
                GProTraceMsg.Debug.Send(ti.TimeStr(0, "ObsaNor::FormVisuGrafik: RestoreDataInView: $t$ ms"));
                GC.Collect();
            }
        }

        /// <summary>
        /// Null when no plugin host was given. OnClosed and UpdateFormAnlageVisu call members on
        /// the result without a null check.
        /// </summary>
        private IMainForm MainForm
        {
            get { return m_iFPlugin != null ? m_iFPlugin.MainForm : null; }
        }

        /// <summary>
        /// The body is empty, so a language switch does not retranslate the column headers set in
        /// the constructor.
        /// </summary>
        private void UpdateLanguage()
        {
        }

        #region Messenger-Calls(Server and Client)

        /// <summary>
        /// Diese Nachricht wird von anderen Mailteilnehmern aufgerufen.
        /// </summary>
        public uint ClientMessengerNotify(object source, SaPlugInEventArgs args, bool bUseInvokeRequired)
        {
            // When the caller asks for it and the call arrives off the UI thread, the method
            // re-enters itself through Invoke. On the UI thread InvokeRequired is false, so the
            // second pass runs the switch. Server info, server error and BACnet import hints
            // rebuild the whole grid, property hints refresh single rows, and other hints are
            // ignored. The method always returns 0.
            if (bUseInvokeRequired && InvokeRequired)
                Invoke(new GpMessengerClient.MessengerNotifyDelegate(ClientMessengerNotify), new Object[] { source, args, bUseInvokeRequired });
            else
            {
                switch (args.Hint)
                {
                    case EventHint.DBServerInfo: // 1100:
                        RestoreDataInView();
                        break;
                    case EventHint.DBServerError: // 1101:
                        RestoreDataInView();
                        break;
                    case EventHint.NewProjekt: // 12:
                        break;
                    case EventHint.HttpServer: // 1303:
                        break;
                    case EventHint.DoUpdatePropertyConfig: // 72:
                    case EventHint.UpdatePropertyView: // 70:
                        // args.Name is expected to be the plant name and args.Daten a Hashtable of
                        // IDs; DoUpdateVisibleDP ignores calls meant for another plant.
                        DoUpdateVisibleDP(args.Name, args.Daten);
                        break;
                    case EventHint.BacNetNeuImportDP: // 73
                        RestoreDataInView();
                        break;
                    default:
                        break;
                }
            }
            return 0;
        }

        #endregion

        #region Methoden fuer das Menue

        /// <summary>
        /// Offers the shared insert item only when the plan name equals one of the two special
        /// names. Returns the number of items added, 0 or 1. The item is disabled while online mode
        /// is active.
        /// </summary>
        private int HandleAddDP(ContextMenuStrip popup, 
                                string strGrafikItem, 
                                ListView.SelectedListViewItemCollection colDP)
        {
            ToolStripMenuItem cmItem = null;
            var uiMenues = 0;

            if (strGrafikItem == "$ProzView_DashboardExt")
            {
                cmItem = toolStripInsertGrafik;
                // The Tag receives the selection, which is null when called from an empty-area
                // click; the insert handler then appends the new row at the end.
                cmItem.Tag = colDP;
                cmItem.Enabled = !Globals.OnlineBetrieb;
                popup.Items.Add(cmItem);
                uiMenues++;
            }
            else if (strGrafikItem == "$ProzView_WebGrafiken")
            {
                cmItem = toolStripInsertGrafik;
                cmItem.Tag = colDP;
                cmItem.Enabled = !Globals.OnlineBetrieb;
                popup.Items.Add(cmItem);
                uiMenues++;
            }

            return uiMenues;
        }

        #endregion

        #region Events der ListViewDatenpunkte

        /// <summary>
        /// A right-click builds a fresh menu each time, based on what lies under the cursor. A
        /// single selected graphic gets settings, role, insert and delete entries, several selected
        /// rows get a bulk role combo and delete, and empty space gets only the insert entry.
        /// Afterwards, any click outside an item clears the focus marker of all rows.
        /// </summary>
        private void listViewVisuDP_MouseUp(object sender, MouseEventArgs e)
        {
            ListViewItem item = null;
            if (e.Button == MouseButtons.Right)
            {
                var popup = new ContextMenuStrip();
                // Mono nimmt den wiederverwendeten Menüpunkt beim Einfügen nicht aus dem alten Menü heraus: das alte holt ihn beim Layout zurück, im neuen bleibt er leer und tot
                if (toolStripInsertGrafik.Owner != null) toolStripInsertGrafik.Owner.Items.Remove(toolStripInsertGrafik);
                ToolStripMenuItem cmItem = null;
                // The plan name decides in HandleAddDP whether empty-space clicks may insert; it
                // is empty before SetVisuCfgData.
                var conName = m_VisuData != null ? m_VisuData.NamePlan : "";

                // Hit test in list coordinates. The list is docked to fill the form at (0,0), so
                // the same e.X and e.Y also serve as form coordinates for PointToScreen below.
                item = listViewVisuDP.GetItemAt(e.X, e.Y);
                if (item != null && item.Tag != null && item.Tag is ItemDpVisuGrid)
                {
                    // Gruppentag
                    var strGroupTag = GetGroupTag(item.Group);

                    // Testen, was angeklickt worden ist
                    var dp = (ItemDpVisuGrid) item.Tag;
                    // Live selection collection. The menu items keep a reference to it and read it
                    // only when clicked.
                    var coll = listViewVisuDP.SelectedItems;

                    // Only an exact single selection takes the detailed menu. Zero or several
                    // selected rows go to the bulk-role branch even though the click hit an item.
                    if (dp != null && coll.Count == 1)
                    {
                        // IDs whose kind is not Grafik get no entries in this switch, so an empty
                        // menu is shown for them.
                        var kenner = IdMgr.GetKennerFromID(dp.ID);
                        switch (kenner)
                        {
                            case IDKenner.Grafik:
                                CSaGPItemVisuObjektGrafik descrItem = null;
                                Anlage pm = Daten.GetProjekt(m_strNameAnlage);
                                if (pm != null) descrItem = pm.VISUAL_ENUM.GetItemGrafik(dp.ID);

                                var defNewContainerList = new List<Display.Definition>();
                                foreach(Display.Definition def in Display.SupportedDisplay)
                                {
                                    var newDef = new Display.Definition(def.ID,
                                        LangUtils.TranslateCond(def.Format),
                                        def.Size,
                                        def.Medium != null ? new Display.Definition.Browser(LangUtils.TranslateCond(def.Medium.Target), def.Medium.Size) : null,
                                        def.UsedAsNewContainer);
                                    if (newDef != null && newDef.UsedAsNewContainer)
                                    {
                                        if (descrItem != null && descrItem.VisuCfgExt != null)
                                        {
                                            ManageMultiDisplayFormatObjectGrafik.ItemMultiDisplayFormatObjectGrafik multiDef = descrItem.VisuCfgExt.GetMultiDisplayFormatObjectGrafik(newDef.ID);
                                            if (multiDef == null)
                                            {
                                                if (newDef.Medium != null)
                                                {
                                                    defNewContainerList.Add(newDef);
                                                }
                                            }
                                        }
                                        else
                                        {
                                            if (newDef.Medium != null)
                                            {
                                                defNewContainerList.Add(newDef);
                                            }
                                        }
                                    }
                                }



                                List<Display.Definition> grafikDefList = new List<Display.Definition>();
                                if (descrItem != null && descrItem.VisuCfgExt != null)
                                {
                                    foreach (string name in descrItem.VisuCfgExt.GetListMultiDisplayFormatObjectGrafik())
                                    {
                                        Display.Definition def = Display.GetDisplayDefinition(name);
                                        if (def != null && def.UsedAsNewContainer)
                                        {
                                            var defImport = new Display.Definition(def.ID,
                                                                           LangUtils.TranslateCond(def.Format),
                                                                           def.Size,
                                                                           new Display.Definition.Browser(LangUtils.TranslateCond(def.Medium.Target), def.Medium.Size),
                                                                           def.UsedAsNewContainer);

                                            grafikDefList.Add(defImport);

                                        }
                                    }
                                }





                                // Settings opens the vector editor through EditDP_Click and
                                // DoEditDP with the same selection.
                                cmItem = new ToolStripMenuItem(LangUtils.Manager["GrafPro.BtnEinstellungen"], ImageLib.GetInstanceImage("16_window_edit.png"), new EventHandler(EditDP_Click));
                                cmItem.Tag = coll;
                                cmItem.Enabled = !Globals.OnlineBetrieb;
                                popup.Items.Add(cmItem);

                                // The role entry needs the catalogue object, so it is left out
                                // when the plant or the graphic cannot be found.
                                if (descrItem != null)
                                {
                                    // Neuer Menupunkt mit untermenue initialisieren
                                    cmItem = new ToolStripMenuItem(LangUtils.Manager["GrafPro.FormVisuGrid.Benutzerrolle"], ImageLib.GetInstanceImage("16_id_card.png"));
                                    cmItem.Enabled = !Globals.OnlineBetrieb;

                                    // ComboBox im Untermenu initialisieren
                                    var miSub = new ToolStripComboBox();
                                    miSub.FlatStyle = FlatStyle.Standard;
                                    miSub.ComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
                                    miSub.IntegralHeight = false;
                                    // The handler is attached before SelectedItem is set below, so
                                    // the preselection may raise it as well;
                                    // miSub__SelectedIndexChanged ignores such a call because the
                                    // role value does not change. The Tag pairs the menu, which is
                                    // closed after a change, with the graphic to update.
                                    miSub.SelectedIndexChanged += new EventHandler(miSub__SelectedIndexChanged);
                                    miSub.Tag = new KeyValuePair<ContextMenuStrip, CSaGPItemVisuObjektGrafik>(popup, descrItem);

                                    //Benutzerrollen in die Combobox copieren
                                    List<KeyValuePair<string, int>> listSec = GrafProSecurityRoles.GetRoles;
                                    foreach (KeyValuePair<string, int> pair in listSec)
                                        miSub.Items.Add(LangUtils.Manager[pair.Key]);
                                    // Preselects the current role by its translated name. This
                                    // only matches when the graphic's role key is one of the keys
                                    // returned by GetRoles.
                                    miSub.SelectedItem = LangUtils.Manager[descrItem.SecurityRole.Key];

                                    // ComboBox mit Benutzerrolle in Untermenu reinsetzen (es lohnt sich nicht eine Benutzerdefinierte-ComboBox-Klasse zu programmieren)
                                    cmItem.DropDownItems.Add(miSub);
                                    popup.Items.Add(cmItem);
                                }

                                // The separator starts hidden and becomes visible only when an
                                // insert or delete entry follows it.
                                var sep = new ToolStripSeparator();
                                sep.Visible = false;
                                popup.Items.Add(sep);

                                if (!strGroupTag.Contains("$VEC_Groups_AnlagenGrafik"))
                                {
                                    cmItem = toolStripInsertGrafik;
                                    cmItem.Tag = coll;
                                    cmItem.Enabled = !Globals.OnlineBetrieb;
                                    popup.Items.Add(cmItem);
                                    sep.Visible = true;
                                }
                                
                                // Delete is offered only for the group that is stored in
                                // VisuCfgValue. Plant-graphic rows come from the catalogue and get
                                // neither this delete entry nor the insert entry above.
                                if(strGroupTag.Contains("$VEC_Groups_Grafik"))
                                {
                                    popup.Items.Add(new ToolStripSeparator());
                                    cmItem = new ToolStripMenuItem(LangUtils.Manager["GrafPro.VisuGrid.MenuDelGrafik"], ImageLib.GetInstanceImage("16_palette_delete.png"), new EventHandler(DelDP_Click));
                                    cmItem.Tag = coll;
                                    cmItem.Enabled = !Globals.OnlineBetrieb;
                                    popup.Items.Add(cmItem);
                                    sep.Visible = true;
                                }

                                break;
                            default:
                                break;
                        }
                    }
                    else
                    {
                        // Neuer Menupunkt mit untermenue initialisieren
                        cmItem = new ToolStripMenuItem(LangUtils.Manager["GrafPro.FormVisuGrid.Benutzerrolle"], ImageLib.GetInstanceImage("16_id_card.png"));
                        cmItem.Enabled = !Globals.OnlineBetrieb;

                        // ComboBox im Untermenu initialisieren
                        var miSub = new ToolStripComboBox();
                        miSub.FlatStyle = FlatStyle.Standard;
                        miSub.ComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
                        miSub.IntegralHeight = false;
                        // Bulk role assignment: the Tag pairs the menu with the live selection, so
                        // the handler applies the chosen role to every selected row.
                        miSub.SelectedIndexChanged += new EventHandler(miSub__SelectedCollectionChanged);
                        miSub.Tag = new KeyValuePair<ContextMenuStrip, ListView.SelectedListViewItemCollection>(popup, coll);

                        //Benutzerrollen in die Combobox copieren
                        List<KeyValuePair<string, int>> listSec = GrafProSecurityRoles.GetRoles;
                        foreach (KeyValuePair<string, int> pair in listSec)
                            miSub.Items.Add(LangUtils.Manager[pair.Key]);
                        // No preselection, so choosing any role changes the index and triggers the
                        // bulk handler.
                        miSub.SelectedItem = null;

                        // ComboBox mit Benutzerrolle in Untermenu reinsetzen (es lohnt sich nicht eine Benutzerdefinierte-ComboBox-Klasse zu programmieren)
                        cmItem.DropDownItems.Add(miSub);
                        popup.Items.Add(cmItem);

                        if (strGroupTag.Contains("$VEC_Groups_Grafik"))
                        {
                            popup.Items.Add(new ToolStripSeparator());
                            cmItem = new ToolStripMenuItem(LangUtils.Manager["GrafPro.VisuGrid.MenuDelDP"], ImageLib.GetInstanceImage("16_table_delete.png"), new EventHandler(DelDP_Click));
                            cmItem.Tag = coll;
                            cmItem.Enabled = !Globals.OnlineBetrieb;
                            popup.Items.Add(cmItem);
                        }
                    }
                }
                else
                {
                    // Empty-area click. Since no selection is passed, an inserted graphic goes to
                    // the end of the list.
                    HandleAddDP(popup, conName, null);
                }
                // The popup is shown just below and right of the cursor, in screen coordinates.
                if(popup != null) popup.Show(PointToScreen(new Point(e.X + 2, e.Y + 2)));
            }

            // Runs for every mouse button: a click outside a graphic row clears Focused on all
            // rows.
            item = listViewVisuDP.GetItemAt(e.X, e.Y);
            if (item == null || item.Tag == null || !(item.Tag is ItemDpVisuGrid))
            {
                foreach (ListViewItem it in listViewVisuDP.Items)
                    it.Focused = false;
            }
        }

        /// <summary>
        /// Double-click edits only in offline mode, the same condition that disables the menu
        /// entries.
        /// </summary>
        private void listViewVisuDP_MouseDoubleClick(object sender, MouseEventArgs e)
        {
            if (!Globals.OnlineBetrieb)
                DoEditDP(listViewVisuDP.SelectedItems);
        }

        #endregion

        #region Events des Menues

        /// <summary>
        /// The Tag is the selection stored when the menu was built. Any other Tag becomes null, and
        /// DoEditDP ignores null.
        /// </summary>
        public void EditDP_Click(Object sender, EventArgs e)
        {
            var menuItem = sender as ToolStripMenuItem;
            if (menuItem != null)
                DoEditDP(menuItem.Tag as ListView.SelectedListViewItemCollection);
        }

        /// <summary>
        /// Single-graphic role change. It finds the role whose translated name equals the chosen
        /// text and, only if its value differs, sets it on the graphic. It then broadcasts
        /// DoUpdatePropertyConfig with the table {(int)ID: role pair}, closes the menu and stores
        /// the project. Receivers such as ClientMessengerNotify pass that table to
        /// DoUpdateVisibleDP, whose KeyValuePair branch rewrites the role column.
        /// </summary>
        private void miSub__SelectedIndexChanged(object sender, EventArgs e)
        {
            var cb = sender as ToolStripComboBox;
            if (cb != null && cb.Tag != null)
            {
                // Die zugehoerigen Objekte holen
                KeyValuePair<ContextMenuStrip, CSaGPItemVisuObjektGrafik> pair = (KeyValuePair<ContextMenuStrip, CSaGPItemVisuObjektGrafik>)cb.Tag;

                // Den Text der Combobox holen
                String strText = (String)cb.SelectedItem;

                // Securityrolle in der Hardware setzen
                List<KeyValuePair<string, int>> listSec = GrafProSecurityRoles.GetRoles;
                foreach (KeyValuePair<string, int> roleSec in listSec)
                {
                    var strNameSec = LangUtils.Manager[roleSec.Key];
                    if (strText == strNameSec)
                    {
                        // The value comparison makes a repeated selection of the current role a
                        // no-op and avoids storing an unchanged project.
                        if (pair.Value.SecurityRole.Value != roleSec.Value)
                        {
                            pair.Value.SecurityRole = roleSec;

                            Hashtable tabID = new Hashtable();
                            // Keys are int, because DoUpdateVisibleDP looks them up with
                            // (int)dp.ID.
                            tabID.Add((int)pair.Value.ID, roleSec);
                            Globals.GrafProMessenger.RaiseSyncNotify(this, new SaPlugInEventArgs(EventHint.DoUpdatePropertyConfig, m_strNameAnlage, 0, tabID));

                            // Closing the popup after the change removes the combo from view;
                            // break stops searching further roles.
                            pair.Key.Close();
                            Daten.CurrentProjekt.store("FormVisuGrafik_UserRoleChanged");
                            break;
                        }
                    }
                }

            }
        }

        /// <summary>
        /// Dieser Click-EventHandler aendert die Securityrolle von mehreren Objekten.
        /// </summary>
        private void miSub__SelectedCollectionChanged(object sender, EventArgs e)
        {
            // Bulk role change for the rows captured when the menu was built. Every row with a
            // catalogue graphic gets the role and an entry in the broadcast table, and rows
            // without one are skipped. Nothing is sent or stored when no row qualified, or when
            // the plant is not loaded.
            var cb = sender as ToolStripComboBox;
            if (cb != null && cb.Tag != null)
            {
                Anlage pm = Daten.GetProjekt(m_strNameAnlage);
                if (pm != null)
                {
                    // Die zugehoerigen Objekte holen
                    KeyValuePair<ContextMenuStrip, ListView.SelectedListViewItemCollection> pair = (KeyValuePair<ContextMenuStrip, ListView.SelectedListViewItemCollection>)cb.Tag;

                    // Den Text der Combobox holen
                    String strText = (String)cb.SelectedItem;

                    // Securityrolle in der Hardware setzen
                    List<KeyValuePair<string, int>> listSec = GrafProSecurityRoles.GetRoles;
                    foreach (KeyValuePair<string, int> tieRoleSec in listSec)
                    {
                        var strNameSec = LangUtils.Manager[tieRoleSec.Key];
                        if (strText == strNameSec)
                        {
                            // Erstmal alle Grafik im Verzeichnis Anlagengrafik aendern
                            Hashtable tabID = new Hashtable();
                            // Copied into an ArrayList, so the loop reads a snapshot rather than
                            // the live selection.
                            var listGrafikID = new ArrayList(pair.Value);
                            foreach (ListViewItem item in listGrafikID)
                            {
                                if (item != null && item.Tag != null && item.Tag is ItemDpVisuGrid)
                                {
                                    CSaGPItemVisuObjektGrafik descrItem = pm.VISUAL_ENUM.GetItemGrafik(((ItemDpVisuGrid)item.Tag).ID);
                                    if (descrItem != null)
                                    {
                                        descrItem.SecurityRole = tieRoleSec;
                                        // Hashtable.Add throws on a repeated key, so each selected
                                        // row must carry a distinct ID here.
                                        tabID.Add((int)((ItemDpVisuGrid)item.Tag).ID, tieRoleSec);
                                    }
                                }
                            }

                            // Die Aenderung senden
                            if (tabID.Count > 0)
                            {
                                Globals.GrafProMessenger.RaiseSyncNotify(this, new SaPlugInEventArgs(EventHint.DoUpdatePropertyConfig, m_strNameAnlage, 0, tabID));

                                pair.Key.Close();
                                Daten.CurrentProjekt.store("FormVisuGrafik_UserRoleChanged");
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Deletes the selected rows. It asks for confirmation when a graphic is among them, skips
        /// graphics the editor host refuses to delete, and removes the rest from the list. It then
        /// rewrites VisuCfgValue from the remaining graphic group, deletes the graphics from the
        /// plant catalogue, updates the dashboard sort data and stores the project.
        /// </summary>
        public void DelDP_Click(Object sender, EventArgs e)
        {
            var cmItem = sender as ToolStripMenuItem;
            if (cmItem != null)
            {
                var colDP = cmItem.Tag as ListView.SelectedListViewItemCollection;
                var listDP = new List<ItemDpVisuGrid>();

                // Sicherheitsfrage, falls da ein Datenpunkt mit geloescht wird
                int iCntDP = 0;
                var i = 0;
                // Snapshot of the selection. Removing rows from the list changes the live selected
                // collection, so the loops iterate the copy.
                var colListViewItem = new ArrayList(colDP);

                foreach (ListViewItem item in colListViewItem)
                {
                    if (item != null)
                    {
                        var kenner = IdMgr.GetKennerFromID(((ItemDpVisuGrid) item.Tag).ID);
                        if (kenner == IDKenner.Grafik)
                            iCntDP++;
                    }
                }
                // Singular or plural wording is chosen by the number of selected rows, not by how
                // many of them are graphics. Answering No returns before any row is touched.
                if (iCntDP > 0)
                {
                    string strTxt = colListViewItem.Count == 1 ? "TreeViewVisuPM.MsgBoxKonfigLoeschenGrafik" : "TreeViewVisuPM.MsgBoxKonfigLoeschenSelObj";
                    if (MessageBoxEx.Show(LangUtils.Manager[strTxt],
                                  LangUtils.Manager["GrafPro.FullTitle"],
                                  MessageBoxButtons.YesNo,
                                  MessageBoxIcon.Question,
                                  MessageBoxDefaultButton.Button1) == DialogResult.No) return;
                }

                foreach (ListViewItem item in colListViewItem)
                {
                    if (item != null)
                    {
                        if (item.Tag != null && item.Tag is ItemDpVisuGrid)
                        {
                            var kenner = IdMgr.GetKennerFromID(((ItemDpVisuGrid) item.Tag).ID);
                            switch (kenner)
                            {
                                case IDKenner.Grafik:
                                    // A graphic still open in the editor stays in the list and in
                                    // the catalogue; continue skips both its removal and its
                                    // deletion.
                                    if (!((SaPluginInterface.IAppFormFunc)Globals.AppForm).CanDeleteXamlVecGraphic(((ItemDpVisuGrid)item.Tag).ID))
                                    {
                                        MessageBox.Show(LangUtils.Translate("GrafPro.FormVisuGrafik.DpWirdEditiert"),
                                                        LangUtils.Translate("GrafPro.FullTitle"),
                                                        MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                                        continue;
                                    }
                                    break;
                                default:
                                    break;
                            }
                            listDP.Add((ItemDpVisuGrid)item.Tag);
                        }

                        // Rows whose Tag is not an ItemDpVisuGrid are removed from the view but
                        // never added to listDP, so nothing is deleted from the catalogue for
                        // them.
                        listViewVisuDP.Items.Remove(item);
                        i++;
                    }
                }

                // i counts removed rows. If every row was refused, nothing is serialized or
                // stored.
                if (i > 0)
                {

                    foreach (ListViewItem it in listViewVisuDP.Items)
                        it.Focused = false;

                    // Und alle DP Daten aktualisieren
                    string sData = SerializeVisuDataGroupGrafik();
                    // Serialization reads the view, so it must follow the removals; VisuCfgValue
                    // then no longer lists the deleted IDs.
                    m_VisuData.VisuCfgValue = sData;

                    var pm = Daten.GetProjekt(m_strNameAnlage);
                    if (pm != null)
                    {
                        // Set of deleted graphic IDs handed to UpdateSortDashboard together with
                        // the configuration GUID; a null format argument is passed for this call.
                        var listID = new Dictionary<uint, object>();

                        // Durchlaufe alle zu löschenden Grafik...
                        foreach (var item in listDP)
                        {
                            var kenner = IdMgr.GetKennerFromID(item.ID);
                            switch (kenner)
                            {
                                case IDKenner.Grafik:
                                    pm.VISUAL_ENUM.DeleteItemGrafik(item.ID);
                                    if (!listID.ContainsKey(item.ID))
                                        listID.Add(item.ID, null);
                                    break;
                                default:
                                    break;
                            }
                        }
                        bool bUpdate = FormVisuGrid.UpdateSortDashboard(m_strNameAnlage, KonfigurationsGuid, null, listID);
                    }

                    Daten.CurrentProjekt.store("FormVisuGrafik_DelDP");
                }
            }
        }

        /// <summary>
        /// Removes one display format from a graphic. The menu item's Tag must be a
        /// List&lt;object&gt; with at least four entries: name string, catalogue graphic,
        /// Display.Definition and grid item. The first three must be non-null. After confirmation
        /// and a successful removal, the management data and the dashboard sort for that format ID
        /// are updated, the graphic is saved through Update and the project is stored.
        /// </summary>
        public void SubDelDP_Click(Object sender, EventArgs e)
        {
            var cmItem = sender as ToolStripMenuItem;
            if (cmItem != null && cmItem.Tag != null && cmItem.Tag is List<object>)
            {
                string name = null;
                CSaGPItemVisuObjektGrafik descrItem = null;
                Display.Definition def = null;
                ItemDpVisuGrid grafikDP = null;
                if (!(((List<object>)cmItem.Tag).Count < 4))
                {
                    name = ((List<object>)cmItem.Tag)[0] as string;
                    descrItem = ((List<object>)cmItem.Tag)[1] as CSaGPItemVisuObjektGrafik;
                    def = ((List<object>)cmItem.Tag)[2] as Display.Definition;
                    grafikDP = ((List<object>)cmItem.Tag)[3] as ItemDpVisuGrid;
                }
                if (name != null && descrItem != null && def != null)
                {


                    // When the graphic has no entry for this format, nothing happens and no dialog
                    // is shown.
                    ManageMultiDisplayFormatObjectGrafik.ItemMultiDisplayFormatObjectGrafik format = descrItem.VisuCfgExt.GetMultiDisplayFormatObjectGrafik(def.ID);
                    if (format != null)
                    {
                        if (MessageBoxEx.Show(LangUtils.Manager["TreeViewVisuHierarchie.MsgBoxGrafikFormatLoeschen"],
                                              LangUtils.Manager["GrafPro.FullTitle"] + " (" + descrItem.Name + ")",
                                              MessageBoxButtons.YesNo,
                                              MessageBoxIcon.Question,
                                              MessageBoxDefaultButton.Button1) == DialogResult.Yes)
                        {
                            if (descrItem.VisuCfgExt.RemoveMultiDisplayFormatObjectGrafik(format.ID))
                            {
                                FormVisuGrid.UpdateGrafikManagementData(descrItem, def.ID);
                                FormVisuGrid.UpdateSortDashboard(m_strNameAnlage, KonfigurationsGuid, def.ID, new Dictionary<uint, object> { { descrItem.ID, null } });
                                descrItem.Update();
                                Daten.CurrentProjekt.store("FormVisuGrafik_DelGrafikFormat");
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Creates a graphic in the plant catalogue with a fresh Grafik ID from the ID manager,
        /// names it, and gives it the editor's default worksheet. It then adds a row to the graphic
        /// group, serializes that group into VisuCfgValue and stores the project. Nothing happens
        /// when the plant is not loaded or the ID manager is not an ISaIdMgr.
        /// </summary>
        private void toolStripInsertGrafik_Click(Object sender, EventArgs e)
        {
            var cmItem = sender as ToolStripMenuItem;
            if (cmItem != null)
            {
                Anlage pm = Daten.GetProjekt(m_strNameAnlage);
                if (pm != null)
                {
                    ISaIdMgr iIDMgr = Globals.IdMgr as ISaIdMgr;
                    if (iIDMgr != null)
                    {
                        var descView = pm.VISUAL_ENUM.CreateNewItemGrafik(iIDMgr.GetId(IDKenner.Grafik));
                        ListViewItem item = null;
                        // The name uses the low 24 bits of the ID. Example: ID 0x0500002A gives nr
                        // 42 and the name Grafik42.
                        var nr = descView.ID & 0xFFFFFF;
                        var strGrafik = "Grafik" + nr.ToString();
                        descView.Name = strGrafik;

                        // First sheet: besides the default worksheet, it adds one multi-format
                        // entry with compressed empty content for the same fixed format GUID that
                        // DoEditDP opens. Without that entry DoEditDP would find no format and
                        // open nothing. The row gets EndIndexBereichGrafik so that it sorts after
                        // the existing graphic rows.
                        if (m_VisuData.DatenBlattGuid == "4E7D691A-DA56-465A-A2F9-16705E615ABC")
                        {
                            // Behelf, um eine leere Grafikansicht zu erzeugen
                            var sbuffer = SVGLibEditor.DlgXamlVecEditor.GetDefaultWorkSheet();
                            descView.VisuCfg = sbuffer.ToString();

                            // Workaround:
                            // Nur Standard-Format wird mit Inhalt initial verzeichnet
                            Display.Definition graphicSizeDef = Display.GetDisplayDefinition("BEA0415A-1B2A-4CB3-AB45-A184467BBC78");
                            var newMultiDisplayFormatItem = new ManageMultiDisplayFormatObjectGrafik.ItemMultiDisplayFormatObjectGrafik();
                                newMultiDisplayFormatItem.ID = graphicSizeDef.ID;
                                newMultiDisplayFormatItem.Comment = graphicSizeDef.ToString();
                                sbuffer = SVGLibEditor.Display.GetEmptyGrafikDataWithFormat(graphicSizeDef.ID);
                                newMultiDisplayFormatItem.CompessedData = IXRIRIO.E33_Utils.SFU.CompressString(sbuffer.ToString()); 
                            // Update is called only when SetMultiDisplayFormatObjectGrafik reports
                            // a positive result.
                            if (descView.VisuCfgExt.SetMultiDisplayFormatObjectGrafik(newMultiDisplayFormatItem, true) > 0) descView.Update();



                            item = CreateItemRow(new ItemDpVisuGrid(-1, descView.ID, strGrafik, ""), EndIndexBereichGrafik);
                            item.Group = FindGroup("$VEC_Groups_Grafik");
                        }
                        else if (m_VisuData.DatenBlattGuid == "DBF3B77F-D0B1-41ED-B576-941584FD984D")
                        {
                            // Behelf, um eine leere Grafikansicht zu erzeugen
                            var sbuffer = SVGLibEditor.DlgXamlVecEditor.GetDefaultWorkSheet();
                            // Second sheet: only the default worksheet is stored, and no format
                            // entry is created.
                            descView.VisuCfg = sbuffer.ToString();

                            item = CreateItemRow(new ItemDpVisuGrid(-1, descView.ID, strGrafik, ""), EndIndexBereichGrafik);
                            item.Group = FindGroup("$VEC_Groups_Grafik");
                        }
                        // With a selection, the row is inserted at the position of the first
                        // selected row. Otherwise, as from the empty-area menu, it is appended.
                        var coll = cmItem.Tag as ListView.SelectedListViewItemCollection;
                        if (coll != null && coll.Count > 0)
                        {
                            listViewVisuDP.Items.Insert(coll[0].Index, item);
                        }
                        else
                            listViewVisuDP.Items.Add(item);

                        // The new order of the graphic group, including the new row, becomes the
                        // sheet's VisuCfgValue before the project is stored.
                        string sData = SerializeVisuDataGroupGrafik();
                        m_VisuData.VisuCfgValue = sData;

                        Daten.CurrentProjekt.store("FormVisuGrafik_InsertGrafik");
                    }
                }
            }
        }
        #endregion

        #region Default Events und Methoden fuer Drag & Drop

         /// <summary>
         /// Raised by the list after a drag reorder. The graphic-group order goes into
         /// VisuCfgValue, and the plant-graphic order goes into the sort table under SortDashboard
         /// or SortWEBboard depending on the sheet. Rows the list reports in TabIDsUpdateDP are
         /// refreshed, and the table is cleared so a later call does not reuse it. Finally the
         /// project is stored.
         /// </summary>
         public void listViewVisuDP_Reordered(Object sender)
        {
            string strListeDP = SerializeVisuDataGroupGrafik();
            m_VisuData.VisuCfgValue = strListeDP;
            UpdateSortedListGroupAnlagenGrafik();

            Anlage pm = Daten.GetProjekt(m_strNameAnlage);
            string strListe2DP = SerializeVisuDataGroupAnlagenGrafik();
            if (m_VisuData.DatenBlattGuid == "4E7D691A-DA56-465A-A2F9-16705E615ABC")
                FormVisuDashboard.SetTabSortedIDs(strListe2DP, pm, m_VisuData.KonfigurationsGuid, "SortDashboard");
            else if (m_VisuData.DatenBlattGuid == "DBF3B77F-D0B1-41ED-B576-941584FD984D")
                FormVisuDashboard.SetTabSortedIDs(strListe2DP, pm, m_VisuData.KonfigurationsGuid, "SortWEBboard");

            foreach (ListViewItem it in listViewVisuDP.Items)
                it.Focused = false;


            ListViewWithReordering lv = sender as ListViewWithReordering;
            if(lv != null)
            {
                // TabIDsUpdateDP has the Hashtable shape DoUpdateVisibleDP expects; a null table
                // refreshes no rows.
                DoUpdateVisibleDP(NameAnlage, lv.TabIDsUpdateDP);
                lv.TabIDsUpdateDP = null;
            }

            Daten.CurrentProjekt.store("FormVisuGrafik_Reordered");
            
        }
        #endregion

        #region Serialisieren und Deserialisieren der Daten

        /// <summary>
        /// Writes the current order of the plant-graphic rows into the plant's sort table, under a
        /// key that depends on the sheet; other sheets write nothing. CreateMyGrid reads this table
        /// back, so the order here becomes the next sort indices.
        /// </summary>
        protected void UpdateSortedListGroupAnlagenGrafik()
        {
            var anlage = Daten.GetProjekt(m_strNameAnlage);
            var strSortedIds = SerializeVisuDataGroupAnlagenGrafik();
            if (m_VisuData.DatenBlattGuid == "4E7D691A-DA56-465A-A2F9-16705E615ABC")
                FormVisuDashboard.SetTabSortedIDs(strSortedIds, anlage, m_VisuData.KonfigurationsGuid, "SortDashboard");
            else if (m_VisuData.DatenBlattGuid == "DBF3B77F-D0B1-41ED-B576-941584FD984D")
                FormVisuDashboard.SetTabSortedIDs(strSortedIds, anlage, m_VisuData.KonfigurationsGuid, "SortWEBboard");
        }

        #region Serialisieren und Deserialisieren der Daten

        /// <summary>
        /// Returns the first group whose Tag string matches, or null. CreateMyGrid creates every
        /// group with a string Tag, so ToString is never called on a null Tag for those groups.
        /// </summary>
        private ListViewGroup FindGroup(string strTag)
        {
            //Gruppenzuordung umdrehen
            foreach (ListViewGroup group in listViewVisuDP.Groups)
            {
                if (group.Tag.ToString() == strTag)
                    return group;
            }
            return null;
        }
        /// <summary>
        /// Returns an empty string for rows without a group, so Contains and equality tests on the
        /// result need no null check.
        /// </summary>
        private string GetGroupTag(ListViewGroup group)
        {
            if (group != null && group.Tag != null && group.Tag is string)
                return (string)group.Tag;
            return "";
        }

        /// <summary>
        /// Collects only plant-graphic rows, in view order, and serializes them with the
        /// dashboard's serializer.
        /// </summary>
        protected string SerializeVisuDataGroupAnlagenGrafik()
        {
            var list = new ArrayList();
            foreach (ListViewItem item in listViewVisuDP.Items)
            {
                if (item != null && GetGroupTag(item.Group) == "$VEC_Groups_AnlagenGrafik")
                {
                    var dp = item.Tag as ItemDpVisuGrid;
                    if (dp != null) list.Add(dp);
                }
            }
            return FormVisuDashboard.SerializeVisuData(list);
        }

        /// <summary>
        /// Graphic-group rows in view order, serialized with SerializeVisuData below. The result is
        /// what CreateMyGrid decodes from VisuCfgValue.
        /// </summary>
        protected string SerializeVisuDataGroupGrafik()
        {
            var list = new ArrayList();
            foreach (ListViewItem item in listViewVisuDP.Items)
            {
                if (item != null && GetGroupTag(item.Group) == "$VEC_Groups_Grafik")
                {
                    var dp = item.Tag as ItemDpVisuGrid;
                    if (dp != null) list.Add(dp);
                }
            }
            return SerializeVisuData(list);
        }

        /// <summary>
        /// Encoding chain: SOAP-serialize the ArrayList, Base64-encode the bytes, then hex-encode
        /// that Base64 text through SFU. A null list or any serialization exception yields an empty
        /// string, which DeserializeVisuData reads back as an empty list.
        /// </summary>
        public static String SerializeVisuData(ArrayList list)
        {
            var strBuffer = "";
            if (list != null)
            {
                try
                {
                    // Serialisieren
                    var formatter = new SoapFormatter();
                    var stream = new MemoryStream();
                    formatter.Serialize(stream, list);
                    // ToArray stays valid on a closed MemoryStream, so closing first does not lose
                    // the bytes.
                    stream.Close();

                    // Transformieren in Hexstring
                    string base64Str = Convert.ToBase64String(stream.ToArray());
                    strBuffer = SFU.EncodeToHexString(base64Str);
                }
                catch (Exception)
                {
                    strBuffer = "";
                }
            }
            return strBuffer;
        }

        /// <summary>
        /// Reverses SerializeVisuData: hex to Base64 text, then to bytes, then to the SOAP
        /// ArrayList. An empty string gives an empty list. Null input, bad encoding, or a payload
        /// that is not an ArrayList ends in the catch and returns null, so callers must test for
        /// null.
        /// </summary>
        public static List<object> DeserializeVisuData(string strSerializedListeDP)
        {
            try
            {
                ArrayList list = null;

                if (strSerializedListeDP.Length > 0)
                {
                    //Zurueck transformieren in base64String
                    string base64Str = SFU.DecodeFromHexString(strSerializedListeDP);
                    byte[] buffer = Convert.FromBase64String(base64Str);

                    // Zurueck transformieren von Byte-Array in SoapObject
                    MemoryStream stream = new MemoryStream(buffer);
                    var unpickler = new SoapFormatter();
                    list = ((ArrayList)(unpickler.Deserialize(stream)));
                }
                else
                    list = new ArrayList();

                // The elements are copied into a new List<object> rather than returning the
                // ArrayList.
                return new List<object>(list.ToArray());
            }
            catch (Exception)
            {
            }
            return null;
        }

        /// <summary>
        /// Typed variant of DeserializeVisuData. It drops entries that do not convert and returns
        /// an empty list instead of null.
        /// </summary>
        public static List<ItemDpVisuGrid> DeserializeVisuDataWithTypedList(string strSerializedListeDP)
        {
            var tieDp = new List<ItemDpVisuGrid>();
            var lDp = DeserializeVisuData(strSerializedListeDP);
            if (lDp != null)
            {
                foreach (object o in lDp)
                {
                    var dp = ItemDpVisuGrid.ConvertTo(o, typeof (ItemDpVisuGrid)) as ItemDpVisuGrid;
                    if (dp != null)
                        tieDp.Add(dp);
                }
            }
            return tieDp;
        }

        /// <summary>
        /// Plain carrier of a configuration GUID, a data-sheet GUID and grid items. Its fields
        /// start empty rather than null.
        /// </summary>
        public class DataDragGrafikGrid
        {
            public string KonfigID = "";
            public string DatenblattID = "";
            public List<ItemDpVisuGrid> ListDP = new List<ItemDpVisuGrid>();
        }

        #endregion

        /// <summary>
        /// Set of the IDs shown in the list. Rows with the same ID count once, and every value is
        /// null.
        /// </summary>
        protected Dictionary<uint, object> CreateTabDPinList()
        {
            var result = new Dictionary<uint, object>();
            foreach (ListViewItem item in listViewVisuDP.Items)
            {
                if (item != null && item.Tag != null && item.Tag is ItemDpVisuGrid)
                {
                    if (!result.ContainsKey(((ItemDpVisuGrid)item.Tag).ID))
                        result.Add(((ItemDpVisuGrid)item.Tag).ID, null);
                }
            }
            return result;
        }

        // Hierbei handelt es sich um einen Comparer fuer die ListViewDP mit dem gearbeitet wird
        public class ListViewItemComparer : IComparer
        {
            /// <summary>
            /// A column of -1 selects comparison by the integer sort index in the last sub-item's
            /// Tag; 0 or more compares that sub-item's text.
            /// </summary>
            private int m_iCol;
            private SortOrder m_order;
            public ListViewItemComparer()
            {
                m_iCol = -1;
                m_order = SortOrder.None;
            }
            public ListViewItemComparer(int column, SortOrder order)
            {
                m_iCol = column;
                m_order = order;
            }
            /// <summary>
            /// Column mode compares sub-item text with String.Compare and flips the sign for
            /// Descending. Index mode compares the Tags of the last sub-items, so 100003 against
            /// 200000 gives -1. Any failure reports the two rows as equal, for example a row for a
            /// non-graphic ID, which has only its text sub-item with a null Tag.
            /// </summary>
            public int Compare(object x, object y)
            {
                int returnVal = 0;
                try
                {
                    // Testen ob nach erster Spalte oder nach zweiter sortiert werden soll
                    if (m_iCol >= 0)
                    {
                        // Auf den Wert der Spalte zugreifen und nach ihm sortieren
                        returnVal = String.Compare(((ListViewItem)x).SubItems[m_iCol].Text, ((ListViewItem)y).SubItems[m_iCol].Text);
                        if (m_order == SortOrder.Descending)
                        {
                            // Da wir bei Compare -1 = Aufsteigend und +1 = Absteigend haben
                            returnVal *= -1;
                        }
                    }
                    else
                    {
                        var item1 = (ListViewItem)x;
                        var item2 = (ListViewItem)y;
                        var i = item1.SubItems.Count - 1;
                        var iIndex1 = (int)item1.SubItems[i].Tag;
                        var iIndex2 = (int)item2.SubItems[i].Tag;

                        if (iIndex1 > iIndex2) returnVal = 1;
                        else if (iIndex1 < iIndex2) returnVal = -1;
                    }
                }
                catch
                {
                    return 0;
                }
                return returnVal;
            }
        }

        #region Logische Suche und Bearbeiten von Datenpunkten

        /// <summary>
        /// Initialisiert die ListViewVisuDP-Liste von einer Anlage/Konfig/Datenblatt
        /// </summary>
        private void CreateMyGrid()
        {
            // Layout is suspended during the rebuild. Any exception inside is swallowed, which
            // leaves the rows already added, and layout resumes after the catch.
            listViewVisuDP.SuspendLayout();
            try
            {
                Anlage pm = Daten.GetProjekt(m_strNameAnlage);
                if (pm != null)
                {
                    listViewVisuDP.ShowGroups = true;
                    // Rows and their cached images are cleared before reloading.
                    listViewVisuDP.Items.Clear();
                    listViewVisuDP.SmallImageList.Images.Clear();
                    listViewVisuDP.VisuDataRef = m_VisuData;
                    int iSortIndex = 0;

                    // Both sheets get the graphic and plant-graphic groups, and the second sheet
                    // also gets a third group to which no rows are added here. For any other sheet
                    // GUID no groups are added here, FindGroup finds none, and no rows are loaded.
                    if (m_VisuData.DatenBlattGuid == "4E7D691A-DA56-465A-A2F9-16705E615ABC")
                    {
                        listViewVisuDP.Groups.Add(new ListViewGroup { Header = LangUtils.Translate("$VEC_Groups_Grafik"), HeaderAlignment = HorizontalAlignment.Left, Tag = "$VEC_Groups_Grafik" });
                        listViewVisuDP.Groups.Add(new ListViewGroup { Header = LangUtils.Translate("$VEC_Groups_AnlagenGrafik"), HeaderAlignment = HorizontalAlignment.Left, Tag = "$VEC_Groups_AnlagenGrafik" });
                    }
                    else if (m_VisuData.DatenBlattGuid == "DBF3B77F-D0B1-41ED-B576-941584FD984D")
                    {
                        listViewVisuDP.Groups.Add(new ListViewGroup { Header = LangUtils.Translate("$VEC_Groups_Grafik"), HeaderAlignment = HorizontalAlignment.Left, Tag = "$VEC_Groups_Grafik" });
                        listViewVisuDP.Groups.Add(new ListViewGroup { Header = LangUtils.Translate("$VEC_Groups_AnlagenGrafik"), HeaderAlignment = HorizontalAlignment.Left, Tag = "$VEC_Groups_AnlagenGrafik" });
                        listViewVisuDP.Groups.Add(new ListViewGroup { Header = LangUtils.Translate("$VEC_Groups_LeereWebGrafik"), HeaderAlignment = HorizontalAlignment.Left, Tag = "$VEC_Groups_LeereWebGrafik" });
                    }


                    // Dekodieren  der TieVisuCfg Daten
                    var ieVisuData = DeserializeVisuData(m_VisuData.VisuCfgValue);
                    // Graphic group from VisuCfgValue. Rows keep the stored order with indices
                    // 100000, 100001, and so on. An ID without a catalogue entry gets no row and
                    // does not use up an index.
                    if (ieVisuData != null && ieVisuData.Count > 0)
                    {
                        var group = FindGroup("$VEC_Groups_Grafik");
                        if (group != null)
                        {
                            int s = StartIndexBereichGrafik;
                            foreach (object datavalue in ieVisuData)
                            {
                                var visuitem = ItemDpVisuGrid.ConvertTo(datavalue, typeof(ItemDpVisuGrid)) as ItemDpVisuGrid;
                                if (visuitem != null)
                                {
                                    ListViewItem newItem = CreateItemRow(visuitem, s);
                                    if (newItem != null)
                                    {
                                        newItem.UseItemStyleForSubItems = false;
                                        newItem.Group = group;
                                        listViewVisuDP.Items.Add(newItem);
                                        iSortIndex++;
                                        s++;
                                    }
                                }
                            }
                        }
                    }

                    // Dekodieren der SortDashboard Daten fuer die Anlagen-Grafiken-Gruppe, Sortierung basierend auf den Dashboard  und Neue WEB-Grafiken
                    Dictionary<uint, ItemDpVisuGrid> usedGraf = null;
                    Dictionary<uint, int> sortIndexGraf = null;
                    // Plant-graphic candidates. The first sheet uses the dashboard's graphic list
                    // and the SortDashboard table; the second uses CreateListUsed_Web_Grafik and
                    // the SortWEBboard table.
                    if (m_VisuData.DatenBlattGuid == "4E7D691A-DA56-465A-A2F9-16705E615ABC")
                    {
                        usedGraf = FormVisuDashboard.CreateListUsed_66112_Grafik(pm);
                        sortIndexGraf = FormVisuDashboard.GetTabSortedIDs(pm, m_VisuData.KonfigurationsGuid, "SortDashboard");
                    }
                    else if (m_VisuData.DatenBlattGuid == "DBF3B77F-D0B1-41ED-B576-941584FD984D")
                    {
                        usedGraf = CreateListUsed_Web_Grafik(pm);
                        sortIndexGraf = FormVisuDashboard.GetTabSortedIDs(pm, m_VisuData.KonfigurationsGuid, "SortWEBboard");
                    }

                    if (usedGraf != null)
                    {
                        // Graphics already listed in either sheet of this configuration are
                        // removed, so no graphic appears in both groups.
                        usedGraf = RemoveAllGrafikInSpecialFolders(usedGraf, m_VisuData.KonfigurationsGuid, pm);
                        if (usedGraf.Count > 0)
                        {
                            var cg = FindGroup("$VEC_Groups_AnlagenGrafik");
                            if (cg != null)
                            {
                                // Array fuer die Sortierung aufbauen
                                var listGrafik = new List<KeyValuePair<int, ItemDpVisuGrid>>();
                                var i = StartIndexBereichAnlageGrafik;
                                foreach (KeyValuePair<uint, ItemDpVisuGrid> pair in usedGraf)
                                {
                                    var tieDP = pair.Value;
                                    // The sort key is 200000 plus the stored position, or 299999
                                    // when the graphic has no position. Example: positions {A:2,
                                    // B:0} and a new C give B=200000, A=200002, C=299999. OrderBy
                                    // is stable, so several graphics without a position keep
                                    // dictionary order.
                                    int iInd = sortIndexGraf != null && sortIndexGraf.ContainsKey(tieDP.ID) ? (i + sortIndexGraf[tieDP.ID]) : EndIndexBereichAnlagenGrafik;
                                    listGrafik.Add(new KeyValuePair<int, ItemDpVisuGrid>(iInd, tieDP));
                                }
                                // Nach dem Index sortieren
                                var sortGrafik = listGrafik.OrderBy(item => item.Key);

                                // Jetzt die Datenpunkte alle einspuelen (Sortierung siehe CreateItemRow(visuitem, s++)
                                foreach (KeyValuePair<int, ItemDpVisuGrid> pair in sortGrafik) 
                                {
                                    ListViewItem newItem = CreateItemRow(pair.Value, pair.Key);
                                    newItem.UseItemStyleForSubItems = false;
                                    newItem.Group = cg;
                                    listViewVisuDP.Items.Add(newItem);
                                }
                            }
                        }
                    }
                    // sortierte Gridliste (sichtbare DP) in die TinySG eintragen
                    UpdateSortedListGroupAnlagenGrafik();
                }
            }
            catch (Exception)
            {
            }
            listViewVisuDP.ResumeLayout();
        }

        /// <summary>
        /// Builds a six-sub-item row for a Grafik ID: name, comment, hex ID, role, statistics and
        /// the sort index. The last has no column header, so it is not displayed and serves only
        /// the comparer. Returns null when the catalogue has no such graphic. For other ID kinds,
        /// or when the plant is not loaded, it returns a row with only the text sub-item.
        /// </summary>
        private ListViewItem CreateItemRow(ItemDpVisuGrid item, int iSortIndex)
        {
            string strImageKey = IdMgr.GetImageStringFromID(item.ID);
            Image treeImg = ImageLib.GetInstanceImage(strImageKey);
            // Images are cached by key, so each icon enters the list's image list once.
            if (!listViewVisuDP.SmallImageList.Images.ContainsKey(strImageKey))
                listViewVisuDP.SmallImageList.Images.Add(strImageKey, treeImg);

            var newItem = new ListViewItem();            
            Anlage pm = Daten.GetProjekt(m_strNameAnlage);
            if (pm != null)
            {
                IDKenner kenner = IdMgr.GetKennerFromID(item.ID);
                switch (kenner)
                {
                    case IDKenner.Grafik:
                        CSaGPItemVisuObjektGrafik descrItem = pm.VISUAL_ENUM.GetItemGrafik(item.ID);
                        if (descrItem == null) return null;

                        newItem.Tag = item;
                        newItem.Text = descrItem.Name;
                        newItem.ImageKey = strImageKey;
                        newItem.ToolTipText = null;

                        ListViewItem.ListViewSubItem si = null;
                        si = new ListViewItem.ListViewSubItem();
                        si.Text = SaTextExt.GetFromJsonStringEx(descrItem.Text, "DefaultKommentar", "", LangUtils.Language);
                        newItem.SubItems.Add(si);

                        si = new ListViewItem.ListViewSubItem();
                        // X8 pads to eight hex digits, so ID 42 renders as 0x0000002A.
                        si.Text = "0x" + descrItem.ID.ToString("X8");
                        newItem.SubItems.Add(si);

                        si = new ListViewItem.ListViewSubItem();
                        si.Text = (descrItem != null) ? LangUtils.Translate(descrItem.SecurityRole.Key) : "-//-";
                        newItem.SubItems.Add(si);

                        si = new ListViewItem.ListViewSubItem();
                        var statistik = new StringBuilder();
                        var iCntError = 0;
                        string strChangeInfo = null;
                        // Statistics come from the configured-animation data. The first sheet
                        // reads the entry for its fixed display format, and the second reads the
                        // entry under an empty key. Missing data shows the not-available text and
                        // counts no error.
                        var dca = new ListConfiguredAnimation(descrItem.VisuConfiguredDP);
                        if (!string.IsNullOrWhiteSpace(descrItem.VisuConfiguredDP) &&
                            dca != null &&
                            dca.Data != null)
                        {
                            if (m_VisuData.DatenBlattGuid == "4E7D691A-DA56-465A-A2F9-16705E615ABC")
                            {
                                if (dca.Data.ContainsKey("BEA0415A-1B2A-4CB3-AB45-A184467BBC78"))
                                {
                                    statistik = BuildStatistik(out iCntError, dca.Data["BEA0415A-1B2A-4CB3-AB45-A184467BBC78"], pm);
                                    strChangeInfo = dca.GetChangeInfo("BEA0415A-1B2A-4CB3-AB45-A184467BBC78");
                                }
                                else
                                    statistik.Append(LangUtils.Translate("$VEC_Grafik_MoreInfo_not_available"));
                            }
                            else if (m_VisuData.DatenBlattGuid == "DBF3B77F-D0B1-41ED-B576-941584FD984D") // ist das ein WEB
                            { 
                                if (dca.Data.ContainsKey(""))
                                { 
                                    statistik = BuildStatistik(out iCntError, dca.Data[""], pm);
                                    strChangeInfo = dca.GetChangeInfo("");
                                }
                                else
                                    statistik.Append(LangUtils.Translate("$VEC_Grafik_MoreInfo_not_available"));
                            }
                            else
                                statistik.Append(LangUtils.Translate("$VEC_Grafik_MoreInfo_not_available"));
                        }
                        else
                            statistik.Append(LangUtils.Translate("$VEC_Grafik_MoreInfo_not_available"));

                        si.Text = statistik.ToString();
                        // Any error counted by BuildStatistik colours the cell light red; with
                        // zero errors the default background stays.
                        if (iCntError > 0) si.BackColor = Color.FromArgb(255, 247, 124, 124);
                        // $arg1$ in the change info is replaced by the graphic name, and the same
                        // text serves as cell Tag and row tooltip.
                        si.Tag = strChangeInfo != null ? strChangeInfo.Replace("$arg1$", descrItem.Name) : null;
                        newItem.ToolTipText = strChangeInfo != null ? strChangeInfo.Replace("$arg1$", descrItem.Name) : null;

                        newItem.SubItems.Add(si);

                        si = new ListViewItem.ListViewSubItem();
                        // D6 pads to six digits, so 5 gives 000005, while band indices already
                        // have six digits. The integer Tag is what ListViewItemComparer reads.
                        si.Text = iSortIndex.ToString("D6");
                        si.Tag = iSortIndex;
                        newItem.SubItems.Add(si);
                        break;
                    default:
                        break;
                }
            }
            return newItem;
        }

        /// <summary>
        /// Update der ListViewItem-Eintrags - ausgangspunkte ist der GrafPro Dateneintrag(!!!!) dessen Ausgangspunkte wiederum
        /// eine Projektdatenbank ist
        /// </summary>
        private void UpdateGrafik1(ListViewItem itemVisuDP,
                                   uint uiID, 
                                   string strName, 
                                   string strKommentar, 
                                   string strMoreInfo, 
                                   Color colMoreInfo,
                                   string strChangeInfo = null)
        {
            // Rewrites sub-item 0 (name), 1 (comment) and 2 (hex ID), skips 3 so the role column
            // is kept, and sets text, colour and change-info Tag of 4. The row needs at least five
            // sub-items, as rows from CreateItemRow have for graphics; indexing past the end
            // throws.
            ListViewItem.ListViewSubItem si = null;
            var iSubItem = 0;
            si = itemVisuDP.SubItems[iSubItem];
            if (si != null)
            {
                si.Text = strName;
            }
            si = itemVisuDP.SubItems[++iSubItem];
            if (si != null)
            {
                si.Text = strKommentar;
            }
            si = itemVisuDP.SubItems[++iSubItem];
            if (si != null)
            {
                si.Text = "0x" + uiID.ToString("X8");
            }
            // Skips the role sub-item at index 3, so the next increment lands on the statistics
            // column at 4.
            iSubItem++;
            si = itemVisuDP.SubItems[++iSubItem];
            if (si != null)
            {
                si.Text = strMoreInfo;
                si.BackColor = colMoreInfo;
                si.Tag = strChangeInfo;
            }
        }

        /// <summary>
        /// Only the role column at index 3 changes, and its background is reset to white.
        /// </summary>
        private void UpdateGrafik2(ListViewItem itemVisuDP, string strBenutzerrolle)
        {
            ListViewItem.ListViewSubItem si = null;

            si = itemVisuDP.SubItems[3];
            if (si != null)
            {
                si.Text = strBenutzerrolle;
                si.BackColor = Color.White;
            }
        }

        /// <summary>
        /// Refreshes the rows whose graphic ID is a key of the Hashtable argument. Calls for
        /// another plant, or with an argument that is not a Hashtable, change nothing but still
        /// trace the elapsed time. A null value means reload the graphic from the catalogue, a
        /// CSaGPItemVisuObjektGrafik means full refresh, and a KeyValuePair&lt;string,int&gt; means
        /// only the role changed.
        /// </summary>
        private void DoUpdateVisibleDP(string strNameAnlage, Object oArgs)
        {
            var tie = oArgs as Hashtable;
            var timer = new Stopwatch();
            timer.Start();

            // Abarbeiten, was senkrecht an der Hierarchie verschoben worden ist
            if (m_strNameAnlage == strNameAnlage)
            {
                try
                {
                    this.SuspendLayout();

                    var pm = Daten.GetProjekt(m_strNameAnlage);
                    if (pm != null)
                    {
                        foreach (ListViewItem item in listViewVisuDP.Items)
                        {
                            if (item != null)
                            {
                                var dp = item.Tag as ItemDpVisuGrid;
                                if(dp != null)
                                {
                                    var kenner = IdMgr.GetKennerFromID(dp.ID);
                                    switch (kenner)
                                    {
                                        case IDKenner.Grafik:
                                            // Keys must be boxed int values. A uint key would not
                                            // match, because the table is looked up with
                                            // (int)dp.ID.
                                            if (tie != null && tie.ContainsKey((int)dp.ID))
                                            {
                                                object tieItem = tie[(int)dp.ID];
                                                if (tieItem == null) tieItem = pm.VISUAL_ENUM.GetItemGrafik(dp.ID);

                                                // Fall: CSaGPItemVisuObjektGrafik
                                                if (tieItem is CSaGPItemVisuObjektGrafik)
                                                {
                                                    var item1 = tieItem as CSaGPItemVisuObjektGrafik;
                                                    // The DefaultKommentar text goes into the comment
                                                    // column through UpdateGrafik1, while the name
                                                    // column takes the graphic's Name.
                                                    var strName = SaTextExt.GetFromJsonStringEx(item1.Text, "DefaultKommentar", "", LangUtils.Language);
                                                    var strKommentar = SaTextExt.GetFromJsonStringEx(item1.Text, "Beschreibung", "", LangUtils.Language);
                                                    string strChangeInfo = null;
                                                    var strStatistik = "";
                                                    var statistik = new StringBuilder();
                                                    var iCntError = 0;
                                                    var dca = new ListConfiguredAnimation(item1.VisuConfiguredDP);
                                                    if (!string.IsNullOrWhiteSpace(item1.VisuConfiguredDP) &&
                                                        dca != null &&
                                                        dca.Data != null)
                                                    {
                                                        if (m_VisuData.DatenBlattGuid == "4E7D691A-DA56-465A-A2F9-16705E615ABC")
                                                        {
                                                            if (dca.Data.ContainsKey("BEA0415A-1B2A-4CB3-AB45-A184467BBC78"))
                                                            {
                                                                statistik = BuildStatistik(out iCntError, dca.Data["BEA0415A-1B2A-4CB3-AB45-A184467BBC78"], pm);
                                                                strChangeInfo = dca.GetChangeInfo("BEA0415A-1B2A-4CB3-AB45-A184467BBC78");
                                                            }
                                                            else
                                                                statistik.Append(LangUtils.Translate("$VEC_Grafik_MoreInfo_not_available"));
                                                        }
                                                        else if (m_VisuData.DatenBlattGuid == "DBF3B77F-D0B1-41ED-B576-941584FD984D") // ist das ein WEB
                                                        {
                                                            if (dca.Data.ContainsKey(""))
                                                            {
                                                                statistik = BuildStatistik(out iCntError, dca.Data[""], pm);
                                                                strChangeInfo = dca.GetChangeInfo("");
                                                            }
                                                            else
                                                                statistik.Append(LangUtils.Translate("$VEC_Grafik_MoreInfo_not_available"));
                                                        }
                                                        else
                                                            statistik.Append(LangUtils.Translate("$VEC_Grafik_MoreInfo_not_available"));
                                                    }
                                                    else
                                                        statistik.Append(LangUtils.Translate("$VEC_Grafik_MoreInfo_not_available"));
                                                    strStatistik = statistik.ToString();

                                                    // Same statistics rule as CreateItemRow, except that
                                                    // a zero error count explicitly restores white,
                                                    // since the cell may have been red before.
                                                    Color colCell = iCntError > 0 ? Color.FromArgb(255, 247, 124, 124) : Color.White;
                                                    UpdateGrafik1(item, dp.ID, item1.Name, strName, strStatistik, colCell, strChangeInfo != null ? strChangeInfo.Replace("$arg1$", item1.Name) : null);
                                                    item.ToolTipText = strChangeInfo != null ? strChangeInfo.Replace("$arg1$", item1.Name) : null;
                                                }
                                                // Fall: KeyValuePair<string, int
                                                else if (tieItem is KeyValuePair<string, int>)
                                                {
                                                    var kVa = (KeyValuePair<string, int>)tieItem;
                                                    UpdateGrafik2(item, LangUtils.Translate(kVa.Key));
                                                }
                                            }
                                            break;
                                        default:
                                            break;
                                    }
                                }
                            }
                        }
                    }
                }
                finally
                {
                    // ResumeLayout(true) performs the pending layout once after the batch of row
                    // updates.
                    this.ResumeLayout(true);
                }
            }
            // The trace names configuration and plan, e.g. "K|P", and stays empty before
            // SetVisuCfgData.
            var strSource = "";
            if (m_VisuData != null)
                strSource = m_VisuData.NameKonfiguration + "|" + m_VisuData.NamePlan;

            IXRIRIO.E33_Utils.Trace.GProTraceMsg.Debug.Send(" *FormVisuGrafik::DoUpdateVisibleDP: [" + strSource + "] " + timer.GetSplitTimeInMilliseconds().ToString("f3") + " [ms]");
        }

        /// <summary>
        /// Builds the statistics text and sets iCntError to the number of problems found. Example:
        /// 5 defined, 2 undefined, 0 unconfirmed, one deleted DP ID and none changed give "(format)
        /// - configured: [ok: 5 | not defined: 2], ... [deleted: 1]" in translated words, and
        /// iCntError 3.
        /// </summary>
        private StringBuilder BuildStatistik(out int iCntError, ListConfiguredAnimation.DataConfiguredAnimation dca, Anlage objAnl)
        {
            iCntError = 0;
            var cntGrafikDefined = 0;
            var cntGrafikNotDefined = 0;
            var cntGrafikNotConfirmed = 0;
            var strResultFormat = "";
            if (dca.IdGrafikFormat != "") strResultFormat = LangUtils.Translate(dca.TextGrafikFormat);
            dca.GetEditorStatistic(ref cntGrafikDefined, ref cntGrafikNotDefined, ref cntGrafikNotConfirmed);

            // Deleted and changed entries are counted per distinct DP ID, not per animation entry.
            // An ID counts as deleted when it is flagged so, or when it is not a graphic and the
            // plant's FB configuration has no such DP. Deletion wins over a property change for
            // the same entry.
            var dicDeleteIDObj = new Dictionary<uint, int>();
            var dicChangedIDObj = new Dictionary<uint, int>();

            var enumTieDca = dca.Tab.GetEnumerator();
            while (enumTieDca.MoveNext())
            {
                var dpDesc = enumTieDca.Current.Value;
                var kennerDesc = IdMgr.GetKennerFromID(dpDesc.ID);
                var strKey = enumTieDca.Current.Key;
                var dataVarObj = objAnl.FbCfg.DP(dpDesc.ID);
                bool bKennerProb = dataVarObj == null && kennerDesc != IDKenner.Grafik;

                if (dpDesc.Deleted || bKennerProb)
                {
                    if (!dicDeleteIDObj.ContainsKey(dpDesc.ID)) dicDeleteIDObj.Add(dpDesc.ID, 0);
                    dicDeleteIDObj[dpDesc.ID]++;
                }
                else if (dpDesc.PropertiesChanged)
                {
                    if (!dicChangedIDObj.ContainsKey(dpDesc.ID)) dicChangedIDObj.Add(dpDesc.ID, 0);
                    dicChangedIDObj[dpDesc.ID]++;
                }
            }


            var statistik = new StringBuilder();
            if (!string.IsNullOrWhiteSpace(strResultFormat))
                statistik.Append("(" + strResultFormat + ") - ");
            // The deleted and changed part is only reported, and only added to iCntError, when the
            // editor counts are not all zero. Otherwise the no-configured text is returned and
            // iCntError stays 0.
            if (cntGrafikDefined != 0 || cntGrafikNotDefined != 0 || cntGrafikNotConfirmed != 0)
            {
                statistik.Append(LangUtils.Translate("$VEC_Grafik_MoreInfo_configured_DP"));
                statistik.Append(": [");
                statistik.Append(LangUtils.Translate("$VEC_Grafik_MoreInfo_configured_DP_ok") + ": " + cntGrafikDefined.ToString());
                if (cntGrafikNotDefined > 0)
                {
                    iCntError += cntGrafikNotDefined;
                    statistik.Append(" | ");
                    statistik.Append(LangUtils.Translate("$VEC_Grafik_MoreInfo_configured_DP_not_defined") + ": " + cntGrafikNotDefined.ToString());
                }
                if (cntGrafikNotConfirmed > 0)
                {
                    iCntError += cntGrafikNotConfirmed;
                    statistik.Append(" | ");
                    statistik.Append(LangUtils.Translate("$VEC_Grafik_MoreInfo_configured_DP_not_confirmed") + ": " + cntGrafikNotConfirmed.ToString());
                }
                statistik.Append("]");

                if (dicDeleteIDObj.Count > 0 || dicChangedIDObj.Count > 0)
                {
                    statistik.Append(", " + LangUtils.Translate("$VEC_Grafik_MoreInfo_In_GrafPro") + " [");
                    if (dicDeleteIDObj.Count > 0)
                    {
                        iCntError += dicDeleteIDObj.Count;
                        statistik.Append(LangUtils.Translate("$VEC_Grafik_MoreInfo_configured_DP_Deleted_In_GrafPro") + ": " + dicDeleteIDObj.Count);
                    }
                    if (dicChangedIDObj.Count > 0)
                    {
                        iCntError += dicChangedIDObj.Count;
                        statistik.Append(" | ");
                        statistik.Append(LangUtils.Translate("$VEC_Grafik_MoreInfo_configured_DP_Changed_In_GrafPro") + ": " + dicChangedIDObj.Count);
                    }
                    statistik.Append("]");
                }
            }
            else
                statistik.Append(LangUtils.Translate("$VEC_Grafik_MoreInfo_no_configured_DP"));
            return statistik;
        }

        /// <summary>
        /// Oeffnet die ausgewaehlte Grafik im Vektor-Editor
        /// </summary>
        protected void DoEditDP(ListView.SelectedListViewItemCollection colDP)
        {
            // Edits only when exactly one row is selected. The first sheet opens the graphic's
            // fixed display format and does nothing if that format is missing. The second sheet
            // hands plant, configuration, sheet and grid item to the editor host. In both cases a
            // waiter keyed VecEditor_ImageLoaded is registered before the editor starts.
            if (colDP != null && colDP.Count == 1)
            {
                var dp = colDP[0].Tag as ItemDpVisuGrid;
                if (dp != null)
                {
                    Anlage pm = Daten.GetProjekt(m_strNameAnlage);
                    if (pm != null)
                    {
                        var kenner = IdMgr.GetKennerFromID(dp.ID);
                        switch (kenner)
                        {
                            case IDKenner.Grafik:
                                if (m_VisuData.DatenBlattGuid == "4E7D691A-DA56-465A-A2F9-16705E615ABC")
                                {
                                    CSaGPItemVisuObjektGrafik descrItem = pm.VISUAL_ENUM.GetItemGrafik(dp.ID);
                                    if (descrItem != null)
                                    {
                                        ManageMultiDisplayFormatObjectGrafik.ItemMultiDisplayFormatObjectGrafik format = descrItem.VisuCfgExt.GetMultiDisplayFormatObjectGrafik("BEA0415A-1B2A-4CB3-AB45-A184467BBC78");
                                        if (format != null)
                                        {
                                            ((SaPluginInterface.IAppFormFunc)Globals.AppForm).AddWaiter(1, "VecEditor_ImageLoaded", LangUtils.TranslateCond("$VEC_StartupEditor_WaitMessage"), null, null);
                                            ((SaPluginInterface.IAppFormFunc)Globals.AppForm).EditXamlVecGraphic(m_strNameAnlage, descrItem.ID, format);
                                        }
                                    }
                                }
                                else if (m_VisuData.DatenBlattGuid == "DBF3B77F-D0B1-41ED-B576-941584FD984D")
                                {
                                    ((SaPluginInterface.IAppFormFunc)Globals.AppForm).AddWaiter(1, "VecEditor_ImageLoaded", LangUtils.TranslateCond("$VEC_StartupEditor_WaitMessage"), null, null);
                                    ((SaPluginInterface.IAppFormFunc)Globals.AppForm).EditXamlVecGraphic(pm.Name, m_VisuData.KonfigurationsGuid, m_VisuData.DatenBlattGuid, dp);
                                }
                                break;
                            default:
                                break;
                        }
                    }
                }
            }
        }

        #endregion
        #endregion

        #region Schnittstellen ISaFrmView / IFbGraphDoc

        /// <summary>
        /// Neutral answers for interface members this list view does not use: ID, plan and CPU are
        /// 0, and FrmRestoreInfo reports no stored position.
        /// </summary>
        public int ID
        {
            get { return 0; }
        }

        public string AnlageName
        {
            get { return m_strNameAnlage; }
        }

        public bool FrmRestoreInfo(ref PointF pos, ref float scale)
        {
            return false;
        }

        public void FrmSelected()
        {
        }

        /// <summary>
        /// OnClosed passes this string to RemoveFrm, so it stays fixed for the window's lifetime;
        /// it depends only on the constructor's GUID.
        /// </summary>
        public string FrmAccessString()
        {
            return "PTK:" + m_strGUID;
        }

        public Image Image
        {
            get { return ImageLib.GetInstanceImage("16_element.png"); }
        }

        /// <summary>
        /// Always returns false; single-object updates are not handled by this view.
        /// </summary>
        public bool UpdateWithObject(object obj)
        {
            return false;
        }

        public IFbGraphDoc IFDoc
        {
            get { return this; }
        }

        public bool OnlineBetrieb()
        {
            return Globals.OnlineBetrieb;
        }

        public void DoUpdateObjectData(Hashtable tab)
        {
        }

        /// <summary>
        /// Resolves the admin association through the plant's FB configuration and returns 0 when
        /// the plant is not loaded.
        /// </summary>
        public uint AssocByAdmin(uint uiId)
        {
            Anlage pm = Daten.GetProjekt(IFDoc.NameAnlage);
            if (pm != null)
                return pm.FbCfg.AdminObj.AssocBy(uiId);
            return 0;
        }

        public object AssocWithEA(uint uiId)
        {
            return null;
        }

        /// <summary>
        /// These diagram operations, like the View property, always throw, because the form holds
        /// no diagram view.
        /// </summary>
        public void RemoveObj(GoObject obj)
        {
            throw new Exception("This Method ist not supportet in this Class");
        }

        public GoObject GetSaParameterObject(uint uiID, string strSequence)
        {
            throw new Exception("This Method ist not supportet in this Class");
        }

        public string NameAnlage
        {
            get { return m_strNameAnlage; }
        }

        public int IdPlanPM
        {
            get { return 0; }
        }

        public uint IdCPU
        {
            get { return 0; }
        }

        public GoView View
        {
            get { throw new Exception("This Method ist not supportet in this Class"); }
        }

        public string Ident
        {
            get { return m_strIdent; }
        }

        /// <summary>
        /// Both GUID properties return empty strings before SetVisuCfgData. DelDP_Click and
        /// SubDelDP_Click pass KonfigurationsGuid to the sort update.
        /// </summary>
        public string KonfigurationsGuid
        {
            get { return m_VisuData != null ? m_VisuData.KonfigurationsGuid : ""; }
        }

        public string DatenBlattGuid
        {
            get { return m_VisuData != null ? m_VisuData.DatenBlattGuid : ""; }
        }

        #endregion

        #region Vom Windows Form-Designer generierter Code

        /// <summary>
        /// Standard designer container. It stays null here, because InitializeComponent adds no
        /// component to it.
        /// </summary>
        private IContainer components = null;
        /// <summary>
        /// The column order in InitializeComponent fixes the sub-item indices: Name 0, Kommentar 1,
        /// ID 2, Benutzerrolle 3, MoreInfo 4, matching CreateItemRow and both UpdateGrafik methods.
        /// </summary>
        private ListViewWithReordering listViewVisuDP;
        private ColumnHeader colID;
        private ColumnHeader colName;
        private ColumnHeader colKommentar;
        private ColumnHeader colBenutzerrolle;
        private ColumnHeader colMoreInfo;

        /// <summary>
        /// Disposes the designer container when present, then lets the base class dispose the form
        /// and its controls.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// ShowGroups starts false; CreateMyGrid turns it on when the plant is loaded. The column
        /// Tags are the translation keys read by the constructor, and both mouse handlers are wired
        /// here.
        /// </summary>
        private void InitializeComponent()
        {
            this.listViewVisuDP = new ListViewWithReordering();
            this.colName = new System.Windows.Forms.ColumnHeader();
            this.colKommentar = new System.Windows.Forms.ColumnHeader();
            this.colID = new System.Windows.Forms.ColumnHeader();
            this.colBenutzerrolle = new System.Windows.Forms.ColumnHeader();
            this.colMoreInfo = new System.Windows.Forms.ColumnHeader();
            this.SuspendLayout();
            this.listViewVisuDP.AllowDrop = true;
            this.listViewVisuDP.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.colName,
            this.colKommentar,
            this.colID,
            this.colBenutzerrolle,
            this.colMoreInfo});
            this.listViewVisuDP.Dock = System.Windows.Forms.DockStyle.Fill;
            this.listViewVisuDP.FullRowSelect = true;
            this.listViewVisuDP.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.Nonclickable;
            this.listViewVisuDP.LabelWrap = false;
            this.listViewVisuDP.Location = new System.Drawing.Point(0, 0);
            this.listViewVisuDP.Name = "listViewVisuDP";
            this.listViewVisuDP.ShowGroups = false;
            this.listViewVisuDP.ShowItemToolTips = true;
            this.listViewVisuDP.Size = new System.Drawing.Size(1404, 350);
            this.listViewVisuDP.TabIndex = 4;
            this.listViewVisuDP.UseCompatibleStateImageBehavior = false;
            this.listViewVisuDP.View = System.Windows.Forms.View.Details;
            this.listViewVisuDP.MouseDoubleClick += new System.Windows.Forms.MouseEventHandler(this.listViewVisuDP_MouseDoubleClick);
            this.listViewVisuDP.MouseUp += new System.Windows.Forms.MouseEventHandler(this.listViewVisuDP_MouseUp);
            this.colName.Tag = "GrafPro.FormVisuGrid.Name";
            this.colName.Text = "Name";
            this.colName.Width = 275;
            this.colKommentar.Tag = "GrafPro.FormVisuGrid.Kommentar";
            this.colKommentar.Text = "Kommentar";
            this.colKommentar.Width = 294;
            this.colID.Tag = "GrafPro.FormVisuGrid.ID";
            this.colID.Text = "ID";
            this.colID.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            this.colID.Width = 115;
            this.colBenutzerrolle.Tag = "GrafPro.FormVisuGrid.Benutzerrolle";
            this.colBenutzerrolle.Text = "Benutzerrolle";
            this.colBenutzerrolle.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            this.colBenutzerrolle.Width = 150;
            this.colMoreInfo.Tag = "GrafPro.FormVisuGrid.MoreInfo";
            this.colMoreInfo.Text = "weitere Informationen";
            this.colMoreInfo.Width = 650;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(1404, 350);
            this.Controls.Add(this.listViewVisuDP);
            this.Name = "FormVisuGrafik";
            this.Text = "FormVisuGrafik";
            this.ResumeLayout(false);
        }

        #endregion
    }
}
