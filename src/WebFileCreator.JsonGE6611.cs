/*
 * Builds the JSON description of one visualisation block for the web pages of a station,
 * assembling the text by hand in a StringBuilder. The output is a single object whose sections
 * follow in a fixed order: header values, an optional shortcut map, the "visu" menu hierarchy,
 * characteristic curves under "novisu", the "id" table, the "oskar" table and the "IP" map. Two
 * collections carry data from the early sections to the later ones. Menue hands out an ID for
 * every data sheet written as a menu key, and dicUsedValueInVisu gathers the data points, graphics
 * and curve elements that were referenced. The "id" section is written from both, so the names,
 * comments and web types of the referenced IDs are resolved there. Separators are written either
 * by a counter that puts a comma before each entry after the first, or by a comma after each entry
 * followed by a strip of the last one.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using Newtonsoft.Json;
using IXRIRIO.E33_Utils;
using IXRIRIO.E33_Utils.GrafPro;
using IXRIRIO.E33_Utils.Timer;
using IXRIRIO.E33_Utils.Trace;
using IXRIRIO.GrafPro.BACnet;
using IXRIRIO.GrafPro.Bibliothek;
using IXRIRIO.GrafPro.DataBase;
using static IXRIRIO.GrafPro.DataBase.DpInfo;
using IXRIRIO.GrafPro.Datentypen;
using IXRIRIO.GrafPro.DbUtils;
using SaPluginInterface;

namespace ObsaNor
{
    internal partial class WebFileCreator
    {
        /// <summary>
        /// Returns the filled builder to the caller. uiStationBuild is the station whose SVG data
        /// points and constants are read, the station preferred in the "id" rows, and the tag in
        /// the debug traces. dtCreationSymTab is written as lastUpdate with the default
        /// DateTime.ToString, so its text follows the current culture. instLang does every
        /// translation of names, units, state texts, comments and tooltips.
        /// </summary>
        private System.Text.StringBuilder CreateJsonFromConfigGE6611(IXRIRIO.E33_Utils.GrafPro.LangUtilsDyn instLang, IXRIRIO.GrafPro.DataBase.Anlage objAnl, SaPluginInterface.IDpInfo info, IXRIRIO.GrafPro.Bibliothek.CSaGPItemVisuObjektEnum oVisu, uint uiStationBuild, DateTime dtCreationSymTab)
        {
            // Zähler für die Mehrfachzustände (werden per ref an TranslateEST übergeben)
            int numMultiState = 0;
            // Kept apart from numMultiState so the parameter-list and the alarm-value multi-state
            // branches count on their own. Both are passed by ref to TranslateEST and never reset,
            // so within one call the value builds up across all data points that go through that
            // branch.
            int numMultiStateAlarm = 0;
            // StringBuilder für die Rückgabe, Cache für benötigte Daten und Liste für die Sichtbarkeits-Abhängigkeiten
            StringBuilder sbJson = new StringBuilder();
            // Collects every ID whose names and texts must appear in the "id" section. Each
            // insertion in this method checks ContainsKey first, so the first source to add an ID
            // wins and later sources with another value object for the same ID are ignored. The
            // runtime type of the value picks the writer later: an ItemLParaElemVisuGrid is a list
            // parameter element, any other ItemDpVisuGrid a data point, graphic or curve, and the
            // two virtual list parameter types come from KENNLINIE_EX curves.
            Dictionary<uint, object> dicUsedValueInVisu = new Dictionary<uint, object>();
            // Holds the IDs of the data points that the visibility dependencies of menu entries
            // point to, filled while the menu rows of "id" are written. The same ID may be added
            // more than once; the "oskar" section drops duplicates through its own dictionary.
            List<uint> lstAllValueDependency = new List<uint>();

            // Aktueller Datenblatt-Cache vom Visu-Block mit allen inkludierten Datenblättern
            Hashtable tabChanges = null;
            List<KeyValuePair<string, string>> lstShortcuts = null;
            // The per-visu cache in info, keyed by the block's GUID, holds its data sheets
            // including the included ones. Shortcut definitions are taken only when this cache
            // entry exists, so a block without one gets no "shortcuts" section at all.
            if (info.TabVisuCfgDatenblaetter.ContainsKey(oVisu.IdentGuid))
            {
                tabChanges = info.TabVisuCfgDatenblaetter[oVisu.IdentGuid] as Hashtable;
                lstShortcuts = info.TabVisuShortcuts;
            }
            // Falls back to the block's own data sheets when there is no cache entry or the entry
            // is not a Hashtable. In the second case lstShortcuts is already set, so the shortcut
            // keys are then looked up in the block's own table.
            if (tabChanges == null) tabChanges = oVisu.GetTabDatenBlaetter();


            // ->>> Start ==> Daten für das HTML-File

            // Startet schon mal die JSON
            sbJson.AppendLine("{");

            // Muss dann natürlich auch wieder geschlossen werden
            sbJson.AppendLine("\"lastUpdate\": \"" + dtCreationSymTab.ToString() + "\",");
            sbJson.AppendLine("\"Anlagenname\": \"" + objAnl.Name + "\",");

            // Kalender-Datenpunkte aufnehmen
            List<uint> lstCalendar = info.GetListCalendar();
            foreach (uint idCalendar in lstCalendar)
            {
                // Calendar data points join the used set with an empty name and comment, so they
                // get an "id" row even when no data sheet shows them. The row text then comes from
                // the data point's BACnet object when the info table holds one for it.
                if (!dicUsedValueInVisu.ContainsKey(idCalendar)) dicUsedValueInVisu.Add(idCalendar, new ItemDpVisuGrid(-1, idCalendar, "", ""));
            }

            // Die einzelnen Menüs / Datenblätter und Grafiken müssen noch getrennt behandelt werden - vorab den Timer res. StringBuilder noch initialisieren...
            IXRIRIO.E33_Utils.Timer.Stopwatch stopwatch = new Stopwatch();
            IXRIRIO.E33_Utils.Timer.Stopwatch stopwatch2 = new Stopwatch();
            // tSec1 adds up the time spent in the helper for hierarchy nodes, and tSec2 the time
            // spent reading and writing the data point lists of plain data sheets. Both only feed
            // the debug trace after "visu". stopwatch2 is started before each measured step and
            // read right after it.
            double tSec1 = 0;
            double tSec2 = 0;
            // cntMenueNode takes the number of top-level hierarchy entries, written or not.
            // cntUsedDp counts every entry of the lists from GetListDPFromCache, including entries
            // the filter later skips. Both only go into the debug trace.
            int cntMenueNode = 0;
            int cntUsedDp = 0;
            // ------------------
            // Zum trennen der Einträge
            StringBuilder sb = new StringBuilder();
            sb.AppendLine(",");
            // strRowSep is a comma followed by the line break that AppendLine writes, which is how
            // every comma-terminated entry in this method ends. The trailing-comma checks compare
            // the end of sbJson with it and then remove only its first character, so the comma
            // goes and the line break stays. With Windows line breaks the separator is three
            // characters long, so the comma sits at Length - 3.
            string strRowSep = sb.ToString();
            // Hands out an ID for each data sheet that becomes a key in "visu" or in the shortcut
            // map, and keeps the sheet under that ID in its Tab. The "id" section walks Tab first,
            // so each sheet registered through AddMenue receives a row with name, comment,
            // visibility data and tooltip there.
            TabMenueNode Menue = new TabMenueNode();

            // Dharboard-Grafien sollen weider zuoberst stehen
            List<CSaGPItemVisuObjektGrafik> lstDashVisu = DashboardGrafiken(sbJson, oVisu, info, strRowSep);
            // Dashboard graphics are handled before the shortcut and "visu" sections;
            // DashboardGrafiken is given sbJson and the row separator. Each returned graphic is
            // registered in the used set under its own ID and name, so the "id" section can give
            // it a row.
            foreach (CSaGPItemVisuObjektGrafik Grafik in lstDashVisu)
            {
                if (!dicUsedValueInVisu.ContainsKey(Grafik.ID)) dicUsedValueInVisu.Add(Grafik.ID, new ItemDpVisuGrid(-1, Grafik.ID, Grafik.Name, ""));
            }
            // Datenblätter mit WebBoard inkl. der speziellen Datenblätter
            List<CSaGPItemVisuObjektGrafik> lstWebBoard = WebBoardGrafiken(sbJson, oVisu, info, strRowSep, false);
            // The web-board graphics are registered the same way. Their count also decides below
            // whether the web-board data sheet receives an injected array at the top of "visu".
            foreach (CSaGPItemVisuObjektGrafik Grafik in lstWebBoard)
            {
                if (!dicUsedValueInVisu.ContainsKey(Grafik.ID)) dicUsedValueInVisu.Add(Grafik.ID, new ItemDpVisuGrid(-1, Grafik.ID, Grafik.Name, ""));
            }

            // Da die Dashboard-Seite einen statischen Link setzen muss brauchen wir sie nur zuordnen
            StringBuilder sbInjection = new StringBuilder();
            // The data sheet with the fixed GUID is looked up only when web-board graphics exist;
            // if the block contains it, it gets a menu ID and an array of the graphic IDs. The
            // text is kept in sbInjection and placed at the top of "visu" later, because the
            // "shortcuts" section still has to be written to sbJson first. Example with two
            // graphics: the key line "0x0000000A": is followed by an opening bracket, two quoted
            // IDs separated by a comma, and "],".
            if (lstWebBoard.Count > 0)
            {
                int indentLvl = 3;
                string indentTxt = "";
                // PadLeft on an empty string with width 3 gives three spaces, the indent of every
                // entry inside the section objects.
                indentTxt = indentTxt.PadLeft(indentLvl, ' ');

                CSaGPItemVisuObjektData objWebB = oVisu.GetDatenBlatt("DBF3B77F-D0B1-41ED-B576-941584FD984D");
                if (objWebB != null)
                {
                    uint idSpecialDatablock = Menue.AddMenue(objWebB);
                    sbInjection.Append(indentTxt);
                    // X8 gives eight upper-case hexadecimal digits, so ID 10 is written as
                    // "0x0000000A" and ID 0xABCDEF01 as "0xABCDEF01". The menu, graphic and data
                    // point IDs in this JSON all use this form.
                    sbInjection.AppendLine("\"0x" + idSpecialDatablock.ToString("X8") + "\":");
                    sbInjection.Append(indentTxt);
                    sbInjection.AppendLine("[");
                    bool isWrote = false;
                    foreach (CSaGPItemVisuObjektGrafik Grafik in lstWebBoard)
                    {
                        // isWrote puts the separating comma before each graphic except the first,
                        // so this array needs no trailing-comma strip; the AppendLine after the
                        // loop ends the last entry's line.
                        if (!isWrote) isWrote = true; else sbInjection.AppendLine(",");
                        sbInjection.Append(indentTxt + "  ");
                        sbInjection.Append("\"0x" + Grafik.ID.ToString("X8") + "\"");
                    }
                    sbInjection.AppendLine();
                    sbInjection.Append(indentTxt);
                    // The closing bracket always carries a comma. If nothing else follows it
                    // inside "visu", the trailing-comma strip after the hierarchy removes it.
                    sbInjection.AppendLine("],");
                }
            }

            // Assoziierte Datenblätter mit Shortcut und z.B. "00_ANLAGE" - dies müssen wird einzeln dem Datenblätter zuordnen
            StringBuilder sbAssoziierungen = new StringBuilder();
            // The shortcut map is written straight into sbJson between the header and "visu",
            // while the data point arrays of the same sheets go to sbAssoziierungen and end up
            // inside "visu". A shortcut whose key is missing from tabChanges, whose entry is not a
            // data sheet, or whose sheet has no data points produces nothing in either place.
            if (lstShortcuts != null && lstShortcuts.Count > 0)
            {
                int indentLvl = 3;
                string indentTxt = "";
                indentTxt = indentTxt.PadLeft(indentLvl, ' ');
                sbJson.AppendLine("\"shortcuts\":");
                sbJson.AppendLine("{");
                foreach (KeyValuePair<string, string> item in lstShortcuts)
                {
                    if (tabChanges.ContainsKey(item.Key))
                    {
                        CSaGPItemVisuObjektData objData = tabChanges[item.Key] as CSaGPItemVisuObjektData;
                        if (objData != null)
                        {
                            ArrayList lstDPorVal = GetListDPFromCache(objData, info);
                            if (lstDPorVal != null && lstDPorVal.Count > 0)
                            {
                                // The first two characters of the shortcut value are read as a
                                // decimal number and written without a leading zero, so a value
                                // starting with "07" gives the key "7". A value shorter than two
                                // characters, or with non-digits there, makes Substring or
                                // int.Parse throw and ends the whole method. A number of 0 or less
                                // leaves the sheet out.
                                int shortCut = int.Parse(item.Value.Substring(0, 2)); // Zeichen 1-2 (von 0 bis 1)
                                if (shortCut > 0)
                                {
                                    // The same menu ID is the value in the shortcut map and the
                                    // key of the associated array, which links the two. The
                                    // shortcut line always ends with a comma; the strip after the
                                    // loop removes the last one before the map is closed.
                                    uint idAssoSpecialDatablock = Menue.AddMenue(objData);
                                    sbJson.Append(indentTxt);
                                    sbJson.AppendLine("\"" + shortCut.ToString() + "\" : \"0x" + idAssoSpecialDatablock.ToString("X8") + "\",");
                                    sbAssoziierungen.Append(indentTxt);
                                    sbAssoziierungen.AppendLine("\"0x" + idAssoSpecialDatablock.ToString("X8") + "\":");
                                    sbAssoziierungen.Append(indentTxt);
                                    sbAssoziierungen.AppendLine("[");
                                    // Starts at 1 and is passed by ref so WriteDPinJsonFromConfig
                                    // can decide the commas between entries.
                                    int cnt = 1;
                                    // -----
                                    cntUsedDp += lstDPorVal.Count;
                                    foreach (object oUsedDP in lstDPorVal)
                                    {
                                        // cntUsedDp has already counted all list entries before
                                        // this conversion and the filter below, so it can be
                                        // larger than the number of entries written.
                                        ItemDpVisuGrid tmpOskarData = ItemDpVisuGrid.ConvertTo(oUsedDP, typeof(ItemDpVisuGrid)) as ItemDpVisuGrid;
                                        if (tmpOskarData != null)
                                        {
                                            IDKenner kenn = IdMgr.GetKennerFromID(tmpOskarData.ID);
                                            object tmpObj = info.GetTabInfoObject(tmpOskarData.ID);
                                            // An entry is written only when info holds an object
                                            // for its ID or the ID is of the VARIABLE kind, which
                                            // the "id" section later treats as a graphic; other
                                            // IDs are dropped without output.
                                            // WriteDPinJsonFromConfig receives the shared counter,
                                            // the used set, the target builder and the language
                                            // object.
                                            if (tmpObj != null || kenn == IDKenner.VARIABLE)
                                            {
                                                WriteDPinJsonFromConfig(ref cnt, indentTxt, tmpOskarData, info, dicUsedValueInVisu, sbAssoziierungen, instLang);
                                            }
                                        }
                                    }
                                    // Ends the last entry's line before the closing bracket. When
                                    // the filter let nothing through, this leaves an empty array
                                    // with a blank line.
                                    sbAssoziierungen.AppendLine();
                                    sbAssoziierungen.Append(indentTxt);
                                    sbAssoziierungen.AppendLine("],");
                                }
                            }
                        }
                    }
                }
                // Das letzte unnötige Komma noch entfernen...
                if (sbJson.ToString().EndsWith(strRowSep)) sbJson.Remove(sbJson.Length - strRowSep.Length, 1);

                // Menü der Assoziierungen wird geschlossen...
                sbJson.AppendLine("},");
            }

            // Hierarchie der Datenblätter
            // ------------------
            sbJson.AppendLine("\"visu\":");
            sbJson.AppendLine("{");
            // The injected web-board array and the shortcut arrays come first in "visu". Both are
            // already indented and end in "],", so the first hierarchy entry follows without a
            // separator of its own.
            if (sbInjection.Length > 0) sbJson.Append(sbInjection);
            if (sbAssoziierungen.Length > 0) sbJson.Append(sbAssoziierungen);
            // Hierachie holds the serialized menu tree of the block. An empty string skips the
            // hierarchy and leaves "visu" with only the injected arrays, whose last comma the
            // strip below removes.
            string strH = oVisu.Hierachie;
            if (strH.Length > 0)
            {
                int indentLvl = 3;
                string indentTxt = "";
                indentTxt = indentTxt.PadLeft(indentLvl, ' ');

                // DeserializeVisuHierarchie yields the top-level entries in order. Node entries
                // carry children and go to the helper, while plain entries stand for a single data
                // sheet or graphic.
                ArrayList lstVisu = TreeViewVisuPMHierarchie.DeserializeVisuHierarchie(strH);

                int cnt = 1;
                cntMenueNode = lstVisu.Count;
                foreach (TreeViewVisuPMHierarchie.ItemVisuHierarchie item in lstVisu)
                {
                    // A comma is written before every entry after the first, but only when the
                    // entry's GUID maps to a data sheet object. cnt rises only when an entry is
                    // written, so skipped entries leave no stray comma. Example: with three
                    // entries where the second has no sheet, the output is the first entry, a
                    // comma, and the third.
                    if (cnt > 1 && tabChanges[item.DatenBlattGUID] is CSaGPItemVisuObjektData) sbJson.AppendLine(",");

                    if (item is TreeViewVisuPMHierarchie.ItemNodeVisuHierarchie)
                    {
                        CSaGPItemVisuObjektData objData = tabChanges[item.DatenBlattGUID] as CSaGPItemVisuObjektData;
                        if (objData != null)
                        {
                            // A node becomes an object keyed by its menu ID.
                            // HelperCreateJsonFromConfigGE6611 fills it from the node's children
                            // and shares Menue, the used set and tabChanges with this method.
                            uint idMenue = Menue.AddMenue(objData);
                            sbJson.Append(indentTxt);
                            sbJson.AppendLine("\"0x" + idMenue.ToString("X8") + "\":");
                            sbJson.Append(indentTxt);
                            sbJson.AppendLine("{");
                            stopwatch2.Start();
                            HelperCreateJsonFromConfigGE6611(instLang, objAnl, info, tabChanges, dicUsedValueInVisu, indentLvl, (TreeViewVisuPMHierarchie.ItemNodeVisuHierarchie)item, Menue, sbJson);
                            // The split time is read right after the helper returns, so tSec1 sums
                            // only the helper calls.
                            tSec1 = tSec1 + stopwatch2.GetSplitTimeInMilliseconds();
                            sbJson.Append(indentTxt);
                            sbJson.Append("}");
                            cnt++;
                        }
                    }
                    else
                    {
                        CSaGPItemVisuObjektData objData = tabChanges[item.DatenBlattGUID] as CSaGPItemVisuObjektData;
                        if (objData != null)
                        {
                            // A data sheet flagged as graphic is written as an empty object keyed
                            // by the graphic's own ID rather than a menu ID. The graphic is
                            // registered under that ID with the sheet's name, so the SVG step and
                            // the "id" section that follow see it.
                            if (objData.IsGrafik)
                            {
                                // Barrierefreie Grafik einfügen
                                uint idGrafik = objData.IdGrafik;
                                sbJson.Append(indentTxt);
                                sbJson.Append("\"0x" + idGrafik.ToString("X8") + "\": {}");
                                cnt++;
                                // BG-Grafik in die Kollektion aufnehmen
                                ItemDpVisuGrid itmGrafik = new ItemDpVisuGrid(-1, idGrafik, objData.Name, "");
                                if (!dicUsedValueInVisu.ContainsKey(idGrafik)) dicUsedValueInVisu.Add(idGrafik, itmGrafik);
                            }
                            else
                            {
                                // Spezialfall für ShortCut und Aassoziierte Datenblätter 
                                uint idMenue = Menue.AddMenue(objData);
                                sbJson.Append(indentTxt);
                                sbJson.AppendLine("\"0x" + idMenue.ToString("X8") + "\":");
                                sbJson.Append(indentTxt);
                                // A plain data sheet becomes an array of its data points under its
                                // menu ID, built like the shortcut arrays but with its own counter
                                // cnt2 starting at 1. A null list gives an empty array and adds
                                // nothing to cntUsedDp; an empty list writes an extra blank line.
                                sbJson.AppendLine("[");
                                stopwatch2.Start();
                                ArrayList lstDPorVal = GetListDPFromCache(objData, info);
                                if (lstDPorVal != null)
                                {
                                    int cnt2 = 1;
                                    cntUsedDp += lstDPorVal.Count;
                                    foreach (object oUsedDP in lstDPorVal)
                                    {
                                        ItemDpVisuGrid tmpOskarData = ItemDpVisuGrid.ConvertTo(oUsedDP, typeof(ItemDpVisuGrid)) as ItemDpVisuGrid;
                                        if (tmpOskarData != null)
                                        {
                                            IDKenner kenn = IdMgr.GetKennerFromID(tmpOskarData.ID);
                                            object tmpObj = info.GetTabInfoObject(tmpOskarData.ID);
                                            if (tmpObj != null || kenn == IDKenner.VARIABLE)
                                            {
                                                WriteDPinJsonFromConfig(ref cnt2, indentTxt, tmpOskarData, info, dicUsedValueInVisu, sbJson, instLang);
                                            }
                                        }
                                    }
                                    sbJson.AppendLine();
                                }
                                // Measured from the Start before GetListDPFromCache, so tSec2
                                // covers reading the cache as well as writing the entries.
                                tSec2 = tSec2 + stopwatch2.GetSplitTimeInMilliseconds();
                                sbJson.Append(indentTxt);
                                sbJson.Append("]");
                                cnt++;
                            }
                        }
                    }
                }
                // Ends the line of the last hierarchy entry. That entry has no comma after it,
                // because commas here are written in front of entries.
                sbJson.AppendLine();
            }
            // Das letzte unnötige Komma noch entfernen...
            if (sbJson.ToString().EndsWith(strRowSep)) sbJson.Remove(sbJson.Length - strRowSep.Length, 1);
            // Menü Hierarchie wird geschlossen...
            sbJson.AppendLine("},");

            // Debug-Angaben...
            string strInfo = " || NumHier= " + cntMenueNode.ToString() + " / NumPlan= " + cntUsedDp.ToString() + " / A1= " + tSec1.ToString("f3") + " / A2= " + tSec2.ToString("f3");
            // Traces the size and duration of the "visu" part: the number of top-level entries,
            // the listed data point count, and the two summed times A1 and A2 in milliseconds.
            GProTraceMsg.Debug.Send("     ++ Visu-Block [" + uiStationBuild.ToString() + "] : " + stopwatch.GetSplitTimeInMilliseconds().ToString("f3") + " [ms]" + strInfo);

            // -----------------------------------------------------
            // Alle Grafiken suchen
            List<ItemDpVisuGrid> lstAllGrafikInVisu = new List<ItemDpVisuGrid>();
            // Stays null unless the SVG step below runs without an exception. A null value skips
            // merging SVG data points into the used set.
            List<ItemDpVisuGrid> lstGrafikAtStation = null;

            // SaIdMgr laden lassen... 
            IXRIRIO.E33_Utils.GrafPro.ISaIdMgr saIdMgr = IXRIRIO.E33_Utils.GrafPro.Globals.IdMgr as IXRIRIO.E33_Utils.GrafPro.ISaIdMgr;
            // Graphics for SVG creation are the used IDs of the VARIABLE kind whose stored item
            // carries the same ID; each is wrapped in a new ItemDpVisuGrid built from the stored
            // one. Without an ISaIdMgr the list stays empty and no SVG work happens.
            if (saIdMgr != null)
            {
                foreach (KeyValuePair<uint, object> pair in dicUsedValueInVisu)
                {
                    if (saIdMgr.KennerFromID(pair.Key) == IDKenner.VARIABLE)
                    {
                        ItemDpVisuGrid oskarData = pair.Value as ItemDpVisuGrid;
                        if (oskarData != null && oskarData.ID == pair.Key) lstAllGrafikInVisu.Add(new ItemDpVisuGrid(pair.Value as ItemDpVisuGrid));
                    }
                }
            }
            // SVG-Grafiken erzeugen falls im Visu-Block noch nicht erfolgt
            if (lstAllGrafikInVisu.Count > 0)
            {
                IXRIRIO.E33_Utils.Timer.Stopwatch sw = new IXRIRIO.E33_Utils.Timer.Stopwatch();
                sw.Start();
                // The manager works on the "SVG-Creation" entry of info's temporary cache, which
                // is what IsDef and GetUsedDpInStation read. Any exception from the check, the
                // creation or the read-back is caught and leaves lstGrafikAtStation null, so the
                // method carries on without SVG data points.
                MgrUsedDpInGrafik mgrGra = new MgrUsedDpInGrafik(info.SymtabCreation_TempCache["SVG-Creation"]);
                try
                {
                    // The graphics whose SVG pages have not been made yet for the station (IsDef
                    // returns 0) are created now. After that, the data points used in the station's
                    // SVGs are read back.
                    List<ItemDpVisuGrid> lstGrafikNeu = lstAllGrafikInVisu.FindAll(g => mgrGra.IsDef(uiStationBuild, g.ID) == 0);
                    if (lstGrafikNeu.Count > 0)
                    {
                        // Only the graphics still missing for uiStationBuild are created, all in
                        // one call, with the class field m_tmpInfoDP.
                        CreateAllGrafikFromStation(objAnl, m_tmpInfoDP, uiStationBuild, lstGrafikNeu);
                    }
                    // Read after creation, so data points used only inside newly made SVGs are
                    // known as well.
                    lstGrafikAtStation = mgrGra.GetUsedDpInStation(uiStationBuild);
                }
                catch (Exception)
                {
                    lstGrafikAtStation = null;
                }
                //
                IXRIRIO.E33_Utils.Trace.GProTraceMsg.Debug.Send("     ++ SVG/JS - Dateien [" + uiStationBuild.ToString() + "] : " + sw.GetSplitTimeInMilliseconds().ToString("f3") + " [ms] || erzeugte Pages: " + lstAllGrafikInVisu.Count.ToString());
            }
            // Falls im SVG-File ein Datenpunkte (Alarmzeiger) verwendet werden --> noch mergen!
            if (lstGrafikAtStation != null)
            {
                foreach (ItemDpVisuGrid svgItem in lstGrafikAtStation)
                {
                    // Data points found in the station's SVGs join the used set unless their ID is
                    // already there. This runs before the constants and curve elements are added,
                    // so an SVG entry wins over a later entry for the same ID.
                    if (!dicUsedValueInVisu.ContainsKey(svgItem.ID)) dicUsedValueInVisu.Add(svgItem.ID, svgItem);
                }
            }
            // Kenngrößen und Zähler-Datenpunkte noch const hinzufügen
            List<KeyValuePair<uint, object>> lstDPConst = info.CreateSpecialListFromStation(uiStationBuild, 3);
            foreach (KeyValuePair<uint, object> pair in lstDPConst)
            {
                uint uiID = pair.Key;
                ItemDpVisuGrid oskarData = pair.Value as ItemDpVisuGrid;
                if (oskarData != null)
                {
                    // Pairs whose value is not an ItemDpVisuGrid are skipped. The key used is the
                    // item's own ID rather than the pair's key.
                    if (!dicUsedValueInVisu.ContainsKey(oskarData.ID)) dicUsedValueInVisu.Add(oskarData.ID, oskarData);
                }
            }
            // Auch noch den Zeitplan ID's aufnehmen... - damit später der const-Name aufgelöst werden kann
            List<uint> lstZeitPlanExt = new List<uint>();
            foreach (KeyValuePair<uint, object> pairUsedDP in dicUsedValueInVisu)
            {
                // Each schedule reference in the used set leads through GetIdScheduleFromZpRefId
                // to its schedules, and only the first of them is taken. The IDs are gathered in a
                // separate list because the dictionary cannot be changed while it is being
                // enumerated.
                if (saIdMgr.KennerFromID(pairUsedDP.Key) == IDKenner.ZP_REF)
                {
                    List<uint> lstSource = info.GetIdScheduleFromZpRefId(pairUsedDP.Key);
                    if (lstSource != null && lstSource.Count > 0)
                    {
                        uint uiRef = lstSource[0];
                        if (!dicUsedValueInVisu.ContainsKey(uiRef)) lstZeitPlanExt.Add(uiRef);

                    }
                }
            }
            foreach (uint idSchedule in lstZeitPlanExt)
            {
                // Two references to the same schedule put it into the list twice; the ContainsKey
                // check adds it once, with empty texts, so the "id" section can resolve its name.
                if (!dicUsedValueInVisu.ContainsKey(idSchedule)) dicUsedValueInVisu.Add(idSchedule, new ItemDpVisuGrid(-1, idSchedule, "", ""));
            }
            // --------------------------------------------
            // --> Alle Kennlinien noch aufnehmen...
            Dictionary<uint, KeyValuePair<string, string>> editedKurvenPara = new Dictionary<uint, KeyValuePair<string, string>>();
            TabVirtualListenParameter tabVirtualLPara = new TabVirtualListenParameter();
            // tabKurvenPara maps a text key to the ANALOG_LIST list parameter on a connection. The
            // key is the function block ID in eight hex digits, an underscore, and the connection
            // number in three decimal digits, so block 0x12AB and connection 5 give
            // "000012AB_005". Curves later build the same key from their source block and element
            // number to find their traverse lists.
            Dictionary<string, CSaGPItemListenParameter> tabKurvenPara = new Dictionary<string, CSaGPItemListenParameter>();
            Dictionary<uint, object> dicKennlinie = new Dictionary<uint, object>();
            // dicKennlinie records each curve and the list parameters it uses. dicKennlinieExt
            // collects list parameters and their elements, plain or virtual, and is merged into
            // the used set after "novisu" so they receive "id" rows.
            Dictionary<uint, object> dicKennlinieExt = new Dictionary<uint, object>();
            {
                // Only connections whose value in the info table is a list parameter of type
                // ANALOG_LIST are kept. For a key that occurs twice, the first connection seen is
                // kept.
                List<CSaGPItemParameterConnection> lstConAllInProject = objAnl.FbCfg.PARA.GetAllParaConnectionInProject(false);
                foreach (CSaGPItemParameterConnection tPara in lstConAllInProject)
                {
                    // Schlüssel im Traverse-DP 
                    string sKey = String.Concat(tPara.IdFB.ToString("X8"), "_", tPara.EA.ToString("D3"));
                    IDpData dataPara = info.GetTabInfoObject(tPara.ID) as IDpData;
                    if (dataPara != null && dataPara.Value != null && dataPara.Value is CSaGPItemListenParameter && ((CSaGPItemListenParameter)dataPara.Value).IsTyp("ANALOG_LIST"))
                    {
                        if (!tabKurvenPara.ContainsKey(sKey)) tabKurvenPara.Add(sKey, (CSaGPItemListenParameter)dataPara.Value);
                    }
                }
            }
            // Jetzt passen die Kennlinien und en Elementen müssen noch aufgenommen werden...
            sbJson.AppendLine("\"novisu\":");
            // "novisu" lists characteristic curves and their element lists that are needed without
            // being menu entries. accu records each ID written as a key here, so a curve or list
            // reached from several used IDs is written once.
            sbJson.AppendLine("{");
            // Hash-Tabelle speichert die bereits geschriebenen Einträge um sie nicht mehrfach auszugeben...
            Dictionary<uint, object> accu = new Dictionary<uint, object>();
            IEnumerator enu = dicUsedValueInVisu.GetEnumerator();
            while (enu.MoveNext())
            {
                uint idDataPara = ((KeyValuePair<uint, object>)enu.Current).Key;
                CSaGProItemKennlinie kl = info.GetTabInfoObject(idDataPara) as CSaGProItemKennlinie;
                // Only used IDs whose info object is a curve are handled, and the name in its
                // property text decides the form. KENNLINIE builds its arrays from real list
                // parameters, KENNLINIE_EX from virtual ones created from the element numbers in
                // its attributes, and other names are ignored.
                if (kl != null)
                {
                    /*
                     Kennlinie_EX: Hier sind die als Listenparameter/Fields definierten Kennlinie direkt verbunden. An dieser Stelle muss die Struktur rückwärts aufgebaut werden.
                                            Eigenschaft im Definitions-Datenpunkt: <BAC-Ixririo_ObjLst_ExAttr  N=”3” XN=”5150” YN=”5151” YN1=”5152” YN2=”5154” X=”390” Y=”358” Y1=”269” Y2=”396” I=”533” />
                                            N: Anzahl der Elemente, X und Y gefolgt von N (YN,XN) => Definitions-Datenpunkte (bei mehreren Kennlinien – Bsp.: Kondensatoraustritts-/Eintrittstemperatur!), 
                       Y,Y1,Y2 => Stützwerte bzw. die verbundenen Datenpunkte
                    */
                    Ixririo_BACnetXmlAtt kla = new Ixririo_BACnetXmlAtt(kl.Eigenschaften);
                    if (kla == null) continue;
                    if (kla.Name == "KENNLINIE")
                    {
                        List<CSaGPItemListenParameter> lstEle = new List<CSaGPItemListenParameter>();

                        if (!dicKennlinie.ContainsKey(kl.ID)) dicKennlinie.Add(kl.ID, kl);

                        // The curve array lists the X traverse list first, then each Y list in the
                        // order of the space-separated Y attribute. Example: X "390" and Y "358
                        // 269" give the keys of the curve's source block ending in "_390", "_358"
                        // and "_269", and the array holds the three list parameter IDs found under
                        // them.
                        if (!accu.ContainsKey(kl.ID))
                        {
                            accu.Add(kl.ID, null);
                            sbJson.AppendLine("   \"0x" + kl.ID.ToString("X8") + "\":");
                            sbJson.AppendLine("   [");

                            uint idParaUsed = 0;

                            // The element number is written into the key with three decimal
                            // digits, so 5 becomes "005" and 390 stays "390".
                            uint uiELementX = GpConvert.ToUInt(kla.GetBACnetProp("X"));
                            string keyX = String.Concat(kl.IdSource.ToString("X8"), "_", uiELementX.ToString("D3"));
                            if (tabKurvenPara.ContainsKey(keyX)) idParaUsed = ((CSaGPItemParameter)tabKurvenPara[keyX]).ID;
                            
                            // Without an X list the curve is written as an empty array and no Y
                            // lists are looked up, because the whole block depends on idParaUsed.
                            if (idParaUsed != 0)
                            {

                                sbJson.AppendLine("      \"0x" + idParaUsed.ToString("X8") + "\",");

                                // z.B. Kennlinien-Traverse-Werte jetzt im Cache sichern
                                if (!dicKennlinie.ContainsKey(idParaUsed)) dicKennlinie.Add(idParaUsed, tabKurvenPara[keyX]);
                                // <----
                                
                                lstEle.Add(tabKurvenPara[keyX]);

                                //Spezial-Merger auf Datenblatt mit ZO-Verweiss dabei wird die grundlegendeName der Kurven-DP ergänzt...
                                HelperLParaKennlinieKommentar(editedKurvenPara, kl.IdSource, uiELementX, tabKurvenPara[keyX], info);

                                // Empty pieces from double spaces are skipped. An element number
                                // with no matching list is left out without a placeholder, so the
                                // array can be shorter than the Y attribute.
                                string[] arrAY = kla.GetBACnetProp("Y").Trim().Split(' ');
                                for (int h = 0; h < arrAY.Length; h++)
                                {
                                    string strVal = arrAY[h].Trim();
                                    if (strVal.Length > 0)
                                    {
                                        uint idParaY = 0;
                                        uint uiELementY = GpConvert.ToUInt(strVal);
                                        // Schlüssel im Traverse-DPs  
                                        string keyY = String.Concat(kl.IdSource.ToString("X8"), "_", uiELementY.ToString("D3"));
                                        if (tabKurvenPara.ContainsKey(keyY)) idParaY = ((CSaGPItemParameter)tabKurvenPara[keyY]).ID;
                                        if (idParaY != 0)
                                        {
                                            sbJson.AppendLine("      \"0x" + idParaY.ToString("X8") + "\",");

                                            // z.B. Kennlinien-Traverse-Werte jetzt im Cache sichern
                                            if (!dicKennlinie.ContainsKey(idParaY)) dicKennlinie.Add(idParaY, tabKurvenPara[keyY]);
                                            // <----
                                            lstEle.Add(tabKurvenPara[keyY]);

                                            //Spezial-Merger auf Datenblatt mit ZO-Verweiss dabei wird die grundlegendeName der Kurven-DP ergänzt...
                                            HelperLParaKennlinieKommentar(editedKurvenPara, kl.IdSource, uiELementY, tabKurvenPara[keyY], info);
                                        }
                                    }
                                }
                                // Every ID line was written with a trailing comma; this strip
                                // removes the last one before the closing bracket.
                                if (sbJson.ToString().EndsWith(strRowSep)) sbJson.Remove(sbJson.Length - strRowSep.Length, 1);
                            }

                            sbJson.AppendLine("   ],");
                        }
                        //
                        // Die einzelnen Listenparameter mit ihren Elementen
                        //
                        if (lstEle.Count > 0)
                        {
                            foreach (CSaGPItemListenParameter listPara in lstEle)
                            {
                                // Each list parameter collected for this curve gets its own array
                                // of element IDs, and accu makes sure it is written once across
                                // all curves. lstEle is filled only while the curve itself is
                                // written, so a curve already in accu adds no element arrays.
                                if (!accu.ContainsKey(((CSaGPItemParameter)listPara).ID))
                                {
                                    accu.Add(((CSaGPItemParameter)listPara).ID, null);
                                    sbJson.AppendLine("   \"0x" + ((CSaGPItemParameter)listPara).ID.ToString("X8") + "\":");
                                    sbJson.AppendLine("   [");
                                    //
                                    Hashtable arrPara = listPara.WerteFeld;
                                    if (arrPara.Count > 0)
                                    {
                                        // Kommentar der vererbten Liste
                                        string strKommentar = BuildTextFrom("DefaultKommentar", instLang, (IBACnet_Object_MultiLanguage)listPara, true); // Kommentar
                                        ItemDpVisuGrid listParaVisu = new ItemDpVisuGrid(-1, ((CSaGPItemParameter)listPara).ID, ((CSaGPItemParameter)listPara).Name, strKommentar);
                                        // The list parameter is registered under its ID with its
                                        // translated default comment. Its elements keep this item
                                        // as their parent, which the "id" section reads through
                                        // DpVisuGrid.
                                        if (!dicKennlinieExt.ContainsKey(((CSaGPItemParameter)listPara).ID)) dicKennlinieExt.Add(((CSaGPItemParameter)listPara).ID, listParaVisu);
                                        // Die Elemente müssen noch aufgelöst werden für das Id-File - diese haben auch alle das gleiche Kommentar, daher extra abhandeln...
                                        for (int noItem = 1; noItem <= arrPara.Count; noItem++)
                                        {
                                            // WerteFeld is keyed by element number as uint, and
                                            // the loop tries the keys 1 to Count in turn. The
                                            // element at number Count is written without a comma
                                            // and each earlier one with one, so three elements
                                            // give lines for keys 1 and 2 ending in a comma and
                                            // key 3 ending plainly.
                                            if (arrPara.ContainsKey((uint)noItem))
                                            {
                                                TabParaFieldItem itm = (TabParaFieldItem)arrPara[(uint)noItem];
                                                sbJson.Append("        \"0x" + itm.ItemId.ToString("X8") + "\"");
                                                sbJson.AppendLine(noItem != arrPara.Count ? "," : "");
                                                if (!dicKennlinieExt.ContainsKey(itm.ItemId))
                                                {
                                                    // Kommentar im Eigenschaftstext aus den Dict übernehmen - falls leer die Nummer
                                                    string strKommentar2 = BuildTextFrom("DefaultKommentar", instLang, (IBACnet_Object_MultiLanguage)itm, true); // Kommentar
                                                    // An element without a comment is labelled by its
                                                    // number, so element 4 of an uncommented list shows
                                                    // "4". Its own property text is stored with it and,
                                                    // in the "id" section, overrides the list's
                                                    // properties.
                                                    string txt = strKommentar2.Trim().Length > 0 ? strKommentar2 : noItem.ToString();
                                                    ItemLParaElemVisuGrid itemVisu = new ItemLParaElemVisuGrid(-1, itm.ItemId, ((CSaGPItemParameter)listPara).Name, txt, listParaVisu, itm.Eigenschaften);
                                                    dicKennlinieExt.Add(itm.ItemId, itemVisu);

                                                }
                                            }
                                        }
                                    }
                                    sbJson.AppendLine("   ],");
                                }
                            }
                        }
                    }
                    else if (kla.Name == "KENNLINIE_EX")
                    { 
                        uint idSource = GpConvert.ToUInt(kla.GetBACnetProp("I"));  // Id des Traverse-Datenpunkt
                        // Schlüssel im Traverse-DP 
                        string sKeyX = String.Concat(kl.IdSource.ToString("X8"), "_", idSource.ToString("D3"));
                        if (tabKurvenPara.ContainsKey(sKeyX))
                        {
                            // diese Datenpunkte existieren nur virtuell, haben aber keinen "direkten" Datenpunkt auf sich, 
                            // da hier die Listenparameter bzw. Field-Elemente mit den "Zusatzelementen" verbunden sind...
                            CSaGPItemListenParameter dataPara = tabKurvenPara[sKeyX];
                            if (tabVirtualLPara == null) tabVirtualLPara = new TabVirtualListenParameter();
                            List<uint> lstVirtualDP = new List<uint>();
                            uint NumY = GpConvert.ToUInt(kla.GetBACnetProp("N"));
                            // Virtual list parameters are created for X from XN and X and for Y
                            // from YN and Y, each with N elements and the same traverse list.
                            // CreateVirtualLPara returns the ID under which tabVirtualLPara.Tab
                            // holds the new object, which is read back below.
                            uint idVirtualDP = tabVirtualLPara.CreateVirtualLPara(kla.GetBACnetProp("XN"), GpConvert.ToUInt(kla.GetBACnetProp("X")), NumY, dataPara);
                            lstVirtualDP.Add(idVirtualDP);
                            uint idVirtualDP2 = tabVirtualLPara.CreateVirtualLPara(kla.GetBACnetProp("YN"), GpConvert.ToUInt(kla.GetBACnetProp("Y")), NumY, dataPara);
                            lstVirtualDP.Add(idVirtualDP2);
                            //
                            for (int i = 1; i <= 10; i++)
                            {
                                string strValY = "Y" + i.ToString();
                                // Further curves Y1, Y2 and so on are taken in order up to Y10,
                                // and the search stops at the first missing number. With Y1 and Y2
                                // present, as in the sample above, the curve gets four virtual
                                // lists: X, Y, Y1 and Y2.
                                if (!kla.IsBACnetPropAvailable(strValY))
                                {
                                    break;
                                }
                                else
                                {
                                    string strKenn = "YN" + i.ToString();
                                    uint idVirtualDpYN = tabVirtualLPara.CreateVirtualLPara(kla.GetBACnetProp(strKenn), GpConvert.ToUInt(kla.GetBACnetProp(strValY)), NumY, dataPara);
                                    lstVirtualDP.Add(idVirtualDpYN);
                                }
                            }
                            //
                            if (!accu.ContainsKey(kl.ID))
                            {
                                // The virtual lists are created before this check, but they are
                                // written only when accu has not seen the curve ID yet. The first
                                // array lists the virtual list IDs; each of them then gets an
                                // array of its element IDs, and the list and its elements go into
                                // dicKennlinieExt for the "id" section.
                                accu.Add(kl.ID, null);
                                sbJson.AppendLine("   \"0x" + kl.ID.ToString("X8") + "\":");
                                sbJson.AppendLine("   [");
                                // Alle virtuellen DP's der Kennlinie  
                                foreach (uint id in lstVirtualDP) sbJson.AppendLine("      \"0x" + id.ToString("X8") + "\",");
                                if (sbJson.ToString().EndsWith(strRowSep)) sbJson.Remove(sbJson.Length - strRowSep.Length, 1);
                                sbJson.AppendLine("   ],");
                                // jetzt die Details zu den virtual listenparamter usw. angehen...
                                foreach (uint id in lstVirtualDP)
                                {
                                    sbJson.AppendLine("   \"0x" + id.ToString("X8") + "\":");
                                    sbJson.AppendLine("   [");
                                    TabVirtualListenParameter.ItemVirtualListenParameter virtLPara = tabVirtualLPara.Tab[id];
                                    // A virtual list with no elements still gets an empty array,
                                    // but it is not registered and so gets no "id" row.
                                    if (virtLPara.Elemente.Count > 0)
                                    {
                                        if (!dicKennlinieExt.ContainsKey(virtLPara.ID)) dicKennlinieExt.Add(virtLPara.ID, virtLPara);
                                        foreach (TabVirtualListenParameter.ItemVirtualParameter tabPara in virtLPara.Elemente)
                                        {
                                            sbJson.AppendLine("      \"0x" + tabPara.ID.ToString("X8") + "\",");
                                            if (!dicKennlinieExt.ContainsKey(tabPara.ID))
                                            {
                                                dicKennlinieExt.Add(tabPara.ID, tabPara);
                                            }
                                        }
                                    }
                                    if (sbJson.ToString().EndsWith(strRowSep)) sbJson.Remove(sbJson.Length - strRowSep.Length, 1);
                                    sbJson.AppendLine("   ],");
                                }
                            }
                        }
                    }
                }
            }
            // Das letzte unnötige Komma noch entfernen...
            if (sbJson.ToString().EndsWith(strRowSep)) sbJson.Remove(sbJson.Length - strRowSep.Length, 1);
            // novisu wird geschlossen...
            sbJson.AppendLine("},");

            // Die neu gefundenen Listenparameter und Elemente in die verwendeten Datenpunkte übernehmen
            Dictionary<uint, object>.Enumerator eu = dicKennlinieExt.GetEnumerator();
            // Merged only after "novisu" is complete, because the used set was enumerated in the
            // loop above and cannot change until that loop ends. Existing entries win, so an
            // element already used elsewhere keeps the item it was registered with.
            while (eu.MoveNext())
            {
                if (!dicUsedValueInVisu.ContainsKey(eu.Current.Key)) dicUsedValueInVisu.Add(eu.Current.Key, eu.Current.Value);
            }

            // --------------------------------------------------------------------
            // Datenblätter noch aufbauen - diese benötigen zusätzlich zur ID noch Item_Name und Item_Description (Texts entsprechend auflösen....
            // --------------------------------------------
            IXRIRIO.E33_Utils.Timer.Stopwatch stopwatch3 = new Stopwatch();
            IXRIRIO.E33_Utils.Timer.Stopwatch stopwatch4 = new Stopwatch();
            double tSec3 = 0;
            // tSec3 sums the time for writing the rows of list parameter elements, and tSec4 the
            // time for the rows of plain data points. stopwatch4 is started before the main work
            // of each row and read after it.
            double tSec4 = 0;
            //create hash table to find out if station used
            Hashtable htStationIdent = new Hashtable();

            // Every row in "id" is an array of fifteen positional fields. They are: name, comment,
            // an empty string, units, minimum, maximum, web type, station, two empty strings,
            // scroll step, two control values, security role and tooltip. Menu rows use the type
            // "MN" and leave units, limits and station empty. Their control values are the
            // visibility data point and mask, while data point rows put the pair from
            // CalcOskarComplete there.
            sbJson.AppendLine("\"id\":");
            sbJson.AppendLine("{");
            int indentLvl4 = 3;
            Dictionary<uint, SourceDpVisibilityDependency> tabVisibilityDependency = GetTabVisibilityDependency(oVisu);
            string indentTxt4 = "";
            indentTxt4 = indentTxt4.PadLeft(indentLvl4, ' ');
            int cnt4 = 1;
            foreach (KeyValuePair<uint, CSaGPItemVisuObjektData> hashEntry in Menue.Tab)
            {
                uint id = hashEntry.Key;
                CSaGPItemVisuObjektData tmp = hashEntry.Value;
                string strItemName = (tmp != null ? instLang.TranslateCond(tmp.Name) : "- undef -");
                //
                SourceDpVisibilityDependency tabDepItem = null;
                Ixririo_BACnetXmlAtt baclist = new Ixririo_BACnetXmlAtt(tmp.Eigenschaften);
                // -----------------------
                JsonSerializerSettings jsonSettings = new JsonSerializerSettings { NullValueHandling = NullValueHandling.Include, TypeNameHandling = TypeNameHandling.None, TypeNameAssemblyFormat = System.Runtime.Serialization.Formatters.FormatterAssemblyStyle.Simple };
                //
                string visibilityDependency = baclist.GetBACnetProp("VisibilityDependency");
                // The visibility dependency is stored in the sheet's properties as hex-encoded
                // JSON, which SFU.DecodeFromHexString turns back into text for Json.NET. A value
                // that fails to decode or parse is ignored, and the row then gets empty dependency
                // fields, as does a sheet without the property.
                if (!string.IsNullOrWhiteSpace(visibilityDependency))
                {
                    try
                    {
                        string o = SFU.DecodeFromHexString(visibilityDependency);
                        tabDepItem = JsonConvert.DeserializeObject(o, typeof(SourceDpVisibilityDependency), jsonSettings) as SourceDpVisibilityDependency;
                    }
                    catch (Exception) { }
                    // Abhängigkeits-Datenpunkt für den Oskar-Block merken
                    if (tabDepItem != null)
                    {
                        // Remembered so the controlling data point can be written in the "oskar"
                        // section.
                        lstAllValueDependency.Add(tabDepItem.ID);
                    }
                }

                // -----------------------
                KeyValuePair<string, string> kkDependency;
                if (tabDepItem != null)
                {
                    // Both values are written in eight-digit hex with the 0x prefix, so ID 300 and
                    // mask 4 become "0x0000012C" and "0x00000004".
                    kkDependency = new KeyValuePair<string, string>("0x" + tabDepItem.ID.ToString("X8"), "0x" + tabDepItem.VisuMask.ToString("X8"));
                }
                else kkDependency = new KeyValuePair<string, string>("", "");
                // ------------
                if (cnt4 > 1) sbJson.AppendLine(",");
                sbJson.Append(indentTxt4);
                sbJson.Append("\"0x" + id.ToString("X8") + "\":");
                sbJson.Append(" [ \"");
                sbJson.Append(strItemName);
                sbJson.Append("\", \"");
                string strIdentTxt = BuildTextFrom("DefaultKommentar", instLang, (IBACnet_Object_MultiLanguage)tmp, true); // Kommentar
                // A comment consisting only of a dash counts as empty and is written as an empty
                // string.
                if (strIdentTxt.Trim() == "-") strIdentTxt = "";
                sbJson.Append(strIdentTxt);

                sbJson.Append("\", \"");
                sbJson.Append("");
                sbJson.Append("\", \"");
                sbJson.Append("");
                sbJson.Append("\", ");
                sbJson.Append("0");
                sbJson.Append(", ");
                sbJson.Append("0");
                sbJson.Append(", \"");
                sbJson.Append("MN");
                sbJson.Append("\", \"");
                sbJson.Append("");
                sbJson.Append("\", \"");
                sbJson.Append("");
                sbJson.Append("\", \"");
                sbJson.Append("");
                sbJson.Append("\", \"");
                sbJson.Append("");
                sbJson.Append("\", \"");
                // ----------
                sbJson.Append(kkDependency.Key);
                sbJson.Append("\", \"");
                sbJson.Append(kkDependency.Value);
                sbJson.Append("\", \"");
                // The security role is written as a string, and as "0" when there is no sheet.
                sbJson.Append(tmp != null ? tmp.SecurityRole.Value.ToString() : "0");
                sbJson.Append("\", \"");
                sbJson.Append(BuildTextFrom("Beschreibung", instLang, (IBACnet_Object_MultiLanguage)tmp, true)); // Tooltip
                sbJson.Append("\" ]");
                cnt4++;
            }
            // Die anderen Elemente in das Visu-File aufnehmen und parallel den "used"-Datenpunkt suchen...
            if (Menue.Tab.Count > 0 && dicUsedValueInVisu.Count > 0) sbJson.AppendLine(",");

            // cnt5 starts again at 1 for the second part of "id". The comma joining the two parts
            // was written just above, and only when both parts have entries.
            int cnt5 = 1;

            // Alle relevanten Datenpunkt suchen deren Prozessdaten angepasst werden müssen...
            IEnumerator enu2 = dicUsedValueInVisu.GetEnumerator();
            // Walks the used set once and picks the writer from the type of the stored value;
            // entries whose value is null or of another type produce no row. Within each writer a
            // row is skipped when the data it needs is missing, and cnt5 rises only for rows
            // actually written, so commas separate only written rows.
            while (enu2.MoveNext())
            {
                //  ID der "DPs" (auch virtuelle Zusammenfassungen)
                uint uiId = ((KeyValuePair<uint, object>)enu2.Current).Key;
                IBACnet_Object i_obj = null;

                // Hole den dazugehörigen DP
                IDpData ii = info.GetTabInfoObject(uiId) as IDpData;
                // i_obj is the BACnet object behind the ID when the info table holds data point
                // data for it. For plain items it decides between a data point row and a graphic
                // or curve row.
                if (ii != null) i_obj = ii.Value as IBACnet_Object;
                if (((KeyValuePair<uint, object>)enu2.Current).Value != null && ((KeyValuePair<uint, object>)enu2.Current).Value is ItemDpVisuGrid)
                {
                    ItemDpVisuGrid Itm = ((KeyValuePair<uint, object>)enu2.Current).Value as ItemDpVisuGrid;
                    // Spezialfall für Elemente von Listenparametern
                    if (Itm is ItemLParaElemVisuGrid)
                    {
                        ItemLParaElemVisuGrid itmLPara = (ItemLParaElemVisuGrid)Itm;
                        if (cnt5 > 1) sbJson.AppendLine(",");

                        // --------    
                        Dictionary<uint, SaPluginInterface.IOskarManager> dicOAO = info.CreateTabDpToOskarFBs(false);
                        // The Oskar function block is looked up by the element ID. Its relevant
                        // data at index 0, if there is any, feeds CalcOskarComplete for the row's
                        // control values. The table is requested again for every element row.
                        SaPluginInterface.IOskarManager parentFBAO = (dicOAO.ContainsKey(uiId) ? dicOAO[uiId] : null); // FB of value of Listenparameter
                        SaPluginInterface.IOskarData myParentOskarData = (parentFBAO != null ? parentFBAO.GetRelevantOskarData(0) : null);
                        string strIdentTxt = "";
                        sbJson.Append(indentTxt4);
                        sbJson.Append("\"0x" + uiId.ToString("X8") + "\":");
                        sbJson.Append(" [ \"");
                        sbJson.Append(Itm.Name);
                        sbJson.Append("\", \"");
                        object obj = info.GetTabInfoObject(Itm.ID);
                        if (obj == null)
                        {
                            // When the element ID is not in the info table, the list parameter
                            // lookup can return a pair whose value is the field item, which then
                            // supplies comment and tooltip. When the built comment is empty, the
                            // comment stored in the item is written instead.
                            object objL = info.GetListenParameterItemObject(Itm.ID);
                            if (objL != null && objL is KeyValuePair<uint, TabParaFieldItem>) obj = ((KeyValuePair<uint, TabParaFieldItem>)objL).Value;
                        }
                        string strKommentar2 = BuildTextFrom("DefaultKommentar", instLang, obj as IBACnet_Object_MultiLanguage, true); // Kommentar
                        sbJson.Append(strKommentar2.Length > 0 ? strKommentar2 : Itm.Kommentar);
                        //
                        strIdentTxt = BuildTextFrom("Beschreibung", instLang, obj as IBACnet_Object_MultiLanguage, true); // Tooltip
                        sbJson.Append("\"");

                        ItemDpVisuGrid DpVisuGrid = itmLPara.DpVisuGrid;
                        stopwatch4.Start();
                        // Daten für den Datenpunkt am Eck holen
                        StringBuilder sbData = null;
                        // DpVisuGrid is the registered parent list parameter, and its data decides
                        // the row. Only a parent whose value is a CSaGPItemParameter of type
                        // parameter list, file format or alarm value, used in some station, leads
                        // to a row built here. In every other case sbData stays null and the
                        // helper fallback builds the rest of the row from the parent's ID.
                        IDpData dataDefEck = info.GetTabInfoObject(DpVisuGrid.ID) as IDpData;
                        if (dataDefEck != null && dataDefEck.Value != null && dataDefEck.Value is CSaGPItemParameter)
                        {
                            CSaGPItemParameter OskarDataEck = (CSaGPItemParameter)dataDefEck.Value;

                            // Die Station ermitteln, in der der Datenpunkt verwendet wird
                            uint idSta = 0;
                            // The station being built is preferred when the parent is used there;
                            // otherwise the first non-zero key of TabValueUsedInStation is taken.
                            // Without a usable station idSta stays 0, nothing is built here and
                            // the helper fallback runs. Stations found this way are collected in
                            // htStationIdent, which is also handed to the helper.
                            if (dataDefEck.TabValueUsedInStation.ContainsKey(uiStationBuild)) idSta = uiStationBuild;
                            else
                            {
                                IEnumerator station = dataDefEck.TabValueUsedInStation.GetEnumerator();
                                while (station.MoveNext())
                                {
                                    idSta = (uint)((DictionaryEntry)station.Current).Key;
                                    if (idSta != 0) break;
                                }
                            }
                            // --->> Station ermittelt
                            if (idSta != 0)
                            {
                                // wenn noch nicht vorhanden dann dran hängen...
                                if (!htStationIdent.ContainsKey(idSta)) htStationIdent.Add(idSta, null);
                                //--------
                                if (OskarDataEck.Object_Type == IXRIRIO.GrafPro.BACnet.BACnet_Object_Type.OBJECT_PARAMETER_LIST)
                                {
                                    // Eigenschaften des Elements, sonst die des Listenparameters
                                    Ixririo_BACnetXmlAtt propElem;
                                    // A non-blank property text of the element wins over the list
                                    // parameter's. For units and limits, the element's values are
                                    // used only where it defines them, with the list parameter's
                                    // as fallback.
                                    if (itmLPara.PropLParaElem.Trim().Length > 0) propElem = new Ixririo_BACnetXmlAtt(itmLPara.PropLParaElem);
                                    else propElem = new Ixririo_BACnetXmlAtt(OskarDataEck.Eigenschaften);
                                    //--------
                                    switch (propElem.GetBACnetTyp())
                                    {
                                        // Analog elements become web type "PA" with translated
                                        // units, limits as text with five decimals and a dot, and
                                        // a scroll step. For example, minimum -5 and maximum 30.5
                                        // in a culture with decimal commas are written as -5.00000
                                        // and 30.50000. A units text containing "$dim_no-units"
                                        // gives empty units.
                                        case BACnet_Object_Type.OBJECT_ANALOG_VALUE:
                                        case BACnet_Object_Type.OBJECT_PARAMETER_LIST:
                                            Dictionary<uint, int> dicTab = info.CreateTabDpToRole(false);
                                            // The security role and scroll step come from tables
                                            // keyed by the element ID; missing entries take the
                                            // default role and a step of 0.01. The step is rounded
                                            // to six decimals away from zero and written with a
                                            // dot, so 0.1234567 becomes "0.123457".
                                            int iSecRole = (dicTab.ContainsKey(itmLPara.ID) ? dicTab[itmLPara.ID] : GrafProSecurityRoles.GetSecRoleDefault.Value);
                                            Dictionary<uint, double> dicTabScroll = info.CreateTabDpToScrollSchritt(false);
                                            double dScrollSchritt = 0.01;
                                            if (dicTabScroll.ContainsKey(itmLPara.ID)) dScrollSchritt = dicTabScroll[itmLPara.ID];
                                            Ixririo_BACnetXmlAtt propListPara = new Ixririo_BACnetXmlAtt(OskarDataEck.Eigenschaften);
                                            double fMax = propElem.Have_Max_Pres_Value ? propElem.Max_Pres_Value : propListPara.Max_Pres_Value;
                                            double fMin = propElem.Have_Min_Pres_Value ? propElem.Min_Pres_Value : propListPara.Min_Pres_Value;
                                            string strDimTxt = "";
                                            string strDim = propElem.Have_Units ? propElem.Units : propListPara.Units;
                                            if (strDim.IndexOf("$dim_no-units") < 0)
                                            {
                                                strDimTxt = instLang.Translate(strDim, 2);
                                            }
                                            // WebTyp = PA
                                            sbData = new StringBuilder();
                                            sbData.Append(", \"" + "" + "\", ");
                                            sbData.Append("\"" + strDimTxt + "\", ");
                                            sbData.Append(fMin.ToString("F5").Replace(',', '.') + ", " + fMax.ToString("F5").Replace(',', '.') + ", ");
                                            sbData.Append("\"" + "PA" + "\", \"" + idSta.ToString() + "\", " + "\"\"");
                                            // Oskar-Data....
                                            KeyValuePair<string, string> kkOskarData = CalcOskarComplete(myParentOskarData, itmLPara.ID, tabVisibilityDependency);
                                            sbData.Append(", \"" + "" + "\", \"" + Math.Round(dScrollSchritt, 6, MidpointRounding.AwayFromZero).ToString().Replace(",", ".") + "\", \"" + kkOskarData.Key + "\", \"" + kkOskarData.Value + "\", \"" + iSecRole.ToString() + "\", \"" + strIdentTxt + "\"");
                                            break;
                                        // Binary elements become web type "PB" with limits 0 and
                                        // 1. The two state texts, "(0)" and "(1)" by default, are
                                        // translated per state and joined with StrSepEST into the
                                        // units position.
                                        case BACnet_Object_Type.OBJECT_BINARY_VALUE:
                                            Dictionary<uint, int> dicTab2 = info.CreateTabDpToRole(false);
                                            int iSecRole2 = (dicTab2.ContainsKey(itmLPara.ID) ? dicTab2[itmLPara.ID] : GrafProSecurityRoles.GetSecRoleDefault.Value);
                                            string strLangText0 = propElem.Have_txt0 ? propElem.txt0 : "(0)";
                                            string strLangText1 = propElem.Have_txt1 ? propElem.txt1 : "(1)";
                                            string strLangText0Web = info.TranslateEST(0, strLangText0, instLang);
                                            string strLangText1Web = info.TranslateEST(1, strLangText1, instLang);
                                            // <--- 
                                            string strTextOver = strLangText0Web + StrSepEST + strLangText1Web;
                                            // WebTyp = PB
                                            sbData = new StringBuilder();
                                            sbData.Append(", \"" + "" + "\", ");
                                            sbData.Append("\"" + strTextOver + "\", 0, 1, \"PB\", \"" + idSta.ToString() + "\", " + "\"\"");

                                            // Oskar-Data....
                                            KeyValuePair<string, string> kkOskarData2 = CalcOskarComplete(myParentOskarData, itmLPara.ID, tabVisibilityDependency);
                                            sbData.Append(", \"" + "" + "\", \"" + "" + "\", \"" + kkOskarData2.Key + "\", \"" + kkOskarData2.Value + "\", \"" + iSecRole2.ToString() + "\", \"" + strIdentTxt + "\"");
                                            break;
                                        case BACnet_Object_Type.OBJECT_MULTI_STATE_VALUE:
                                            Dictionary<uint, int> dicTab3 = info.CreateTabDpToRole(false);
                                            int iSecRole3 = (dicTab3.ContainsKey(itmLPara.ID) ? dicTab3[itmLPara.ID] : GrafProSecurityRoles.GetSecRoleDefault.Value);
                                            // The state list comes from the element's properties
                                            // when it has its own, otherwise from the list
                                            // parameter's. It is passed through TranslateEST
                                            // together with the counter kept for the whole call.
                                            StringBuilder sbMultiStateTxt = info.TranslateEST(ref numMultiState, propElem.GetBACnetPropMultiStateTxtList(), StrSepEST, instLang);
                                            // WebTyp = PM
                                            sbData = new StringBuilder();
                                            sbData.Append(", \"" + "" + "\", ");
                                            // The upper limit is numMultiState - 1. This is right only
                                            // while TranslateEST leaves numMultiState at the number of
                                            // states, for example 4 states give a maximum of 3.
                                            sbData.Append("\"" + sbMultiStateTxt.ToString() + "\", " + "0" + ", " + (numMultiState - 1) + ", \"" + "PM" + "\", \"" + idSta.ToString() + "\", " + "\"\"");
                                            // Oskar-Data....
                                            KeyValuePair<string, string> kkOskarData3 = CalcOskarComplete(myParentOskarData, itmLPara.ID, tabVisibilityDependency);
                                            sbData.Append(", \"" + "" + "\", \"" + "" + "\", \"" + kkOskarData3.Key + "\", \"" + kkOskarData3.Value + "\", \"" + iSecRole3.ToString() + "\", \"" + strIdentTxt + "\"");
                                            break;
                                    }
                                }
                                else if (OskarDataEck.Object_Type == IXRIRIO.GrafPro.BACnet.BACnet_Object_Type.OBJECT_FILE_FORMAT)
                                {
                                    // Eigenschaften des Elements, sonst die des Listenparameters
                                    Ixririo_BACnetXmlAtt propElem;
                                    if (itmLPara.PropLParaElem.Trim().Length > 0) propElem = new Ixririo_BACnetXmlAtt(itmLPara.PropLParaElem);
                                    else propElem = new Ixririo_BACnetXmlAtt(OskarDataEck.Eigenschaften);
                                    //--------
                                    switch (propElem.GetBACnetTyp())
                                    {
                                        // Under a file-format parent, binary and file-format
                                        // elements are both written as "PB" rows with the same
                                        // two-state handling as above. Other element types leave
                                        // sbData null and fall back to the helper.
                                        case BACnet_Object_Type.OBJECT_BINARY_VALUE:
                                        case BACnet_Object_Type.OBJECT_FILE_FORMAT:
                                            Dictionary<uint, int> dicTab2 = info.CreateTabDpToRole(false);
                                            int iSecRole2 = (dicTab2.ContainsKey(itmLPara.ID) ? dicTab2[itmLPara.ID] : GrafProSecurityRoles.GetSecRoleDefault.Value);
                                            string strLangText0 = propElem.Have_txt0 ? propElem.txt0 : "(0)";
                                            string strLangText1 = propElem.Have_txt1 ? propElem.txt1 : "(1)";
                                            string strLangText0Web = info.TranslateEST(0, strLangText0, instLang);
                                            string strLangText1Web = info.TranslateEST(1, strLangText1, instLang);
                                            // <--- 
                                            string strTextOver = strLangText0Web + StrSepEST + strLangText1Web;
                                            // WebTyp = PB
                                            sbData = new StringBuilder();
                                            sbData.Append(", \"" + "" + "\", ");
                                            sbData.Append("\"" + strTextOver + "\", 0, 1, \"PB\", \"" + idSta.ToString() + "\", " + "\"\"");

                                            // Oskar-Data....
                                            KeyValuePair<string, string> kkOskarData = CalcOskarComplete(myParentOskarData, itmLPara.ID, tabVisibilityDependency);
                                            sbData.Append(", \"" + "" + "\", \"" + "" + "\", \"" + kkOskarData.Key + "\", \"" + kkOskarData.Value + "\", \"" + iSecRole2.ToString() + "\", \"" + strIdentTxt + "\"");
                                            break;
                                    }
                                }
                                else if (OskarDataEck.Object_Type == IXRIRIO.GrafPro.BACnet.BACnet_Object_Type.OBJECT_ALARM_VALUE)
                                {
                                    // Eigenschaften des Elements, sonst die des Listenparameters
                                    Ixririo_BACnetXmlAtt propElem;
                                    if (itmLPara.PropLParaElem.Trim().Length > 0) propElem = new Ixririo_BACnetXmlAtt(itmLPara.PropLParaElem);
                                    else propElem = new Ixririo_BACnetXmlAtt(OskarDataEck.Eigenschaften);
                                    //--------
                                    switch (propElem.GetBACnetTyp())
                                    {
                                        // Under an alarm-value parent, multi-state and alarm-value
                                        // elements become "PM" rows with state texts in the units
                                        // position. Every other element type leaves sbData null.
                                        case BACnet_Object_Type.OBJECT_MULTI_STATE_VALUE:
                                        case BACnet_Object_Type.OBJECT_ALARM_VALUE:
                                            Dictionary<uint, int> dicTab3 = info.CreateTabDpToRole(false);
                                            int iSecRole3 = (dicTab3.ContainsKey(itmLPara.ID) ? dicTab3[itmLPara.ID] : GrafProSecurityRoles.GetSecRoleDefault.Value);
                                            StringBuilder sbMultiStateTxt = info.TranslateEST(ref numMultiStateAlarm, propElem.GetBACnetPropMultiStateTxtList(), StrSepEST, instLang);
                                            // WebTyp = PM
                                            sbData = new StringBuilder();
                                            sbData.Append(", \"" + "" + "\", ");
                                            sbData.Append("\"" + sbMultiStateTxt.ToString() + "\", " + "0" + ", " + (numMultiStateAlarm - 1) + ", \"" + "PM" + "\", \"" + idSta.ToString() + "\", " + "\"\"");

                                            // Oskar-Data....
                                            KeyValuePair<string, string> kkOskarData = CalcOskarComplete(myParentOskarData, itmLPara.ID, tabVisibilityDependency);
                                            sbData.Append(", \"" + "" + "\", \"" + "" + "\", \"" + kkOskarData.Key + "\", \"" + kkOskarData.Value + "\", \"" + iSecRole3.ToString() + "\", \"" + strIdentTxt + "\"");
                                            break;
                                    }
                                }
                            }
                        }
                        // Called with a null builder, the helper returns the rest of the row for
                        // the parent's ID, and that builder is appended here. The data point path
                        // below passes sbJson instead and does not use the return value.
                        if (sbData == null) sbData = HelperCreateJsonMakeIdBlockGE6611(instLang, objAnl, info, DpVisuGrid.ID, htStationIdent, null, uiStationBuild, tabVisibilityDependency);
                        sbJson.Append(sbData);
                        // <--------
                        tSec3 = tSec3 + stopwatch4.GetSplitTimeInMilliseconds();

                        sbJson.Append(" ]");
                        cnt5++;
                    }
                    else
                    {
                        // Datenpunkt...
                        if (i_obj != null)
                        {
                            if (cnt5 > 1) sbJson.AppendLine(",");

                            sbJson.Append(indentTxt4);
                            sbJson.Append("\"0x" + uiId.ToString("X8") + "\":");
                            sbJson.Append(" [ \"");
                            sbJson.Append(i_obj.Object_Name);
                            sbJson.Append("\", \"");
                            string strObjDesc = "";
                            // For a curve traverse data point, the comment gathered by
                            // HelperLParaKennlinieKommentar during "novisu" takes precedence. Its
                            // key text is used first and its value text when the key is blank;
                            // only without either is the data point's own default comment built.
                            if (editedKurvenPara.ContainsKey(i_obj.Object_Identifier))
                            {
                                strObjDesc = editedKurvenPara[i_obj.Object_Identifier].Key.Trim();
                                if (!(strObjDesc.Length > 0)) strObjDesc = editedKurvenPara[i_obj.Object_Identifier].Value.Trim();
                            }
                            if (strObjDesc.Length > 0) sbJson.Append(strObjDesc);
                            else
                            {
                                string strIdentTxt = BuildTextFrom("DefaultKommentar", instLang, i_obj as IBACnet_Object_MultiLanguage, true); // Kommentar
                                sbJson.Append(strIdentTxt);
                            }
                            sbJson.Append("\"");

                            // Rest ist Standard (bis einschl. Secrole)
                            stopwatch4.Start();
                            // The part after the comment, from the empty field to the tooltip, is
                            // written into sbJson by the helper, which receives htStationIdent and
                            // the visibility table.
                            HelperCreateJsonMakeIdBlockGE6611(instLang, objAnl, info, uiId, htStationIdent, sbJson, uiStationBuild, tabVisibilityDependency);
                            sbJson.Append(" ]");
                            cnt5++;

                            // Zeitmessung - Zusammenstellung
                            tSec4 = tSec4 + stopwatch4.GetSplitTimeInMilliseconds();
                        }
                        else
                        {
                            IDKenner kenn = IdMgr.GetKennerFromID(uiId);
                            // Graphics have no BACnet object. Their name, comment and tooltip come
                            // from the graphic's JSON text, and the web ident is "PV_" plus the
                            // running number. For example running number 12 gives "PV_12". A
                            // graphic without an object in the info table takes the name and
                            // comment stored in its item.
                            if (kenn == IDKenner.VARIABLE)
                            {
                                // Grafik-Id
                                CSaGPItemVisuObjektGrafik objGra = info.GetTabInfoObject(Itm.ID) as CSaGPItemVisuObjektGrafik;
                                string strNameGra = objGra != null ? objGra.Name : Itm.Name;
                                // -----
                                if (cnt5 > 1) sbJson.AppendLine(",");
                                sbJson.Append(indentTxt4);
                                sbJson.Append("\"0x" + uiId.ToString("X8") + "\":");
                                sbJson.Append(" [ \"");
                                sbJson.Append(strNameGra);
                                sbJson.Append("\", \"");
                                // Kommentar aus dem Grafik-JSON holen
                                string strKommentar = objGra != null ? SaTextExt.GetFromJsonString(objGra.Text, "DefaultKommentar", instLang.Language) : Itm.Kommentar;
                                strKommentar = LangUtils.TranslateCond(strKommentar);
                                // An empty or blank comment falls back to the graphic name, so the
                                // comment field repeats the name when the graphic has no comment.
                                sbJson.Append(strKommentar.Trim().Length > 0 ? strKommentar : strNameGra);
                                sbJson.Append("\"");
                                sbJson.Append(", \"" + "" + "\", \"");
                                // Manuell zugeordneten WebIdent
                                uint idItemGra = IdMgr.LfdnrFromId(uiId);
                                string strIdent = "PV_" + idItemGra.ToString();
                                sbJson.Append(strIdent);
                                sbJson.Append("\", ");
                                // Graphic rows have type "GR", limits 0 and 0, no station and no
                                // control values. The security role comes from the graphic when
                                // the info table holds it, and is "0" otherwise.
                                sbJson.Append("0" + ", " + "0" + ", \"" + "GR" + "\", \"" + "" + "\", \"\"");
                                sbJson.Append(", \"" + "" + "\", \"" + "" + "\", \"" + "" + "\", \"" + "" + "\", \"" + (objGra != null ? objGra.SecurityRole.Value.ToString() : "0" ) + "\"");
                                // Beschreibung der Variablen aus dem Grafik-JSON holen...
                                sbJson.Append(", \"");
                                string strIdentTxt = objGra != null ? SaTextExt.GetFromJsonString(objGra.Text, "Beschreibung", instLang.Language) : "";
                                strIdentTxt = LangUtils.TranslateCond(strIdentTxt);
                                sbJson.Append(strIdentTxt);
                                sbJson.Append("\"");
                                // <--------
                                sbJson.Append(" ]");
                                cnt5++;
                            }
                            else if (kenn == IDKenner.KENNLINIE)
                            {
                                // Kennlinie holen
                                CSaGProItemKennlinie objPara = info.GetTabInfoObject(Itm.ID) as CSaGProItemKennlinie;
                                // -----
                                if (cnt5 > 1) sbJson.AppendLine(",");
                                sbJson.Append(indentTxt4);
                                sbJson.Append("\"0x" + uiId.ToString("X8") + "\":");
                                sbJson.Append(" [ \"");
                                sbJson.Append(objPara.Name);
                                sbJson.Append("\", \"");
                                string strKommentar2 = BuildTextFrom("DefaultKommentar", instLang, (IBACnet_Object_MultiLanguage)objPara, true); // Kommentar
                                sbJson.Append(strKommentar2.Length > 0 ? strKommentar2 : Itm.Kommentar);
                                sbJson.Append("\"");
                                // Curve rows carry type "KL", limits 0 and 0 and no station. Name,
                                // comment and tooltip come from the curve object, and the comment
                                // falls back to the stored item comment when it is empty.
                                sbJson.Append(", \"" + "" + "\", \"" + "" + "\", " + "0" + ", " + "0" + ", \"" + "KL" + "\", \"" + "" + "\", \"\"");
                                sbJson.Append(", \"" + "" + "\", \"" + "" + "\", \"" + "" + "\", \"" + "" + "\", \"" + (objPara != null ? objPara.SecurityRole.Value.ToString() : "0") + "\"");
                                sbJson.Append(", \"");
                                string strIdentTxt = BuildTextFrom("Beschreibung", instLang, (IBACnet_Object_MultiLanguage)objPara, true); // Tooltip
                                sbJson.Append(strIdentTxt);
                                sbJson.Append("\"");
                                // <--------
                                sbJson.Append(" ]");
                                cnt5++;
                            }
                        }
                    }
                }
                else if (((KeyValuePair<uint, object>)enu2.Current).Value != null && ((KeyValuePair<uint, object>)enu2.Current).Value is TabVirtualListenParameter.ItemVirtualListenParameter)
                {
                    // Spezialfall virtueller Listenparamter 
                    TabVirtualListenParameter.ItemVirtualListenParameter Itm = (TabVirtualListenParameter.ItemVirtualListenParameter)((KeyValuePair<uint, object>)enu2.Current).Value;
                    // --------    
                    Dictionary<uint, SaPluginInterface.IOskarManager> dicOAO = info.CreateTabDpToOskarFBs(false);
                    // Virtual lists are looked up through their source data point ID_SOURCE, which
                    // decides the Oskar block, the station and whether a row is written. A virtual
                    // list whose source is not in the info table, or is used in no station, gets
                    // no row.
                    SaPluginInterface.IOskarManager parentFBAO = (dicOAO.ContainsKey(Itm.ID_SOURCE) ? dicOAO[Itm.ID_SOURCE] : null);
                    SaPluginInterface.IOskarData myParentOskarData = (parentFBAO != null ? parentFBAO.GetRelevantOskarData(0) : null);
                    IDpData dataDefEck = info.GetTabInfoObject(Itm.ID_SOURCE) as IDpData;
                    if (dataDefEck != null)
                    {
                        // Die Station ermitteln, in der der Quell-Datenpunkt verwendet wird
                        uint idSta = 0;
                        if (dataDefEck.TabValueUsedInStation.ContainsKey(uiStationBuild)) idSta = uiStationBuild;
                        else
                        {
                            IEnumerator station = dataDefEck.TabValueUsedInStation.GetEnumerator();
                            while (station.MoveNext())
                            {
                                idSta = (uint)((DictionaryEntry)station.Current).Key;
                                if (idSta != 0) break;
                            }
                        }
                        // --->> Station ermittelt
                        if (idSta != 0)
                        {
                            // wenn noch nicht vorhanden dann dran hängen...
                            if (!htStationIdent.ContainsKey(idSta)) htStationIdent.Add(idSta, null);

                            double fMax = IXRIRIO.E33_Utils.GpConvert.ToDouble(Itm.Max);
                            double fMin = IXRIRIO.E33_Utils.GpConvert.ToDouble(Itm.Min);
                            string strDimTxt = "";
                            string strDim = Itm.Units;
                            if (strDim.IndexOf("$dim_no-units") < 0)
                            {
                                strDimTxt = instLang.Translate(strDim, 2);
                            }
                            if (cnt5 > 1) sbJson.AppendLine(",");
                            sbJson.Append(indentTxt4);
                            sbJson.Append("\"0x" + Itm.ID.ToString("X8") + "\":");
                            sbJson.Append(" [ \"");
                            sbJson.Append(Itm.Name);
                            sbJson.Append("\", \"");
                            // Kommentar des Parents...
                            string strKomm1 = BuildTextFrom("DefaultKommentar", instLang, Itm as IBACnet_Object_MultiLanguage, true); // Kommentar
                            sbJson.Append(strKomm1);
                            //
                            sbJson.Append("\"");
                            sbJson.Append(", \"" + "" + "\", \"" + strDimTxt + "\", ");
                            sbJson.Append(fMin.ToString("F5").Replace(',', '.') + ", " + fMax.ToString("F5").Replace(',', '.') + ", ");
                            sbJson.Append("\"" + Itm.WebIdent + "\", \"" + idSta.ToString() + "\", " + "\"\"");
                            // Oskar-Data....
                            KeyValuePair<string, string> kkOskarData = CalcOskarComplete(myParentOskarData, Itm.ID, tabVisibilityDependency);
                            // Unlike the list elements above, the scroll step and security role
                            // are written as stored, without rounding and without a lookup in the
                            // role tables.
                            sbJson.Append(", \"" + "" + "\", \"" + Itm.ScrollSchritt + "\", \"" + kkOskarData.Key + "\", \"" + kkOskarData.Value + "\", \"" + Itm.SecurityRole + "\"");

                            string strDetailTxt = BuildTextFrom("Beschreibung", instLang, Itm as IBACnet_Object_MultiLanguage, true); // Tooltip
                            sbJson.Append(", \"");
                            sbJson.Append(strDetailTxt);
                            sbJson.Append("\"");
                            sbJson.Append(" ]");
                            cnt5++;
                        }
                    }
                }
                else if (((KeyValuePair<uint, object>)enu2.Current).Value != null && ((KeyValuePair<uint, object>)enu2.Current).Value is TabVirtualListenParameter.ItemVirtualParameter)
                {
                    // Spezialfall Element eines virtuellen Listenparamters 
                    TabVirtualListenParameter.ItemVirtualParameter Itm = (TabVirtualListenParameter.ItemVirtualParameter)((KeyValuePair<uint, object>)enu2.Current).Value;
                    // --------    
                    Dictionary<uint, SaPluginInterface.IOskarManager> dicOAO = info.CreateTabDpToOskarFBs(false);
                    // Elements of a virtual list follow the same pattern as the list itself,
                    // through their own ID_SOURCE, but their control values are always empty.
                    SaPluginInterface.IOskarManager parentFBAO = (dicOAO.ContainsKey(Itm.ID_SOURCE) ? dicOAO[Itm.ID_SOURCE] : null);
                    SaPluginInterface.IOskarData myParentOskarData = (parentFBAO != null ? parentFBAO.GetRelevantOskarData(0) : null);
                    IDpData dataDefEck = info.GetTabInfoObject(Itm.ID_SOURCE) as IDpData;
                    if (dataDefEck != null)
                    {
                        // Die Station ermitteln, in der der Quell-Datenpunkt verwendet wird
                        uint idSta = 0;
                        if (dataDefEck.TabValueUsedInStation.ContainsKey(uiStationBuild)) idSta = uiStationBuild;
                        else
                        {
                            IEnumerator station = dataDefEck.TabValueUsedInStation.GetEnumerator();
                            while (station.MoveNext())
                            {
                                idSta = (uint)((DictionaryEntry)station.Current).Key;
                                if (idSta != 0) break;
                            }
                        }
                        // --->> Station ermittelt
                        if (idSta != 0)
                        {
                            // wenn noch nicht vorhanden dann dran hängen...
                            if (!htStationIdent.ContainsKey(idSta)) htStationIdent.Add(idSta, null);

                            double fMax = IXRIRIO.E33_Utils.GpConvert.ToDouble(Itm.Max);
                            double fMin = IXRIRIO.E33_Utils.GpConvert.ToDouble(Itm.Min);
                            string strDimTxt = "";
                            string strDim = Itm.Units;
                            if (strDim.IndexOf("$dim_no-units") < 0)
                            {
                                strDimTxt = instLang.Translate(strDim, 2);
                            }
                            if (cnt5 > 1) sbJson.AppendLine(",");
                            sbJson.Append(indentTxt4);
                            sbJson.Append("\"0x" + Itm.ID.ToString("X8") + "\":");
                            sbJson.Append(" [ \"");
                            sbJson.Append(Itm.Name);
                            sbJson.Append("\", \"");
                            // Kommentar des Parents...
                            string strKomm1 = BuildTextFrom("DefaultKommentar", instLang, Itm as IBACnet_Object_MultiLanguage, true); // Kommentar
                            sbJson.Append(strKomm1);
                            //
                            sbJson.Append("\"");
                            sbJson.Append(", \"" + "" + "\", \"" + strDimTxt + "\", ");
                            sbJson.Append(fMin.ToString("F5").Replace(',', '.') + ", " + fMax.ToString("F5").Replace(',', '.') + ", ");
                            sbJson.Append("\"" + Itm.WebIdent + "\", \"" + idSta.ToString() + "\", " + "\"\"");
                            // Elemente haben keine eigenen Oskar-Daten
                            KeyValuePair<string, string> kkOskarData = new KeyValuePair<string, string>("", "");
                            sbJson.Append(", \"" + "" + "\", \"" + Itm.ScrollSchritt + "\", \"" + kkOskarData.Key + "\", \"" + kkOskarData.Value + "\", \"" + Itm.SecurityRole + "\"");

                            string strDetailTxt = BuildTextFrom("Beschreibung", instLang, Itm as IBACnet_Object_MultiLanguage, true); // Tooltip
                            sbJson.Append(", \"");
                            sbJson.Append(strDetailTxt);
                            sbJson.Append("\"");
                            sbJson.Append(" ]");
                            cnt5++;
                        }
                    }
                }
            }
            // Ends the last row's line. Rows here carry no trailing comma, so nothing has to be
            // stripped before the brace.
            sbJson.AppendLine();
            sbJson.AppendLine("},");


            // Oskar-Datenpunkten für die Schreibbaren DP's jetzt zusammenstellen
            sbJson.AppendLine("\"oskar\":");
            // "oskar" lists the data points that control Oskar blocks or visibility. These are the
            // targets of menu visibility dependencies, every ID each Oskar manager reports, and
            // the data points of the block's visibility dependency table. Only IDs whose info data
            // holds a BACnet object are taken, each once.
            sbJson.AppendLine("{");
            //
            Dictionary<uint, IDpData> dicOskarID = new Dictionary<uint, IDpData>();
            Dictionary<uint, SaPluginInterface.IOskarManager> tabOskar = info.CreateTabDpToOskarFBs(false);
            if (tabOskar != null && tabOskar.Count > 0)
            {
                // Menu visibility targets are taken only when at least one Oskar block exists; the
                // ContainsKey check drops duplicates from the list.
                foreach (uint DataOwnerID in lstAllValueDependency)
                {
                    if (!dicOskarID.ContainsKey(DataOwnerID))
                    {
                        IDpData tt = info.GetTabInfoObject(DataOwnerID) as IDpData;
                        if (tt != null && tt.Value != null && tt.Value is IBACnet_Object) dicOskarID.Add(DataOwnerID, tt);
                    }
                }
                //
                Dictionary<uint, SaPluginInterface.IOskarManager>.Enumerator enuOskar = tabOskar.GetEnumerator();
                while (enuOskar.MoveNext())
                {
                    List<uint> lstIDKey = enuOskar.Current.Value.ListOskarIds();
                    foreach (uint idkEntry in lstIDKey)
                    {
                        if (!dicOskarID.ContainsKey(idkEntry))
                        {
                            // Den Datenwert selber abfragen...
                            IDpData tt = info.GetTabInfoObject(idkEntry) as IDpData;
                            if (tt != null && tt.Value != null && tt.Value is IBACnet_Object) dicOskarID.Add(idkEntry, tt);
                        }
                    }
                }
            }
            // Die Datenpunkte der Sichtbarkeits-Abhängigkeiten noch aufnehmen
            Dictionary<uint, SourceDpVisibilityDependency> dicVirDep = GetTabVisibilityDependency(oVisu);
            if (dicVirDep != null)
            {
                IEnumerator ean = dicVirDep.GetEnumerator();
                while (ean.MoveNext())
                {
                    // The visibility table is requested a second time for the same block, and its
                    // entries whose ID is 0 are skipped.
                    if (((KeyValuePair<uint, SourceDpVisibilityDependency>)ean.Current).Value.ID != 0)
                    {
                        IDpData tt = info.GetTabInfoObject(((KeyValuePair<uint, SourceDpVisibilityDependency>)ean.Current).Value.ID) as IDpData;
                        if (tt != null && tt.Value != null && tt.Value is IBACnet_Object)
                        {
                            if (!dicOskarID.ContainsKey(((KeyValuePair<uint, SourceDpVisibilityDependency>)ean.Current).Value.ID)) dicOskarID.Add(((KeyValuePair<uint, SourceDpVisibilityDependency>)ean.Current).Value.ID, tt);
                        }
                    }

                }
            }

            if (dicOskarID.Count > 0)
            {
                int indentLvl5 = 3;
                string indentTxt5 = "";
                indentTxt5 = indentTxt5.PadLeft(indentLvl5, ' ');
                // cnt6 starts at 0 here, unlike the other counters, so the comma test is cnt6 > 0.
                // The effect is the same: a comma before every row after the first.
                int cnt6 = 0;
                IEnumerator enu6 = dicOskarID.GetEnumerator();
                while (enu6.MoveNext())
                {
                    IDpData i_data = ((KeyValuePair<uint, IDpData>)enu6.Current).Value;
                    if (i_data != null && i_data.Value != null && i_data.Value is IBACnet_Object)
                    {
                        string web_Filter = null;
                        string web_Ext = null;
                        // Binary inputs, outputs and values and color values get filter 1 and type
                        // "SB"; multi-state values get uint.MaxValue, 4294967295, and type "SM".
                        // Any other type gets no row and leads to the message box below.
                        switch (((IBACnet_Object)i_data.Value).Object_Type)
                        {
                            case IXRIRIO.GrafPro.BACnet.BACnet_Object_Type.OBJECT_BINARY_INPUT:
                            case IXRIRIO.GrafPro.BACnet.BACnet_Object_Type.OBJECT_BINARY_OUTPUT:
                            case IXRIRIO.GrafPro.BACnet.BACnet_Object_Type.OBJECT_BINARY_VALUE:
                            case IXRIRIO.GrafPro.BACnet.BACnet_Object_Type.OBJECT_COLOR_VALUE:
                                web_Filter = "1";
                                web_Ext = "SB";
                                break;
                            case IXRIRIO.GrafPro.BACnet.BACnet_Object_Type.OBJECT_MULTI_STATE_VALUE:
                                // Der Bitweise kleinstmögliche Wert stehen einmal zur Vereinigung und einmal zum Filtern mit der Varaiable
                                web_Filter = uint.MaxValue.ToString();
                                web_Ext = "SM";
                                break;
                            default:
                                break;
                        }
                        if (web_Ext != null && web_Filter != null)
                        {
                            // Die verwendete Station vom Datenwert holen
                            uint station = 0;
                            // The station comes from the source object when it is a function
                            // block, schedule reference or Modbus data object. Without a source,
                            // the first key of TabValueUsedInStation is taken. With neither,
                            // station 0 is written.
                            if (i_data.Source != 0)
                            {
                                FbData data1 = info.GetTabInfoObject(i_data.Source) as FbData;
                                if (data1 != null) station = data1.Station;
                                else
                                {
                                    object objectFromTab = info.GetTabInfoObject(i_data.Source);
                                    if (objectFromTab != null)
                                    {
                                        if (objectFromTab is ZpRefData) station = ((ZpRefData)objectFromTab).Station;
                                        else if (objectFromTab is ModbusData) station = ((ModbusData)objectFromTab).Station;
                                    }

                                }
                            }
                            else
                            {
                                // es kann der Fall sein dass der virtuelle DP keinen Source-DP hat - z.B. Kennlinienelemente
                                if (i_data.TabValueUsedInStation != null && i_data.TabValueUsedInStation.Count > 0)
                                {
                                    foreach (uint key2 in i_data.TabValueUsedInStation.Keys)
                                    {
                                        station = key2;
                                        break;
                                    }
                                }
                            }
                            if (cnt6 > 0) sbJson.AppendLine(",");
                            sbJson.Append(indentTxt5);
                            sbJson.Append("\"0x" + ((IBACnet_Object)i_data.Value).Object_Identifier.ToString("X8") + "\":");
                            sbJson.Append(" [ \"");
                            sbJson.Append(((IBACnet_Object)i_data.Value).Object_Name);
                            sbJson.Append("\", \"");
                            // The description is inserted with JSON escaping.
                            sbJson.Append(((IBACnet_Object)i_data.Value).Object_Description.ConvertToJsonStringInProjectJsonFile());

                            sbJson.Append("\"");
                            // The filter sits in the maximum position and the type in the web-type
                            // position of the fifteen-field row, matching the layout of the "id"
                            // rows; the security role field is always "0".
                            sbJson.Append(", \"" + "" + "\", \"" + "" + "\", " + "0" + ", " + web_Filter + ", \"" + web_Ext + "\", \"" + station.ToString() + "\", " + "\"\"");
                            // ---
                            sbJson.Append(", \"" + "" + "\", \"" + "" + "\", \"" + "" + "\", \"" + "" + "\", \"" + "0" + "\", \"" + "" + "\"");
                            sbJson.Append(" ]");
                            cnt6++;

                        }
                        else
                        {
                            // A wrong type is reported with a modal message box, which blocks
                            // generation until it is closed. The data point is then left out.
                            string strMsg = "Oskar-Datenpunkt (" + ((IBACnet_Object)i_data.Value).Object_Name + ") hat nicht den passenden Typ !!!!!";
                            System.Windows.Forms.MessageBox.Show(strMsg, LangUtils.Manager["GrafPro.FullTitle"]);
                        }
                    }
                }
            }
            sbJson.AppendLine();
            sbJson.AppendLine("},");

            // Traces the "id" part with the size of the used set and the summed element and data
            // point times B1 and B2.
            IXRIRIO.E33_Utils.Trace.GProTraceMsg.Debug.Send("     ++ ID-Block [" + uiStationBuild.ToString() + "] : " + stopwatch3.GetSplitTimeInMilliseconds().ToString("f3") + " [ms] || " + ("NumDP= " + dicUsedValueInVisu.Count.ToString() + " / B1= " + tSec3.ToString("f3") + " / B2= " + tSec4.ToString("f3")));
            // ------------------------------
            IXRIRIO.E33_Utils.Timer.Stopwatch stopwatch6 = new Stopwatch();
            stopwatch6.Start();

            sbJson.AppendLine("\"IP\":");
            sbJson.AppendLine("{");
            // wir holen uns die IP-Adressen von den einzelnen CPU'S wieder ab...
            int indentLvl6 = 3;
            string indentTxt6 = "";
            indentTxt6 = indentTxt6.PadLeft(indentLvl6, ' ');
            int cnt8 = 1;
            // "IP" maps each CPU number, written as decimal text, to its address string from
            // GetIpListeFromCPUs, with a comma before every entry after the first. It is the last
            // section, so its brace is closed without a comma, and the outer object is closed
            // right after it.
            List<KeyValuePair<uint, string>> lstIpList = info.GetIpListeFromCPUs();
            foreach (KeyValuePair<uint, string> item in lstIpList)
            {
                if (cnt8 > 1) sbJson.AppendLine(",");
                sbJson.Append(indentTxt6);
                sbJson.Append("\"" + item.Key.ToString() + "\": \"" + item.Value + "\"");
                cnt8++;
            }
            // ---
            sbJson.AppendLine("}");
            // ------------------------------
            IXRIRIO.E33_Utils.Trace.GProTraceMsg.Debug.Send("     ++ IP-Block [" + uiStationBuild.ToString() + "] : " + stopwatch6.GetSplitTimeInMilliseconds().ToString("f3") + " [ms]");

            // JSON beenden ---------------------------------
            sbJson.AppendLine("}");
            return sbJson;
        }
    }
}
