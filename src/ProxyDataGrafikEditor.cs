/*
 * Supplies project data to a graphic editor for one graphic of a project (Anlage), and buffers
 * that editor's changes until they are collected. The constructor finds the project by name, or
 * takes the current one, and loads the graphic's configured-animation data and multi-language data
 * into two in-memory stores. The lookup methods read signals, parameters, list-parameter entries,
 * Kennlinien and visu graphics from the project and turn them into ItemDpObject entries, selector
 * lists, type descriptions, substitute texts or number formats. SetListConfiguredAnimation and
 * SetItemMultiLangText change the two stores and set change flags. GetEditorManagerData then
 * returns zipped JSON only for the stores whose flag is set. SetName and SetComment keep a name
 * and a comment in fields, which GetName and GetComment return in place of the graphic's stored
 * values.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Linq;

///////////////////////////////////////////////////////////////////////////////
// Basisklasse:
using SA_GProManageDpLib;

using IXRIRIO.GrafPro.DbUtils;
using IXRIRIO.E33_Utils.GrafPro;
using IXRIRIO.GrafPro.BACnet;
using IXRIRIO.E33_Utils;
using IXRIRIO.GrafPro.Datentypen;
using IXRIRIO.GrafPro.Bibliothek;
using IXRIRIO.GrafPro.DataBase;
using System.Linq.Expressions;
using IXRIRIO.E33_Utils.Timer;
using IXRIRIO.E33_Utils.Trace;
using System.Windows;
using System.Drawing.Drawing2D;
using System.Diagnostics.Eventing.Reader;
using System.Windows.Documents;

namespace ObsaNor
{
    /// <summary>
    /// Implements five editor callback interfaces on a single instance; all state lives in the
    /// fields below, so each instance serves exactly one graphic and one graphic-format key.
    /// </summary>
    public class ProxyDataGrafikEditor :
            SA_GProManageDpLib.IRequestDatenpunkte,
            SA_GProManageDpLib.IRequestLanguageSupport,
            SA_GProManageDpLib.IRequestDescriptionGrafik,
            SA_GProManageDpLib.IVecEditorLog,
            SA_GProManageDpLib.IVecEditorManager

    { // class ProxyDataGrafikEditor                       

        #region Members
        /// <summary>
        /// Graphic ID given to the constructor; the lookup methods of this class take their IDs as
        /// arguments instead of reading this field.
        /// </summary>
        protected uint m_uiID = 0;
        /// <summary>
        /// Name set by SetName; while it is null, GetName returns the name stored on the graphic.
        /// It is one value for the whole instance, not one per ID.
        /// </summary>
        protected string m_strName = null;
        /// <summary>
        /// Comment text set by SetComment; while it is null, GetComment returns the Text stored on
        /// the graphic. Like m_strName, it is not keyed by ID.
        /// </summary>
        protected string m_strText = null;
        /// <summary>
        /// Project resolved in the constructor. Most lookup methods check it for null and then
        /// return an empty result, null or -1; GetName, GetComment, SetName, SetComment and GetInfo
        /// use it without a check.
        /// </summary>
        protected Anlage m_oAnlage = null;
        /// <summary>
        /// Key that selects which entry of the configured-animation and multi-language dictionaries
        /// this instance reads and writes when no format is passed explicitly.
        /// </summary>
        protected string m_strGrafikFormat = null;
        /// <summary>
        /// Configured-animation data of the graphic, keyed by graphic format. DTchange holds the
        /// matching change stamps for each format.
        /// </summary>
        protected ListConfiguredAnimation m_oConfiguredDP = null;
        /// <summary>
        /// Set only by SetListConfiguredAnimation; when false, GetEditorManagerData leaves the
        /// configured-animation output null.
        /// </summary>
        protected bool m_bIsChangedConfiguredDP = false;
        /// <summary>
        /// Multi-language texts of the graphic, keyed by graphic format and then by item GUID.
        /// </summary>
        protected VecEditorMultiLanguage m_oMultiLang = null;
        /// <summary>
        /// Set by SetItemMultiLangText and never reset in this class, so once a text was stored,
        /// every later GetEditorManagerData call serialises the multi-language data again.
        /// </summary>
        protected bool m_bIsChangedMultiLang = false;
        #endregion

        #region Construktor
        /// <summary>
        /// A null, empty or whitespace-only strNameAnlage selects the current project; any other
        /// value is looked up by name. Any exception thrown in the body, including the one caused
        /// by a project or graphic that cannot be found, is replaced by one generic exception, and
        /// the inner exception is not kept.
        /// </summary>
        public ProxyDataGrafikEditor(uint uiID, string strGrafikFormat, string strNameAnlage = null) // Konstruktor
        {
            m_uiID = uiID;
            try {
                // IsNullOrWhiteSpace alone already covers the IsNullOrEmpty case; together they
                // route every blank name to the current project.
                if (string.IsNullOrEmpty(strNameAnlage) || string.IsNullOrWhiteSpace(strNameAnlage)) {
                    m_oAnlage = IXRIRIO.GrafPro.Daten.CurrentProjekt;
                } else {
                    m_oAnlage = IXRIRIO.GrafPro.Daten.GetProjekt(strNameAnlage);
                }
                // Stored before the graphic is loaded; every later read or write of the two stores
                // uses this key unless a caller passes its own format.
                m_strGrafikFormat = strGrafikFormat;

                // Für die aktuelle Grafik alle KonfiguriertenDatenpunkte einlesen!!!
                CSaGPItemVisuObjektGrafik oItemGrafik = m_oAnlage.VISUAL_ENUM.GetItemGrafik(uiID);
                // The editor's view of configured data points starts from the value stored on the
                // graphic. Changes stay in this object until GetEditorManagerData serialises it.
                m_oConfiguredDP = new ListConfiguredAnimation(oItemGrafik.VisuConfiguredDP);
                // Loaded the same way for multi-language texts. If the graphic lookup returned
                // null, the property access throws, and the catch below reports it as a missing
                // project.
                m_oMultiLang = new VecEditorMultiLanguage(oItemGrafik.VisuMultiLang);
            } catch (Exception) {
                // The message names only the project, even when the graphic lookup or one of the
                // two store constructors failed.
                throw new Exception("ProxyData not valid (no project)");
            }
        }//(2) ProxyDataGrafikEditor

        #endregion

        #region Destructor
        /// <summary>
        /// Empty body: calling it releases nothing and leaves the instance fully usable afterwards.
        /// </summary>
        public void Dispose()
        {

        }
        #endregion

        #region Implementation of Interface IVecEditorManager
        /// <summary>
        /// Returns zipped JSON only for the stores whose change flag is set; an unchanged store
        /// yields null, so callers can tell changed data from unchanged data. The result is true on
        /// every path, and the flags are not cleared here, so calling it twice gives the same
        /// strings twice.
        /// </summary>
        public bool GetEditorManagerData(out string strConfiguredDP, out string strMultiLang)
        {
            // Chained assignment: both out values start as null and keep that value for unchanged
            // stores.
            strConfiguredDP = strMultiLang = null;            
            
            if (m_bIsChangedConfiguredDP) {
                // The configured-animation store is serialised with the argument true; the
                // multi-language store below uses the parameterless overload.
                strConfiguredDP = m_oConfiguredDP.GetZippedJsonString(true);
            }
            if (m_bIsChangedMultiLang) {
                strMultiLang = m_oMultiLang.GetZippedJsonString();
            }
            return true;
        }
        #endregion

        #region Implementation of Interface IRequestDatenpunkte Voraussetzung für das Editieren von Events

        // ************************************************************************
        public static void CreateListVisuObjectFromHierachie(List<KeyValuePair<string, ItemDpVisuGrid>> listResult,
                                                             Hashtable tabSVGs,
                                                             ArrayList listHierarchie,
                                                             string strPrevPath)
        {
            // Walks one level of the visu hierarchy and appends one (path, ItemDpVisuGrid) pair
            // per found object, recursing into nodes. The path is the parent path plus a tab plus
            // the plan name: starting from "" with plans "Halle" and then "Lüftung" gives
            // "\tHalle" and then "\tHalle\tLüftung". An entry whose GUID has no
            // CSaGPItemVisuObjektData in tabSVGs is skipped together with its whole subtree.
            foreach (TreeViewVisuPMHierarchie.ItemVisuHierarchie oItemVisuHierarchie in listHierarchie) {
                // The Hashtable indexer yields null for a missing key, and the as-cast yields null
                // for a value of another type; both cases fall through the null check below.
                CSaGPItemVisuObjektData oSVGobjectData = tabSVGs[oItemVisuHierarchie.DatenBlattGUID] as CSaGPItemVisuObjektData;
                if (oSVGobjectData != null) {
                    // Built once per entry and used for the entry itself, for all its grid items
                    // and as the prefix for its children.
                    string strPath = strPrevPath + "\t" + oSVGobjectData.NamePlan;
                    #region if -> Untergeordnete Grafik!!!
                    // A sub-graphic adds a single entry (index -1, its graphic ID, its name and an
                    // empty fourth argument) and is not descended into, even when the hierarchy
                    // item is a node.
                    if (oSVGobjectData.IsGrafik) {
                        ItemDpVisuGrid oItemDpSVG = new ItemDpVisuGrid(-1, oSVGobjectData.IdGrafik, oSVGobjectData.Name, "");
                        listResult.Add(new KeyValuePair<string, ItemDpVisuGrid>(strPath, oItemDpSVG));

                    #endregion
                        #region else -> kein Grafik   
                    } else {
                        #region if() 
                        // A node that is not a graphic contributes no entry of its own; its
                        // children are listed under the extended path.
                        if (oItemVisuHierarchie is TreeViewVisuPMHierarchie.ItemNodeVisuHierarchie) {
                            CreateListVisuObjectFromHierachie(listResult, tabSVGs, ((TreeViewVisuPMHierarchie.ItemNodeVisuHierarchie)oItemVisuHierarchie).SubHierarchie, strPath);
                            #endregion
                        } else if (oItemVisuHierarchie != null) {
                            // A leaf that is not a graphic stores its grid rows in VisuCfgValue.
                            // Each deserialised row becomes one entry, and all rows share the
                            // leaf's path.
                            ArrayList listVisuTreeData = FormVisuGrid.DeserializeVisuData(oSVGobjectData.VisuCfgValue);
                            if (listVisuTreeData != null) {
                                foreach (object objVisuData in listVisuTreeData) {
                                    // ConvertTo is called through the ItemDpVisuGrid type name and
                                    // the result is narrowed with as, so an object that cannot be
                                    // converted is added as null.
                                    ItemDpVisuGrid oItemDpSVG = ItemDpVisuGrid.ConvertTo(objVisuData, typeof(ItemDpVisuGrid)) as ItemDpVisuGrid;
                                    listResult.Add(new KeyValuePair<string, ItemDpVisuGrid>(strPath, oItemDpSVG));
                                }
                            }
                        }
                    }
                    #endregion
                }
            }
        }
                                                             
        // ************************************************************************
        public Dictionary<uint, ItemDpObject> CompleteTabDP(Dictionary<uint, ItemDpObject> tab)
        {
            // Fills only keys that are already in tab: every project object whose ID is not a key
            // is ignored, and keys that match nothing keep their old values. The passes run in a
            // fixed order (signals, parameters, list-parameter entries, Kennlinien, DSP graphics);
            // if two passes match the same ID, the later one wins. Returns the same dictionary
            // that was passed in, or null when there is no project.
            if (m_oAnlage != null) {
                // Signal pass: the description comes from Object_Description, and the type is the
                // signal's Object_Type converted to text.
                List<CSaGPItemDatenpunkt> listDP = m_oAnlage.FbCfg.SIG.GetListAllSig();
                foreach (CSaGPItemDatenpunkt oItemDP in listDP) {
                    // ContainsKey makes this a lookup-and-replace; the dictionary never grows
                    // here.
                    if (tab.ContainsKey(oItemDP.Id)) {
                        tab[oItemDP.Id] = new ItemDpObject(oItemDP.Id,
                                                           oItemDP.Name,
                                                           oItemDP.Object_Type.ToString(),
                                                           oItemDP.Object_Description,
                                                           oItemDP.Properties,
                                                           oItemDP.Text);
                    }
                }

                #region   // Parameter
                // Parameter pass. Compared with the signal call, three more constructor arguments
                // are passed: true, whether the parameter is a list parameter, and false. GetList
                // uses the same arguments.
                List<CSaGPItemParameter> listPara = m_oAnlage.FbCfg.PARA.GetListAllPara();
                foreach (CSaGPItemParameter oPara in listPara) {
                    if (tab.ContainsKey(oPara.Id)) {
                        tab[oPara.Id] = new ItemDpObject(oPara.Id,
                                                         oPara.Name,
                                                         oPara.Object_Type.ToString(),
                                                         oPara.Object_Description,
                                                         oPara.Properties,
                                                         oPara.Text, true, oPara is CSaGPItemListenParameter, false);
                    }
                    #region if -> ListenParaList Datenpunkt           

                    // Wenn es sich um einen ListenParameter handelt, dann den Datenpunkt OID + 0..n
                    if (oPara is CSaGPItemListenParameter) {
                        // Entries are numbered from 1 to NumItem, and missing numbers are skipped.
                        // Example: NumItem 3 with keys 1 and 3 present checks two entries. This
                        // check runs for every list parameter, whether or not the parameter's own
                        // ID was in tab.
                        TabParaField tabWerteFeld = ((CSaGPItemListenParameter)oPara).WerteFeld;
                        // Alle Listenelemente von 1 bis NumItems holen
                        for (uint i = 1; i <= tabWerteFeld.NumItem; i++) {
                            // Wenn das Element vorhanden ist, dann
                            if (tabWerteFeld.ContainsKey(i)) {
                                // Den Datenpunkt einlesen
                                TabParaFieldItem tabParaFieldItem = tabWerteFeld[i] as TabParaFieldItem;
                                // The as-cast skips a slot that holds some other type.
                                if (tabParaFieldItem != null) {
                                    if (tab.ContainsKey(tabParaFieldItem.ItemId)) {

                                        // An entry with its own properties keeps them. A blank
                                        // entry inherits the parent's properties with the list tag
                                        // renamed to the matching single-value tag, for example
                                        // "<ANALOG_LIST" becomes "<ANALOG_VALUE". Only the first
                                        // matching kind in the order analog, binary, multistate is
                                        // renamed, and Replace renames every occurrence of that
                                        // tag. The same renaming appears in GetListLParaItem and
                                        // GetPropertiesFromListenParameterItem; keep all three in
                                        // step.
                                        string strPropertyPara1Item = tabParaFieldItem.Eigenschaften;
                                        if (string.IsNullOrWhiteSpace(strPropertyPara1Item)) {
                                            strPropertyPara1Item = oPara.Eigenschaften;
                                            if (strPropertyPara1Item.Contains("<ANALOG_LIST")) {
                                                strPropertyPara1Item = strPropertyPara1Item.Replace("<ANALOG_LIST", "<ANALOG_VALUE");
                                            } else if (strPropertyPara1Item.Contains("<BINARY_LIST")) {
                                                strPropertyPara1Item = strPropertyPara1Item.Replace("<BINARY_LIST", "<BINARY_VALUE");
                                            } else if (strPropertyPara1Item.Contains("<MULTISTATE_LIST")) {
                                                strPropertyPara1Item = strPropertyPara1Item.Replace("<MULTISTATE_LIST", "<MULTISTATE_VALUE");
                                            }
                                        }
                                        
                                        // The display name is the parent name plus the entry
                                        // number padded to three digits, so entry 7 of "Sollwert"
                                        // becomes "Sollwert [007]". The type text is empty, and
                                        // the description is the entry's Kommentar.
                                        tab[tabParaFieldItem.ItemId] = new ItemDpObject(tabParaFieldItem.ItemId,
                                                                                        oPara.Name + " [" + tabParaFieldItem.Nr.ToString("D3") + "]",
                                                                                        "",
                                                                                        tabParaFieldItem.Kommentar,
                                                                                        strPropertyPara1Item,
                                                                                        tabParaFieldItem.Text);
                                    }
                                }
                            }
                        }
                    }
                    #endregion
                } // foreach (CSaGPItemParameter oPara in listPara)

                #endregion   // Parameter

                #region   // Kennlinien
                // Kennlinien get the type text of ID_KENNER_34_TREND and the trailing arguments
                // false, false, true, the same as in GetList.
                List<CSaGProItemKennlinie> listAllKennlinien = m_oAnlage.FbCfg.Kennlinie.GetListAllKennlinien();

                foreach (CSaGProItemKennlinie oKennlinie in listAllKennlinien) {
                    if (tab.ContainsKey(oKennlinie.ID)) {
                        tab[oKennlinie.ID] = new ItemDpObject(oKennlinie.ID,
                                                              oKennlinie.Name,
                                                              IDKenner.ID_KENNER_34_TREND.ToString(),
                                                              oKennlinie.Kommentar,
                                                              oKennlinie.Eigenschaften,
                                                              oKennlinie.Text, false, false, true);
                    }
                }
                #endregion   // Kennlinien

                #region   // Visu-Objekten, innerhalb von Grafiken 
                // The argument here is true, while GetSVGs asks the same method with false.
                List<KeyValuePair<uint, CSaGPItemVisuObjektGrafik>> listVisuGrafikObjects = 
                    m_oAnlage.VISUAL_ENUM.GetListVisuObjektGrafik(true);
                if (listVisuGrafikObjects.Count > 0) {
                    foreach (KeyValuePair<uint, CSaGPItemVisuObjektGrafik> oItemVisuGrafikObject in listVisuGrafikObjects) {
                        // Only objects whose ID carries the DSP kenner are taken from this list;
                        // entries of any other kind are ignored even when their ID is in tab.
                        if (IdMgr.GetKennerFromID(oItemVisuGrafikObject.Value.ID) == IDKenner.ID_KENNER_33_DSP) {
                            if (tab.ContainsKey(oItemVisuGrafikObject.Value.ID)) {
                                // The description is taken from the object's Text, read as JSON
                                // text under "DefaultKommentar" for the current language, with ""
                                // as the fallback.
                                string strKommentar = SaTextExt.GetFromJsonStringEx(oItemVisuGrafikObject.Value.Text, "DefaultKommentar", "",
                                    IXRIRIO.E33_Utils.GrafPro.LangUtils.Language);
                                tab[oItemVisuGrafikObject.Value.ID] = new ItemDpObject(oItemVisuGrafikObject.Value.ID,
                                                                                        oItemVisuGrafikObject.Value.Name,
                                                                                        IDKenner.ID_KENNER_33_DSP.ToString(),
                                                                                        strKommentar,
                                                                                        oItemVisuGrafikObject.Value.Eigenschaften,
                                                                                        oItemVisuGrafikObject.Value.Text);
                            }
                        }
                    }
                }
                #endregion   // Visu-Objekten, innerhalb von Grafiken 
                // The caller's dictionary, now with matching values replaced.
                return tab;
            } else {
                // No project: null here, while the GetList methods return an empty list instead.
                return null;
            }
        }//(5) CompleteTabDP

        // ************************************************************************
        public ItemDpSelectorList GetList(List<string> listFilter = null)
        {

            // Built from listFilter even when it is null; every candidate below is tested against
            // this one filter object with UseFilter.
            ItemDpObject.FilterObject oFilterObject = new ItemDpObject.FilterObject(listFilter);
            // Returned empty when there is no project, never null.
            ItemDpSelectorList oItemDpSelectorList = new ItemDpSelectorList();
            if (m_oAnlage != null) {
                // Signals, then parameters, then Kennlinien are added in this order.
                // List-parameter entries and visu graphics are not part of this list;
                // GetListLParaItem and GetSVGs provide those.
                List<CSaGPItemDatenpunkt> listDatenpunkt = m_oAnlage.FbCfg.SIG.GetListAllSig();
                foreach (CSaGPItemDatenpunkt oItemDatenpunkt in listDatenpunkt) {
                    ItemDpObject oItemDpObject = new ItemDpObject(oItemDatenpunkt.Id,
                                                                  oItemDatenpunkt.Name,
                                                                  oItemDatenpunkt.Object_Type.ToString(),
                                                                  oItemDatenpunkt.Object_Description,
                                                                  oItemDatenpunkt.Properties,
                                                                  oItemDatenpunkt.Text);

                    if (oItemDpObject.UseFilter(oFilterObject)) {
                        // The image key comes from the ID alone. It is registered with AddImage
                        // before each item that refers to it, so the same key may be passed many
                        // times.
                        string strImage = IdMgr.GetImageStringFromID(oItemDpObject.Id);
                        oItemDpSelectorList.AddImage(strImage, ImageLib.GetInstanceImage(strImage));

                        // The list's comment column shows Kommentar, while the ItemDpObject
                        // carries Object_Description as its description.
                        string strComment = oItemDatenpunkt.Kommentar;
                        oItemDpSelectorList.AddItemEx(oItemDpObject, strComment, strImage);
                    }
                }

                #region   // Parameter
                // Parameters are built with the same constructor arguments as in CompleteTabDP, so
                // both paths describe a parameter the same way.
                List<CSaGPItemParameter> listPara = m_oAnlage.FbCfg.PARA.GetListAllPara();
                foreach (CSaGPItemParameter oPara in listPara) {
                    ItemDpObject oItemDpObject = new ItemDpObject(oPara.Id,
                                                                  oPara.Name,
                                                                  oPara.Object_Type.ToString(),
                                                                  oPara.Object_Description,
                                                                  oPara.Properties,
                                                                  oPara.Text, true, oPara is CSaGPItemListenParameter, false);
                    if (oItemDpObject.UseFilter(oFilterObject)) {
                        string strImage = IdMgr.GetImageStringFromID(oItemDpObject.Id);
                        oItemDpSelectorList.AddImage(strImage, ImageLib.GetInstanceImage(strImage));

                        string strComment = oPara.Kommentar;
                        oItemDpSelectorList.AddItemEx(oItemDpObject, strComment, strImage);
                    }
                }
                #endregion   // Parameter

                #region   // Kennlinien
                // Kennlinien have no Object_Type; they are typed as ID_KENNER_34_TREND and use
                // Kommentar both as the description and as the comment.
                List<CSaGProItemKennlinie> listAllKennlinien = m_oAnlage.FbCfg.Kennlinie.GetListAllKennlinien();

                foreach (CSaGProItemKennlinie oKennlinie in listAllKennlinien) {
                    ItemDpObject oItemDpObject = new ItemDpObject(oKennlinie.ID,
                                                                  oKennlinie.Name,
                                                                  IDKenner.ID_KENNER_34_TREND.ToString(),
                                                                  oKennlinie.Kommentar,
                                                                  oKennlinie.Eigenschaften,
                                                                  oKennlinie.Text, false, false, true);
                    if (oItemDpObject.UseFilter(oFilterObject)) {
                        string strImage = IdMgr.GetImageStringFromID(oItemDpObject.Id);
                        oItemDpSelectorList.AddImage(strImage, ImageLib.GetInstanceImage(strImage));

                        string strComment = oKennlinie.Kommentar;
                        oItemDpSelectorList.AddItemEx(oItemDpObject, strComment, strImage);
                    }
                }
                #endregion   // Kennlinien
            }
            return oItemDpSelectorList;
        }//(5) GetList

        // ************************************************************************
        public ItemDpSelectorList GetListLParaItem(uint uiID)
        {
            // Lists the entries of one list parameter without filtering. The result is empty when
            // there is no project, when the ID is not a list parameter or when no slot holds an
            // entry.
            ItemDpSelectorList oItemDpSelectorList = new ItemDpSelectorList();
            if (m_oAnlage != null) {
                CSaGPItemListenParameter oItemListenParameter = m_oAnlage.FbCfg.PARA.GetParameter(uiID) as CSaGPItemListenParameter;
                if (oItemListenParameter != null) {
                    TabParaField tabWerteFeld = oItemListenParameter.WerteFeld;
                    // Same walk as in CompleteTabDP: numbers 1 to NumItem, with missing ones
                    // skipped.
                    for (uint i = 1; i <= tabWerteFeld.NumItem; i++) {
                        if (tabWerteFeld.ContainsKey(i)) {
                            TabParaFieldItem oParaFieldItem = tabWerteFeld[i] as TabParaFieldItem;
                            if (oParaFieldItem != null) {
                                // Blank entry properties inherit the parent's, with the list tag
                                // renamed as in CompleteTabDP.
                                string strPropertyPara1Item = oParaFieldItem.Eigenschaften;
                                if (string.IsNullOrWhiteSpace(strPropertyPara1Item)) {
                                    strPropertyPara1Item = oItemListenParameter.Eigenschaften;
                                    if (strPropertyPara1Item.Contains("<ANALOG_LIST")) {
                                        strPropertyPara1Item = strPropertyPara1Item.Replace("<ANALOG_LIST", "<ANALOG_VALUE");
                                    } else if (strPropertyPara1Item.Contains("<BINARY_LIST")) {
                                        strPropertyPara1Item = strPropertyPara1Item.Replace("<BINARY_LIST", "<BINARY_VALUE");
                                    } else if (strPropertyPara1Item.Contains("<MULTISTATE_LIST")) {
                                        strPropertyPara1Item = strPropertyPara1Item.Replace("<MULTISTATE_LIST", "<MULTISTATE_VALUE");
                                    }
                                }
                                // The name is only the three-digit number, for example "012",
                                // without the parent name that CompleteTabDP adds, because this
                                // list belongs to a single parameter.
                                ItemDpObject oItemDpObject = new ItemDpObject(oParaFieldItem.ItemId,
                                                                              oParaFieldItem.Nr.ToString("D3"),
                                                                              "",
                                                                              oParaFieldItem.Kommentar,
                                                                              strPropertyPara1Item,
                                                                              oParaFieldItem.Text);
                                // Each entry gets its image from its own item ID.
                                string strImage = IdMgr.GetImageStringFromID(oItemDpObject.Id);
                                oItemDpSelectorList.AddImage(strImage, ImageLib.GetInstanceImage(strImage));

                                string strComment = oParaFieldItem.Kommentar;
                                oItemDpSelectorList.AddItemEx(oItemDpObject, strComment, strImage);
                            }
                        }
                    }
                }
            }
            return oItemDpSelectorList;
        }//(6) GetList

        // ************************************************************************
        public KeyValuePair<string, Dictionary<string, ItemDpSelectorList>> GetKatLists(List<string> listFilter = null)
        {
            // Returns one category tree: the key is the fixed text "GRAFPRO", and the dictionary
            // maps translated category titles to selector lists. Without a project the dictionary
            // stays empty.
            ItemDpObject.FilterObject oFilterObject = new ItemDpObject.FilterObject(listFilter);
            // The KeyValuePair itself cannot be changed, but its dictionary can, so categories are
            // added through oResult.Value below.
            KeyValuePair<string, Dictionary<string, ItemDpSelectorList>> oResult = new KeyValuePair<string, Dictionary<string, ItemDpSelectorList>>("GRAFPRO", new Dictionary<string, ItemDpSelectorList>());
            if (m_oAnlage != null) {

                // Signal category: same item construction and filtering as in GetList.
                List<CSaGPItemDatenpunkt> listDatenpunkt = m_oAnlage.FbCfg.SIG.GetListAllSig();
                ItemDpSelectorList oCtrl1 = new ItemDpSelectorList();
                foreach (CSaGPItemDatenpunkt oItemDatenpunkt in listDatenpunkt) {
                    ItemDpObject oItemDpObject = new ItemDpObject(oItemDatenpunkt.Id,
                                                                  oItemDatenpunkt.Name,
                                                                  oItemDatenpunkt.Object_Type.ToString(),
                                                                  oItemDatenpunkt.Object_Description,
                                                                  oItemDatenpunkt.Properties,
                                                                  oItemDatenpunkt.Text);

                    if (oItemDpObject.UseFilter(oFilterObject)) {
                        string strImage = IdMgr.GetImageStringFromID(oItemDpObject.Id);
                        oCtrl1.AddImage(strImage, ImageLib.GetInstanceImage(strImage));
                        string strComment = oItemDatenpunkt.Kommentar;
                        oCtrl1.AddItemEx(oItemDpObject, strComment, strImage);
                    }
                }
                // The category key is the translated title, so it depends on the active language.
                oResult.Value.Add(LangUtils.Translate("VISU.Signale"), oCtrl1);


                #region   // Parameter
                // Parameter category. Unlike GetList, parameters here are built without the three
                // trailing constructor arguments.
                List<CSaGPItemParameter> listPara = m_oAnlage.FbCfg.PARA.GetListAllPara();
                ItemDpSelectorList oCtrl2 = new ItemDpSelectorList();
                foreach (CSaGPItemParameter oPara in listPara) {
                    ItemDpObject oItemDpObject = new ItemDpObject(oPara.Id,
                                                                  oPara.Name,
                                                                  oPara.Object_Type.ToString(),
                                                                  oPara.Object_Description,
                                                                  oPara.Properties,
                                                                  oPara.Text);
                    if (oItemDpObject.UseFilter(oFilterObject)) {
                        string strImage = IdMgr.GetImageStringFromID(oItemDpObject.Id);
                        oCtrl2.AddImage(strImage, ImageLib.GetInstanceImage(strImage));
                        string strComment = oPara.Kommentar;
                        oCtrl2.AddItemEx(oItemDpObject, strComment, strImage);
                    }
                }
                // Only two categories are produced here; Kennlinien, list-parameter entries and
                // graphics are not part of this tree.
                oResult.Value.Add(LangUtils.Translate("VISU.Parameter"), oCtrl2);
                #endregion   // Parameter

            }
            return oResult;
        }//(6) GetList

        // ************************************************************************
        public ItemDpSelectorList GetSVGs(List<string> listFilter = null)
        {
            // Lists all visu graphics of the project, each typed as DSP, with an empty description
            // and empty properties.
            ItemDpObject.FilterObject oFilterObject = new ItemDpObject.FilterObject(listFilter);
            ItemDpSelectorList oItemDpSelectorList = new ItemDpSelectorList();
            if (m_oAnlage != null) {
                // Measures only the list building, for the debug trace below.
                Stopwatch oStopWatch = new Stopwatch();
                oStopWatch.Start();
                // The argument is false here, while CompleteTabDP calls the same method with true.
                List<KeyValuePair<uint, CSaGPItemVisuObjektGrafik>> listVisuGrafikObjects = 
                    m_oAnlage.VISUAL_ENUM.GetListVisuObjektGrafik(false);
                foreach (KeyValuePair<uint, CSaGPItemVisuObjektGrafik> oItemVisuGrafikObject in listVisuGrafikObjects) {
                    ItemDpObject oItemDpObject = new ItemDpObject(oItemVisuGrafikObject.Value.ID,
                                                                  oItemVisuGrafikObject.Value.Name,
                                                                  IDKenner.ID_KENNER_33_DSP.ToString(),
                                                                  "",
                                                                  "",
                                                                  oItemVisuGrafikObject.Value.Text);
                    string strImage = IdMgr.GetImageStringFromID(oItemDpObject.Id);
                    oItemDpSelectorList.AddImage(strImage, ImageLib.GetInstanceImage(strImage));

                    // The comment column is filled from the graphic's Text, read as JSON under
                    // "DefaultKommentar" for the current language, with "" as the fallback.
                    string strComment = SaTextExt.GetFromJsonStringEx(oItemVisuGrafikObject.Value.Text, "DefaultKommentar", "",
                                        IXRIRIO.E33_Utils.GrafPro.LangUtils.Language);
                    oItemDpSelectorList.AddItemEx(oItemDpObject, strComment, strImage);
                }
                // "f3" gives milliseconds with three decimals, for example 12.3456 becomes
                // "12.346".
                string strSplitTime = oStopWatch.GetSplitTimeInMilliseconds().ToString("f3");
                GProTraceMsg.Debug.Send("GetSVGs(): Create List VisuData = " + strSplitTime + " ms");
            }
            return oItemDpSelectorList;
        }//(7) GetSVGs

        // ************************************************************************
        public int GetFromDP(out string strIPAdress, out uint uiStation, uint uiIdDP)
        {
            // Throws NotSupportedException on every call; this class gives no address or station
            // for a data point.
            uiStation = 0;
            strIPAdress = "";
            throw new NotSupportedException("DlgFrmXamlVecEditor::GetFromDP(): This Method ist not supportet in this Class");
        }//(8)[BG] GetFromDP

        // ************************************************************************
        protected int GetPropertiesFromListenParameterItem(out string strName, out string strDescription, out string strProperties,
            out string strTyp, out string strSubTyp, IDKenner kennerDP, uint uiIdDP)
        {
            // Describes one list-parameter entry by its own ID. The name is the parent's object
            // number, a space and the entry number in brackets: "P12" with entry 5 gives "P12
            // [005]", and an empty number gives "[005]". Returns 1 for the six known list kenners
            // and -1 otherwise; name, description and properties may already be filled when -1 is
            // returned.
            strName = strDescription = strProperties = strTyp = strSubTyp = "";
            string strONr;
            uint uiParaID;
            // Besides the entry, this returns the parent parameter's ID and object number through
            // the out arguments.
            TabParaFieldItem oTabParaFieldItem = m_oAnlage.FbCfg.PARA.GetItemListenParameter(out uiParaID, out strONr, uiIdDP);
            if (oTabParaFieldItem != null) {
                strName = (strONr.Length > 0 ? strONr + " " : "") + "[" + oTabParaFieldItem.Nr.ToString("D3") + "]";
                strProperties = oTabParaFieldItem.Eigenschaften;
                strDescription = oTabParaFieldItem.Kommentar;

                #region if -> Properties leer? => Properties aus CSaGPItemListenParameter ermitteln und Entsprechenden Objektname zuweisen!
                // Blank properties are taken from the parent list parameter, with the list tag
                // renamed as in CompleteTabDP; if the parent is missing or is not a list
                // parameter, they stay blank.
                if (!(strProperties.Trim().Length > 0)) {
                    CSaGPItemParameter oItemParaParent = m_oAnlage.FbCfg.PARA.GetParameter(uiParaID);
                    if (oItemParaParent != null && oItemParaParent is CSaGPItemListenParameter) {
                        string strPropertyPara1Item = ((CSaGPItemListenParameter)oItemParaParent).Eigenschaften;
                        if (strPropertyPara1Item.Contains("<ANALOG_LIST")) {
                            strPropertyPara1Item = strPropertyPara1Item.Replace("<ANALOG_LIST", "<ANALOG_VALUE");
                        } else if (strPropertyPara1Item.Contains("<BINARY_LIST")) {
                            strPropertyPara1Item = strPropertyPara1Item.Replace("<BINARY_LIST", "<BINARY_VALUE");
                        } else if (strPropertyPara1Item.Contains("<MULTISTATE_LIST")) {
                            strPropertyPara1Item = strPropertyPara1Item.Replace("<MULTISTATE_LIST", "<MULTISTATE_VALUE");
                        }
                        strProperties = strPropertyPara1Item;
                    }
                }
                #endregion

                // Analog lists map to ANALOG/DOUBLE. Binary lists and the two LCP kenners map to
                // BINARY/INT32.
                if (kennerDP == IDKenner.ID_KENNER_23_LPARA || kennerDP == IDKenner.ID_KENNER_21_LSIG) {
                    strTyp = "ANALOG";
                    strSubTyp = "DOUBLE";
                    return 1;
                } else if (kennerDP == IDKenner.ID_KENNER_26_LPARB || kennerDP == IDKenner.ID_KENNER_24_LSIGB) {
                    strTyp = "BINARY";
                    strSubTyp = "INT32";
                    return 1;
                } else if (kennerDP == IDKenner.ID_KENNER_61_LCP || kennerDP == IDKenner.ID_KENNER_59_LCPHIST) {
                    strTyp = "BINARY";
                    strSubTyp = "INT32";
                    return 1;
                }
            }
            return -1;
        }
        // ************************************************************************
        public int GetPropertiesFromDP(out string strName, out string strDescription, out string strProperties, out string strKenner,
            out string strTyp, out string strSubTyp, out string strEinheit, out string strUG, out string strOG, out string strCntElem,
            uint uiIdDP)                                     // According to "BACnet_Object_Type"
        {
            // Every out value starts as "", so callers get empty strings, not null, for anything a
            // branch does not set.
            strCntElem = strOG = strUG = strEinheit = strSubTyp = strTyp = strProperties = strDescription = strName = "";

            // strKenner and strTyp both start as the kenner's name; strTyp keeps that value unless
            // a branch below replaces it. This uses the static IdMgr, while the branch choice
            // below uses the project's IdMgr.
            strKenner = strTyp = IdMgr.GetKennerFromID(uiIdDP).ToString();
            if (m_oAnlage != null) {
                Ixririo_BACnetXmlAtt ixririo_BACnetXmlAtt = null;

                // The kenner decides the branch: DSP graphics, trend curves, known list kenners,
                // or a generic lookup for everything else. Each branch returns 1 when found and
                // otherwise falls through to -1.
                IDKenner kenner = m_oAnlage.IdMgr.KennerFromID(uiIdDP);
                // A visu graphic is described by its name, its localised DefaultKommentar and its
                // properties. Exceptions are swallowed, and the finally block writes one trace
                // line with the elapsed time on every path.
                if (kenner == IDKenner.ID_KENNER_33_DSP) {
                    #region if -> IVisuGrafik ist
                    Stopwatch oStopWatch = new Stopwatch();
                    oStopWatch.Start();
                    try {
                        CSaGPItemVisuObjektGrafik oItemVisuGrafik = m_oAnlage.VISUAL_ENUM.GetItemGrafik(uiIdDP);
                        if (oItemVisuGrafik != null) {
                            strName = oItemVisuGrafik.Name;

                            strDescription = SaTextExt.GetFromJsonStringEx(oItemVisuGrafik.Text, "DefaultKommentar", "",
                                IXRIRIO.E33_Utils.GrafPro.LangUtils.Language);
                            strProperties = oItemVisuGrafik.Eigenschaften;
                            strTyp = IDKenner.ID_KENNER_33_DSP.ToString();
                            // Returning from inside try still runs the finally block, so the trace
                            // line is written with [FIND].
                            return 1;
                        }
                    } catch (Exception) {
                    } finally {
                        // [FIND] or [FAIL] depends only on whether a name was set, so a graphic
                        // with an empty name is traced as [FAIL] even though 1 is returned.
                        string strSplitTime = oStopWatch.GetSplitTimeInMilliseconds().ToString("f3");
                        GProTraceMsg.Debug.Send("GetPropertiesFromDP(): Create VisuData " + 
                                                (strName.Length > 0 ?"[FIND]" : "[FAIL]") +" = " + strSplitTime + " ms");
                    }
                    #endregion
                } else if (kenner == IDKenner.ID_KENNER_34_TREND) {
                    #region if -> ILPara3Item ist
                    // Kennlinien: exceptions are swallowed, and a missing curve ends in -1.
                    try {
                        CSaGProItemKennlinie oItemKennlinie = m_oAnlage.FbCfg.Kennlinie.GetKennlinie(uiIdDP);
                        if (oItemKennlinie != null) {
                            strName = oItemKennlinie.Name;
                            strProperties = oItemKennlinie.Eigenschaften;
                            strTyp = IDKenner.ID_KENNER_34_TREND.ToString();
                            strDescription = oItemKennlinie.Kommentar;
                            return 1;
                        }
                    } catch (Exception) {
                    }
                    #endregion
                } else if (kenner == IDKenner.ID_KENNER_23_LPARA || kenner == IDKenner.ID_KENNER_26_LPARB ||
                    kenner == IDKenner.ID_KENNER_61_LCP) {
                    // Kenners 23, 26 and 61 go straight to the entry lookup. Other list kenners,
                    // such as 21, 24 and 59, reach that helper only through the TabParaFieldItem
                    // branch below.
                    return GetPropertiesFromListenParameterItem(out strName, out strDescription, out strProperties,
                        out strTyp, out strSubTyp, kenner, uiIdDP);
                } else {
                    // Generic lookup by ID; the result may be a signal, a parameter or a list
                    // entry, and which one it is decides what follows.
                    object objItem = m_oAnlage.FbCfg.DP(uiIdDP);
                    if (objItem != null && !(objItem is TabParaFieldItem)) {
                        if (objItem is CSaGPItemDatenpunkt) {
                            strName = ((CSaGPItemDatenpunkt)objItem).Name;
                            strProperties = ((CSaGPItemDatenpunkt)objItem).Properties;
                            strDescription = ((CSaGPItemDatenpunkt)objItem).Kommentar;

                            // The type and the limits come from the BACnet attributes held in the
                            // Properties text.
                            ixririo_BACnetXmlAtt = new Ixririo_BACnetXmlAtt(((CSaGPItemDatenpunkt)objItem).Properties);
                        } else if (objItem is CSaGPItemParameter) {
                            strName = ((CSaGPItemParameter)objItem).Name;
                            strProperties = ((CSaGPItemParameter)objItem).Properties;
                            strDescription = ((CSaGPItemParameter)objItem).Kommentar;

                            ixririo_BACnetXmlAtt = new Ixririo_BACnetXmlAtt(((CSaGPItemParameter)objItem).Properties);
                        }
                        if (ixririo_BACnetXmlAtt != null) {
                            // The BACnet type chooses the output. Analog types give units, lower
                            // bound Min_Pres_Value and upper bound Max_Pres_Value. Binary and
                            // multistate types give lower bound "1" and upper bound equal to the
                            // states property, so a states value of "3" gives strUG "1" and strOG
                            // "3".
                            switch (ixririo_BACnetXmlAtt.GetBACnetTyp()) {
                                case BACnet_Object_Type.OBJECT_ANALOG_VALUE: {
                                    strTyp = "ANALOG";
                                    strSubTyp = "DOUBLE";
                                    strEinheit = ixririo_BACnetXmlAtt.GetBACnetProp("Units");
                                    strCntElem = "1";
                                    strUG = ixririo_BACnetXmlAtt.GetBACnetProp("Min_Pres_Value");
                                    strOG = ixririo_BACnetXmlAtt.GetBACnetProp("Max_Pres_Value");
                                    return 1;
                                }
                                case BACnet_Object_Type.OBJECT_BINARY_VALUE:
                                case BACnet_Object_Type.OBJECT_BINARY_VALUE_Multistate: {
                                    strTyp = "BINARY";
                                    strSubTyp = "INT32";
                                    strEinheit = "";
                                    strCntElem = "1";
                                    strUG = "1";
                                    strOG = ixririo_BACnetXmlAtt.GetBACnetProp("states");
                                    return 1;
                                }
                                case BACnet_Object_Type.OBJECT_MULTISTATE_VALUE: {
                                    strTyp = "BINARY";
                                    strSubTyp = "INT32";
                                    strEinheit = "";
                                    strCntElem = "1";
                                    strUG = "1";
                                    strOG = ixririo_BACnetXmlAtt.GetBACnetProp("states");
                                    return 1;
                                }

                                case BACnet_Object_Type.OBJECT_LISTENPARAA: {
                                    strTyp = "ANALOG";
                                    strSubTyp = "DOUBLE";
                                    strEinheit = ixririo_BACnetXmlAtt.GetBACnetProp("Units");
                                    // For list parameters, the element count is WerteFeld.Count,
                                    // the number of entries present, not NumItem.
                                    strCntElem = ((CSaGPItemListenParameter)objItem).WerteFeld.Count.ToString();
                                    strUG = ixririo_BACnetXmlAtt.GetBACnetProp("Min_Pres_Value");
                                    strOG = ixririo_BACnetXmlAtt.GetBACnetProp("Max_Pres_Value");
                                    return 1;
                                }
                                case BACnet_Object_Type.OBJECT_LISTENPARAB: {
                                    strTyp = "BINARY";
                                    strSubTyp = "INT32";
                                    strEinheit = "";
                                    strCntElem = ((CSaGPItemListenParameter)objItem).WerteFeld.Count.ToString();
                                    strUG = "1";
                                    strOG = ixririo_BACnetXmlAtt.GetBACnetProp("states");
                                    return 1;
                                }
                                case BACnet_Object_Type.OBJECT_LISTENPARAM: {
                                    strTyp = "BINARY";
                                    strSubTyp = "INT32";
                                    strEinheit = "";
                                    strCntElem = ((CSaGPItemListenParameter)objItem).WerteFeld.Count.ToString();
                                    strUG = "1";
                                    strOG = ixririo_BACnetXmlAtt.GetBACnetProp("states");
                                    return 1;
                                }
                                // Any other BACnet type returns -1, although name, properties and
                                // description are already filled.
                                default:
                                    return -1;
                            }
                        }
                    } else if (objItem is TabParaFieldItem) {
                        // A list entry found by the generic lookup is passed on with the kenner
                        // from the project's IdMgr, which then decides the type or the -1 result.
                        return GetPropertiesFromListenParameterItem(out strName, out strDescription, out strProperties,
                            out strTyp, out strSubTyp, kenner, uiIdDP);
                    }
                }
            }
            // Reached without a project, for an unknown ID, for a failed graphic or curve lookup,
            // or when no BACnet attributes were built.
            return -1;
        }//(9) GetPropertiesFromDP

        // ************************************************************************
        public Dictionary<int, string> GetErsatztexteFromDP(uint uiIdDP)  // Muss man sich hier raus suchen!!!
        {
            // Returns the substitute texts per state index for binary and multistate objects, and
            // null for every other type, for an unknown ID or without a project.
            if (m_oAnlage != null) {
                Ixririo_BACnetXmlAtt ixririo_BACnetXmlAtt = null;
                // Objects that implement IBACnet_Object give their Properties directly; any other
                // ID is tried as a list-parameter entry.
                IBACnet_Object oBACnetObject3 = m_oAnlage.FbCfg.DP(uiIdDP) as IBACnet_Object;
                if (oBACnetObject3 != null) {
                    ixririo_BACnetXmlAtt = new Ixririo_BACnetXmlAtt(oBACnetObject3.Properties);
                } else {
                    #region else -> evtl. ListenParameterItem???
                    string strONr;
                    uint uiParaID;
                    TabParaFieldItem oTabParaFieldItem = m_oAnlage.FbCfg.PARA.GetItemListenParameter(out uiParaID, out strONr, uiIdDP);
                    if (oTabParaFieldItem != null) {
                        string strPropertyPara1Item = oTabParaFieldItem.Eigenschaften;
                        // Blank entry properties are replaced by the parent's properties without
                        // the list tag renaming used elsewhere; the BACnet type is then read from
                        // that unchanged text.
                        if (!(strPropertyPara1Item.Trim().Length > 0)) {
                            CSaGPItemParameter oItemParaParent = m_oAnlage.FbCfg.PARA.GetParameter(uiParaID);
                            if (oItemParaParent != null && oItemParaParent is CSaGPItemListenParameter) {
                                strPropertyPara1Item = ((CSaGPItemListenParameter)oItemParaParent).Eigenschaften;
                            }
                        }
                        ixririo_BACnetXmlAtt = new Ixririo_BACnetXmlAtt(strPropertyPara1Item);
                    }
                    #endregion
                }

                if (ixririo_BACnetXmlAtt != null) {
                    // Binary-like types always give exactly keys 0 and 1. When TranslateEST
                    // returns null, the fallback text "(0)" or "(1)" is used.
                    switch (ixririo_BACnetXmlAtt.GetBACnetTyp()) {
                        case BACnet_Object_Type.OBJECT_BINARY_VALUE:
                        case BACnet_Object_Type.OBJECT_LISTENPARAB:
                        case BACnet_Object_Type.OBJECT_BINARY_VALUE_Multistate: {
                            Dictionary<int, string> tabErstzext = new Dictionary<int, string>();
                            string Erstzext0 = ManageEST.TranslateEST(0, ixririo_BACnetXmlAtt.txt0, null);
                            string Erstzext1 = ManageEST.TranslateEST(1, ixririo_BACnetXmlAtt.txt1, null);
                            tabErstzext.Add(0, Erstzext0 != null ? Erstzext0 : "(0)");
                            tabErstzext.Add(1, Erstzext1 != null ? Erstzext1 : "(1)");
                            return tabErstzext;
                        }
                        // Multistate-like types give one entry per index from 0 to Size-1, but
                        // only for indices where GetAt succeeds, so the keys can have gaps. The
                        // dictionary is returned even when it is empty.
                        case BACnet_Object_Type.OBJECT_MULTISTATE_VALUE:
                        case BACnet_Object_Type.OBJECT_LISTENPARAM: {
                            Dictionary<int, string> tabErstzext = new Dictionary<int, string>();
                            BACnetAttList oBACnetAttList = ixririo_BACnetXmlAtt.GetBACnetPropMultiStateTxtList();
                            if (oBACnetAttList != null) {
                                string txt = string.Empty;
                                for (int i = 0; i < oBACnetAttList.Size; i++) {
                                    // txt is reused across iterations and filled by reference for
                                    // each index.
                                    if (oBACnetAttList.GetAt(ref txt, (uint)i)) {
                                        string strErstzext = ManageEST.TranslateEST(i, txt, null);
                                        tabErstzext.Add(i, strErstzext);
                                    }
                                }
                            }

                            return tabErstzext;
                        }
                    }
                }
            }
            return null;
        }//(10) GetErsatztexteFromDP

        // ************************************************************************
        public string GetNkFormatFromDP(uint uiIdDP)
        {
            // Returns a .NET numeric format string "F" followed by the number of decimals. Analog
            // values take the decimals from their scroll step; multistate and binary values use
            // "F0"; all other cases return "".
            if (m_oAnlage != null) {
                Ixririo_BACnetXmlAtt ixririo_BACnetXmlAtt = null;
                IBACnet_Object oBACnetObject3 = m_oAnlage.FbCfg.DP(uiIdDP) as IBACnet_Object;
                if (oBACnetObject3 != null) {
                    ixririo_BACnetXmlAtt = new Ixririo_BACnetXmlAtt(oBACnetObject3.Properties);
                } else {
                    #region else -> evtl. TanbelleListenParameter???
                    string strONr;
                    uint uiParaID;
                    TabParaFieldItem oTabParaFieldItem = m_oAnlage.FbCfg.PARA.GetItemListenParameter(out uiParaID, out strONr, uiIdDP);
                    if (oTabParaFieldItem != null) {
                        string strPropertyPara1Item = oTabParaFieldItem.Eigenschaften;
                        if (!(strPropertyPara1Item.Trim().Length > 0)) {
                            CSaGPItemParameter oItemParaParent = m_oAnlage.FbCfg.PARA.GetParameter(uiParaID);
                            if (oItemParaParent != null && oItemParaParent is CSaGPItemListenParameter) {
                                strPropertyPara1Item = ((CSaGPItemListenParameter)oItemParaParent).Eigenschaften;
                            }
                        }
                        ixririo_BACnetXmlAtt = new Ixririo_BACnetXmlAtt(strPropertyPara1Item);
                    }
                    #endregion
                }
                if (ixririo_BACnetXmlAtt != null) {
                    BACnet_Object_Type eTyp = ixririo_BACnetXmlAtt.GetBACnetTyp();
                    if (eTyp == BACnet_Object_Type.OBJECT_ANALOG_VALUE || eTyp == BACnet_Object_Type.OBJECT_LISTENPARAA) {
                        object objScrollSchritt = null;
                        // A ScrollSchritt property is converted to double and mapped to a known
                        // step; without that property, the default step is used.
                        if (ixririo_BACnetXmlAtt.IsBACnetPropAvailable("ScrollSchritt")) {
                            double dScrollSchritt = GpConvert.ToDouble(ixririo_BACnetXmlAtt.GetBACnetProp("ScrollSchritt"));
                            objScrollSchritt = GrafProScrollSchritte.GetScrollSchritt(dScrollSchritt);
                        } else
                            objScrollSchritt = GrafProScrollSchritte.GetDefaultScrollSchritt;
                        // Only a KeyValuePair<string, double> produces a format; any other object,
                        // or null, falls through to "".
                        if (objScrollSchritt != null && objScrollSchritt is KeyValuePair<string, double>) {
                            int iNk = GrafProScrollSchritte.GetNKSfromScrollSchritt((KeyValuePair<string, double>)objScrollSchritt);
                            // Example: if the step gives 2 decimals, the result is "F2", which
                            // formats 3.14159 as "3.14".
                            string strNkFormat = "F" + iNk.ToString();
                            return strNkFormat;
                        }
                    } else if (eTyp == BACnet_Object_Type.OBJECT_MULTISTATE_VALUE || eTyp == BACnet_Object_Type.OBJECT_LISTENPARAM) {
                        return "F0";
                    } else if (eTyp == BACnet_Object_Type.OBJECT_BINARY_VALUE || eTyp == BACnet_Object_Type.OBJECT_LISTENPARAB) {
                        return "F0";
                    }
                }
            }
            return "";
        }//(11) GetNkFormatFromDP

        // ************************************************************************
        public void SetUsedDPinSVG(uint uiID, uint uiIdGrafikPage) { }//(12) SetUsedDPinSVG

        // ************************************************************************
        public Dictionary<string, ItemDpObject> GetFromDpName(Dictionary<string, ItemDpObject> tab)
        {
            // Looks up every key of tab by name and overwrites its value. Keys that are not found
            // keep their old values. Returns the same dictionary, unchanged when there is no
            // project.
            if (m_oAnlage != null) {
                // The keys are copied into a list first, so the loop does not enumerate the
                // dictionary it writes to.
                List<string> tabKeys = tab.Select(kvp => kvp.Key).ToList();
                foreach (string id in tabKeys) {
                    // This is the string overload of DP, so the keys are looked up as names, not
                    // as numeric IDs.
                    object oItem = m_oAnlage.FbCfg.DP(id);
                    if (oItem != null) {
                        // Stays null for a found object that is none of the three handled types,
                        // and that null is then stored under the key.
                        ItemDpObjectEx oItemResult = null;
                        if (oItem is CSaGPItemDatenpunkt) {
                            CSaGPItemDatenpunkt oItemDatenpunkt = (CSaGPItemDatenpunkt)oItem;
                            oItemResult = new ItemDpObjectEx(oItemDatenpunkt.Id,
                                                             oItemDatenpunkt.Name,
                                                             oItemDatenpunkt.Typ,
                                                             oItemDatenpunkt.Object_Description,
                                                             oItemDatenpunkt.Properties,
                                                             oItemDatenpunkt.Text,
                                                             oItemDatenpunkt.ScrollSchritt,
                                                             oItemDatenpunkt.SecurityRole);
                        } else if (oItem is CSaGPItemParameter) {
                            CSaGPItemParameter oItemParameter = (CSaGPItemParameter)oItem;
                            oItemResult = new ItemDpObjectEx(oItemParameter.Id, 
                                                             oItemParameter.Name, 
                                                             oItemParameter.Typ, 
                                                             oItemParameter.Object_Description, 
                                                             oItemParameter.Properties, 
                                                             oItemParameter.Text,
                                                             oItemParameter.ScrollSchritt,
                                                             oItemParameter.SecurityRole);
                        } else if (oItem is TabParaFieldItem) {
                            TabParaFieldItem oTabParaFieldItem = (TabParaFieldItem)oItem;
                            // List entries have no name, type or description of their own here,
                            // and their scroll step is empty; only properties, text and security
                            // role are carried over.
                            oItemResult = new ItemDpObjectEx(oTabParaFieldItem.ItemId, "", "", "", 
                                                             oTabParaFieldItem.Eigenschaften,
                                                             oTabParaFieldItem.Text, "",
                                                             oTabParaFieldItem.SecurityRole);
                        }
                        // Overwrites the existing value for the same key; the set of keys does not
                        // change.
                        tab[id] = oItemResult;
                    }
                }
            }
            return tab;
        }//(13) GetFromDpName

        // ************************************************************************
        public Dictionary<uint, ItemDpObject> GetFromDpID(Dictionary<uint, ItemDpObject> tab)
        {
            // Same as GetFromDpName, but with numeric IDs as keys and the uint overload of DP.
            if (m_oAnlage != null) {
                // Keys are copied before the loop for the same reason as in GetFromDpName.
                List<uint> tabKeys = tab.Select(kvp => kvp.Key).ToList();
                foreach (uint id in tabKeys) {
                    // A signal, a parameter or a list entry can come back for the same ID, and
                    // each is handled below.
                    object oItem = m_oAnlage.FbCfg.DP(id);
                    if (oItem != null) {
                        ItemDpObjectEx oItemResult = null;
                        if (oItem is CSaGPItemDatenpunkt) {
                            CSaGPItemDatenpunkt oItemDatenpunkt = (CSaGPItemDatenpunkt)oItem;
                            oItemResult = new ItemDpObjectEx(oItemDatenpunkt.Id,
                                                             oItemDatenpunkt.Name,
                                                             oItemDatenpunkt.Typ,
                                                             oItemDatenpunkt.Object_Description,
                                                             oItemDatenpunkt.Properties,
                                                             oItemDatenpunkt.Text,
                                                             oItemDatenpunkt.ScrollSchritt,
                                                             oItemDatenpunkt.SecurityRole);
                        } else if (oItem is CSaGPItemParameter) {
                            CSaGPItemParameter oItemParameter = (CSaGPItemParameter)oItem;
                            oItemResult = new ItemDpObjectEx(oItemParameter.Id,
                                                             oItemParameter.Name,
                                                             oItemParameter.Typ,
                                                             oItemParameter.Object_Description,
                                                             oItemParameter.Properties,
                                                             oItemParameter.Text,
                                                             oItemParameter.ScrollSchritt,
                                                             oItemParameter.SecurityRole);
                        } else if (oItem is TabParaFieldItem) {
                            TabParaFieldItem oTabParaFieldItem = (TabParaFieldItem)oItem;
                            oItemResult = new ItemDpObjectEx(oTabParaFieldItem.ItemId, "", "", "",
                                                             oTabParaFieldItem.Eigenschaften,
                                                             oTabParaFieldItem.Text, "",
                                                             oTabParaFieldItem.SecurityRole);
                        }
                        // As in GetFromDpName, a found object of any other type stores null.
                        tab[id] = oItemResult;
                    }
                }
            }
            return tab;
        }//(14) GetFromDpID
        #endregion

        #region Implementation of Interface IRequestLanguageSupport Voraussetzung für Übersetzungen

        public string Translate(string str)
        {
            // Uses LangUtils' own language choice; the overload below lets the caller pick the
            // language.
            return LangUtils.Translate(str);
        }//(1) Translate

        public string Translate(string str, bool bCond, string strLanguage = null)
        {
            // Without an explicit language, LanguageWithoutUpdate is used. bCond selects
            // TranslateCond_L instead of Translate_L.
            string strLanguage2 = (strLanguage != null ? strLanguage : LangUtils.LanguageWithoutUpdate);
            if (bCond) {
                return LangUtils.TranslateCond_L(str, strLanguage2);
            } else {
                return LangUtils.Translate_L(str, strLanguage2);
            }
        }//(2) Translate

        /// <summary>
        /// Reads str as multi-language text and returns the trimmed "DefaultKommentar" value for
        /// the language. Returns null when that entry or the language is missing, so callers must
        /// tell null apart from "".
        /// </summary>
        public string TranslateKommentarFromText(string str, string strLanguage = null)
        {
            string strResult = null;
            SaTextExt saTextExt = new SaTextExt(str);
            SaTextExtObject.TextItem textItem = saTextExt.GetText("DefaultKommentar");
            if (textItem != null) {
                SaTextExtObject.TextItem.TextLangItem textLangItem =
                    textItem.Get(strLanguage != null ? strLanguage : LangUtils.LanguageWithoutUpdate);
                if (textLangItem != null)
                    strResult = textLangItem.Value.Trim();
            }
            return strResult;
        }//(3) TranslateKommentarFromText

        /// <summary>
        /// Same lookup as TranslateKommentarFromText, but for the "Beschreibung" entry.
        /// </summary>
        public string TranslateBeschreibungFromText(string str, string strLanguage = null)
        {
            string strResult = null;
            SaTextExt saTextExt = new SaTextExt(str);
            SaTextExtObject.TextItem textItem = saTextExt.GetText("Beschreibung");
            if (textItem != null) {
                SaTextExtObject.TextItem.TextLangItem textLangItem =
                    textItem.Get(strLanguage != null ? strLanguage : LangUtils.LanguageWithoutUpdate);
                if (textLangItem != null)
                    strResult = textLangItem.Value.Trim();
            }
            return strResult;
        }//(4) TranslateBeschreibungFromText

        public string TranslateErsatztext(string str, string strLanguage = null)
        {
            // Substitute texts go through Translate_L, never TranslateCond_L, with the usual
            // language default.
            return LangUtils.Translate_L(str, strLanguage != null ? strLanguage : LangUtils.LanguageWithoutUpdate);
        }//(5) TranslateErsatztext
        #endregion

        #region Implementation of Interface IRequestDescriptionGrafik Voraussetzung für das Editieren von Namen + Kommentar
        public string GetName(uint uiId)
        {
            // The graphic lookup only decides between a result and null; the name itself comes
            // from m_strName once SetName has stored one, for any ID that resolves to a graphic.
            CSaGPItemVisuObjektGrafik oItemVisuGrafik = m_oAnlage.VISUAL_ENUM.GetItemGrafik(uiId);
            if (oItemVisuGrafik != null)
                return m_strName == null ? oItemVisuGrafik.Name : m_strName;
            return null;
        }//(0) GetName

        public string GetComment(uint uiId)
        {
            // Works like GetName: the stored comment, m_strText, takes precedence over the
            // graphic's own Text.
            CSaGPItemVisuObjektGrafik oItemVisuGrafik = m_oAnlage.VISUAL_ENUM.GetItemGrafik(uiId);
            if (oItemVisuGrafik != null)
                return m_strText == null ? oItemVisuGrafik.Text : m_strText;
            return null;
        }//(0) GetComment

        public bool IsValidName(uint uiId, string strName)
        {
            // Returns true for every ID and name; no check is made here.
            bool bValid = true;
            return bValid;
        }//(0) IsValidName

        /// <summary>
        /// Stores the name only when the ID resolves to a graphic, and only in m_strName; the
        /// graphic object in the project is not changed here.
        /// </summary>
        public bool SetName(uint uiId, string strName)
        {
            CSaGPItemVisuObjektGrafik oItemVisuGrafik = m_oAnlage.VISUAL_ENUM.GetItemGrafik(uiId);
            if (oItemVisuGrafik != null) {
                m_strName = strName;
                return true;
            }
            return false;
        }//(0) SetName

        /// <summary>
        /// Like SetName: the text goes to m_strText when the graphic exists, and false is returned
        /// otherwise.
        /// </summary>
        public bool SetComment(uint uiId, string strText)
        {
            CSaGPItemVisuObjektGrafik oItemVisuGrafik = m_oAnlage.VISUAL_ENUM.GetItemGrafik(uiId);
            if (oItemVisuGrafik != null) {
                m_strText = strText;
                return true;
            }
            return false;
        }//(0) SetComment
        #endregion

        #region Implementation of Interface IVecEditorLog Voraussetzung für die Ausgabe von Meldungen
        /// <summary>
        /// "PROJEKT_NAME" returns the project's name; every other key returns "".
        /// </summary>
        public string GetInfo(string strKenner)
        {
            string strResult = "";
            switch (strKenner) {
                case "PROJEKT_NAME":
                    strResult = m_oAnlage.Name;
                    break;
                default:
                    strResult = "";
                    break;
            }
            return strResult;
        }//(0) GetInfo

        /// <summary>
        /// Errors, Warning, Message and Action have empty bodies: messages are not written
        /// anywhere, whatever bLogFile says.
        /// </summary>
        public void Errors(string strText, bool bLogFile) { }

        public void Warning(string strText, bool bLogFile) { }

        public void Message(string strText, bool bLogFile) { }

        public void Action(string strText, bool bLogFile) { }

        #endregion

        #region Implementation of Interface IVecEditorManager Voraussetzung für die Manager
        /// <summary>
        /// Returns the entry for this instance's format key, wrapped in a new
        /// DataConfiguredAnimation, or null when the format has no entry.
        /// </summary>
        public ListConfiguredAnimation.DataConfiguredAnimation GetListConfiguredAnimation()
        {
            if (m_oConfiguredDP.Data.ContainsKey(m_strGrafikFormat))
                return new ListConfiguredAnimation.DataConfiguredAnimation(m_oConfiguredDP.Data[m_strGrafikFormat]);
            return null;
        }

        /// <summary>
        /// Same as the overload above, for any format key the caller names.
        /// </summary>
        public ListConfiguredAnimation.DataConfiguredAnimation GetListConfiguredAnimation(string strGrafikformat)
        {
            if (m_oConfiguredDP.Data.ContainsKey(strGrafikformat))
                return new ListConfiguredAnimation.DataConfiguredAnimation(m_oConfiguredDP.Data[strGrafikformat]);
            return null;
        }

        /// <summary>
        /// Clears the change flag first, then handles three cases. If the format exists and the new
        /// data differ, the data are replaced and the stamps become a "D" and an "A" stamp. If the
        /// data are equal and iCntDocChanges &gt; 0, only the first stamp is renewed. If the format
        /// is new, data and both stamps are added. Equal data with no document changes leave the
        /// flag false, so a later call can clear a flag set by an earlier one.
        /// </summary>
        public void SetListConfiguredAnimation(int iCntDocChanges, ListConfiguredAnimation.DataConfiguredAnimation new_dcai)
        {
            m_bIsChangedConfiguredDP = false;
            // If reading Environment.UserName throws, this fallback text is used in the stamps.
            string strUser = "not definable";
            try {
                strUser = Environment.UserName;
            } catch (Exception) {
            }
            // Local time; when concatenated into the stamps it is formatted with the current
            // culture.
            DateTime dt = DateTime.Now;
            if (m_oConfiguredDP.Data.ContainsKey(m_strGrafikFormat)) {
                ListConfiguredAnimation.DataConfiguredAnimation dcaX = new ListConfiguredAnimation.DataConfiguredAnimation(m_oConfiguredDP.Data[m_strGrafikFormat]);
                // The comparison uses a new object built from the stored entry, not the stored
                // object itself.
                if (!new_dcai.IsEqual(dcaX)) {
                    m_oConfiguredDP.Data[m_strGrafikFormat] = new_dcai;
                    if (m_oConfiguredDP.DTchange.ContainsKey(m_strGrafikFormat))
                        m_oConfiguredDP.DTchange[m_strGrafikFormat] = new List<object> { "D;" + strUser + ";" + dt, "A;" + strUser + ";" + dt };
                    else
                        m_oConfiguredDP.DTchange.Add(m_strGrafikFormat, new List<object> { "D;" + strUser + ";" + dt, "A;" + strUser + ";" + dt });
                    m_bIsChangedConfiguredDP = true;
                } else {
                    // No data change but document edits: only stamp 0 is renewed, and the second
                    // stamp stays as it was.
                    if (iCntDocChanges > 0) {
                        if (m_oConfiguredDP.DTchange.ContainsKey(m_strGrafikFormat))
                            m_oConfiguredDP.DTchange[m_strGrafikFormat][0] = "D;" + strUser + ";" + dt;
                        else
                            m_oConfiguredDP.DTchange.Add(m_strGrafikFormat, new List<object> { "D;" + strUser + ";" + dt });
                        m_bIsChangedConfiguredDP = true;
                    }
                }
            } else {
                // First save for this format: data and both stamps are added, and the flag is set.
                m_oConfiguredDP.Data.Add(m_strGrafikFormat, new_dcai);
                m_oConfiguredDP.DTchange.Add(m_strGrafikFormat, new List<object> { "D;" + strUser + ";" + dt, "A;" + strUser + ";" + dt });
                m_bIsChangedConfiguredDP = true;
            }
        }

        #endregion

        #region Implementation of Interface IVecEditorMultiLanguage Voraussetzung für die Unterstützung von Mehrsprachigkeit

        public Dictionary<string, KeyValuePair<bool, string>> EnumSupportedLanguage()
        {
            Dictionary<string, KeyValuePair<bool, string>> tabResult = new Dictionary<string, KeyValuePair<bool, string>>();
            // Each language entry is copied into a new dictionary, so changes by the caller do not
            // affect GrafProDpTextProperties.
            foreach (var kvp in GrafProDpTextProperties.EnumSupportedLanguage) {
                tabResult.Add(kvp.Key, new KeyValuePair<bool, string>(kvp.Value.Key, kvp.Value.Value));
            }
            return tabResult;
        }//(1) EnumSupportedLanguage

        public string CurrentLanguage()
        {
            // Reads LangUtils.Language, unlike the Translate defaults, which use
            // LanguageWithoutUpdate.
            return LangUtils.Language;
        }//(2) CurrentLanguage

        public bool IsItemMultiLangTextAvailable(string strGuid)
        {
            // False when there is no multi-language store or no entry for this format, not only
            // when the GUID is missing.
            return (m_oMultiLang != null && m_oMultiLang.Data.ContainsKey(m_strGrafikFormat) ? m_oMultiLang.Data[m_strGrafikFormat].Tab.ContainsKey(strGuid) : false);
        }//(3) IsMultiLangTextAvailable

        public VecEditorMultiLanguage.ItemVecEditorMultiLanguage GetItemMultiLangText(string strGuid)
        {
            // Null under the same three conditions that make IsItemMultiLangTextAvailable false.
            return (m_oMultiLang != null && m_oMultiLang.Data.ContainsKey(m_strGrafikFormat) && m_oMultiLang.Data[m_strGrafikFormat].Tab.ContainsKey(strGuid))
                ? m_oMultiLang.Data[m_strGrafikFormat].Tab[strGuid] : null;
        }//(4) GetMultiLangText

        /// <summary>
        /// Creates the format and GUID entries on demand, then copies DefaultText and the
        /// substitute texts into the stored item, replacing old substitute texts in order, and marks
        /// the multi-language data as changed for GetEditorManagerData.
        /// </summary>
        public bool SetItemMultiLangText(string strGuid, VecEditorMultiLanguage.ItemVecEditorMultiLanguage oValue)
        {
            // Wenn Daten Grafik fehlt, dann neu initialisieren
            if (m_oMultiLang != null) {
                if (!(m_oMultiLang.Data.ContainsKey(m_strGrafikFormat)))
                    m_oMultiLang.Data.Add(m_strGrafikFormat, new VecEditorMultiLanguage.DataMultiLanguage());
                // Der Guid des MultiLangText Items
                if (!m_oMultiLang.Data[m_strGrafikFormat].Tab.ContainsKey(strGuid))
                    m_oMultiLang.Data[m_strGrafikFormat].Tab.Add(strGuid, new VecEditorMultiLanguage.ItemVecEditorMultiLanguage());
                // The stored item is changed in place, and oValue itself is not kept, so later
                // changes to oValue do not reach the store.
                VecEditorMultiLanguage.ItemVecEditorMultiLanguage itemVecEditorMultiLanguage = m_oMultiLang.Data[m_strGrafikFormat].Tab[strGuid];
                itemVecEditorMultiLanguage.DefaultText = oValue.DefaultText;
                itemVecEditorMultiLanguage.ErsatzTexte.Clear();
                foreach (string strItem in oValue.ErsatzTexte) {
                    itemVecEditorMultiLanguage.ErsatzTexte.Add(strItem);
                }
                // Set after every successful store, even when the values are the same as before.
                m_bIsChangedMultiLang = true;
                return true;
            }
            // Reached only when no multi-language store exists; nothing is stored and the flag
            // stays as it was.
            return false;
        }//(5) SetMultiLangText

        #endregion

    } //class ProxyDataGrafikEditor                         
} //namespace ObsaNor                  
