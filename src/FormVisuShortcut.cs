/*
 * Shows one visualisation data sheet of a plant as a seven-column list of data points, parameters,
 * signals, schedules, calendars, Kennlinie objects and graphics, and lets the user add, remove,
 * reorder, sort and edit them. SetVisuCfgData stores the plant name and the ISvgVisuData sheet,
 * then CreateMyGrid decodes the sheet's VisuCfgValue into ItemDpVisuGrid entries and turns each
 * one into a row through CreateItemRow, keeping the entry in the row's Tag. Inserting, deleting,
 * dragging and sorting rows write the list back through SerializeVisuData into VisuCfgValue,
 * followed by Daten.CurrentProjekt.store. Property and role changes are broadcast through
 * Globals.GrafProMessenger, and ClientMessengerNotify answers such messages by refreshing rows in
 * DoUpdateVisibleDP or by rebuilding everything through RestoreDataInView. The schedule and
 * calendar editing members forward to m_ProxyObject, which EditProperties_Click sets only while
 * its editor dialog is open.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;
using System.Runtime.Serialization.Formatters.Soap;
using System.Xml.Linq;
using System.Collections.Generic;
using System.Reflection;
using System.Text;
using System.IO;
using System.ComponentModel;

using IXRIRIO.E33_Utils;
using IXRIRIO.E33_Utils.Exception;
using IXRIRIO.E33_Utils.GrafPro;
using IXRIRIO.E33_Utils.GrafPro.Interface;
using IXRIRIO.E33_Utils.Timer;
using IXRIRIO.E33_Utils.Trace;
using SaPluginInterface;
using IXRIRIO.GrafPro;
using IXRIRIO.GrafPro.DataBase;
using IXRIRIO.GrafPro.Datentypen;
using IXRIRIO.GrafPro.Bibliothek;
using IXRIRIO.GrafPro.DbUtils;
using IXRIRIO.GrafPro.BACnet;
using PluginAnlageVisualization;
using static ObsaNor.TreeViewVisuPMHierarchie;
using SVGLibEditor;
using static IXRIRIO.E33_Utils.Trace.GProTraceMsg;
using IXRIRIO.TimeprogrammEditor;
using SA_GProManageDpLib;

namespace ObsaNor
{
    /// <summary>
    /// Das Fenster für Übersicht
    /// </summary>
    public class FormVisuShortcut : System.Windows.Forms.Form
                                  , IMessengerNotify, IFormAnlageVisualization, ISaFrmVisuView, ISaFrmView, ISaGoUpdateWithObject
                                  , IEditDpProp, IFbGraphDoc 
                                  , IGProEditSchedule, IGProEditCommonPartTimpgm, IGProEditCalendar
    {
        #region: item data class
        /// <summary>
        /// für DragNdrop
        /// </summary>
        public class DataDragShortcutGrid
        {
            /// <summary>
            /// The three fields start as empty strings and an empty list, so a freshly constructed
            /// payload carries no configuration, no data sheet and no rows until the drag source
            /// fills them.
            /// </summary>
            public string KonfigID = "";
            public string DatenblattID = "";
            public List<ItemDpVisuGrid> ListDP = new List<ItemDpVisuGrid>();

            public DataDragShortcutGrid() { }
        }

        /// <summary>
        /// This class is an implementation of the 'IComparer' interface.
        /// </summary>
        public class ColumnSorter : IComparer
        {
            /// <summary>
            /// Index into ListViewItem.SubItems; 0 is the row's own text (the name column) and 4
            /// the ID column, following the header order set in InitializeComponent.
            /// </summary>
            private int col;                       
            /// <summary>
            /// Only Descending changes the result; Ascending and None both keep the sign that
            /// string.Compare returns.
            /// </summary>
            private SortOrder order;
                       

            /// <summary>
            /// The parameterless form sorts by the name column in ascending order.
            /// </summary>
            public ColumnSorter()
            {
                col = 0;
                order = SortOrder.Ascending;
            }            

            public ColumnSorter(int column, SortOrder order)
            {
                col = column;
                this.order = order;
            }

            /// <summary>
            /// Compares the text of the chosen sub-item of two rows with string.Compare and negates
            /// the result for Descending, so a pair that compares as 1 ascending gives -1
            /// descending. Any exception, such as an argument that is not a ListViewItem or a row
            /// with fewer sub-items than col needs, makes the pair count as equal (0) instead of
            /// breaking the sort.
            /// </summary>
            public int Compare(object x, object y)
            {
                int returnVal;
                try
                {
                    returnVal = string.Compare(((ListViewItem)x).SubItems[col].Text, ((ListViewItem)y).SubItems[col].Text);
                    if (order == SortOrder.Descending)
                    {
                        returnVal *= -1;
                    }
                    return returnVal;
                }
                catch
                {
                    return 0;
                }
            }
        }
        #endregion: item data class
            
        #region: Variables
        /// <summary>
        /// class variables
        /// </summary>
        ListViewWithReordering      listViewVisuDP;
        /// <summary>
        /// The column headers are added in the order colName, colKommentar, colHistData,
        /// colObserve, colID, colBenutzerrolle, colBeschreibungstext, which fixes the sub-item
        /// indexes 0 to 6 that CreateItemRow fills and that every Update method and
        /// DoUpdateVisibleDP address directly.
        /// </summary>
        System.Windows.Forms.ColumnHeader colID;
        System.Windows.Forms.ColumnHeader colName;            
        System.Windows.Forms.ColumnHeader colKommentar;            
        System.Windows.Forms.ColumnHeader colHistData;
        System.Windows.Forms.ColumnHeader colObserve;
        System.Windows.Forms.ColumnHeader colBenutzerrolle;
        System.Windows.Forms.ColumnHeader colBeschreibungstext; //Beschreibungstext der Anlage

        /// <summary>
        /// These insert entries are created once in the constructor and moved into every new
        /// context menu; their Tag is overwritten each time with the selection the menu was opened
        /// for, and that Tag later reaches the insert handlers through the selector's MyTag.
        /// </summary>
        private ToolStripMenuItem toolStripInsertParaEx = null;
        private ToolStripMenuItem toolStripInsertSigEx = null;
        private ToolStripMenuItem toolStripInsertScheduleRef = null;
        private ToolStripMenuItem toolStripInsertSchedule = null;
        private ToolStripMenuItem toolStripInsertCalendar = null;
        private ToolStripMenuItem toolStripInsertKennlinie = null;
        private ToolStripMenuItem toolStripInsertGrafik = null;
        #endregion: Variables

        #region: OnClosed
        /// <summary>
        /// Terminate runs first so the messenger client and the language handler are released
        /// before the form goes away, then the base close logic runs, and the main form finally
        /// drops the entry registered under the key from FrmAccessString.
        /// </summary>
        protected override void OnClosed(EventArgs evt) 
        {
          Terminate();
          base.OnClosed(evt);
          MainForm.RemoveFrm(FrmAccessString());
        }
        #endregion: OnClosed


        #region: Create Item Rows
        /// <summary>
        /// Builds one row for a stored entry: the row text is column 0 and six sub-items follow for
        /// columns 1 to 6, so rows from every branch have the shape the update methods index into.
        /// The branch is chosen by the kind IdMgr reads from the ID. Objects that can no longer be
        /// found still get a full row, marked in LightSalmon, and keep their entry in the Tag so
        /// they survive the next serialization. If the plant cannot be found, the row is returned
        /// without Tag, text or sub-items.
        /// </summary>
        private ListViewItem CreateItemRow(ItemDpVisuGrid item)
        {
            // The image key derives from the ID; each key is added to the small image list once,
            // so many rows of the same kind share one image and CreateMyGrid only has to clear the
            // list to start over.
            string strImageKey = IdMgr.GetImageStringFromID(item.ID);
            Image img = ImageLib.GetInstanceImage(strImageKey);
            if (!listViewVisuDP.SmallImageList.Images.ContainsKey(strImageKey))
                listViewVisuDP.SmallImageList.Images.Add(strImageKey, img);

            ListViewItem itemRow = new ListViewItem();

            Anlage p = Daten.GetProjekt(m_strNameAnlage);
            if (p != null)           // Daten ok
            {
              switch (IdMgr.GetKennerFromID(item.ID))
              {
                // Graphic rows take name and comment from the stored entry itself rather than from
                // the project, which is why DoUpdateVisibleDP writes new names back into the Tag.
                // The role comes from the graphic object and falls back to the placeholder text
                // when the graphic is not in VISUAL_ENUM; the archive, monitoring and description
                // columns stay empty.
                case IDKenner.GRAFIK:
                  {
                      CSaGPItemVisuObjektGrafik itemGrafik = p.VISUAL_ENUM.GetItemGrafik(item.ID);

                      itemRow.Tag = item;
                      itemRow.Text = item.Name;
                      itemRow.ImageKey = strImageKey;

                      ListViewItem.ListViewSubItem subitem = null;

                      subitem = new ListViewItem.ListViewSubItem();
                      subitem.Text = item.Kommentar; 
                      itemRow.SubItems.Add(subitem);

                      itemRow.SubItems.Add(new ListViewItem.ListViewSubItem());    // leer

                      itemRow.SubItems.Add(new ListViewItem.ListViewSubItem());    // leer

                      subitem = new ListViewItem.ListViewSubItem();
                      // The ID column shows the ID as eight upper-case hex digits after 0x; an ID
                      // of 6699 becomes 0x00001A2B.
                      subitem.Text = "0x" + item.ID.ToString("X8");
                      itemRow.SubItems.Add(subitem);

                      subitem = new ListViewItem.ListViewSubItem();
                      subitem.Text = (null == itemGrafik ? "-//-" : LangUtils.Translate(itemGrafik.SecurityRole.Key));
                      itemRow.SubItems.Add(subitem);

                      itemRow.SubItems.Add(new ListViewItem.ListViewSubItem());    // leer
                      break;
                  }
                // Kennlinie, schedule and calendar rows show only name, comment, ID, role and
                // description, with the archive and monitoring columns left empty. The object is
                // looked up first as a data point and then in the Kennlinie table; uiID stays 0
                // when neither lookup finds it, and that 0 selects the missing-object row below.
                case IDKenner.KENNLINIE:
                case IDKenner.SCHEDULE:
                case IDKenner.CALENDAR:
                  {
                      uint    uiID       = 0;
                      string  strName    = "";
                      string  strKomment = "";
                      string  strRole    = "";
                      string  strBtext   = "";


                      IBACnet_Object Para = p.FbCfg.DP(item.ID) as IBACnet_Object;
                      if (Para != null)
                      {
                        uiID       = item.ID;
                        strName    = Para.Object_Name;
                        strKomment = Para.Object_Description;
                        strRole    = LangUtils.Translate(Para.SecurityRole.Key);
                        // The description is the object's text item named Beschreibung in the
                        // current UI language; an object without that text item shows an empty
                        // description.
                        SaTextExtObject.TextItem  TextObj        = Para.Get_ObjectText("Beschreibung") as SaTextExtObject.TextItem;
                        strBtext   = (TextObj == null) ? "" : TextObj.Get(LangUtils.Language).Value;
                      }
                      else
                      {
                           // When the data point lookup gives no BACnet object, the Kennlinie
                           // table is tried with the same ID.
                           CSaGProItemKennlinie kl = p.FbCfg.Kennlinie[item.ID];
                           if (kl != null)
                           {
                              uiID       = item.ID;
                              strName    = kl.Name;
                              strKomment = kl.Kommentar;
                              strRole    = LangUtils.Translate(kl.SecurityRole.Key);
                              // A Kennlinie keeps its texts as a JSON string; the Beschreibung
                              // entry is read in the current language, with an empty string as the
                              // default when it is missing.
                              strBtext   = SaTextExt.GetFromJsonStringEx(kl.Text, "Beschreibung", "", LangUtils.Language);
                           }
                      }
                      // Both successful lookups copy item.ID into uiID, so a non-zero value means
                      // the object was found; an entry whose ID is itself 0 would also take the
                      // missing-object branch.
                      if (uiID != 0)
                      {
                          itemRow.Tag = item;
                          itemRow.Text = strName;
                          itemRow.ImageKey = strImageKey;

                          ListViewItem.ListViewSubItem subitem = null;

                          // Kommentar
                          subitem = new ListViewItem.ListViewSubItem();
                          subitem.Text = strKomment;
                          itemRow.SubItems.Add(subitem);

                          // Arch
                          itemRow.SubItems.Add(new ListViewItem.ListViewSubItem());    // leer

                          // Ueberwachung
                          itemRow.SubItems.Add(new ListViewItem.ListViewSubItem());    // leer

                          // ID
                          subitem = new ListViewItem.ListViewSubItem();
                          subitem.Text = "0x" + uiID.ToString("X8");
                          itemRow.SubItems.Add(subitem);

                          // Role
                          subitem = new ListViewItem.ListViewSubItem();
                          subitem.Text = strRole;
                          itemRow.SubItems.Add(subitem);

                          // Beschribungstext
                          subitem = new ListViewItem.ListViewSubItem();
                          subitem.Text = strBtext;
                          itemRow.SubItems.Add(subitem);
                      }
                      else
                      {
                          // The missing-object row shows the raw ID as its name, puts the
                          // translated notice in the comment column and colours the row and all
                          // six sub-items LightSalmon. The Tag is still set, so the entry stays in
                          // the data sheet on the next serialization and can be deleted from the
                          // context menu.
                          itemRow.Tag = item;
                          itemRow.Text = "0x" + item.ID.ToString("X8");        
                          itemRow.ImageKey = strImageKey;
                          itemRow.BackColor = System.Drawing.Color.LightSalmon;

                          ListViewItem.ListViewSubItem subitem = null;
                          
                          // Komment
                          subitem = new ListViewItem.ListViewSubItem();
                          subitem.Text = LangUtils.Translate("GrafPro.FormVisuShortcut.DpNichtMehrVorhanden");
                          subitem.BackColor = System.Drawing.Color.LightSalmon;
                          itemRow.SubItems.Add(subitem);

                          // Arch
                          subitem = new ListViewItem.ListViewSubItem();
                          subitem.BackColor = System.Drawing.Color.LightSalmon;
                          itemRow.SubItems.Add(subitem);

                          // Ueberwachung
                          subitem = new ListViewItem.ListViewSubItem();
                          subitem.BackColor = System.Drawing.Color.LightSalmon;
                          itemRow.SubItems.Add(subitem);

                          // ID
                          subitem = new ListViewItem.ListViewSubItem();
                          subitem.BackColor = System.Drawing.Color.LightSalmon;
                          itemRow.SubItems.Add(subitem);

                          // Role
                          subitem = new ListViewItem.ListViewSubItem();
                          subitem.BackColor = System.Drawing.Color.LightSalmon;
                          itemRow.SubItems.Add(subitem);

                          // Beschribungstext
                          subitem = new ListViewItem.ListViewSubItem();
                          subitem.BackColor = System.Drawing.Color.LightSalmon;
                          itemRow.SubItems.Add(subitem);
                      }
                      break;
                  }
                // Every other kind is treated as a BACnet object from the data point table, and
                // only this branch fills the archive and monitoring columns from its properties.
                default:
                  {
                      IBACnet_Object Para = p.FbCfg.DP(item.ID) as IBACnet_Object;
                      if (Para != null)
                      {
                          // Wraps the object's property XML so single BACnet properties can be
                          // read by name; GetBACnetProp returns false when the property is absent.
                          Ixririo_BACnetXmlAtt propXml = new Ixririo_BACnetXmlAtt(Para.Properties);

                          itemRow.Tag = item;
                          itemRow.Text = Para.Object_Name;
                          itemRow.ImageKey = strImageKey;

                          ListViewItem.ListViewSubItem subitem = null;
                            
                          // Kommentar
                          subitem = new ListViewItem.ListViewSubItem();
                          subitem.Text = Para.Object_Description;
                          itemRow.SubItems.Add(subitem);

                          // Arch
                          subitem = new ListViewItem.ListViewSubItem();
                          string strValue = "";
                          // Only the value "1" shows the translated yes flag; any other value, and
                          // a missing Arch property, show no.
                          if (propXml.GetBACnetProp(ref strValue, "Arch"))
                            subitem.Text = LangUtils.Translate(strValue == "1" ? "$PDF_Flag_Ja" : "$PDF_Flag_Nein");
                          else
                            subitem.Text = LangUtils.Translate("$PDF_Flag_Nein");
                          itemRow.SubItems.Add(subitem);
                          
                          // Ueberwachung
                          subitem = new ListViewItem.ListViewSubItem();
                          // Limit_Enable decides when the object has it; only without it is
                          // Alarm_Value_Enable consulted, and with neither the column shows no. An
                          // object lacking Limit_Enable whose Alarm_Value_Enable is "1" therefore
                          // shows yes.
                          if (propXml.GetBACnetProp(ref strValue, "Limit_Enable"))
                            subitem.Text = LangUtils.Translate(strValue == "1" ? "$PDF_Flag_Ja" : "$PDF_Flag_Nein");
                          else
                          {
                            if (propXml.GetBACnetProp(ref strValue, "Alarm_Value_Enable"))
                                subitem.Text = LangUtils.Translate(strValue == "1" ? "$PDF_Flag_Ja" : "$PDF_Flag_Nein");
                            else
                                subitem.Text = LangUtils.Translate("$PDF_Flag_Nein");
                          }
                          itemRow.SubItems.Add(subitem);

                          // ID
                          subitem = new ListViewItem.ListViewSubItem();
                          subitem.Text = "0x" + item.ID.ToString("X8");
                          itemRow.SubItems.Add(subitem);

                          // Security Role
                          subitem = new ListViewItem.ListViewSubItem();
                          subitem.Text = LangUtils.Translate(Para.SecurityRole.Key);
                          itemRow.SubItems.Add(subitem);

                          // Beschribungstext
                          SaTextExtObject.TextItem TextObj = Para.Get_ObjectText("Beschreibung") as SaTextExtObject.TextItem;
                          string strValueText = (TextObj == null) ? "" : TextObj.Get(LangUtils.Language).Value;
                          subitem = new ListViewItem.ListViewSubItem();
                          subitem.Text = strValueText;
                          itemRow.SubItems.Add(subitem);
                      }
                      else
                      {
                          itemRow.Tag = item;
                          itemRow.Text = "0x" + item.ID.ToString("X8");       // Grund: der Namne des Objektes könnte gelöscht sein.      
                          itemRow.ImageKey = strImageKey;
                          itemRow.BackColor = System.Drawing.Color.LightSalmon;

                          ListViewItem.ListViewSubItem subitem = null;

                          // Komment
                          subitem = new ListViewItem.ListViewSubItem();
                          subitem.Text = LangUtils.Translate("GrafPro.FormVisuShortcut.DpNichtMehrVorhanden");
                          subitem.BackColor = System.Drawing.Color.LightSalmon;
                          itemRow.SubItems.Add(subitem);

                          // Arch
                          subitem = new ListViewItem.ListViewSubItem();
                          subitem.BackColor = System.Drawing.Color.LightSalmon;
                          itemRow.SubItems.Add(subitem);

                          // Ueberwachung
                          subitem = new ListViewItem.ListViewSubItem();
                          subitem.BackColor = System.Drawing.Color.LightSalmon;
                          itemRow.SubItems.Add(subitem);

                          // ID
                          subitem = new ListViewItem.ListViewSubItem();
                          subitem.BackColor = System.Drawing.Color.LightSalmon;
                          itemRow.SubItems.Add(subitem);

                          // Role
                          subitem = new ListViewItem.ListViewSubItem();
                          subitem.BackColor = System.Drawing.Color.LightSalmon;
                          itemRow.SubItems.Add(subitem);

                          // Beschribungstext
                          subitem = new ListViewItem.ListViewSubItem();
                          subitem.BackColor = System.Drawing.Color.LightSalmon;
                          itemRow.SubItems.Add(subitem);
                      }
                      break;
                  }
              }
            }

            return itemRow;
        }
        #endregion: Create Item Rows


        #region: Create MyGrid
        /// <summary>
        /// add items to gridcontrol
        /// </summary>
        private void CreateMyGrid()
        {
            // Rebuilds all rows from the data sheet between SuspendLayout and ResumeLayout. Any
            // exception during decoding or row creation is swallowed, so the list keeps the rows
            // added up to that point and ResumeLayout still runs.
            listViewVisuDP.SuspendLayout();

            try
            {
              // clear all items
              listViewVisuDP.Items.Clear();

              // The image list is emptied together with the rows; CreateItemRow adds back only the
              // images the new rows need, so the list does not grow over repeated refreshes.
              listViewVisuDP.SmallImageList.Images.Clear();

              // Sorting is switched off so rows appear in the stored order; an active sort order
              // would otherwise rearrange them as they are added.
              listViewVisuDP.Sorting = SortOrder.None;

              // Datenreferenz für DragNdrop
              listViewVisuDP.VisuDataRef = m_VisuData;
              // An empty VisuCfgValue yields an empty list and an unreadable one yields null, in
              // which case the grid stays empty.
              ArrayList pList = DeserializeVisuData(m_VisuData.VisuCfgValue);
              if (pList != null)
              {
                foreach (Object pObj in pList)
                {
                  // Entries that ConvertTo cannot turn into an ItemDpVisuGrid are skipped, so one
                  // foreign element does not stop the others from loading.
                  ItemDpVisuGrid pItem = ItemDpVisuGrid.ConvertTo(pObj, typeof(ItemDpVisuGrid)) as ItemDpVisuGrid;
                  if (pItem != null)
                  {
                    ListViewItem itemRow = CreateItemRow(pItem);
                    listViewVisuDP.Items.Add(itemRow);
                  }
                }
              }
            }
            catch (System.Exception) 
            {
            }

            listViewVisuDP.ResumeLayout();
        }
        #endregion: Create MyGrid


        #region: Update item grid
        /// <summary>
        /// - Grafik
        /// </summary>
        /// <param name="itemVisuDP"></param>
        /// <param name="uiID"></param>
        /// <param name="strName"></param>
        /// <param name="strKommentar"></param>
        private void UpdateGrafik1(ListViewItem itemVisuDP,
                                   uint uiID, 
                                   string strName,
                                   string strKommentar)
        {
            // Rewrites the name, comment and ID columns of a graphic row and resets their
            // background to white, which undoes an earlier LightSalmon marking. The row must have
            // the seven columns CreateItemRow builds, because SubItems throws for an index past
            // its end instead of returning null.
            ListViewItem.ListViewSubItem subitem = null;
            subitem = itemVisuDP.SubItems[0];
            if( subitem != null )
            {
                subitem.Text = strName;
                subitem.BackColor = System.Drawing.Color.White;
            }
            subitem = itemVisuDP.SubItems[1];
            if (subitem != null)
            {
                subitem.Text = strKommentar;
                subitem.BackColor = System.Drawing.Color.White;
            }
            subitem = itemVisuDP.SubItems[4];
            if( subitem != null )
            {
                subitem.Text = "0x" + uiID.ToString("X8");
                subitem.BackColor = System.Drawing.Color.White;
            }
        }

        /// <summary>
        /// - Grafik
        /// </summary>
        /// <param name="itemVisuDP"></param>
        /// <param name="strBenutzerrolle"></param>
        private void UpdateGrafik2(ListViewItem itemVisuDP,
                                   string strBenutzerrolle)
        {
            // Changes only the role column of a graphic row, for messages that carry a role
            // instead of a name.
            ListViewItem.ListViewSubItem subitem = null;
            subitem = itemVisuDP.SubItems[5];
            if (subitem != null)
            {
                subitem.Text = strBenutzerrolle;
                subitem.BackColor = System.Drawing.Color.White;
            }
        }
            
        /// <summary>
        /// - para 
        /// - sig 
        /// - DP
        /// </summary>
        /// <param name="itemVisuDP"></param>
        /// <param name="uiID"></param>
        /// <param name="strName"></param>
        /// <param name="strKommentar"></param>
        /// <param name="strBenutzerrolle"></param>
        /// <param name="strBeschreibungstext"></param>
        private void UpdateDpMinimal(ListViewItem itemVisuDP,
                                     uint uiID, 
                                     string strName,
                                     string strKommentar,
                                     string strBenutzerrolle,
                                     string strBeschreibungstext)
        {
            // Refreshes a non-graphic row from its object: name, comment, ID, role and description
            // are rewritten and set back to white, while the archive and monitoring columns are
            // neither rewritten nor recoloured.
            ListViewItem.ListViewSubItem subitem = null;
            subitem = itemVisuDP.SubItems[0];
            if (subitem != null)
            {
                subitem.Text = strName;
                subitem.BackColor = System.Drawing.Color.White;
            }
            subitem = itemVisuDP.SubItems[1];
            if (subitem != null)
            {
                subitem.Text = strKommentar;
                subitem.BackColor = System.Drawing.Color.White;
            }
            subitem = itemVisuDP.SubItems[4];
            if (subitem != null)
            {
                subitem.Text = "0x" + uiID.ToString("X8");
                subitem.BackColor = System.Drawing.Color.White;
            }
            subitem = itemVisuDP.SubItems[5];
            if (subitem != null)
            {
                subitem.Text = strBenutzerrolle;
                subitem.BackColor = System.Drawing.Color.White;
            }
            subitem = itemVisuDP.SubItems[6];
            if (subitem != null)
            {
                subitem.Text = strBeschreibungstext;
                subitem.BackColor = System.Drawing.Color.White;
            }
        }

        /// <summary>
        /// Objekt wird nicht mehr dargestellt
        /// </summary>
        /// <param name="itemVisuDP"></param>
        /// <param name="uiID"></param>
        private void UpdateInvalidDpMinimal(ListViewItem itemVisuDP,
                                            uint uiID)
        {
            // Marks a row whose object vanished the same way CreateItemRow does: raw ID as name,
            // translated notice as comment, LightSalmon everywhere, and empty ID, role and
            // description text. The archive and monitoring columns only change colour and keep
            // their text.
            ListViewItem.ListViewSubItem subitem = null;
            subitem = itemVisuDP.SubItems[0];
            if (subitem != null)
            {
                subitem.Text = "0x" + uiID.ToString("X8");
                subitem.BackColor = System.Drawing.Color.LightSalmon;
            }
            subitem = itemVisuDP.SubItems[1];
            if (subitem != null)
            {
                subitem.Text = LangUtils.Translate("GrafPro.FormVisuShortcut.DpNichtMehrVorhanden");
                subitem.BackColor = System.Drawing.Color.LightSalmon;
            }
            subitem = itemVisuDP.SubItems[2];
            if (subitem != null)
            {
                subitem.BackColor = System.Drawing.Color.LightSalmon;
            }
            subitem = itemVisuDP.SubItems[3];
            if (subitem != null)
            {
                subitem.BackColor = System.Drawing.Color.LightSalmon;
            }
            subitem = itemVisuDP.SubItems[4];
            if (subitem != null)
            {
                subitem.Text = "";
                subitem.BackColor = System.Drawing.Color.LightSalmon;
            }
            subitem = itemVisuDP.SubItems[5];
            if (subitem != null)
            {
                subitem.Text = "";
                subitem.BackColor = System.Drawing.Color.LightSalmon;
            }
            subitem = itemVisuDP.SubItems[6];
            if (subitem != null)
            {
                subitem.Text = "";
                subitem.BackColor = System.Drawing.Color.LightSalmon;
            }
        }
        #endregion: Update item grid


        #region: Update visible datapoints
        /// <summary>
        /// Refreshes rows of this plant after a change message. The table maps (int)ID to the
        /// change: for graphics either an ItemDpVisuGrid with a new name and comment or a role
        /// pair; for other kinds the value is not read and only the key counts. Graphic, Kennlinie,
        /// schedule and calendar rows are touched only when their ID is listed, while all other
        /// rows are refreshed when no table is given. Messages for another plant change nothing but
        /// are still timed and traced.
        /// </summary>
        private void DoUpdateVisibleDP(string strNameAnlage, Object oArgs)
        {
            Hashtable tabName = oArgs as Hashtable;

            // Measures the time spent, which the trace at the end reports in milliseconds with
            // three decimals.
            Stopwatch sw = new Stopwatch();
            sw.Start();

            if (m_strNameAnlage == strNameAnlage) 
            {
              try
              {
                // Layout of the form is suspended while rows change and resumed in finally, so an
                // exception still restores layout before it propagates to the messenger caller.
                SuspendLayout();

                Anlage p = Daten.GetProjekt(m_strNameAnlage);
                if (p != null) 
                {
                  foreach (ListViewItem itemRow in listViewVisuDP.Items) 
                  {
                    if (itemRow != null )
                    {
                      ItemDpVisuGrid itemData = itemRow.Tag as ItemDpVisuGrid;
                      if (itemData != null)
                      {
                        switch(IdMgr.GetKennerFromID(itemData.ID))
                        {
                            case IDKenner.GRAFIK:
                            {
                                // Keys are the ID cast to int, the same cast the senders in this
                                // class use; in the default unchecked context an ID of 0x80000001
                                // becomes -2147483647 on both sides, so large IDs still match.
                                if (tabName != null && tabName.ContainsKey((int)itemData.ID))
                                {
                                    ItemDpVisuGrid itemName = tabName[(int)itemData.ID] as ItemDpVisuGrid;
                                    if (itemName != null)
                                    {
                                        // Writing into the Tag entry makes the new name and
                                        // comment part of the next SerializeVisuData result, since
                                        // graphic rows take their name from this entry.
                                        itemData.Name = itemName.Name;
                                        itemData.Kommentar = itemName.Kommentar;
                                        UpdateGrafik1(itemRow, itemData.ID, itemName.Name, itemName.Kommentar);
                                    }
                                    else
                                    {
                                        // A non-null value that is not an ItemDpVisuGrid is
                                        // unboxed as the role pair that the role handlers put into
                                        // the table; a value of any other type would make the cast
                                        // throw.
                                        if (tabName[(int)itemData.ID] != null)
                                        {
                                            KeyValuePair<string, int> role = (KeyValuePair<string, int>)tabName[(int)itemData.ID];
                                            UpdateGrafik2(itemRow, LangUtils.Translate(role.Key));
                                        }
                                    }
                                }
                                break;
                              }
                            case IDKenner.KENNLINIE:
                            case IDKenner.SCHEDULE:
                            case IDKenner.CALENDAR:
                              {
                                  if (tabName != null && tabName.ContainsKey((int)itemData.ID))
                                  {
                                      // The kind is read again to split the Kennlinie lookup from
                                      // the data point lookup used for schedules and calendars; in
                                      // both cases a missing object turns the row into the
                                      // missing-object display.
                                      if (IdMgr.GetKennerFromID(itemData.ID) == IDKenner.KENNLINIE)
                                      {
                                          CSaGProItemKennlinie kl = p.FbCfg.Kennlinie[itemData.ID];
                                          if (kl != null)
                                          {
                                              string strBeschreibungstext = SaTextExt.GetFromJsonStringEx(kl.Text, "Beschreibung", "", LangUtils.Language);
                                              UpdateDpMinimal(itemRow, itemData.ID, kl.Name, kl.Kommentar, LangUtils.Translate(kl.SecurityRole.Key), strBeschreibungstext);
                                          }
                                          else
                                          {
                                              UpdateInvalidDpMinimal(itemRow, itemData.ID);
                                          }
                                      }
                                      else
                                      {
                                          IBACnet_Object Para = p.FbCfg.DP(itemData.ID) as IBACnet_Object;
                                          if (Para != null)
                                          {
                                              SaTextExtObject.TextItem TextObj = Para.Get_ObjectText("Beschreibung") as SaTextExtObject.TextItem;
                                              string strBeschreibungstext = (TextObj == null) ? "" : TextObj.Get(LangUtils.Language).Value;
                                              UpdateDpMinimal(itemRow, itemData.ID, Para.Object_Name, Para.Object_Description, LangUtils.Translate(Para.SecurityRole.Key), strBeschreibungstext);
                                          }
                                          else
                                          {
                                              UpdateInvalidDpMinimal(itemRow, itemData.ID);
                                          }
                                      }
                                  }                           
                                  break;
                              }
                            default:
                              {
                                // With && binding tighter than ||, the test reads: no table
                                // (refresh every such row) or a table that lists this ID. A table
                                // holding only 0x00001A2B refreshes that one row and leaves all
                                // others untouched.
                                if( tabName == null || tabName != null && tabName.ContainsKey((int)itemData.ID) )
                                {
                                   IBACnet_Object Para = p.FbCfg.DP(itemData.ID) as IBACnet_Object;
                                   if( Para != null )
                                   {
                                      Ixririo_BACnetXmlAtt propXml = new Ixririo_BACnetXmlAtt(Para.Properties);

                                      // Only text is rewritten here; the ID column keeps its text
                                      // because the ID is the key that found the object, and
                                      // background colours are left as they are.
                                      ListViewItem.ListViewSubItem subitem = null;
                                      
                                      subitem = itemRow.SubItems[0];
                                      if( subitem != null )
                                         subitem.Text = Para.Object_Name;

                                      subitem = itemRow.SubItems[1];
                                      if( subitem != null )
                                      {
                                         subitem.Text = Para.Object_Description;
                                      }

                                      subitem = itemRow.SubItems[2];
                                      if( subitem != null )
                                      {
                                        string strValue = "";
                                        if (propXml.GetBACnetProp(ref strValue, "Arch"))
                                           subitem.Text = LangUtils.Translate(strValue == "1" ? "$PDF_Flag_Ja" : "$PDF_Flag_Nein");
                                        else
                                           subitem.Text = LangUtils.Translate("$PDF_Flag_Nein");
                                      }

                                      subitem = itemRow.SubItems[3];
                                      if( subitem != null )
                                      {
                                        string strValue = "";
                                        if (propXml.GetBACnetProp(ref strValue, "Limit_Enable"))
                                          subitem.Text = LangUtils.Translate(strValue == "1" ? "$PDF_Flag_Ja" : "$PDF_Flag_Nein");
                                        else
                                        {
                                          if (propXml.GetBACnetProp(ref strValue, "Alarm_Value_Enable"))
                                              subitem.Text = LangUtils.Translate(strValue == "1" ? "$PDF_Flag_Ja" : "$PDF_Flag_Nein");
                                          else
                                              subitem.Text = LangUtils.Translate("$PDF_Flag_Nein");
                                        }
                                      }

                                      subitem = itemRow.SubItems[5];
                                      if( subitem != null )
                                        subitem.Text = LangUtils.Translate(Para.SecurityRole.Key);

                                      subitem = itemRow.SubItems[6];
                                      if( subitem != null )
                                      {
                                        SaTextExtObject.TextItem TextObj = Para.Get_ObjectText("Beschreibung") as SaTextExtObject.TextItem;
                                        string strValueText = (TextObj == null) ? "" : TextObj.Get(LangUtils.Language).Value;
                                        subitem.Text = strValueText;
                                      }
                                   }
                                   else
                                   {
                                      // The object is gone: the row shows the raw ID and the
                                      // translated notice, and columns 2 to 6 lose their text and
                                      // turn LightSalmon.
                                      ListViewItem.ListViewSubItem subitem = null;

                                      subitem = itemRow.SubItems[0];
                                      if( subitem != null )
                                      {
                                          subitem.Text = "0x" + itemData.ID.ToString("X8");        
                                          subitem.BackColor = System.Drawing.Color.LightSalmon;
                                      }

                                      subitem = itemRow.SubItems[1];
                                      if (subitem != null)
                                      {
                                          subitem.Text = LangUtils.Translate("GrafPro.FormVisuShortcut.DpNichtMehrVorhanden");
                                          subitem.BackColor = System.Drawing.Color.LightSalmon;
                                      }

                                      // idxSub runs over 2, 3, 4, 5 and 6, the five columns after
                                      // name and comment.
                                      for (int idxSub = 2; idxSub <= 6; idxSub++)
                                      {
                                          subitem = itemRow.SubItems[idxSub];
                                          if (subitem != null)
                                          {
                                              subitem.Text = "";
                                              subitem.BackColor = System.Drawing.Color.LightSalmon;
                                          }
                                      }
                                   }
                                }                           
                                break;
                              }
                        }
                      }
                    }
                  } // foreach (ListViewItem item in listViewVisuDP.Items) 
                }
              }
              finally
              {
                ResumeLayout(true);
              }            
            }

            // The trace names the configuration and plan separated by |, or stays empty without a
            // data sheet.
            string strTrace = "";
            if (m_VisuData != null)
                strTrace = m_VisuData.NameKonfiguration + "|" + m_VisuData.NamePlan;

            Debug.Send(" *FormVisuShortcut::DoUpdateVisibleDP: [" + strTrace + "] " + sw.GetSplitTimeInMilliseconds().ToString("f3") + " [ms]");
        }
        #endregion: Update visible datapoints


        #region: Serialize/Deserialize Visual Data
        /// <summary>
        /// Collects the entries from the rows in their current display order, skipping rows without
        /// an ItemDpVisuGrid Tag, and encodes them; this order is what CreateMyGrid restores, so
        /// inserting, deleting, dragging and sorting all persist by calling this.
        /// </summary>
        protected string SerializeVisuData()
        {
            ArrayList pList = new ArrayList();
            foreach(ListViewItem itemRow in listViewVisuDP.Items)
            {
              if (itemRow != null )
              {
                ItemDpVisuGrid item = itemRow.Tag as ItemDpVisuGrid;
                if (item != null)
                  pList.Add(item);
              }
            }

            return SerializeVisuData(pList);
        }


        /// <summary>
        /// serialisiert /deserialisiert die Visualisierungsdaten aus <-> in Datenbank
        /// </summary>
        /// <param name="list"></param>
        public static string SerializeVisuData(ArrayList list)
        {
          // Encodes the list as SOAP, then Base64, then SFU.EncodeToHexString; DeserializeVisuData
          // undoes the three steps in reverse order. A null list or any serialization error gives
          // an empty string, and an empty string reads back as an empty list.
          string strData = "";
          if (list != null)
          {
            try
            {            
                SoapFormatter serializer = new SoapFormatter();

                // serialize the whole thing into an array of bytes
                System.IO.MemoryStream stream = new System.IO.MemoryStream();
                serializer.Serialize(stream, list);
                // MemoryStream.ToArray still returns the written bytes after Close, so closing
                // first loses nothing.
                stream.Close();
                
                // store the byte array into a string
                String sSeriVisuConfig = System.Convert.ToBase64String(stream.ToArray());
                strData = SFU.EncodeToHexString(sSeriVisuConfig);
            }
            catch (System.Exception )
            {
                strData = "";
            }
          }

          return strData;
        }

        public static ArrayList DeserializeVisuData(string strSerializedListeDP)
        {
            try
            {
                ArrayList pList = null;

                // An empty string gives a new empty list; a null string, bad hex or Base64,
                // unreadable SOAP or a root that is not an ArrayList end in the catch and give
                // null. Callers can thus tell an empty sheet from an unreadable one.
                if (strSerializedListeDP.Length > 0)
                {
                    // get the string
                    string sSeriVisuConfig = SFU.DecodeFromHexString(strSerializedListeDP);

                    // retrieve the byte array back from the string
                    byte[] c = System.Convert.FromBase64String(sSeriVisuConfig);

                    // put the byte array into the stream ready for deserializing back into an arrayList
                    System.IO.MemoryStream stream = new System.IO.MemoryStream(c);

                    SoapFormatter serializer = new SoapFormatter();
                    pList = (ArrayList)serializer.Deserialize(stream);
                }
                else
                    pList = new ArrayList();
                return pList;
            }
            catch (System.Exception)
            {
            }
            return null;
        }

        /// <summary>
        /// Typed variant of DeserializeVisuData: an unreadable sheet and an empty one both give an
        /// empty list, and elements that do not convert to ItemDpVisuGrid are dropped.
        /// </summary>
        public static List<ItemDpVisuGrid> DeserializeVisuDataWithTypedList(string strSerializedListeDP)
        {
            List<ItemDpVisuGrid> result = new List<ItemDpVisuGrid>();
            ArrayList pList = DeserializeVisuData(strSerializedListeDP);
            if (pList != null)
            {
                foreach (Object pObj in pList)
                {
                    ItemDpVisuGrid pItem = ItemDpVisuGrid.ConvertTo(pObj, typeof(ItemDpVisuGrid)) as ItemDpVisuGrid;
                    if (pItem != null)
                        result.Add(pItem);
                }
            }

            return result;
        }
        #endregion: Serialize/Deserialize Visual Data

        
        #region: Create Table IN Datenpunkt-List
        /// <summary>
        /// Builds a set of the IDs already listed, with null values and each ID once even when it
        /// appears in several rows; the insert selectors receive it together with their candidates
        /// when their drop-down opens.
        /// </summary>
        protected Dictionary<uint, object> CreateTabDPinList()
        {
            Dictionary<uint, object> tabDP = new Dictionary<uint, object>();

            foreach (ListViewItem itemRow in listViewVisuDP.Items)
            {
                if (itemRow != null && itemRow.Tag != null && itemRow.Tag is ItemDpVisuGrid)
                {
                    if (!tabDP.ContainsKey(((ItemDpVisuGrid)itemRow.Tag).ID))
                        tabDP.Add(((ItemDpVisuGrid)itemRow.Tag).ID, null);
                }
            }
            
            return tabDP;
        }
        #endregion: Create Table IN Datenpunkt-List
        

        #region: Edit DP
        /// <summary>
        /// öffnet die Dialogbox Eigenschaften
        /// </summary>
        protected void DoEditDP(System.Windows.Forms.ListView.SelectedListViewItemCollection colDP)
        {
            // Acts only on exactly one selected row. Graphics open in the vector editor after a
            // wait notice is registered, data points and other BACnet objects open the property
            // dialog, and Kennlinie, schedule and calendar rows are left alone here because
            // EditProperties_Click edits them. A row whose object is missing does nothing.
            if (colDP != null && colDP.Count == 1)
            {
              ItemDpVisuGrid data = colDP[0].Tag as ItemDpVisuGrid;
              if (data != null)
              {
                Anlage p = Daten.GetProjekt(m_strNameAnlage);
                if (p != null)
                {
                  switch (IdMgr.GetKennerFromID(data.ID))
                  {
                    case IDKenner.GRAFIK:
                    {
                        ((IAppFormFunc)Globals.AppForm).AddWaiter(1, "VecEditor_ImageLoaded", LangUtils.TranslateCond("$VEC_StartupEditor_WaitMessage"), null);
                        ((IAppFormFunc)Globals.AppForm).EditXamlVecGraphic(p.Name, m_VisuData.KonfigurationsGuid, m_VisuData.DatenBlattGuid, data);
                        break;
                    }
                    case IDKenner.KENNLINIE:
                    case IDKenner.SCHEDULE:
                    case IDKenner.CALENDAR:
                        break;
                    default:
                        {
                            IBACnet_Object Para = p.FbCfg.DP(data.ID) as IBACnet_Object;
                            if (Para != null)
                            {
                                // On OK the dialog's working copy goes to UpdateWithObject, which
                                // copies it into the project, notifies the views and stores; on
                                // Cancel nothing changes.
                                Dlg_DpProp propDlg = new Dlg_DpProp(new GoObjectInfo(this, this, null), Para, true);
                                if (propDlg.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                                {
                                    this.UpdateWithObject(propDlg.WorkingCopy);
                                }

                                // The dialog is disposed through Func.CHECK_DISPOSE whether or not
                                // it was confirmed.
                                Func.CHECK_DISPOSE(propDlg, MethodBase.GetCurrentMethod());
                            }
                            break;
                        }
                  }
                }
              }
            }
        }

        /// <summary>
        /// erzeugt die Menüpunkte zum Hinzufügen von Datenpunkten, abhängig von der Verknüpfung
        /// </summary>
        private int HandleAddDP(ContextMenuStrip popup, string strShortcutItem, System.Windows.Forms.ListView.SelectedListViewItemCollection colDP)
        {
            // Adds the insert entries that fit the data sheet's plan, identified by the resource
            // key in NamePlan, and returns how many top-level entries it added so callers add a
            // separator only when needed. A Favorites plan matches the first branch (parameters,
            // signals, schedule references, calendars) and also the Kennlinie block, giving 2; a
            // Timepgm plan gets schedule references and calendars, giving 1; the KL and Graphic
            // plans give 1 each, and any other plan 0.
            ToolStripMenuItem menuItem = null;
            int numAdded = 0;

            if (strShortcutItem == "$ProzView_Shortcuts_SollIst" ||
                strShortcutItem == "$ProzView_Shortcuts_Betriebsarten" ||
                strShortcutItem == "$ProzView_Shortcuts_HistDaten" ||
                strShortcutItem == "$ProzView_Shortcuts_Favorites")
            {
                // In this branch the submenu itself has no Tag; only the shared child entries
                // carry the selection.
                menuItem = new ToolStripMenuItem(LangUtils.Manager["GrafPro.VisuGrid.MenuAddDP"], (Image)null);
                menuItem.Tag = null;
                menuItem.Enabled = !Globals.OnlineBetrieb;
                menuItem.Image = ImageLib.GetInstanceImage("16_table_add.png");

                // Each shared entry receives the selection as Tag so its drop-down can pass it on
                // and the inserted rows land before the first selected row; with a null selection
                // they are appended.
                toolStripInsertParaEx.Tag = colDP;
                menuItem.DropDownItems.Add(toolStripInsertParaEx);
                toolStripInsertSigEx.Tag = colDP;
                menuItem.DropDownItems.Add(toolStripInsertSigEx);
                if (strShortcutItem == "$ProzView_Shortcuts_Favorites")
                {
                    toolStripInsertScheduleRef.Tag = colDP;
                    menuItem.DropDownItems.Add(toolStripInsertScheduleRef);
                    toolStripInsertCalendar.Tag = colDP;
                    menuItem.DropDownItems.Add(toolStripInsertCalendar);
                }
                popup.Items.Add(menuItem);
                numAdded++;
            }
            else if (strShortcutItem == "$ProzView_Shortcuts_Timepgm" || strShortcutItem == "$ProzView_Shortcuts_Favorites")
            {
                // In this branch the submenu also carries the selection as its own Tag.
                menuItem = new ToolStripMenuItem(LangUtils.Manager["GrafPro.VisuGrid.MenuAddDP"], (Image)null);
                menuItem.Tag = colDP;
                menuItem.Enabled = !Globals.OnlineBetrieb;
                menuItem.Image = ImageLib.GetInstanceImage("16_table_add.png");

                if (strShortcutItem == "$ProzView_Shortcuts_Favorites")
                {
                    toolStripInsertParaEx.Tag = colDP;
                    menuItem.DropDownItems.Add(toolStripInsertParaEx);
                    toolStripInsertSigEx.Tag = colDP;
                    menuItem.DropDownItems.Add(toolStripInsertSigEx);
                }
                toolStripInsertScheduleRef.Tag = colDP;
                menuItem.DropDownItems.Add(toolStripInsertScheduleRef);
                toolStripInsertCalendar.Tag = colDP;
                menuItem.DropDownItems.Add(toolStripInsertCalendar);
                popup.Items.Add(menuItem);
                numAdded++;
            }

            if (strShortcutItem == "$ProzView_Shortcuts_KL" || strShortcutItem == "$ProzView_Shortcuts_Favorites")
            {
                // The Kennlinie entry is itself a top-level item, not a child of the add submenu.
                menuItem = toolStripInsertKennlinie;
                menuItem.Tag = colDP;
                menuItem.Enabled = !Globals.OnlineBetrieb;
                popup.Items.Add(menuItem);
                numAdded++;
            }

            if (strShortcutItem == "$ProzView_Shortcuts_Graphic")
            {
                // The graphic entry is offered for the Graphic plan only and has no drop-down; its
                // click handler inserts directly.
                menuItem = toolStripInsertGrafik;
                menuItem.Tag = colDP;
                menuItem.Enabled = !Globals.OnlineBetrieb;
                popup.Items.Add(menuItem);
                numAdded++;
            }

            return numAdded;
        }

        /// <summary>
        /// Kontextmenü der Liste
        /// </summary>
        private void listViewVisuDP_MouseUp(object sender, MouseEventArgs e)
        {
            // Builds a new context menu on each right click from the row under the mouse and the
            // current selection. The other buttons skip the menu but still reach the focus reset
            // at the end.
            ListViewItem itemHit = null;

            if (e.Button == MouseButtons.Right)
            {
                ContextMenuStrip popup = new ContextMenuStrip();
                // Mono nimmt wiederverwendete Menüpunkte beim Einfügen nicht aus dem alten Menü heraus: das alte holt sie beim Layout zurück, im neuen bleiben sie leer und tot
                foreach (ToolStripItem tsi in new ToolStripItem[] { toolStripInsertParaEx, toolStripInsertSigEx, toolStripInsertScheduleRef, toolStripInsertCalendar, toolStripInsertKennlinie, toolStripInsertGrafik })
                    if (tsi.Owner != null) tsi.Owner.Items.Remove(tsi);
                ToolStripMenuItem menuItem = null;
                // The plan name picks the insert entries in HandleAddDP; without a data sheet it
                // is empty and no insert entries are offered.
                string strShortcutItem = (m_VisuData != null) ? m_VisuData.NamePlan : "";

                itemHit = listViewVisuDP.GetItemAt(e.X, e.Y);
                if (itemHit != null && itemHit.Tag != null && itemHit.Tag is ItemDpVisuGrid)
                {
                    ItemDpVisuGrid itemData = (ItemDpVisuGrid)itemHit.Tag;
                    System.Windows.Forms.ListView.SelectedListViewItemCollection colDP = listViewVisuDP.SelectedItems;
                    // Exactly one selected row gives the per-kind menu; any other selection count,
                    // including none, gives the shared role and delete menu for the selection.
                    if (itemData != null && colDP.Count == 1)
                    {
                        IDKenner kennerID = IdMgr.GetKennerFromID(itemData.ID);
                        switch (kennerID)
                        {
                            case IDKenner.GRAFIK:
                                {
                                    // The graphic object may be null when the plant or the graphic
                                    // is missing; the menus below then offer only the plain
                                    // settings, insert and delete entries.
                                    CSaGPItemVisuObjektGrafik itemGrafik = null;
                                    Anlage p = Daten.GetProjekt(m_strNameAnlage);
                                    if (p != null)
                                        itemGrafik = p.VISUAL_ENUM.GetItemGrafik(itemData.ID);

                                    // Formate, die neu angelegt werden können
                                    List<Display.Definition> listNewFormats = new List<Display.Definition>();
                                    // Collects the display formats that can still be created for
                                    // this graphic: supported formats marked UsedAsNewContainer,
                                    // having a browser medium, and not yet stored on the graphic.
                                    // Each is copied with translated format and medium texts so
                                    // the menu shows the current language.
                                    foreach (Display.Definition defSupported in Display.SupportedDisplay)
                                    {
                                        Display.Definition defTranslated = new Display.Definition(defSupported.ID,
                                                                                                   LangUtils.TranslateCond(defSupported.Format),
                                                                                                   defSupported.Size,
                                                                                                   defSupported.Medium != null ? new Display.Definition.Browser(LangUtils.TranslateCond(defSupported.Medium.Target), defSupported.Medium.Size) : null,
                                                                                                   defSupported.UsedAsNewContainer);
                                        if (defTranslated.UsedAsNewContainer)
                                        {
                                            if (itemGrafik != null && itemGrafik.VisuCfgExt != null)
                                            {
                                                ItemMultiDisplayFormatObjectGrafik mdItem = itemGrafik.VisuCfgExt.GetMultiDisplayFormatObjectGrafik(defTranslated.ID);
                                                if (mdItem == null && defTranslated.Medium != null)
                                                    listNewFormats.Add(defTranslated);
                                            }
                                            else if (defTranslated.Medium != null)
                                            {
                                                listNewFormats.Add(defTranslated);
                                            }
                                        }
                                    }

                                    // vorhandene Formate
                                    List<Display.Definition> listFormats = new List<Display.Definition>();
                                    // Existing formats are the names stored on the graphic mapped
                                    // back to definitions; stored names without a definition, or
                                    // whose definition is not UsedAsNewContainer, are left out of
                                    // the menus.
                                    if (itemGrafik != null && itemGrafik.VisuCfgExt != null)
                                    {
                                        foreach (string strFormat in itemGrafik.VisuCfgExt.GetListMultiDisplayFormatObjectGrafik())
                                        {
                                            Display.Definition defDisplay = Display.GetDisplayDefinition(strFormat);
                                            if (defDisplay != null && defDisplay.UsedAsNewContainer)
                                            {
                                                listFormats.Add(new Display.Definition(defDisplay.ID,
                                                                                       LangUtils.TranslateCond(defDisplay.Format),
                                                                                       defDisplay.Size,
                                                                                       new Display.Definition.Browser(LangUtils.TranslateCond(defDisplay.Medium.Target), defDisplay.Medium.Size),
                                                                                       defDisplay.UsedAsNewContainer));
                                            }
                                        }
                                    }

                                    // Einstellungen
                                    if (listFormats.Count > 0)
                                    {
                                        // With stored formats, Settings becomes a submenu: the
                                        // first entry opens the graphic itself through
                                        // EditDP_Click, the following ones open one stored format
                                        // each through SubEditDP_Click with the Tag [plant,
                                        // graphic, format].
                                        ToolStripMenuItem menuEdit = new ToolStripMenuItem();
                                        menuEdit.Text = LangUtils.Manager["GrafPro.BtnEinstellungen"];
                                        menuEdit.Image = ImageLib.GetInstanceImage("16_window_edit.png");
                                        menuEdit.Enabled = !Globals.OnlineBetrieb;

                                        ToolStripMenuItem subEdit = new ToolStripMenuItem();
                                        subEdit.Text = LangUtils.Manager["GrafPro.BtnEinstellungen_Original"];
                                        subEdit.Tag = colDP;
                                        subEdit.Click += new EventHandler(EditDP_Click);
                                        menuEdit.DropDownItems.Add(subEdit);
                                        menuEdit.DropDownItems.Add(new ToolStripSeparator());

                                        foreach (Display.Definition defFormat in listFormats)
                                        {
                                            subEdit = new ToolStripMenuItem();
                                            subEdit.Text = defFormat != null ? defFormat.ToString() : "-undef-";
                                            subEdit.Tag = new List<object> { m_strNameAnlage, itemGrafik, defFormat };
                                            subEdit.Click += new EventHandler(SubEditDP_Click);
                                            menuEdit.DropDownItems.Add(subEdit);
                                        }
                                        popup.Items.Add(menuEdit);
                                    }
                                    else
                                    {
                                        // Without stored formats a single Settings entry opens the
                                        // graphic itself.
                                        menuItem = new ToolStripMenuItem(LangUtils.Manager["GrafPro.BtnEinstellungen"], ImageLib.GetInstanceImage("16_window_edit.png"), new EventHandler(EditDP_Click));
                                        menuItem.Tag = colDP;
                                        menuItem.Enabled = !Globals.OnlineBetrieb;
                                        popup.Items.Add(menuItem);
                                    }

                                    // Benutzerrolle
                                    if (itemGrafik != null)
                                    {
                                        // The role entry holds a combo box with the translated
                                        // names of all roles, preselected with the graphic's
                                        // current role. Its Tag pairs the menu with the graphic so
                                        // the handler can close the menu and change that graphic.
                                        // If setting the preselection raises the change event, the
                                        // handler finds the role value unchanged and does nothing.
                                        menuItem = new ToolStripMenuItem(LangUtils.Manager["GrafPro.FormVisuGrid.Benutzerrolle"], ImageLib.GetInstanceImage("16_id_card.png"));
                                        menuItem.Enabled = !Globals.OnlineBetrieb;

                                        ToolStripComboBox cbRole = new ToolStripComboBox();
                                        cbRole.FlatStyle = FlatStyle.Standard;
                                        cbRole.ComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
                                        cbRole.IntegralHeight = false;
                                        cbRole.SelectedIndexChanged += new EventHandler(miSub__SelectedIndexChanged);
                                        cbRole.Tag = new KeyValuePair<ContextMenuStrip, CSaGPItemVisuObjektGrafik>(popup, itemGrafik);
                                        List<KeyValuePair<String, int>> ListRoles = GrafProSecurityRoles.GetRoles;
                                        foreach (KeyValuePair<String, int> lr in ListRoles)
                                            cbRole.Items.Add(LangUtils.Manager[lr.Key]);
                                        cbRole.SelectedItem = LangUtils.Manager[itemGrafik.SecurityRole.Key];

                                        menuItem.DropDownItems.Add(cbRole);
                                        popup.Items.Add(menuItem);
                                    }
                                    popup.Items.Add(new ToolStripSeparator());

                                    // neue Formate
                                    if (listNewFormats.Count > 0)
                                    {
                                        // Each creatable format becomes an entry whose Tag is
                                        // [plant, graphic, format, row entry], the layout
                                        // InsertGrafikFormat_Click reads.
                                        ToolStripMenuItem menuInsert = new ToolStripMenuItem();
                                        menuInsert.Text = LangUtils.Manager["GrafPro.VisuGrid.MenuInsertNewGrafik"];
                                        menuInsert.Image = ImageLib.GetInstanceImage("16_palette_add.png");
                                        menuInsert.Enabled = !Globals.OnlineBetrieb;

                                        foreach (Display.Definition defNew in listNewFormats)
                                        {
                                            ToolStripMenuItem subInsert = new ToolStripMenuItem();
                                            subInsert.Text = defNew.ToString();
                                            subInsert.Tag = new List<object> { m_strNameAnlage, itemGrafik, defNew, itemData };
                                            subInsert.Click += new EventHandler(InsertGrafikFormat_Click);
                                            menuInsert.DropDownItems.Add(subInsert);
                                        }
                                        popup.Items.Add(menuInsert);
                                        popup.Items.Add(new ToolStripSeparator());
                                    }

                                    // Datenpunkte hinzufügen
                                    menuItem = new ToolStripMenuItem(LangUtils.Manager["GrafPro.VisuGrid.MenuAddDP"], (Image)null);
                                    menuItem.Tag = null;
                                    menuItem.Enabled = !Globals.OnlineBetrieb;
                                    menuItem.Image = ImageLib.GetInstanceImage("16_table_add.png");
                                    toolStripInsertParaEx.Tag = colDP;
                                    menuItem.DropDownItems.Add(toolStripInsertParaEx);
                                    toolStripInsertSigEx.Tag = colDP;
                                    menuItem.DropDownItems.Add(toolStripInsertSigEx);
                                    toolStripInsertCalendar.Tag = colDP;
                                    menuItem.DropDownItems.Add(toolStripInsertCalendar);
                                    popup.Items.Add(menuItem);

                                    menuItem = toolStripInsertGrafik;
                                    menuItem.Tag = colDP;
                                    menuItem.Enabled = !Globals.OnlineBetrieb;
                                    popup.Items.Add(menuItem);
                                    popup.Items.Add(new ToolStripSeparator());

                                    // Löschen
                                    if (listFormats.Count > 0)
                                    {
                                        // With stored formats, delete becomes a submenu: the first
                                        // entry removes the whole graphic and its row through
                                        // DelDP_Click, the others remove one stored format each
                                        // through SubDelDP_Click and keep the row.
                                        ToolStripMenuItem menuDelete = new ToolStripMenuItem();
                                        menuDelete.Text = LangUtils.Manager["GrafPro.VisuGrid.MenuDelGrafik"];
                                        menuDelete.Image = ImageLib.GetInstanceImage("16_palette_delete.png");
                                        menuDelete.Enabled = !Globals.OnlineBetrieb;

                                        ToolStripMenuItem subDelete = new ToolStripMenuItem(LangUtils.Manager["GrafPro.VisuGrid.MenuDelGrafik_ALL"], ImageLib.GetInstanceImage("16_palette_delete.png"), new EventHandler(DelDP_Click));
                                        subDelete.Tag = colDP;
                                        subDelete.Enabled = !Globals.OnlineBetrieb;
                                        menuDelete.DropDownItems.Add(subDelete);
                                        menuDelete.DropDownItems.Add(new ToolStripSeparator());

                                        foreach (Display.Definition defFormat in listFormats)
                                        {
                                            subDelete = new ToolStripMenuItem();
                                            subDelete.Text = defFormat != null ? defFormat.ToString() : "-undef-";
                                            subDelete.Tag = new List<object> { m_strNameAnlage, itemGrafik, defFormat, itemData };
                                            subDelete.Click += new EventHandler(SubDelDP_Click);
                                            menuDelete.DropDownItems.Add(subDelete);
                                        }
                                        popup.Items.Add(menuDelete);
                                    }
                                    else
                                    {
                                        menuItem = new ToolStripMenuItem(LangUtils.Manager["GrafPro.VisuGrid.MenuDelGrafik"], ImageLib.GetInstanceImage("16_palette_delete.png"), new EventHandler(DelDP_Click));
                                        menuItem.Tag = colDP;
                                        menuItem.Enabled = !Globals.OnlineBetrieb;
                                        popup.Items.Add(menuItem);
                                    }
                                    break;
                                }
                            case IDKenner.KENNLINIE:
                            case IDKenner.SCHEDULE:
                            case IDKenner.CALENDAR:
                                {
                                    // The settings entry carries the object itself as Tag, first
                                    // from the data point table and then from the Kennlinie table,
                                    // because EditProperties_Click chooses its dialog by the
                                    // object's type; it is disabled when neither lookup succeeds.
                                    Object dpObj = null;
                                    Anlage p = Daten.GetProjekt(m_strNameAnlage);
                                    if (p != null)
                                    {
                                        dpObj = p.FbCfg.DP(itemData.ID);
                                        if (dpObj == null)
                                            dpObj = p.FbCfg.Kennlinie[itemData.ID];
                                    }

                                    menuItem = new ToolStripMenuItem(LangUtils.Manager["GrafPro.BtnEinstellungen"], ImageLib.GetInstanceImage("16_window_edit.png"), new EventHandler(EditProperties_Click));
                                    menuItem.Tag = dpObj;
                                    menuItem.Enabled = dpObj != null && !Globals.OnlineBetrieb;
                                    popup.Items.Add(menuItem);
                                    popup.Items.Add(new ToolStripSeparator());

                                    if (HandleAddDP(popup, strShortcutItem, colDP) > 0)
                                        popup.Items.Add(new ToolStripSeparator());

                                    // Kennlinie rows get their own delete text and icon; the
                                    // handler is the same.
                                    if (kennerID == IDKenner.KENNLINIE)
                                        menuItem = new ToolStripMenuItem(LangUtils.Manager["GrafPro.VisuGrid.MenuDelKennlinie"], ImageLib.GetInstanceImage("16_chart_delete.png"), new EventHandler(DelDP_Click));
                                    else
                                        menuItem = new ToolStripMenuItem(LangUtils.Manager["GrafPro.VisuGrid.MenuDelDP"], ImageLib.GetInstanceImage("16_table_delete.png"), new EventHandler(DelDP_Click));
                                    menuItem.Tag = colDP;
                                    menuItem.Enabled = !Globals.OnlineBetrieb;
                                    popup.Items.Add(menuItem);
                                    break;
                                }
                            default:
                                {
                                    // For data points and other BACnet objects, Settings is
                                    // enabled only when the object exists and the plant is
                                    // offline, navigation only needs the object, and Delete stays
                                    // enabled while offline so a row of a vanished object can
                                    // still be removed.
                                    IBACnet_Object Para = null;
                                    Anlage p = Daten.GetProjekt(m_strNameAnlage);
                                    if (p != null)
                                        Para = p.FbCfg.DP(itemData.ID) as IBACnet_Object;

                                    menuItem = new ToolStripMenuItem(LangUtils.Manager["GrafPro.BtnEinstellungen"], ImageLib.GetInstanceImage("16_window_edit.png"), new EventHandler(EditDP_Click));
                                    menuItem.Tag = colDP;
                                    menuItem.Enabled = Para != null && !Globals.OnlineBetrieb;
                                    popup.Items.Add(menuItem);
                                    popup.Items.Add(new ToolStripSeparator());

                                    if (HandleAddDP(popup, strShortcutItem, colDP) > 0)
                                        popup.Items.Add(new ToolStripSeparator());

                                    menuItem = new ToolStripMenuItem(LangUtils.Manager["GrafPro.VisuGrid.MenuNavToDP"], ImageLib.GetInstanceImage("16_find.png"), new EventHandler(NavToDP_Click));
                                    menuItem.Tag = colDP;
                                    menuItem.Enabled = Para != null;
                                    popup.Items.Add(menuItem);
                                    popup.Items.Add(new ToolStripSeparator());

                                    menuItem = new ToolStripMenuItem(LangUtils.Manager["GrafPro.VisuGrid.MenuDelDP"], ImageLib.GetInstanceImage("16_table_delete.png"), new EventHandler(DelDP_Click));
                                    menuItem.Tag = colDP;
                                    menuItem.Enabled = !Globals.OnlineBetrieb;
                                    popup.Items.Add(menuItem);
                                    break;
                                }
                        }
                    }
                    else
                    {
                        // Mehrfachauswahl: Benutzerrolle und Löschen
                        menuItem = new ToolStripMenuItem(LangUtils.Manager["GrafPro.FormVisuGrid.Benutzerrolle"], ImageLib.GetInstanceImage("16_id_card.png"));
                        // The role combo starts without a selection so that choosing any role,
                        // even one some rows already have, raises the change event; its Tag pairs
                        // the menu with the live selection.
                        menuItem.Enabled = !Globals.OnlineBetrieb;

                        ToolStripComboBox cbRoles = new ToolStripComboBox();
                        cbRoles.FlatStyle = FlatStyle.Standard;
                        cbRoles.ComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
                        cbRoles.IntegralHeight = false;
                        List<KeyValuePair<String, int>> ListRoles = GrafProSecurityRoles.GetRoles;
                        foreach (KeyValuePair<String, int> lr in ListRoles)
                            cbRoles.Items.Add(LangUtils.Manager[lr.Key]);
                        cbRoles.SelectedItem = null;
                        cbRoles.SelectedIndexChanged += new EventHandler(miSub__SelectedCollectionChanged);
                        cbRoles.Tag = new KeyValuePair<ContextMenuStrip, System.Windows.Forms.ListView.SelectedListViewItemCollection>(popup, colDP);

                        menuItem.DropDownItems.Add(cbRoles);
                        popup.Items.Add(menuItem);
                        popup.Items.Add(new ToolStripSeparator());

                        menuItem = new ToolStripMenuItem(LangUtils.Manager["GrafPro.VisuGrid.MenuDelDP"], ImageLib.GetInstanceImage("16_table_delete.png"), new EventHandler(DelDP_Click));
                        menuItem.Tag = colDP;
                        menuItem.Enabled = !Globals.OnlineBetrieb;
                        popup.Items.Add(menuItem);
                    }
                }
                else
                {
                    // A click outside any row offers only the insert entries, with a null Tag, so
                    // inserted rows are appended at the end.
                    HandleAddDP(popup, strShortcutItem, null);
                }

                // The list view fills the form from its top-left corner, so list coordinates can
                // be converted with the form's PointToScreen; the menu opens two pixels right of
                // and below the cursor.
                popup.Show(this.PointToScreen(new Point(e.X + 2, e.Y + 2)));
            }

            // After any button is released over empty space, the focus mark is removed from every
            // row.
            itemHit = listViewVisuDP.GetItemAt(e.X, e.Y);
            if (!(itemHit != null && itemHit.Tag != null) || !(itemHit.Tag is ItemDpVisuGrid))
            {
                foreach (ListViewItem itemRow in listViewVisuDP.Items)
                    itemRow.Focused = false;
            }
        }

        /// <summary>
        /// Double-click edits only while the plant is offline, using the current selection;
        /// DoEditDP ignores anything but a single selected row.
        /// </summary>
        private void listViewVisuDP_MouseDoubleClick(object sender, MouseEventArgs e)
        {
            if (!Globals.OnlineBetrieb)
                DoEditDP(listViewVisuDP.SelectedItems);
        }

        /// <summary>
        /// Receives the selection through the menu Tag; a Tag of another type becomes null and
        /// DoEditDP does nothing.
        /// </summary>
        public void EditDP_Click(object sender, System.EventArgs evt)
        {
            ToolStripMenuItem menuItem = sender as ToolStripMenuItem;
            if (menuItem != null)
                DoEditDP(menuItem.Tag as System.Windows.Forms.ListView.SelectedListViewItemCollection);
        }

        /// <summary>
        /// Opens one stored display format of a graphic in the vector editor. The Tag must hold at
        /// least three entries, plant name, graphic and format definition, all non-null; the format
        /// is fetched from the graphic by the definition's ID, and nothing happens when it is no
        /// longer stored.
        /// </summary>
        public void SubEditDP_Click(object sender, System.EventArgs evt)
        {
            ToolStripMenuItem menuItem = sender as ToolStripMenuItem;
            if (menuItem != null && menuItem.Tag != null && menuItem.Tag is List<object>)
            {
                string strNameAnlageProj = null;
                CSaGPItemVisuObjektGrafik itemVisuObjektGrafik = null;
                Display.Definition itemDisplayDefinition = null;

                if (((List<object>)menuItem.Tag).Count >= 3)
                {
                    // set the initial value
                    strNameAnlageProj    = ((List<object>)menuItem.Tag)[0] as string;
                    itemVisuObjektGrafik = ((List<object>)menuItem.Tag)[1] as CSaGPItemVisuObjektGrafik;
                    itemDisplayDefinition = ((List<object>)menuItem.Tag)[2] as Display.Definition;
                }

                if (strNameAnlageProj != null && itemVisuObjektGrafik !=null && itemDisplayDefinition != null)
                {
                    ItemMultiDisplayFormatObjectGrafik mdItem = itemVisuObjektGrafik.VisuCfgExt.GetMultiDisplayFormatObjectGrafik(itemDisplayDefinition.ID);
                    if( null != mdItem )
                    {
                        ((IAppFormFunc)Globals.AppForm).AddWaiter(1, "VecEditor_ImageLoaded", LangUtils.TranslateCond("$VEC_StartupEditor_WaitMessage"), null);
                        ((IAppFormFunc)Globals.AppForm).EditXamlVecGraphic(strNameAnlageProj, itemVisuObjektGrafik.ID, mdItem);
                    }
                }
            }            
        }
        #endregion: Edit DP


        #region: KL-Wert Freigabe: User-Role
        /// <summary>
        /// Maps the translated text picked in the combo box back to a role by translating every
        /// role key and comparing. When the graphic's role value differs, the new role is set and a
        /// VisuUpdateEigenschaften message carries {(int)ID: role pair} to the views, where
        /// DoUpdateVisibleDP turns the pair into the role column; then the menu closes and the
        /// project is stored. If two roles translate to the same text, the first in GetRoles wins.
        /// </summary>
        private void miSub__SelectedIndexChanged(Object sender, EventArgs e)
        {
            ToolStripComboBox cb = sender as ToolStripComboBox;
            if (cb != null && cb.Tag != null)
            {
                KeyValuePair<ContextMenuStrip, CSaGPItemVisuObjektGrafik> dp = (KeyValuePair<ContextMenuStrip, CSaGPItemVisuObjektGrafik>)cb.Tag;
                String strRole = (String)cb.SelectedItem; 
                List<KeyValuePair<String, int>> ListRoles = GrafProSecurityRoles.GetRoles;
                foreach (KeyValuePair<String, int> lr in ListRoles)
                {
                    string strBenutzerrolle = LangUtils.Manager[lr.Key];
                    if (strRole == strBenutzerrolle)
                    {
                        // Picking the role the graphic already has stores nothing and leaves the
                        // menu open.
                        if (!(dp.Value.SecurityRole.Value == lr.Value))
                        {
                            dp.Value.SecurityRole = lr;

                            Hashtable changes = new Hashtable();
                            changes.Add((int)dp.Value.ID, lr);
                            Globals.GrafProMessenger.RaiseSyncNotify(this, new SaPlugInEventArgs(EventHint.VisuUpdateEigenschaften, m_strNameAnlage, 0, changes));

                            dp.Key.Close();
                            // The menu is closed before storing, so the combo box disappears as
                            // soon as a different role is picked.
                            Daten.CurrentProjekt.store("FormVisuGrafik_UserRoleChanged");
                            break;    
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Applies the picked role to every selected row's object: BACnet objects and Kennlinie
        /// objects from the data point table, and otherwise graphics from VISUAL_ENUM. Rows whose
        /// object cannot be found are skipped.
        /// </summary>
        private void miSub__SelectedCollectionChanged(Object sender, EventArgs e)
        {
            ToolStripComboBox cb = sender as ToolStripComboBox;
            if (cb != null && cb.Tag != null)
            {
                Anlage p = Daten.GetProjekt(m_strNameAnlage);
                if (p != null)
                {
                    KeyValuePair<ContextMenuStrip, System.Windows.Forms.ListView.SelectedListViewItemCollection> dp = (KeyValuePair<ContextMenuStrip, System.Windows.Forms.ListView.SelectedListViewItemCollection>)cb.Tag;
                    String strRole = (String)cb.SelectedItem;
                    List<KeyValuePair<String, int>> ListRoles = GrafProSecurityRoles.GetRoles;
                    foreach (KeyValuePair<String, int> lr in ListRoles)
                    {
                        string strBenutzerrolle = LangUtils.Manager[lr.Key];
                        if (strRole == strBenutzerrolle)
                        {
                            Hashtable changes = new Hashtable();

                            // The selection is a live view of the list; copying it gives the loop
                            // a fixed set of rows.
                            ArrayList data = new ArrayList(dp.Value);
                            foreach (ListViewItem itemRow in data)
                            {
                                if (itemRow != null && itemRow.Tag != null && itemRow.Tag is ItemDpVisuGrid)
                                {
                                    Object pObj = p.FbCfg.DP(((ItemDpVisuGrid)itemRow.Tag).ID);
                                    if (pObj != null)
                                    {
                                        if (pObj is IBACnet_Object)
                                        {
                                            ((IBACnet_Object)pObj).SecurityRole = lr;
                                            changes.Add((int)((ItemDpVisuGrid)itemRow.Tag).ID, lr);
                                        }
                                        else if (pObj is CSaGProItemKennlinie)
                                        {
                                            ((CSaGProItemKennlinie)pObj).SecurityRole = lr;
                                            changes.Add((int)((ItemDpVisuGrid)itemRow.Tag).ID, lr);
                                        }
                                    }
                                    else 
                                    {
                                        CSaGPItemVisuObjektGrafik vItem = p.VISUAL_ENUM.GetItemGrafik(((ItemDpVisuGrid)itemRow.Tag).ID);
                                        if (vItem != null)
                                        {
                                            vItem.SecurityRole = lr;
                                            changes.Add((int)((ItemDpVisuGrid)itemRow.Tag).ID, lr);
                                        }
                                    }
                                }
                            }

                            // Only when at least one object changed is a VisuUpdateUserRoleDP
                            // message sent, the menu closed and the project stored;
                            // ClientMessengerNotify handles this hint like VisuUpdateEigenschaften
                            // and refreshes the listed rows.
                            if (changes.Count > 0 )
                            {
                                Globals.GrafProMessenger.RaiseSyncNotify(this, new SaPlugInEventArgs(EventHint.VisuUpdateUserRoleDP, m_strNameAnlage, 0, changes));
                                dp.Key.Close();
                                Daten.CurrentProjekt.store("FormVisuGrafik_UserRoleChanged");
                            }
                        }
                    }
                }
            }
        }
        #endregion: KL-Wert Freigabe: User-Role


        #region: Edit Properties
        /// <summary>
        /// Edits the object carried in the menu Tag, chosen by its type. A Kennlinie opens
        /// Dlg_GeneralValue and, on OK, takes over comment, text and role (the name is shown but
        /// not copied back) before UpdateWithObject notifies and stores. Schedules and calendars
        /// open their editors, and other BACnet objects only show a message box.
        /// </summary>
        public void EditProperties_Click(object sender, System.EventArgs e)
        {
            ToolStripMenuItem menuItem = sender as ToolStripMenuItem;
            if (menuItem != null)
            {
              Object key = menuItem.Tag;
              if (key != null)
              {
                if (key is CSaGProItemKennlinie)
                {
                  CSaGProItemKennlinie item = (CSaGProItemKennlinie)key;

                  Dlg_GeneralValue dlg = new Dlg_GeneralValue(item.ID, LangUtils.Translate("$IXRIRIO_KENNLINIE"), item.Name, item.Kommentar, item.Text, item.SecurityRole, null);
                  if (dlg.ShowDialog() == DialogResult.OK)
                  {
                    item.Kommentar = dlg.EditedData.Kommentar;
                    item.Text = dlg.EditedData.Text;
                    item.SecurityRole = dlg.EditedData.SecurityRole;
                    UpdateWithObject(item);
                  }
                }
                else if (key is CSaGPItemSchedule)
                {
                  CSaGPItemSchedule item = (CSaGPItemSchedule)key;

                  // The schedule editor gets this form as its interface, and this form's
                  // IGProEditSchedule and IGProEditCommonPartTimpgm members forward to
                  // m_ProxyObject, so the proxy must be set before the dialog opens.
                  m_ProxyObject = new ScheduleProxyObject(m_strNameAnlage);

                  DlgEditScheduleEx dlg = new DlgEditScheduleEx(this, item.ID, DlgEditSchedule.EditTyp.SOURCE_2_DATA_BLOCK, true, true);
                  if ( dlg.ShowDialog() == DialogResult.OK) 
                  {
                      IGProSchedule schedule = dlg.WorkingCopy as IGProSchedule;
                      // Func.CHECK receives the failure condition, here a working copy that is not
                      // a schedule, together with an error code and text.
                      Func.CHECK((schedule == null), 20580, "FormVisuShortcut::EditSchedule(): oSchedule is null");

                      // UpdateObject also goes through the proxy, so it must run before the proxy
                      // is cleared below.
                      UpdateObject(schedule);
                  }
                  // Clearing the proxy makes later calls of the forwarding members fail their
                  // Func.CHECK instead of reaching a proxy from a closed dialog.
                  m_ProxyObject = null;
                }
                else if (key is CSaGPItemCalendar)
                {
                  CSaGPItemCalendar item = (CSaGPItemCalendar)key;

                  // Same pattern as for schedules, with the calendar proxy answering the
                  // IGProEditCalendar calls.
                  m_ProxyObject = new CalendarProxyObject(m_strNameAnlage);

                  DlgEditCalendarEx dlg = new DlgEditCalendarEx(this, item.ID, DlgEditSchedule.EditTyp.SOURCE_2_DATA_BLOCK, true, true);
                  if ( dlg.ShowDialog() == DialogResult.OK) 
                  {
                      IGProCalendar cal = dlg.WorkingCopy as IGProCalendar;
                      Func.CHECK((cal == null), 20580, "FormVisuShortcut::EditCalendar(): oCalendar is null");

                      UpdateObject(cal);
                  }

                  m_ProxyObject = null;
                }
                else if (key is IBACnet_Object)
                {
                  IBACnet_Object item = (IBACnet_Object)key;

                  System.Windows.Forms.MessageBox.Show("FormVisuShortcut-EditProperties_Click: Dlg_GeneralValue not supported", LangUtils.Translate("GrafPro.FullTitle"));
                } // if
              }  // if
            }  // if
        }
        #endregion: Edit Properties


        #region: Del DP
        /// <summary>
        /// deletes the selected items from datablock
        /// </summary>
        public void DelDP_Click(object sender, System.EventArgs e)
        {
            // Löschen
            ToolStripMenuItem menuItem = sender as ToolStripMenuItem;
            // Removes the selected rows. A first pass over a copy of the selection counts
            // graphics, and only then is confirmation asked. A second pass removes the rows,
            // except graphics still open in the editor, which stay with a notice. If anything was
            // removed, the data sheet is re-serialized, removed graphics are deleted from
            // VISUAL_ENUM and from the dashboard order, and the project is stored. Objects of
            // other kinds stay in the project; only their row goes.
            if ( menuItem != null )
            {
                System.Windows.Forms.ListView.SelectedListViewItemCollection colDP = menuItem.Tag as System.Windows.Forms.ListView.SelectedListViewItemCollection;
                List<ItemDpVisuGrid> deleteGrafik = new List<ItemDpVisuGrid>();

                // Test: gibt e Grafik, die gelöscht werden
                int numDpGrafik = 0;
                int numDeleted  = 0;
                // The selection is copied because removing rows from the list also removes them
                // from the live selection collection being walked.
                ArrayList data = new ArrayList(colDP);
                foreach (ListViewItem itemVisuDP in data)
                {
                    if (itemVisuDP != null )
                    {
                        IDKenner kennerID = IdMgr.GetKennerFromID(((ItemDpVisuGrid)itemVisuDP.Tag).ID);
                        if( kennerID == IDKenner.GRAFIK )
                            numDpGrafik ++;
                    }
                }

                // meldung anzeigen
                if( numDpGrafik > 0 )
                {    
                    // Three selected rows with one graphic among them use the selection text, not
                    // the single-graphic text, because the choice depends on the row count.
                    String strMessage = data.Count == 1 ? "TreeViewVisuPM.MsgBoxKonfigLoeschenGrafik" : "TreeViewVisuPM.MsgBoxKonfigLoeschenSelObj";
                    // Vorsichtsmeldung
                    if (MessageBoxEx.Show(LangUtils.Manager[strMessage],
                                        LangUtils.Manager["GrafPro.FullTitle"],
                                        MessageBoxButtons.YesNo,
                                        MessageBoxIcon.Question,
                                        MessageBoxDefaultButton.Button1) == DialogResult.No)
                        return;
                }

                // Löschen
                foreach (ListViewItem itemVisuDP in data)
                {
                    if ( itemVisuDP != null )
                    {
                        if (itemVisuDP.Tag != null && itemVisuDP.Tag is ItemDpVisuGrid)
                        {
                            IDKenner kennerID = IdMgr.GetKennerFromID(((ItemDpVisuGrid)itemVisuDP.Tag).ID);
                            if( kennerID == IDKenner.GRAFIK )
                            {
                              if (!((IAppFormFunc)Globals.AppForm).CanDeleteXamlVecGraphic(((ItemDpVisuGrid)itemVisuDP.Tag).ID))
                              {
                                System.Windows.Forms.MessageBox.Show(LangUtils.Translate("GrafPro.FormVisuShortcut.DpWirdEditiert"),
                                                                     LangUtils.Translate("GrafPro.FullTitle"),
                                                                     System.Windows.Forms.MessageBoxButtons.OK,
                                                                     System.Windows.Forms.MessageBoxIcon.Information);
                                // The row is kept and not recorded, so this graphic is neither
                                // removed from the list nor deleted from the project.
                                continue;
                              }
                            }
                            // Every removed row with an entry is recorded here, whatever its kind;
                            // the later loop deletes only the graphics among them.
                            deleteGrafik.Add((ItemDpVisuGrid)itemVisuDP.Tag);
                        }
                        listViewVisuDP.Items.Remove(itemVisuDP);
                        numDeleted++;
                    }
                } // foreach (ListViewItem itemVisuDP in colDP)

                // Serialisierten Code des Visu-Datenblattes ändern
                if (numDeleted > 0)
                {
                    // deselect all items
                    foreach (ListViewItem itemRow in listViewVisuDP.Items)
                         itemRow.Focused = false;

                    // serialisierten Code erzeugen
                    string strData = this.SerializeVisuData();
                    // The new encoding is stored in the data sheet before any graphic is deleted.
                    m_VisuData.VisuCfgValue = strData;

                    // Datenblattänderungen in DB schreiben
                    Anlage p = Daten.GetProjekt(m_strNameAnlage);
                    if (p != null)
                    {
                        // The dictionary holds each removed graphic ID once and is passed as the
                        // set of IDs to FormVisuGrid.UpdateSortDashboard, with null as the format.
                        Dictionary<uint, object> idVisuGrafik = new Dictionary<uint, object>();
                        foreach (ItemDpVisuGrid item in deleteGrafik)
                        {
                            IDKenner kennerID = IdMgr.GetKennerFromID(item.ID);
                            if (kennerID == IDKenner.GRAFIK)
                            {
                                p.VISUAL_ENUM.DeleteItemGrafik(item.ID);
                                if( !idVisuGrafik.ContainsKey(item.ID) )
                                    idVisuGrafik.Add(item.ID, null);
                            }
                        }

                        bool success = FormVisuGrid.UpdateSortDashboard(m_strNameAnlage, KonfigurationsGuid, null, idVisuGrafik);
                    }

                    // änderungen in Datenblock markieren
                    Daten.CurrentProjekt.store("FormVisuShortcut_DelDP");
                }
            } // if
        }

        /// <summary>
        /// Removes one stored display format from a graphic after a confirmation whose title
        /// carries the graphic's name. The Tag must hold at least four entries, with the first
        /// three non-null. Only when the format was actually removed are the FormVisuGrid helpers
        /// given the format ID, the graphic saved through Update and the project stored; the row
        /// stays, since the graphic itself remains.
        /// </summary>
        public void SubDelDP_Click(object sender, System.EventArgs e)
        {
            ToolStripMenuItem menuItem = sender as ToolStripMenuItem;
            if (menuItem != null && menuItem.Tag != null && menuItem.Tag is List<object>)
            {
                string strNameAnlageProj = null;
                CSaGPItemVisuObjektGrafik itemVisuObjektGrafik = null;
                Display.Definition itemDisplayDefinition = null;

                ItemDpVisuGrid itemDpVisuGrafik = null;
                if (((List<object>)menuItem.Tag).Count >= 4)
                {
                    // set the initial value
                    strNameAnlageProj = ((List<object>)menuItem.Tag)[0] as string;
                    itemVisuObjektGrafik = ((List<object>)menuItem.Tag)[1] as CSaGPItemVisuObjektGrafik;
                    itemDisplayDefinition = ((List<object>)menuItem.Tag)[2] as Display.Definition;
                    itemDpVisuGrafik = ((List<object>)menuItem.Tag)[3] as ItemDpVisuGrid;
                }

                if( strNameAnlageProj != null && itemVisuObjektGrafik !=null && itemDisplayDefinition != null )
                {
                    // test, sind die definierten Ansichten in VisuGrafikInfo neu zu erstellen
                    ItemMultiDisplayFormatObjectGrafik mdItem = itemVisuObjektGrafik.VisuCfgExt.GetMultiDisplayFormatObjectGrafik(itemDisplayDefinition.ID);
                    if (mdItem != null)
                    {
                        String strMessage = "TreeViewVisuHierarchie" + "." + "MsgBoxGrafikFormatLoeschen";
                        if (MessageBoxEx.Show(LangUtils.Manager[strMessage],
                                            LangUtils.Manager["GrafPro.FullTitle"] + " (" + itemVisuObjektGrafik.Name + ")",
                                            MessageBoxButtons.YesNo,
                                            MessageBoxIcon.Question,
                                            MessageBoxDefaultButton.Button1) == DialogResult.Yes)
                        {
                            if(itemVisuObjektGrafik.VisuCfgExt.RemoveMultiDisplayFormatObjectGrafik(mdItem.ID))
                            { 
                                FormVisuGrid.UpdateGrafikManagementData(itemVisuObjektGrafik, itemDisplayDefinition.ID);
                                FormVisuGrid.UpdateSortDashboard(m_strNameAnlage, KonfigurationsGuid, itemDisplayDefinition.ID, new Dictionary<uint, object>{{itemVisuObjektGrafik.ID, null} });

                                // update Data in DB
                                itemVisuObjektGrafik.Update();
                                Daten.CurrentProjekt.store("FormVisuShortcut_DelGrafikFormat");
                            }
                        }
                    }
                }
            }
        }
        #endregion: Del DP

        
        #region: Navigate to DP
        /// <summary>
        /// navigiert im Strukturbaum zum ausgewähltem Datenpunkt
        /// </summary>
        public void NavToDP_Click(object sender, System.EventArgs e)
        {
            // test all selected rows
            ToolStripMenuItem menuItem = sender as ToolStripMenuItem;
            // Jumps to the single selected object in the structure tree. The jump is sent
            // asynchronously with Globals.AnlageName and the plan ID from the navigation data,
            // followed by a synchronous request to update the view.
            if ( menuItem != null )
            {
                System.Windows.Forms.ListView.SelectedListViewItemCollection colDP = menuItem.Tag as System.Windows.Forms.ListView.SelectedListViewItemCollection;
                if( colDP != null && colDP.Count == 1 )
                {
                    ListViewItem itemVisuDP = colDP[0];
                    if (itemVisuDP != null)
                    {
                        if (itemVisuDP.Tag != null && itemVisuDP.Tag is ItemDpVisuGrid)
                        {
                          ItemDpVisuGrid itemData = (ItemDpVisuGrid)itemVisuDP.Tag;
                          Anlage p = Daten.GetProjekt(m_strNameAnlage);
                          if (p != null)
                          {
                               IGoObjectNavigateData nav = null;
                               Object dp = p.FbCfg.DP(itemData.ID);
                               // A data point is wrapped directly; anything other than a data
                               // point or parameter leaves nav null and nothing is sent.
                               if (dp != null && dp is CSaGPItemDatenpunkt)
                                  nav = new ItemDPObjectWithVerbData((CSaGPItemDatenpunkt)dp);
                               else if (dp != null && dp is CSaGPItemParameter)
                               {
                                  CSaGPItemParameter param = (CSaGPItemParameter)dp;
                                  List<CSaGPItemParameterConnection> conns = param.EnumConnection();                               
                                  // A parameter is navigated through its first connection only,
                                  // and one without connections sends nothing.
                                  if( conns.Count > 0 )
                                  {
                                      nav = new ItemParaObjectWithVerbData(conns[0]);
                                  }
                               }

                               if (nav != null)
                               {
                                   Globals.GrafProMessenger.RaiseAsyncNotify(this, new SaPlugInEventArgs(EventHint.VisuDoModifyStruktUrInJumpMode, Globals.AnlageName, (int)nav.IdPlan, nav));
                                   Globals.GrafProMessenger.RaiseSyncNotify(this, new SaPlugInEventArgs(EventHint.VisuModifyView, null));
                               }
                          }
                        }
                    } // if
                } // if
            } // if
        }
        #endregion: Navigate to DP 

        #region: Insert DP - Ex
        /// <summary>
        /// Adds the objects chosen in the parameter selector. Each ID becomes a new entry built
        /// with -1 and empty name and comment, since these rows read name and comment from the
        /// project. Rows go in before the first row of the selection passed through MyTag and keep
        /// the chooser's order: with that row at index 3, A and B land at 3 and 4 and the old row
        /// moves to 5. Without a selection they are appended. The data sheet is then re-serialized
        /// and stored, and true is returned.
        /// </summary>
        private bool toolStripInsertParaEx_Insert(Object sender, List<ItemDpSelector> selItems)
        {
            if (selItems != null && selItems.Count >= 1)
            {
                List<ListViewItem> itemRows = new List<ListViewItem>();

                foreach (ItemDpSelector item in selItems)
                {
                    ItemDpVisuGrid itemNew = new ItemDpVisuGrid(-1, item.Id, "", "");
                    itemRows.Add(this.CreateItemRow(itemNew));
                }

                if (itemRows.Count > 0)
                {
                    ListView.SelectedListViewItemCollection index = null;
                    if (sender != null && sender is InterfaceDpSelector)
                    {
                        // MyTag is the selection the DropDownOpening handler copied from the menu
                        // item's Tag; because it is the list's live selection collection, its
                        // index is read now, not when the menu opened.
                        index = ((InterfaceDpSelector)sender).MyTag as ListView.SelectedListViewItemCollection;
                    }

                    int idxPos = index != null && index.Count > 0 ? index[0].Index : -1;

                    foreach (var addItem  in itemRows)
                    {
                        if (idxPos >= 0)
                        {
                            listViewVisuDP.Items.Insert(idxPos, addItem);
                            idxPos++;
                        }
                        else
                            listViewVisuDP.Items.Add(addItem);
                    }

                    string strData = this.SerializeVisuData();
                    m_VisuData.VisuCfgValue = strData;

                    Daten.CurrentProjekt.store("FormVisuGrid_InsertPara");
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Same steps as the parameter insert, for signals; the schedule-reference selector is
        /// wired to this handler too, so its insertions are stored under the signal tag.
        /// </summary>
        private bool toolStripInsertSigEx_Insert(Object sender, List<ItemDpSelector> selItems)
        {
            if (selItems != null && selItems.Count >= 1)
            {
                List<ListViewItem> itemRows = new List<ListViewItem>();

                foreach (ItemDpSelector item in selItems)
                {
                    ItemDpVisuGrid itemNew = new ItemDpVisuGrid(-1, item.Id, "", "");
                    itemRows.Add(this.CreateItemRow(itemNew));
                }

                if (itemRows.Count > 0)
                {
                    ListView.SelectedListViewItemCollection index = null;
                    if (sender != null && sender is InterfaceDpSelector)
                    {
                        index = ((InterfaceDpSelector)sender).MyTag as ListView.SelectedListViewItemCollection;
                    }

                    int idxPos = index != null && index.Count > 0 ? index[0].Index : -1;

                    foreach (var addItem in itemRows)
                    {
                        if (idxPos >= 0)
                        {
                            listViewVisuDP.Items.Insert(idxPos, addItem);
                            idxPos++;
                        }
                        else
                            listViewVisuDP.Items.Add(addItem);
                    }

                    string strData = this.SerializeVisuData();
                    m_VisuData.VisuCfgValue = strData;

                    Daten.CurrentProjekt.store("FormVisuGrid_InsertSig");
                    return true;
                }
            }            
            return false;
        }

        /// <summary>
        /// Same steps as the parameter insert, for schedules chosen in the schedule selector.
        /// </summary>
        private bool toolStripInsertSchedule_Insert(Object sender, List<ItemDpSelector> selItems)
        {
            if (selItems != null && selItems.Count >= 1)
            {
                List<ListViewItem> itemRows = new List<ListViewItem>();

                foreach (ItemDpSelector item in selItems)
                {
                    ItemDpVisuGrid itemNew = new ItemDpVisuGrid(-1, item.Id, "", "");
                    itemRows.Add(this.CreateItemRow(itemNew));
                }

                if (itemRows.Count > 0)
                {
                    ListView.SelectedListViewItemCollection index = null;
                    if (sender != null && sender is InterfaceDpSelector)
                    {
                        index = ((InterfaceDpSelector)sender).MyTag as ListView.SelectedListViewItemCollection;
                    }

                    int idxPos = index != null && index.Count > 0 ? index[0].Index : -1;

                    foreach (var addItem in itemRows)
                    {
                        if (idxPos >= 0)
                        {
                            listViewVisuDP.Items.Insert(idxPos, addItem);
                            idxPos++;
                        }
                        else
                            listViewVisuDP.Items.Add(addItem);
                    }

                    string strData = this.SerializeVisuData();
                    m_VisuData.VisuCfgValue = strData;

                    Daten.CurrentProjekt.store("FormVisuGrid_InsertSchedule");
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Same steps as the parameter insert, for calendars.
        /// </summary>
        private bool toolStripInsertCalendar_Insert(Object sender, List<ItemDpSelector> selItems)
        {
            if (selItems != null && selItems.Count >= 1)
            {
                List<ListViewItem> itemRows = new List<ListViewItem>();

                foreach (ItemDpSelector item in selItems)
                {
                    ItemDpVisuGrid itemNew = new ItemDpVisuGrid(-1, item.Id, "", "");
                    itemRows.Add(this.CreateItemRow(itemNew));
                }

                if (itemRows.Count > 0)
                {
                    ListView.SelectedListViewItemCollection index = null;
                    if (sender != null && sender is InterfaceDpSelector)
                    {
                        index = ((InterfaceDpSelector)sender).MyTag as ListView.SelectedListViewItemCollection;
                    }

                    int idxPos = index != null && index.Count > 0 ? index[0].Index : -1;

                    foreach (var addItem in itemRows)
                    {
                        if (idxPos >= 0)
                        {
                            listViewVisuDP.Items.Insert(idxPos, addItem);
                            idxPos++;
                        }
                        else
                            listViewVisuDP.Items.Add(addItem);
                    }

                    string strData = this.SerializeVisuData();
                    m_VisuData.VisuCfgValue = strData;

                    Daten.CurrentProjekt.store("FormVisuGrid_InsertCalendar");
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Same steps as the parameter insert, for Kennlinie objects.
        /// </summary>
        private bool toolStripInsertKennlinie_Insert(Object sender, List<ItemDpSelector> selItems)
        {
            if (selItems != null && selItems.Count >= 1)
            {
                List<ListViewItem> itemRows = new List<ListViewItem>();

                foreach (ItemDpSelector item in selItems)
                {
                    ItemDpVisuGrid itemNew = new ItemDpVisuGrid(-1, item.Id, "", "");
                    itemRows.Add(this.CreateItemRow(itemNew));
                }

                if (itemRows.Count > 0)
                {
                    ListView.SelectedListViewItemCollection index = null;
                    if (sender != null && sender is InterfaceDpSelector)
                    {
                        index = ((InterfaceDpSelector)sender).MyTag as ListView.SelectedListViewItemCollection;
                    }

                    int idxPos = index != null && index.Count > 0 ? index[0].Index : -1;

                    foreach (var addItem in itemRows)
                    {
                        if (idxPos >= 0)
                        {
                            listViewVisuDP.Items.Insert(idxPos, addItem);
                            idxPos++;
                        }
                        else
                            listViewVisuDP.Items.Add(addItem);
                    }

                    string strData = this.SerializeVisuData();
                    m_VisuData.VisuCfgValue = strData;

                    Daten.CurrentProjekt.store("FormVisuGrid_InsertKennlinie");
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Creates a new graphic with an ID from the ID manager and the default vector worksheet as
        /// content, then adds a row for it named after the plan plus _Grafik and the lower 24 bits
        /// of the ID in decimal: ID 0x0A00002A gives &lt;plan&gt;_Grafik42. The row goes before the
        /// first selected row or at the end, the data sheet is re-serialized and the project
        /// stored. Without a plant or ID manager nothing happens.
        /// </summary>
        private void toolStripInsertGrafik_Click(Object sender, EventArgs evt)
        {
            ToolStripMenuItem menuItem = sender as ToolStripMenuItem;
            if (menuItem != null)
            {
                Anlage p = Daten.GetProjekt(m_strNameAnlage);
                if (p != null)
                {
                    ISaIdMgr mgr = Globals.IdMgr as ISaIdMgr;
                    if (mgr != null)
                    {
                        // neue id erzeugen
                        CSaGPItemVisuObjektGrafik itemVisuObjektGrafik = p.VISUAL_ENUM.CreateNewItemGrafik(mgr.GetId(IDKenner.GRAFIK));
                        // Masking with 0x00ffffff keeps the lower 24 bits and drops the top byte
                        // of the ID.
                        uint random = itemVisuObjektGrafik.ID & 0x00ffffff;
                        string strRandName = m_VisuData.NamePlan + "_Grafik" + random.ToString();

                        StringBuilder grafikData = DlgXamlVecEditor.GetDefaultWorkSheet();

                        itemVisuObjektGrafik.VisuCfg = grafikData.ToString();

                        // Graphic rows show the name from their entry, so strRandName becomes both
                        // the visible and the stored name.
                        ListViewItem itemRow = CreateItemRow(new ItemDpVisuGrid(-1, itemVisuObjektGrafik.ID, strRandName, ""));

                        ListView.SelectedListViewItemCollection index = menuItem.Tag as ListView.SelectedListViewItemCollection;
                        if (index != null && index.Count > 0)
                        {
                            // Unlike the multi-insert handlers, only one row is inserted, so no
                            // position counter is needed.
                            listViewVisuDP.Items.Insert(index[0].Index, itemRow);
                        }
                        else
                            listViewVisuDP.Items.Add(itemRow);

                        string strData = this.SerializeVisuData();
                        m_VisuData.VisuCfgValue = strData;
 
                        Daten.CurrentProjekt.store("FormVisuShortcut_InsertGrafik");
                    }
                }
            }
        }

        /// <summary>
        /// Adds a new display format to a graphic: a format object with the definition's ID, its
        /// display text as comment and an empty compressed drawing for that format. Only if
        /// SetMultiDisplayFormatObjectGrafik reports a positive result is the graphic saved and the
        /// project stored; the list rows do not change, as formats live inside the graphic.
        /// </summary>
        public void InsertGrafikFormat_Click(object sender, System.EventArgs e)
        {
            ToolStripMenuItem menuItem = sender as ToolStripMenuItem;
            if (menuItem != null && menuItem.Tag != null && menuItem.Tag is List<object>)
            {
                string strNameAnlageProj = null;
                CSaGPItemVisuObjektGrafik itemVisuObjektGrafik = null;
                Display.Definition itemDisplayDefinition = null;

                ItemDpVisuGrid itemDpVisuGrafik = null;
                if (((List<object>)menuItem.Tag).Count >= 4)
                {
                    // set the initial value
                    strNameAnlageProj = ((List<object>)menuItem.Tag)[0] as string;
                    itemVisuObjektGrafik = ((List<object>)menuItem.Tag)[1] as CSaGPItemVisuObjektGrafik;
                    itemDisplayDefinition = ((List<object>)menuItem.Tag)[2] as Display.Definition;
                    itemDpVisuGrafik = ((List<object>)menuItem.Tag)[3] as ItemDpVisuGrid;
                }

                if( strNameAnlageProj != null && itemVisuObjektGrafik !=null && itemDisplayDefinition != null )
                {
                    // neues Multi-Objekt anlegen 
                    ItemMultiDisplayFormatObjectGrafik item = new ItemMultiDisplayFormatObjectGrafik();
                    item.ID = itemDisplayDefinition.ID;
                    item.Comment = itemDisplayDefinition.ToString();

                    StringBuilder Grafik = Display.GetEmptyGrafikDataWithFormat(itemDisplayDefinition.ID);
                    item.CompessedData = SFU.CompressString(Grafik.ToString());

                    // Objekt abspeichern
                    if (itemVisuObjektGrafik.VisuCfgExt.SetMultiDisplayFormatObjectGrafik(item, true) > 0)
                    {
                        // update Data in DB
                        itemVisuObjektGrafik.Update();
                        Daten.CurrentProjekt.store("FormVisuShortcut_InsertGrafikFormat");
                    }
                }
            }
        }
        #endregion: Insert DP - Ex

        #region: DnD
        /// <summary>
        /// Called after rows were dragged to a new place; the new order is serialized into the data
        /// sheet, focus marks are cleared and the project is stored.
        /// </summary>
        public void listViewVisuDP_Reordered(Object sender)
        {
            string strData = this.SerializeVisuData();
            m_VisuData.VisuCfgValue = strData;

            foreach (ListViewItem itemRow in listViewVisuDP.Items)
                itemRow.Focused = false;

            Daten.CurrentProjekt.store("FormVisuShortcut_Reordered");
        }
        #endregion: DnD

        #region: Sorting  
        /// <summary>
        /// Clicking a new column sorts it ascending, clicking the same column again flips the
        /// direction; with m_iLastSortColumn starting at -1, the first click sorts ascending.
        /// Clicking column 1 twice gives ascending then descending, and a later click on column 4
        /// starts again at ascending. Sorting is switched back to None afterwards and the resulting
        /// order is serialized and stored, so the sort becomes the saved order. Any exception is
        /// swallowed and nothing is stored.
        /// </summary>
        private void listViewVisuDP_ColumnClick(object sender, ColumnClickEventArgs e)
        {
            try
            {
                if (e.Column != m_iLastSortColumn)
                {
                    m_iLastSortColumn = e.Column;
                    m_lSortOrder = SortOrder.Ascending;
                }
                else
                {
                    if (m_lSortOrder == SortOrder.Ascending)
                        m_lSortOrder = SortOrder.Descending;
                    else
                        m_lSortOrder = SortOrder.Ascending;
                }

                listViewVisuDP.Sorting = m_lSortOrder;
                listViewVisuDP.Sort();
                listViewVisuDP.ListViewItemSorter = new ColumnSorter(e.Column, m_lSortOrder);

                listViewVisuDP.Sorting = SortOrder.None;

                // data serialisieren
                string strData = this.SerializeVisuData();
                m_VisuData.VisuCfgValue = strData;

                Daten.CurrentProjekt.store("FormVisuShortcut_Sort");
            }
            catch (Exception)
            {
            }
        }
        #endregion: Sorting

        #region: DropDown
        /// <summary>
        /// Prepares the parameter selector each time its drop-down opens: multi-click selection,
        /// global search, case-insensitive, no regular expressions and an empty search string.
        /// MyTag receives the selection set in the context menu, and the selector gets all
        /// parameters plus the set of IDs already in the list.
        /// </summary>
        private void toolStripInsertParaEx_DropDownOpening(Object sender, EventArgs evt)
        {
            Anlage p = Daten.GetProjekt(m_strNameAnlage);
            if (p != null)
            {
                if (this.toolStripInsertParaEx.DropDown != null && this.toolStripInsertParaEx.DropDown is SA_GProManageDpLib.ToolStripDropDownContainer)
                {
                    SA_GProManageDpLib.ToolStripDropDownContainer containerMenu = (SA_GProManageDpLib.ToolStripDropDownContainer)this.toolStripInsertParaEx.DropDown;

                    containerMenu.Selector.ModeSelection = SA_GProManageDpLib.SelectionMode.MULTI_CLICK;
                    containerMenu.Selector.Mode = SearchListMode.DP_GLOB;
                    containerMenu.Selector.CaseSensitive = SearchListCaseSensitive.INSENSITIVE;
                    containerMenu.Selector.UseRegEx = false;
                    containerMenu.Selector.SearchString = "";
                    containerMenu.Selector.MyTag = this.toolStripInsertParaEx.Tag;
                    containerMenu.Selector.InitializeListSelector(p.FbCfg.GetListSelectorAllPara(null), this.CreateTabDPinList());
                }
            }
        }
        /// <summary>
        /// Same preparation for the signal selector, filled with all signals.
        /// </summary>
        private void toolStripInsertSigEx_DropDownOpening(Object sender, EventArgs evt)
        {
            Anlage p = Daten.GetProjekt(m_strNameAnlage);
            if (p != null)
            {
                if (this.toolStripInsertSigEx.DropDown != null && this.toolStripInsertSigEx.DropDown is SA_GProManageDpLib.ToolStripDropDownContainer)
                {
                    SA_GProManageDpLib.ToolStripDropDownContainer containerMenu = (SA_GProManageDpLib.ToolStripDropDownContainer)this.toolStripInsertSigEx.DropDown;
                    containerMenu.Selector.ModeSelection = SA_GProManageDpLib.SelectionMode.MULTI_CLICK;
                    containerMenu.Selector.Mode = SearchListMode.DP_GLOB;
                    containerMenu.Selector.CaseSensitive = SearchListCaseSensitive.INSENSITIVE;
                    containerMenu.Selector.UseRegEx = false;
                    containerMenu.Selector.SearchString = "";
                    containerMenu.Selector.MyTag = this.toolStripInsertSigEx.Tag;
                    containerMenu.Selector.InitializeListSelector(p.FbCfg.GetListSelectorAllSig(null), this.CreateTabDPinList());
                }
            }

        }
        /// <summary>
        /// The schedule-reference selector is filled from the signal list restricted to the
        /// SCHEDULE_REF kind.
        /// </summary>
        private void toolStripInsertScheduleRef_DropDownOpening(Object sender, EventArgs evt)
        {
            Anlage p = Daten.GetProjekt(m_strNameAnlage);
            if (p != null)
            {
                if (this.toolStripInsertScheduleRef.DropDown != null && this.toolStripInsertScheduleRef.DropDown is SA_GProManageDpLib.ToolStripDropDownContainer)
                {
                    SA_GProManageDpLib.ToolStripDropDownContainer containerMenu = (SA_GProManageDpLib.ToolStripDropDownContainer)this.toolStripInsertScheduleRef.DropDown;
                    containerMenu.Selector.ModeSelection = SA_GProManageDpLib.SelectionMode.MULTI_CLICK;
                    containerMenu.Selector.Mode = SearchListMode.DP_GLOB;
                    containerMenu.Selector.CaseSensitive = SearchListCaseSensitive.INSENSITIVE;
                    containerMenu.Selector.UseRegEx = false;
                    containerMenu.Selector.SearchString = "";
                    containerMenu.Selector.MyTag = this.toolStripInsertScheduleRef.Tag;
                    containerMenu.Selector.InitializeListSelector(p.FbCfg.GetListSelectorAllSig(new List<IDKenner> { IDKenner.SCHEDULE_REF }), this.CreateTabDPinList());
                }
            }
        }
        /// <summary>
        /// Same preparation, filled with all schedules.
        /// </summary>
        private void toolStripInsertSchedule_DropDownOpening(Object sender, EventArgs evt)
        {
            Anlage p = Daten.GetProjekt(m_strNameAnlage);
            if (p != null)
            {
                if (this.toolStripInsertSchedule.DropDown != null && this.toolStripInsertSchedule.DropDown is SA_GProManageDpLib.ToolStripDropDownContainer)
                {
                    SA_GProManageDpLib.ToolStripDropDownContainer containerMenu = (SA_GProManageDpLib.ToolStripDropDownContainer)this.toolStripInsertSchedule.DropDown;
                    containerMenu.Selector.ModeSelection = SA_GProManageDpLib.SelectionMode.MULTI_CLICK;
                    containerMenu.Selector.Mode = SearchListMode.DP_GLOB;
                    containerMenu.Selector.CaseSensitive = SearchListCaseSensitive.INSENSITIVE;
                    containerMenu.Selector.UseRegEx = false;
                    containerMenu.Selector.SearchString = "";
                    containerMenu.Selector.MyTag = this.toolStripInsertSchedule.Tag;
                    containerMenu.Selector.InitializeListSelector(p.FbCfg.GetListSelectorAllSchedule(), this.CreateTabDPinList());
                }
            }

        }
        /// <summary>
        /// Same preparation, filled with all calendars.
        /// </summary>
        private void toolStripInsertCalendar_DropDownOpening(Object sender, EventArgs evt)
        {
            Anlage p = Daten.GetProjekt(m_strNameAnlage);
            if (p != null)
            {
                if (this.toolStripInsertCalendar.DropDown != null && this.toolStripInsertCalendar.DropDown is SA_GProManageDpLib.ToolStripDropDownContainer)
                {
                    SA_GProManageDpLib.ToolStripDropDownContainer containerMenu = (SA_GProManageDpLib.ToolStripDropDownContainer)this.toolStripInsertCalendar.DropDown;
                    containerMenu.Selector.ModeSelection = SA_GProManageDpLib.SelectionMode.MULTI_CLICK;
                    containerMenu.Selector.Mode = SearchListMode.DP_GLOB;
                    containerMenu.Selector.CaseSensitive = SearchListCaseSensitive.INSENSITIVE;
                    containerMenu.Selector.UseRegEx = false;
                    containerMenu.Selector.SearchString = "";
                    containerMenu.Selector.MyTag = this.toolStripInsertCalendar.Tag;
                    containerMenu.Selector.InitializeListSelector(p.FbCfg.GetListSelectorAllCalendar(), this.CreateTabDPinList());
                }
            }

        }
        /// <summary>
        /// Same preparation, filled with all Kennlinie objects.
        /// </summary>
        private void toolStripInsertKennlinie_DropDownOpening(Object sender, EventArgs evt)
        {
            Anlage p = Daten.GetProjekt(m_strNameAnlage);
            if (p != null)
            {
                if (this.toolStripInsertKennlinie.DropDown != null && this.toolStripInsertKennlinie.DropDown is SA_GProManageDpLib.ToolStripDropDownContainer)
                {
                    SA_GProManageDpLib.ToolStripDropDownContainer containerMenu = (SA_GProManageDpLib.ToolStripDropDownContainer)this.toolStripInsertKennlinie.DropDown;
                    containerMenu.Selector.ModeSelection = SA_GProManageDpLib.SelectionMode.MULTI_CLICK;
                    containerMenu.Selector.Mode = SearchListMode.DP_GLOB;
                    containerMenu.Selector.CaseSensitive = SearchListCaseSensitive.INSENSITIVE;
                    containerMenu.Selector.UseRegEx = false;
                    containerMenu.Selector.SearchString = "";
                    containerMenu.Selector.MyTag = this.toolStripInsertKennlinie.Tag;
                    containerMenu.Selector.InitializeListSelector(p.FbCfg.GetListSelectorAllKennlinien(), this.CreateTabDPinList());
                }
            }
        }
        #endregion: DropDown

        #region: Interface IMessengerNotify
        /// <summary>
        /// Receives messenger messages. When the caller asks for it and the call arrives off the UI
        /// thread, the same call is marshalled with Invoke, which waits for it to finish on the UI
        /// thread. Restore and rename hints rebuild the whole list, property and role hints refresh
        /// the listed rows of the named plant, and other hints are ignored.
        /// </summary>
        public uint ClientMessengerNotify(Object source, SaPlugInEventArgs args, bool bUseInvokeRequired)
        {
            // Thread-Synchronisation
            if (bUseInvokeRequired && this.InvokeRequired)
            {
                // The marshalled call's return value is discarded; this call returns 0 as well, as
                // every path does.
                this.Invoke(new GpMessengerClient.MessengerNotifyDelegate(ClientMessengerNotify), new object[] { source, args, bUseInvokeRequired });
            }
            else
            {
                switch (args.Hint)
                {
                    case EventHint.VisuRestoreDatenblattView:          // unbenutzt
                        {
                            RestoreDataInView();         // redraw 
                            break;
                        }
                    case EventHint.VisuRestoreHierarchieView:          // benutzt
                        {
                            RestoreDataInView();         // redraw 
                            break;
                        }
                    case EventHint.VisuDatenpunktAktiv:                 // unbenutzt/reserviert
                        {
                            break;
                        }
                    case EventHint.VisuDataChanged:                    // unbenutzt                                  
                        {
                            break;
                        }
                    case EventHint.VisuUpdateUserRoleDP:
                    case EventHint.VisuUpdateEigenschaften:
                        {
                            // args.Daten carries the Hashtable of changed IDs that the senders in
                            // this class build.
                            DoUpdateVisibleDP(args.Name, args.Daten);
                            break;
                        }
                    case EventHint.VisuChangeDpName:
                        {
                            RestoreDataInView();
                            break;
                        }
                } // switch(args.Hint)
            }  // if (bUseInvokeRequired && this.InvokeRequired)

            return 0;
        }
        #endregion: Interface IMessengerNotify


        #region: Interface IEventsFrmViewMessages

        /// <summary>
        /// This view has no numeric ID and reports 0.
        /// </summary>
        public int ID
        {
            get
            {
                return 0;
            }
        }
        
        public string AnlageName
        {
            get
            {
                return m_strNameAnlage;
            }
        }

        /// <summary>
        /// No position or zoom is kept for this view, so nothing is restored.
        /// </summary>
        public bool FrmRestoreInfo(ref PointF pos, ref float scale)
        {
            return false;
        }

        public void FrmSelected()
        {
        }

        /// <summary>
        /// Key of this form in the main form, built from the GUID generated in the constructor, so
        /// each instance has its own key; OnClosed removes the form by it.
        /// </summary>
        public string FrmAccessString()
        {
          return "PTK:" + m_strGUID;
        }

        public Image Image 
        {
            get
            {
                return ImageLib.GetInstanceImage("16_element.png");
            }
        }
        #endregion: Interface IEventsFrmViewMessages


        #region: Interface IGoUpdateWithObject
        /// <summary>
        /// Applies an edited object and tells the views. A data point is copied into the project's
        /// instance with the same ID, the BACnet hint is sent when BACnet data changed, the admin
        /// map is synchronised, and a VisuUpdateEigenschaften message with {(int)ID: null} follows,
        /// which DoUpdateVisibleDP answers by re-reading that row. A parameter is handled alike but
        /// notifies and stores only when UpdateWithWorkingCopy reports changes. Schedules,
        /// calendars and Kennlinie objects are already changed when they arrive, so only message
        /// and store remain. null, a missing plant or an unchanged parameter give false.
        /// </summary>
        public bool UpdateWithObject(Object obj)
        {
            if (obj != null)
            {
                Anlage pProj = Daten.GetProjekt(m_strNameAnlage);
                if (pProj != null)
                {
                    if( obj is CSaGPItemDatenpunkt )
                    {
                        CSaGPItemDatenpunkt item = pProj.FbCfg.DP(((CSaGPItemDatenpunkt)obj).Id) as CSaGPItemDatenpunkt;
                        item.UpdateWithWorkingCopy((CSaGPItemDatenpunkt)obj);

                        if (item.LastUpdateBACnetDataChanged)
                            Globals.GrafProMessenger.RaiseSyncNotify(this, new SaPlugInEventArgs(EventHint.BACnetDataSetChanged, null));  // nur als Hinweis

                        // DP auch in der Map ändern                        
                        pProj.FbCfg.AdminObj.SyncPropertiesWithDp((CSaGPItemDatenpunkt)obj);

                        // information an Interessierte senden (derzeit angezeigte Tabelle)
                        Hashtable changed = new Hashtable();
                        // A null value tells DoUpdateVisibleDP to re-read the object instead of
                        // taking data from the message.
                        changed.Add((int)item.ID, null);
                        Globals.GrafProMessenger.RaiseSyncNotify(this, new SaPlugInEventArgs(EventHint.VisuUpdateEigenschaften, this.m_strNameAnlage, 0, changed));

                        // Änderungen im Datenblock speichern.
                        Daten.CurrentProjekt.store("Properties DP");
                        return true;
                    }
                    else if (obj is CSaGPItemParameter)
                    {
                        CSaGPItemParameter item = pProj.FbCfg.DP(((CSaGPItemParameter)obj).Id) as CSaGPItemParameter;
                        // changed counts what the working copy altered; 0 means nothing to publish
                        // or store.
                        int changed = item.UpdateWithWorkingCopy((CSaGPItemParameter)obj);

                        if (item.LastUpdateBACnetDataChanged)
                            Globals.GrafProMessenger.RaiseSyncNotify(this, new SaPlugInEventArgs(EventHint.BACnetDataSetChanged, null));  // nur als Hinweis

                        if (changed > 0)
                        {
                            // information an Interessierte senden (derzeit angezeigte Tabelle)
                            Hashtable tabChanged = new Hashtable();
                            tabChanged.Add((int)item.ID, null);
                            Globals.GrafProMessenger.RaiseSyncNotify(this, new SaPlugInEventArgs(EventHint.VisuUpdateEigenschaften, this.m_strNameAnlage, 0, tabChanged));

                            // Änderungen im Datenblock speichern.
                            Daten.CurrentProjekt.store("Properties Para");
                            return true;
                        }
                    }
                    else if (obj is CSaGPItemSchedule )
                    {
                        // information an Interessierte senden (derzeit angezeigte Tabelle)
                        Hashtable tabChanged = new Hashtable();
                        tabChanged.Add((int)((CSaGPItemSchedule)obj).ID, null);
                        Globals.GrafProMessenger.RaiseSyncNotify(this, new SaPlugInEventArgs(EventHint.VisuUpdateEigenschaften, this.m_strNameAnlage, 0, tabChanged));

                        // Änderungen im Datenblock speichern.
                        Daten.CurrentProjekt.store("Properties Schedule");
                        return true;
                    }
                    else if (obj is CSaGPItemCalendar )
                    {
                        // information an Interessierte senden (derzeit angezeigte Tabelle)
                        Hashtable tabChanged = new Hashtable();
                        tabChanged.Add((int)((CSaGPItemCalendar)obj).ID, null);
                        Globals.GrafProMessenger.RaiseSyncNotify(this, new SaPlugInEventArgs(EventHint.VisuUpdateEigenschaften, this.m_strNameAnlage, 0, tabChanged));

                        // Änderungen im Datenblock speichern.
                        Daten.CurrentProjekt.store("Properties Calendar");
                        return true;
                    }
                    else if (obj is CSaGProItemKennlinie)
                    {
                        // information an Interessierte senden (derzeit angezeigte Tabelle)
                        Hashtable tabChanged = new Hashtable();
                        tabChanged.Add((int)((CSaGProItemKennlinie)obj).ID, null);
                        Globals.GrafProMessenger.RaiseSyncNotify(this, new SaPlugInEventArgs(EventHint.VisuUpdateEigenschaften, this.m_strNameAnlage, 0, tabChanged));

                        // Änderungen im Datenblock speichern.
                        Daten.CurrentProjekt.store("Properties Kennlinie");
                        return true;
                    }
                }
            }
            return false;
        }
        #endregion: Interface IGoUpdateWithObject


        #region IEditDpProp Members
        /// <summary>
        /// The form serves as its own document for the property dialog.
        /// </summary>
        public IFbGraphDoc IFDoc
        {
            get { return this; }
        }

        public bool OnlineBetrieb()
        {
            return Globals.OnlineBetrieb;
        }
        #endregion: IEditDpProp Members

        #region IFbGraphDoc Members
        public void DoUpdateObjectData(Hashtable tab)
        {
        }
        /// <summary>
        /// Looks up the plant through NameAnlage, which is this form's plant, and forwards to its
        /// admin object; 0 when the plant is missing.
        /// </summary>
        public uint AssocByAdmin(uint uiId)
        {
            Anlage p = Daten.GetProjekt(IFDoc.NameAnlage);
            if (p != null)
                return (p.FbCfg.AdminObj.AssocBy(uiId));
            return 0;
        }
        public Object AssocWithEA(uint uiId)
        {
            return null;
        }
        /// <summary>
        /// This view has no graph, so the graph-object members throw when called.
        /// </summary>
        public void RemoveObj(Northwoods.Go.GoObject obj)
        {
            throw new System.Exception("This Method ist not supportet in this Class");
        }
        public Northwoods.Go.GoObject GetSaParameterObject(uint uiID, string strSequence)
        {
            throw new System.Exception("This Method ist not supportet in this Class");
        }

        public string NameAnlage
        {
            get { return m_strNameAnlage; }
        }

        public int IdPlanPM
        {
            get { return 0; }
        }

        /// <summary>
        /// Returns 0 on every path.
        /// </summary>
        public uint IdCPU
        {
            get 
            {
                Anlage p = Daten.GetProjekt(IFDoc.NameAnlage);
                if (p != null)
                {
                    Hashtable tab = p.FbCfg.PM.CreateTabPlanIDtoCpuID();
                }
                return 0;
            }
        }

        public Northwoods.Go.GoView View
        {
            get
            {
                throw new System.Exception("This Method ist not supportet in this Class");
            }
        }
        #endregion: IFbGraphDoc Members

        #region: IFormAnlageVisualization Members
        /// <summary>
        /// Observer Pattern : 
        /// der MDI-Client Meldet an alle interessierte das mann neue/geänderte Daten einlesen kann.
        /// </summary>
        public string Ident
        {
           get
           {
              return m_strIdent;
           }
        }

        public object IFrmView
        {
            get
            {
                return this;
            }
        }

        /// <summary>
        /// Both GUID properties return an empty string while no data sheet is set.
        /// </summary>
        public string KonfigurationsGuid
        {
            get
            {
                if (m_VisuData != null)
                    return m_VisuData.KonfigurationsGuid;
                return "";
            }
        }

        public string DatenBlattGuid
        {
            get
            {
                if (m_VisuData != null)
                    return m_VisuData.DatenBlattGuid;
                return "";
            }
        }

        /// <summary>
        /// Must be called before the form shows anything: stores plant name, ident and data sheet,
        /// then builds the rows. Func.CHECK reports error 45000 when visuData is null or not an
        /// ISvgVisuData.
        /// </summary>
        public void        SetVisuCfgData(string      strAnlage,
                                          string      strIdent,
                                          object      visuData)
        {
          m_strNameAnlage = strAnlage;
          m_strIdent      = strIdent;
          m_VisuData      = visuData as ISvgVisuData;
          Func.CHECK((m_VisuData == null), 45000, "FormVisuKonfiguration::SetVisuCfgData(): visuData is null or invalid");

          CreateMyGrid();
        }

        public object GetVisuCfgData()
        {
           return m_VisuData;
        }

        /// <summary>
        /// Reports whether m_uiChanges is non-zero; RestoreDataInView resets it to 0.
        /// </summary>
        public bool VisuCfgDataChanged ()
        {
          return (0 != m_uiChanges); 
        }

        /// <summary>
        /// Sets the window title to plant / configuration / full path of the data sheet, for
        /// example A / K / followed by the path GetFullPath returns, or to the plant name alone
        /// without a data sheet, then passes the form to the main form's MdiTitlePage.
        /// </summary>
        public void UpdateFormAnlageVisu()
        {
            StringBuilder strTitel = new StringBuilder();
            strTitel.Append(m_strNameAnlage);
            if (m_VisuData != null)
            {
                strTitel.Append(" / ");
                strTitel.Append(m_VisuData.NameKonfiguration);
                strTitel.Append(" / ");
                string fp = VisuHierarchie.GetFullPath(Daten.GetProjekt(m_strNameAnlage), m_VisuData.KonfigurationsGuid, m_VisuData.DatenBlattGuid);
                strTitel.Append(fp);
            }
            this.Text = strTitel.ToString();

            MainForm.MdiTitlePage(this);
        }
        /// <summary>
        /// Reloads the data sheet, resets the change counter, rebuilds every row and the title,
        /// traces the time spent and forces a garbage collection; without a data sheet nothing
        /// happens.
        /// </summary>
        public void RestoreDataInView()
        {
            if (m_VisuData != null)
            {
                m_VisuData.Refresh();
                m_uiChanges = 0;

                CalcTimeSpan ctsp = new CalcTimeSpan();

                CreateMyGrid();

                UpdateFormAnlageVisu();

                Debug.Send(ctsp.TimeStr(0, "ObsaNor::FormVisuShortcut(): RestoreDataInView: $t$ ms"));
                System.GC.Collect();
            }
        }
        #endregion: IEventsFrmViewMessages

        #region: private functions
        /// <summary>
        /// The main form of the plugin, or null when no plugin was passed in.
        /// </summary>
        private IMainForm MainForm
        {
            get
            {
                if (m_iFPlugin != null)
                    return m_iFPlugin.MainForm;

                return null;
            }
        }

        private void UpdateLanguage()
        {
        }
        #endregion: private functions

        #region: constructor
        /// <summary>
        /// Creates the form with a fresh GUID, translates the column headers and builds the shared
        /// insert entries. Each selector entry gets its own ToolStripDropDownContainer whose
        /// multi-select event goes to an insert handler, plus a DropDownOpening handler that fills
        /// it. The graphic entry has a click handler instead of a drop-down. The small image list
        /// is created here because CreateItemRow and CreateMyGrid use it without a null check.
        /// </summary>
        public FormVisuShortcut(ISaPluginMainForm iFPlugin)
        {
            m_iFPlugin = iFPlugin;

            Guid tmpGUID = Guid.NewGuid();
            m_strGUID = tmpGUID.ToString();

            InitializeComponent();

            // Spalten: Texte aus Resource holen 
            foreach (ColumnHeader s in listViewVisuDP.Columns)
            {
                // Headers carry their resource key in Tag; the designer text is replaced by the
                // translation.
                if (s.Tag != null && s.Tag is string)
                    s.Text = LangUtils.Translate((string)s.Tag);
            }

            SA_GProManageDpLib.ToolStripDropDownContainer menu;

            toolStripInsertParaEx = new ToolStripMenuItem();
            menu = new SA_GProManageDpLib.ToolStripDropDownContainer();
            menu.Selector.DoActionMultiSelect +=new SA_GProManageDpLib.OnActionMultiDpSelector(toolStripInsertParaEx_Insert);
            toolStripInsertParaEx.DropDown = menu;
            toolStripInsertParaEx.Name = "toolStripInsertParaEx";
            toolStripInsertParaEx.Text = LangUtils.Manager["GrafPro.ViewCmInsertPara"];
            toolStripInsertParaEx.DropDownOpening += new EventHandler(toolStripInsertParaEx_DropDownOpening);

            toolStripInsertSigEx = new ToolStripMenuItem();
            menu = new SA_GProManageDpLib.ToolStripDropDownContainer();
            menu.Selector.DoActionMultiSelect += new SA_GProManageDpLib.OnActionMultiDpSelector(toolStripInsertSigEx_Insert);            
            toolStripInsertSigEx.DropDown = menu;
            toolStripInsertSigEx.Name = "toolStripInsertSigEx";
            toolStripInsertSigEx.Text = LangUtils.Manager["GrafPro.ViewCmInsertSig"];
            toolStripInsertSigEx.DropDownOpening += new EventHandler(toolStripInsertSigEx_DropDownOpening);
            
            toolStripInsertScheduleRef = new ToolStripMenuItem();
            menu = new SA_GProManageDpLib.ToolStripDropDownContainer();
            // The schedule-reference selector reports its choices to the signal insert handler.
            menu.Selector.DoActionMultiSelect += new SA_GProManageDpLib.OnActionMultiDpSelector(toolStripInsertSigEx_Insert);
            toolStripInsertScheduleRef.DropDown = menu;
            toolStripInsertScheduleRef.Name = "toolStripInsertScheduleRef";
            toolStripInsertScheduleRef.Text = LangUtils.Manager["GrafPro.ViewCmInsertSchedule"];
            toolStripInsertScheduleRef.DropDownOpening += new EventHandler(toolStripInsertScheduleRef_DropDownOpening);

            toolStripInsertSchedule = new ToolStripMenuItem();
            menu = new SA_GProManageDpLib.ToolStripDropDownContainer();
            menu.Selector.DoActionMultiSelect += new SA_GProManageDpLib.OnActionMultiDpSelector(toolStripInsertSchedule_Insert);
            toolStripInsertSchedule.DropDown = menu;
            toolStripInsertSchedule.Name = "toolStripInsertSchedule";
            toolStripInsertSchedule.Text = LangUtils.Manager["GrafPro.ViewCmInsertSchedule"];
            toolStripInsertSchedule.DropDownOpening += new EventHandler(toolStripInsertSchedule_DropDownOpening);
 
            toolStripInsertCalendar = new ToolStripMenuItem();
            menu = new SA_GProManageDpLib.ToolStripDropDownContainer();
            menu.Selector.DoActionMultiSelect += new SA_GProManageDpLib.OnActionMultiDpSelector(toolStripInsertCalendar_Insert);
            toolStripInsertCalendar.DropDown = menu;
            toolStripInsertCalendar.Name = "toolStripInsertCalendar";
            toolStripInsertCalendar.Text = LangUtils.Manager["GrafPro.ViewCmInsertCalendar"];
            toolStripInsertCalendar.DropDownOpening += new EventHandler(toolStripInsertCalendar_DropDownOpening);

            // The Kennlinie entry is built with text and image because it is added to menus
            // directly, not inside the add submenu.
            toolStripInsertKennlinie = new ToolStripMenuItem(LangUtils.Manager["GrafPro.ViewCmInsertKl"], ImageLib.GetInstanceImage("16_chart.png"));
            menu = new SA_GProManageDpLib.ToolStripDropDownContainer();
            menu.Selector.DoActionMultiSelect += new SA_GProManageDpLib.OnActionMultiDpSelector(toolStripInsertKennlinie_Insert);
            toolStripInsertKennlinie.DropDown = menu;
            toolStripInsertKennlinie.Name = "toolStripInsertKennlinie";
            toolStripInsertKennlinie.DropDownOpening += new EventHandler(toolStripInsertKennlinie_DropDownOpening);

            toolStripInsertGrafik = new ToolStripMenuItem(LangUtils.Manager["GrafPro.ViewCmInsertGrafik"], ImageLib.GetInstanceImage("16_palette_add.png"),
                                                          new System.EventHandler(toolStripInsertGrafik_Click));
            toolStripInsertGrafik.Name = "toolStripInsertGrafik";

            listViewVisuDP.SmallImageList = new ImageList();
            // Drag reordering in the list raises Reordered, which writes the new order back.
            listViewVisuDP.Reordered += new ListViewWithReordering.ReorderEventHandler(listViewVisuDP_Reordered);
        }
        #endregion: constructor

        #region: Initialize / Terminate
        /// <summary>
        /// Connects the form to the messenger once and subscribes to language changes; removing the
        /// handler before adding it keeps repeated calls from subscribing twice.
        /// </summary>
        public void Initialize()
        {
            if (m_MailCli == null)
                m_MailCli = Globals.GrafProMessenger.CreateClient(this);

            LangUtils.Manager.doUpdateLanguage -= new CLanguageResourceManagerEx.OnUpdateLanguage(UpdateLanguage);
            LangUtils.Manager.doUpdateLanguage += new CLanguageResourceManagerEx.OnUpdateLanguage(UpdateLanguage);
            UpdateLanguage();
        }

        /// <summary>
        /// Releases the messenger client and unsubscribes from language changes. A second call
        /// finds the client already null and only repeats the unsubscribe.
        /// </summary>
        public void Terminate()
        {
            if (m_MailCli != null)
            {
                m_MailCli.Terminate();
                m_MailCli = null;
            }
            LangUtils.Manager.doUpdateLanguage -= new CLanguageResourceManagerEx.OnUpdateLanguage(UpdateLanguage);
        }
        #endregion: Initialize / Terminate

        #region: private data
        /// <summary>
        /// Messenger-Client
        /// </summary>
        private GpMessengerClient m_MailCli = null;

        /// <summary>
        /// zugehöriges MDi-Plugin
        /// </summary>
        private ISaPluginMainForm m_iFPlugin = null;

        /// <summary>
        /// eigener Schlüssel
        /// </summary>
        private string m_strGUID = "";

        /// <summary>
        /// der aktuelle Anlage-Name
        /// </summary>
        private string m_strNameAnlage = "";

        /// <summary>
        /// der aktuelle Ident (z.B. GrafPro.FormVisu)
        /// </summary>
        private string m_strIdent = "";

        /// <summary>
        /// Datenblatt
        /// </summary>
        private ISvgVisuData m_VisuData = null;

        /// <summary>
        /// Change counter read by VisuCfgDataChanged and reset by RestoreDataInView.
        /// </summary>
        private uint m_uiChanges = 0;

        /// <summary>
        /// Column of the last sort click; -1 means none yet, so the first click sorts ascending.
        /// </summary>
        private int m_iLastSortColumn = -1;

        /// <summary>
        /// Direction of the last sort, toggled by repeated clicks on the same column.
        /// </summary>
        private SortOrder m_lSortOrder = SortOrder.None;

        /// <summary>
        /// Set to a schedule or calendar proxy only while EditProperties_Click has the editor open;
        /// the IEditSchedule, IEditCommonPartTimpgm and IEditCalendar members forward to it.
        /// </summary>
        private Object m_ProxyObject = null;
        #endregion: private data

        #region: private Members
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;


        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.listViewVisuDP = new ObsaNor.ListViewWithReordering();
            this.colName = new System.Windows.Forms.ColumnHeader();
            this.colKommentar = new System.Windows.Forms.ColumnHeader();
            this.colHistData = new System.Windows.Forms.ColumnHeader();
            this.colObserve = new System.Windows.Forms.ColumnHeader();
            this.colID = new System.Windows.Forms.ColumnHeader();
            this.colBenutzerrolle = new System.Windows.Forms.ColumnHeader();
            this.colBeschreibungstext = new System.Windows.Forms.ColumnHeader();
            this.SuspendLayout();
            // 
            // listViewVisuDP
            // 
            this.listViewVisuDP.AllowDrop = true;
            this.listViewVisuDP.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.colName,
            this.colKommentar,
            this.colHistData,
            this.colObserve,
            this.colID,
            this.colBenutzerrolle,
            this.colBeschreibungstext});
            this.listViewVisuDP.Dock = System.Windows.Forms.DockStyle.Fill;
            this.listViewVisuDP.FullRowSelect = true;
            this.listViewVisuDP.GridLines = true;
            this.listViewVisuDP.LabelWrap = false;
            this.listViewVisuDP.Location = new System.Drawing.Point(0, 0);
            this.listViewVisuDP.Name = "listViewVisuDP";
            this.listViewVisuDP.ShowGroups = false;
            this.listViewVisuDP.Size = new System.Drawing.Size(1404, 350);
            this.listViewVisuDP.TabIndex = 4;
            this.listViewVisuDP.UseCompatibleStateImageBehavior = false;
            this.listViewVisuDP.View = System.Windows.Forms.View.Details;
            this.listViewVisuDP.ColumnClick += new System.Windows.Forms.ColumnClickEventHandler(this.listViewVisuDP_ColumnClick);
            this.listViewVisuDP.MouseDoubleClick += new System.Windows.Forms.MouseEventHandler(this.listViewVisuDP_MouseDoubleClick);
            this.listViewVisuDP.MouseUp += new System.Windows.Forms.MouseEventHandler(this.listViewVisuDP_MouseUp);
            // 
            // colName
            // 
            this.colName.Tag = "GrafPro.FormVisuGrid.Name";
            this.colName.Text = "Name";
            this.colName.Width = 450;
            // 
            // colKommentar
            // 
            this.colKommentar.Tag = "GrafPro.FormVisuGrid.Kommentar";
            this.colKommentar.Text = "Kommentar";
            this.colKommentar.Width = 294;
            // 
            // colHistData
            // 
            this.colHistData.Tag = "GrafPro.FormVisuGrid.HistData";
            this.colHistData.Text = "hist. Daten";
            this.colHistData.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            this.colHistData.Width = 132;
            // 
            // colObserve
            // 
            this.colObserve.Tag = "GrafPro.FormVisuGrid.Ueberwachung";
            this.colObserve.Text = "Überwachung";
            this.colObserve.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            this.colObserve.Width = 117;
            // 
            // colID
            // 
            this.colID.Tag = "GrafPro.FormVisuGrid.ID";
            this.colID.Text = "ID";
            this.colID.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            this.colID.Width = 115;
            // 
            // colBenutzerrolle
            // 
            this.colBenutzerrolle.Tag = "GrafPro.FormVisuGrid.Benutzerrolle";
            this.colBenutzerrolle.Text = "Benutzerrolle";
            this.colBenutzerrolle.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            this.colBenutzerrolle.Width = 150;
            // 
            // colBeschreibungstext
            // 
            this.colBeschreibungstext.Tag = "GrafPro.FormVisuGrid.Beschreibungstext";
            this.colBeschreibungstext.Text = "Beschreibungstext";
            this.colBeschreibungstext.Width = 140;
            // 
            // FormVisuShortcut
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(1404, 350);
            this.Controls.Add(this.listViewVisuDP);
            this.Name = "FormVisuShortcut";
            this.Text = "FormVisuShortcut";
            this.ResumeLayout(false);

        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
        #endregion: private Members

        #region IEditSchedule
        /// <summary>
        /// All schedule members forward to m_ProxyObject; outside an open schedule or calendar
        /// dialog the proxy is null and Func.CHECK reports error 35000.
        /// </summary>
        public object GetAllCalender(uint uiStationNr)
        {
            IGProEditSchedule itf = m_ProxyObject as IGProEditSchedule;
            Func.CHECK((itf == null), 35000, "Invalid proxyIF (Interface IGProEditSchedule:GetAllCalender)");
            return(itf.GetAllCalender(uiStationNr));
        }

        public Hashtable GetAllRefSchedule(uint uiStationNr)
        {
            IGProEditSchedule itf = m_ProxyObject as IGProEditSchedule;
            Func.CHECK((itf == null), 35000, "Invalid proxyIF (Interface IGProEditSchedule:GetAllRefSchedule)");
            return(itf.GetAllRefSchedule(uiStationNr));
        }

        public List<uint> GetAllStation()
        {
            IGProEditSchedule itf = m_ProxyObject as IGProEditSchedule;
            Func.CHECK((itf == null), 35000, "Invalid proxyIF (Interface IGProEditSchedule:GetAllStation)");
            return(itf.GetAllStation());
        }

        public IInfoDP_Base GetInfoDP(uint uiDP)
        {
            IGProEditSchedule itf = m_ProxyObject as IGProEditSchedule;
            Func.CHECK((itf == null), 35000, "Invalid proxyIF (Interface IGProEditSchedule:GetInfoDP)");
            return(itf.GetInfoDP(uiDP));
        }

        public IGProSchedule GetSchedule(out bool bValid, uint uiID)
        {
            IGProEditSchedule itf = m_ProxyObject as IGProEditSchedule;
            Func.CHECK((itf == null), 35000, "Invalid proxyIF (Interface IGProEditSchedule:GetSchedule)");
            return(itf.GetSchedule(out bValid, uiID));
        }

        public bool IsModbusSlave(uint uiID, uint uiStation)
        {
            IGProEditSchedule itf = m_ProxyObject as IGProEditSchedule;
            Func.CHECK((itf == null), 35000, "Invalid proxyIF (Interface IGProEditSchedule:IsModbusSlave)");
            return itf.IsModbusSlave(uiID, uiStation);
        }
        #endregion: IEditSchedule

        #region IEditCommonPartTimpgm
        /// <summary>
        /// Online state as the proxy reports it, not Globals.OnlineBetrieb; available only while a
        /// proxy is set.
        /// </summary>
        public bool OnlineMode
        {
            get 
            { 
                IGProEditCommonPartTimpgm itf = m_ProxyObject as IGProEditCommonPartTimpgm;
                Func.CHECK((itf == null), 35000, "Invalid proxyIF (Interface IGProEditCommonPartTimpgm:OnlineMode)");
                return itf.OnlineMode;
            }
        }

        /// <summary>
        /// Read from IXRIRIO.GrafPro.Registry.Daten directly rather than from the proxy, so it
        /// answers even without a dialog open.
        /// </summary>
        public bool IsUserRoleScheduleChangeable
        {
            get { return IXRIRIO.GrafPro.Registry.Daten.IsUserRoleScheduleChangeable; }
        }

        public bool CanUsedDpName(string strNewValue)
        {
            IGProEditCommonPartTimpgm itf = m_ProxyObject as IGProEditCommonPartTimpgm;
            Func.CHECK((itf == null), 35000, "Invalid proxyIF (Interface IGProEditCommonPartTimpgm:CanUsedDpName)");
            return itf.CanUsedDpName(strNewValue);
        }

        public IXRIRIO.E33_Utils.GrafPro.SaValidCharSet ValidCharSet(string strIdent)
        {
            IGProEditCommonPartTimpgm itf = m_ProxyObject as IGProEditCommonPartTimpgm;
            Func.CHECK((itf == null), 35000, "Invalid proxyIF (Interface IGProEditCommonPartTimpgm:ValidCharSet)");
            return itf.ValidCharSet(strIdent);
        }
        
        /// <summary>
        /// Forwards the edited schedule or calendar to the proxy; EditProperties_Click calls this
        /// after OK while the proxy is still set.
        /// </summary>
        public bool UpdateObject(Object obj)
        {
            IGProEditCommonPartTimpgm itf = m_ProxyObject as IGProEditCommonPartTimpgm;
            Func.CHECK((itf == null), 35000, "Invalid proxyIF (Interface IGProEditCommonPartTimpgm:UpdateObject)");
            return itf.UpdateObject(obj);
        }
        #endregion: IEditCommonPartTimpgm

        #region IEditCalendar
        /// <summary>
        /// Calendar lookup through the proxy, which is set while the calendar editor runs.
        /// </summary>
        public IGProCalendar GetCalendar(out bool bValid, uint uiID)
        {
            IGProEditCalendar itf = m_ProxyObject as IGProEditCalendar;
            Func.CHECK((itf == null), 35000, "Invalid proxyIF (Interface IGProEditCalendar:GetCalendar)");
            return(itf.GetCalendar(out bValid, uiID));
        }
        #endregion: IEditCalendar
    }
}
