/*
 * Implements the plugin entry points a host visualization program calls. It maps short identifier
 * codes to form instances, builds web configuration output, deletes generated web directories, and
 * checks or cleans grid data sheets against a data point table. CreateInstance loads a key/value
 * table from a text file into a static field the first time it gets a valid main form, and
 * TabIniValues exposes that table. DataConsistencyCheck and DoJob walk the same path: every
 * visualization object, each of its data sheets, then each deserialized grid row, looking up the
 * row ID through IDpInfo. A small tag class carries the kind, installation name and visu ID
 * attached to tree nodes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using System.IO;
using System.Drawing;
using System.Collections;
using System.Reflection;
using PluginAnlageVisualization;
using IXRIRIO.GrafPro;
using IXRIRIO.GrafPro.DataBase;
using IXRIRIO.GrafPro.DbUtils;
using SaPluginInterface;
using IXRIRIO.E33_Utils;
using IXRIRIO.E33_Utils.GrafPro;
using IXRIRIO.GrafPro.Bibliothek;
using Crownwood.DotNetMagic.Controls;
using Crownwood.DotNetMagic.Docking;


namespace ObsaNor
{
    /// <summary>
    /// Holds no instance state; the only shared data is the static m_tabIniValues table, so every
    /// Plugin instance sees the same loaded values.
    /// </summary>
    public class Plugin : IPluginAnlageVisualization
    {
      #region Methoden der IPLugin-Schnittstelle

        /// <summary>
        /// Loads an embedded PNG named "ObsaNor.Symbols.&lt;strName&gt;.png".
        /// Gives null when the resource is missing (the stream is then null and FromStream throws)
        /// or cannot be decoded.
        /// </summary>
        public static Image LoadPngImageFromResource(string strName)
        {
            Image retImage=null;
            // For example strName "Pump" produces "ObsaNor.Symbols.Pump.png", which must match an
            // embedded resource name of this assembly.
            string strRessourceName = "ObsaNor.Symbols." + strName + ".png";
            try
            {
                //Get a reference to the currently running assembly.
                Assembly assem = Assembly.GetExecutingAssembly();

                //Get a reference to the embedded PNG file.
                Stream imageStream = assem.GetManifestResourceStream(strRessourceName);

                //Create an image from the stream.
                retImage = Image.FromStream(imageStream);
            }
            catch (Exception)
            {
                retImage = null;
            }

            return retImage;
        }

        #region IPluginAnlageVisualization Members
        public PluginAnlageVisualization.ITreeViewVisu CreateInstanceTreeView(object oICtlMain)
        {
            // Any argument that is not an ICtlMain, including null, yields null instead of an
            // exception.
            ICtlMain oMain = oICtlMain as ICtlMain;
            if (oMain != null)
                return new SplitterPanel(oMain);

            return null;
        }

        public static Dictionary<string, string> TabIniValues
        {
            get { return m_tabIniValues; }
        }
        /// <summary>
        /// Stays null until CreateInstance runs with a valid main form; after that it is never
        /// reset, so later edits to the file are not picked up.
        /// </summary>
        protected static Dictionary<string, string> m_tabIniValues = null;

        public PluginAnlageVisualization.IFormAnlageVisualization CreateInstance(string strIdent, object oInitialValue)
        {
            SaPluginInterface.ISaPluginMainForm oMain = oInitialValue as SaPluginInterface.ISaPluginMainForm;
            if (oMain != null)
            {
                // The check makes the table load once per process; callers with a null or
                // wrong-typed main form never trigger it.
                if (m_tabIniValues == null)
                {
                    string strPath = Path.Combine(IXRIRIO.E33_Utils.GrafPro.DriveUtil.VisuElementePfad(), "DefaultCfg\\IniVisuCfg.txt");

                    // When the file is absent, two built-in entries are used instead, so the table
                    // is never left null after this block.
                    if (File.Exists(strPath))
                    {
                        m_tabIniValues = new Dictionary<string, string>();
                        StreamReader file = new StreamReader(strPath, System.Text.Encoding.UTF8);

                        while (true)
                        {
                            string strLine = file.ReadLine();
                            if (strLine == null)
                            {
                                break;
                            }
                            // Trimming first lets lines like "  KEY = value  " parse to KEY and
                            // value.
                            strLine = strLine.Trim();
                            int ind = strLine.IndexOf('=');
                            // Splits at the first '=' only, so further '=' characters stay in the
                            // value. ind > 0 rejects an empty key and ind < Length - 1 rejects an
                            // empty value: "A=" and "=x" are both skipped, as is any line without
                            // '='.
                            if (ind > 0 && ind < strLine.Length - 1)
                            {
                                string strFirst = strLine.Substring(0, ind).Trim();
                                string strSecond = strLine.Substring(ind + 1).Trim();
                                // With duplicate keys the first occurrence wins; later ones are
                                // ignored rather than throwing from Add.
                                if (!m_tabIniValues.ContainsKey(strFirst))
                                    m_tabIniValues.Add(strFirst, strSecond.Replace("\r\n", ""));
                            }
                        }
                        file.Close();
                    }
                    else
                    {
                        // Fallback defaults, including an onclick template whose $...$
                        // placeholders are left in the text as written.
                        m_tabIniValues = new Dictionary<string, string>();
                        m_tabIniValues.Add("PATH_OUT_JAVASCRIPT", @"C:\Dokumente und Einstellungen\devuser\Desktop\Bastel\js\jquery.svg.grafpro.js");
                        m_tabIniValues.Add("$URL_ONCLICK_CHGANAVAL$", "ChangeAnaVal({ ReqList: '$DPTAG_BL$', RealName: '$DP_NAME$', Ext: '$DP_DIM$', IPAdr: '$DP_IP$', ParID: '$DP_ID$', UG: $DP_UG$, OG: $DP_OG$})");
                    }
                }

                // Matching is exact and case-sensitive. Several codes share a form: "DSBE" and
                // "WG" both give FormVisuGrafik, and "UTK", "KGK" and "KTK" all give
                // FormVisuStruct.
                if (strIdent == "PGK")
                {
                    // Visu-Planungsseiten form
                    return CreateFormVisuPlan(oMain);
                }
                else if (strIdent == "PTK")
                {
                    // Visu-Tabellen Raster form
                    return new FormVisuGrid(oMain);
                }
                else if (strIdent == "CVS")
                {
                    // Visu Config. form
                    return new FormVisuKonfiguration(oMain);
                }
                else if (strIdent == "AVS")
                {
                    // Visu Anlage form
                    return new FormVisuAnlage(oMain);
                }
                else if (strIdent == "UTK")
                {
                    // Visu Struct. tree form
                    return new FormVisuStruct(oMain);
                }
                else if (strIdent == "CTK")
                {
                    // Visu Shortcuts form
                    return new FormVisuShortcut(oMain);
                }
                else if (strIdent == "DSBE")
                {
                    // Visu SVG form
                    return new FormVisuGrafik(oMain);
                }
                else if (strIdent == "WG")
                {
                    // Visu SVG Widget form
                    return new FormVisuGrafik(oMain);
                }
                else if (strIdent == "KGK" || strIdent == "KTK")
                {
                    // Visu Knoten form
                    return new FormVisuStruct(oMain);
                }
            }

            // Reached for a null or wrong-typed main form and for any identifier not listed above.
            return null;
        }

        // FormVisuPlan holds WPF fields; kept out of CreateInstance so that the other forms load where WPF does not run.
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private static PluginAnlageVisualization.IFormAnlageVisualization CreateFormVisuPlan(SaPluginInterface.ISaPluginMainForm oMain)
        {
            return new FormVisuPlan(oMain);
        }

        public StringBuilder CreateWebKonfigurationString(WebKonfigurationVisualization wkv, string strAnlagenName, object oItemVisu, bool bCreateFiles, uint uiStationBuild, DateTime dtCreationSymTab)
        {
            // A fresh creator per call; all arguments pass through unchanged and its result is
            // returned as is.
            WebFileCreator webFileCreator = new WebFileCreator(); 
            return webFileCreator.CreateWebKonfigurationDateien(wkv, strAnlagenName, oItemVisu, bCreateFiles, uiStationBuild, dtCreationSymTab);
        }

        public void DeleteVisuPageWebFiles_TabVisu()
        {
            string strDir = "";
            try
            {
                // Targets from both roots are gathered first and deleted afterwards in one loop.
                List<string> listDirs = new List<string>();

                strDir = Path.Combine(DriveUtil.ProjektPfad(), "VisuCfgSvg");
                if (Directory.Exists(strDir))
                {
                    string[] dirs = Directory.GetDirectories(strDir, "*.*");
                    foreach (string strPath in dirs)
                    {
                        // Case-insensitive substring test on the full path, so a subdirectory such
                        // as ...\VisuCfgSvg\Cache is kept. If the project path itself contains
                        // "cache", every subdirectory here is kept.
                        if (strPath.ToUpper().IndexOf("CACHE".ToUpper()) < 0)
                            listDirs.Add(strPath);
                    }
                }

                // Under Web every direct subdirectory is removed with no exclusion; the two root
                // directories themselves and files lying directly in them stay.
                strDir = Path.Combine(DriveUtil.ProjektPfad(), "Web");
                if (Directory.Exists(strDir))
                {
                    string[] dirs = Directory.GetDirectories(strDir, "*.*");
                    foreach (string strPath in dirs)
                    {
                        listDirs.Add(strPath);
                    }
                }

                foreach (string strPath in listDirs)
                {
                    // Each directory gets its own try so one failure does not stop deletion of the
                    // rest.
                    try
                    {
                        if (Directory.Exists(strPath))
                        {
                            // This runs first because Directory.Delete without the recursive flag
                            // fails on a non-empty directory; such a failure lands in the empty
                            // catch and leaves the directory in place.
                            DriveUtil.DeleteAllSubfolders(strPath);
                            Directory.Delete(strPath);
                        }
                    }
                    catch (Exception)
                    {
                    }
                }
            }
            catch (Exception ex)
            {
                // Only errors from resolving or listing the roots reach here; they are shown to
                // the user instead of being rethrown.
                MessageBox.Show("ERROR - DeleteVisuPageWebFiles_TabVisu: " + ex.Message);
            }
        }

        public void DataConsistencyCheck(object oEnumVisu, object oDpInfo, out List<string> listWarningError, out bool bRes)
        {
            // Created before the try so the out parameter is assigned on every path; after an
            // exception it keeps whatever warnings were gathered so far.
            listWarningError = new List<string>();

            try
            {
                string strWarning = LangUtils.Translate("BAC_ERROR_WARNING");
                string strError = LangUtils.Translate("BAC_ERROR_ERROR");

                // Wrong-typed or null arguments become null here, and the resulting
                // NullReferenceException falls into the catch, which ends with bRes false.
                CSaGProVisuObjekteEnum oEnumVisuObjekte = oEnumVisu as CSaGProVisuObjekteEnum;
                IDpInfo oDpInfoInstance = oDpInfo as IDpInfo;

                List<CSaGPItemVisuObjektEnum> listItems = oEnumVisuObjekte.GetListVisuObjects();
                foreach (CSaGPItemVisuObjektEnum item in listItems)
                {
                    List<CSaGPItemVisuObjektData> listData = item.GetListDatenBlaetter();
                    foreach (CSaGPItemVisuObjektData dataSheet in listData)
                    {
                        ArrayList arrData = FormVisuGrid.DeserializeVisuData(dataSheet.VisuCfgValue);
                        if (arrData != null)
                        {
                            foreach (object oItem in arrData)
                            {
                                ItemDpVisuGrid rowItem = ItemDpVisuGrid.ConvertTo(oItem, typeof(ItemDpVisuGrid)) as ItemDpVisuGrid;
                                if (rowItem != null)
                                {
                                    // A row is reported only when its ID is unknown to the data
                                    // point table and its kind is not DUMMY; rows that fail
                                    // conversion are skipped silently.
                                    if (oDpInfoInstance.GetTabInfoObject(rowItem.ID) == null)
                                    {
                                        if (IdMgr.GetKennerFromID(rowItem.ID) != IDKenner.DUMMY)
                                        {
                                            // Example: ID 255 gives "0x000000FF;" followed by the
                                            // configuration GUID and the data sheet GUID,
                                            // separated by semicolons.
                                            string strID = "0x" + rowItem.ID.ToString("X8") + ";" + item.KonfigurationsGuid + ";" + dataSheet.DatenBlattGuid;
                                            string strRowWarning = strWarning + " " + LangUtils.Translate("GrafPro.FormVisuGrid.KonsistenzCheckDpNichtVorhanden", "", "", strID);
                                            listWarningError.Add(strRowWarning);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }

                // True means the scan finished, not that nothing was found; callers must check
                // listWarningError for entries.
                bRes = true;
                return;
            }
            catch (Exception)
            {
            }

            bRes = false;
        }

        /// <summary>
        /// gives the possiblity to make a function that can be implemented by a visu-part
        /// </summary>
        /// <param name="strJob">gibt noch eine Stringbeschreibung, welchen Job die Funktion ausführen soll z.B. "CLEANUP" plus Details => muss dann vom entsprechenden Plugin-Modul verstanden werden</param>
        /// <param name="oAnl">bezieht sich auf eine SA_GprodbALL.Anlage -> es wird nur für eine Anlage beim Job unterstützt</param>
        /// <param name="oDpInfo">nimmt eine Instanz von IDpInfo auf, um Info`s aus der manage-Ebene zu benutzen</param>
        /// <param name="oData">Platzhalter für evtl.Details</param>
        /// <param name="bRes">Rückmeldung über Ergebnis des Jobs</param>
        public void DoJob(string strJob, object oAnl, object oDpInfo, object oData, out bool bRes)
        {
            try
            {
                Anlage oAnl_i = oAnl as Anlage;
                IDpInfo oDpInfo_i = oDpInfo as IDpInfo;

                // Only "CLEANUP" is handled; any other job string falls through and ends with bRes
                // false.
                switch (strJob)
                {
                    case "CLEANUP":
                        int iCount_i = 0;

                        CSaGProVisuObjekteEnum oVisuEnum_i = oAnl_i.VISUAL_ENUM;
                        // Without a visualization enumeration the job ends at once with false,
                        // with no notification or message.
                        if (oVisuEnum_i == null)
                        {
                            bRes = false;
                            return;
                        }

                        List<CSaGPItemVisuObjektEnum> listItems = oVisuEnum_i.GetListVisuObjects();
                        foreach (CSaGPItemVisuObjektEnum item in listItems)
                        {
                            List<CSaGPItemVisuObjektData> listData = item.GetListDatenBlaetter();
                            foreach (CSaGPItemVisuObjektData dataSheet in listData)
                            {
                                // Collects the rows that survive, in their original order.
                                ArrayList arrData = new ArrayList();
                                ArrayList arrDataNow = FormVisuGrid.DeserializeVisuData(dataSheet.VisuCfgValue);
                                if (arrDataNow != null && arrDataNow.Count > 0)
                                {
                                    int iCountNotTrue = 0;
                                    foreach (object oItem in arrDataNow)
                                    {
                                        ItemDpVisuGrid rowItem = ItemDpVisuGrid.ConvertTo(oItem, typeof(ItemDpVisuGrid)) as ItemDpVisuGrid;
                                        // Unlike DataConsistencyCheck, rows with DUMMY IDs are not
                                        // exempt, and rows that fail conversion are also dropped.
                                        // Example: five rows, two with unknown IDs, leaves three
                                        // rows and adds 2 to the total.
                                        if (rowItem != null && oDpInfo_i.GetTabInfoObject(rowItem.ID) != null)
                                        {
                                            arrData.Add(oItem);
                                            continue;
                                        }
                                        iCountNotTrue++;
                                    }

                                    // The sheet is reserialized only when something was removed,
                                    // so untouched sheets keep their stored value exactly.
                                    if (iCountNotTrue > 0)
                                        dataSheet.VisuCfgValue = FormVisuGrid.SerializeVisuData(arrData);
                                    
                                    iCount_i += iCountNotTrue;
                                }
                            }
                        }

                        // The project is stored only if at least one row was removed across all
                        // sheets.
                        if (iCount_i > 0)
                            Daten.CurrentProjekt.store("FormVisuGrid_CleanUp");
                        bRes = true;

                        // The UI notification and the result message appear even when zero rows
                        // were removed; the message shows the total count.
                        IXRIRIO.E33_Utils.GrafPro.Globals.GrafProMessenger.RaiseSyncNotify(this, new SaPlugInEventArgs(EventHint.RaiseUIControl, (string)null));
                        MessageBoxSa.Show(LangUtils.Translate("GrafPro.ViewVisuHierarchie.MsgCleanUp", iCount_i.ToString()),
                                          LangUtils.Manager["GrafPro.FullTitle"], MessageBoxButtons.OK);
                        return;
                }
            }
            catch (Exception)
            {
            }

            // Reached for unknown jobs and after any exception, including one thrown after rows
            // were already removed.
            bRes = false;
        }

        #endregion

    
      #endregion
    }

    #region Klasse TagVisuTN
    /// <summary>
    /// TagVisuTN beschreibt die in Tag von den Traeens nodes von FormVisuHierarchie eingetragene Information
    /// </summary>
    public class TagVisuTN
    {
        /// <summary>
        /// The three kinds of tree node a tag can describe.
        /// </summary>
        public enum Type
        {
            Root, Station, Plan
        }
        /// <summary>
        /// Set only in the constructor and exposed read-only, so a tag does not change after
        /// creation.
        /// </summary>
        protected Type m_Type;
        protected string m_strAnlage;
        protected VisuID m_oVisuID;
        public TagVisuTN(Type type, string strAnlage, VisuID oVisuID)
        {
            m_Type = type;
            m_strAnlage = strAnlage;
            m_oVisuID = oVisuID;
        }
        /// <summary>
        /// Returns null when the node's Tag is empty or of another type; a null node throws.
        /// </summary>
        public static TagVisuTN GetTag(Node tn)
        {
            TagVisuTN  gt = tn.Tag as TagVisuTN;
            return gt;
        }
        public Type Typ
        {
            get { return m_Type; }
        }
        public string NameAnlage
        {
            get { return m_strAnlage; }
        }
        public VisuID ID
        {
            get { return m_oVisuID; }
        }
    }
    #endregion
}
