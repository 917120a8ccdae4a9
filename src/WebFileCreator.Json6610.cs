/*
 * Builds the whole web-visualisation JSON for one station in a single StringBuilder, written as a
 * fixed series of blocks: header fields, visu (shortcut arrays, then the hierarchy tree), novisu
 * (curve and list-parameter arrays), id (one label array per known data point) and IP (station
 * number to address). The dictionary tabAllDP is the state passed from block to block: the visu
 * pass and the SVG/JS graphics step add IDs to it, novisu reads it to find curves, the
 * list-parameter labels collected in novisu are merged into it, and the id block then walks it.
 * While the id block is written, every station it touches is gathered in tabPara, which the IP
 * block reads last. Commas between entries are handled block by block, either by a running counter
 * that writes a leading separator or by stripping the last trailing comma before a closing brace.
 */
using SaPluginInterface;
using IXRIRIO.E33_Utils;
using IXRIRIO.E33_Utils.GrafPro;
using IXRIRIO.E33_Utils.Timer;
using IXRIRIO.E33_Utils.Trace;
using IXRIRIO.GrafPro.BACnet;
using IXRIRIO.GrafPro.Bibliothek;
using IXRIRIO.GrafPro.Datentypen;
using IXRIRIO.GrafPro.DataBase;
using IXRIRIO.GrafPro.DbUtils;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;

namespace ObsaNor
{
    internal partial class WebFileCreator
    {

                /// <summary>
                /// Builds the complete JSON text for one station's web visualisation. Its top-level
                /// keys, in order, are lastUpdate, Anlagenname, visu, novisu, id and IP. The order
                /// matters because every data point collected while writing visu and novisu must be
                /// in tabAllDP before the id block is written, and every station that the id block
                /// touches must be in tabPara before the IP block is written.
                /// </summary>
                private System.Text.StringBuilder CreateJsonFromConfig6610(IXRIRIO.GrafPro.DataBase.Anlage objAnl, SaPluginInterface.IDpInfo info,
                                              IXRIRIO.GrafPro.Bibliothek.CSaGPItemVisuObjektEnum oVisu,
                                              uint uiStationBuild, DateTime dtCreationSymTab)
                {
                        // This one builder is filled in document order and returned to the caller.
                        // Several later steps read its current end to decide whether a trailing
                        // comma must be removed, so text must only ever be appended to it, never
                        // inserted into the middle, or those end checks would look at the wrong
                        // characters.
                        StringBuilder json = new System.Text.StringBuilder();

                        //für Kollission bei ähnlichen Hierachie-Namen einen Index für alle Hierachieknoten initialisieren
                        InitHandleDuplicateHierarchieName(true);

                        // This is the master list of data points for the station, keyed by ID. The
                        // shortcut, hierarchy and graphics steps all add to it, and later the
                        // list-parameter comments are added as well. The id block then writes one
                        // label entry for each key it can resolve. Adding an ID that is already
                        // present is always guarded by ContainsKey, so the first value stored for
                        // an ID is the one kept.
                        Dictionary<uint, object> tabAllDP = new Dictionary<uint, object>();

                        // Maps a data-sheet key to its data-sheet object. The hierarchy lookups
                        // index it with DatenBlattGUID and the shortcut loop with the shortcut
                        // Key. A missing key returns null from the Hashtable indexer, and every
                        // caller handles that with an is test or an as cast, so such an entry is
                        // simply skipped.
                        Hashtable tabNeedDBInStation = null;
                        // Each pair holds a data-sheet key and a coded display value. The value
                        // starts with a two-digit number, has a separator character at index 2,
                        // and carries the text from index 3 on. The number only decides whether
                        // the shortcut is written, and the text becomes the JSON key.
                        List<KeyValuePair<string, string>> tabShortcuts = null;
                        // Shortcuts are only read when the info object has a data-sheet table for
                        // this visualisation object. Otherwise tabShortcuts stays null and the
                        // shortcut block is skipped, even though the data sheets are then taken
                        // from oVisu itself.
                        if (info.TabVisuCfgDatenblaetter.ContainsKey(oVisu.IdentGuid))
                        {
                                // The as cast also yields null when the stored entry exists but is
                                // not a Hashtable. The null check that follows then treats that
                                // case the same as a missing entry and falls back to the data
                                // sheets held by oVisu.
                                tabNeedDBInStation = info.TabVisuCfgDatenblaetter[oVisu.IdentGuid] as Hashtable;
                                tabShortcuts = info.TabVisuShortcuts;
                        }
                        if (tabNeedDBInStation == null)
                                tabNeedDBInStation = oVisu.GetTabDatenBlaetter();

                        // The plant name taken from objAnl is used only for the Anlagenname header
                        // field; no later block reads it.
                        string strAnlName = objAnl.Name;


                        // This is the root object of the document. It stays open through all five
                        // blocks and is closed by the very last AppendLine before the builder is
                        // returned.
                        json.AppendLine("{");
                        // ToString() with no format argument follows the current culture, so the
                        // lastUpdate text changes with the machine's regional settings.
                        json.AppendLine("\"lastUpdate\": \"" + dtCreationSymTab.ToString() + "\",");
                        // The plant name is inserted without ConvertToJsonStringInProjectJsonFile.
                        // A quote or backslash in the name would therefore end up in the output
                        // unescaped.
                        json.AppendLine("\"Anlagenname\": \"" + strAnlName + "\",");

                        // sw is never started before it is read at the Visu-Block and ID-Block
                        // traces. What those traces show therefore depends on what
                        // GetSplitTimeInMilliseconds does with a stopwatch that has not been
                        // started.
                        Stopwatch sw = new Stopwatch();
                        Stopwatch sw1 = new Stopwatch();
                        double dSw1 = 0;
                        double dSw2 = 0;
                        // Both counters exist only for the Visu-Block trace line. numBlockHier
                        // gets the number of top-level hierarchy items, skipped ones included.
                        // numBlockDP is the sum of the list sizes of all shortcut and leaf arrays,
                        // taken before any entry is filtered out.
                        int numBlockHier = 0;
                        int numBlockDP = 0;

                        //(Menue und) Kurztext-Block aufbauen
                        TabMenueNode tabMenuNode = new TabMenueNode();

                        // The separator is "," followed by the platform's newline, so on Windows
                        // it is ",\r\n". Later steps test whether the JSON text ends with it, and
                        // if so they remove only its first character, the comma, and keep the line
                        // break.
                        StringBuilder tmpJsonNoVisuShortcut = new System.Text.StringBuilder();
                        tmpJsonNoVisuShortcut.AppendLine(",");
                        string strSepNoVisuShortcut = tmpJsonNoVisuShortcut.ToString();

                        // Despite its name, this buffer holds the shortcut arrays that are copied
                        // into the visu object, not any part of the novisu block. It is filled
                        // first so that the shortcut arrays come ahead of the hierarchy entries
                        // once visu is opened.
                        StringBuilder jsonNoVisu = new System.Text.StringBuilder();
                        string strBlockSTAT;
                        List<ItemDpVisuGrid> tabGrafik;
                        List<ItemDpVisuGrid> tabUsedDPInStation;
                        ISaIdMgr idMgr;
                        // Keyed by a BACnet object identifier. HelperLParaKennlinieKommentar fills
                        // it while curves are handled in the novisu block. The id block then reads
                        // it for each BACnet entry, preferring the pair's Key, then its Value,
                        // over the object's own description.
                        Dictionary<uint, KeyValuePair<string, string>> tabTexteEST = new Dictionary<uint, KeyValuePair<string, string>>();
                        // This timer is created and started only when graphics pages exist, and it
                        // measures just the SVG/JS step for the trace line that follows that step.
                        Stopwatch swblock;

                        // Shortcut block. Each shortcut whose data sheet exists and has data
                        // points becomes a named array that is written directly inside the visu
                        // object, ahead of the hierarchy entries.
                        if ((tabShortcuts != null) && (tabShortcuts.Count > 0))
                        {
                                int numEinschubShortcut;
                                string strFormat;
                                CSaGPItemVisuObjektData objDataDB;
                                ArrayList listDP;
                                int cntDP;
                                ItemDpVisuGrid tmpItemDpVisuGrid;
                                object objTabInfoData;
                                // Shortcut arrays sit one level inside visu, so their keys and
                                // brackets are indented by three spaces, the same as the top-level
                                // hierarchy entries.
                                numEinschubShortcut = 3;
                                strFormat = "";
                                strFormat = strFormat.PadLeft(numEinschubShortcut, ' ');
                                // The loop follows the order of the tabShortcuts list, so the
                                // arrays appear in visu in that order. A shortcut whose key is not
                                // in tabNeedDBInStation, whose entry is not a data sheet, or whose
                                // data-point list is null or empty writes nothing at all, not even
                                // an empty key.
                                foreach (KeyValuePair<string, string> strShortcut in tabShortcuts)
                                {
                                        if (tabNeedDBInStation.ContainsKey(strShortcut.Key))
                                        {
                                                objDataDB = tabNeedDBInStation[strShortcut.Key] as CSaGPItemVisuObjektData;

                                                if (objDataDB != null)
                                                {
                                                        // The same cache lookup is used for hierarchy
                                                        // leaves. A data sheet reached both as a shortcut
                                                        // and as a leaf therefore produces the same
                                                        // data-point list twice, once under each key.
                                                        listDP = GetListDPFromCache(objDataDB, info);

                                                        if ((listDP != null) && (listDP.Count > 0))
                                                        {
                                                                // The shortcut value is read as a two-digit number,
                                                                // a separator character, and then the display text
                                                                // that starts at index 3. For example, "01 Heizung"
                                                                // gives the number 1 and the text "Heizung". A value
                                                                // shorter than 3 characters, or one whose first two
                                                                // characters are not digits, throws here. A number
                                                                // of 0 or less skips the shortcut.
                                                                int numShortcut = int.Parse(strShortcut.Value.Substring(0, 2));
                                                                if (numShortcut > 0)
                                                                {
                                                                        // The returned idHier is never used. The call is
                                                                        // made for its effect on tabMenuNode.
                                                                        uint idHier = tabMenuNode.AddMenue(objDataDB);

                                                                        jsonNoVisu.Append(strFormat);
                                                                        // The key is the translated text that begins at
                                                                        // index 3 of the shortcut value. For "01 Heizung"
                                                                        // the key written is the result of
                                                                        // TranslateCond("Heizung"), followed by a colon,
                                                                        // with the opening bracket on the next line.
                                                                        jsonNoVisu.AppendLine("\"" + IXRIRIO.E33_Utils.GrafPro.LangUtils.TranslateCond(strShortcut.Value.Substring(3)) + "\":");
                                                                        jsonNoVisu.Append(strFormat);
                                                                        jsonNoVisu.AppendLine("[");
                                                                        // cntDP starts at 1 for each array and is passed by
                                                                        // reference, so WriteDPinJsonFromConfig can decide
                                                                        // which element still needs a leading comma.
                                                                        cntDP = 1;
                                                                        numBlockDP += listDP.Count;
                                                                        foreach (object objID in listDP)
                                                                        {
                                                                                // A list entry that ConvertTo cannot turn into an
                                                                                // ItemDpVisuGrid is skipped. Since cntDP is not
                                                                                // touched in that case, the next written element
                                                                                // still gets the correct leading separator.
                                                                                tmpItemDpVisuGrid = ItemDpVisuGrid.ConvertTo(objID, typeof(ItemDpVisuGrid)) as ItemDpVisuGrid;
                                                                                if (tmpItemDpVisuGrid != null)
                                                                                {
                                                                                        IDKenner kenner = IXRIRIO.GrafPro.DbUtils.IdMgr.GetKennerFromID(tmpItemDpVisuGrid.ID);
                                                                                        objTabInfoData = info.GetTabInfoObject(tmpItemDpVisuGrid.ID);
                                                                                        // A data point is written only if the info object
                                                                                        // knows its ID, or if the ID belongs to a graphics
                                                                                        // page (Grafik_1). Graphics pages may have no entry
                                                                                        // in the info table and must still be listed.
                                                                                        if (objTabInfoData != null || kenner == IXRIRIO.E33_Utils.GrafPro.IDKenner.Grafik_1)
                                                                                        {
                                                                                                // The master table tabAllDP is passed where the
                                                                                                // GE6611 helper passes its tabIdsDP, and the
                                                                                                // language argument is null here, whereas that
                                                                                                // helper passes its LangUtilsDyn instance.
                                                                                                WriteDPinJsonFromConfig(ref cntDP, strFormat, tmpItemDpVisuGrid, info, tabAllDP, jsonNoVisu, null);
                                                                                        }
                                                                                }
                                                                        }

                                                                        // Ends the line of the last written element before
                                                                        // the closing bracket. When every element was
                                                                        // filtered out, this leaves a blank line between the
                                                                        // brackets.
                                                                        jsonNoVisu.AppendLine();
                                                                        jsonNoVisu.Append(strFormat);
                                                                        // Every shortcut array ends in "],". The hierarchy
                                                                        // entries that follow do not start with a comma,
                                                                        // because cntHir begins at 1. If there are no
                                                                        // hierarchy entries, the last comma is removed in
                                                                        // front of the closing brace of visu.
                                                                        jsonNoVisu.AppendLine("],");

                                                                }
                                                        }
                                                }
                                        }
                                }
                        }

                        // The visu object is opened only now, after the shortcut arrays have been
                        // built in their own buffer. Its content is therefore the shortcut arrays
                        // first and the hierarchy entries after them.
                        json.AppendLine("\"visu\":");
                        json.AppendLine("{");
                        // jsonNoVisu is empty when no shortcut wrote anything, for example when
                        // tabShortcuts is null because the info object had no data-sheet table for
                        // oVisu.
                        if (jsonNoVisu.Length > 0)
                                json.Append(jsonNoVisu);

                        //visu; - Block, wenn Hierachie
                        string strHierachie = oVisu.Hierachie;

                        // An empty Hierachie string leaves the visu object holding only the
                        // shortcut arrays.
                        if (strHierachie.Length > 0)
                        {
                                int numEinschubHier;
                                string strFrm;
                                ArrayList listHierachie;
                                string strDiffHierachieName;
                                int cntHir;
                                string strText, titleHir;
                                object datenBlatt;

                                CSaGPItemVisuObjektGrafik objTmpGrafik;
                                string strLabel0;
                                uint idGrafik;
                                ItemDpVisuGrid tmpItemDpVisuGrid;
                                int cntElem;
                                string titleBlatt;
                                ArrayList listDP;
                                IDKenner IdKennerTyp;
                                object objTabInfoData;

                                // Top-level hierarchy entries use three spaces, like the
                                // shortcuts. The node helper receives numEinschubHier so that it
                                // can indent nested levels further from this starting value.
                                numEinschubHier = 3;
                                strFrm = "";
                                strFrm = strFrm.PadLeft(numEinschubHier, ' ');
                                // The result is an ArrayList of ItemVisuHierarchie items. Each one
                                // is either a node, which holds a SubHierarchie of children, or a
                                // leaf, and the loop below tests which it is with an is check.
                                listHierachie = TreeViewVisuPMHierarchie.DeserializeVisuHierarchie(strHierachie);
                                // The hash code of the deserialised list is used as a per-run
                                // suffix to tell apart hierarchy names that would otherwise
                                // collide. It is different on every run, so it only makes names
                                // unique within this single build.
                                strDiffHierachieName = listHierachie.GetHashCode().ToString("X8");
                                cntHir = 1;
                                // This counts every top-level item, including those later skipped
                                // because their data sheet is missing, so the NumHier figure in
                                // the trace can be larger than the number of entries actually
                                // written.
                                numBlockHier = listHierachie.Count;
                                // The top-level items are either nodes, which produce nested
                                // objects, or leaves, which produce arrays. Entries are separated
                                // by a leading comma from the second written entry onward. An item
                                // whose data sheet is missing is skipped and does not advance
                                // cntHir.
                                foreach (TreeViewVisuPMHierarchie.ItemVisuHierarchie tmpTreeItem in listHierachie)
                                {
                                        // The comma test repeats the data-sheet check used by both
                                        // branches below, so a comma is written only before an
                                        // item that will actually be output. Example: items A, B
                                        // and C where B's GUID is missing. A is written and cntHir
                                        // becomes 2. B gets no comma and is skipped. C gets a
                                        // comma and is written.
                                        if ((cntHir > 1) && (tabNeedDBInStation[tmpTreeItem.DatenBlattGUID] is CSaGPItemVisuObjektData))
                                                json.AppendLine(",");

                                        if (tmpTreeItem is TreeViewVisuPMHierarchie.ItemNodeVisuHierarchie)
                                        {
                                                TreeViewVisuPMHierarchie.ItemNodeVisuHierarchie tmpNode = (TreeViewVisuPMHierarchie.ItemNodeVisuHierarchie)tmpTreeItem;

                                                // The Hashtable indexer returns null for a GUID that
                                                // is not present. That null fails the "is" test, so
                                                // the item is skipped silently.
                                                datenBlatt = tabNeedDBInStation[tmpTreeItem.DatenBlattGUID];

                                                if (datenBlatt is CSaGPItemVisuObjektData)
                                                {
                                                        // Text holds a JSON-style string with per-language
                                                        // comments. GetFromJsonStringEx reads its
                                                        // DefaultKommentar for the current language and
                                                        // returns the data sheet's Name when there is none.
                                                        strText = ((CSaGPItemVisuObjektData)datenBlatt).Text;

                                                        titleHir = strText.GetFromJsonStringEx("DefaultKommentar", ((CSaGPItemVisuObjektData)datenBlatt).Name, IXRIRIO.E33_Utils.GrafPro.LangUtils.Language);
                                                        // A title that is "-" or blank falls back to the
                                                        // data-sheet name. A title with CR/LF line breaks is
                                                        // flattened to a single line joined by " | ". Note
                                                        // that IndexOf > 0 means a break right at index 0 is
                                                        // not replaced.
                                                        if ((titleHir.Trim() == "-") || (titleHir.Trim().Length <= 0))
                                                                titleHir = ((CSaGPItemVisuObjektData)datenBlatt).Name;
                                                        if (titleHir.IndexOf("\r\n") > 0)
                                                                titleHir = titleHir.Replace("\r\n", " | ");

                                                        titleHir = titleHir.ConvertToJsonStringInProjectJsonFile();
                                                        // Escaping is done before the duplicate check, so
                                                        // names are compared in their escaped form.
                                                        titleHir = HandleDuplicateHierarchieName(titleHir, strDiffHierachieName);

                                                        // A node becomes a JSON object: the key line, then
                                                        // an opening brace on its own line at the same
                                                        // indent. The helper call below writes the children
                                                        // between the braces.
                                                        json.Append(strFrm);
                                                        json.AppendLine("\"" + titleHir + "\":");
                                                        json.Append(strFrm);
                                                        json.AppendLine("{");

                                                        // The time from sw1 is added to dSw1 for nodes and
                                                        // to dSw2 for leaf lists, and both are reported as
                                                        // A1 and A2. Whether a split restarts the interval
                                                        // depends on GetSplitTimeInMilliseconds.
                                                        sw1.Start();
                                                        // Writes the children of the node into json, inside
                                                        // the braces that were opened here.
                                                        HelperCreateJsonFromConfig6610(objAnl, info, tabNeedDBInStation, tabAllDP, numEinschubHier,
                                                                tmpNode, json);

                                                        dSw1 += sw1.GetSplitTimeInMilliseconds();
                                                        json.Append(strFrm);
                                                        // The closing brace is written without a newline or
                                                        // comma. The next written sibling adds ",\r\n" in
                                                        // front of itself, and after the last sibling the
                                                        // AppendLine that follows the loop ends the line.
                                                        json.Append("}");

                                                        // cntHir is advanced only after something was
                                                        // actually written, which keeps the comma test at
                                                        // the top of the loop in step with the output.
                                                        cntHir++;
                                                }
                                        }
                                        else
                                        {
                                                // Leaves use the same GUID lookup and the same
                                                // silent skip as nodes. A leaf's array is either a
                                                // single graphics entry or the data points of its
                                                // data sheet.
                                                datenBlatt = tabNeedDBInStation[tmpTreeItem.DatenBlattGUID];
                                                if (datenBlatt is CSaGPItemVisuObjektData)
                                                {
                                                        CSaGPItemVisuObjektData objDatenBlatt = (CSaGPItemVisuObjektData)datenBlatt;

                                                        //handle grafik
                                                        if (objDatenBlatt.IsGrafik)
                                                        {
                                                                // A graphics leaf becomes an array that holds the
                                                                // graphics page itself as a single entry. The page
                                                                // is also registered in tabAllDP, so that its SVG/JS
                                                                // files get created later and it receives a GR label
                                                                // in the id block.
                                                                objTmpGrafik = objAnl.VISUAL_ENUM.GetItemGrafik(objDatenBlatt.IdGrafik);

                                                                // For a graphics leaf, the label comes from the
                                                                // graphics object's own Text and Name, not from the
                                                                // data sheet. A "-" or blank comment falls back to
                                                                // the graphic's Name, following the same rule as for
                                                                // node titles.
                                                                strLabel0 = objTmpGrafik.Text.GetFromJsonStringEx("DefaultKommentar", objTmpGrafik.Name, IXRIRIO.E33_Utils.GrafPro.LangUtils.Language);
                                                                if ((strLabel0.Trim() == "-") || (strLabel0.Trim().Length <= 0))
                                                                        strLabel0 = objTmpGrafik.Name;

                                                                strLabel0 = strLabel0.ConvertToJsonStringInProjectJsonFile();
                                                                // Graphics labels share the duplicate handling and
                                                                // the per-run suffix with node and leaf titles, so
                                                                // two entries with the same visible title still get
                                                                // distinct JSON keys within this build.
                                                                strLabel0 = HandleDuplicateHierarchieName(strLabel0, strDiffHierachieName);
                                                                json.Append(strFrm);
                                                                json.AppendLine("\"" + strLabel0 + "\":");
                                                                json.Append(strFrm);
                                                                json.AppendLine("[");

                                                                idGrafik = objDatenBlatt.IdGrafik;
                                                                // The -1 and the empty comment are passed as they
                                                                // stand. The ItemDpVisuGrid constructor is not
                                                                // shown, so what they mean is not stated here.
                                                                tmpItemDpVisuGrid = new ItemDpVisuGrid(-1, idGrafik, objDatenBlatt.Name, "");
                                                                // If the page is already in tabAllDP, for example
                                                                // from a shortcut or an earlier leaf, the first
                                                                // stored item is kept and this new one is used only
                                                                // for writing the array entry below.
                                                                if (!tabAllDP.ContainsKey(idGrafik))
                                                                        tabAllDP.Add(idGrafik, tmpItemDpVisuGrid);

                                                                cntElem = 1;
                                                                // Unlike the data-point arrays, no AppendLine
                                                                // follows this call before the closing bracket is
                                                                // written, so the bracket's position depends on what
                                                                // WriteDPinJsonFromConfig writes at the end of its
                                                                // entry.
                                                                WriteDPinJsonFromConfig(ref cntElem, strFrm, tmpItemDpVisuGrid, info, tabAllDP, json, null);
                                                                json.Append(strFrm);
                                                                json.Append("]");

                                                                // The graphics branch counts as a written entry like
                                                                // the others, so the next sibling gets a leading
                                                                // comma.
                                                                cntHir++;
                                                        }
                                                        else
                                                        {
                                                                // Data-point leaves take their title from the data
                                                                // sheet's own Text and fall back to the data sheet's
                                                                // Name, with the same "-" and blank handling as for
                                                                // nodes.
                                                                titleBlatt = objDatenBlatt.Text.GetFromJsonStringEx("DefaultKommentar", objDatenBlatt.Name, IXRIRIO.E33_Utils.GrafPro.LangUtils.Language);
                                                                if ((titleBlatt.Trim() == "-") || (titleBlatt.Trim().Length <= 0))
                                                                        titleBlatt = objDatenBlatt.Name;

                                                                titleBlatt = titleBlatt.ConvertToJsonStringInProjectJsonFile();
                                                                titleBlatt = HandleDuplicateHierarchieName(titleBlatt, strDiffHierachieName);
                                                                json.Append(strFrm);
                                                                json.AppendLine("\"" + titleBlatt + "\":");
                                                                json.Append(strFrm);
                                                                json.AppendLine("[");

                                                                // The timing around the cache lookup and the
                                                                // data-point loop goes to dSw2, which appears as A2
                                                                // in the statistics line. Node recursion is timed
                                                                // into dSw1 instead.
                                                                sw1.Start();
                                                                listDP = GetListDPFromCache(objDatenBlatt, info);
                                                                // When GetListDPFromCache returns null, the array
                                                                // stays empty and the closing bracket follows
                                                                // directly without a blank line.
                                                                if (listDP != null)
                                                                {
                                                                        cntElem = 1;
                                                                        // The list size is added before any entry is
                                                                        // filtered or skipped, so NumPlan counts every data
                                                                        // point in the list, whether or not it is written.
                                                                        numBlockDP += listDP.Count;
                                                                        foreach (object objData in listDP)
                                                                        {
                                                                                tmpItemDpVisuGrid = ItemDpVisuGrid.ConvertTo(objData, typeof(ItemDpVisuGrid)) as ItemDpVisuGrid;
                                                                                if (tmpItemDpVisuGrid != null)
                                                                                {
                                                                                        IdKennerTyp = IXRIRIO.GrafPro.DbUtils.IdMgr.GetKennerFromID(tmpItemDpVisuGrid.ID);
                                                                                        objTabInfoData = info.GetTabInfoObject(tmpItemDpVisuGrid.ID);
                                                                                        // The filter is the same as the one used for
                                                                                        // shortcut arrays: a data point is written when the
                                                                                        // info table knows its ID, or when its ID identifies
                                                                                        // a graphics page (Grafik_1).
                                                                                        if (objTabInfoData != null || IdKennerTyp == IXRIRIO.E33_Utils.GrafPro.IDKenner.Grafik_1)
                                                                                        {
                                                                                                WriteDPinJsonFromConfig(ref cntElem, strFrm, tmpItemDpVisuGrid, info, tabAllDP, json, null);
                                                                                        }
                                                                                }
                                                                        }
                                                                        // Ends the line of the last data point. Together
                                                                        // with the "]" written below, this places the
                                                                        // closing bracket on its own line, indented like the
                                                                        // key.
                                                                        json.AppendLine();
                                                                }
                                                                dSw2 += sw1.GetSplitTimeInMilliseconds();

                                                                json.Append(strFrm);
                                                                json.Append("]");

                                                                cntHir++;
                                                        }
                                                }
                                        }
                                }

                                // Ends the line of the last top-level entry, which was written
                                // without a newline, before the visu object is checked for a
                                // trailing comma.
                                json.AppendLine();
                        }

                        // The whole text is copied and trailing whitespace is trimmed from the
                        // copy. If the copy ends in a comma, that comma's index in the copy is
                        // also its index in the builder, so only the comma is removed and the
                        // newline after it stays. Example: "...],\r\n" becomes "...]\r\n". This
                        // case occurs when shortcut arrays were written but no hierarchy entry
                        // followed them.
                        string strVisuEnd = json.ToString().TrimEnd();
                        if (strVisuEnd.EndsWith(","))
                                json.Remove(strVisuEnd.Length - 1, 1);

                        // visu is closed with "},", because novisu, id and IP still follow inside
                        // the root object.
                        json.AppendLine("},");



                        // The statistics line holds: the number of top-level hierarchy items, the
                        // number of data points listed in shortcut and leaf arrays (data points
                        // that were filtered out are counted too), and the accumulated times A1
                        // and A2 in milliseconds.
                        strBlockSTAT = " || NumHier= " + numBlockHier.ToString() + " / NumPlan= " + numBlockDP.ToString() +
                               " / A1= " + dSw1.ToString("f3") + " / A2= " + dSw2.ToString("f3");

                        GProTraceMsg.Debug.Send("     ++ Visu-Block [" + uiStationBuild.ToString() + "] : " + sw.GetSplitTimeInMilliseconds().ToString("f3") + " [ms]" +
                                strBlockSTAT);

                        // Collects the graphics pages from tabAllDP. An entry is taken only when
                        // the stored value is an ItemDpVisuGrid whose own ID matches its key, and
                        // a copy is added, not the stored object. If Globals.IdMgr is not an
                        // ISaIdMgr, no pages are collected and no SVG/JS files are produced.
                        tabGrafik = new List<ItemDpVisuGrid>();
                        // This stays null unless graphics pages are found and the used-data-point
                        // lookup succeeds. A null value skips the merge into tabAllDP further
                        // down.
                        tabUsedDPInStation = null;
                        idMgr = Globals.IdMgr as ISaIdMgr;
                        if (idMgr != null)
                        {
                                foreach (KeyValuePair<uint, object> itemList in tabAllDP)
                                {
                                        // This uses the instance lookup KennerFromID on the id
                                        // manager taken from Globals, while the filters in the
                                        // visu block use the static IdMgr.GetKennerFromID.
                                        if (idMgr.KennerFromID(itemList.Key) == IXRIRIO.E33_Utils.GrafPro.IDKenner.Grafik_1)
                                        {
                                                ItemDpVisuGrid tmpItemGrid = itemList.Value as ItemDpVisuGrid;
                                                // The ID check excludes entries whose stored grid
                                                // item carries a different ID from the key it is
                                                // stored under. Only the matching entries are copied
                                                // through the ItemDpVisuGrid constructor that takes
                                                // an existing item.
                                                if ((tmpItemGrid != null) && (tmpItemGrid.ID == itemList.Key))
                                                        tabGrafik.Add(new ItemDpVisuGrid(itemList.Value as ItemDpVisuGrid));
                                        }
                                }
                        }

                        if (tabGrafik.Count > 0)
                        {
                                swblock = new Stopwatch();
                                swblock.Start();

                                // This indexes the cache with "SVG-Creation" directly. If that key
                                // is not present, the result depends on the type of
                                // SymtabCreation_TempCache.
                                MgrUsedDpInGrafik tmpMgrUsedDpInGrafik = new MgrUsedDpInGrafik(info.SymtabCreation_TempCache["SVG-Creation"]);
                                try
                                {
                                        // The SVG/JS files are only generated for the graphics
                                        // not yet made for the station (IsDef returns 0), e.g. by
                                        // an earlier key of the same run. Afterwards the data points
                                        // the station's graphics use are read back, whether or not
                                        // they were generated in this call.
                                        List<ItemDpVisuGrid> tabGrafikNeu = tabGrafik.FindAll(g => tmpMgrUsedDpInGrafik.IsDef(uiStationBuild, g.ID) == 0);
                                        if (tabGrafikNeu.Count > 0)
                                        {
                                                // The generator receives the instance field
                                                // m_tmpInfoDP, not the info parameter, together with
                                                // only the pages that are not yet defined for this
                                                // station.
                                                CreateAllGrafikFromStation(objAnl, this.m_tmpInfoDP, uiStationBuild, tabGrafikNeu);
                                        }
                                        // This runs even when no pages had to be generated, so
                                        // data points used by pages that were created earlier for
                                        // this station are still merged into tabAllDP.
                                        tabUsedDPInStation = tmpMgrUsedDpInGrafik.GetUsedDpInStation(uiStationBuild);

                                }
                                catch (Exception)
                                {
                                        // Any exception from generating the files or reading back
                                        // the used data points leaves tabUsedDPInStation null. The
                                        // merge is then skipped and the build carries on without
                                        // the data points the graphics use.
                                        tabUsedDPInStation = null;
                                }

                                // The page count in this trace is the number of graphics pages
                                // collected for the station, not the number generated in this
                                // call, which may be smaller.
                                GProTraceMsg.Debug.Send("     ++ SVG/JS - Dateien [" + uiStationBuild.ToString() + "] : " + swblock.GetSplitTimeInMilliseconds().ToString("f3") + " [ms]" +
                                    " || erzeugte Pages: " + tabGrafik.Count.ToString());
                        }

                        //getestete benötigten DB in Visu in die Gesamtliste aufnehmen
                        if (tabUsedDPInStation != null)
                        {
                                foreach (ItemDpVisuGrid itemList in tabUsedDPInStation)
                                {
                                        // The merge is guarded by ContainsKey, so a data point
                                        // already written in visu keeps its stored value, and only
                                        // IDs new to the master table are added here.
                                        if (!tabAllDP.ContainsKey(itemList.ID))
                                                tabAllDP.Add(itemList.ID, itemList);
                                }
                        }

                        // Virtual list parameters are created on demand while KENNLINIE_EX curves
                        // are processed. The Tab lookup later in novisu reads them back from this
                        // table by the IDs that were returned.
                        TabVirtualListenParameter tabGenVirtualLPara = new TabVirtualListenParameter();
                        // Indexes the project's ANALOG_LIST parameters by function block and
                        // connection number, so that a curve's IdSource plus an axis connection
                        // number can find the matching list parameter.
                        Dictionary<string, CSaGPItemListenParameter> szLPara = new Dictionary<string, CSaGPItemListenParameter>();

                        Dictionary<uint, object> tabAllLDP = new Dictionary<uint, object>();
                        // Collects label objects for list parameters, their elements and the
                        // virtual parameters found in novisu. It is kept apart from tabAllDP
                        // because tabAllDP is being enumerated while these are found, and it is
                        // merged in only after that loop has finished.
                        Dictionary<uint, object> tabLKommentar = new Dictionary<uint, object>();

                        StringBuilder tmpJsonNoVisueKL = new System.Text.StringBuilder();
                        tmpJsonNoVisueKL.AppendLine(",");
                        // Same comma-plus-newline separator as strSepNoVisuShortcut, built the
                        // same way, used to trim the last element of each novisu array.
                        string strSepNoVisueKL = tmpJsonNoVisueKL.ToString();

                        // Builds an index of all ANALOG_LIST list parameters in the project, keyed
                        // by the function-block ID as 8 hex digits plus the connection number as 3
                        // decimal digits. For example, IdFB 0x1A2B and EA 7 give "00001A2B_007".
                        // When the same key occurs more than once, the first one wins.
                        List<CSaGPItemParameterConnection> tabParaMakeIdBlock = objAnl.FbCfg.PARA.GetAllParaConnectionInProject(false);

                        foreach (CSaGPItemParameterConnection parItem in tabParaMakeIdBlock)
                        {
                                string strKeyIdAnl = parItem.IdFB.ToString("X8") + "_" + parItem.EA.ToString("D3");

                                // Only parameters whose info object is an IDpData holding a
                                // CSaGPItemListenParameter of type ANALOG_LIST are indexed. Any
                                // other parameter connection is passed over.
                                IDpData objBasisDP = info.GetTabInfoObject(parItem.ID) as IDpData;

                                if ((objBasisDP != null) && (objBasisDP.Value != null) && (objBasisDP.Value is CSaGPItemListenParameter) &&
                                  (((CSaGPItemListenParameter)objBasisDP.Value).IsTyp("ANALOG_LIST")))
                                {
                                        if (!szLPara.ContainsKey(strKeyIdAnl))
                                                szLPara.Add(strKeyIdAnl, (CSaGPItemListenParameter)objBasisDP.Value);
                                }
                        }

                        // novisu is a sibling of visu inside the root object. Its keys are
                        // hexadecimal IDs and its values are arrays of IDs.
                        json.AppendLine("\"novisu\":");
                        json.AppendLine("{");

                        // Shared by the KENNLINIE and KENNLINIE_EX branches, so a list parameter
                        // used by several curves, or listed as both X and Y of one curve, gets its
                        // array only once.
                        Dictionary<uint, object> tabExist = new Dictionary<uint, object>();

                        // novisu block. For each curve (CSaGProItemKennlinie) in tabAllDP, writes
                        // an array of the list parameters it uses, followed by one array per list
                        // parameter that holds its element IDs. tabExist makes sure each ID key is
                        // written only once in this object.
                        Dictionary<uint, object>.Enumerator newItem = tabAllDP.GetEnumerator();
                        // The enumerator walks tabAllDP, which must not be changed during this
                        // loop. Modifying a Dictionary while it is being enumerated makes MoveNext
                        // throw, which is why new labels go into tabLKommentar first.
                        while (newItem.MoveNext())
                        {
                                // Only IDs whose info object is a curve are handled. Every other
                                // entry in tabAllDP is ignored in novisu.
                                CSaGProItemKennlinie itemLPara = (info.GetTabInfoObject(newItem.Current.Key) as CSaGProItemKennlinie);
                                if (itemLPara != null)
                                {
                                        // The curve's Eigenschaften text is parsed into an
                                        // attribute object. Its Name selects the layout: KENNLINIE
                                        // or KENNLINIE_EX. Any other name writes nothing for this
                                        // curve.
                                        Ixririo_BACnetXmlAtt szXmlAtt = new IXRIRIO.GrafPro.BACnet.Ixririo_BACnetXmlAtt(itemLPara.Eigenschaften);
                                        // A result from "new" is never null, so this guard never
                                        // skips anything.
                                        if (szXmlAtt == null)
                                        {
                                                continue;

                                        }

                                        if (szXmlAtt.Name == "KENNLINIE")
                                        {
                                                List<CSaGPItemListenParameter> szLParaKL = new List<CSaGPItemListenParameter>();

                                                // The curve is added to tabAllLDP whether or not it
                                                // was already written. tabAllLDP is only filled in
                                                // this method and never read.
                                                if (!tabAllLDP.ContainsKey(itemLPara.ID))
                                                        tabAllLDP.Add(itemLPara.ID, itemLPara);

                                                if (!tabExist.ContainsKey(itemLPara.ID))
                                                {
                                                        tabExist.Add(itemLPara.ID, null);

                                                        // The indentation is written as fixed spaces here,
                                                        // three for keys and six for elements, rather than
                                                        // through a padded prefix string.
                                                        json.AppendLine("   \"0x" + itemLPara.ID.ToString("X8") + "\":");
                                                        json.AppendLine("   [");

                                                        //LParameter X
                                                        uint tmpIdX = 0;
                                                        // The X property holds the connection number of the
                                                        // X-axis list parameter. It is looked up under the
                                                        // curve's IdSource with the same key format as
                                                        // szLPara. An ID of 0 means no match, and then no X
                                                        // or Y entries are written, leaving the curve's
                                                        // array empty.
                                                        UInt32 tmpIdXWert = GpConvert.ToUInt(szXmlAtt.GetBACnetProp("X"));

                                                        // Example: IdSource 0x1A2B with an X value of 7
                                                        // gives the key "00001A2B_007", which is then looked
                                                        // up in szLPara.
                                                        string strKeyIdAnlX = itemLPara.IdSource.ToString("X8") + "_" + tmpIdXWert.ToString("D3");
                                                        if (szLPara.ContainsKey(strKeyIdAnlX))
                                                                tmpIdX = szLPara[strKeyIdAnlX].ID;

                                                        if (tmpIdX != 0)
                                                        {
                                                                // Every element is written with a trailing comma.
                                                                // The check after the Y loop removes the comma from
                                                                // the last one.
                                                                json.AppendLine("      \"0x" + tmpIdX.ToString("X8") + "\",");
                                                                if (!tabAllLDP.ContainsKey(tmpIdX))
                                                                        tabAllLDP.Add(tmpIdX, szLPara[strKeyIdAnlX]);
                                                                szLParaKL.Add(szLPara[strKeyIdAnlX]);

                                                                // Records the comment for this axis parameter in
                                                                // tabTexteEST under the parameter's connection. The
                                                                // id block uses that text in place of the BACnet
                                                                // object's description.
                                                                HelperLParaKennlinieKommentar(tabTexteEST, itemLPara.IdSource, tmpIdXWert, szLPara[strKeyIdAnlX], info);

                                                                //LParameter Y
                                                                string[] listYWert = szXmlAtt.GetBACnetProp("Y").Trim().Split(' ');
                                                                // Y holds connection numbers separated by spaces.
                                                                // For example, "2 3 5" gives three lookups. Empty
                                                                // tokens, such as those from doubled spaces, are
                                                                // skipped, and a number with no match in szLPara is
                                                                // left out without leaving a gap in the array.
                                                                for (int idx = 0; idx < listYWert.Length; idx++)
                                                                {
                                                                        string strKeyIdAnl = listYWert[idx].Trim();
                                                                        if (strKeyIdAnl.Length > 0)
                                                                        {
                                                                                uint tmpIdY = 0;
                                                                                UInt32 tmpIdYWert = GpConvert.ToUInt(strKeyIdAnl);

                                                                                string strKeyIdAnlY = itemLPara.IdSource.ToString("X8") + "_" + tmpIdYWert.ToString("D3");
                                                                                if (szLPara.ContainsKey(strKeyIdAnlY))
                                                                                        tmpIdY = szLPara[strKeyIdAnlY].ID;

                                                                                if (tmpIdY != 0)
                                                                                {
                                                                                        json.AppendLine("      \"0x" + tmpIdY.ToString("X8") + "\",");
                                                                                        if (!tabAllLDP.ContainsKey(tmpIdY))
                                                                                                tabAllLDP.Add(tmpIdY, szLPara[strKeyIdAnlY]);
                                                                                        szLParaKL.Add(szLPara[strKeyIdAnlY]);

                                                                                        HelperLParaKennlinieKommentar(tabTexteEST, itemLPara.IdSource, tmpIdYWert, szLPara[strKeyIdAnlY], info);
                                                                                }
                                                                        }
                                                                }

                                                                // Removes the comma after the last array element
                                                                // while keeping the line break. Calling ToString()
                                                                // each time copies the whole JSON text, so the cost
                                                                // grows with the size of the output so far.
                                                                if (json.ToString().EndsWith(strSepNoVisueKL))
                                                                        json.Remove(json.Length - strSepNoVisueKL.Length, 1);
                                                        }

                                                        // Closes the curve's array with "],". When no X
                                                        // match was found, the array is written as "["
                                                        // followed directly by "],".
                                                        json.AppendLine("   ],");
                                                }

                                                // Each list parameter that is used gets its own
                                                // array of element IDs. Each element is registered
                                                // in tabLKommentar as an ItemLParaElemVisuGrid, so
                                                // that it can be labelled in the id block.
                                                if (szLParaKL.Count > 0)
                                                {
                                                        // Each collected axis parameter gets its own array,
                                                        // keyed by its ID, after the curve's array. tabExist
                                                        // skips a parameter that has already been written
                                                        // for an earlier curve.
                                                        foreach (CSaGPItemListenParameter szLParaItem in szLParaKL)
                                                        {
                                                                if (!tabExist.ContainsKey(szLParaItem.ID))
                                                                {
                                                                        tabExist.Add(szLParaItem.ID, null);

                                                                        json.AppendLine("   \"0x" + szLParaItem.ID.ToString("X8") + "\":");
                                                                        json.AppendLine("   [");

                                                                        TabParaField szTabAttKennl = szLParaItem.WerteFeld;
                                                                        // With an empty WerteFeld the array is written
                                                                        // empty, and no label is registered for the list
                                                                        // parameter, so the id block gets no entry for it
                                                                        // from here.
                                                                        if (szTabAttKennl.Count > 0)
                                                                        {
                                                                                string strKennlKommentar = IXRIRIO.E33_Utils.GrafPro.LangUtils.TranslateCond(szLParaItem.Text.GetFromJsonString("DefaultKommentar", IXRIRIO.E33_Utils.GrafPro.LangUtils.Language));

                                                                                // The grid item for the list parameter itself
                                                                                // carries its translated comment. It is stored under
                                                                                // the parameter's ID and also becomes the parent
                                                                                // reference for every element label built below.
                                                                                ItemDpVisuGrid strKennlItem = new ItemDpVisuGrid(-1, szLParaItem.ID, szLParaItem.Name, strKennlKommentar);
                                                                                if (!tabLKommentar.ContainsKey(szLParaItem.ID))
                                                                                        tabLKommentar.Add(szLParaItem.ID, strKennlItem);

                                                                                // The elements are looked up by keys from 1 to
                                                                                // Count. When the keys are not contiguous, trailing
                                                                                // keys above Count are not read, and a gap leaves a
                                                                                // trailing comma because the last-element test
                                                                                // compares against Count.
                                                                                for (uint idxI = 1; idxI <= szTabAttKennl.Count; idxI++)
                                                                                {
                                                                                        if (szTabAttKennl.ContainsKey(idxI))
                                                                                        {
                                                                                                TabParaFieldItem paraFieldItem = (TabParaFieldItem)szTabAttKennl[idxI];

                                                                                                json.Append("        \"0x" + paraFieldItem.ItemId.ToString("X8") + "\"");
                                                                                                // The comma is left off only when the index equals
                                                                                                // Count. Example: with Count 3 and keys 1, 2, 3,
                                                                                                // elements 1 and 2 get a comma and element 3 does
                                                                                                // not.
                                                                                                json.AppendLine(idxI != szTabAttKennl.Count ? "," : "");

                                                                                                if (!tabLKommentar.ContainsKey(paraFieldItem.ItemId))
                                                                                                {
                                                                                                        string strKommentar = paraFieldItem.Kommentar;
                                                                                                        // An element with no comment is labelled with its
                                                                                                        // 1-based position, for example "3".
                                                                                                        string strText = strKommentar.Trim().Length > 0 ? IXRIRIO.E33_Utils.GrafPro.LangUtils.TranslateCond(strKommentar) : idxI.ToString();
                                                                                                        // The label object receives the parent parameter's
                                                                                                        // item and the element's Eigenschaften. In the id
                                                                                                        // block, the parent is read back as DpVisuGrid and
                                                                                                        // the element's property text as PropLParaElem.
                                                                                                        ItemLParaElemVisuGrid strItem = new ItemLParaElemVisuGrid(-1, paraFieldItem.ItemId, szLParaItem.Name,
                                                                                                                                                                  strText, strKennlItem, paraFieldItem.Eigenschaften);
                                                                                                        tabLKommentar.Add(paraFieldItem.ItemId, strItem);
                                                                                                }
                                                                                        }
                                                                                }
                                                                        }

                                                                        // Closes the list parameter's array with "],". Its
                                                                        // last element was written without a comma by the
                                                                        // Count test, so no stripping is needed here.
                                                                        json.AppendLine("   ],");
                                                                }
                                                        }
                                                }
                                        }
                                        else if (szXmlAtt.Name == "KENNLINIE_EX")
                                        {
                                                UInt32 tmpIdXWert = GpConvert.ToUInt(szXmlAtt.GetBACnetProp("I"));

                                                string strKeyIdAnlX = itemLPara.IdSource.ToString("X8") + "_" + tmpIdXWert.ToString("D3");
                                                if (szLPara.ContainsKey(strKeyIdAnlX))
                                                {
                                                        CSaGPItemListenParameter basisLParameter = szLPara[strKeyIdAnlX];

                                                        // tabGenVirtualLPara is created at its declaration
                                                        // and never set to null, so this branch never runs.
                                                        if (tabGenVirtualLPara == null)
                                                                tabGenVirtualLPara = new TabVirtualListenParameter();

                                                        List<uint> listVirtualLPara = new List<uint>();

                                                        //XN & X
                                                        UInt32 tmpNum = GpConvert.ToUInt(szXmlAtt.GetBACnetProp("N"));
                                                        // Each virtual list parameter is created from a name
                                                        // property (XN or YN), a connection number property
                                                        // (X or Y), the shared count N and the base list
                                                        // parameter. Its returned ID is recorded in
                                                        // listVirtualLPara in creation order.
                                                        UInt32 tmpIdVirtualLParaXN = tabGenVirtualLPara.CreateVirtualLPara(szXmlAtt.GetBACnetProp("XN"),
                                                                                                                          GpConvert.ToUInt(szXmlAtt.GetBACnetProp("X")),
                                                                                                                          tmpNum, basisLParameter);
                                                        listVirtualLPara.Add(tmpIdVirtualLParaXN);

                                                        //YN & Y
                                                        UInt32 tmpIdVirtualLParaYN = tabGenVirtualLPara.CreateVirtualLPara(szXmlAtt.GetBACnetProp("YN"),
                                                                                                                          GpConvert.ToUInt(szXmlAtt.GetBACnetProp("Y")),
                                                                                                                          tmpNum, basisLParameter);
                                                        listVirtualLPara.Add(tmpIdVirtualLParaYN);

                                                        //YN_NUM & Y_NUM
                                                        for (int idx = 1; idx <= 10; idx++)
                                                        {
                                                                // Additional series are read as Y1 with YN1, Y2 with
                                                                // YN2, up to Y10. The loop stops at the first
                                                                // missing Yn. For example, if Y1 and Y2 exist but Y3
                                                                // does not, Y4 is never examined even when present.
                                                                string tmpIdVirtualLParaYProp = "Y" + idx.ToString();
                                                                if (!szXmlAtt.IsBACnetPropAvailable(tmpIdVirtualLParaYProp))
                                                                        break;

                                                                string tmpIdVirtualLParaYNProp = "YN" + idx.ToString();
                                                                UInt32 tmpIdVirtualLPara_YNUM = tabGenVirtualLPara.CreateVirtualLPara(szXmlAtt.GetBACnetProp(tmpIdVirtualLParaYNProp),
                                                                                                                                GpConvert.ToUInt(szXmlAtt.GetBACnetProp(tmpIdVirtualLParaYProp)),
                                                                                                                                tmpNum, basisLParameter);
                                                                listVirtualLPara.Add(tmpIdVirtualLPara_YNUM);
                                                        }

                                                        // The virtual lists are created before the tabExist
                                                        // check. A curve that has already been written still
                                                        // adds entries to tabGenVirtualLPara, but they are
                                                        // not emitted again.
                                                        if (!tabExist.ContainsKey(itemLPara.ID))
                                                        {
                                                                tabExist.Add(itemLPara.ID, null);

                                                                json.AppendLine("   \"0x" + itemLPara.ID.ToString("X8") + "\":");
                                                                json.AppendLine("   [");

                                                                // The curve's array lists the virtual parameter IDs
                                                                // in creation order: XN first, then YN, then the
                                                                // numbered series.
                                                                foreach (uint idVirtualLPara in listVirtualLPara)
                                                                        json.AppendLine("      \"0x" + idVirtualLPara.ToString("X8") + "\",");
                                                                if (json.ToString().EndsWith(strSepNoVisueKL))
                                                                        json.Remove(json.Length - strSepNoVisueKL.Length, 1);

                                                                json.AppendLine("   ],");

                                                                // After the curve's array, each virtual parameter
                                                                // gets its own array of element IDs. No tabExist
                                                                // check is made for these keys, so they are written
                                                                // each time a new KENNLINIE_EX curve is written.
                                                                foreach (uint idVirtualLPara in listVirtualLPara)
                                                                {
                                                                        json.AppendLine("   \"0x" + idVirtualLPara.ToString("X8") + "\":");
                                                                        json.AppendLine("   [");

                                                                        // Indexing Tab with an ID that has just been
                                                                        // returned by CreateVirtualLPara assumes that
                                                                        // CreateVirtualLPara registers it there.
                                                                        TabVirtualListenParameter.ItemVirtualListenParameter tmpItem = tabGenVirtualLPara.Tab[idVirtualLPara];
                                                                        // With no elements, the array is left empty and no
                                                                        // label is registered, so the virtual parameter gets
                                                                        // no entry in the id block from this curve.
                                                                        if (tmpItem.Elemente.Count > 0)
                                                                        {
                                                                                if (!tabLKommentar.ContainsKey(tmpItem.ID))
                                                                                        tabLKommentar.Add(tmpItem.ID, tmpItem);

                                                                                foreach (TabVirtualListenParameter.ItemVirtualParameter item1 in tmpItem.Elemente)
                                                                                {
                                                                                        // Elements are written with trailing commas, and the
                                                                                        // last one is trimmed by the check below. Each
                                                                                        // element's label object is registered once, the
                                                                                        // first time its ID is seen.
                                                                                        json.AppendLine("      \"0x" + item1.ID.ToString("X8") + "\",");

                                                                                        if (!tabLKommentar.ContainsKey(item1.ID))
                                                                                        {
                                                                                                tabLKommentar.Add(item1.ID, item1);
                                                                                        }
                                                                                }
                                                                        }

                                                                        if (json.ToString().EndsWith(strSepNoVisueKL))
                                                                                json.Remove(json.Length - strSepNoVisueKL.Length, 1);

                                                                        json.AppendLine("   ],");
                                                                }

                                                        }
                                                }

                                        }
                                }
                        }

                        // Removes the comma from the last novisu entry, which was written as "],".
                        // This check only matches when novisu is not empty. An empty novisu ends
                        // in "{" and is left as it is.
                        if (json.ToString().EndsWith(strSepNoVisuShortcut))
                                json.Remove(json.Length - strSepNoVisuShortcut.Length, 1);

                        // Closes novisu with "},", because the id and IP blocks still follow.
                        json.AppendLine("},");

                        // Adds the list-parameter and virtual-parameter label objects to the
                        // master list, so that the id block labels them. IDs that are already
                        // present keep their earlier value.
                        newItem = tabLKommentar.GetEnumerator();
                        // The merge runs only now, after the enumeration of tabAllDP in novisu has
                        // finished. Entries already in the master table keep their value, so a
                        // data point written in visu keeps its grid item even if it is also a list
                        // element.
                        while (newItem.MoveNext())
                        {
                                if (!tabAllDP.ContainsKey(newItem.Current.Key))
                                        tabAllDP.Add(newItem.Current.Key, newItem.Current.Value);
                        }

                        // sw is replaced with a new Stopwatch that is never started, and it is
                        // read for the ID-Block trace.
                        sw = new Stopwatch();
                        Stopwatch sw2_1 = new Stopwatch();
                        // B1 accumulates the time spent building the type blocks for list
                        // elements, and B2 the time spent in the helper for BACnet entries. Both
                        // are reported in the ID-Block trace.
                        double dSwV1 = 0;
                        double dSwV2 = 0;

                        // Collects the station numbers used by parameters. Each one becomes a key
                        // in the IP block. Station 0 is never added here.
                        Hashtable tabPara = new Hashtable();

                        //ht->dp; - Block
                        json.AppendLine("\"id\":");
                        // id maps each hexadecimal ID to a label array. Its slots are name,
                        // comment, an empty string, unit or state text, min, max, a kind tag,
                        // station and a final string. Every branch below fills all of these slots.
                        json.AppendLine("{");

                        int numEinschub = 3;
                        string strForm = "";
                        strForm = strForm.PadLeft(numEinschub, ' ');

                        // cnt counts the entries written so far. A comma and newline are written
                        // before every entry except the first, so no trailing comma has to be
                        // removed at the end.
                        int cnt = 1;
                        // numMultiState is declared once outside the loop and passed by ref to
                        // TranslateEST for each multi-state element, so each call sees the value
                        // left by the previous one.
                        int numMultiState = 0;

                        //Labels - Block
                        foreach (KeyValuePair<uint, object> item1 in tabAllDP)
                        {
                                uint tmp_id_1 = item1.Key;

                                IBACnet_Object objBACnet = null;

                                // The info lookup is done for every key. Its Value is used only
                                // when it is a BACnet object, which decides the second branch for
                                // plain grid items.
                                IDpData objData = info.GetTabInfoObject(tmp_id_1) as IDpData;

                                if (objData != null)
                                {
                                        objBACnet = objData.Value as IBACnet_Object;
                                }

                                // Values that are neither ItemDpVisuGrid,
                                // ItemVirtualListenParameter nor ItemVirtualParameter, and null
                                // values, produce no entry and leave cnt unchanged.
                                if (item1.Value != null && item1.Value is ItemDpVisuGrid)
                                {
                                        ItemDpVisuGrid tmpItemDpVisuGrid = (ItemDpVisuGrid)item1.Value;
                                        // The list-parameter element check comes before the objBACnet
                                        // check. A list element is always written in this form,
                                        // even when its ID also resolves to a BACnet object.
                                        if (tmpItemDpVisuGrid is ItemLParaElemVisuGrid)
                                        {
                                                if (cnt > 1)
                                                        json.AppendLine(",");

                                                json.Append(strForm);
                                                // The key is the dictionary key written as eight hex
                                                // digits. For example, ID 4660 gives "0x00001234".
                                                json.Append("\"0x" + tmp_id_1.ToString("X8") + "\":");
                                                json.Append(" [ \"");
                                                json.Append(tmpItemDpVisuGrid.Name);
                                                json.Append("\", \"");

                                                string strKommentar = tmpItemDpVisuGrid.Kommentar;

                                                // The element comment is escaped before it is
                                                // written. The element Name before it is appended
                                                // exactly as stored.
                                                strKommentar = strKommentar.ConvertToJsonStringInProjectJsonFile();

                                                json.Append(strKommentar);
                                                json.Append("\"");

                                                // The parent grid item is the list parameter that
                                                // the element belongs to. Its ID is used both for
                                                // the type-specific block and for the generic
                                                // fallback.
                                                ItemDpVisuGrid tmpDPVisuGrid = ((ItemLParaElemVisuGrid)tmpItemDpVisuGrid).DpVisuGrid;
                                                sw2_1.Start();
                                                // The value stays null unless one of the type
                                                // branches below builds a block. The null test after
                                                // them then falls back to the generic helper for the
                                                // parent ID.
                                                StringBuilder jsonMakeIdBlock = null;

                                                // The type-specific range or state block is written
                                                // only when the element has its own property text
                                                // and its parent is a list parameter used in some
                                                // station. In all other cases the generic
                                                // HelperCreateJsonMakeIdBlock6610 output for the
                                                // parent ID is used.
                                                if (((ItemLParaElemVisuGrid)tmpItemDpVisuGrid).PropLParaElem.Trim().Length > 0)
                                                {
                                                        IDpData tmpDP = info.GetTabInfoObject(tmpDPVisuGrid.ID) as IDpData;

                                                        // Only a parent whose info Value is a
                                                        // CSaGPItemParameter can give a type-specific block.
                                                        // Any other parent goes to the generic helper.
                                                        if ((tmpDP != null) && (tmpDP.Value != null) && (tmpDP.Value is CSaGPItemParameter))
                                                        {
                                                                CSaGPItemParameter tmpParaParent = (CSaGPItemParameter)tmpDP.Value;

                                                                uint tmpIdxStation = 0;
                                                                // Prefers the station being built. Otherwise it
                                                                // takes the first non-zero station from the parent's
                                                                // usage table, in hash order. If no station is
                                                                // non-zero, the value stays 0 and the generic block
                                                                // is used.
                                                                if (tmpDP.TabValueUsedInStation.ContainsKey(uiStationBuild))
                                                                        tmpIdxStation = uiStationBuild;
                                                                else
                                                                {
                                                                        IDictionaryEnumerator tmpEnum = tmpDP.TabValueUsedInStation.GetEnumerator();
                                                                        while (tmpEnum.MoveNext())
                                                                        {
                                                                                tmpIdxStation = (UInt32)tmpEnum.Key;
                                                                                if (tmpIdxStation != 0)
                                                                                        break;
                                                                        }

                                                                }

                                                                // The station is registered in tabPara before the
                                                                // block is built, so the IP block lists it even when
                                                                // the element type matches none of the cases below.
                                                                if (tmpIdxStation != 0)
                                                                {
                                                                        if (!tabPara.ContainsKey(tmpIdxStation))
                                                                                tabPara.Add(tmpIdxStation, null);

                                                                        // For an ANALOG_LIST parent, the element's own
                                                                        // property type selects the layout: analog, binary
                                                                        // or multi-state. Any other element type leaves the
                                                                        // block null, so the generic one is used.
                                                                        if (tmpParaParent.Object_Type == BACnet_Object_Type.ANALOG_LIST)
                                                                        {
                                                                                Ixririo_BACnetXmlAtt tmpLPara_Property = new IXRIRIO.GrafPro.BACnet.Ixririo_BACnetXmlAtt(((ItemLParaElemVisuGrid)tmpItemDpVisuGrid).PropLParaElem);

                                                                                switch (tmpLPara_Property.GetBACnetTyp())
                                                                                {
                                                                                        case BACnet_Object_Type.ANALOG_VALUE:
                                                                                                {
                                                                                                        //DP in L-PARA
                                                                                                        Ixririo_BACnetXmlAtt tmpItem_Property = new IXRIRIO.GrafPro.BACnet.Ixririo_BACnetXmlAtt(tmpParaParent.Eigenschaften);

                                                                                                        // The element's own max, min and units take
                                                                                                        // precedence, and the parent parameter's properties
                                                                                                        // are used only as a fallback.
                                                                                                        double maxwert_1 = (tmpLPara_Property.Have_Max_Pres_Value == true ? tmpLPara_Property.Max_Pres_Value :
                                                                                                                                                                        tmpItem_Property.Max_Pres_Value);
                                                                                                        // Like the maximum, the minimum uses the element's
                                                                                                        // own value when it is present, and the parent
                                                                                                        // parameter's value otherwise.
                                                                                                        double minwert_1 = (tmpLPara_Property.Have_Min_Pres_Value == true ? tmpLPara_Property.Min_Pres_Value :
                                                                                                                                                                        tmpItem_Property.Min_Pres_Value);
                                                                                                        string sEinheitU8_1 = "";
                                                                                                        string strEinheitLang = (tmpLPara_Property.Have_Units == true ? tmpLPara_Property.Units :
                                                                                                                                                                       tmpItem_Property.Units);
                                                                                                        // A unit containing "$dim_no-units" produces an
                                                                                                        // empty unit string.
                                                                                                        if (strEinheitLang.IndexOf("$dim_no-units") < 0)
                                                                                                                sEinheitU8_1 = IXRIRIO.E33_Utils.GrafPro.LangUtils.Translate(strEinheitLang, 2);

                                                                                                        // The resulting block reads ", \"\", \"U\", min,
                                                                                                        // max, \"PA\", \"S\", \"\"", where U is the
                                                                                                        // translated unit and S the station. Example: min 0,
                                                                                                        // max 100, station 5 gives ", \"\", \"U\", 0.00000,
                                                                                                        // 100.00000, \"PA\", \"5\", \"\"".
                                                                                                        jsonMakeIdBlock = new StringBuilder();
                                                                                                        jsonMakeIdBlock.Append(", \"");
                                                                                                        jsonMakeIdBlock.Append("");
                                                                                                        jsonMakeIdBlock.Append("\", \"");
                                                                                                        jsonMakeIdBlock.Append(sEinheitU8_1);
                                                                                                        jsonMakeIdBlock.Append("\", ");
                                                                                                        // "F5" formatting follows the current culture, and
                                                                                                        // the comma is swapped for a point so that the JSON
                                                                                                        // gets a dot decimal. For example, 12.5 becomes
                                                                                                        // "12.50000". Group separators are not touched, but
                                                                                                        // "F" does not produce any.
                                                                                                        jsonMakeIdBlock.Append(minwert_1.ToString("F5").Replace(',', '.'));
                                                                                                        jsonMakeIdBlock.Append(", ");
                                                                                                        jsonMakeIdBlock.Append(maxwert_1.ToString("F5").Replace(',', '.'));
                                                                                                        jsonMakeIdBlock.Append(", \"");
                                                                                                        jsonMakeIdBlock.Append("PA");
                                                                                                        jsonMakeIdBlock.Append("\", \"");
                                                                                                        jsonMakeIdBlock.Append(tmpIdxStation.ToString());
                                                                                                        jsonMakeIdBlock.Append("\", \"");
                                                                                                        jsonMakeIdBlock.Append("");
                                                                                                        jsonMakeIdBlock.Append("\"");

                                                                                                        break;
                                                                                                }
                                                                                        case BACnet_Object_Type.BINARY_VALUE:
                                                                                                {
                                                                                                        // When no state text is given, the labels default to
                                                                                                        // "(0)" and "(1)". The two texts are joined with
                                                                                                        // StrSepEST, and the range is fixed at 0 to 1.
                                                                                                        string strTxt0 = tmpLPara_Property.Have_txt0 ? tmpLPara_Property.txt0 : "(0)";
                                                                                                        string strTxt1 = tmpLPara_Property.Have_txt1 ? tmpLPara_Property.txt1 : "(1)";
                                                                                                        // Each state text is translated through
                                                                                                        // info.TranslateEST with its state number, 0 or 1.
                                                                                                        // The two results are joined with StrSepEST into a
                                                                                                        // single string slot of the label array.
                                                                                                        string strEST0 = info.TranslateEST(0, strTxt0, null);
                                                                                                        string strEST1 = info.TranslateEST(1, strTxt1, null);
                                                                                                        string strEST = strEST0 + StrSepEST + strEST1;

                                                                                                        // The block reads ", \"\", \"T0<sep>T1\", 0, 1,
                                                                                                        // \"PB\", \"S\", \"\"", where T0 and T1 are the
                                                                                                        // translated state texts, sep is StrSepEST and S is
                                                                                                        // the station number.
                                                                                                        jsonMakeIdBlock = new StringBuilder();
                                                                                                        jsonMakeIdBlock.Append(", \"");
                                                                                                        jsonMakeIdBlock.Append("");
                                                                                                        jsonMakeIdBlock.Append("\", \"");
                                                                                                        jsonMakeIdBlock.Append(strEST);
                                                                                                        jsonMakeIdBlock.Append("\", 0, 1, \"PB\", \"");
                                                                                                        jsonMakeIdBlock.Append(tmpIdxStation.ToString());
                                                                                                        jsonMakeIdBlock.Append("\", \"\"");
                                                                                                        break;
                                                                                                }
                                                                                        case BACnet_Object_Type.MULTI_STATE_VALUE:
                                                                                                {
                                                                                                        // numMultiState is set by TranslateEST to the number
                                                                                                        // of states and is shared between all entries. The
                                                                                                        // range is written as 0 up to numMultiState - 1. For
                                                                                                        // example, 4 states give the range 0..3.
                                                                                                        StringBuilder strMultiStateTxt = info.TranslateEST(ref numMultiState, tmpLPara_Property.GetBACnetPropMultiStateTxtList(), StrSepEST, null);

                                                                                                        jsonMakeIdBlock = new StringBuilder();
                                                                                                        jsonMakeIdBlock.Append(", \"");
                                                                                                        jsonMakeIdBlock.Append("");
                                                                                                        jsonMakeIdBlock.Append("\", \"");
                                                                                                        jsonMakeIdBlock.Append(strMultiStateTxt.ToString());
                                                                                                        jsonMakeIdBlock.Append("\", ");
                                                                                                        jsonMakeIdBlock.Append("0");
                                                                                                        jsonMakeIdBlock.Append(", ");
                                                                                                        // The upper bound is written as a bare integer. If
                                                                                                        // TranslateEST leaves numMultiState at 0, the range
                                                                                                        // is written as 0 to -1.
                                                                                                        jsonMakeIdBlock.Append(numMultiState - 1);
                                                                                                        jsonMakeIdBlock.Append(", \"");
                                                                                                        jsonMakeIdBlock.Append("PM");
                                                                                                        jsonMakeIdBlock.Append("\", \"");
                                                                                                        jsonMakeIdBlock.Append(tmpIdxStation.ToString());
                                                                                                        jsonMakeIdBlock.Append("\", \"\"");
                                                                                                        break;
                                                                                                }
                                                                                }
                                                                        }
                                                                        else if (tmpParaParent.Object_Type == BACnet_Object_Type.BINARY_LIST)
                                                                        {
                                                                                Ixririo_BACnetXmlAtt tmpLPara_Property = new IXRIRIO.GrafPro.BACnet.Ixririo_BACnetXmlAtt(((ItemLParaElemVisuGrid)tmpItemDpVisuGrid).PropLParaElem);

                                                                                // For a BINARY_LIST parent, only BINARY_VALUE
                                                                                // elements get their own block, in the same PB
                                                                                // layout as the binary case above. Other element
                                                                                // types use the generic helper.
                                                                                if (tmpLPara_Property.GetBACnetTyp() == BACnet_Object_Type.BINARY_VALUE)
                                                                                {
                                                                                        string strTxt0 = tmpLPara_Property.Have_txt0 ? tmpLPara_Property.txt0 : "(0)";
                                                                                        string strTxt1 = tmpLPara_Property.Have_txt1 ? tmpLPara_Property.txt1 : "(1)";
                                                                                        string strEST0 = info.TranslateEST(0, strTxt0, null);
                                                                                        string strEST1 = info.TranslateEST(1, strTxt1, null);
                                                                                        string strEST = strEST0 + StrSepEST + strEST1;

                                                                                        jsonMakeIdBlock = new StringBuilder();
                                                                                        jsonMakeIdBlock.Append(", \"");
                                                                                        jsonMakeIdBlock.Append("");
                                                                                        jsonMakeIdBlock.Append("\", \"");
                                                                                        jsonMakeIdBlock.Append(strEST);
                                                                                        jsonMakeIdBlock.Append("\", 0, 1, \"PB\", \"");
                                                                                        jsonMakeIdBlock.Append(tmpIdxStation.ToString());
                                                                                        jsonMakeIdBlock.Append("\", \"\"");
                                                                                }
                                                                        }
                                                                }
                                                        }
                                                }

                                                // When the generic block is used for a list element,
                                                // a null target is passed to it, so the helper
                                                // returns a new StringBuilder that is appended here.
                                                if (jsonMakeIdBlock == null)
                                                        jsonMakeIdBlock = HelperCreateJsonMakeIdBlock6610(objAnl, info, tmpDPVisuGrid.ID,
                                                                                              tabPara, null, uiStationBuild);
                                                // At this point the label array holds name and
                                                // comment. The appended block supplies the remaining
                                                // slots with its own leading comma, and " ]" then
                                                // closes the array.
                                                json.Append(jsonMakeIdBlock);
                                                dSwV1 += sw2_1.GetSplitTimeInMilliseconds();

                                                json.Append(" ]");
                                                cnt++;
                                        }
                                        else if (objBACnet != null)
                                        {
                                                if (cnt > 1)
                                                        json.AppendLine(",");

                                                // BACnet entries use the BACnet object's Object_Name
                                                // as the name slot, not the grid item's name.
                                                json.Append(strForm);
                                                json.Append("\"0x" + tmp_id_1.ToString("X8") + "\":");
                                                json.Append(" [ \"");
                                                json.Append(objBACnet.Object_Name);
                                                json.Append("\", \"");

                                                String strKommentarEST = "";

                                                // When a curve comment collected for this object
                                                // exists, its Key wins, then its Value, and only
                                                // then the object's own description.
                                                if (tabTexteEST.ContainsKey(objBACnet.Object_Identifier))
                                                {
                                                        strKommentarEST = tabTexteEST[objBACnet.Object_Identifier].Key.Trim();
                                                        if (strKommentarEST.Length <= 0)
                                                                strKommentarEST = tabTexteEST[objBACnet.Object_Identifier].Value.Trim();
                                                }

                                                // Example: a curve comment pair with an empty Key
                                                // and a Value of "Vorlauf" gives the comment
                                                // "Vorlauf". With no pair, or with both parts blank,
                                                // the object's Object_Description is used.
                                                string strKommentarJson = strKommentarEST.Length > 0 ? strKommentarEST : objBACnet.Object_Description;
                                                strKommentarJson = strKommentarJson.ConvertToJsonStringInProjectJsonFile();

                                                json.Append(strKommentarJson);
                                                json.Append("\"");

                                                sw2_1.Start();

                                                // Here the helper writes straight into json and also
                                                // records the station in tabPara.
                                                HelperCreateJsonMakeIdBlock6610(objAnl, info, tmp_id_1, tabPara,
                                                    json, uiStationBuild);

                                                // The helper has already appended the rest of the
                                                // label array after the comment, so only the closing
                                                // bracket is added here.
                                                json.Append(" ]");
                                                cnt++;
                                                dSwV2 += sw2_1.GetSplitTimeInMilliseconds();
                                        }
                                        else
                                        {
                                                // Entries that are neither list elements nor BACnet
                                                // objects are classified by the kind encoded in
                                                // their ID. Only graphics pages and curves get an
                                                // entry; any other kind is written nowhere and
                                                // leaves cnt unchanged.
                                                IDKenner kennerId = IXRIRIO.GrafPro.DbUtils.IdMgr.GetKennerFromID(tmp_id_1);

                                                if (kennerId == IXRIRIO.E33_Utils.GrafPro.IDKenner.Grafik_1)
                                                {
                                                        // When the info table does not resolve the graphics
                                                        // ID, the name and comment stored in the grid item
                                                        // are used.
                                                        CSaGPItemVisuObjektGrafik tmpItemV = info.GetTabInfoObject(tmpItemDpVisuGrid.ID) as CSaGPItemVisuObjektGrafik;
                                                        string strNameV = tmpItemV != null ? tmpItemV.Name : tmpItemDpVisuGrid.Name;


                                                        if (cnt > 1)
                                                                json.AppendLine(",");

                                                        json.Append(strForm);
                                                        json.Append("\"0x" + tmp_id_1.ToString("X8") + "\":");
                                                        json.Append(" [ \"");
                                                        json.Append(strNameV);
                                                        json.Append("\", \"");

                                                        // A resolved graphic takes its comment from its Text
                                                        // for the current language. An unresolved one uses
                                                        // the grid item's Kommentar. A blank comment is then
                                                        // replaced by the name, so the comment slot is never
                                                        // empty.
                                                        string strKommentar = tmpItemV != null ? IXRIRIO.E33_Utils.GrafPro.LangUtils.TranslateCond(tmpItemV.Text.GetFromJsonString("DefaultKommentar", IXRIRIO.E33_Utils.GrafPro.LangUtils.Language)) : tmpItemDpVisuGrid.Kommentar;
                                                        string strKommentarJson = strKommentar.Trim().Length > 0 ? strKommentar : strNameV;
                                                        strKommentarJson = strKommentarJson.ConvertToJsonStringInProjectJsonFile();

                                                        json.Append(strKommentarJson);
                                                        json.Append("\"");
                                                        json.Append(", \"");
                                                        json.Append("");
                                                        json.Append("\", \"");

                                                        // Graphics pages are addressed as "PV_" plus the
                                                        // running number taken from the ID, for example
                                                        // "PV_12". Their range is 0 to 0, the kind tag is
                                                        // GR, and the IP and web ident are empty.
                                                        uint tmpIndex = IXRIRIO.GrafPro.DbUtils.IdMgr.LfdnrFromId(tmp_id_1);
                                                        // The running number comes from the ID through
                                                        // IdMgr.LfdnrFromId. It fills the unit slot, which
                                                        // here carries the page address instead of a unit.
                                                        string strID = "PV_" + tmpIndex.ToString();
                                                        json.Append(strID);
                                                        json.Append("\", ");
                                                        json.Append("0");
                                                        json.Append(", ");
                                                        json.Append("0");
                                                        json.Append(", \"");
                                                        json.Append("GR");
                                                        json.Append("\", \"");
                                                        json.Append("");             //IP
                                                        json.Append("\", \"");
                                                        json.Append("");             //WebIdent
                                                        json.Append("\"");

                                                        json.Append(" ]");
                                                        cnt++;
                                                }
                                                else if (kennerId == IXRIRIO.E33_Utils.GrafPro.IDKenner.Kennlinie_1)
                                                {
                                                        // A curve that cannot be resolved falls back to the
                                                        // name and comment stored in the grid item. Its min
                                                        // and max are written as empty strings, not as
                                                        // numbers.
                                                        CSaGProItemKennlinie tmpItemK = info.GetTabInfoObject(tmpItemDpVisuGrid.ID) as CSaGProItemKennlinie;

                                                        if (cnt > 1)
                                                                json.AppendLine(",");

                                                        json.Append(strForm);
                                                        json.Append("\"0x" + tmp_id_1.ToString("X8") + "\":");
                                                        json.Append(" [ \"");
                                                        // A resolved curve gives its own name. Otherwise the
                                                        // name stored in the grid item is written, again
                                                        // without escaping.
                                                        json.Append(tmpItemK != null ? tmpItemK.Name : tmpItemDpVisuGrid.Name);
                                                        json.Append("\", \"");

                                                        // The comment is translated from the curve's Text
                                                        // when the curve resolves, and comes from the grid
                                                        // item otherwise. Unlike graphics pages, a blank
                                                        // comment is written as it is, with no fallback to
                                                        // the name.
                                                        string rcStr = (tmpItemK != null ?
                                                           IXRIRIO.E33_Utils.GrafPro.LangUtils.TranslateCond(tmpItemK.Text.GetFromJsonString("DefaultKommentar", IXRIRIO.E33_Utils.GrafPro.LangUtils.Language)) : tmpItemDpVisuGrid.Kommentar);

                                                        string strKommentarJson = rcStr.ConvertToJsonStringInProjectJsonFile();

                                                        json.Append(strKommentarJson);
                                                        json.Append("\"");
                                                        json.Append(", \"");
                                                        json.Append("");
                                                        json.Append("\", \"");
                                                        json.Append("");
                                                        json.Append("\", ");
                                                        json.Append("\"\"");
                                                        json.Append(", ");
                                                        json.Append("\"\"");
                                                        json.Append(", \"");
                                                        // KL marks a curve entry. The unit slot is empty and
                                                        // min and max are empty strings, so a reader of this
                                                        // array must not expect numbers in those two slots
                                                        // for curves.
                                                        json.Append("KL");
                                                        json.Append("\", \"");
                                                        json.Append("");             //IP
                                                        json.Append("\", \"");
                                                        json.Append("");             //WebIdent
                                                        json.Append("\"");

                                                        json.Append(" ]");
                                                        cnt++;
                                                }
                                        }
                                }
                                else if (item1.Value != null && item1.Value is TabVirtualListenParameter.ItemVirtualListenParameter)
                                {
                                        // Virtual list parameters reach tabAllDP only through the
                                        // tabLKommentar merge. Their label array is built from the
                                        // virtual item itself, while the station is taken from the
                                        // source data point named by ID_SOURCE.
                                        TabVirtualListenParameter.ItemVirtualListenParameter tmpItemVirtualLParameter = (TabVirtualListenParameter.ItemVirtualListenParameter)item1.Value;

                                        // Virtual list parameters take their station from the
                                        // source data point, using the same rule as for list
                                        // elements. Without a non-zero station the entry is left
                                        // out.
                                        IDpData tmpVisu = info.GetTabInfoObject(tmpItemVirtualLParameter.ID_SOURCE) as IDpData;
                                        if (tmpVisu != null)
                                        {
                                                uint tmpIndex2 = 0;
                                                if (tmpVisu.TabValueUsedInStation.ContainsKey(uiStationBuild))
                                                        tmpIndex2 = uiStationBuild;
                                                else
                                                {
                                                        IDictionaryEnumerator tmpEnum = tmpVisu.TabValueUsedInStation.GetEnumerator();
                                                        while (tmpEnum.MoveNext())
                                                        {
                                                                tmpIndex2 = (UInt32)tmpEnum.Key;
                                                                if (tmpIndex2 != 0)
                                                                        break;
                                                        }

                                                }

                                                if (tmpIndex2 != 0)
                                                {
                                                        if (!tabPara.ContainsKey(tmpIndex2))
                                                                tabPara.Add(tmpIndex2, null);

                                                        double dMax = GpConvert.ToDouble(tmpItemVirtualLParameter.Max);
                                                        double dMin = GpConvert.ToDouble(tmpItemVirtualLParameter.Min);
                                                        string strEinheit = "";
                                                        string szEinheit = tmpItemVirtualLParameter.Units;

                                                        if (szEinheit.IndexOf("$dim_no-units") < 0)
                                                                strEinheit = IXRIRIO.E33_Utils.GrafPro.LangUtils.Translate(szEinheit, 2);

                                                        if (cnt > 1)
                                                                json.AppendLine(",");

                                                        json.Append(strForm);
                                                        // The key here is the virtual item's own ID, whereas
                                                        // the other branches use the dictionary key.
                                                        json.Append("\"0x" + tmpItemVirtualLParameter.ID.ToString("X8") + "\":");
                                                        json.Append(" [ \"");
                                                        json.Append(tmpItemVirtualLParameter.Name);
                                                        json.Append("\", \"");

                                                        string strKommentar = IXRIRIO.E33_Utils.GrafPro.LangUtils.TranslateCond(tmpItemVirtualLParameter.Text.GetFromJsonString("DefaultKommentar",
                                                                                                            IXRIRIO.E33_Utils.GrafPro.LangUtils.Language));
                                                        string strKommentarJson = strKommentar.ConvertToJsonStringInProjectJsonFile();

                                                        json.Append(strKommentarJson);
                                                        json.Append("\"");
                                                        json.Append(", \"");
                                                        json.Append("");
                                                        json.Append("\", \"");

                                                        json.Append(strEinheit);
                                                        json.Append("\", ");

                                                        json.Append(dMin.ToString("F5").Replace(',', '.'));
                                                        json.Append(", ");
                                                        json.Append(dMax.ToString("F5").Replace(',', '.'));
                                                        json.Append(", \"");
                                                        // The WebIdent of the virtual parameter fills the
                                                        // slot that holds the kind tag (PA, PB, PM, GR or
                                                        // KL) in the other entry types.
                                                        json.Append(tmpItemVirtualLParameter.WebIdent);
                                                        json.Append("\", \"");
                                                        json.Append(tmpIndex2.ToString());
                                                        json.Append("\", \"");
                                                        json.Append("");
                                                        json.Append("\"");

                                                        json.Append(" ]");
                                                        cnt++;
                                                }
                                        }
                                }
                                else if (item1.Value != null && item1.Value is TabVirtualListenParameter.ItemVirtualParameter)
                                {
                                        // Single virtual parameters follow the same station rule
                                        // and the same array layout as virtual list parameters.
                                        // Only the source of name, text, units and range differs.
                                        TabVirtualListenParameter.ItemVirtualParameter tmpItemVirtualLPara = (TabVirtualListenParameter.ItemVirtualParameter)item1.Value;
                                        IDpData tmpVisu = info.GetTabInfoObject(tmpItemVirtualLPara.ID_SOURCE) as IDpData;

                                        if (tmpVisu != null)
                                        {
                                                uint tmpIndex2 = 0;
                                                if (tmpVisu.TabValueUsedInStation.ContainsKey(uiStationBuild))
                                                        tmpIndex2 = uiStationBuild;
                                                else
                                                {
                                                        IDictionaryEnumerator tmpEnum = tmpVisu.TabValueUsedInStation.GetEnumerator();
                                                        while (tmpEnum.MoveNext())
                                                        {
                                                                tmpIndex2 = (UInt32)tmpEnum.Key;
                                                                if (tmpIndex2 != 0)
                                                                        break;
                                                        }

                                                }

                                                if (tmpIndex2 != 0)
                                                {
                                                        if (!tabPara.ContainsKey(tmpIndex2))
                                                                tabPara.Add(tmpIndex2, null);

                                                        double maxwert_2 = GpConvert.ToDouble(tmpItemVirtualLPara.Max);
                                                        double minwert_2 = GpConvert.ToDouble(tmpItemVirtualLPara.Min);
                                                        string strEinheit = "";
                                                        string szEinheit = tmpItemVirtualLPara.Units;

                                                        if (szEinheit.IndexOf("$dim_no-units") < 0)
                                                                strEinheit = IXRIRIO.E33_Utils.GrafPro.LangUtils.Translate(szEinheit, 2);

                                                        if (cnt > 1)
                                                                json.AppendLine(",");

                                                        json.Append(strForm);
                                                        json.Append("\"0x" + tmpItemVirtualLPara.ID.ToString("X8") + "\":");
                                                        json.Append(" [ \"");
                                                        json.Append(tmpItemVirtualLPara.Name);
                                                        json.Append("\", \"");

                                                        string strKommentar = IXRIRIO.E33_Utils.GrafPro.LangUtils.TranslateCond(tmpItemVirtualLPara.Text.GetFromJsonString("DefaultKommentar",
                                                                                                            IXRIRIO.E33_Utils.GrafPro.LangUtils.Language));
                                                        string strKommentarJson = strKommentar.ConvertToJsonStringInProjectJsonFile();

                                                        json.Append(strKommentarJson);
                                                        json.Append("\"");
                                                        json.Append(", \"");
                                                        json.Append("");
                                                        json.Append("\", \"");

                                                        json.Append(strEinheit);
                                                        json.Append("\", ");

                                                        json.Append(minwert_2.ToString("F5").Replace(',', '.'));
                                                        json.Append(", ");
                                                        json.Append(maxwert_2.ToString("F5").Replace(',', '.'));
                                                        json.Append(", \"");
                                                        json.Append(tmpItemVirtualLPara.WebIdent);
                                                        json.Append("\", \"");
                                                        json.Append(tmpIndex2.ToString());
                                                        json.Append("\", \"");
                                                        json.Append("");
                                                        json.Append("\"");

                                                        json.Append(" ]");
                                                        cnt++;
                                                }
                                        }
                                }
                        }


                        // There is no trailing comma to remove here, because each entry is written
                        // with a leading separator.
                        json.AppendLine();

                        // Closes id with "},". The IP object that follows is the last member of
                        // the root and ends without a comma.
                        json.AppendLine("},");

                        // NumDP is the size of the master table, counting every key, including
                        // those that produced no entry in the id block.
                        string strBlockID = "NumDP= " + tabAllDP.Count.ToString() + " / B1= " + dSwV1.ToString("f3") + " / B2= " + dSwV2.ToString("f3");

                        GProTraceMsg.Debug.Send("     ++ ID-Block [" + uiStationBuild.ToString() + "] : " + sw.GetSplitTimeInMilliseconds().ToString("f3") + " [ms] || " + strBlockID);

                        // IP block. Maps every station number found in tabPara to its IP address,
                        // written as a string. The entries follow Hashtable enumeration order,
                        // which is not sorted.
                        Stopwatch sw3_1 = new Stopwatch();
                        sw3_1.Start();

                        //ph -> ip; - Block
                        json.AppendLine("\"IP\":");
                        json.AppendLine("{");

                        numEinschub = 3;
                        strForm = "";
                        strForm = strForm.PadLeft(numEinschub, ' ');

                        cnt = 1;

                        IDictionaryEnumerator tmpEnum_1 = tabPara.GetEnumerator();
                        while (tmpEnum_1.MoveNext())
                        {
                                uint idxStation = (uint)tmpEnum_1.Key;
                                // Station 0 is never added to tabPara, so this check only guards
                                // against such a key; every other station found produces one
                                // entry.
                                if (idxStation != 0)
                                {
                                        // The address is inserted without escaping, exactly as
                                        // GetIpAdresseFromStation returns it.
                                        string ipAddress = info.GetIpAdresseFromStation(idxStation);
                                        if (cnt > 1)
                                                json.AppendLine(",");

                                        json.Append(strForm);
                                        // Each entry maps the decimal station number to its
                                        // address string. For example, station 5 gives "5":
                                        // followed by the address in quotes.
                                        json.Append("\"" + idxStation.ToString() + "\": " + "\"" + ipAddress + "\"");

                                        cnt++;
                                }
                        }

                        // Closes the IP object without a comma because it is the last member of
                        // the root object.
                        json.AppendLine("}");

                        GProTraceMsg.Debug.Send("     ++ IP-Block [" + uiStationBuild.ToString() + "] : " + sw3_1.GetSplitTimeInMilliseconds().ToString("f3") + " [ms]");

                        // Closes the root object opened at the start. The builder now holds one
                        // complete JSON document for the station.
                        json.AppendLine("}");


                        // The caller receives the builder itself, not a string, and can append to
                        // it or convert it as needed.
                        return json;
                }
    }
}
