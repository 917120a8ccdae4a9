/*
 * Shows one data sheet of a visualization configuration as a grid of data points, Kennlinie
 * entries and graphics, and lets the user add, edit, reorder, sort and delete those rows. The row
 * list is stored in m_VisuData.VisuCfgValue as a SOAP-serialized ArrayList of ItemDpVisuGrid,
 * Base64- and then hex-encoded. CreateMyGrid decodes that list into rows. Every edit re-encodes
 * the rows in on-screen order, writes them back and stores the project. Messenger notifications
 * either rebuild the grid or refresh single rows by ID. Per-row visibility rules are kept as
 * hex-encoded JSON in the configuration's Eigenschaften.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Runtime.Serialization.Formatters;
using System.Runtime.Serialization.Formatters.Soap;
using System.Text;
using System.Windows.Forms;
using IXRIRIO;
using IXRIRIO.E33_Utils;
using IXRIRIO.E33_Utils.GrafPro;
using IXRIRIO.E33_Utils.Trace;
using IXRIRIO.GrafPro;
using IXRIRIO.GrafPro.BACnet;
using IXRIRIO.GrafPro.Bibliothek;
using IXRIRIO.GrafPro.Datentypen;
using IXRIRIO.GrafPro.DataBase;
using static IXRIRIO.GrafPro.DataBase.DpInfo;
using IXRIRIO.GrafPro.DbUtils;
using SaPluginInterface;
using PluginAnlageVisualization;
using SA_GProManageDpLib;
using SVGLibEditor;
using Definition = SVGLibEditor.Display.Definition;
using IXRIRIO.E33_Utils.Timer;
using Newtonsoft.Json;

namespace ObsaNor
{
    /// <summary>
    /// Hosts a single ListViewWithReordering. SetVisuCfgData has to run before the menu handlers
    /// are used, because the insert, delete, move, sort and reorder paths write
    /// m_VisuData.VisuCfgValue directly. Besides the view interfaces, the form implements the
    /// object-info, navigation and graph-document members further down, so DoEditDP can pass it to
    /// Dlg_DpProp through GoObjectInfo.
    /// </summary>
    public class FormVisuGrid : Form, IMessengerNotify, IFormAnlageVisualization, ISaFrmVisuView, ISaFrmView, ISaGoUpdateWithObject, IEditDpProp, IFbGraphDoc
    {
        #region DataDragVisuGrid class

        // ---------------------------------------------------------------------------------------
        public class DataDragVisuGrid
        {
            /// <summary>
            /// Drag payload: the configuration ID, the plan ID and the dragged grid entries. Both
            /// strings start empty and the list starts empty, never null.
            /// </summary>
            public string KonfigID = "";   // Konfiguration-ID
            public string DatenblattID = "";   // Plan-ID
            public List<ItemDpVisuGrid> ListDP = new List<ItemDpVisuGrid>();
        }
        #endregion

        // ---------------------------------------------------------------------------------------
        public class ColumnSorter : IComparer
        {
            /// <summary>
            /// Index into ListViewItem.SubItems. 0 is the row's own text (the Name column). 7 is
            /// the Sichtbarkeit column, which only data-point rows have.
            /// </summary>
            private int col;
            private SortOrder order;
            public ColumnSorter()
            {
                // The parameterless sorter sorts the first column ascending.
                col = 0;
                order = SortOrder.Ascending;
            }
            public ColumnSorter(int column, SortOrder order)
            {
                // The column index is not range-checked here. An index a row does not have is
                // handled inside Compare.
                col = column;
                this.order = order;
            }
            /// <summary>
            /// Compares the text of column col for two rows using String.Compare, which follows the
            /// current culture.
            /// </summary>
            public int Compare(object x, object y)
            {
                int Ret = 0;
                try
                {
                    // Casting and indexing happen inside the try. A non-ListViewItem argument, or
                    // a row with fewer subitems than col, ends in the catch.
                    Ret = String.Compare(((ListViewItem)x).SubItems[col].Text, ((ListViewItem)y).SubItems[col].Text);
                    if (order == SortOrder.Descending)
                    {
                        // Descending flips the sign. For example, -1 for "A" against "B" becomes
                        // 1, so "B" sorts first.
                        Ret *= -1;
                    }
                    return (Ret);
                }
                catch
                {
                    // Any failure counts the pair as equal. Sorting on column 7 therefore treats
                    // graphic and Kennlinie rows, which have only seven subitems, as equal to
                    // every other row.
                    return (0);
                }
            }
        }

        // ---------------------------------------------------------------------------------------
        protected override void OnClosed(EventArgs evt)
        {
            // Terminate runs first, so the messenger client and the language handler are released
            // before the form is torn down. After the base close, the main form drops the entry
            // keyed by FrmAccessString, which is "PTK:" plus this window's GUID.
            Terminate();
            base.OnClosed(evt);
            this.MainForm.RemoveFrm(FrmAccessString());
        }
        // ---------------------------------------------------------------------------------------
        // Wenn ein Grafikobjekt selektiert wird, muss eine aktuelle Tooltiptext gesetzt werden.
        protected void UpdateTooltipText(ItemDpVisuGrid selItemDP, CSaGPItemVisuObjektGrafik itemGraf)
        {
            // Nothing happens for a null entry. Every row whose Tag carries the same ID gets the
            // new text, so a graphic listed twice is updated in both rows.
            if (selItemDP != null)
            {
                foreach (ListViewItem item in listViewVisuDP.Items)
                {
                    if (item.Tag != null && item.Tag is ItemDpVisuGrid)
                    {
                        // IDs are compared by value, not by object identity, so rows built from
                        // different ItemDpVisuGrid instances also match.
                        if (((ItemDpVisuGrid)item.Tag).ID == selItemDP.ID)
                        {
                            StringBuilder strb = new StringBuilder();
                            // itemGraf and its VisuCfgExt are used without a null check. Both
                            // callers pass the graphic they have just changed, which they already
                            // tested for null.
                            List<string> listDisplayId = itemGraf.VisuCfgExt.GetListMultiDisplayFormatObjectGrafik();
                            if (listDisplayId.Count > 0)
                            {
                                // The tooltip is a heading line followed by one " * " line per
                                // extra display format, each with the format's translated display
                                // text.
                                strb.AppendLine(LangUtils.Translate("GrafPro.FormVisuGrid.GrafikIncFormate"));
                                foreach (string displayId in listDisplayId)
                                {
                                    strb.AppendLine(" * " + LangUtils.TranslateCond(SVGLibEditor.Display.GetDisplayText(displayId)));
                                }
                            }
                            // An empty format list gives an empty string, which clears any tooltip
                            // the row had before.
                            item.ToolTipText = strb.ToString();
                        }
                    }
                }
            }
        }

        // ---------------------------------------------------------------------------------------
        private ListViewItem CreateItemRow(ItemDpVisuGrid item, Dictionary<uint, SourceDpVisibilityDependency> dicVisibilityDependencies = null)
        {
            // The image key is derived from the ID alone, so all rows of one kind share one image.
            // Each key is added to the shared image list only once, and CreateMyGrid empties that
            // list before each rebuild.
            string strKey = IdMgr.GetImageStringFromID(item.ID);
            Image image = ImageLib.GetInstanceImage(strKey);
            if (!listViewVisuDP.SmallImageList.Images.ContainsKey(strKey))
                listViewVisuDP.SmallImageList.Images.Add(strKey, image);
            // If the project cannot be found, the row is returned with no Tag, text or subitems.
            // SerializeVisuData skips rows without an ItemDpVisuGrid Tag, so such a row drops out
            // of the stored list at the next save.
            ListViewItem newItemVisuDP = new ListViewItem();
            Anlage objAnl = Daten.GetProjekt(m_strNameAnlage);
            if (objAnl != null)
            {
                // The kind encoded in the ID picks the branch. The column order must match the
                // update methods: 0 Name, 1 Kommentar, 2 hist. Daten, 3 Überwachung, 4 ID, 5
                // Benutzerrolle, 6 Beschreibungstext, 7 Sichtbarkeit. Graphic and Kennlinie rows
                // get only indices 0 to 6.
                switch (IdMgr.GetKennerFromID(item.ID))
                {
                    // Grafik
                    case IDKenner.GrafProEnumVisu:
                        {
                            string strKommentar = "";
                            string strBeschreibungstext = "";
                            string strToolTipText = "";
                            // The graphic comes from the project's VISUAL_ENUM. A null result
                            // still produces a row, only with placeholder texts.
                            CSaGPItemVisuObjektGrafik itemGraf = objAnl.VISUAL_ENUM.GetItemGrafik(item.ID);
                            if (itemGraf != null)
                            {
                                // Comment and description are taken from the graphic's JSON text
                                // in the current UI language. An empty string is the fallback when
                                // a key or language is missing.
                                strKommentar = SaTextExt.GetFromJsonStringEx(itemGraf.Text, "DefaultKommentar", "", LangUtils.Language);
                                strBeschreibungstext = SaTextExt.GetFromJsonStringEx(itemGraf.Text, "Beschreibung", "", LangUtils.Language);

                                // Tooltip-Text
                                if (itemGraf.VisuCfgExt != null)
                                {
                                    StringBuilder strb = new StringBuilder();
                                    // Builds the same tooltip as UpdateTooltipText. A graphic
                                    // without VisuCfgExt, or without extra formats, gets an empty
                                    // tooltip.
                                    List<string> listDisplayId = itemGraf.VisuCfgExt.GetListMultiDisplayFormatObjectGrafik();
                                    if (listDisplayId.Count > 0)
                                    {
                                        strb.AppendLine(LangUtils.Translate("GrafPro.FormVisuGrid.GrafikIncFormate"));
                                        foreach (string displayId in listDisplayId)
                                        {
                                            strb.AppendLine(" * " + LangUtils.TranslateCond(SVGLibEditor.Display.GetDisplayText(displayId)));
                                        }
                                    }
                                    strToolTipText = strb.ToString();
                                }
                            }

                            // The Tag is set even for a missing graphic. That keeps the entry in
                            // the stored list, so it survives the next save.
                            newItemVisuDP.Tag = item;
                            // A graphic that no longer exists shows "???" as its name and "-//-"
                            // as its security role.
                            newItemVisuDP.Text = (itemGraf != null) ? itemGraf.Name : "???"; // Name
                            newItemVisuDP.ImageKey = strKey;
                            newItemVisuDP.ToolTipText = strToolTipText;
                            // Graphics have no history or monitoring data, so cells 2 and 3 stay
                            // empty for this kind.
                            newItemVisuDP.SubItems.Add(new ListViewItem.ListViewSubItem() { Text = strKommentar });        // Kommentar
                            newItemVisuDP.SubItems.Add(new ListViewItem.ListViewSubItem() { Text = "" });                  // hist. Daten (hier gibt es keine)
                            newItemVisuDP.SubItems.Add(new ListViewItem.ListViewSubItem() { Text = "" });                  // Überwachung
                            // IDs are shown as eight uppercase hex digits with a 0x prefix. For
                            // example, 4660 appears as 0x00001234.
                            newItemVisuDP.SubItems.Add(new ListViewItem.ListViewSubItem() { Text = "0x" + item.ID.ToString("X8") });     // ID
                            newItemVisuDP.SubItems.Add(new ListViewItem.ListViewSubItem() { Text = (itemGraf == null) ? "-//-" : LangUtils.Translate(itemGraf.SecurityRole.Key) }); // Security Role
                            newItemVisuDP.SubItems.Add(new ListViewItem.ListViewSubItem() { Text = strBeschreibungstext });// Beschreibungstext
                            
                            break;
                        }

                    // Kennlinien
                    case IDKenner.ObjectIDDefaultWin32Device:
                    // These three kinds share one branch. They are looked up first as BACnet
                    // objects and, failing that, in the Kennlinie table of the same configuration.
                    case IDKenner.GrafProKennlinie:
                    case IDKenner.ObjectIDAnalogPrivateValue:
                        {
                            uint uiID = 0;
                            string strName = "";
                            string strKommentar = "";
                            string strBenutzerrolle = "";
                            string strBeschreibungstext = "";

                            // FbCfg.DP returns whatever object the configuration holds for the ID.
                            // The "as" cast yields null for objects that are not BACnet objects,
                            // and the Kennlinie table is then tried.
                            IXRIRIO.GrafPro.BACnet.IBACnet_Object objBACnet = objAnl.FbCfg.DP(item.ID) as IXRIRIO.GrafPro.BACnet.IBACnet_Object;
                            if (objBACnet != null)
                            {
                                uiID = item.ID;
                                strName = objBACnet.Object_Name;
                                strKommentar = objBACnet.Object_Description;
                                // The security role comes from the IRoleDP view of the object, and
                                // its key is translated for display.
                                strBenutzerrolle = LangUtils.Translate(((IRoleDP)objBACnet).SecurityRole.Key);
                                SaTextExtObject.TextItem textBeschreibung = objBACnet.Get_ObjectText("Beschreibung") as SaTextExtObject.TextItem;
                                // Description text is the BACnet object's "Beschreibung" text item
                                // in the current language, or empty when the object has none.
                                strBeschreibungstext = (textBeschreibung != null) ? textBeschreibung.Get(LangUtils.Language).Value : "";
                            }
                            else
                            {
                                // The Kennlinie table is indexed directly by ID, and the null
                                // check below covers an ID it does not know.
                                CSaGProItemKennlinie k = objAnl.FbCfg.Kennlinie[item.ID];
                                if (k != null)
                                {
                                    uiID = item.ID;
                                    strName = k.Name;
                                    strKommentar = k.Kommentar;
                                    strBenutzerrolle = LangUtils.Translate(k.SecurityRole.Key);
                                    strBeschreibungstext = SaTextExt.GetFromJsonStringEx(k.Text, "Beschreibung", "", LangUtils.Language);
                                }
                            }

                            // uiID stays 0 when neither lookup found the object. That selects the
                            // missing-object row below.
                            if (uiID != 0)
                            {
                                newItemVisuDP.Tag = item;
                                newItemVisuDP.Text = strName;
                                newItemVisuDP.ImageKey = strKey;
                                newItemVisuDP.SubItems.Add(new ListViewItem.ListViewSubItem() { Text = strKommentar });         // Kommentar
                                newItemVisuDP.SubItems.Add(new ListViewItem.ListViewSubItem() { Text = "" });                   // hist. Daten (hier gibt es keine)
                                newItemVisuDP.SubItems.Add(new ListViewItem.ListViewSubItem() { Text = "" });                   // Überwachung
                                // For found objects the ID cell shows uiID, which equals item.ID.
                                newItemVisuDP.SubItems.Add(new ListViewItem.ListViewSubItem() { Text = "0x" + uiID.ToString("X8") });  // ID
                                newItemVisuDP.SubItems.Add(new ListViewItem.ListViewSubItem() { Text = strBenutzerrolle });     // Security Role
                                newItemVisuDP.SubItems.Add(new ListViewItem.ListViewSubItem() { Text = strBeschreibungstext }); // Beschreibungstext
                            }
                            else
                            {
                                // A missing object keeps its Tag and ID, so the entry stays in the
                                // stored list. The row turns LightSalmon, the hex ID moves into
                                // the Name column, and Kommentar shows the translated not-found
                                // text.
                                newItemVisuDP.Tag = item;
                                newItemVisuDP.Text = "0x" + item.ID.ToString("X8");
                                newItemVisuDP.ImageKey = strKey;
                                newItemVisuDP.BackColor = Color.LightSalmon;
                                newItemVisuDP.SubItems.Add(new ListViewItem.ListViewSubItem()
                                    {
                                        Text = LangUtils.Translate("GrafPro.FormVisuGrid.DpNichtMehrVorhanden"),
                                        BackColor = Color.LightSalmon
                                    });           // Kommentar
                                // The remaining five cells are created empty but coloured, so the
                                // row still has the full seven-cell layout that the update methods
                                // index into.
                                newItemVisuDP.SubItems.Add(new ListViewItem.ListViewSubItem() { BackColor = Color.LightSalmon }); // hist. Daten (hier gibt es keine)
                                newItemVisuDP.SubItems.Add(new ListViewItem.ListViewSubItem() { BackColor = Color.LightSalmon }); // Überwachung
                                newItemVisuDP.SubItems.Add(new ListViewItem.ListViewSubItem() { BackColor = Color.LightSalmon }); // ID
                                newItemVisuDP.SubItems.Add(new ListViewItem.ListViewSubItem() { BackColor = Color.LightSalmon }); // Security Role
                                newItemVisuDP.SubItems.Add(new ListViewItem.ListViewSubItem() { BackColor = Color.LightSalmon }); // Beschreibungstext
                            }

                            break;
                        }

                    // Datenpunkte
                    default:
                        {
                            // Any other kind is treated as a BACnet data point. An ID the
                            // configuration does not know gets the eight-cell placeholder row in
                            // the else branch.
                            IXRIRIO.GrafPro.BACnet.IBACnet_Object bacnetObj = objAnl.FbCfg.DP(item.ID) as IXRIRIO.GrafPro.BACnet.IBACnet_Object;
                            if (bacnetObj != null)
                            {
                                // att parses the object's property string, so single BACnet
                                // properties can be read by name.
                                var att = new IXRIRIO.GrafPro.BACnet.Ixririo_BACnetXmlAtt(bacnetObj.Properties);

                                newItemVisuDP.Tag = item;
                                newItemVisuDP.Text = bacnetObj.Object_Name;
                                newItemVisuDP.ImageKey = strKey;
                                // The object's description fills the Kommentar column.
                                newItemVisuDP.SubItems.Add(new ListViewItem.ListViewSubItem() { Text = bacnetObj.Object_Description });         // Kommentar
                                string strFlag = "";
                                // hist. Daten shows Yes only when the Arch property exists and
                                // equals "1". A missing property or any other value shows No.
                                if (att.GetBACnetProp(ref strFlag, "Arch"))
                                    newItemVisuDP.SubItems.Add(new ListViewItem.ListViewSubItem() { Text = LangUtils.Translate(strFlag == "1" ? "$PDF_Flag_Ja" : "$PDF_Flag_Nein") });
                                else newItemVisuDP.SubItems.Add(new ListViewItem.ListViewSubItem() { Text = LangUtils.Translate("$PDF_Flag_Nein") });
                                // Überwachung prefers Limit_Enable. Alarm_Value_Enable is
                                // consulted only when Limit_Enable is absent, and No is shown when
                                // neither property exists.
                                if (att.GetBACnetProp(ref strFlag, "Limit_Enable"))
                                    newItemVisuDP.SubItems.Add(new ListViewItem.ListViewSubItem() { Text = LangUtils.Translate(strFlag == "1" ? "$PDF_Flag_Ja" : "$PDF_Flag_Nein") });
                                else
                                {
                                    if (att.GetBACnetProp(ref strFlag, "Alarm_Value_Enable"))
                                        newItemVisuDP.SubItems.Add(new ListViewItem.ListViewSubItem() { Text = LangUtils.Translate(strFlag == "1" ? "$PDF_Flag_Ja" : "$PDF_Flag_Nein") });
                                    else newItemVisuDP.SubItems.Add(new ListViewItem.ListViewSubItem() { Text = LangUtils.Translate("$PDF_Flag_Nein") });
                                }
                                // The ID cell is added between the monitoring and role cells so
                                // the column order stays intact.
                                newItemVisuDP.SubItems.Add(new ListViewItem.ListViewSubItem() { Text = "0x" + item.ID.ToString("X8") });  // ID
                                // For multi-state values whose min_item and max_item convert to
                                // the same number, for example both "1", the role column shows the
                                // translated NC text instead of the role. With "1" and "4" it
                                // shows the object's translated security role.
                                if (bacnetObj.Object_Type == IXRIRIO.GrafPro.BACnet.BACnetObjectType.OT_MULTI_STATE_VALUE)
                                {
                                    string minValue = null;
                                    string maxValue = null;
                                    att.GetBACnetProp(ref minValue, "min_item");
                                    att.GetBACnetProp(ref maxValue, "max_item");
                                    int iMin = GpConvert.ToInt(minValue);
                                    int iMax = GpConvert.ToInt(maxValue);
                                    if (iMin != iMax)
                                        newItemVisuDP.SubItems.Add(new ListViewItem.ListViewSubItem() { Text = LangUtils.Translate(((IRoleDP)bacnetObj).SecurityRole.Key) }); // Security Role
                                    else
                                        newItemVisuDP.SubItems.Add(new ListViewItem.ListViewSubItem() { Text = LangUtils.Translate("GrafPro.SecurityRole.NC_Text") }); // Security Role
                                }
                                else
                                    newItemVisuDP.SubItems.Add(new ListViewItem.ListViewSubItem() { Text = LangUtils.Translate(((IRoleDP)bacnetObj).SecurityRole.Key) }); // Security Role
                                // The description cell is filled the same way as for Kennlinie
                                // rows that resolve to BACnet objects.
                                SaTextExtObject.TextItem textBeschreibung = bacnetObj.Get_ObjectText("Beschreibung") as SaTextExtObject.TextItem;
                                string strBeschreibungstext = (textBeschreibung != null) ? textBeschreibung.Get(LangUtils.Language).Value : "";
                                newItemVisuDP.SubItems.Add(new ListViewItem.ListViewSubItem() { Text = strBeschreibungstext });      // Beschreibungstext

                                // Sichtbarkeit shows the ID of the rule the dictionary holds for
                                // this entry, in the same 0x%08X form. When the caller passes no
                                // dictionary, as the insert handlers do, the cell stays empty
                                // until DoUpdateVisibilityDependency fills it.
                                string strVisibilityDependencyIDs = (dicVisibilityDependencies != null && dicVisibilityDependencies.ContainsKey(item.ID)) ? "0x" + dicVisibilityDependencies[item.ID].ID.ToString("X8") : "";
                                newItemVisuDP.SubItems.Add(new ListViewItem.ListViewSubItem() { Text = strVisibilityDependencyIDs });  // Visibilitydependency
                            }
                            else
                            {
                                // Placeholder for a vanished data point. It has eight LightSalmon
                                // subitems like a valid data-point row, so the default-branch
                                // updates can still address index 7.
                                newItemVisuDP.Tag = item;
                                newItemVisuDP.Text = "0x" + item.ID.ToString("X8");
                                newItemVisuDP.ImageKey = strKey;
                                newItemVisuDP.BackColor = Color.LightSalmon;

                                ListViewItem.ListViewSubItem klSubItem = null;
                                klSubItem = new ListViewItem.ListViewSubItem();
                                // Only the Kommentar cell gets text. All other cells stay empty so
                                // the row reads as "no longer present".
                                klSubItem.Text = LangUtils.Translate("GrafPro.FormVisuGrid.DpNichtMehrVorhanden");
                                klSubItem.BackColor = Color.LightSalmon;
                                newItemVisuDP.SubItems.Add(klSubItem);       // Kommentar
                                klSubItem = new ListViewItem.ListViewSubItem();
                                klSubItem.BackColor = Color.LightSalmon;
                                newItemVisuDP.SubItems.Add(klSubItem);       // hist. Daten (hier gibt es keine)
                                klSubItem = new ListViewItem.ListViewSubItem();
                                klSubItem.BackColor = Color.LightSalmon;
                                newItemVisuDP.SubItems.Add(klSubItem);       // Überwachung
                                klSubItem = new ListViewItem.ListViewSubItem();
                                klSubItem.BackColor = Color.LightSalmon;
                                newItemVisuDP.SubItems.Add(klSubItem);       // ID
                                klSubItem = new ListViewItem.ListViewSubItem();
                                klSubItem.BackColor = Color.LightSalmon;
                                newItemVisuDP.SubItems.Add(klSubItem);       // Security Role
                                klSubItem = new ListViewItem.ListViewSubItem();
                                klSubItem.BackColor = Color.LightSalmon;
                                newItemVisuDP.SubItems.Add(klSubItem);       // Beschreibungstext
                                klSubItem = new ListViewItem.ListViewSubItem();
                                klSubItem.BackColor = Color.LightSalmon;
                                // This eighth cell keeps the layout equal to valid data-point
                                // rows.
                                newItemVisuDP.SubItems.Add(klSubItem);       // Sichtbarkeit1
                            }

                            break;
                        }
                }
            }

            // The row is returned but not added. Callers decide where to insert it and when to
            // serialize.
            return (newItemVisuDP);
        }

        // ---------------------------------------------------------------------------------------
        private void CreateMyGrid()
        {
            // Layout is suspended while rows are rebuilt. ResumeLayout comes after the try/catch,
            // so it also runs when an exception is swallowed.
            listViewVisuDP.SuspendLayout();
            try
            {
                // Clearing items and images makes this a full rebuild. Setting Sorting to None
                // keeps rows in the stored order instead of letting the control sort them.
                listViewVisuDP.Items.Clear();
                listViewVisuDP.SmallImageList.Images.Clear();
                listViewVisuDP.Sorting = SortOrder.None;
                // The reordering list view receives the same data object this form edits.
                listViewVisuDP.VisuDataRef = m_VisuData;
                Dictionary<uint, SourceDpVisibilityDependency> dicVisibilityDependencies = null;
                ArrayList liste;
                Anlage objAnl = Daten.GetProjekt(m_strNameAnlage);
                if (objAnl != null)
                {
                    // Visibility rules are read once per rebuild and handed to every CreateItemRow
                    // call. They stay null when the project is missing.
                    dicVisibilityDependencies = GetDicVisibilityDependency(objAnl, KonfigurationsGuid);
                }

                // A decoding failure returns null and leaves the grid empty. An empty stored
                // string gives an empty list.
                liste = DeserializeVisuData(m_VisuData.VisuCfgValue);
                if (liste != null)
                {
                    foreach (Object obj in liste)
                    {
                        // ConvertTo turns each deserialized entry into an ItemDpVisuGrid. Entries
                        // it cannot convert come back as null and are skipped.
                        ItemDpVisuGrid item = ItemDpVisuGrid.ConvertTo(obj, typeof(ItemDpVisuGrid)) as ItemDpVisuGrid;
                        if (item != null)
                        {
                            // Rows are added in list order, which is also the order
                            // SerializeVisuData writes back.
                            ListViewItem itemVisuDP = CreateItemRow(item, dicVisibilityDependencies);
                            listViewVisuDP.Items.Add(itemVisuDP);
                        }
                    }
                }
            }
            catch (System.Exception)
            {
            }
            // Runs after any swallowed exception too, so a failed rebuild still leaves layout
            // resumed, possibly with only part of the rows.
            listViewVisuDP.ResumeLayout();
        }

        // ---------------------------------------------------------------------------------------
        private Dictionary<uint, SourceDpVisibilityDependency> GetDicVisibilityDependency(Anlage objAnl, string strKonfigurationsGuid)
        {
            // Returns null when the project, the configuration entry or a non-blank
            // VisibilityDependency property is missing. Every caller treats null as "no rules".
            Dictionary<uint, SourceDpVisibilityDependency> dicVisibilityDependencies = null;
            if (objAnl != null)
            {
                // The configuration entry is found by its GUID, normally this form's
                // KonfigurationsGuid.
                CSaGPItemVisuObjektEnum itemEnumData = objAnl.VISUAL_ENUM.GetItemEnum(strKonfigurationsGuid);
                if (itemEnumData != null)
                {
                    JsonSerializerSettings jTypeSettings = new JsonSerializerSettings
                    {
                        NullValueHandling = NullValueHandling.Include,
                        TypeNameHandling = TypeNameHandling.None,
                        TypeNameAssemblyFormat = System.Runtime.Serialization.Formatters.FormatterAssemblyStyle.Simple
                    };

                    var att = new Ixririo_BACnetXmlAtt(itemEnumData.Eigenschaften);
                    // The property holds the hex-encoded JSON written by
                    // SetDicVisibilityDependency.
                    string strVisibilityDependency = att.GetBACnetProp("VisibilityDependency");
                    if (!string.IsNullOrWhiteSpace(strVisibilityDependency))
                    {
                        // Hex decoding gives back the JSON text of a dictionary that maps grid
                        // entry IDs to rules.
                        string strVisibilityDependencyJson = SFU.DecodeFromHexString(strVisibilityDependency);
                        // The "as" cast yields null if the deserialized object is not the expected
                        // dictionary type.
                        dicVisibilityDependencies = JsonConvert.DeserializeObject(strVisibilityDependencyJson, typeof(Dictionary<uint, SourceDpVisibilityDependency>), jTypeSettings) as Dictionary<uint, SourceDpVisibilityDependency>;
                    }
                }
            }
            return (dicVisibilityDependencies);
        } 

        // ---------------------------------------------------------------------------------------
        private void SetDicVisibilityDependency(Anlage objAnl, string strKonfigurationsGuid, Dictionary<uint, SourceDpVisibilityDependency> dicVisibilityDependencies)
        {
            // Writes nothing when the dictionary or the project is null. The dictionary is
            // serialized to JSON, hex-encoded and stored under VisibilityDependency in the
            // configuration's Eigenschaften, and the project is stored at once.
            if (dicVisibilityDependencies != null && objAnl != null)
            {
                CSaGPItemVisuObjektEnum itemEnumData = objAnl.VISUAL_ENUM.GetItemEnum(strKonfigurationsGuid);
                if (itemEnumData != null)
                {
                    // att starts from the current property string, so all other properties are
                    // kept when the string is rebuilt.
                    var att = new Ixririo_BACnetXmlAtt(itemEnumData.Eigenschaften);
                    JsonSerializerSettings jTypeSettings = new JsonSerializerSettings
                    {
                        NullValueHandling = NullValueHandling.Include,
                        TypeNameHandling = TypeNameHandling.All,
                        TypeNameAssemblyFormat = System.Runtime.Serialization.Formatters.FormatterAssemblyStyle.Simple
                    };

                    // Writing uses TypeNameHandling.All, while GetDicVisibilityDependency reads
                    // with TypeNameHandling.None.
                    string strVisibilityDependencyJson = JsonConvert.SerializeObject(dicVisibilityDependencies, jTypeSettings);
                    string strVisibilityDependency = SFU.EncodeToHexString(strVisibilityDependencyJson);
                    att.SetBACnetProp(strVisibilityDependency, "VisibilityDependency");
                    // BuildPropertyString rebuilds the whole property string from att. Without
                    // this assignment the new value would exist only in att.
                    itemEnumData.Eigenschaften = att.BuildPropertyString();
                    // Stored under its own change label, separately from the grid's row list.
                    Daten.CurrentProjekt.store("FormVisuGrid_VisibilityDependency");
                }
            }
        }

        // ---------------------------------------------------------------------------------------
        private void UpdateGrafik1(ListViewItem itemVisuDP, uint uiID, string strName, string strKommentar, string strBeschreibungstext)
        {
            // Refreshes name, comment, ID and description of a graphic row and paints those cells
            // white. hist. Daten, Überwachung and the role cell keep their content. The index
            // access throws for a row with fewer cells, so this relies on CreateItemRow's
            // seven-cell layout; the null checks do not cover that case.
            ListViewItem.ListViewSubItem klSubItem = null;

            // Name
            klSubItem = itemVisuDP.SubItems[0];
            if (klSubItem != null)
            {
                klSubItem.Text = strName;
                klSubItem.BackColor = Color.White;
            }

            // Kommentar
            klSubItem = itemVisuDP.SubItems[1];
            if (klSubItem != null)
            {
                klSubItem.Text = strKommentar;
                klSubItem.BackColor = Color.White;
            }

            // ID
            klSubItem = itemVisuDP.SubItems[4];
            if (klSubItem != null)
            {
                // The ID cell is rewritten in the same 0x%08X form CreateItemRow uses.
                klSubItem.Text = "0x" + uiID.ToString("X8");
                klSubItem.BackColor = Color.White;
            }

            // Beschreibungstext
            klSubItem = itemVisuDP.SubItems[6];
            if (klSubItem != null)
            {
                klSubItem.Text = strBeschreibungstext;
                klSubItem.BackColor = Color.White;
            }
        }

        // ---------------------------------------------------------------------------------------
        private void UpdateGrafik2(ListViewItem itemVisuDP, string strBenutzerrolle)
        {
            // Changes only the role cell (index 5), for the KeyValuePair payload that a role
            // change puts in the change table.
            ListViewItem.ListViewSubItem klSubItem = null;

            // Benutzerrolle
            klSubItem = itemVisuDP.SubItems[5];
            if (klSubItem != null)
            {
                // The text is already translated by the caller. White undoes a LightSalmon mark on
                // this cell.
                klSubItem.Text = strBenutzerrolle;
                klSubItem.BackColor = Color.White;
            }
        }

        // ---------------------------------------------------------------------------------------
        private void UpdateDpMinimal(ListViewItem itemVisuDP, uint uiID, string strName, string strKommentar, string strBenutzerrolle, string strBeschreibungstext)
        {
            // Same as UpdateGrafik1 plus the role cell. The white background undoes the
            // missing-object marking when an object reappears under a row that was shown as
            // missing.
            ListViewItem.ListViewSubItem klSubItem = null;

            // Name
            klSubItem = itemVisuDP.SubItems[0];
            if (klSubItem != null)
            {
                // Index 0 is the item's own text, so this sets the row's visible name.
                klSubItem.Text = strName;
                klSubItem.BackColor = Color.White;
            }

            // Kommentar
            klSubItem = itemVisuDP.SubItems[1];
            if (klSubItem != null)
            {
                klSubItem.Text = strKommentar;
                klSubItem.BackColor = Color.White;
            }

            // ID
            klSubItem = itemVisuDP.SubItems[4];
            if (klSubItem != null)
            {
                klSubItem.Text = "0x" + uiID.ToString("X8");
                klSubItem.BackColor = Color.White;
            }

            // Benutzerrolle
            klSubItem = itemVisuDP.SubItems[5];
            if (klSubItem != null)
            {
                // The role text arrives translated from DoUpdateVisibleDP.
                klSubItem.Text = strBenutzerrolle;
                klSubItem.BackColor = Color.White;
            }

            // Beschreibungstext
            klSubItem = itemVisuDP.SubItems[6];
            if (klSubItem != null)
            {
                klSubItem.Text = strBeschreibungstext;
                klSubItem.BackColor = Color.White;
            }
        }

        // ---------------------------------------------------------------------------------------
        private void UpdateInvalidDpMinimal(ListViewItem itemVisuDP, uint uiID)
        {
            // Marks a row whose object is gone. Name shows the hex ID, Kommentar the translated
            // not-found text, and ID, role and description are blanked. All seven cells turn
            // LightSalmon, while hist. Daten and Überwachung keep their previous text.
            ListViewItem.ListViewSubItem klSubItem = null;

            // Name
            klSubItem = itemVisuDP.SubItems[0];
            if (klSubItem != null)
            {
                // Moving the ID into Name keeps the row identifiable after the object's name is
                // lost.
                klSubItem.Text = "0x" + uiID.ToString("X8");
                klSubItem.BackColor = Color.LightSalmon;
            }

            // Kommentar
            klSubItem = itemVisuDP.SubItems[1];
            if (klSubItem != null)
            {
                klSubItem.Text = LangUtils.Translate("GrafPro.FormVisuGrid.DpNichtMehrVorhanden");
                klSubItem.BackColor = Color.LightSalmon;
            }

            // hist. Daten
            klSubItem = itemVisuDP.SubItems[2];
            if (klSubItem != null)
            {
                klSubItem.BackColor = Color.LightSalmon;
            }

            // Überwachung
            klSubItem = itemVisuDP.SubItems[3];
            if (klSubItem != null)
            {
                klSubItem.BackColor = Color.LightSalmon;
            }

            // ID
            klSubItem = itemVisuDP.SubItems[4];
            if (klSubItem != null)
            {
                // The ID cell is cleared because the ID already shows in the Name column.
                klSubItem.Text = "";
                klSubItem.BackColor = Color.LightSalmon;
            }

            // Security Role
            klSubItem = itemVisuDP.SubItems[5];
            if (klSubItem != null)
            {
                klSubItem.Text = "";
                klSubItem.BackColor = Color.LightSalmon;
            }

            // Beschreibungstext
            klSubItem = itemVisuDP.SubItems[6];
            if (klSubItem != null)
            {
                klSubItem.Text = "";
                klSubItem.BackColor = Color.LightSalmon;
            }
        }

        // ---------------------------------------------------------------------------------------
        private void DoUpdateVisibleDP(string strNameAnlage, object oArgs)
        {
            // Refreshes rows after a change notification. oArgs is expected to be a Hashtable
            // keyed by the int cast of each changed ID; any other type becomes null.
            Hashtable tabIDsChanges = oArgs as Hashtable;

            Stopwatch stopwatch = new Stopwatch();
            // Timing runs for the trace line at the end, whether or not the project matches.
            stopwatch.Start();

            // Notifications for another project are ignored, but their timing is still traced.
            if (m_strNameAnlage == strNameAnlage)
            {
                try
                {
                    // The form's layout is suspended during the in-place updates and resumed in
                    // the finally block.
                    this.SuspendLayout();

                    Anlage objAnl = Daten.GetProjekt(m_strNameAnlage);
                    if (objAnl != null)
                    {
                        // Sichtbarkeitsabhängigkeiten einlesen
                        Dictionary<uint, SourceDpVisibilityDependency> dicVisibilityDependencies = GetDicVisibilityDependency(objAnl, KonfigurationsGuid);

                        // Rows are updated in place. None are added or removed, so order and
                        // selection are kept.
                        foreach (ListViewItem itemVisuDP in listViewVisuDP.Items)
                        {
                            if (itemVisuDP != null)
                            {
                                // Rows without an ItemDpVisuGrid Tag, such as empty rows from a
                                // missing project, are skipped.
                                ItemDpVisuGrid itemData = itemVisuDP.Tag as ItemDpVisuGrid;
                                if (itemData != null)
                                {
                                    // Graphic and Kennlinie rows are refreshed only when their ID
                                    // is in the change table. Data-point rows are also refreshed
                                    // when there is no table at all, in which case every
                                    // data-point row is reloaded.
                                    switch (IdMgr.GetKennerFromID(itemData.ID))
                                    {
                                        // Grafiken
                                        case IDKenner.GrafProEnumVisu:
                                            {
                                                // Keys are looked up with the same int cast the
                                                // senders use. For example, ID 0x80000001 becomes
                                                // -2147483647, and the Hashtable matches it because
                                                // the value was cast the same way when added.
                                                if (tabIDsChanges != null && tabIDsChanges.ContainsKey((int)itemData.ID))
                                                {
                                                    // The value says what changed. A graphic object is
                                                    // used directly, null means reload the graphic from
                                                    // the project, and a KeyValuePair<string,int> is a
                                                    // new role for the role cell only.
                                                    object o = tabIDsChanges[(int)itemData.ID];
                                                    if (o == null)
                                                        o = objAnl.VISUAL_ENUM.GetItemGrafik(itemData.ID);
                                                    if (o is CSaGPItemVisuObjektGrafik)
                                                    {
                                                        // Comment and description are read again from the
                                                        // graphic's JSON text in the current UI language.
                                                        string strKommentar = SaTextExt.GetFromJsonStringEx(((CSaGPItemVisuObjektGrafik)o).Text, "DefaultKommentar", "", LangUtils.Language);
                                                        string strBeschreibungstext = SaTextExt.GetFromJsonStringEx(((CSaGPItemVisuObjektGrafik)o).Text, "Beschreibung", "", LangUtils.Language);
                                                        UpdateGrafik1(itemVisuDP,
                                                                             itemData.ID,
                                                                             ((CSaGPItemVisuObjektGrafik)o).Name,       // Name
                                                                             strKommentar,                              // Kommentar
                                                                             strBeschreibungstext);                     // Beschreibungstext
                                                    }
                                                    else if (o is KeyValuePair<string, int>)
                                                    {
                                                        // The boxed pair carries a role key and value. Only
                                                        // the key is translated and shown.
                                                        KeyValuePair<string, int> ro = (KeyValuePair<string, int>)o;
                                                        UpdateGrafik2(itemVisuDP, LangUtils.Translate(ro.Key));           // Benutzerrolle);
                                                    }
                                                }
                                                break;
                                            }

                                        // Kennlinien
                                        case IDKenner.ObjectIDDefaultWin32Device:
                                        case IDKenner.GrafProKennlinie:
                                        case IDKenner.ObjectIDAnalogPrivateValue:
                                            {
                                                if (tabIDsChanges != null && tabIDsChanges.ContainsKey((int)itemData.ID))
                                                {
                                                    // Only GrafProKennlinie IDs are read from the
                                                    // Kennlinie table. The other two kinds in this case
                                                    // are read as BACnet objects. In both cases a
                                                    // missing object turns the row into the
                                                    // missing-object display.
                                                    if (IdMgr.GetKennerFromID(itemData.ID) == IDKenner.GrafProKennlinie)
                                                    {
                                                        CSaGProItemKennlinie kl = objAnl.FbCfg.Kennlinie[itemData.ID];
                                                        if (kl != null)
                                                        {
                                                            IXRIRIO.GrafPro.BACnet.Ixririo_BACnetXmlAtt att = new Ixririo_BACnetXmlAtt(kl.Eigenschaften);
                                                            string strBeschreibungstext = SaTextExt.GetFromJsonStringEx(kl.Text, "Beschreibung", "", LangUtils.Language);
                                                            // The translated role and the description go through
                                                            // UpdateDpMinimal, which also repaints the cells
                                                            // white.
                                                            UpdateDpMinimal(itemVisuDP,
                                                                            itemData.ID,
                                                                            kl.Name,                                    // Name
                                                                            kl.Kommentar,                               // Kommentar
                                                                            LangUtils.Translate(kl.SecurityRole.Key),   // Benutzerrolle
                                                                            strBeschreibungstext);                      // Beschreibungstext
                                                        }
                                                        else UpdateInvalidDpMinimal(itemVisuDP, itemData.ID);
                                                    }
                                                    else
                                                    {
                                                        // Same lookup as in CreateItemRow for these kinds.
                                                        IXRIRIO.GrafPro.BACnet.IBACnet_Object bacnetObj = objAnl.FbCfg.DP(itemData.ID) as IXRIRIO.GrafPro.BACnet.IBACnet_Object;
                                                        if (bacnetObj != null)
                                                        {
                                                            SaTextExtObject.TextItem textBeschreibung = bacnetObj.Get_ObjectText("Beschreibung") as SaTextExtObject.TextItem;
                                                            string strBeschreibungstext = (textBeschreibung != null) ? textBeschreibung.Get(LangUtils.Language).Value : "";
                                                            UpdateDpMinimal(itemVisuDP,
                                                                            itemData.ID,
                                                                            bacnetObj.Object_Name,                                  // Name
                                                                            bacnetObj.Object_Description,                           // Kommentar
                                                                            LangUtils.Translate(((IRoleDP)bacnetObj).SecurityRole.Key),        // Benutzerrolle
                                                                            strBeschreibungstext);                                  // Beschreibungstext
                                                        }
                                                        else UpdateInvalidDpMinimal(itemVisuDP, itemData.ID);
                                                    }
                                                }
                                                break;
                                            }

                                        // Datenpunkte
                                        default:
                                            {
                                                // A data-point row is refreshed when there is no
                                                // change table, or when the table contains its ID.
                                                // The refresh writes cells 0 to 7 by index, so it
                                                // needs the eight-cell layout CreateItemRow builds
                                                // for data-point rows.
                                                if (tabIDsChanges == null || tabIDsChanges != null && tabIDsChanges.ContainsKey((int)itemData.ID))
                                                {
                                                    IXRIRIO.GrafPro.BACnet.IBACnet_Object bacnetObj = objAnl.FbCfg.DP(itemData.ID) as IXRIRIO.GrafPro.BACnet.IBACnet_Object;
                                                    if (bacnetObj != null)
                                                    {
                                                        // Properties are parsed again from the object, so
                                                        // flags changed in a dialog show up here.
                                                        var att = new IXRIRIO.GrafPro.BACnet.Ixririo_BACnetXmlAtt(bacnetObj.Properties);
                                                        ListViewItem.ListViewSubItem klSubItem = null;

                                                        // Name
                                                        klSubItem = itemVisuDP.SubItems[0];
                                                        if (klSubItem != null)
                                                            klSubItem.Text = bacnetObj.Object_Name;

                                                        // Kommentar
                                                        klSubItem = itemVisuDP.SubItems[1];
                                                        if (klSubItem != null)
                                                        {
                                                            klSubItem.Text = bacnetObj.Object_Description;
                                                        }

                                                        // hist. Daten
                                                        klSubItem = itemVisuDP.SubItems[2];
                                                        if (klSubItem != null)
                                                        {
                                                            string strFlag = null;
                                                            // Same Arch rule as in CreateItemRow: Yes only for
                                                            // "1", No for any other value or a missing property.
                                                            if (att.GetBACnetProp(ref strFlag, "Arch"))
                                                                klSubItem.Text = LangUtils.Translate(strFlag == "1" ? "$PDF_Flag_Ja" : "$PDF_Flag_Nein");
                                                            else klSubItem.Text = LangUtils.Translate("$PDF_Flag_Nein");
                                                        }

                                                        // Überwachung
                                                        klSubItem = itemVisuDP.SubItems[3];
                                                        if (klSubItem != null)
                                                        {
                                                            string strFlag = null;
                                                            // Limit_Enable again takes precedence over
                                                            // Alarm_Value_Enable.
                                                            if (att.GetBACnetProp(ref strFlag, "Limit_Enable"))
                                                                klSubItem.Text = LangUtils.Translate(strFlag == "1" ? "$PDF_Flag_Ja" : "$PDF_Flag_Nein");
                                                            else
                                                            {
                                                                if (att.GetBACnetProp(ref strFlag, "Alarm_Value_Enable"))
                                                                    klSubItem.Text = LangUtils.Translate(strFlag == "1" ? "$PDF_Flag_Ja" : "$PDF_Flag_Nein");
                                                                else klSubItem.Text = LangUtils.Translate("$PDF_Flag_Nein");
                                                            }
                                                        }

                                                        // Benutzerrolle
                                                        klSubItem = itemVisuDP.SubItems[5];
                                                        // The role is read from the object's IRoleDP view
                                                        // and translated, so role changes made elsewhere
                                                        // appear here.
                                                        if (klSubItem != null)
                                                            klSubItem.Text = LangUtils.Translate(((IRoleDP)bacnetObj).SecurityRole.Key);

                                                        // Beschreibungstext
                                                        klSubItem = itemVisuDP.SubItems[6];
                                                        if (klSubItem != null)
                                                        {
                                                            SaTextExtObject.TextItem textBeschreibung = bacnetObj.Get_ObjectText("Beschreibung") as SaTextExtObject.TextItem;
                                                            string strBeschreibungstext = (textBeschreibung != null) ? textBeschreibung.Get(LangUtils.Language).Value : "";
                                                            klSubItem.Text = strBeschreibungstext;
                                                        }

                                                        // Sichtbarkeit
                                                        klSubItem = itemVisuDP.SubItems[7];
                                                        if (klSubItem != null)
                                                        {
                                                            // The rule lookup here uses the BACnet object's
                                                            // Object_Identifier. CreateItemRow uses the grid
                                                            // entry's ID.
                                                            string strDependencyIDs = (dicVisibilityDependencies != null && dicVisibilityDependencies.ContainsKey(bacnetObj.Object_Identifier)) ? "0x" + dicVisibilityDependencies[bacnetObj.Object_Identifier].ID.ToString("X8") : "";
                                                            klSubItem.Text = strDependencyIDs;
                                                        }
                                                    }
                                                    else
                                                    {
                                                        // A vanished data point keeps only the hex ID in
                                                        // Name and the not-found text in Kommentar. Every
                                                        // other cell is cleared, and all eight cells are
                                                        // coloured LightSalmon.
                                                        ListViewItem.ListViewSubItem klSubItem = null;

                                                        // Name
                                                        klSubItem = itemVisuDP.SubItems[0];
                                                        if (klSubItem != null)
                                                        {
                                                            klSubItem.Text = "0x" + itemData.ID.ToString("X8");
                                                            klSubItem.BackColor = Color.LightSalmon;
                                                        }

                                                        // Kommentar
                                                        klSubItem = itemVisuDP.SubItems[1];
                                                        if (klSubItem != null)
                                                        {
                                                            klSubItem.Text = LangUtils.Translate("GrafPro.FormVisuGrid.DpNichtMehrVorhanden");
                                                            klSubItem.BackColor = Color.LightSalmon;
                                                        }

                                                        // hist. Daten (hier gibt es keine)
                                                        klSubItem = itemVisuDP.SubItems[2];
                                                        if (klSubItem != null)
                                                        {
                                                            klSubItem.Text = "";
                                                            klSubItem.BackColor = Color.LightSalmon;
                                                        }

                                                        // Überwachung
                                                        klSubItem = itemVisuDP.SubItems[3];
                                                        if (klSubItem != null)
                                                        {
                                                            klSubItem.Text = "";
                                                            klSubItem.BackColor = Color.LightSalmon;
                                                        }

                                                        // ID
                                                        klSubItem = itemVisuDP.SubItems[4];
                                                        if (klSubItem != null)
                                                        {
                                                            klSubItem.Text = "";
                                                            klSubItem.BackColor = Color.LightSalmon;
                                                        }

                                                        // Benutzerrolle
                                                        klSubItem = itemVisuDP.SubItems[5];
                                                        if (klSubItem != null)
                                                        {
                                                            klSubItem.Text = "";
                                                            klSubItem.BackColor = Color.LightSalmon;
                                                        }

                                                        // Beschreibungstext
                                                        klSubItem = itemVisuDP.SubItems[6];
                                                        if (klSubItem != null)
                                                        {
                                                            klSubItem.Text = "";
                                                            klSubItem.BackColor = Color.LightSalmon;
                                                        }

                                                        // Sichtbarkeit
                                                        klSubItem = itemVisuDP.SubItems[7];
                                                        if (klSubItem != null)
                                                        {
                                                            klSubItem.Text = "";
                                                            klSubItem.BackColor = Color.LightSalmon;
                                                        }
                                                    }
                                                }
                                                break;
                                            }

                                    }
                                }
                            }
                        }
                    }
                }
                finally
                {
                    // ResumeLayout(true) sits in the finally block so layout resumes even when an
                    // update throws.
                    this.ResumeLayout(true);
                }
            }

            string strTrace = "";
            if (m_VisuData != null) strTrace = m_VisuData.NameKonfiguration + "|" + m_VisuData.NamePlan;
            // The trace shows configuration and plan names and the elapsed time with three
            // decimals, for example "[Cfg|Plan] 12.345 [ms]".
            GProTraceMsg.Debug.Send(@" *FormVisuGrid::DoUpdateVisibleDP: [" + strTrace + @"] " + stopwatch.GetSplitTimeInMilliseconds().ToString("f3") + " [ms]");
        }

        // ---------------------------------------------------------------------------------------
        protected void DoUpdateVisibilityDependency()
        {
            // Rewrites only the Sichtbarkeit cell (index 7) of data-point rows from freshly read
            // rules. Callers use it after the rule dictionary changed, or after rows were added
            // without a dictionary.
            Stopwatch stopwatch = new Stopwatch();
            stopwatch.Start();
            try
            {
                this.SuspendLayout();

                // Does nothing when the project is missing. The finally block still resumes layout
                // and the time is still traced.
                Anlage objAnl = Daten.GetProjekt(m_strNameAnlage);
                if (objAnl != null)
                {
                    // Sichtbarkeitsabhängigkeiten einlesen
                    Dictionary<uint, SourceDpVisibilityDependency> dicVisibilityDependencies = GetDicVisibilityDependency(objAnl, KonfigurationsGuid);

                    foreach (ListViewItem itemVisuDP in listViewVisuDP.Items)
                    {
                        if (itemVisuDP != null)
                        {
                            ItemDpVisuGrid itemData = itemVisuDP.Tag as ItemDpVisuGrid;
                            if (itemData != null)
                            {
                                // Graphic and Kennlinie rows have no index 7 and are skipped
                                // deliberately by their empty cases.
                                switch (IdMgr.GetKennerFromID(itemData.ID))
                                {
                                    // Grafiken
                                    case IDKenner.GrafProEnumVisu:
                                        {
                                            break;
                                        }

                                    // Kennlinien
                                    case IDKenner.ObjectIDDefaultWin32Device:
                                    case IDKenner.GrafProKennlinie:
                                    case IDKenner.ObjectIDAnalogPrivateValue:
                                        {
                                            break;
                                        }

                                    // Datenpunkte
                                    default:
                                        {
                                            // Existence is checked with the same BACnet lookup the
                                            // row was built from.
                                            IXRIRIO.GrafPro.BACnet.IBACnet_Object bacnetObj = objAnl.FbCfg.DP(itemData.ID) as IXRIRIO.GrafPro.BACnet.IBACnet_Object;
                                            if (bacnetObj != null)
                                            {
                                                ListViewItem.ListViewSubItem klSubItem = null;

                                                // Sichtbarkeit
                                                klSubItem = itemVisuDP.SubItems[7];
                                                // When there is no rule for the object, or no
                                                // dictionary at all, the cell is cleared.
                                                if (klSubItem != null)
                                                    klSubItem.Text = (dicVisibilityDependencies != null && dicVisibilityDependencies.ContainsKey(bacnetObj.Object_Identifier)) ? "0x" + dicVisibilityDependencies[bacnetObj.Object_Identifier].ID.ToString("X8") : "";
                                            }
                                            else
                                            {
                                                // For a data point that no longer exists, the cell
                                                // is cleared and coloured LightSalmon.
                                                ListViewItem.ListViewSubItem klSubItem = null;

                                                // Sichtbarkeit
                                                klSubItem = itemVisuDP.SubItems[7];
                                                if (klSubItem != null)
                                                {
                                                    klSubItem.Text = "";
                                                    klSubItem.BackColor = Color.LightSalmon;
                                                }
                                            }
                                            break;
                                        }

                                }
                            }
                        }
                    }
                }
            }
            finally
            {
                this.ResumeLayout(true);
            }

            string strTrace = "";
            if (m_VisuData != null) strTrace = m_VisuData.NameKonfiguration + "|" + m_VisuData.NamePlan;
            GProTraceMsg.Debug.Send(@" *FormVisuGrid::DoUpdateVisibilityDependency: [" + strTrace + @"] " + stopwatch.GetSplitTimeInMilliseconds().ToString("f3") + " [ms]");

        }

        // ---------------------------------------------------------------------------------------
        protected string SerializeVisuData()
        {
            // Collects the Tag entries in the current display order, so the stored list mirrors
            // what the user sees after inserts, moves, sorts and drags.
            ArrayList liste = new ArrayList();
            foreach (ListViewItem item in listViewVisuDP.Items)
            {
                if (item != null)
                {
                    ItemDpVisuGrid vuegrid = item.Tag as ItemDpVisuGrid;
                    // Rows without an ItemDpVisuGrid Tag are left out, so they vanish from
                    // storage.
                    if (vuegrid != null) liste.Add(vuegrid);
                }
            }
            return (SerializeVisuData(liste));
        }
        public static string SerializeVisuData(ArrayList list)
        {
            // Encodes as SOAP, then Base64, then hex. The result is empty both for a null list and
            // for any serialization failure, and DeserializeVisuData reads an empty string back as
            // an empty list.
            string strSerializedListe = "";
            if (list != null)
            {
                try
                {
                    // Daten serialisieren
                    var format = new SoapFormatter();
                    MemoryStream stream = new MemoryStream();
                    // The whole ArrayList graph is serialized, so every element type has to be
                    // serializable for SoapFormatter.
                    format.Serialize(stream, list);
                    stream.Close();

                    // Base64 encoden
                    string strSerializedDatenBase64 = System.Convert.ToBase64String(stream.ToArray());

                    // Hex encoden (weil dirSPS Base64 anscheinend nicht 100% unterstützt)
                    strSerializedListe = IXRIRIO.E33_Utils.SFU.EncodeToHexString(strSerializedDatenBase64);
                }
                catch (System.Exception)
                {
                    // On failure the caller gets the same empty string it would get for a null
                    // list.
                    strSerializedListe = "";    // Fehler
                }
            }

            return (strSerializedListe);
        }

        // ---------------------------------------------------------------------------------------
        public static ArrayList DeserializeVisuData(string strSerializedListeDP)
        {
            // Reverses SerializeVisuData: hex to Base64 text, Base64 to bytes, SOAP to ArrayList.
            // Null input, bad encoding, or a payload that is not an ArrayList all end in the catch
            // and return null.
            try
            {
                ArrayList list = null;

                // An empty string skips decoding and yields a new empty list. A null string throws
                // here and is caught.
                if (strSerializedListeDP.Length > 0)
                {
                    // Hex decoden
                    string strSerializedDatenBase64 = IXRIRIO.E33_Utils.SFU.DecodeFromHexString(strSerializedListeDP);

                    // String-Daten in Bytes konvertieren
                    byte[] rawBinaryData = System.Convert.FromBase64String(strSerializedDatenBase64);

                    // Ein paar einfache Streamobjekte erstellen
                    MemoryStream st = new MemoryStream(rawBinaryData);

                    // Basic-Serializer erstellen
                    var formatter = new SoapFormatter();

                    // Daten-Deserialisieren
                    list = (ArrayList)formatter.Deserialize(st);
                }
                else list = new ArrayList();

                return (list);
            }
            catch (System.Exception)
            {
                return (null);
            }
        }

        // ---------------------------------------------------------------------------------------
        public static List<ItemDpVisuGrid> DeserializeVisuDataWithTypedList(string strSerializedListeDP)
        {
            // Never returns null. A decoding failure and an empty string both give an empty list,
            // and entries that ConvertTo cannot turn into ItemDpVisuGrid are dropped.
            List<ItemDpVisuGrid> list = new List<ItemDpVisuGrid>();
            ArrayList listVisuGrid = DeserializeVisuData(strSerializedListeDP);
            if (listVisuGrid != null)
            {
                foreach (Object itemVisuGrid in listVisuGrid)
                {
                    // Same conversion CreateMyGrid applies to each deserialized entry.
                    ItemDpVisuGrid itemDpVisuGrid = ItemDpVisuGrid.ConvertTo(itemVisuGrid, typeof(ItemDpVisuGrid)) as ItemDpVisuGrid;
                    if (itemDpVisuGrid != null)
                        list.Add(itemDpVisuGrid);
                }
            }
            return (list);
        }

        // ---------------------------------------------------------------------------------------
        protected Dictionary<uint, Object> CreateTabDPinList()
        {
            // The set of IDs already in the grid, stored as dictionary keys with null values. An
            // ID listed twice is added once. The insert drop-downs receive it when they open.
            Dictionary<uint, Object> tabIDs = new Dictionary<uint, Object>();
            foreach (ListViewItem item in listViewVisuDP.Items)
            {
                if (item != null && item.Tag != null && item.Tag is ItemDpVisuGrid)
                {
                    if (!tabIDs.ContainsKey(((ItemDpVisuGrid)item.Tag).ID)) tabIDs.Add(((ItemDpVisuGrid)item.Tag).ID, null);
                }
            }
            return (tabIDs);
        }

        // ---------------------------------------------------------------------------------------
        protected void DoEditDP(System.Windows.Forms.ListView.SelectedListViewItemCollection colDP)
        {
            // Acts only on a single selection. Graphics open the vector editor after a wait
            // message is registered. Kennlinie kinds do nothing here, because their menu uses
            // EditProperties_Click. Data points open Dlg_DpProp on the project object.
            if (colDP != null && colDP.Count == 1)
            {
                ItemDpVisuGrid itemDP = colDP[0].Tag as ItemDpVisuGrid;
                if (itemDP != null)
                {
                    IXRIRIO.GrafPro.DataBase.Anlage objAnl = Daten.GetProjekt(m_strNameAnlage);
                    if (objAnl != null)
                    {
                        // The same kind test as in CreateItemRow picks the editor.
                        switch (IdMgr.GetKennerFromID(itemDP.ID))
                        {
                            // Grafik
                            case IDKenner.GrafProEnumVisu:
                                {
                                    ((IAppFormFunc)Globals.AppForm).AddWaiter(1, "VecEditor_ImageLoaded", LangUtils.TranslateCond("$VEC_StartupEditor_WaitMessage"));
                                    ((IAppFormFunc)Globals.AppForm).EditXamlVecGraphic(objAnl.Name, m_VisuData.KonfigurationsGuid, m_VisuData.DatenBlattGuid, itemDP);
                                    break;
                                }
                            // Kennlinien
                            case IDKenner.ObjectIDDefaultWin32Device:
                            case IDKenner.GrafProKennlinie:
                            case IDKenner.ObjectIDAnalogPrivateValue:
                                {
                                    break;
                                }

                            // Datenpunkte
                            default:
                                {
                                    // A data point unknown to the configuration opens no dialog.
                                    IBACnet_Object objDP = objAnl.FbCfg.DP(itemDP.ID) as IBACnet_Object;
                                    if (objDP != null)
                                    {
                                        // This form is passed as both GoObjectInfo arguments, and
                                        // the object comes straight from the configuration.
                                        Dlg_DpProp dlg = new Dlg_DpProp(new GoObjectInfo(this, this), objDP, true);
                                        if (dlg.ShowDialog() == DialogResult.OK)
                                        {
                                            // On OK the dialog's WorkingCopy goes to
                                            // UpdateWithObject, which merges it into the project
                                            // object, raises RoleChanged and stores.
                                            UpdateWithObject(dlg.WorkingCopy);
                                        }
                                        // The dispose check runs for OK and Cancel alike.
                                        IXRIRIO.E33_Utils.Exception.Func.CHECK_DISPOSE(dlg, MethodBase.GetCurrentMethod());
                                    }
                                    break;
                                }
                        }
                    }
                }
            }
        }

        // ---------------------------------------------------------------------------------------
        private System.ComponentModel.IContainer components = null;

        // ---------------------------------------------------------------------------------------
        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // Designer components are disposed only on an explicit Dispose, not from a finalizer.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code
        // ---------------------------------------------------------------------------------------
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
            this.colSichtbarkeitsAbhaengigkeit = new System.Windows.Forms.ColumnHeader();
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
            this.colBeschreibungstext,
            this.colSichtbarkeitsAbhaengigkeit});
            this.listViewVisuDP.Dock = System.Windows.Forms.DockStyle.Fill;
            this.listViewVisuDP.FullRowSelect = true;
            this.listViewVisuDP.GridLines = true;
            this.listViewVisuDP.HideSelection = false;
            this.listViewVisuDP.LabelWrap = false;
            this.listViewVisuDP.Location = new System.Drawing.Point(0, 0);
            this.listViewVisuDP.Name = "listViewVisuDP";
            this.listViewVisuDP.ShowGroups = false;
            this.listViewVisuDP.Size = new System.Drawing.Size(1431, 350);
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
            // colSichtbarkeitsAbhaengigkeit
            // 
            this.colSichtbarkeitsAbhaengigkeit.Tag = "GrafPro.FormVisuGrid.SichtbarkeitsAbhaengigkeit";
            this.colSichtbarkeitsAbhaengigkeit.Text = "Sichtbarkeit-Regel";
            this.colSichtbarkeitsAbhaengigkeit.Width = 140;
            // 
            // FormVisuGrid
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(1431, 350);
            this.Controls.Add(this.listViewVisuDP);
            this.Name = "FormVisuGrid";
            this.Text = "FormVisuGrid";
            this.ResumeLayout(false);

        }
        #endregion

        /// <summary>
        /// The column headers are created in InitializeComponent, and their Tag holds the resource
        /// key the constructor translates.
        /// </summary>
        private System.Windows.Forms.ColumnHeader colID;
        private System.Windows.Forms.ColumnHeader colName;
        private System.Windows.Forms.ColumnHeader colKommentar;
        private System.Windows.Forms.ColumnHeader colHistData;
        private System.Windows.Forms.ColumnHeader colObserve;
        private System.Windows.Forms.ColumnHeader colBenutzerrolle;
        private System.Windows.Forms.ColumnHeader colBeschreibungstext;
        private System.Windows.Forms.ColumnHeader colSichtbarkeitsAbhaengigkeit;
        /// <summary>
        /// The reorderable grid. Its Reordered event and TabIDsUpdateDP are handled in
        /// listViewVisuDP_Reordered.
        /// </summary>
        private ListViewWithReordering listViewVisuDP;

        // ---------------------------------------------------------------------------------------
        private ToolStripMenuItem toolStripInsertParaEx = null;
        /// <summary>
        /// The insert menu items are built once in the constructor and reused by every context
        /// menu. Their Tag carries the selection the insert position comes from, or null to append.
        /// </summary>
        private ToolStripMenuItem toolStripInsertSigEx = null;
        private ToolStripMenuItem toolStripInsertSchedule = null;
        private ToolStripMenuItem toolStripInsertCalendar = null;
        private ToolStripMenuItem toolStripInsertKennlinie = null;
        private ToolStripMenuItem toolStripInsertGrafik = null;

        // ---------------------------------------------------------------------------------------
        private GpMessengerClient m_MailCli = null;
        /// <summary>
        /// The plugin host. MainForm is read through it and is null when no host was given.
        /// </summary>
        private ISaPluginMainForm m_iFPlugin = null;
        /// <summary>
        /// A random GUID per form instance. FrmAccessString prefixes it with "PTK:" to form the key
        /// passed to RemoveFrm on close.
        /// </summary>
        private string m_strGUID = "";
        /// <summary>
        /// Project name used for every Daten.GetProjekt lookup and to filter messenger
        /// notifications in DoUpdateVisibleDP.
        /// </summary>
        private string m_strNameAnlage = "";
        /// <summary>
        /// Set by SetVisuCfgData and returned by Ident.
        /// </summary>
        private string m_strIdent = "";       // IdentName der Konfiguration
        /// <summary>
        /// Holds the stored row list (VisuCfgValue) and the configuration and data-sheet GUIDs. Set
        /// by SetVisuCfgData.
        /// </summary>
        private PluginAnlageVisualization.ISvgVisuData m_VisuData = null;
        /// <summary>
        /// VisuCfgDataChanged reports a change while this is nonzero. RestoreDataInView resets it
        /// to 0.
        /// </summary>
        private uint m_uiChanges = 0;    // Wert abhängig von den gemachten Änderungen
        /// <summary>
        /// -1 means no column has been sorted yet, so the first header click always sorts
        /// ascending.
        /// </summary>
        private int m_iLastSortColumn = -1;
        /// <summary>
        /// Direction of the last header sort. Only listViewVisuDP_ColumnClick reads and toggles it.
        /// </summary>
        private SortOrder m_lSortOrder = SortOrder.None;

        // ---------------------------------------------------------------------------------------
        public FormVisuGrid(ISaPluginMainForm iFPlugin)
        {
            // Stored before InitializeComponent, so MainForm works as soon as the form exists.
            m_iFPlugin = iFPlugin;
            Guid guidId = Guid.NewGuid();
            // Each window gets its own GUID, so two grids of the same data sheet still have
            // different access strings.
            m_strGUID = guidId.ToString();

            // The designer builds the list view and its eight columns before the headers are
            // translated below.
            InitializeComponent();

            // Erlaubt das Anzeigen von ToolTips.
            listViewVisuDP.ShowItemToolTips = true;

            // Übersetzung der Spalten-Header
            foreach (ColumnHeader colHeader in listViewVisuDP.Columns)
            {
                // Headers carry a resource key in Tag, and their designer text is replaced with
                // its translation.
                if (colHeader.Tag != null && colHeader.Tag is string)
                    colHeader.Text = LangUtils.Translate((string)colHeader.Tag);
            }

            // Menu-Insert-Para
            // ------------------------------------------------------------------
            ToolStripDropDownContainer dp = null;
            // Each drop-down item owns a ToolStripDropDownContainer. Its selector calls the
            // matching insert handler when the user confirms a multi-selection, and the item's
            // DropDownOpening handler loads the candidate list.
            toolStripInsertParaEx = new ToolStripMenuItem();
            dp = new ToolStripDropDownContainer();
            // The delegate returns bool, so the insert handler reports whether rows were added.
            dp.Selector.DoActionMultiSelect += new OnActionMultiDpSelector(toolStripInsertParaEx_Insert);
            toolStripInsertParaEx.DropDown = dp;
            toolStripInsertParaEx.Name = "toolStripInsertParaEx";
            toolStripInsertParaEx.Text = LangUtils.Manager["GrafPro.ViewCmInsertPara"];
            // The candidate list is loaded when the drop-down opens, not here, so it reflects the
            // configuration at that moment.
            toolStripInsertParaEx.DropDownOpening += toolStripInsertParaEx_DropDownOpening;

            // Menu-Insert-Sig
            // ------------------------------------------------------------------
            toolStripInsertSigEx = new ToolStripMenuItem();
            dp = new ToolStripDropDownContainer();
            // Signals use their own insert handler but the same container setup as parameters.
            dp.Selector.DoActionMultiSelect += new OnActionMultiDpSelector(toolStripInsertSigEx_Insert);
            toolStripInsertSigEx.DropDown = dp;
            toolStripInsertSigEx.Name = "toolStripInsertSigEx";
            toolStripInsertSigEx.Text = LangUtils.Manager["GrafPro.ViewCmInsertSig"];
            toolStripInsertSigEx.DropDownOpening += toolStripInsertSigEx_DropDownOpening;
            // ------------------------------------------------------------------

            // Menu-Insert-Schedule
            // ------------------------------------------------------------------
            toolStripInsertSchedule = new ToolStripMenuItem();
            dp = new ToolStripDropDownContainer();
            // Schedules get the same container setup and their own insert handler.
            dp.Selector.DoActionMultiSelect += new OnActionMultiDpSelector(toolStripInsertSchedule_Insert);
            toolStripInsertSchedule.DropDown = dp;
            toolStripInsertSchedule.Name = "toolStripInsertSchedule";
            toolStripInsertSchedule.Text = LangUtils.Manager["GrafPro.ViewCmInsertSchedule"];
            toolStripInsertSchedule.DropDownOpening += toolStripInsertSchedule_DropDownOpening;
            // ------------------------------------------------------------------

            // Menu-Insert-Calendar
            // ------------------------------------------------------------------
            toolStripInsertCalendar = new ToolStripMenuItem();
            dp = new ToolStripDropDownContainer();
            // Calendars get the same container setup and their own insert handler.
            dp.Selector.DoActionMultiSelect += new OnActionMultiDpSelector(toolStripInsertCalendar_Insert);
            toolStripInsertCalendar.DropDown = dp;
            toolStripInsertCalendar.Name = "toolStripInsertCalendar";
            toolStripInsertCalendar.Text = LangUtils.Manager["GrafPro.ViewCmInsertCalendar"];
            toolStripInsertCalendar.DropDownOpening += toolStripInsertCalendar_DropDownOpening;
            // ------------------------------------------------------------------

            // Menu-Insert-Kennlinie
            // ------------------------------------------------------------------
            toolStripInsertKennlinie = new ToolStripMenuItem(LangUtils.Manager["GrafPro.ViewCmInsertKl"], ImageLib.GetInstanceImage("16_chart.png"));
            dp = new ToolStripDropDownContainer();
            dp.Selector.DoActionMultiSelect += new OnActionMultiDpSelector(toolStripInsertKennlinie_Insert);
            toolStripInsertKennlinie.DropDown = dp;
            toolStripInsertKennlinie.Name = "toolStripInsertKennlinie";
            toolStripInsertKennlinie.DropDownOpening += new System.EventHandler(toolStripInsertKennlinie_DropDownOpening);
            // ------------------------------------------------------------------

            // Menu-Insert-Grafik
            // ------------------------------------------------------------------
            toolStripInsertGrafik = new ToolStripMenuItem(LangUtils.Manager["GrafPro.ViewCmInsertGrafik"], ImageLib.GetInstanceImage("16_palette_add.png"), new EventHandler(toolStripInsertGrafik_Click));
            toolStripInsertGrafik.Name = "toolStripInsertGrafik";
            // ------------------------------------------------------------------

            listViewVisuDP.SmallImageList = new ImageList();

            // Reodering-Event consumen (ObjDashboard)
            listViewVisuDP.Reordered += listViewVisuDP_Reordered;
        }

        // ---------------------------------------------------------------------------------------
        public void Initialize()
        {
            // The messenger client is created only once, so repeated calls keep the same client.
            if (m_MailCli == null)
                m_MailCli = Globals.GrafProMessenger.CreateClient(this);
            // The handler is removed before it is added, so a second Initialize does not subscribe
            // it twice. Terminate removes it again.
            LangUtils.Manager.doUpdateLanguage -= new CLanguageResourceManagerEx.OnUpdateLanguage(UpdateLanguage);
            LangUtils.Manager.doUpdateLanguage += new CLanguageResourceManagerEx.OnUpdateLanguage(UpdateLanguage);
            // UpdateLanguage is empty, so this call has no effect yet.
            UpdateLanguage();
        }

        // ---------------------------------------------------------------------------------------
        public void Terminate()
        {
            // Can run more than once. The client is nulled after it is terminated, and removing a
            // handler that is not subscribed changes nothing.
            if (m_MailCli != null)
            {
                m_MailCli.Terminate();
                m_MailCli = null;
            }
            LangUtils.Manager.doUpdateLanguage -= new CLanguageResourceManagerEx.OnUpdateLanguage(UpdateLanguage);
        }

        // ---------------------------------------------------------------------------------------
        // ---------------------------------------------------------------------------------------
        // ISaFrmVisuView
        //
        public object IFrmView { get { return this; } }
        /// <summary>
        /// Entry point for loading a data sheet. It stores project name, ident and data, then
        /// rebuilds the grid.
        /// </summary>
        public void SetVisuCfgData(string strAnlage, string strIdent, object visuData)
        {
            m_strNameAnlage = strAnlage;
            m_strIdent = strIdent;
            // visuData has to implement ISvgVisuData. Otherwise m_VisuData becomes null and the
            // CHECK below is triggered with code 45000 and its message.
            m_VisuData = visuData as ISvgVisuData;
            IXRIRIO.E33_Utils.Exception.Func.CHECK((m_VisuData == null), 45000, "FormVisuKonfiguration::SetVisuCfgData(): visuData is null or invalid");
            // The grid is built straight from the new data. Any previous rows are cleared by
            // CreateMyGrid.
            CreateMyGrid();
        }
        /// <summary>
        /// Returns the data object itself, which the grid edits in place through VisuCfgValue.
        /// </summary>
        public object GetVisuCfgData() { return (m_VisuData); }
        /// <summary>
        /// True only while m_uiChanges is nonzero.
        /// </summary>
        public bool VisuCfgDataChanged() { return (m_uiChanges != 0); }
        public void UpdateFormAnlageVisu()
        {
            // The title is the project name. When data is loaded, it is followed by " / ", the
            // configuration name, " / " and the data sheet's full path from the hierarchy. For
            // project P and configuration C this gives "P / C / " plus that path.
            StringBuilder strbTitle = new StringBuilder();
            strbTitle.Append(m_strNameAnlage);
            if (m_VisuData != null)
            {
                strbTitle.Append(" / ");
                strbTitle.Append(m_VisuData.NameKonfiguration);                                              // Konfigurationsname
                strbTitle.Append(" / ");
                string strFullPath = TreeViewVisuPMHierarchie.VisuHierarchie.GetFullPath(Daten.GetProjekt(m_strNameAnlage), m_VisuData.KonfigurationsGuid, m_VisuData.DatenBlattGuid);
                strbTitle.Append(strFullPath);
            }
            this.Text = strbTitle.ToString();
            // The main form is told to pick up the new title.
            MainForm.MdiTitlePage(this);
        }
        public void RestoreDataInView()
        {
            // Does nothing before SetVisuCfgData. Otherwise it reloads after external changes: it
            // refreshes the data object, clears the change counter, rebuilds rows and title,
            // traces the time and forces a garbage collection.
            if (m_VisuData != null)
            {
                // Refresh runs first, so CreateMyGrid decodes the current stored list rather than
                // a stale one.
                m_VisuData.Refresh();
                m_uiChanges = 0;
                CalcTimeSpan time = new CalcTimeSpan();
                CreateMyGrid();
                UpdateFormAnlageVisu();
                GProTraceMsg.Debug.Send(time.TimeStr(0, "ObsaNor::FormVisuGrid(): RestoreDataInView: $t$ ms"));
                GC.Collect();
            }
        }
        /// <summary>
        /// Drops deleted IDs from the ID list stored under strSortListKenner and writes it back
        /// only if something was removed. It returns 1 for a change and 0 otherwise, so callers can
        /// add the results. Example: stored [5, 7, 9] with 7 deleted gives [5, 9]; counts 2 and 3
        /// differ, so the list is re-serialized and 1 is returned.
        /// </summary>
        public static int UpdateSortedList(string strSortListKenner, Ixririo_BACnetXmlAtt att, Dictionary<uint, Object> tabDelIDs)
        {
            // Deserializiere Liste
            string strSortedList = att.GetBACnetProp(strSortListKenner);
            // The list uses the format FormVisuDashboard reads and writes. This method only
            // filters it.
            List<uint> listIDs = FormVisuDashboard.DeserializeVisuData(strSortedList);

            // Ziel ist neue Liste für Überprüfung zu erstellen
            List<uint> newListIDs = new List<uint>();
            foreach (uint ID in listIDs)
            {
                // Every occurrence of a deleted ID is skipped, so an ID listed twice is removed
                // both times.
                if (tabDelIDs.ContainsKey(ID))
                {
                    // Gelöschte Objekte nicht aufnehmen
                }
                else newListIDs.Add(ID);
            }

            // Überprüfen ob Liste geändert wurde
            if (newListIDs.Count != listIDs.Count)
            {
                // Liste geändert, neu serializiere
                strSortedList = FormVisuDashboard.SerializeVisuData(newListIDs);
                // Only att changes here. The caller has to rebuild the property string for the
                // change to reach the configuration.
                att.SetBACnetProp(strSortedList, strSortListKenner);
                return (1);
            }
            else
            {
                return (0);
            }
        }
        /// <summary>
        /// Cleans both dashboard sort lists of a configuration of the given deleted IDs. It acts
        /// only for a null display ID, which DelDP_Click passes, or for the one fixed display ID
        /// TFCI_MoveClick also tests. Any other format deletion leaves the lists alone.
        /// </summary>
        public static bool UpdateSortDashboard(string strNameAnlage, string strKonfigurationsGuid, string strDisplayID, Dictionary<uint, Object> tabDelIDs)
        {
            bool bChanged = false;
            // Registrierte Dashboard-Graphen überprüfen und zur Not löschen
            Anlage objAnl = Daten.GetProjekt(strNameAnlage);
            // objAnl and the configuration entry are used without null checks inside this branch.
            if (strDisplayID == "BEA0415A-1B2A-4CB3-AB45-A184467BBC78" || strDisplayID == null)
            {
                // Registrierte Dashboard-Graphen überprüfen und zur Not löschen
                CSaGPItemVisuObjektEnum enumData = objAnl.VISUAL_ENUM.GetItemEnum(strKonfigurationsGuid);
                var att1 = new Ixririo_BACnetXmlAtt(enumData.Eigenschaften);
                int iCfgChanged = 0;
                // Both lists are always checked. The sum is nonzero if either one shrank.
                iCfgChanged += UpdateSortedList("SortDashboard", att1, tabDelIDs);
                iCfgChanged += UpdateSortedList("SortWEBboard", att1, tabDelIDs);
                // Eigenschaften is rewritten only when at least one list changed, so an unchanged
                // configuration keeps its string as it was.
                if (iCfgChanged > 0) enumData.Eigenschaften = att1.BuildPropertyString();
            }
            return (bChanged);
        }
        /// <summary>
        /// Removes the data kept for strDisplayID from the graphic's configured animations and
        /// multi-language texts. Each zipped JSON store is rewritten only when it held that ID.
        /// Returns true if either store changed.
        /// </summary>
        public static bool UpdateGrafikManagementData(CSaGPItemVisuObjektGrafik itemGraf, string strDisplayID)
        {
            // ------------------------------------------------------------
            // Multi-Display gelöschtes entfernen
            // ------------------------------------------------------------

            int cfgChanged = 0;
            // ------------------------
            // Animationen überprüfen
            // ------------------------
            ListConfiguredAnimation configAnimations = new ListConfiguredAnimation(itemGraf.VisuConfiguredDP);
            // Animations are keyed by display ID, so removing the key drops every animation of
            // that format.
            if (configAnimations.Data.ContainsKey(strDisplayID))
            {
                configAnimations.Data.Remove(strDisplayID);
                // The animation store is rewritten with GetZippedJsonString(true).
                itemGraf.VisuConfiguredDP = configAnimations.GetZippedJsonString(true);
                cfgChanged++;
            }

            // ------------------------
            // MultiLanguage überprüfen
            // ------------------------
            VecEditorMultiLanguage vecMultiLanguages = new VecEditorMultiLanguage(itemGraf.VisuMultiLang);
            if (vecMultiLanguages.Data.ContainsKey(strDisplayID))
            {
                vecMultiLanguages.Data.Remove(strDisplayID);
                // The multi-language store is rewritten with GetZippedJsonString().
                itemGraf.VisuMultiLang = vecMultiLanguages.GetZippedJsonString();
                cfgChanged++;
            }
            return (cfgChanged > 0);
        }
        /// <summary>
        /// Creates a new graphic with a fresh ID and copies the original's data into it under a
        /// unique name. Returns the new ID, or null when there is no ID manager, no original
        /// graphic or no new item.
        /// </summary>
        public static uint? CreateCopyGrafik(Anlage objAnl, uint uiIdOrigGrafik)
        {
            uint? uiNewId = null;
            ISaIdMgr idMgr = Globals.IdMgr as ISaIdMgr;
            if (idMgr != null)
            {
                var itemGraf = objAnl.VISUAL_ENUM.GetItemGrafik(uiIdOrigGrafik);
                if (itemGraf != null)
                {
                    // The new ID comes from the ID manager for the graphic kind, so it is not
                    // derived from the original's ID.
                    var itemGrafNew = objAnl.VISUAL_ENUM.CreateNewItemGrafik(idMgr.GetId(IDKenner.GrafProEnumVisu));
                    if (itemGrafNew != null)
                    {
                        // Eindeutigen Namen kreieren
                        string strUniqueName = "";
                        Dictionary<string, Object> tabUsed = objAnl.VISUAL_ENUM.GetAllGrafikName();
                        // Tries CPY1_, CPY2_ and so on up to CPY999_ in front of the original name
                        // and takes the first one not in use. With CPY1_Pump taken, the copy
                        // becomes CPY2_Pump. If all 999 are taken, the name stays empty.
                        for (int idxN = 1; idxN < 1000; idxN++)
                        {
                            string strNewName = "CPY" + idxN.ToString() + "_" + itemGraf.Name;
                            if (!tabUsed.ContainsKey(strNewName))
                            {
                                strUniqueName = strNewName;
                                break;
                            }
                        }
                        // CopyDataFrom receives the chosen name together with the original, after
                        // the new item already exists.
                        itemGrafNew.CopyDataFrom(strUniqueName, itemGraf);
                        uiNewId = itemGrafNew.ID;
                    }
                }
            }
            return (uiNewId);
        }

        // ---------------------------------------------------------------------------------------
        // ---------------------------------------------------------------------------------------
        // Property
        //
        private SaPluginInterface.IMainForm MainForm { get { return (m_iFPlugin != null) ? m_iFPlugin.MainForm : null; } }

        // ---------------------------------------------------------------------------------------
        private void UpdateLanguage()
        {
        }

        // ---------------------------------------------------------------------------------------
        // ---------------------------------------------------------------------------------------
        // IGrafProMessenger interface
        // Receiver notification
        //
        public uint ClientMessengerNotify(object source, SaPlugInEventArgs args, bool bUseInvokeRequired)
        {
            // When asked, and when called off the UI thread, the method re-enters itself through
            // Invoke with the same arguments. On the UI thread InvokeRequired is false, so the
            // switch runs there.
            if (bUseInvokeRequired && this.InvokeRequired)
                this.Invoke(new GpMessengerClient.MessengerNotifyDelegate(ClientMessengerNotify), source, args, bUseInvokeRequired);
            else
            {
                switch (args.Hint)
                {
                    case EventHint.VecVisuEditorChanged:
                        {
                            // Changes from the vector editor rebuild the whole grid from the
                            // stored list.
                            RestoreDataInView();
                            break;
                        }

                    case EventHint.SvgVisuEditorChanged:
                        {
                            RestoreDataInView();
                            break;
                        }

                    case EventHint.SelectedItemsChanged:
                        {
                            // Selection changes and docking events are received but cause no
                            // action.
                            break;
                        }

                    case EventHint.MainVisuDockingOpened:
                        {
                            break;
                        }

                    case EventHint.RoleChanged:
                    case EventHint.UpdateObjData:
                        {
                            // Role and object-data changes refresh rows in place. args.Name is the
                            // project filter and args.Daten the change table.
                            DoUpdateVisibleDP(args.Name, args.Daten);
                            break;
                        }

                    case EventHint.ContentChanged:
                        {
                            // Content changes also rebuild the whole grid.
                            RestoreDataInView();
                            break;
                        }
                }
            }
            // Returns 0 in every path, including after an Invoke.
            return (0);
        }
        // ---------------------------------------------------------------------------------------
        // Rechters-Klick-Context-Menü
        private void listViewVisuDP_MouseUp(object sender, MouseEventArgs e)
        {
            // A new context menu is built on each right click, chosen by what lies under the
            // pointer and how many rows are selected.
            ListViewItem item = null;

            if (e.Button == MouseButtons.Right)
            {
                // Neue Context-Menu-Strip
                ContextMenuStrip miMenu = new ContextMenuStrip();
                // Mono nimmt wiederverwendete Menüpunkte beim Einfügen nicht aus dem alten Menü heraus: das alte holt sie beim Layout zurück, im neuen bleiben sie leer und tot
                foreach (ToolStripItem tsi in new ToolStripItem[] { toolStripInsertParaEx, toolStripInsertSigEx, toolStripInsertCalendar, toolStripInsertKennlinie, toolStripInsertGrafik })
                    if (tsi.Owner != null) tsi.Owner.Items.Remove(tsi);

                // Menü-Punkt
                ToolStripMenuItem tmp = null;


                // Hit test at the pointer. A row with an ItemDpVisuGrid Tag leads to one of the
                // row menus; empty space leads to the plain insert menu.
                item = listViewVisuDP.GetItemAt(e.X, e.Y);
                if (item != null && item.Tag != null && item.Tag is ItemDpVisuGrid)
                {
                    ItemDpVisuGrid selItemDP = (ItemDpVisuGrid)item.Tag;
                    // colDP is the list view's live SelectedItems collection. It is stored in
                    // menu-item Tags, and the handlers read it again when an item is clicked.
                    System.Windows.Forms.ListView.SelectedListViewItemCollection colDP = listViewVisuDP.SelectedItems;
                    // Exactly one selected row gives the kind-specific menu. Several selected rows
                    // get the shared role and delete menu in the else branch.
                    if (selItemDP != null && colDP.Count == 1)
                    {
                        switch (IdMgr.GetKennerFromID(selItemDP.ID))
                        {
                            // Grafiken
                            case IDKenner.GrafProEnumVisu:
                                {
                                    // Grafik-ItemVisu holen
                                    CSaGPItemVisuObjektGrafik itemGraf = null;
                                    Anlage objAnl = Daten.GetProjekt(m_strNameAnlage);
                                    // itemGraf stays null when the project or the graphic is
                                    // missing. The menu is then built without graphic-specific
                                    // entries.
                                    if (objAnl != null) itemGraf = objAnl.VISUAL_ENUM.GetItemGrafik(selItemDP.ID);

                                    // Liste aller Format-Objekte
                                    List<SVGLibEditor.Display.Definition> listDefinitions1 = new List<Definition>();
                                    // listDefinitions1 collects the display formats that can still
                                    // be added: supported formats marked UsedAsNewContainer, with
                                    // a Medium, that the graphic does not have yet.
                                    foreach (SVGLibEditor.Display.Definition displayDefs in SVGLibEditor.Display.SupportedDisplay)
                                    {
                                        // Each definition is copied with translated format and
                                        // medium texts, so menu captions come out in the UI
                                        // language.
                                        SVGLibEditor.Display.Definition newDisplayDef = new SVGLibEditor.Display.Definition(displayDefs.ID,
                                                                                                                            LangUtils.TranslateCond(displayDefs.Format),
                                                                                                                            displayDefs.Size,
                                                                                                                            (displayDefs.Medium != null) ? new SVGLibEditor.Display.Definition.Browser(LangUtils.TranslateCond(displayDefs.Medium.Target), displayDefs.Medium.Size) : null,
                                                                                                                            displayDefs.UsedAsNewContainer
                                                                                                                           );
                                        if (newDisplayDef != null && newDisplayDef.UsedAsNewContainer)
                                        {
                                            if (itemGraf != null && itemGraf.VisuCfgExt != null)
                                            {
                                                var multiDisplayItem = itemGraf.VisuCfgExt.GetMultiDisplayFormatObjectGrafik(newDisplayDef.ID);
                                                if (multiDisplayItem == null)
                                                {
                                                    if (newDisplayDef.Medium != null)
                                                    {
                                                        listDefinitions1.Add(newDisplayDef);
                                                    }
                                                }
                                            }
                                            else
                                            {
                                                // Without VisuCfgExt, every supported format with a
                                                // Medium counts as missing and is offered.
                                                if (newDisplayDef.Medium != null)
                                                {
                                                    listDefinitions1.Add(newDisplayDef);
                                                }
                                            }
                                        }
                                    }

                                    // Liste aller bereits vorhandenen Format-Objekte
                                    List<SVGLibEditor.Display.Definition> listDefinitions2 = new List<Definition>();
                                    // listDefinitions2 collects the formats the graphic already
                                    // has, again limited to UsedAsNewContainer. They drive the
                                    // per-format edit and delete submenus.
                                    if (itemGraf != null && itemGraf.VisuCfgExt != null)
                                    {
                                        foreach (string displayId in itemGraf.VisuCfgExt.GetListMultiDisplayFormatObjectGrafik())
                                        {
                                            SVGLibEditor.Display.Definition DisplayDef = SVGLibEditor.Display.GetDisplayDefinition(displayId);
                                            if (DisplayDef != null && DisplayDef.UsedAsNewContainer)
                                            {
                                                // Medium is used without a null check here, unlike
                                                // the copy made for listDefinitions1.
                                                SVGLibEditor.Display.Definition displayDefs2 = new SVGLibEditor.Display.Definition(DisplayDef.ID,
                                                                                                                            LangUtils.TranslateCond(DisplayDef.Format),
                                                                                                                            DisplayDef.Size,
                                                                                                                            new SVGLibEditor.Display.Definition.Browser(LangUtils.TranslateCond(DisplayDef.Medium.Target), DisplayDef.Medium.Size),
                                                                                                                            DisplayDef.UsedAsNewContainer);
                                                listDefinitions2.Add(displayDefs2);
                                            }
                                        }
                                    }

                                    // With extra formats, Einstellungen becomes a submenu. Its
                                    // first entry edits the original graphic through EditDP_Click,
                                    // followed by one entry per format for SubEditDP_Click.
                                    if (listDefinitions2.Count > 0)
                                    {
                                        ToolStripMenuItem miGrafik = new ToolStripMenuItem();
                                        miGrafik.Text = LangUtils.Manager["GrafPro.BtnEinstellungen"];
                                        miGrafik.Image = ImageLib.GetInstanceImage("16_window_edit.png");
                                        // Editing entries are disabled while Globals.OnlineBetrieb
                                        // is true.
                                        miGrafik.Enabled = !Globals.OnlineBetrieb;

                                        // SubMenu (Editor[Selected], ...)
                                        ToolStripMenuItem miGrafikItem = new ToolStripMenuItem();
                                        miGrafikItem.Text = LangUtils.Manager["GrafPro.BtnEinstellungen_Original"];
                                        miGrafikItem.Tag = colDP;
                                        miGrafikItem.Click += new EventHandler(this.EditDP_Click);
                                        miGrafik.DropDownItems.Add(miGrafikItem);

                                        // SubMenu (Separator)
                                        miGrafik.DropDownItems.Add(new ToolStripSeparator());

                                        // SubMenu (Editor[Display]...)
                                        foreach (SVGLibEditor.Display.Definition dp in listDefinitions2)
                                        {
                                            miGrafikItem = new ToolStripMenuItem();
                                            miGrafikItem.Text = (dp != null) ? dp.ToString() : "-undef-";
                                            // SubEditDP_Click reads this Tag as [project name,
                                            // graphic, definition].
                                            miGrafikItem.Tag = new List<Object>() { m_strNameAnlage, itemGraf, dp };
                                            miGrafikItem.Click += new EventHandler(SubEditDP_Click);
                                            miGrafik.DropDownItems.Add(miGrafikItem);
                                        }

                                        miMenu.Items.Add(miGrafik);
                                    }
                                    else
                                    {
                                        // Without extra formats, a single Einstellungen entry
                                        // edits the original graphic.
                                        tmp = new ToolStripMenuItem(LangUtils.Manager["GrafPro.BtnEinstellungen"], ImageLib.GetInstanceImage("16_window_edit.png"), new EventHandler(this.EditDP_Click));
                                        tmp.Tag = colDP;
                                        tmp.Enabled = !Globals.OnlineBetrieb;
                                        miMenu.Items.Add(tmp);          // Einstellungen
                                    }

                                    if (itemGraf != null)
                                    {
                                        // The role combo needs the graphic itself, so it is shown
                                        // only when the graphic was found.
                                        tmp = new ToolStripMenuItem(LangUtils.Manager["GrafPro.FormVisuGrid.Benutzerrolle"], ImageLib.GetInstanceImage("16_id_card.png"));
                                        tmp.Enabled = !Globals.OnlineBetrieb;
                                        ToolStripComboBox miSub = new ToolStripComboBox();
                                        miSub.FlatStyle = FlatStyle.Standard;
                                        miSub.ComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
                                        miSub.IntegralHeight = false;
                                        // The handler is attached before SelectedItem is set to
                                        // the current role, so that assignment fires it.
                                        // miSub__SelectedIndexChanged then finds the role value
                                        // unchanged and does nothing.
                                        miSub.SelectedIndexChanged += new EventHandler(this.miSub__SelectedIndexChanged);
                                        // The Tag pairs the menu, which the handler closes, with
                                        // the graphic whose role is changed.
                                        miSub.Tag = new KeyValuePair<ContextMenuStrip, CSaGPItemVisuObjektGrafik>(miMenu, itemGraf);
                                        List<KeyValuePair<string, int>> roles = GrafProSecurityRoles.GetRoles;
                                        // Items hold translated role names in the order GetRoles
                                        // returns. The handler maps the chosen caption back by
                                        // comparing translations.
                                        foreach (KeyValuePair<string, int> kvp in roles)
                                            miSub.Items.Add(LangUtils.Manager[kvp.Key]);
                                        miSub.SelectedItem = LangUtils.Manager[itemGraf.SecurityRole.Key];
                                        tmp.DropDownItems.Add(miSub);
                                        miMenu.Items.Add(tmp);
                                    }

                                    miMenu.Items.Add(new ToolStripSeparator());

                                    // Einfügen neues Format
                                    // ------------------------------------------------------------------------------------------
                                    if (listDefinitions1.Count > 0)
                                    {
                                        ToolStripMenuItem miTemp = new ToolStripMenuItem();
                                        miTemp.Text = LangUtils.Manager["GrafPro.VisuGrid.MenuInsertNewGrafik"];
                                        miTemp.Image = ImageLib.GetInstanceImage("16_palette_add.png");
                                        miTemp.Enabled = !Globals.OnlineBetrieb;
                                        foreach (SVGLibEditor.Display.Definition dp in listDefinitions1)
                                        {
                                            tmp = new ToolStripMenuItem();
                                            tmp.Text = dp.ToString();
                                            // InsertGrafikFormat_Click reads this Tag as [project
                                            // name, graphic, definition, grid entry] and uses the
                                            // entry to refresh the row's tooltip.
                                            tmp.Tag = new List<Object>() { m_strNameAnlage, itemGraf, dp, selItemDP };
                                            tmp.Click += new EventHandler(InsertGrafikFormat_Click);
                                            miTemp.DropDownItems.Add(tmp);
                                        }
                                        miMenu.Items.Add(miTemp);
                                        miMenu.Items.Add(new ToolStripSeparator());
                                    }
                                    // ------------------------------------------------------------------------------------------

                                    // Neuen DP einfügen
                                    tmp = new ToolStripMenuItem(LangUtils.Manager["GrafPro.VisuGrid.MenuAddDP"], null);
                                    tmp.Tag = null;
                                    tmp.Enabled = !Globals.OnlineBetrieb;
                                    tmp.Image = ImageLib.GetInstanceImage("16_table_add.png");
                                    // The shared insert items get the selection as Tag. Their
                                    // DropDownOpening handlers copy it into the selector's MyTag,
                                    // and the insert handlers insert above the first selected row.
                                    toolStripInsertParaEx.Tag = colDP;
                                    tmp.DropDownItems.Add(toolStripInsertParaEx);
                                    toolStripInsertSigEx.Tag = colDP;
                                    tmp.DropDownItems.Add(toolStripInsertSigEx);
                                    toolStripInsertCalendar.Tag = colDP;
                                    tmp.DropDownItems.Add(toolStripInsertCalendar);
                                    miMenu.Items.Add(tmp);

                                    // The shared Kennlinie and graphic insert items are reused
                                    // across menus, with only Tag and Enabled updated each time.
                                    tmp = toolStripInsertKennlinie;
                                    tmp.Tag = colDP;                            // Kennlinien
                                    tmp.Enabled = !Globals.OnlineBetrieb;
                                    miMenu.Items.Add(tmp);
                                    tmp = toolStripInsertGrafik;
                                    tmp.Tag = colDP;                            // Grafik
                                    tmp.Enabled = !Globals.OnlineBetrieb;
                                    miMenu.Items.Add(tmp);
                                    miMenu.Items.Add(new ToolStripSeparator());

                                    if (colDP.Count == 1)
                                    {
                                        // Move Grafik
                                        tmp = new ToolStripMenuItem(LangUtils.Manager["GrafPro.VisuGrid.MenuMoveGrafik"]);
                                        tmp.Image = null;
                                        tmp.Enabled = !Globals.OnlineBetrieb;
                                        tmp.Tag = colDP;
                                        tmp.Click += new EventHandler(this.TFCI_MoveClick);
                                        miMenu.Items.Add(tmp);
                                        miMenu.Items.Add(new ToolStripSeparator());
                                    }

                                    // Delete-Grafik +Sub-Format
                                    if (listDefinitions2.Count > 0)
                                    {
                                        // With extra formats, Delete becomes a submenu. Its first
                                        // entry removes the graphic with all formats through
                                        // DelDP_Click; each further entry removes one format
                                        // through SubDelDP_Click.
                                        tmp = new ToolStripMenuItem(LangUtils.Manager["GrafPro.VisuGrid.MenuDelGrafik"], ImageLib.GetInstanceImage("16_palette_delete.png"));
                                        tmp.Enabled = !Globals.OnlineBetrieb;

                                        ToolStripMenuItem miGrafikItem = new ToolStripMenuItem(LangUtils.Manager["GrafPro.VisuGrid.MenuDelGrafik_ALL"], ImageLib.GetInstanceImage("16_palette_delete.png"), new EventHandler(DelDP_Click));
                                        miGrafikItem.Tag = colDP;
                                        miGrafikItem.Enabled = !Globals.OnlineBetrieb;
                                        tmp.DropDownItems.Add(miGrafikItem);

                                        // SubMenu (Separator)
                                        tmp.DropDownItems.Add(new ToolStripSeparator());

                                        // SubMenu (Editor[Display])...
                                        foreach (SVGLibEditor.Display.Definition dp in listDefinitions2)
                                        {
                                            miGrafikItem = new ToolStripMenuItem();
                                            miGrafikItem.Text = (dp != null) ? dp.ToString() : "-undef-";
                                            // SubDelDP_Click reads this Tag as [project name,
                                            // graphic, definition, grid entry].
                                            miGrafikItem.Tag = new List<Object>() { m_strNameAnlage, itemGraf, dp, selItemDP };
                                            miGrafikItem.Click += new EventHandler(SubDelDP_Click);
                                            tmp.DropDownItems.Add(miGrafikItem);
                                        }
                                        miMenu.Items.Add(tmp);
                                    }
                                    else
                                    {
                                        // Without extra formats, the only delete option removes
                                        // the whole graphic.
                                        tmp = new ToolStripMenuItem(LangUtils.Manager["GrafPro.VisuGrid.MenuDelGrafik"], ImageLib.GetInstanceImage("16_palette_delete.png"), new EventHandler(DelDP_Click));
                                        tmp.Tag = colDP;
                                        tmp.Enabled = !Globals.OnlineBetrieb;
                                        miMenu.Items.Add(tmp);
                                    }

                                    break;
                                }

                            // Kennlinien
                            case IDKenner.ObjectIDDefaultWin32Device:
                            case IDKenner.GrafProKennlinie:
                            case IDKenner.ObjectIDAnalogPrivateValue:
                                {
                                    object obj = null;
                                    Anlage objAnl = Daten.GetProjekt(m_strNameAnlage);
                                    if (objAnl != null) 
                                    {
                                        // The settings entry gets the project object itself as
                                        // Tag: the configuration's object if FbCfg.DP knows the
                                        // ID, otherwise the entry from the Kennlinie table.
                                        obj = objAnl.FbCfg.DP(selItemDP.ID);
                                        if (obj == null) obj = objAnl.FbCfg.Kennlinie[selItemDP.ID];
                                    }
                                    tmp = new ToolStripMenuItem(LangUtils.Manager["GrafPro.BtnEinstellungen"], ImageLib.GetInstanceImage("16_window_edit.png"), new EventHandler(this.EditProperties_Click));
                                    tmp.Tag = obj;
                                    // The entry is disabled when neither lookup found an object,
                                    // as well as in online mode.
                                    tmp.Enabled = (obj != null  && !Globals.OnlineBetrieb);
                                    miMenu.Items.Add(tmp);          // Einstellungen
                                    miMenu.Items.Add(new ToolStripSeparator());
                                    // ------------------------------------------
                                    // Neuen DP einfügen
                                    tmp = new ToolStripMenuItem(LangUtils.Manager["GrafPro.VisuGrid.MenuAddDP"], null);
                                    tmp.Tag = null;
                                    tmp.Enabled = !Globals.OnlineBetrieb;
                                    tmp.Image = ImageLib.GetInstanceImage("16_table_add.png");
                                    toolStripInsertParaEx.Tag = colDP;
                                    tmp.DropDownItems.Add(toolStripInsertParaEx);
                                    toolStripInsertSigEx.Tag = colDP;
                                    tmp.DropDownItems.Add(toolStripInsertSigEx);
                                    toolStripInsertCalendar.Tag = colDP;
                                    tmp.DropDownItems.Add(toolStripInsertCalendar);
                                    miMenu.Items.Add(tmp);
                                    tmp = toolStripInsertKennlinie;
                                    tmp.Tag = colDP;                            // Kennlinien
                                    tmp.Enabled = !Globals.OnlineBetrieb;
                                    miMenu.Items.Add(tmp);
                                    tmp = toolStripInsertGrafik;
                                    tmp.Tag = colDP;                            // Grafik
                                    tmp.Enabled = !Globals.OnlineBetrieb;
                                    miMenu.Items.Add(tmp);
                                    miMenu.Items.Add(new ToolStripSeparator());
                                    // ------------------------------------------
                                    // Delete-DP
                                    if (IdMgr.GetKennerFromID(selItemDP.ID) == IDKenner.GrafProKennlinie)
                                    {
                                        tmp = new ToolStripMenuItem(LangUtils.Manager["GrafPro.VisuGrid.MenuDelKennlinie"], ImageLib.GetInstanceImage("16_chart_delete.png"), new EventHandler(DelDP_Click));
                                        tmp.Tag = colDP;
                                        tmp.Enabled = !Globals.OnlineBetrieb;
                                        miMenu.Items.Add(tmp);
                                    }
                                    else
                                    {
                                        tmp = new ToolStripMenuItem(LangUtils.Manager["GrafPro.VisuGrid.MenuDelDP"], ImageLib.GetInstanceImage("16_table_delete.png"), new EventHandler(DelDP_Click));
                                        tmp.Tag = colDP;
                                        tmp.Enabled = !Globals.OnlineBetrieb;
                                        miMenu.Items.Add(tmp);

                                    }
                                    break;
                                }

                            // Datenpunkte
                            default:
                                {
                                    IXRIRIO.GrafPro.BACnet.IBACnet_Object refBACnetObj = null;
                                    Anlage objAnl = Daten.GetProjekt(m_strNameAnlage);
                                    // refBACnetObj only decides whether the object-dependent
                                    // entries are enabled. The handlers look the object up again
                                    // themselves.
                                    if (objAnl != null) refBACnetObj = objAnl.FbCfg.DP(selItemDP.ID) as IXRIRIO.GrafPro.BACnet.IBACnet_Object;
                                    tmp = new ToolStripMenuItem(LangUtils.Manager["GrafPro.BtnEinstellungen"], ImageLib.GetInstanceImage("16_window_edit.png"), new System.EventHandler(EditDP_Click));
                                    tmp.Tag = colDP;
                                    tmp.Enabled = (refBACnetObj != null && !Globals.OnlineBetrieb);
                                    miMenu.Items.Add(tmp);
                                    // The visibility-rule editor, like the settings entry, needs
                                    // an existing BACnet object.
                                    tmp = new ToolStripMenuItem(LangUtils.Manager["GrafPro.BtnEditRuleVisibilityPV"], ImageLib.GetInstanceImage("16_window_edit.png"), new System.EventHandler(EditVisibilityDP_Click));
                                    tmp.Tag = colDP;
                                    tmp.Enabled = (refBACnetObj != null && !Globals.OnlineBetrieb);
                                    miMenu.Items.Add(tmp);
                                    miMenu.Items.Add(new ToolStripSeparator());
                                    // ------------------------------------------
                                    // Neuen DP einfügen
                                    tmp = new ToolStripMenuItem(LangUtils.Manager["GrafPro.VisuGrid.MenuAddDP"], null);
                                    tmp.Tag = null;
                                    tmp.Enabled = !Globals.OnlineBetrieb;
                                    tmp.Image = ImageLib.GetInstanceImage("16_table_add.png");
                                    toolStripInsertParaEx.Tag = colDP;
                                    tmp.DropDownItems.Add(toolStripInsertParaEx);
                                    toolStripInsertSigEx.Tag = colDP;
                                    tmp.DropDownItems.Add(toolStripInsertSigEx);
                                    toolStripInsertCalendar.Tag = colDP;
                                    tmp.DropDownItems.Add(toolStripInsertCalendar);
                                    miMenu.Items.Add(tmp);
                                    tmp = toolStripInsertKennlinie;
                                    tmp.Tag = colDP;                            // Kennlinien
                                    tmp.Enabled = !Globals.OnlineBetrieb;
                                    miMenu.Items.Add(tmp);
                                    tmp = toolStripInsertGrafik;
                                    tmp.Tag = colDP;                            // Grafik
                                    tmp.Enabled = !Globals.OnlineBetrieb;
                                    miMenu.Items.Add(tmp);
                                    miMenu.Items.Add(new ToolStripSeparator());
                                    // ------------------------------------------
                                    // Delete-DP
                                    tmp = new ToolStripMenuItem(LangUtils.Manager["GrafPro.VisuGrid.MenuDelDP"], ImageLib.GetInstanceImage("16_table_delete.png"), new System.EventHandler(DelDP_Click));
                                    tmp.Tag = colDP;
                                    tmp.Enabled = !Globals.OnlineBetrieb;
                                    miMenu.Items.Add(tmp);
                                    miMenu.Items.Add(new ToolStripSeparator());
                                    tmp = new ToolStripMenuItem(LangUtils.Manager["GrafPro.VisuGrid.MenuNavToDP"], ImageLib.GetInstanceImage("16_find.png"), new EventHandler(NavToDP_Click));
                                    tmp.Tag = colDP;
                                    // Navigation is enabled for any existing object, also while
                                    // Globals.OnlineBetrieb is true.
                                    tmp.Enabled = (refBACnetObj != null);
                                    miMenu.Items.Add(tmp);
                                    break;
                                }
                        }
                    }
                    else
                    {
                        // Multi-selection menu: a role combo for all selected rows, plus delete.
                        tmp = new ToolStripMenuItem(LangUtils.Manager["GrafPro.FormVisuGrid.Benutzerrolle"], ImageLib.GetInstanceImage("16_id_card.png"));
                        tmp.Enabled = !Globals.OnlineBetrieb;
                        ToolStripComboBox miSub = new ToolStripComboBox();
                        miSub.FlatStyle = FlatStyle.Standard;
                        miSub.ComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
                        miSub.IntegralHeight = false;
                        List<KeyValuePair<string, int>> roles = GrafProSecurityRoles.GetRoles;
                        foreach (KeyValuePair<string, int> kvp in roles)
                            miSub.Items.Add(LangUtils.Manager[kvp.Key]);
                        // Here SelectedItem is set to null before the handler is attached, so
                        // building the menu does not fire it.
                        miSub.SelectedItem = null;
                        miSub.SelectedIndexChanged += new EventHandler(this.miSub__SelectedCollectionChanged);
                        // The Tag pairs the menu with the live selection, and the handler copies
                        // that selection before changing roles.
                        miSub.Tag = new KeyValuePair<ContextMenuStrip, System.Windows.Forms.ListView.SelectedListViewItemCollection>(miMenu, colDP);
                        tmp.DropDownItems.Add(miSub);
                        miMenu.Items.Add(tmp);

                        miMenu.Items.Add(new ToolStripSeparator());
                        // The delete entry gets the whole selection, so DelDP_Click removes every
                        // selected row.
                        tmp = new ToolStripMenuItem(LangUtils.Manager["GrafPro.VisuGrid.MenuDelDP"], ImageLib.GetInstanceImage("16_table_delete.png"), new EventHandler(DelDP_Click));
                        tmp.Tag = colDP;
                        tmp.Enabled = !Globals.OnlineBetrieb;
                        miMenu.Items.Add(tmp);
                    }

                }
                else
                {
                    // Outside any row the insert items get a null Tag, so the handlers append new
                    // rows at the end.
                    tmp = new ToolStripMenuItem(LangUtils.Manager["GrafPro.VisuGrid.MenuAddDP"], null);
                    tmp.Tag = null;
                    tmp.Enabled = !Globals.OnlineBetrieb;
                    tmp.Image = ImageLib.GetInstanceImage("16_table_add.png");
                    toolStripInsertParaEx.Tag = null;
                    tmp.DropDownItems.Add(toolStripInsertParaEx);
                    toolStripInsertSigEx.Tag = null;
                    tmp.DropDownItems.Add(toolStripInsertSigEx);
                    toolStripInsertCalendar.Tag = null;
                    tmp.DropDownItems.Add(toolStripInsertCalendar);
                    miMenu.Items.Add(tmp);

                    tmp = toolStripInsertKennlinie;
                    tmp.Tag = null;                            // Kennlinien
                    tmp.Enabled = !Globals.OnlineBetrieb;
                    miMenu.Items.Add(tmp);
                    tmp = toolStripInsertGrafik;
                    tmp.Tag = null;                            // Grafik
                    tmp.Enabled = !Globals.OnlineBetrieb;
                    miMenu.Items.Add(tmp);
                }
                // Anzeigen
                if (miMenu != null) miMenu.Show(this.PointToScreen(new System.Drawing.Point(e.X + 2, e.Y + 2)));
            }

            // Runs for every mouse button. Releasing over empty space clears the focused state of
            // all rows.
            item = listViewVisuDP.GetItemAt(e.X, e.Y);
            if (!(item != null && item.Tag != null && item.Tag is ItemDpVisuGrid))
            {
                foreach (ListViewItem unfocusItem in listViewVisuDP.Items) unfocusItem.Focused = false;
            }
        }
        // ---------------------------------------------------------------------------------------
        // Doppelklick bearbeitet die Zeile
        private void listViewVisuDP_MouseDoubleClick(object sender, MouseEventArgs e)
        {
            // A double click edits the selected row only while Globals.OnlineBetrieb is false.
            if (!Globals.OnlineBetrieb)
                DoEditDP(listViewVisuDP.SelectedItems);
        }

        // ---------------------------------------------------------------------------------------
        private void miSub__SelectedIndexChanged(object sender, EventArgs e)
        {
            // Maps the chosen caption back to a role by comparing it with each translated role
            // name; the first match wins. Only a real change is applied: the graphic gets the
            // role, RoleChanged carries {(int)graphic ID: role}, the menu closes and the project
            // is stored.
            ToolStripComboBox miSub = sender as ToolStripComboBox;
            if (miSub != null && miSub.Tag != null)
            {
                KeyValuePair<ContextMenuStrip, CSaGPItemVisuObjektGrafik> dictData = (KeyValuePair<ContextMenuStrip, CSaGPItemVisuObjektGrafik>)miSub.Tag;
                string sel = (string)miSub.SelectedItem;
                List<KeyValuePair<string, int>> roles = GrafProSecurityRoles.GetRoles;
                foreach (KeyValuePair<string, int> kvp in roles)
                {
                    string role = LangUtils.Manager[kvp.Key];
                    if (sel == role)
                    {
                        // Choosing the role the graphic already has does nothing. This also
                        // absorbs the event fired while the menu is being built.
                        if (dictData.Value.SecurityRole.Value != kvp.Value)
                        {
                            dictData.Value.SecurityRole = kvp;
                            Hashtable tab = new Hashtable();
                            // The KeyValuePair value is what DoUpdateVisibleDP recognises as a
                            // role-only update of a graphic row.
                            tab.Add((int)dictData.Value.ID, kvp);
                            Globals.GrafProMessenger.RaiseSyncNotify(this, new SaPlugInEventArgs(EventHint.RoleChanged, m_strNameAnlage, 0, tab));
                            // The menu is closed before storing, and the method returns after the
                            // first matching role.
                            dictData.Key.Close();
                            Daten.CurrentProjekt.store("FormVisuGrafik_UserRoleChanged");
                            return;
                        }
                    }
                }
            }
        }
        // ---------------------------------------------------------------------------------------
        private void miSub__SelectedCollectionChanged(object sender, EventArgs e)
        {
            // Applies the chosen role to every selected row whose object can be found. BACnet
            // objects and Kennlinie entries get it through their role property; otherwise the
            // graphic with that ID gets it.
            ToolStripComboBox miSub = sender as ToolStripComboBox;
            if (miSub != null && miSub.Tag != null)
            {
                Anlage objAnl = Daten.GetProjekt(m_strNameAnlage);
                if (objAnl != null)
                {
                    KeyValuePair<ContextMenuStrip, System.Windows.Forms.ListView.SelectedListViewItemCollection> dictData = (KeyValuePair<ContextMenuStrip, System.Windows.Forms.ListView.SelectedListViewItemCollection>)miSub.Tag;
                    string sel = (string)miSub.SelectedItem;
                    List<KeyValuePair<string, int>> roles = GrafProSecurityRoles.GetRoles;
                    foreach (KeyValuePair<string, int> kvp in roles)
                    {
                        string role = LangUtils.Manager[kvp.Key];
                        if (sel == role)
                        {
                            // Alle markierten Elemente aktualisieren
                            Hashtable tab = new Hashtable();
                            // The selection is copied to an ArrayList before the loop, so the
                            // iteration works on the rows selected when the role was picked.
                            System.Collections.ArrayList tabSel = new System.Collections.ArrayList(dictData.Value);
                            foreach (ListViewItem item in tabSel)
                            {
                                if (item != null && item.Tag != null && item.Tag is ItemDpVisuGrid)
                                {
                                    object obj = objAnl.FbCfg.DP(((ItemDpVisuGrid)item.Tag).ID);
                                    // The Kennlinie table is tried only for GrafProKennlinie IDs
                                    // that FbCfg.DP does not know.
                                    if (obj == null && IdMgr.GetKennerFromID(((ItemDpVisuGrid)item.Tag).ID) == IDKenner.GrafProKennlinie) obj = objAnl.FbCfg.Kennlinie[((ItemDpVisuGrid)item.Tag).ID];
                                    if (obj != null)
                                    {
                                        // A found object of any other type gets no role and does
                                        // not enter the table.
                                        if (obj is IXRIRIO.GrafPro.BACnet.IBACnet_Object)
                                        {
                                            ((IRoleDP)obj).SecurityRole = kvp;
                                            tab.Add((int)((ItemDpVisuGrid)item.Tag).ID, kvp);
                                        }
                                        else if (obj is CSaGProItemKennlinie)
                                        {
                                            ((CSaGProItemKennlinie)obj).SecurityRole = kvp;
                                            tab.Add((int)((ItemDpVisuGrid)item.Tag).ID, kvp);
                                        }
                                    }
                                    else
                                    {
                                        // Ist ein Grafikobjekt
                                        CSaGPItemVisuObjektGrafik itemGraf = objAnl.VISUAL_ENUM.GetItemGrafik(((ItemDpVisuGrid)item.Tag).ID);
                                        if (itemGraf != null)
                                        {
                                            itemGraf.SecurityRole = kvp;
                                            tab.Add((int)((ItemDpVisuGrid)item.Tag).ID, kvp);
                                        }
                                    }
                                }
                            }
                            // UpdateObjData is raised with the ID-to-role table, the menu closed
                            // and the project stored only when at least one object changed.
                            if (tab.Count > 0)
                            {
                                Globals.GrafProMessenger.RaiseSyncNotify(this, new SaPlugInEventArgs(EventHint.UpdateObjData, m_strNameAnlage, 0, tab));
                                dictData.Key.Close();
                                Daten.CurrentProjekt.store("FormVisuGrafik_UserRoleChanged");
                            }
                        }
                    }
                }
            }
        }

        // ---------------------------------------------------------------------------------------
        // MenuItem-Click-Events
        //
        // Bearbeiten-->Eigenschaften
        public void EditProperties_Click(object sender, EventArgs e)
        {
            // Tag is the project object set in the Kennlinie-kind menu. The dialog is titled with
            // the translated object kind, and nothing happens for a null Tag or another type.
            ToolStripMenuItem miItem = sender as ToolStripMenuItem;
            if (miItem != null)
            {
                Object tag = miItem.Tag;
                if (tag != null)
                {
                    if (tag is CSaGProItemKennlinie)
                    {
                        CSaGProItemKennlinie kl = (CSaGProItemKennlinie)tag;
                        // For a Kennlinie, name, comment, text and role are handed to
                        // Dlg_GeneralValue.
                        Dlg_GeneralValue dlg = new Dlg_GeneralValue(kl.ID, LangUtils.Translate("$IXRIRIO_KENNLINIE"), kl.Name, kl.Kommentar, kl.Text, kl.SecurityRole);
                        if (dlg.ShowDialog() == DialogResult.OK)
                        {
                            // On OK comment, text and role are written back, and UpdateWithObject
                            // announces the change and stores the project.
                            kl.Kommentar = dlg.EditedData.Kommentar;
                            kl.Text = dlg.EditedData.Text;
                            kl.SecurityRole = dlg.EditedData.SecurityRole;
                            UpdateWithObject(kl);
                        }
                    }
                    else if (tag is IBACnet_Object)
                    {
                        IBACnet_Object objBACnet = (IBACnet_Object)tag;
                        // For a BACnet object, its description is passed both as comment and as
                        // text.
                        Dlg_GeneralValue dlg = new Dlg_GeneralValue(objBACnet.Object_Identifier, LangUtils.Translate("$" + XML_BACnet.ObjectTypeToString(objBACnet.Object_Type)), objBACnet.Object_Name, objBACnet.Object_Description, objBACnet.Object_Description, ((IRoleDP)objBACnet).SecurityRole);
                        if (dlg.ShowDialog() == DialogResult.OK)
                        {
                            // On OK only description and role are taken over, and UpdateWithObject
                            // then dispatches on the object's concrete type.
                            objBACnet.Object_Description = dlg.EditedData.Kommentar;
                            ((IRoleDP)objBACnet).SecurityRole = dlg.EditedData.SecurityRole;
                            UpdateWithObject(objBACnet);
                        }
                    }
                }
            }
        }
        // ---------------------------------------------------------------------------------------
        // Bearbeiten-->Einstellungen
        public void EditDP_Click(object sender, EventArgs e)
        {
            ToolStripMenuItem miItem = sender as ToolStripMenuItem;
            // Shared by the single-row menus. The Tag is the selection, and DoEditDP ignores it
            // unless exactly one row is selected.
            if (miItem != null) DoEditDP(miItem.Tag as System.Windows.Forms.ListView.SelectedListViewItemCollection);
        }
        // ---------------------------------------------------------------------------------------
        public void SubEditDP_Click(object sender, EventArgs e)
        {
            ToolStripMenuItem miItem = sender as ToolStripMenuItem;

            // Tag is [project name, graphic, display definition]. A shorter list or wrong types
            // leave the fields null, and nothing happens.
            if (miItem != null && miItem.Tag != null && miItem.Tag is List<Object>)
            {
                string strNameAnlage = null;
                CSaGPItemVisuObjektGrafik itemGraf = null;
                Definition dp = null;
                if (((List<Object>)miItem.Tag).Count >= 3)
                {
                    strNameAnlage = ((List<Object>)miItem.Tag)[0] as string;
                    itemGraf = ((List<Object>)miItem.Tag)[1] as CSaGPItemVisuObjektGrafik;
                    dp = ((List<Object>)miItem.Tag)[2] as Definition;
                }

                if (strNameAnlage != null && itemGraf != null && dp != null)
                {
                    // The format entry is looked up by the definition's ID. A format removed
                    // meanwhile yields null and opens nothing.
                    ManageMultiDisplayFormatObjectGrafik.ItemMultiDisplayFormatObjectGrafik ming = itemGraf.VisuCfgExt.GetMultiDisplayFormatObjectGrafik(dp.ID);
                    if (ming != null)
                    {
                        ((IAppFormFunc)Globals.AppForm).AddWaiter(1, "VecEditor_ImageLoaded", LangUtils.TranslateCond("$VEC_StartupEditor_WaitMessage"));
                        ((IAppFormFunc)Globals.AppForm).EditXamlVecGraphic(strNameAnlage, itemGraf.ID, ming);
                    }
                }
            }
        }

        // ---------------------------------------------------------------------------------------
        public void EditVisibilityDP_Click(object sender, EventArgs e)
        {
            ToolStripMenuItem miItem = sender as ToolStripMenuItem;
            // Edits the visibility rule of one data-point row. The dialog gets a copy of the
            // existing rule, or null when there is none, so the stored dictionary changes only
            // after OK.
            if (miItem != null && miItem.Tag != null && miItem.Tag is System.Windows.Forms.ListView.SelectedListViewItemCollection)
            {
                System.Windows.Forms.ListView.SelectedListViewItemCollection colDP = (System.Windows.Forms.ListView.SelectedListViewItemCollection)miItem.Tag;
                if (colDP != null && colDP.Count == 1)
                {
                    ListViewItem item = colDP[0];
                    if (item != null && item.Tag != null && item.Tag is ItemDpVisuGrid)
                    {
                        ItemDpVisuGrid itemDP = (ItemDpVisuGrid)item.Tag;
                        Anlage objAnl = Daten.GetProjekt(m_strNameAnlage);
                        if (objAnl != null)
                        {
                            // The rules are read fresh from the configuration, not from any state
                            // held by the grid.
                            Dictionary<uint, SourceDpVisibilityDependency> dicVisibilityDependencies = GetDicVisibilityDependency(objAnl, KonfigurationsGuid);
                            SourceDpVisibilityDependency objVisibilityDependency = null;
                            if (dicVisibilityDependencies != null && dicVisibilityDependencies.ContainsKey(itemDP.ID))
                                objVisibilityDependency = new SourceDpVisibilityDependency(dicVisibilityDependencies[itemDP.ID]);

                            // The row's displayed name is passed to the dialog together with the
                            // project.
                            DlgEditVisiDependency dlg = new DlgEditVisiDependency(objVisibilityDependency, item.Text, objAnl);
                            if (dlg.ShowDialog() == DialogResult.OK)
                            {
                                // OK with a rule creates the dictionary if needed, adds an entry
                                // built from null for a new ID and copies the dialog's rule into
                                // it.
                                if (dicVisibilityDependencies == null && dlg.VisiDependency != null) dicVisibilityDependencies = new Dictionary<uint, SourceDpVisibilityDependency>();
                                if (dlg.VisiDependency != null)
                                {
                                    if (!dicVisibilityDependencies.ContainsKey(itemDP.ID)) dicVisibilityDependencies.Add(itemDP.ID, new SourceDpVisibilityDependency(null));
                                    dicVisibilityDependencies[itemDP.ID].Set(dlg.VisiDependency);
                                }
                                else
                                {
                                    // OK without a rule removes this ID's entry.
                                    if (dicVisibilityDependencies != null && dicVisibilityDependencies.ContainsKey(itemDP.ID)) dicVisibilityDependencies.Remove(itemDP.ID);
                                }
                                // The dictionary is written back unless it never existed. The
                                // Sichtbarkeit column is then refreshed for all data-point rows.
                                if (dicVisibilityDependencies != null) SetDicVisibilityDependency(objAnl, KonfigurationsGuid, dicVisibilityDependencies);
                                DoUpdateVisibilityDependency();
                            }
                        }
                    }
                }
            }
        }

        // ---------------------------------------------------------------------------------------
        // Bearbeiten-->Löschen
        public void DelDP_Click(object sender, EventArgs e)
        {
            // Deletes the selected rows. Graphics need a confirmation and, once removed, are also
            // deleted from the project together with their dashboard sort entries. Data points and
            // Kennlinie entries are only removed from this grid.
            ToolStripMenuItem miItem = sender as ToolStripMenuItem;
            if (miItem != null)
            {
                System.Windows.Forms.ListView.SelectedListViewItemCollection colDP = miItem.Tag as System.Windows.Forms.ListView.SelectedListViewItemCollection;
                List<ItemDpVisuGrid> listGrafik = new List<ItemDpVisuGrid>();
                int iCounter = 0;   // für die Abfrage verwendet
                int iChanges = 0;   // für die Auswertung der Änderungen verwendet
                // The selection is copied first, because removing rows from the list view also
                // removes them from the live SelectedItems collection.
                ArrayList liste = new System.Collections.ArrayList(colDP);
                foreach (ListViewItem item in liste)
                {
                    if (item != null)
                    {
                        IDKenner ik = IdMgr.GetKennerFromID(((ItemDpVisuGrid)item.Tag).ID);
                        // Only graphics are counted, because only they trigger the question.
                        if (ik == IDKenner.GrafProEnumVisu) iCounter++;
                    }
                }
                // Without graphics in the selection no question is asked. The message is singular
                // for one selected row and plural otherwise.
                if (iCounter > 0)
                {
                    // Soll wirklich gelöscht werden?
                    string message = (liste.Count == 1) ? "TreeViewVisuPM.MsgBoxKonfigLoeschenGrafik" : "TreeViewVisuPM.MsgBoxKonfigLoeschenSelObj";
                    if (MessageBoxEx.Show(LangUtils.Manager[message],
                                          LangUtils.Manager["GrafPro.FullTitle"],
                                          MessageBoxButtons.YesNo,
                                          MessageBoxIcon.Question,
                                          MessageBoxDefaultButton.Button1) == DialogResult.No) return;
                }
                foreach (ListViewItem item in liste)
                {
                    if (item != null)
                    {
                        if (item.Tag != null && item.Tag is ItemDpVisuGrid)
                        {
                            IDKenner ik = IdMgr.GetKennerFromID(((ItemDpVisuGrid)item.Tag).ID);
                            if (ik == IDKenner.GrafProEnumVisu)
                            {
                                // A graphic that is open in the editor stays in the grid and in
                                // the project. The user is told, and the loop goes on with the
                                // next row.
                                if (!((IAppFormFunc)Globals.AppForm).CanDeleteXamlVecGraphic(((ItemDpVisuGrid)item.Tag).ID))
                                {
                                    System.Windows.Forms.MessageBox.Show(LangUtils.Translate("GrafPro.FormVisuGrid.DpWirdEditiert"),
                                                                         LangUtils.Translate("GrafPro.FullTitle"),
                                                                         MessageBoxButtons.OK,
                                                                         MessageBoxIcon.Asterisk);
                                    continue;
                                }
                            }
                            // Every removed row with an entry is collected, but later only graphic
                            // IDs are deleted from the project.
                            listGrafik.Add((ItemDpVisuGrid)item.Tag);
                        }
                        listViewVisuDP.Items.Remove(item);
                        iChanges++;
                    }
                }
                // Nothing is saved when every row was skipped.
                if (iChanges > 0)
                {
                    // Focus auf andere Zeile setzen
                    foreach (ListViewItem item in listViewVisuDP.Items) item.Focused = false;

                    // Liste serialisieren
                    string serializedListe = this.SerializeVisuData();

                    // Liste im DOM aktualisieren
                    m_VisuData.VisuCfgValue = serializedListe;

                    // Überwachungsauftrag aktualisieren
                    Anlage objAnl = Daten.GetProjekt(m_strNameAnlage);
                    if (objAnl != null)
                    {
                        Dictionary<uint, Object> tabDelIDs = new Dictionary<uint, Object>();
                        foreach (ItemDpVisuGrid itemGrafik in listGrafik)
                        {
                            IDKenner ik = IdMgr.GetKennerFromID(itemGrafik.ID);
                            if (ik == IDKenner.GrafProEnumVisu)
                            {
                                // Only graphics are deleted from the project's VISUAL_ENUM.
                                objAnl.VISUAL_ENUM.DeleteItemGrafik(itemGrafik.ID);
                                if (!tabDelIDs.ContainsKey(itemGrafik.ID)) tabDelIDs.Add(itemGrafik.ID, null);
                            }
                        }
                        // A null display ID makes UpdateSortDashboard clean both dashboard sort
                        // lists.
                        bool cfgChanged = UpdateSortDashboard(m_strNameAnlage, KonfigurationsGuid, null, tabDelIDs);

                    }
                    Daten.CurrentProjekt.store("FormVisuGrid_DelDP");
                }
            }
        }
        // ---------------------------------------------------------------------------------------
        public void SubDelDP_Click(object sender, EventArgs e)
        {
            // Tag is [project name, graphic, definition, grid entry]. After a confirmation showing
            // the graphic's name, the format is removed and its animation and multi-language data
            // go with it.
            ToolStripMenuItem miItem = sender as ToolStripMenuItem;
            if (miItem != null && miItem.Tag != null && miItem.Tag is List<Object>)
            {
                string strNameAnlage = null;
                CSaGPItemVisuObjektGrafik itemGraf = null;
                Definition dp = null;
                ItemDpVisuGrid selItemDP = null;

                if (((List<Object>)miItem.Tag).Count >= 4)
                {
                    strNameAnlage = ((List<Object>)miItem.Tag)[0] as string;
                    itemGraf = ((List<Object>)miItem.Tag)[1] as CSaGPItemVisuObjektGrafik;
                    dp = ((List<Object>)miItem.Tag)[2] as Definition;
                    selItemDP = ((List<Object>)miItem.Tag)[3] as ItemDpVisuGrid;
                }

                if (strNameAnlage != null && itemGraf != null && dp != null)
                {
                    // A format that no longer exists on the graphic ends the handler without a
                    // question.
                    ManageMultiDisplayFormatObjectGrafik.ItemMultiDisplayFormatObjectGrafik ming = itemGraf.VisuCfgExt.GetMultiDisplayFormatObjectGrafik(dp.ID);
                    if (ming != null)
                    {
                        if (MessageBoxEx.Show(LangUtils.Manager["TreeViewVisuHierarchie.MsgBoxGrafikFormatLoeschen"],
                                              LangUtils.Manager["GrafPro.FullTitle"] + " (" + itemGraf.Name + ")",
                                              MessageBoxButtons.YesNo,
                                              MessageBoxIcon.Question,
                                              MessageBoxDefaultButton.Button1) == DialogResult.Yes)
                        {
                            if (itemGraf.VisuCfgExt.RemoveMultiDisplayFormatObjectGrafik(ming.ID))
                            {
                                // The format's animation and multi-language data are cleaned
                                // whether or not they existed.
                                UpdateGrafikManagementData(itemGraf, dp.ID);
                                // The dashboard sort lists lose this graphic only for the one
                                // fixed display ID UpdateSortDashboard tests.
                                UpdateSortDashboard(m_strNameAnlage, KonfigurationsGuid, dp.ID, new Dictionary<uint, object>() { { itemGraf.ID, null } });
                                // The graphic is updated and the project stored, and then the
                                // tooltip of the clicked row is rebuilt.
                                itemGraf.Update();
                                Daten.CurrentProjekt.store("FormVisuGrid_DelGrafikFormat");

                                // Soll tooltiptext neu gesetzt werden?
                                UpdateTooltipText(selItemDP, itemGraf);
                            }
                        }
                    }
                }
            }
        }

        // ---------------------------------------------------------------------------------------
        // Bearbeiten-->Verschieben
        public void TFCI_MoveClick(object sender, EventArgs e)
        {
            // Moves one graphic out of this data sheet into fixed target data sheets. With the
            // fixed display format tested below, it copies the graphic, removes that format from
            // the original, renames the original with "_WEB" and files it in one data sheet. The
            // copy gets "_6611", an empty worksheet and the other data sheet.
            ToolStripMenuItem miItem = sender as ToolStripMenuItem;
            if (miItem != null)
            {
                System.Windows.Forms.ListView.SelectedListViewItemCollection colDP = miItem.Tag as System.Windows.Forms.ListView.SelectedListViewItemCollection;
                ItemDpVisuGrid item = colDP[0].Tag as ItemDpVisuGrid;
                if (item != null)
                {
                    Anlage objAnl = Daten.GetProjekt(m_strNameAnlage);
                    if (objAnl != null)
                    {
                        CSaGPItemVisuObjektGrafik itemGraf = objAnl.VISUAL_ENUM.GetItemGrafik(item.ID);
                        // The original name is taken before any renaming. "Pump" thus becomes
                        // "Pump_WEB" for the original and "Pump_6611" for the copy, without
                        // suffixes piling up.
                        string strOrigName = itemGraf.Name;
                        List<string> listUsedFormats = itemGraf.VisuCfgExt.GetListMultiDisplayFormatObjectGrafik();

                        // Ohne Web-Format keine Umbenennung notwendig
                        // Mit Web-Format --> Grafik kopieren, Web-Format entfernen und beide Grafiken neu einordnen
                        if (listUsedFormats.Contains("BEA0415A-1B2A-4CB3-AB45-A184467BBC78"))
                        {
                            uint? uiIdGraf61 = CreateCopyGrafik(objAnl, itemGraf.ID);
                            // If no copy could be made, nothing changes and the row stays.
                            if (uiIdGraf61 != null)
                            {

                                // Webseite: Grafik kopieren, Web-Grafikformat löschen, umbenennen in: "nameDBgraf" + "_WEB"
                                //           und in das Datenblatt "DBF3B77F-D0B1-41ED-B576-941584FD984D" einordnen

                                if (itemGraf.VisuCfgExt.RemoveMultiDisplayFormatObjectGrafik("BEA0415A-1B2A-4CB3-AB45-A184467BBC78"))
                                {
                                    // Web-Grafikformat ist gelöscht --> umbenennen: XAMlTestScreenDB --> XAMlTestScreenDB_WEB
                                    itemGraf.Name = strOrigName + "_WEB";
                                    itemGraf.Update();

                                    // Webgrafik ist umbenannt --> in das Datenblatt einordnen
                                    List<ItemDpVisuGrid> listItemsWeb = FormVisuGrafik.GetAllGrafikObjectInFolder(objAnl.VISUAL_ENUM.GetDatenBlatt(KonfigurationsGuid, "DBF3B77F-D0B1-41ED-B576-941584FD984D"));
                                    // The graphic is appended to the target data sheet's list,
                                    // which is then written back.
                                    listItemsWeb.Add(new ItemDpVisuGrid(-1, itemGraf.ID, itemGraf.Name, ""));
                                    FormVisuGrafik.SetAllGrafikObjectInFolder(objAnl.VISUAL_ENUM.GetDatenBlatt(KonfigurationsGuid, "DBF3B77F-D0B1-41ED-B576-941584FD984D"), listItemsWeb);
                                }

                                // Kopie: umbenennen in "nameDBgraf" + "_6611", leeres Arbeitsblatt zuweisen
                                //        und in das Datenblatt "4E7D691A-DA56-465A-A2F9-16705E615ABC" einordnen
                                CSaGPItemVisuObjektGrafik tempGraf = objAnl.VISUAL_ENUM.GetItemGrafik(uiIdGraf61.Value);
                                tempGraf.Name = strOrigName + "_6611";
                                tempGraf.Update();
                                // The copy's graphic data is replaced by the editor's default
                                // worksheet, leaving it blank.
                                StringBuilder strbTemp = SVGLibEditor.DlgXamlVecEditor.GetDefaultWorkSheet();
                                tempGraf.VisuCfg = strbTemp.ToString();
                                List<ItemDpVisuGrid> listItemsTemp = FormVisuGrafik.GetAllGrafikObjectInFolder(objAnl.VISUAL_ENUM.GetDatenBlatt(KonfigurationsGuid, "4E7D691A-DA56-465A-A2F9-16705E615ABC"));
                                listItemsTemp.Add(new ItemDpVisuGrid(-1, tempGraf.ID, tempGraf.Name, ""));
                                FormVisuGrafik.SetAllGrafikObjectInFolder(objAnl.VISUAL_ENUM.GetDatenBlatt(KonfigurationsGuid, "4E7D691A-DA56-465A-A2F9-16705E615ABC"), listItemsTemp);

                                // Eintrag löschen
                                listViewVisuDP.Items.Remove(colDP[0]);

                                // Liste serialisieren
                                string serializedListe = this.SerializeVisuData();

                                // Liste im DOM aktualisieren
                                m_VisuData.VisuCfgValue = serializedListe;

                                // The row is removed and the list saved only when a copy exists.
                                Daten.CurrentProjekt.store("FormVisuGrid_MoveGrafik");

                            }
                        }
                        else
                        {
                            // Eintrag löschen
                            listViewVisuDP.Items.Remove(colDP[0]);

                            // Liste serialisieren
                            string serializedListe = this.SerializeVisuData();

                            // Liste im DOM aktualisieren
                            m_VisuData.VisuCfgValue = serializedListe;

                            // Grafik in das Datenblatt einordnen
                            List<ItemDpVisuGrid> listItemsWeb = FormVisuGrafik.GetAllGrafikObjectInFolder(objAnl.VISUAL_ENUM.GetDatenBlatt(KonfigurationsGuid, "DBF3B77F-D0B1-41ED-B576-941584FD984D"));
                            listItemsWeb.Add(new ItemDpVisuGrid(-1, itemGraf.ID, itemGraf.Name, ""));
                            FormVisuGrafik.SetAllGrafikObjectInFolder(objAnl.VISUAL_ENUM.GetDatenBlatt(KonfigurationsGuid, "DBF3B77F-D0B1-41ED-B576-941584FD984D"), listItemsWeb);

                            Daten.CurrentProjekt.store("FormVisuGrid_MoveGrafik");
                        }
                    }
                }
            }
        }
        // ---------------------------------------------------------------------------------------
        // Bearbeiten-->NavToDP
        public void NavToDP_Click(object sender, EventArgs e)
        {
            // Navigates to where the selected object is used: an input data point directly, a
            // parameter through its first connection. Other objects, and parameters without
            // connections, do nothing.
            ToolStripMenuItem miItem = sender as ToolStripMenuItem;
            if (miItem != null)
            {
                System.Windows.Forms.ListView.SelectedListViewItemCollection colDP = miItem.Tag as System.Windows.Forms.ListView.SelectedListViewItemCollection;
                if (colDP != null && colDP.Count == 1)
                {
                    ListViewItem item = colDP[0];
                    if (item != null && item.Tag != null && item.Tag is ItemDpVisuGrid)
                    {
                        ItemDpVisuGrid itemDP = (ItemDpVisuGrid)item.Tag;
                        Anlage objAnl = Daten.GetProjekt(m_strNameAnlage);
                        if (objAnl != null)
                        {
                            IGoObjectNavigateData navigateToDp = null;

                            // Eingangssignal?
                            Object objectDp = objAnl.FbCfg.DP(itemDP.ID);
                            if (objectDp != null && objectDp is CSaGPItemDatenpunkt)
                                navigateToDp = new ItemDPObjectWithVerbData((CSaGPItemDatenpunkt)objectDp);

                            // Parameter-Verknüpfung?
                            else if (objectDp != null && objectDp is CSaGPItemParameter)
                            {
                                CSaGPItemParameter obj = (CSaGPItemParameter)objectDp;
                                List<CSaGPItemParameterConnection> connectionList = obj.EnumConnection();
                                if (connectionList.Count > 0)
                                {
                                    navigateToDp = new ItemParaObjectWithVerbData(connectionList[0]);
                                }
                            }

                            if (navigateToDp != null)
                            {
                                // Navigate
                                Globals.GrafProMessenger.RaiseAsyncNotify(this, new SaPlugInEventArgs(EventHint.RequestPlanLoading, Globals.AnlageName, (int)navigateToDp.IdPlan, navigateToDp));
                                Globals.GrafProMessenger.RaiseSyncNotify(this, new SaPlugInEventArgs(EventHint.ActivatePlanDocument, null));
                            }
                        }
                    }
                }
            }
        }

        // ---------------------------------------------------------------------------------------
        // Bearbeiten-->Links-->Datenpunkt-einfügen
        private bool toolStripInsertParaEx_Insert(object sender, List<ItemDpSelector> selItems)
        {
            // Builds one row per selected object, in selector order, and inserts the rows above
            // the first selected grid row. They are appended when the selector's MyTag holds no
            // selection. Returns true when rows were added.
            if (selItems != null && selItems.Count >= 1)
            {
                List<ListViewItem> ItemVisuDPList = new List<ListViewItem>();
                foreach (ItemDpSelector sel in selItems)
                {
                    ItemDpVisuGrid item = new ItemDpVisuGrid(-1, sel.Id);
                    // Rows are built without visibility rules. DoUpdateVisibilityDependency fills
                    // that column after the save.
                    ItemVisuDPList.Add(CreateItemRow(item));
                }

                if (ItemVisuDPList.Count > 0)
                {
                    System.Windows.Forms.ListView.SelectedListViewItemCollection col = null;
                    if (sender != null && sender is InterfaceDpSelector)
                        col = ((InterfaceDpSelector)sender).MyTag as System.Windows.Forms.ListView.SelectedListViewItemCollection;
                    // insertIndex moves on after each insert to keep selector order. With the
                    // selected row at index 3, A goes to 3, B to 4, and the old row ends at 5.
                    int insertIndex = (col != null && col.Count > 0) ? col[0].Index : -1;
                    foreach (ListViewItem itemVisuDP in ItemVisuDPList)
                    {
                        if (insertIndex >= 0)
                        {
                            listViewVisuDP.Items.Insert(insertIndex, itemVisuDP);
                            insertIndex++;
                        }
                        else listViewVisuDP.Items.Add(itemVisuDP);
                    }

                    // Liste serialisieren
                    string serializedListe = this.SerializeVisuData();

                    // Liste im DOM aktualisieren
                    m_VisuData.VisuCfgValue = serializedListe;

                    // The new order is serialized into VisuCfgValue and stored before the
                    // visibility column is refreshed.
                    Daten.CurrentProjekt.store("FormVisuGrid_InsertPara");

                    DoUpdateVisibilityDependency();
                    return (true);
                }
            }
            return (false);
        }

        // ---------------------------------------------------------------------------------------
        // Bearbeiten-->Links-->Signal-einfügen
        private bool toolStripInsertSigEx_Insert(object sender, List<ItemDpSelector> selItems)
        {
            // Same steps as the parameter insert, including the final visibility refresh, stored
            // under its own change label.
            if (selItems != null && selItems.Count >= 1)
            {
                List<ListViewItem> ItemVisuDPList = new List<ListViewItem>();
                foreach (ItemDpSelector sel in selItems)
                {
                    ItemDpVisuGrid item = new ItemDpVisuGrid(-1, sel.Id);
                    ItemVisuDPList.Add(CreateItemRow(item));
                }

                if (ItemVisuDPList.Count > 0)
                {
                    System.Windows.Forms.ListView.SelectedListViewItemCollection col = null;
                    if (sender != null && sender is InterfaceDpSelector)
                        col = ((InterfaceDpSelector)sender).MyTag as System.Windows.Forms.ListView.SelectedListViewItemCollection;
                    // The insert position comes from the selection the signal item handed to the
                    // selector as MyTag.
                    int insertIndex = (col != null && col.Count > 0) ? col[0].Index : -1;
                    foreach (ListViewItem itemVisuDP in ItemVisuDPList)
                    {
                        if (insertIndex >= 0)
                        {
                            listViewVisuDP.Items.Insert(insertIndex, itemVisuDP);
                            insertIndex++;
                        }
                        else listViewVisuDP.Items.Add(itemVisuDP);
                    }

                    // Liste serialisieren
                    string serializedListe = this.SerializeVisuData();

                    // Liste im DOM aktualisieren
                    m_VisuData.VisuCfgValue = serializedListe;

                    Daten.CurrentProjekt.store("FormVisuGrid_InsertSig");

                    DoUpdateVisibilityDependency();
                    return (true);
                }
            }
            return (false);
        }

        // ---------------------------------------------------------------------------------------
        // Bearbeiten-->Links-->Schedule-einfügen
        private bool toolStripInsertSchedule_Insert(object sender, List<ItemDpSelector> selItems)
        {
            // Same as the parameter insert but without the visibility refresh. Schedule rows
            // therefore keep an empty Sichtbarkeit cell until that column is next refreshed.
            if (selItems != null && selItems.Count >= 1)
            {
                List<ListViewItem> ItemVisuDPList = new List<ListViewItem>();
                foreach (ItemDpSelector sel in selItems)
                {
                    ItemDpVisuGrid item = new ItemDpVisuGrid(-1, sel.Id);
                    ItemVisuDPList.Add(CreateItemRow(item));
                }

                if (ItemVisuDPList.Count > 0)
                {
                    System.Windows.Forms.ListView.SelectedListViewItemCollection col = null;
                    if (sender != null && sender is InterfaceDpSelector)
                        col = ((InterfaceDpSelector)sender).MyTag as System.Windows.Forms.ListView.SelectedListViewItemCollection;
                    int insertIndex = (col != null && col.Count > 0) ? col[0].Index : -1;
                    foreach (ListViewItem itemVisuDP in ItemVisuDPList)
                    {
                        if (insertIndex >= 0)
                        {
                            listViewVisuDP.Items.Insert(insertIndex, itemVisuDP);
                            insertIndex++;
                        }
                        else listViewVisuDP.Items.Add(itemVisuDP);
                    }

                    // Liste serialisieren
                    string serializedListe = this.SerializeVisuData();

                    // Liste im DOM aktualisieren
                    m_VisuData.VisuCfgValue = serializedListe;

                    Daten.CurrentProjekt.store("FormVisuGrid_InsertSchedule");
                    return (true);
                }
            }
            return (false);
        }

        // ---------------------------------------------------------------------------------------
        // Bearbeiten-->Links-->Kalender-einfügen
        private bool toolStripInsertCalendar_Insert(object sender, List<ItemDpSelector> selItems)
        {
            // Same as the schedule insert, for calendars. The visibility column is not refreshed
            // here either.
            if (selItems != null && selItems.Count >= 1)
            {
                List<ListViewItem> ItemVisuDPList = new List<ListViewItem>();
                foreach (ItemDpSelector sel in selItems)
                {
                    ItemDpVisuGrid item = new ItemDpVisuGrid(-1, sel.Id);
                    ItemVisuDPList.Add(CreateItemRow(item));
                }

                if (ItemVisuDPList.Count > 0)
                {
                    System.Windows.Forms.ListView.SelectedListViewItemCollection col = null;
                    if (sender != null && sender is InterfaceDpSelector)
                        col = ((InterfaceDpSelector)sender).MyTag as System.Windows.Forms.ListView.SelectedListViewItemCollection;
                    int insertIndex = (col != null && col.Count > 0) ? col[0].Index : -1;
                    foreach (ListViewItem itemVisuDP in ItemVisuDPList)
                    {
                        if (insertIndex >= 0)
                        {
                            listViewVisuDP.Items.Insert(insertIndex, itemVisuDP);
                            insertIndex++;
                        }
                        else listViewVisuDP.Items.Add(itemVisuDP);
                    }

                    // Liste serialisieren
                    string serializedListe = this.SerializeVisuData();

                    // Liste im DOM aktualisieren
                    m_VisuData.VisuCfgValue = serializedListe;

                    Daten.CurrentProjekt.store("FormVisuGrid_InsertCalendar");
                    return (true);
                }
            }
            return (false);
        }

        // ---------------------------------------------------------------------------------------
        // Bearbeiten-->Links-->Kennlinie-einfügen
        private bool toolStripInsertKennlinie_Insert(object sender, List<ItemDpSelector> selItems)
        {
            // Same steps for Kennlinie entries. Their rows have no Sichtbarkeit cell, so there is
            // nothing to refresh.
            if (selItems != null && selItems.Count >= 1)
            {
                List<ListViewItem> ItemVisuDPList = new List<ListViewItem>();
                foreach (ItemDpSelector sel in selItems)
                {
                    ItemDpVisuGrid item = new ItemDpVisuGrid(-1, sel.Id);
                    ItemVisuDPList.Add(CreateItemRow(item));
                }

                if (ItemVisuDPList.Count > 0)
                {
                    System.Windows.Forms.ListView.SelectedListViewItemCollection col = null;
                    if (sender != null && sender is InterfaceDpSelector)
                        col = ((InterfaceDpSelector)sender).MyTag as System.Windows.Forms.ListView.SelectedListViewItemCollection;
                    int insertIndex = (col != null && col.Count > 0) ? col[0].Index : -1;
                    foreach (ListViewItem itemVisuDP in ItemVisuDPList)
                    {
                        if (insertIndex >= 0)
                        {
                            listViewVisuDP.Items.Insert(insertIndex, itemVisuDP);
                            insertIndex++;
                        }
                        else listViewVisuDP.Items.Add(itemVisuDP);
                    }

                    // Liste serialisieren
                    string serializedListe = this.SerializeVisuData();

                    // Liste im DOM aktualisieren
                    m_VisuData.VisuCfgValue = serializedListe;

                    Daten.CurrentProjekt.store("FormVisuGrid_InsertKennlinie");
                    return (true);
                }
            }
            return (false);
        }

        // ---------------------------------------------------------------------------------------
        // Bearbeiten-->Links-->Grafik-einfügen
        private void toolStripInsertGrafik_Click(object sender, EventArgs e)
        {
            // Creates a new graphic with a fresh ID and an empty default worksheet, and adds its
            // row above the first selected row or at the end.
            ToolStripMenuItem miItem = sender as ToolStripMenuItem;
            if (miItem != null)
            {
                Anlage objAnl = Daten.GetProjekt(m_strNameAnlage);
                if (objAnl != null)
                {
                    ISaIdMgr idMgr = Globals.IdMgr as ISaIdMgr;
                    if (idMgr != null)
                    {
                        CSaGPItemVisuObjektGrafik grafik = objAnl.VISUAL_ENUM.CreateNewItemGrafik(idMgr.GetId(IDKenner.GrafProEnumVisu));
                        // The name keeps only the low 24 bits of the ID. An ID of 0x05000123 gives
                        // 0x123, so the name is "<plan>_Grafik291".
                        uint id = grafik.ID & 0x00FFFFFF;
                        string strNamePlan = m_VisuData.NamePlan + "_Grafik" + id.ToString();

                        // Leere Grafik-Daten hinzufügen
                        StringBuilder strbDefaultValues = SVGLibEditor.DlgXamlVecEditor.GetDefaultWorkSheet();
                        // The default worksheet is stored as the graphic's VisuCfg, so the editor
                        // opens a blank sheet.
                        grafik.VisuCfg = strbDefaultValues.ToString();

                        ItemDpVisuGrid item = new ItemDpVisuGrid(-1, grafik.ID, strNamePlan);

                        // Neuen Eintrag anfügen
                        System.Windows.Forms.ListViewItem itemVisuDP = CreateItemRow(item);

                        System.Windows.Forms.ListView.SelectedListViewItemCollection col = miItem.Tag as System.Windows.Forms.ListView.SelectedListViewItemCollection;
                        if (col != null && col.Count > 0)
                        {
                            // Unlike the selector inserts, exactly one row is inserted, at the
                            // first selected index.
                            listViewVisuDP.Items.Insert(col[0].Index, itemVisuDP);
                        }
                        else listViewVisuDP.Items.Add(itemVisuDP);
                        // Liste serialisieren
                        string serializedListe = this.SerializeVisuData();

                        // Liste im DOM aktualisieren
                        m_VisuData.VisuCfgValue = serializedListe;

                        Daten.CurrentProjekt.store("FormVisuGrid_InsertGrafik");
                    }
                }
            }
        }

        // ---------------------------------------------------------------------------------------
        // Bearbeiten-->Links-->Grafik-Format-einfügen
        public void InsertGrafikFormat_Click(object sender, EventArgs e)
        {
            // Adds one display format to a graphic. The entry takes the definition's ID, its
            // caption as comment, and the empty graphic data for that format in compressed form.
            ToolStripMenuItem miItem = sender as ToolStripMenuItem;
            if (miItem != null && miItem.Tag != null && miItem.Tag is List<Object>)
            {
                string strNameAnlage = null;
                CSaGPItemVisuObjektGrafik itemGraf = null;
                Definition dp = null;
                ItemDpVisuGrid selItemDP = null;

                if (((List<Object>)miItem.Tag).Count >= 4)
                {
                    strNameAnlage = ((List<Object>)miItem.Tag)[0] as string;
                    itemGraf = ((List<Object>)miItem.Tag)[1] as CSaGPItemVisuObjektGrafik;
                    dp = ((List<Object>)miItem.Tag)[2] as Definition;
                    selItemDP = ((List<Object>)miItem.Tag)[3] as ItemDpVisuGrid;
                }
                if (strNameAnlage != null && itemGraf != null && dp != null)
                {
                    ManageMultiDisplayFormatObjectGrafik.ItemMultiDisplayFormatObjectGrafik ming = new ManageMultiDisplayFormatObjectGrafik.ItemMultiDisplayFormatObjectGrafik();
                    ming.ID = dp.ID;
                    ming.Comment = dp.ToString();
                    // Enstspricht in etwa der Verwendung "CSaGPItemVisuObjektGrafik.VisuCfg"
                    StringBuilder strb = SVGLibEditor.Display.GetEmptyGrafikDataWithFormat(dp.ID);
                    ming.CompessedData = SFU.CompressString(strb.ToString());
                    // Only when SetMultiDisplayFormatObjectGrafik reports a change is the graphic
                    // updated, the project stored and the row's tooltip rebuilt.
                    if (itemGraf.VisuCfgExt.SetMultiDisplayFormatObjectGrafik(ming, true) > 0)
                    {
                        itemGraf.Update();
                        Daten.CurrentProjekt.store("FormVisuGrid_InsertGrafikFormat");

                        // Soll tooltiptext neu gesetzt werden?
                        UpdateTooltipText(selItemDP, itemGraf);
                    }
                }
            }
        }

        // ---------------------------------------------------------------------------------------
        // Eventhandler für Reorder-Event (Behebung für die Neuanordnung im Dashboard)
        public void listViewVisuDP_Reordered(object sender)
        {
            // Liste serialisieren
            string serializedListe = this.SerializeVisuData();

            // Liste im DOM aktualisieren
            this.m_VisuData.VisuCfgValue = serializedListe;

            // Wenn diese Liste durch Drag & Drop aktualisiert wurde, Focus auf andere Zeile setzen
            foreach (ListViewItem item in listViewVisuDP.Items) item.Focused = false;

            // After a drag the new order is saved. Rows listed in TabIDsUpdateDP are refreshed,
            // and the table is reset to null so the next reorder does not reuse it.
            ListViewWithReordering listJustUpdated = sender as ListViewWithReordering;
            if (listJustUpdated != null)
            {
                // A null table makes DoUpdateVisibleDP reload every data-point row.
                DoUpdateVisibleDP(NameAnlage, listJustUpdated.TabIDsUpdateDP);
                listJustUpdated.TabIDsUpdateDP = null;
            }

            Daten.CurrentProjekt.store("FormVisuGrid_Reordered");
        }

        // ---------------------------------------------------------------------------------------
        private void listViewVisuDP_ColumnClick(object sender, System.Windows.Forms.ColumnClickEventArgs e)
        {
            // A click on a new column sorts ascending, and a second click on the same column
            // toggles the direction. The sorted order is then serialized and stored like a manual
            // reorder. Any exception ends the method without saving.
            try
            {
                // Determine whether the column is the same as the last column clicked.
                if (e.Column != this.m_iLastSortColumn)
                {
                    // Set the sort column to the new column.
                    this.m_iLastSortColumn = e.Column;

                    // Set the sort order to ascending by default.
                    this.m_lSortOrder = SortOrder.Ascending;
                }
                else
                {
                    // Determine what the last sort order was and change it.
                    if (this.m_lSortOrder == SortOrder.Ascending)
                        this.m_lSortOrder = SortOrder.Descending;
                    else
                        this.m_lSortOrder = SortOrder.Ascending;
                }

                // Notify the ListView control which sorting mode should be performed.
                this.listViewVisuDP.Sorting = m_lSortOrder;

                // Call the sort method to manually sort.
                this.listViewVisuDP.Sort();
                // Set the ListViewItemSorter property to a new ListViewItemComparer
                // object. Setting this property immediately sorts the
                // ListView using the ListViewItemComparer object.
                this.listViewVisuDP.ListViewItemSorter = new ColumnSorter(e.Column, this.m_lSortOrder);
                // Manuell sortieren.
                this.listViewVisuDP.Sorting = SortOrder.None;

                // Liste serialisieren
                string serializedListe = this.SerializeVisuData();

                // Liste im DOM aktualisieren
                this.m_VisuData.VisuCfgValue = serializedListe;

                Daten.CurrentProjekt.store("FormVisuGrid_Sort");
            }
            catch (Exception)
            {
            }
            finally
            {

            }
        }

        // ---------------------------------------------------------------------------------------
        // ToolStripMenuItem --> Links --> Parameter Einfügen (alle Parameter zum Anklicken)
        private void toolStripInsertParaEx_DropDownOpening(object sender, EventArgs e)
        {
            // Prepares the selector each time the drop-down opens: multi-select, search in both
            // modes, case-insensitive, no regex, empty search text.
            Anlage objAnl = Daten.GetProjekt(m_strNameAnlage);
            if (objAnl != null)
            {
                if (toolStripInsertParaEx.DropDown != null && toolStripInsertParaEx.DropDown is ToolStripDropDownContainer)
                {
                    ToolStripDropDownContainer dp = (ToolStripDropDownContainer)toolStripInsertParaEx.DropDown;
                    dp.Selector.ModeSelection = SA_GProManageDpLib.SelectionMode.MultiExtended;
                    dp.Selector.Mode = SearchListMode.Both;
                    dp.Selector.CaseSensitive = SearchListCaseSensitive.NonSensitive;
                    dp.Selector.UseRegEx = false;
                    dp.Selector.SearchString = "";
                    // MyTag takes this menu item's Tag, the grid selection, so the insert handler
                    // knows where to insert.
                    dp.Selector.MyTag = toolStripInsertParaEx.Tag;
                    // The candidates are all parameters. The IDs already in the grid are passed
                    // alongside.
                    dp.Selector.InitializeListSelector(objAnl.FbCfg.GetListSelectorAllPara(), CreateTabDPinList());
                }
            }
        }
        // ---------------------------------------------------------------------------------------
        // ToolStripMenuItem --> Links --> Signal Einfügen (alle Signale zum Anklicken)
        private void toolStripInsertSigEx_DropDownOpening(object sender, EventArgs e)
        {
            Anlage objAnl = Daten.GetProjekt(m_strNameAnlage);
            if (objAnl != null)
            {
                if (toolStripInsertSigEx.DropDown != null && toolStripInsertSigEx.DropDown is ToolStripDropDownContainer)
                {
                    ToolStripDropDownContainer dp = (ToolStripDropDownContainer)toolStripInsertSigEx.DropDown;
                    dp.Selector.ModeSelection = SA_GProManageDpLib.SelectionMode.MultiExtended;
                    dp.Selector.Mode = SearchListMode.Both;
                    dp.Selector.CaseSensitive = SearchListCaseSensitive.NonSensitive;
                    dp.Selector.UseRegEx = false;
                    dp.Selector.SearchString = "";
                    dp.Selector.MyTag = toolStripInsertSigEx.Tag;
                    // Same setup as for parameters, with all signals as candidates.
                    dp.Selector.InitializeListSelector(objAnl.FbCfg.GetListSelectorAllSig(), CreateTabDPinList());
                }
            }
        }

        // ---------------------------------------------------------------------------------------
        // ToolStripMenuItem --> Links --> Schedule Einfügen (alle Schedules zum Anklicken)
        private void toolStripInsertSchedule_DropDownOpening(object sender, EventArgs e)
        {
            Anlage objAnl = Daten.GetProjekt(m_strNameAnlage);
            if (objAnl != null)
            {
                if (toolStripInsertSchedule.DropDown != null && toolStripInsertSchedule.DropDown is ToolStripDropDownContainer)
                {
                    ToolStripDropDownContainer dp = (ToolStripDropDownContainer)toolStripInsertSchedule.DropDown;
                    dp.Selector.ModeSelection = SA_GProManageDpLib.SelectionMode.MultiExtended;
                    dp.Selector.Mode = SearchListMode.Both;
                    dp.Selector.CaseSensitive = SearchListCaseSensitive.NonSensitive;
                    dp.Selector.UseRegEx = false;
                    dp.Selector.SearchString = "";
                    dp.Selector.MyTag = toolStripInsertSchedule.Tag;
                    // Same setup, with all schedules as candidates.
                    dp.Selector.InitializeListSelector(objAnl.FbCfg.GetListSelectorAllSchedule(), CreateTabDPinList());
                }
            }
        }

        // ---------------------------------------------------------------------------------------
        // ToolStripMenuItem --> Links --> Kalender Einfügen (alle Kalender zum Anklicken)
        private void toolStripInsertCalendar_DropDownOpening(object sender, EventArgs e)
        {
            Anlage objAnl = Daten.GetProjekt(m_strNameAnlage);
            if (objAnl != null)
            {
                if (toolStripInsertCalendar.DropDown != null && toolStripInsertCalendar.DropDown is ToolStripDropDownContainer)
                {
                    ToolStripDropDownContainer dp = (ToolStripDropDownContainer)toolStripInsertCalendar.DropDown;
                    dp.Selector.ModeSelection = SA_GProManageDpLib.SelectionMode.MultiExtended;
                    dp.Selector.Mode = SearchListMode.Both;
                    dp.Selector.CaseSensitive = SearchListCaseSensitive.NonSensitive;
                    dp.Selector.UseRegEx = false;
                    dp.Selector.SearchString = "";
                    dp.Selector.MyTag = toolStripInsertCalendar.Tag;
                    // Same setup, with all calendars as candidates.
                    dp.Selector.InitializeListSelector(objAnl.FbCfg.GetListSelectorAllCalendar(), CreateTabDPinList());
                }
            }
        }

        // ---------------------------------------------------------------------------------------
        // ToolStripMenuItem --> Links --> Kennlinie Einfügen (alle Kennlinien zum Anklicken)
        private void toolStripInsertKennlinie_DropDownOpening(object sender, EventArgs e)
        {
            Anlage objAnl = Daten.GetProjekt(m_strNameAnlage);
            if (objAnl != null)
            {
                if (toolStripInsertKennlinie.DropDown != null && toolStripInsertKennlinie.DropDown is ToolStripDropDownContainer)
                {
                    ToolStripDropDownContainer dp = (ToolStripDropDownContainer)toolStripInsertKennlinie.DropDown;
                    dp.Selector.ModeSelection = SA_GProManageDpLib.SelectionMode.MultiExtended;
                    dp.Selector.Mode = SearchListMode.Both;
                    dp.Selector.CaseSensitive = SearchListCaseSensitive.NonSensitive;
                    dp.Selector.UseRegEx = false;
                    dp.Selector.SearchString = "";
                    dp.Selector.MyTag = toolStripInsertKennlinie.Tag;
                    // Same setup, with all Kennlinie entries as candidates.
                    dp.Selector.InitializeListSelector(objAnl.FbCfg.GetListSelectorAllKennlinien(), CreateTabDPinList());
                }
            }
        }

        // ---------------------------------------------------------------------------------------
        // IGoObjectInfo implementation
        // ---------------------------------------------------------------------------------------
        public int ID { get { return (0); } }
        /// <summary>
        /// Same value as NameAnlage, the project name set by SetVisuCfgData.
        /// </summary>
        public string AnlageName { get { return (m_strNameAnlage); } }
        /// <summary>
        /// No saved position or scale. It returns false and leaves pos and scale unchanged.
        /// </summary>
        public bool FrmRestoreInfo(ref PointF pos, ref float scale)
        {
            return (false);
        }
        public void FrmSelected()
        {
        }
        /// <summary>
        /// The key RemoveFrm receives when the form closes, unique per instance through the GUID.
        /// </summary>
        public string FrmAccessString()
        {
            return ("PTK:" + m_strGUID);
        }
        public Image Image
        {
            get { return (ImageLib.GetInstanceImage("16_element.png")); }
        }
        /// <summary>
        /// Applies edited objects and announces them. Data points and parameters merge the working
        /// copy into the project object with the same ID. Schedules, calendars and Kennlinie
        /// entries are only announced and stored. Returns false for null, unknown types, a missing
        /// project, or a parameter update that reports no change.
        /// </summary>
        public bool UpdateWithObject(object obj)
        {
            if (obj != null)
            {
                Anlage objAnl = Daten.GetProjekt(m_strNameAnlage);
                if (objAnl != null)
                {
                    if (obj is CSaGPItemDatenpunkt)
                    {
                        CSaGPItemDatenpunkt objAnlage = objAnl.FbCfg.DP(((CSaGPItemDatenpunkt)obj).Id) as IXRIRIO.GrafPro.Datentypen.CSaGPItemDatenpunkt;

                        // Update am Datenpunkt
                        objAnlage.UpdateWithWorkingCopy((CSaGPItemDatenpunkt)obj);

                        // Wenn BACnet-Eigenschaften geändert wurden, muss der Baum neu aufgebaut werden.
                        if (objAnlage.LastUpdateBACnetDataChanged)
                            Globals.GrafProMessenger.RaiseSyncNotify(this, new SaPlugInEventArgs(EventHint.BacnetDataChanged, null));
                        // Update an Admin
                        objAnl.FbCfg.AdminObj.SyncPropertiesWithDp((CSaGPItemDatenpunkt)obj);

                        // Statt UpdateObjData --> RoleChanged aussenden
                        Hashtable tab = new Hashtable();
                        // A null value makes DoUpdateVisibleDP reload this row from the project.
                        tab.Add((int)objAnlage.ID, null);
                        Globals.GrafProMessenger.RaiseSyncNotify(this, new SaPlugInEventArgs(EventHint.RoleChanged, m_strNameAnlage, 0, tab));

                        Daten.CurrentProjekt.store("Properties DP");
                        return (true);
                    }
                    else if (obj is CSaGPItemParameter)
                    {
                        CSaGPItemParameter objAnlage = objAnl.FbCfg.DP(((CSaGPItemParameter)obj).Id) as IXRIRIO.GrafPro.Datentypen.CSaGPItemParameter;
                        // result > 0 means the parameter changed. Otherwise there is no
                        // notification and no store.
                        int result = objAnlage.UpdateWithWorkingCopy((CSaGPItemParameter)obj);
                        if (objAnlage.LastUpdateBACnetDataChanged)
                            Globals.GrafProMessenger.RaiseSyncNotify(this, new SaPlugInEventArgs(EventHint.BacnetDataChanged, null));
                        if (result > 0)
                        {
                            Hashtable tab = new Hashtable();
                            tab.Add((int)objAnlage.ID, null);
                            Globals.GrafProMessenger.RaiseSyncNotify(this, new SaPlugInEventArgs(EventHint.RoleChanged, m_strNameAnlage, 0, tab));
                            Daten.CurrentProjekt.store("Properties Para");
                            return (true);
                        }
                    }
                    else if (obj is CSaGPItemSchedule)
                    {
                        // These objects were already edited in place, so only the announcement and
                        // the store remain.
                        Hashtable tab = new Hashtable();
                        tab.Add((int)((CSaGPItemSchedule)obj).ID, null);
                        Globals.GrafProMessenger.RaiseSyncNotify(this, new SaPlugInEventArgs(EventHint.RoleChanged, m_strNameAnlage, 0, tab));
                        Daten.CurrentProjekt.store("Properties Schedule");
                        return (true);
                    }
                    else if (obj is CSaGPItemCalendar)
                    {
                        Hashtable tab = new Hashtable();
                        tab.Add((int)((CSaGPItemCalendar)obj).ID, null);
                        Globals.GrafProMessenger.RaiseSyncNotify(this, new SaPlugInEventArgs(EventHint.RoleChanged, m_strNameAnlage, 0, tab));
                        Daten.CurrentProjekt.store("Properties Calendar");
                        return (true);
                    }
                    else if (obj is CSaGProItemKennlinie)
                    {
                        Hashtable tab = new Hashtable();
                        tab.Add((int)((CSaGProItemKennlinie)obj).ID, null);
                        Globals.GrafProMessenger.RaiseSyncNotify(this, new SaPlugInEventArgs(EventHint.RoleChanged, m_strNameAnlage, 0, tab));
                        Daten.CurrentProjekt.store("Properties Kennlinie");
                        return (true);
                    }
                }
            }
            return (false);
        }

        // ---------------------------------------------------------------------------------------
        // ---------------------------------------------------------------------------------------
        // IGoObjectNavigateData Implementation
        // ---------------------------------------------------------------------------------------
        public SaPluginInterface.IFbGraphDoc IFDoc { get { return (this); } }
        public bool OnlineBetrieb() { return (Globals.OnlineBetrieb); }
        public void DoUpdateObjectData(Hashtable tab) { }
        /// <summary>
        /// Looks the ID up through the admin object of the project named by NameAnlage. Returns 0
        /// when the project is missing.
        /// </summary>
        public uint AssocByAdmin(uint uiId)
        {
            Anlage objAnl = Daten.GetProjekt(IFDoc.NameAnlage);
            if (objAnl != null)
                return (objAnl.FbCfg.AdminObj.AssocBy(uiId));
            return (0);
        }
        // Das was drin ist, wird nicht unterstützt
        public Object AssocWithEA(uint uiId) { return (null); }
        /// <summary>
        /// Members this form does not support throw a plain Exception.
        /// </summary>
        public void RemoveObj(Northwoods.Go.GoObject obj) { throw new Exception("This Method ist not supportet in this Class"); }
        public Northwoods.Go.GoObject GetSaParameterObject(uint uiID, string strSequence) { throw new Exception("This Method ist not supportet in this Class"); }
        // ---------------------------------------------------------------------------------------
        // ---------------------------------------------------------------------------------------
        // IFbGraphDoc Implementation
        // ---------------------------------------------------------------------------------------
        public string NameAnlage { get { return (m_strNameAnlage); } }
        /// <summary>
        /// This form belongs to no plan and reports 0.
        /// </summary>
        public int IdPlanPM { get { return (0); } }
        /// <summary>
        /// Returns 0 for this form.
        /// </summary>
        public uint IdCPU
        {
            get
            {
                Anlage objAnl = Daten.GetProjekt(IFDoc.NameAnlage);
                if (objAnl != null)
                {
                    Hashtable tabPlanIDtoCpuID = objAnl.FbCfg.PM.CreateTabPlanIDtoCpuID();
                }
                return (0);
            }
        }
        public Northwoods.Go.GoView View { get { throw new Exception("This Method ist not supportet in this Class"); } }
        public string Ident { get { return (m_strIdent); } }
        /// <summary>
        /// Both GUIDs read as empty strings before SetVisuCfgData.
        /// </summary>
        public string KonfigurationsGuid { get { if (m_VisuData != null) return (m_VisuData.KonfigurationsGuid); return (""); } }
        public string DatenBlattGuid { get { if (m_VisuData != null) return (m_VisuData.DatenBlattGuid); return (""); } }

        // ---------------------------------------------------------------------------------------
        // ---------------------------------------------------------------------------------------
        // PathData
        // ---------------------------------------------------------------------------------------
        public class PathDataGrafik
        {
            /// <summary>
            /// Holds a graphic's ID, its configuration and data-sheet GUIDs, and the editor dialog
            /// and proxy that belong to it, all set in the constructor.
            /// </summary>
            public uint ID = 0; // this ID
            public string KonfigurationsGuid = "";
            public string DatenBlattGuid = "";
            public DlgXamlVecEditor Dlg = null;
            public ProxyDataGrafikEditor Proxy = null;

            public PathDataGrafik(uint uiID, string strKonfigurationsGuid, string strDatenBlattGuid, DlgXamlVecEditor oDlg, ProxyDataGrafikEditor oProxy)
            {
                this.ID = uiID;
                this.KonfigurationsGuid = strKonfigurationsGuid;
                this.DatenBlattGuid = strDatenBlattGuid;
                this.Dlg = oDlg;
                this.Proxy = oProxy;
            }
        }
        // ---------------------------------------------------------------------------------------
        // ---------------------------------------------------------------------------------------
    }
}
