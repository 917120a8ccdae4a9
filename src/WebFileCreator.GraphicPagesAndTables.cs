/*
 * Builds the web graphic files for one station, or for all stations, from the visual project and
 * records which datapoints each page uses. CreateAllGrafikFromStation walks the graphic pages and
 * collects the base graphic plus each multi-display format variant. It hands each one to the SVG
 * editor export, copies the results into a cache folder and the web process view folder, and adds
 * the used datapoints to a shared cache table through MgrUsedDpInGrafik. Nested helpers keep a CPU
 * address list as text, hand out IDs for menu nodes, and build virtual list parameters from ranges
 * of a list parameter's value field.
 */
using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization.Formatters.Soap;
using System.Text;
using System.Windows;
using System.Windows.Forms;

using IXRIRIO.E33_Utils;
using IXRIRIO.E33_Utils.Trace;
using IXRIRIO.E33_Utils.GrafPro;

using IXRIRIO.GrafPro.DataBase;
using IXRIRIO.GrafPro.Bibliothek;
using IXRIRIO.GrafPro.Datentypen;
using IXRIRIO.GrafPro.BACnet;
using IXRIRIO.GrafPro.DbUtils;
using IXRIRIO.GrafPro.Registry;


using SaPluginInterface;
using SA_GProManageDpLib;
using System.IO.Compression;
using SVGLibEditor;
using System.Security.Cryptography;
using System.Diagnostics;
using System.Windows.Controls;


namespace ObsaNor
{
	internal partial class WebFileCreator
	{
		private static string StrSepEST = "||";

        protected IDpInfo m_tmpInfoDP = null;
        protected Dictionary<string, Dictionary<string, int>> m_tabHandleDuplicateHierarchieName = null;
        protected bool m_bHandleDuplicateOnLevel = false;


		/// <summary>
		/// One export unit holds the page ID, the format ID (empty for the base graphic), an
		/// optional ratio, the checksums and the uncompressed graphic configuration.
		/// </summary>
		protected class ItemBuildGrafik
		{
        public uint ID { get; set; }
        public string FormatID { get; set; }
        public string Ratio { get { return m_strRatio; } set { m_strRatio = value; } }
        public string Comment { get; set; }
        public string CompessedData { get; set; }
        public uint CRC { get; set; }
        public uint CRC_Symtab { get; set; }
        public string Data { get; set; }


        protected string m_strRatio = ("");
        }


        /// <summary>
        /// Returns the total count of datapoint entries recorded for all pages and formats. A
        /// station number of 0xffff or more writes into the ALL and ALL-CACHE folders and keeps
        /// every CPU address. Otherwise the folders take the three-digit station number, so station
        /// 5 gives 005 and 005-CACHE.
        /// </summary>
        protected int CreateAllGrafikFromStation(Anlage objAnl, IDpInfo infoDP, uint uiStationBuild, List<IXRIRIO.GrafPro.Bibliothek.ItemDpVisuGrid> listGrafikPages)
        {
            int iCount = 0;

            // Holds the CPU addresses of this station, or of all stations for the ALL build, as
            // key=value text for the IPADR property.
            HelperIpListeCPUs oCpuIpListe = new HelperIpListeCPUs(infoDP.GetIpListeFromCPUs(), uiStationBuild);
            string strCfgOutput = DriveUtil.WebProzessView(uiStationBuild);

            // Path of the JavaScript template handed to the export.
            string strJsCompressed = Path.Combine(DriveUtil.VisuElementePfad(), "JavaScript");
            strJsCompressed = Path.Combine(strJsCompressed, "GrafPro_msvgproject.js");

            // compressed
            string strCfgOutputNew = Path.Combine(DriveUtil.VisuCfgSvg(), uiStationBuild >= 0xffff ? "ALL" : uiStationBuild.ToString("D3"));
            // Both output folders are created if missing, so the later copies have a target.
            if (!Directory.Exists(strCfgOutputNew))
            {
                DriveUtil.CreateDirectoryGP(strCfgOutputNew);
            }

            string strCfgOutputNewCache = Path.Combine(DriveUtil.VisuCfgSvg(), uiStationBuild >= 0xffff ? "ALL-CACHE" : uiStationBuild.ToString("D3") + "-CACHE");
            if (!Directory.Exists(strCfgOutputNewCache))
            {
                DriveUtil.CreateDirectoryGP(strCfgOutputNewCache);
            }

            foreach (ItemDpVisuGrid objItemDpVisuGrid in listGrafikPages)
            {
                // 1. Load Grafik
                // 2. All MultiDisplay Formats
                // 3. Load Grafik Data
                // 4. Load all MultiDisplay Format - Data

                #region // 1. Load Grafik
                List<ItemBuildGrafik> listBuildGrafik = new List<ItemBuildGrafik>();

                // A page with no graphic in the visual project yields no entries and is skipped.
                CSaGPItemVisuObjektGrafik objGrafik = objAnl.VISUAL_ENUM.GetItemGrafik(objItemDpVisuGrid.ID);
                if (objGrafik != null)
                {
                    ManageMultiDisplayFormatObjectGrafik objManageMultiCfgGrafik = objGrafik.VisuCfgExt;
                    string strGrafikCfg = objGrafik.VisuCfg;
                    string strActiveDisplayFormatID = "";
                    string strRatio = "";
                    // A configuration without the GraphicContentControlItem element is replaced by
                    // the variant stored under a fixed format key, if there is one, and gets the
                    // ratio 21:9. The base entry still keeps an empty format ID.
                    if (!strGrafikCfg.Contains("<GraphicContentControlItem>"))
                    {
                        if (objManageMultiCfgGrafik != null)
                        {
                            ManageMultiDisplayFormatObjectGrafik.ItemMultiDisplayFormatObjectGrafik obj = objManageMultiCfgGrafik.GetMultiDisplayFormatObjectGrafik("BEA0415A-1B2A-4CB3-AB45-A184467BBC78");
                            if (obj != null)
                            {
                                strGrafikCfg = SFU.DecompressString(obj.CompessedData);
                                strRatio = "21:9";
                            }
                        }
                    }

                    // The base entry always comes first in the list, with both checksums zero.
                    listBuildGrafik.Add(new ItemBuildGrafik { ID = objItemDpVisuGrid.ID, FormatID = strActiveDisplayFormatID, Ratio = strRatio, CRC = 0, CRC_Symtab = 0, Data = strGrafikCfg });

                    #endregion
                    if (objManageMultiCfgGrafik != null)
                    {
                        // Every stored multi-display format becomes its own entry with its format
                        // ID and checksums, so one page can produce several file sets.
                        foreach (string strKey in objManageMultiCfgGrafik.GetListMultiDisplayFormatObjectGrafik())
                        {
                            ManageMultiDisplayFormatObjectGrafik.ItemMultiDisplayFormatObjectGrafik obj = objManageMultiCfgGrafik.GetMultiDisplayFormatObjectGrafik(strKey);
                            if (obj != null)
                                listBuildGrafik.Add(new ItemBuildGrafik { ID = objItemDpVisuGrid.ID, FormatID = obj.ID, CRC = obj.CRC, CRC_Symtab = obj.CRC_Symtab, Data = SFU.DecompressString(obj.CompessedData) });
                        }
                    }
                }

                if (listBuildGrafik.Count > 0)
                {
                    string strGrafikName = objItemDpVisuGrid.Name;
                    // objGrafik is not null here, because entries exist only when the graphic was
                    // found.
                    string strEigenschaften = objGrafik.Eigenschaften;

                    foreach (ItemBuildGrafik o in listBuildGrafik)
                    {
                        #region Create-File

                        // A new proxy is created per entry, so the used datapoints it gathers
                        // belong to this page and format alone.
                        ProxyCreatorGrafikEditor objProxyCreatorGrafikEditor = new ProxyCreatorGrafikEditor(infoDP);
                        bool bChk = true;

                        // If LfdnrFromId returns 12, format ABC gives #ABC#_PV_12 and the base
                        // graphic gives PV_12.
                        string strFileNameBase = (o.FormatID.Length > 0 ? "#" + o.FormatID + "#_" : "") + "PV_" + IdMgr.LfdnrFromId(o.ID);

                        string strExtCompress = null;
                        string strExtPlain = null;
                        // The export library picks the compressed and plain file extensions for
                        // the format.
                        SVGLibEditor.Display.GetFileExtension(ref strExtCompress, ref strExtPlain, o.FormatID);

                        // Files are first written into the station SVG folder. The second pair of
                        // paths points into the web process view folder, where they are copied at
                        // the end.
                        string strSvgExportXmlCompress = Path.Combine(strCfgOutputNew, strFileNameBase + "." + strExtCompress);
                        string strSvgExportXmlPlain = Path.Combine(strCfgOutputNew, strFileNameBase + "." + strExtPlain);

                        string strSvgExportXmlCompress2 = Path.Combine(strCfgOutput, strFileNameBase + "." + strExtCompress);
                        string strSvgExportXmlPlain2 = Path.Combine(strCfgOutput, strFileNameBase + "." + strExtPlain);

                        #region Writing file(s)
                        if (bChk)
                        {
                            // Flag bits come from the registry: compressed JavaScript, compressed
                            // SVG when an extension for it is configured, and the develop flag.
                            UInt32 uiMode = 0;
                            if (IXRIRIO.GrafPro.Registry.Daten.VisualCfgCompressJScript)
                                uiMode |= (UInt32)SFU.ConfigCompress.IniCompressJScriptAsSMX;
                            if (IXRIRIO.GrafPro.Registry.Daten.VisualCfgCompressSvgFiles.Length > 0)
                                uiMode |= (UInt32)SFU.ConfigCompress.SvgCompressXml;
                            if (IXRIRIO.GrafPro.Registry.Daten.DevelopFlag)
                                uiMode |= (UInt32)SFU.ConfigCompress.IniWrite_DevelopFlag;

                            try
                            {
                                string strMsg = LangUtils.TranslateMsgBoxText("GrafPro.FormAnlageVisu.TextCreateFiles", strGrafikName);

                                // The status message shows during the export, and the finally
                                // block clears it even on error.
                                Globals.AppForm.WriteStatusMessage(strMsg);

                                string msg;
                                try
                                {
                                    SVGLibEditor.ExportWebDataVecEditor.DataCreator o_data = new SVGLibEditor.ExportWebDataVecEditor.DataCreator(objAnl.Name, o.ID, o.Data, strSvgExportXmlCompress, strSvgExportXmlPlain, o.FormatID, o.Ratio);
                                    SVGLibEditor.ExportWebDataVecEditor.IniCreator o_ini = new SVGLibEditor.ExportWebDataVecEditor.IniCreator();
                                    // A configured compression extension overrides the one chosen
                                    // by the library.
                                    o_ini.FileNameExtension = IXRIRIO.GrafPro.Registry.Daten.VisualCfgCompressSvgFiles.Trim().Length <= 0 ? strExtCompress : IXRIRIO.GrafPro.Registry.Daten.VisualCfgCompressSvgFiles;
                                    o_ini.VorlageJavaScript = strJsCompressed;
                                    o_ini.ConfigFlags = uiMode;
                                    // One proxy answers datapoint, language and description
                                    // requests. The description cast yields null if the proxy
                                    // doesn't implement that interface.
                                    o_ini.IFRequestdatenpunkte = objProxyCreatorGrafikEditor;
                                    o_ini.IFRequestLangSupport = objProxyCreatorGrafikEditor;
                                    o_ini.IFRequestDescription = objProxyCreatorGrafikEditor as IRequestDescriptionGrafik;

                                    // An empty return means success. Any other text, or an
                                    // exception message caught below, is treated as the error.
                                    msg = SVGLibEditor.ExportWebDataVecEditor.CreateWebDataForBrowser(o_data, o_ini);
                                }
                                catch (Exception ex)
                                {
                                    msg = ex.Message;
                                }
                                // On error only a trace is written, and the cache copy and
                                // used-datapoint registration are skipped. Files that exist are
                                // still copied further below.
                                if (msg.Length > 0)
                                {
                                    StringBuilder strbMsg = new StringBuilder();
                                    strbMsg.AppendLine("ERROR - CreateExportWebDaten4GrafPro: ID=0x" + o.ID.ToString("X8") + (o.FormatID.Length > 0 ? " / " + o.FormatID: ""));
                                    strbMsg.AppendLine(msg);
                                    GProTraceErr.Debug.Send("CreateAllGrafikFromStation(): " + strbMsg.ToString());
                                }
                                else
                                {
                                    // Successful output is mirrored into the CACHE folder,
                                    // overwriting older files. A missing file is only traced.
                                    string strFilePathCompress2 = Path.Combine(strCfgOutputNewCache, strFileNameBase + "." + strExtCompress);
                                    if (File.Exists(strSvgExportXmlCompress))
                                        File.Copy(strSvgExportXmlCompress, strFilePathCompress2, true);
                                    else
                                        GProTraceErr.Debug.Send("CreateAllGrafikFromStation(): ERROR - cant copy File <" + strSvgExportXmlCompress + ">");

                                    string strFilePathPlain2 = Path.Combine(strCfgOutputNewCache, strFileNameBase + "." + strExtPlain);
                                    if (File.Exists(strSvgExportXmlPlain))
                                        File.Copy(strSvgExportXmlPlain, strFilePathPlain2, true);
                                    else
                                        GProTraceErr.Debug.Send("CreateAllGrafikFromStation(): ERROR - cant copy File <" + strSvgExportXmlPlain + ">");


                                    // Eigenschaften um Properties mit IpAdkresse ergaenzen

                                    Ixririo_BACnetXmlAtt obj = new Ixririo_BACnetXmlAtt(strEigenschaften);
                                    obj.SetBACnetProp(oCpuIpListe.ToString(), "IPADR");

                                    // An empty used-ID list is stored as 0.
                                    string strUsedIDList = objProxyCreatorGrafikEditor.BuildUsedIdListeFrom(o.ID).Trim();
                                    obj.SetBACnetProp(strUsedIDList.Length > 0 ? strUsedIDList : "0",  "USED_DP");

                                    // The SVG-Creation table in the shared cache collects
                                    // datapoints per station, graphic and format across calls. Add
                                    // returns -1 when there is no table, and that value is not
                                    // counted.
                                    MgrUsedDpInGrafik objMgrTabUsedDpInGrafik = new MgrUsedDpInGrafik(infoDP.SymtabCreation_TempCache["SVG-Creation"]);
                                    int iRet = objMgrTabUsedDpInGrafik.Add(uiStationBuild, o.ID, o.FormatID, new List<ItemDpVisuGrid>(objProxyCreatorGrafikEditor.TabUsedDpInSvgGrafik.Select(item => item.Value)));

                                    if (iRet >= 0)
                                        iCount += iRet;
                                }
                            }
                            finally
                            {
                                Globals.AppForm.WriteStatusMessage("");
                            }
                        }
                        if (File.Exists(strSvgExportXmlCompress))
                        {
                            // The compressed file goes through CopyFileTo with the configured
                            // compression extension, while the plain file is copied with
                            // overwrite.
                            CopyFileTo(strSvgExportXmlCompress, strSvgExportXmlCompress2, IXRIRIO.GrafPro.Registry.Daten.VisualCfgCompressSvgFiles);
                        }

                        if (File.Exists(strSvgExportXmlPlain))
                        {
                            File.Copy(strSvgExportXmlPlain, strSvgExportXmlPlain2, true);
                        }

                        #endregion

                        #endregion

                    }
                }
            }

            return iCount;
        }

        /// <summary>
        /// A grid item that also keeps another grid item and a property text for a list parameter
        /// element, both fixed at construction.
        /// </summary>
        public class ItemLParaElemVisuGrid : ItemDpVisuGrid
        {
            public ItemLParaElemVisuGrid(int iNr, uint uiID, string strName, string strKommentar, ItemDpVisuGrid dpVisuGrid, string strPropLParaElem)
                : base(iNr, uiID, strName, strKommentar)
            {
                m_dpVisuGrid = dpVisuGrid;
                m_strPropLParaElem = strPropLParaElem;
            }
            public ItemDpVisuGrid DpVisuGrid { get { return m_dpVisuGrid; } }
            public string PropLParaElem { get { return m_strPropLParaElem; } }
            protected ItemDpVisuGrid m_dpVisuGrid = null;
            protected string m_strPropLParaElem = "";
        }



        /// <summary>
        /// Maps CPU number to IP address, filled either from a pair list or from the text of its
        /// own ToString. The pair-list constructor keeps only valid IP addresses, of the given
        /// station or of all stations for 0xffff and above. In both cases the first entry per CPU
        /// number wins.
        /// </summary>
        protected class HelperIpListeCPUs
        {
            protected Dictionary<uint, string> m_tab = new Dictionary<uint, string>();

            public HelperIpListeCPUs(List<KeyValuePair<uint, string>> list, uint uiStation)
            {
                foreach (KeyValuePair<uint, string> o in list)
                {
                    if (TypeCheck.IsIpAddr(o.Value))
                    {
                        if (uiStation >= 0xffff || o.Key == uiStation)
                        {
                            if (!m_tab.ContainsKey(o.Key))
                                m_tab.Add(o.Key, o.Value);
                        }
                    }
                }
            }
            public HelperIpListeCPUs(string strHelperListCPUs)
            {
                ConvertStringIpListeCPU(m_tab, strHelperListCPUs);
            }
            /// <summary>
            /// The table is cleared first, then the text is split on single spaces and each part on
            /// '='. Parts without exactly one '=' are skipped. Text from ToString, such as 1=a 2=b
            /// with its trailing space, parses back to the same pairs.
            /// </summary>
            protected void ConvertStringIpListeCPU(Dictionary<uint, string> tab, string strHelperListCPUs)
            {
                tab.Clear();
                string[] strHelpTab = strHelperListCPUs.Trim().Split(' ');  // "1=10.36.129.61 2=10.36.129.62 3=10.36.129.63 4=10.36.129.64 5=10.36.129.65 6=10.36.129.66 7=10.36.129.67"
                for (int iLauf = 0; iLauf < strHelpTab.Length; iLauf++)
                {
                    string[] strKeyVal = strHelpTab[iLauf].Trim().Split('=');
                    if (strKeyVal.Length == 2)
                    {
                        uint uiStation = GpConvert.ToUInt(strKeyVal[0]);
                        string strIpAdr = strKeyVal[1].Trim();
                        if (!tab.ContainsKey(uiStation))
                            tab.Add(uiStation, strIpAdr);
                    }
                }
            }

            /// <summary>
            /// Reports a change only for CPUs this table holds that are missing or differ in the
            /// text. Extra CPUs in the text don't count as a change.
            /// </summary>
            public bool IsChanged(string strHelperListCPUs)
            {
                Dictionary<uint, string> tabCompareTo = new Dictionary<uint, string>();
                ConvertStringIpListeCPU(tabCompareTo, strHelperListCPUs);
                foreach (KeyValuePair<uint, string> o in m_tab)
                {
                    if (!tabCompareTo.ContainsKey(o.Key))
                        return true;
                    if (tabCompareTo[o.Key] != o.Value)
                        return true;
                }
                return false;
            }

            public override string ToString()
            {
                StringBuilder strb = new StringBuilder();
                foreach (KeyValuePair<uint, string> o in m_tab)
                {
                    strb.Append(o.Key.ToString());
                    strb.Append("=");
                    strb.Append(o.Value);
                    strb.Append(" ");
                }
                return strb.ToString();
            }
         }

        /// <summary>
        /// Hands out menu IDs counting up from 0x2d000000, so the first entry gets 0x2d000001, and
        /// keeps each menu object under its ID.
        /// </summary>
        protected class TabMenueNode
        {
            public TabMenueNode()
            {
            }
            public uint AddMenue(CSaGPItemVisuObjektData obj)
            {
                m_uiIdMenu++;
                m_tabMenue.Add(m_uiIdMenu, obj);
                return m_uiIdMenu;
            }

            public Dictionary<uint, CSaGPItemVisuObjektData> Tab { get { return m_tabMenue; } }

            protected uint m_uiIdMenu = 0x2d000000;
            protected Dictionary<uint, CSaGPItemVisuObjektData> m_tabMenue = new Dictionary<uint, CSaGPItemVisuObjektData>();
        }


        /// <summary>
        /// Wraps a Hashtable keyed by station number. Each value is a dictionary from graphic ID to
        /// a dictionary from format ID to the datapoint list. The caller supplies the table and
        /// this class only fills and reads it.
        /// </summary>
        public class MgrUsedDpInGrafik
        {
            public MgrUsedDpInGrafik(Hashtable tab)
            {
                m_tab = tab;
            }
            // GrafikID + FormatID

            public int Add(uint uiStation, uint uiGrafikID, string strFormatID, List<ItemDpVisuGrid> listDp)
            {
                // Missing levels are created first, then the datapoints are appended, so adding
                // the same graphic and format twice appends the list again. Returns the number
                // appended, 0 for a null list and -1 when there is no table.
                int iCount = 0;
                if (m_tab != null)
                {
                    if (!m_tab.ContainsKey(uiStation))
                        m_tab.Add(uiStation, new Dictionary<uint, Dictionary<string, List<ItemDpVisuGrid>>>());
                    Dictionary<uint, Dictionary<string, List<ItemDpVisuGrid>>> tab1 = m_tab[uiStation] as Dictionary<uint, Dictionary<string, List<ItemDpVisuGrid>>>;
                    if (!tab1.ContainsKey(uiGrafikID))
                        tab1.Add(uiGrafikID, new Dictionary<string, List<ItemDpVisuGrid>>());
                    Dictionary<string, List<ItemDpVisuGrid>> tab2 = tab1[uiGrafikID];
                    if (!tab2.ContainsKey(strFormatID))
                        tab2.Add(strFormatID, new List<ItemDpVisuGrid>());
                    if (listDp != null)
                    {
                        tab2[strFormatID].AddRange(listDp);
                        iCount += listDp.Count;
                    }
                }
                else
                    iCount = -1;
                return iCount;
            }
            /// <summary>
            /// Returns 1 if the station has entries for the graphic, 0 if it has none, and -1 when
            /// there is no table.
            /// </summary>
            public int IsDef(uint uiStation, uint uiGrafikID)
            {
                if (m_tab != null)
                    return m_tab.ContainsKey(uiStation) && ((Dictionary<uint, Dictionary<string, List<ItemDpVisuGrid>>>)m_tab[uiStation]).ContainsKey(uiGrafikID) ? 1 : 0;
                return -1;
            }


            /// <summary>
            /// Flattens all graphics and formats of the station into one new list, keeping
            /// duplicates. The list is empty when the station or the table is missing.
            /// </summary>
            public List<ItemDpVisuGrid> GetUsedDpInStation(uint uiStation)
            {
                List<ItemDpVisuGrid> listDp = new List<ItemDpVisuGrid>();
                if (m_tab != null && m_tab.ContainsKey(uiStation))
                {
                    Dictionary<uint, Dictionary<string, List<ItemDpVisuGrid>>> tab0 = m_tab[uiStation] as Dictionary<uint, Dictionary<string, List<ItemDpVisuGrid>>>;
                    foreach (KeyValuePair<uint, Dictionary<string, List<ItemDpVisuGrid>>> tab1 in tab0)
                    {
                        foreach (KeyValuePair<string, List<ItemDpVisuGrid>> tab2 in tab1.Value)
                        {
                            listDp.AddRange(tab2.Value);
                        }
                    }
                }
                return listDp;
            }

            protected Hashtable m_tab = null;
        }


        /// <summary>
        /// Builds virtual list parameters. Each one takes a run of value-field items of a list
        /// parameter as its elements and gets an ID counting up from 0x2e000000.
        /// </summary>
        protected class TabVirtualListenParameter
        {
            public class ItemVirtualParameter : IBACnet_Object_MultiLanguage
            {
                public uint ID_SOURCE { get; set; }
                public uint ID { get; set; }
                public string Name { get; set; }
                public string Text { get; set; }
                /// <summary>
                /// Reads the DefaultKommentar entry of the JSON text in the current language.
                /// </summary>
                public string Kommentar
                {
                    get
                    {
                        return SaTextExt.GetFromJsonString(Text, "DefaultKommentar", LangUtils.Language);
                    }
                }
                public string Units { get; set; }
                public string Min { get; set; }
                public string Max { get; set; }
                public string WebIdent { get; set; }
                public string SecurityRole { get; set; }
                public string ScrollSchritt { get; set; }
            }

            public class ItemVirtualListenParameter : ItemVirtualParameter
            {
                public List<ItemVirtualParameter> Elemente { get { return m_listSubItem; } }
                protected List<ItemVirtualParameter> m_listSubItem = new List<ItemVirtualParameter>();
            }

            public TabVirtualListenParameter()
            {
            }

            /// <summary>
            /// Returns the new ID, or 0 when the range check fails, the start item isn't an
            /// ANALOG_VALUE, or the ID already exists. The ID counter is raised before the analog
            /// check, so a rejected start item still uses up an ID.
            /// </summary>
            public uint CreateVirtualLPara(string strVirtName, uint uiStart,uint uiNum, CSaGPItemListenParameter lpara)
            {
                Ixririo_BACnetXmlAtt objAtt = new Ixririo_BACnetXmlAtt(lpara.Eigenschaften);
                TabParaField tabField = lpara.WerteFeld;
                // The range from uiStart to uiStart + uiNum - 1 must end at or before Count. For
                // example, start 1 with 4 items needs a Count of at least 4.
                if (uiStart + uiNum - 1 <= tabField.Count)
                {
                    TabParaFieldItem objSrcAnaVal = (TabParaFieldItem)tabField[uiStart];
                    ItemVirtualListenParameter objLPara = new ItemVirtualListenParameter();
                    m_uiId++;

                    Ixririo_BACnetXmlAtt objBasisAtt = new Ixririo_BACnetXmlAtt(objSrcAnaVal.Eigenschaften);
                    if (objBasisAtt.Name == "ANALOG_VALUE")
                    {
                        // Roles and scroll steps come from the list parameter's properties, keyed
                        // by field index.
                        Dictionary<uint, KeyValuePair<string, string>> tabRoleAndScroll = CreateTabRoleAndScrollschritt(lpara.Eigenschaften);
                        // Check-Analog

                        objLPara.ID_SOURCE = lpara.Id;
                        objLPara.ID = m_uiId;

                        // The first ID, 0x2e000001, has 1 in its lower 24 bits, so a name Pump
                        // becomes Pump_00001.
                        objLPara.Name = strVirtName + "_" + (objLPara.ID & 0xffffff).ToString("D5");
                        objLPara.Text = SaTextExt.CreateJsonString(strVirtName, "DefaultKommentar", null);
                        objLPara.Units = objBasisAtt.GetBACnetProp("Units");
                        objLPara.Min = objBasisAtt.GetBACnetProp("Min_Pres_Value");
                        objLPara.Max = objBasisAtt.GetBACnetProp("Max_Pres_Value");
                        // The virtual parameter itself gets role 0 and no scroll step. Each
                        // element gets its own values below.
                        objLPara.WebIdent = "AL";
                        objLPara.SecurityRole = "0";
                        objLPara.ScrollSchritt = "";

                        for (uint uiLauf = uiStart; uiLauf < (uiStart + uiNum); uiLauf++)
                        {

                            TabParaFieldItem objSrc = (TabParaFieldItem)tabField[uiLauf];

                            Ixririo_BACnetXmlAtt objPAAtt = new Ixririo_BACnetXmlAtt(objSrc.Eigenschaften);

                            ItemVirtualParameter objI = new ItemVirtualParameter();
                            objI.ID_SOURCE = lpara.Id;
                            objI.ID = objSrc.ItemId;
                            // Elements share the virtual parameter's name but keep their own item
                            // ID, text, units and limits.
                            objI.Name = objLPara.Name;
                            objI.Text = objSrc.Text;
                            objI.Units = objPAAtt.GetBACnetProp("Units");
                            objI.Min = objPAAtt.GetBACnetProp("Min_Pres_Value");
                            objI.Max = objPAAtt.GetBACnetProp("Max_Pres_Value");
                            objI.WebIdent = "PA";
                            string strRole = "";
                            string strScrollschritt = "";
                            if (tabRoleAndScroll.ContainsKey(uiLauf))
                            {
                                strRole = tabRoleAndScroll[uiLauf].Key;
                                strScrollschritt = tabRoleAndScroll[uiLauf].Value;
                            }
                            // A field index without a role or scroll step falls back to role 0 and
                            // step 0.1.
                            objI.SecurityRole = string.IsNullOrEmpty(strRole) ? "0" : strRole;
                            objI.ScrollSchritt = string.IsNullOrEmpty(strScrollschritt) ? "0.1" : strScrollschritt;
                            objLPara.Elemente.Add(objI);
                        }
                        
                        if (!m_tabLPara.ContainsKey(objLPara.ID))
                        {
                            m_tabLPara.Add(objLPara.ID, objLPara);
                            return objLPara.ID;
                        }
                    }
                }
                return 0;
            }


            public Dictionary<uint, ItemVirtualListenParameter> Tab { get { return m_tabLPara; } }

            protected uint m_uiId = 0x2e000000;
            protected Dictionary<uint, ItemVirtualListenParameter> m_tabLPara = new Dictionary<uint, ItemVirtualListenParameter>();


            /// <summary>
            /// Splits the comma lists Benutzerrolle and ScrollSchritt and pairs them by position,
            /// with keys starting at 1 to match field indexes. For roles 2,,3 and steps 0.5 the
            /// keys are 1 (2, 0.5), 2 (empty, empty) and 3 (3, empty). Empty properties still give
            /// key 1 with empty values.
            /// </summary>
            protected Dictionary<uint, KeyValuePair<string, string>> CreateTabRoleAndScrollschritt(string strEigenschaften)
            {
                Dictionary<uint, KeyValuePair<string, string>> tab = new Dictionary<uint, KeyValuePair<string, string>>();
                Ixririo_BACnetXmlAtt obj = new Ixririo_BACnetXmlAtt(strEigenschaften);
                string strKeyRole = obj.GetBACnetProp("Benutzerrolle").Trim();
                string strKeyScrollschritt = obj.GetBACnetProp("ScrollSchritt").Trim();
                string[] strTabRole = strKeyRole.Split(',');
                string[] strTabScroll = strKeyScrollschritt.Split(',');
                for (uint uiLauf = 0; uiLauf < Math.Max(strTabRole.Length, strTabScroll.Length); uiLauf++)
                {
                    string strRole = "";
                    string strScroll = "";
                    if (uiLauf < strTabRole.Length)
                        strRole = strTabRole[uiLauf].Trim();
                    if (uiLauf < strTabScroll.Length)
                        strScroll = strTabScroll[uiLauf].Trim();
                    tab.Add(uiLauf + 1, new KeyValuePair<string, string>(strRole, strScroll));
                }
                return tab;
            }
        }

    }
}
