/*
 * Builds the data behind a web visualization and keeps per-run lookups in the shared
 * SymtabCreation_TempCache hashtable of an IDpInfo, under the keys "VISU-Block", "ID-Block" and
 * "SVG-Block". CreateWebKonfigurationDateien is the entry point: it stores the current DpInfo in
 * m_tmpInfoDP for the duration of the call and fills "SVG-Block" once. It then appends one JSON
 * entry per address key and per enabled language to the lists in wkv.TabKonfig.
 * WriteDPinJsonFromConfig, the text helpers and the visibility and sort-order readers produce the
 * JSON fragments, texts and ID lists used in that process. CreateJavaScriptFromConfig turns the
 * SVG data sheets of a visu object into plan JavaScript. The file helpers copy or gzip generated
 * files and persist a Hashtable as SOAP in the VisuCfgSvg directory.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using System.IO.Compression;
using System.Xml.Linq;
using System.Windows.Forms;
using System.IO;

using SA_GProManageDpLib;
using SaPluginInterface;

using IXRIRIO.E33_Utils;
using IXRIRIO.E33_Utils.Exception;
using IXRIRIO.E33_Utils.GrafPro;
using IXRIRIO.E33_Utils.Timer;
using IXRIRIO.E33_Utils.Trace;
using IXRIRIO.GrafPro.Bibliothek;
using IXRIRIO.GrafPro.BACnet;
using IXRIRIO.GrafPro.DataBase;
using IXRIRIO.GrafPro.Datentypen;
using IXRIRIO.GrafPro.DbUtils;
using SvgNet.SvgConvert;
using SL_SvgObjectLib;

using Newtonsoft.Json;

namespace ObsaNor
{
    partial class WebFileCreator 
    {
        /// <summary>
        /// Returns the deserialized visu rows of one data sheet, memoized by DatenBlattGuid in the
        /// "VISU-Block" sub-table. The first request for a guid deserializes VisuCfgValue and
        /// stores the result; later requests return that same ArrayList instance, so a caller that
        /// changes the list also changes what later callers get. A null result from deserialization
        /// is stored as well and is returned again without deserializing. When the temp cache is
        /// null, nothing is cached or deserialized and null is returned.
        /// </summary>
        protected ArrayList GetListDPFromCache(CSaGPItemVisuObjektData itemVisuData, IDpInfo info)
        {
            ArrayList listVisuData = null;
            if (info.SymtabCreation_TempCache != null)
            {
                // The sub-table is created lazily, so the outer cache only holds blocks that were
                // actually used during this run.
                if (!info.SymtabCreation_TempCache.ContainsKey("VISU-Block"))
                    info.SymtabCreation_TempCache.Add("VISU-Block", new Hashtable());
                // The "VISU-Block" entry must be a Hashtable; any other object makes table null
                // here.
                Hashtable table = info.SymtabCreation_TempCache["VISU-Block"] as Hashtable;
                if (table.ContainsKey(itemVisuData.DatenBlattGuid))
                {
                    listVisuData = (ArrayList)table[itemVisuData.DatenBlattGuid];
                }
                else
                {
                    listVisuData = FormVisuGrid.DeserializeVisuData(itemVisuData.VisuCfgValue);
                    table.Add(itemVisuData.DatenBlattGuid, listVisuData);
                }
            }
            return listVisuData;
        }
        /// <summary>
        /// Read side of the "ID-Block" cache. It looks up a JSON description built earlier for a
        /// language, station, station type and ID, and it never adds an entry. The result is null
        /// on a miss and when the temp cache is null. Together with SetJsonDpDescriptionToCache, it
        /// lets a description be built once and then reused by reference.
        /// </summary>
        protected System.Text.StringBuilder GetJsonDpDescriptionFromCache(string strLang, uint uiID, uint uiStation, string strTypStation, IDpInfo info)
        {
            System.Text.StringBuilder sb = null;
            if (info.SymtabCreation_TempCache != null)
            {
                if (!info.SymtabCreation_TempCache.ContainsKey("ID-Block"))
                    info.SymtabCreation_TempCache.Add("ID-Block", new Hashtable());
                Hashtable table = info.SymtabCreation_TempCache["ID-Block"] as Hashtable;
                // The key packs all four inputs, e.g. language "EN", station 7, type "X" and ID
                // 0x1A give "EN_007_X_0000001A". It has to match the key built in
                // SetJsonDpDescriptionToCache character for character, or lookups never hit.
                string strKey = strLang + "_" + uiStation.ToString("D3") + "_" + strTypStation + "_" + uiID.ToString("X8");   
                if (table.ContainsKey(strKey))
                {
                    sb = (System.Text.StringBuilder)table[strKey];
                }
            }
            return sb;
        }
        /// <summary>
        /// Stores a builder under the same key format as the getter, but only if the key is still
        /// free, so the first stored builder wins. It returns true only when this call stored sb,
        /// and false when the key already existed or the temp cache is null.
        /// </summary>
        protected bool SetJsonDpDescriptionToCache(System.Text.StringBuilder sb, string strLang, uint uiID, uint uiStation, string strTypStation, IDpInfo info)
        {
            if (info.SymtabCreation_TempCache != null)
            {
                if (!info.SymtabCreation_TempCache.ContainsKey("ID-Block"))
                    info.SymtabCreation_TempCache.Add("ID-Block", new Hashtable());
                Hashtable table = info.SymtabCreation_TempCache["ID-Block"] as Hashtable;
                // Same format as in GetJsonDpDescriptionFromCache; a change to one must be made to
                // both.
                string strKey = strLang + "_" + uiStation.ToString("D3") + "_" + strTypStation + "_" + uiID.ToString("X8");
                if (!table.ContainsKey(strKey))
                {
                    table.Add(strKey, sb);
                    return true;
                }
            }
            return false;
        }
        //
        //----------------------------------------------------------------------------------
        public bool CopyFileTo(string strNameSrcSVG, string strNameDestSVG, string strExtensionCompressed)
        {
            // Any exception, such as a missing source or a locked target, is swallowed and
            // reported only as false.
            try
            {
                //
                // Prepare
                //
                string strNameCompressed = strExtensionCompressed.Trim().Length <= 0 ? 
                    strNameDestSVG : Path.ChangeExtension(strNameDestSVG, strExtensionCompressed);
                // Both possible targets are removed first. In the compressed branch, only the
                // compressed file is written afterwards, so the plain destination no longer exists
                // after the call.
                if (File.Exists(strNameDestSVG))
                    File.Delete(strNameDestSVG);
                if (File.Exists(strNameCompressed))
                    File.Delete(strNameCompressed);
                //
                // Copy
                //
                if (strExtensionCompressed.Trim().Length > 0)
                {
                    // The whole source is read into one buffer sized from fs.Length, which is cast
                    // to int for the read.
                    using (FileStream fs = File.OpenRead(strNameSrcSVG))
                    {
                        byte[] buffer = new byte[fs.Length];
                        fs.Read(buffer, 0, (int)fs.Length);

                        MemoryStream ms = new MemoryStream();
                        // leaveOpen is true so the MemoryStream survives disposal of the
                        // GZipStream. Disposal is what flushes the final compressed block and
                        // footer, so the data is complete only after this using block ends.
                        using (GZipStream gzs = new GZipStream(ms, CompressionMode.Compress, true))
                        {
                            gzs.Write(buffer, 0, buffer.Length);
                        }
                        // The stream must be rewound after writing, otherwise Read starts at the
                        // end and copies nothing.
                        ms.Position = 0;
                        byte[] compressed = new byte[ms.Length];
                        ms.Read(compressed, 0, compressed.Length);

                        File.WriteAllBytes(strNameCompressed, compressed);
                    }  
                }
                else
                    File.Copy(strNameSrcSVG, strNameDestSVG, true);
            }
            catch (Exception)
            {
                return false;
            }
            return true;
        }
        /// <summary>
        /// Writes the table with SoapFormatter to "GeneratedGrafikFileTab.dat" in the VisuCfgSvg
        /// directory, replacing any earlier file. Every key and value in the table must be
        /// serializable for SoapFormatter. The result is false when the directory cannot be created
        /// or when serialization throws.
        /// </summary>
        public bool SerializeGeneratedGrafikFileTab(Hashtable tab)
        {
            try
            {
                string dir = DriveUtil.VisuCfgSvg();
                if (DriveUtil.CreateDirectoryGP(dir))
                {
                    string strFilename = Path.Combine(dir, "GeneratedGrafikFileTab.dat");
                    // FileMode.Create truncates an existing file, so the earlier table is
                    // replaced, not appended to.
                    System.IO.FileStream stream = new System.IO.FileStream(strFilename, System.IO.FileMode.Create);
                    System.Runtime.Serialization.Formatters.Soap.SoapFormatter binFormat = new System.Runtime.Serialization.Formatters.Soap.SoapFormatter();
                    binFormat.Serialize(stream, tab);
                    stream.Close();
                    return true;
                }
            }
            catch (Exception)
            {
            }
            return false;
        }
        /// <summary>
        /// Reads back the table written by SerializeGeneratedGrafikFileTab. tab is reset to null
        /// first, so it stays null and false is returned when the file is absent, cannot be read,
        /// or does not hold a Hashtable.
        /// </summary>
        public bool DeserializeGeneratedGrafikFileTab(out Hashtable tab)
        {
            tab = null;
            try
            {
                string dir = DriveUtil.VisuCfgSvg();
                string strFilename = Path.Combine(dir, "GeneratedGrafikFileTab.dat");
                if (File.Exists(strFilename))
                {
                    // The file exists at this point, so OpenOrCreate simply opens it.
                    System.IO.FileStream stream = new System.IO.FileStream(strFilename, System.IO.FileMode.OpenOrCreate);
                    System.Runtime.Serialization.Formatters.Soap.SoapFormatter binFormat = new System.Runtime.Serialization.Formatters.Soap.SoapFormatter();
                    tab = (Hashtable)binFormat.Deserialize(stream);
                    stream.Close();

                    return true;

                }
            }
            catch (Exception)
            {
            }
            return false;
        }
        //
        //-------------------------------------------------------------------------------------
        //
        public static string BuildTextFrom(string strTyp, string strLang,
            IXRIRIO.GrafPro.BACnet.IBACnet_Object_MultiLanguage dp, bool bConvertToJson = true)
        {
            // Picks the display text of a data point for a text type and a language. A non-blank
            // dp.Text is parsed as an SaTextExt and the matching language item is returned. If
            // dp.Text is blank and the type is "DefaultKommentar", dp.Kommentar is translated
            // instead. Every other case, including a non-blank Text with no matching item, returns
            // "". With bConvertToJson, the result is passed through SaTextExt.ConvertToJsonString
            // before it is returned.
            if (dp != null)
            {
                string strKomment = dp.Kommentar;
                string strText = dp.Text.Trim();
                if (strText.Length > 0)
                {
                    SaTextExt textExt = new SaTextExt(strText);
                    SaTextExtObject.TextItem.TextLangItem item = textExt.GetText(strTyp, strLang);
                    if (item != null)
                        return bConvertToJson ? SaTextExt.ConvertToJsonString(item.Value) : item.Value;
                }
                else
                {
                    // The comment fallback is used only when Text is blank; a Text with no entry
                    // for this type or language does not fall back to Kommentar.
                    if (strTyp == "DefaultKommentar")
                    {
                        if (strKomment.Trim().Length > 0)
                            return bConvertToJson ? SaTextExt.ConvertToJsonString(LangUtils.TranslateCond_L(strKomment, strLang)) : LangUtils.TranslateCond_L(strKomment, strLang);
                    }
                }
            }
            return "";
        }

        /// <summary>
        /// Die Json-Datei der anlagen-Ebene beinhaltet alle Spracheinträge. Da wir diese 
        /// alle in den Json-Dateien einfügen, müssen wir separate Text-Converter verwenden.
        /// Plan-Json-Dateien geht einfach (siehe oben) aber die tieferen Ebene sind extrem langsam
        /// an zu legen.
        /// </summary>
        public static string BuildTextFrom(string strTyp, LangUtilsDyn instLang,
    IXRIRIO.GrafPro.BACnet.IBACnet_Object_MultiLanguage dp, bool bConvertToJson = true)
        {
            // Does the same selection as the overload above, but takes a prepared LangUtilsDyn
            // instance instead of a language string. It escapes with
            // ConvertToJsonStringInProjectJsonFile, so the caller controls which converter is used
            // for each language.
            if (dp != null)
            {
                string strKomment = dp.Kommentar;
                string strText = dp.Text.Trim();
                if (strText.Length > 0)
                {
                    SaTextExt textExt = new SaTextExt(strText);
                    SaTextExtObject.TextItem.TextLangItem item = textExt.GetText(strTyp, instLang);
                    if (item != null)
                         return bConvertToJson ? SaTextExt.ConvertToJsonStringInProjectJsonFile(item.Value) : item.Value;
                }
                else
                {
                    if (strTyp == "DefaultKommentar")
                    {
                        if (strKomment.Trim().Length > 0)
                            return bConvertToJson ? SaTextExt.ConvertToJsonStringInProjectJsonFile(instLang.TranslateCond(strKomment)) : instLang.TranslateCond(strKomment);
                    }
                }
            }
            return "";
        }

        /// <summary>
        /// Maps a data point ID to its visibility dependency as a pair of 8-digit hex strings, e.g.
        /// ID 0x12 with VisuMask 3 gives ("0x00000012", "0x00000003"). A null dictionary or a
        /// missing entry gives ("", ""), and callers detect that case by the empty Key.
        /// </summary>
        private KeyValuePair<string, string> CalcVisibiltyDependency(uint uiIdDP, Dictionary<uint, DpInfo.SourceDpVisibilityDependency> dicVisibilityDependencies)
        {
            if (dicVisibilityDependencies != null)
            {
                if (dicVisibilityDependencies.ContainsKey(uiIdDP))
                {
                    DpInfo.SourceDpVisibilityDependency dependency = dicVisibilityDependencies[uiIdDP];
                    KeyValuePair<string, string> retValue = new KeyValuePair<string, string>("0x" + dependency.ID.ToString("X8"), "0x" + dependency.VisuMask.ToString("X8"));
                    return retValue;
                }
            }
            return new KeyValuePair<string, string>("", "");
        }
        /// <summary>
        /// Fills wkv.TabKonfig with generated JSON for the "TF" visu type and reports every error
        /// in a message box instead of throwing. The return value is always an empty StringBuilder,
        /// so results reach the caller only through the lists inside wkv. m_tmpInfoDP holds the
        /// DpInfo of the Anlage while the call runs and is cleared in finally.
        /// </summary>
        public StringBuilder CreateWebKonfigurationDateien(PluginAnlageVisualization.WebKonfigurationVisualization wkv,
                                                            string strNameAnlage, object oItemVisu, bool bCreateFile,
                                                            uint uiStationBuild, DateTime dtCreationSymTab)
        {
            try
            {
                //
                // Common: Inits
                //
                CSaGPItemVisuObjektEnum itemVisu = oItemVisu as CSaGPItemVisuObjektEnum;
                // itemVisu is null both when oItemVisu is null and when it has another type; that
                // case is passed to Func.CHECK with code 10100.
                Func.CHECK(itemVisu == null, 10100);
                //
                Anlage oAnl = IXRIRIO.GrafPro.Daten.GetProjekt(strNameAnlage);
                Func.CHECK(oAnl == null, 10000, strNameAnlage);
                DpInfo dpInfo = oAnl.FbCfg.CreateDpInfo(false) as DpInfo;
                //
                // Spezielle Init
                //
                m_tmpInfoDP = dpInfo;
                // "SVG-Block" is built once per temp cache, so later calls that share the same
                // cache reuse the table and skip the hierarchy walk.
                if (!m_tmpInfoDP.SymtabCreation_TempCache.ContainsKey("SVG-Block"))
                {
                    Hashtable tableVisu = new Hashtable();
                    // The timer only feeds the debug trace message below.
                    Stopwatch timer = new Stopwatch();
                    timer.Start();
                    List<CSaGPItemVisuObjektEnum> list = oAnl.VISUAL_ENUM.GetListVisuObjects();
                    // The table is filled only when the Anlage has exactly one visu object;
                    // otherwise an empty table is still cached under "SVG-Block".
                    if( list.Count == 1)
                    {
                        //
                        // Create list of all DIOs
                        //
                        Hashtable tabVisuData = list[0].GetTabDatenBlaetter();
                        ArrayList hierarchie = TreeViewVisuPMHierarchie.DeserializeVisuHierarchie(list[0].Hierachie);
                        List<KeyValuePair<string, ItemDpVisuGrid>> listGridItems = new List<KeyValuePair<string, ItemDpVisuGrid>>();
                        // A null hierarchy leaves listGridItems empty, which also yields an empty
                        // table.
                        if (hierarchie != null)
                            ProxyDataGrafikEditor.CreateListVisuObjectFromHierachie(listGridItems, tabVisuData, hierarchie, "");
                        foreach (KeyValuePair<string, ItemDpVisuGrid> pair in listGridItems)
                        {
                            IDKenner kenner = IdMgr.GetKennerFromID( pair.Value.ID );
                            // Only IDs whose kenner is Var_32Bit_DIO are kept, keyed by ID. When
                            // an ID appears more than once, the first name and comment found are
                            // used.
                            if (kenner == IDKenner.Var_32Bit_DIO)
                            {
                                if (!tableVisu.ContainsKey(pair.Value.ID))
                                {
                                    tableVisu.Add(pair.Value.ID, new ItemDpObject(pair.Value.ID, pair.Value.Name, IDKenner.Var_32Bit_DIO.ToString(), pair.Value.Kommentar, "", ""));
                                }
                            }
                        }
                    }
                    string str = timer.GetSplitTimeInMilliseconds().ToString("f3");
                    GProTraceMsg.Debug.Send("CreateWebKonfigurationDateien(): Create List VisuData = "+ str +" ms");

                    m_tmpInfoDP.SymtabCreation_TempCache.Add("SVG-Block", tableVisu);
                }
                //
                // Jede Bild braucht eigenen Bereich
                //
                if (itemVisu.Typ == "GF")
                {
                    // A "GF" item is rejected here; the outer catch turns this into a message box,
                    // and the caller still receives the empty result.
                    throw new NotSupportedException("CreateWebKonfigurationDateien(): itemVisu.Typ ==> GF is not supported");
                }
                else if (itemVisu.Typ == "TF")
                {
                    //
                    // Create the Config-Data
                    //
                    if (wkv != null && wkv.TabKonfig.Count > 0 )
                    {
                        // Each address key in TabKonfig is handled on its own. A key starting with
                        // "6610" gets one entry with an empty IdentLang from
                        // CreateJsonFromConfig6610. Any other key gets one entry per enabled
                        // language from CreateJsonFromConfigGE6611. Entries are appended to the
                        // lists already there, so calling this twice with the same wkv adds them
                        // twice.
                        foreach (KeyValuePair<string, List<PluginAnlageVisualization.WebKonfigurationVisualization.DataProjectJason>> pairIPAdr in wkv.TabKonfig)
                        {
                            //
                            // Test, ob die Project.JSON-Datei geschrieben werden muss.
                            //
                            if (pairIPAdr.Key.StartsWith("6610"))
                            {
                                PluginAnlageVisualization.WebKonfigurationVisualization.DataProjectJason prjJson = new PluginAnlageVisualization.WebKonfigurationVisualization.DataProjectJason();
                                prjJson.IdentLang = "";
                                prjJson.Data.Append(CreateJsonFromConfig6610(oAnl, dpInfo, itemVisu, uiStationBuild, dtCreationSymTab));
                                pairIPAdr.Value.Add(prjJson);
                            }
                            else
                            {
                                // In each pair of EnumSupportedLanguage, the Key is the identifier
                                // given to LangUtilsDyn, Value.Key says whether the language is
                                // enabled, and Value.Value is stored as IdentLang.
                                foreach( KeyValuePair<string, KeyValuePair<bool, string>> pairLang in GrafProDpTextProperties.EnumSupportedLanguage )
                                {
                                    string strIdentLang = pairLang.Key;
                                    KeyValuePair<bool, string> pairSupportedLang = pairLang.Value;
                                    if( pairSupportedLang.Key)
                                    {
                                        LangUtilsDyn langConverter = null;
                                        // A language whose converter cannot be constructed is
                                        // reported and skipped, and the remaining languages are
                                        // still generated.
                                        try
                                        {
                                            langConverter = new LangUtilsDyn(strIdentLang);
                                        }
                                        catch (Exception ex)
                                        {
                                            MessageBox.Show(ex.Message);
                                        }
                                        if (langConverter != null)
                                        {
                                            PluginAnlageVisualization.WebKonfigurationVisualization.DataProjectJason prjJson = new PluginAnlageVisualization.WebKonfigurationVisualization.DataProjectJason();
                                            prjJson.IdentLang = pairSupportedLang.Value;
                                            prjJson.Data.Append(CreateJsonFromConfigGE6611(langConverter, oAnl, dpInfo, itemVisu, uiStationBuild, dtCreationSymTab));
                                            pairIPAdr.Value.Add(prjJson);
                                        }
                                    }
                                }
                            }
                        }
                    }
                    //
                    // Test, ob die JS-Datei geschrieben werden muss:
                    // bisher ist diese aus der 6670er abgeleitet
                    //
                    if( bCreateFile )
                    {
                        // This throws only after the config entries above were appended, so wkv
                        // keeps them even though the user sees an error.
                        throw new NotSupportedException("CreateWebKonfigurationDateien(): TF Flag CreateFile (TRUE) is not supported");
                    }
                }
            }
            catch (Exception ex)
            {
                 // Every failure in this method ends here, and the caller gets the same empty
                 // result as on success.
                 MessageBox.Show("ERROR-CreateWebKonfigurationsDateien(): " + ex.Message);
            }
            finally
            {
                // Cleared in every case so no later code works with the DpInfo of this call.
                m_tmpInfoDP = null;
            }
            // Always empty; the generated data was placed into wkv above.
            return new StringBuilder("");
        }

        private StringBuilder CreateJavaScriptFromConfig(IXRIRIO.GrafPro.DataBase.Anlage oAnl, IXRIRIO.GrafPro.DataBase.DpInfo dpInfo, CSaGPItemVisuObjektEnum itemVisu)
        {
            //
            // Create the Flg-Data
            //
            InterpretKeyWordWebFiles keyInterpreter = new InterpretKeyWordWebFiles(dpInfo);

            // Builds one JavaScriptPlan per data sheet that has config XML and renders all plans
            // together through jsHead at the end.
            JavaScriptKonfiguration jsHead = new JavaScriptKonfiguration();
            //
            // Find alle Datenblätte
            //
            Hashtable tabDB = null;

            // Data sheets cached on dpInfo for this visu object take precedence. The object's own
            // table is used when no cached entry exists or when the cached entry is not a
            // Hashtable.
            if( dpInfo.TabVisuCfgDatenblaetter.ContainsKey(itemVisu.IdentGuid))
                tabDB = dpInfo.TabVisuCfgDatenblaetter[itemVisu.IdentGuid] as Hashtable;
            if (tabDB == null)
                tabDB = itemVisu.GetTabDatenBlaetter();

            // Plan numbers start at 1 and follow Hashtable enumeration order, which is not
            // insertion order, so numbering is not tied to the order in which the sheets were
            // stored.
            uint uiBildNr = 0;
            IDictionaryEnumerator edb = tabDB.GetEnumerator();
            while (edb.MoveNext())
            {
                string strDBGuid = (string)edb.Key;
                CSaGPItemVisuObjektData itemDB = edb.Value as CSaGPItemVisuObjektData;
                // Sheets without config XML are skipped and use no plan number.
                if (!(itemDB == null || itemDB.VisuCfgValue.Length <= 0))
                {
                    //
                    // Create the Plan-Data
                    //
                    uiBildNr++;
                    JavaScriptPlan jsPlan = new JavaScriptPlan(uiBildNr, itemDB.NamePlan);
                    // TabPlaene is keyed by the plan number, which is unique because uiBildNr only
                    // grows.
                    jsHead.TabPlaene.Add(jsPlan.BNr, jsPlan);
                    //
                    // Parse the XML-Data and find alle dios und special
                    //
                    try
                    {
                        // EnumSvgCfgInDoc gives each configured SVG element under its guid;
                        // elements without ConfigData are ignored below.
                        SvgXDocument svgDoc = new SvgXDocument(XDocument.Parse(itemDB.VisuCfgValue));
                        Dictionary<string, SvgCfgElementXml> tabAnimation = svgDoc.EnumSvgCfgInDoc();
                        Dictionary<string, SvgCfgElementXml>.Enumerator etabA = tabAnimation.GetEnumerator();
                        while (etabA.MoveNext())
                        {
                            string strIdentGuid = etabA.Current.Key;
                            SvgCfgElementXml svgCfgEle = etabA.Current.Value;
                            if (!(svgCfgEle == null || svgCfgEle.ConfigData == null))
                            {
                                //
                                // Test on allowed IDBVaraibel
                                //
                                bool bAllowed = false;
                                // The keyword test is a substring match on Ident, so any Ident
                                // that contains one of these three names qualifies.
                                List<string> keyWords = new List<string>();
                                keyWords.Add("SAOB_AnalogValue");
                                keyWords.Add("SAOB_BinaryValue");
                                keyWords.Add("SAOB_AnalogParaValue");
                                foreach( string strKeyWord in keyWords )
                                {
                                    if (svgCfgEle.Ident.Contains(strKeyWord))
                                    {
                                        bAllowed = true;
                                        break;
                                    }
                                }
                                if (bAllowed)
                                {
                                    XAttribute attId = svgCfgEle.ConfigData.Attribute(SvgXDocument.IXRIRIO_XNAME("id"));
                                    // The data point ID comes from the "id" attribute in the
                                    // IXRIRIO namespace of the element's config data.
                                    uint uiIDDP = GpConvert.ToUInt(attId.Value);
                                    string strIpAdr = dpInfo.GetIpAdresseFromDP(uiIDDP);
                                    // Data points without an IP address get no JavaScript.
                                    if (strIpAdr.Trim().Length > 0)
                                    {
                                        // Instructions run only when AddDP returns an address. One
                                        // interpreter serves every element, so plan number, LNr
                                        // and ID are set again before each run so that its output
                                        // refers to the right data point.
                                        IPAddress ipAdr = jsPlan.AddDP(strIpAdr, uiIDDP);
                                        if (ipAdr != null)
                                        {
                                            XAttribute attJS = svgCfgEle.ConfigData.Attribute(SvgXDocument.IXRIRIO_XNAME("buildJavaSript"));
                                            // The instructions come from the "buildJavaSript"
                                            // attribute, spelled that way in the config data.
                                            IxririoCfgFormatListItem javaScriptInstructions = new IxririoCfgFormatListItem(attJS.Value);
                                            keyInterpreter.BNr = jsPlan.BNr;
                                            keyInterpreter.LNr = ipAdr.LNr;
                                            keyInterpreter.ID = uiIDDP;
                                            IxririoCfgFormatListItem.DoListInstruction(javaScriptInstructions.ListInstruction, svgCfgEle, keyInterpreter);
                                        }
                                    }
                                }
                            }
                        }
                        //
                        // SVG created and save it
                        //
                        SvgNet.SvgElements.SvgSvgElement document = SvgNet.SvgFactory.LoadFromXML(svgDoc, null) as SvgNet.SvgElements.SvgSvgElement;
                        // The defs table must exist before the converter is built, because the
                        // converter is constructed from document.TabDefs.
                        document.CreateDefsTab();
                        SvgJQueryConverter jqc = new SvgJQueryConverter(document.TabDefs);
                        // These attribute names are registered as keys of IgnoredGPAtt; only the
                        // keys are used, so the values are null.
                        jqc.IgnoredGPAtt.Add("GP_ident", null);
                        jqc.IgnoredGPAtt.Add("GP_guid", null);
                        jqc.IgnoredGPAtt.Add("GP_size", null);
                        jqc.IgnoredGPAtt.Add("GP_eleNr", null);
                        jqc.IgnoredGPAtt.Add("GP_cfg", null);
                        jqc.IgnoredGPAtt.Add("p1", null);
                        jqc.IgnoredGPAtt.Add("xmlns", null);

                        SL_SvgObjectLib.Bindings.SvgConverter svgConverter = jqc;
                        // Conversion fills svgConverter.JavaScript, which becomes the JavaScript
                        // of this plan.
                        document.ConvertSvgTo(svgConverter);
                        //
                        // Resume JS-Code
                        //
                        jsPlan.JavaScript = svgConverter.JavaScript.ToString();
                    }
                    catch (Exception ex)
                    {
                        // A failing sheet is reported in a WPF message box and the loop goes on
                        // with the next sheet. The plan stays in TabPlaene without JavaScript
                        // assigned from this sheet.
                        string msg = "Exception: " + ex.Message;
                        msg += "\r\n\r\nIf this exception mentions an invalid 'x' character, it may well be that a (presumed) bug in the XML libraries is preventing the specified DTD from being parsed properly.  Removing the DTD from the document's DOCTYPE tag may help.";
                        System.Windows.MessageBox.Show(msg, "Unable to load document.", System.Windows.MessageBoxButton.OK);
                    }
                }
            }
            //
            // Javascript fertigstellen
            //
            return jsHead.CreateJavaScript();
        }
        
        /// <summary>
        /// Merges the Oskar pair of a data point with its visibility dependency. Without dataOskar,
        /// the dependency (or an empty pair) is used. An Oskar pair with an empty Key is replaced
        /// by a dependency that exists. A non-empty Oskar pair is replaced by an existing
        /// dependency only when Registry.Daten.OverwriteOskarRules is set.
        /// </summary>
        private KeyValuePair<string, string> CalcOskarComplete(IOskarData dataOskar, uint uiID, Dictionary<uint, DpInfo.SourceDpVisibilityDependency> dicVisibilityDependencies)
        {
            KeyValuePair<string, string> pairOskar = dataOskar != null ? dataOskar.CalcOskar() : new KeyValuePair<string, string>("", "");
            if( dataOskar == null )
                pairOskar = CalcVisibiltyDependency(uiID, dicVisibilityDependencies);
            else
            {
                if( string.IsNullOrEmpty(pairOskar.Key))
                {
                    KeyValuePair<string, string> pairDep = CalcVisibiltyDependency(uiID, dicVisibilityDependencies);
                    if (!string.IsNullOrEmpty(pairDep.Key))
                        pairOskar = pairDep;
                }
                else
                {
                    KeyValuePair<string, string> pairDep = CalcVisibiltyDependency(uiID, dicVisibilityDependencies);
                    if (!string.IsNullOrEmpty(pairDep.Key))
                    {
                        if (IXRIRIO.GrafPro.Registry.Daten.OverwriteOskarRules)
                            pairOskar = pairDep;
                    }
                }
            }
            return pairOskar;
        }
        /// <summary>
        /// Reads the "VisibilityDependency" property from the visu object's Eigenschaften, decodes
        /// it with SFU.DecodeFromHexString and deserializes the result as JSON into a dictionary
        /// keyed by data point ID. The result is null for a null item, a blank property or any
        /// failure in decoding or parsing.
        /// </summary>
        private Dictionary<uint, DpInfo.SourceDpVisibilityDependency> GetTabVisibilityDependency(CSaGPItemVisuObjektEnum itemCfg)
        {
            Dictionary<uint, DpInfo.SourceDpVisibilityDependency> tabDependency = null;
            if (itemCfg != null)
            {
                try
                {
                    // TypeNameHandling.None makes Json.NET ignore type names embedded in the text,
                    // so only the declared dictionary type is built.
                    JsonSerializerSettings settings = new JsonSerializerSettings
                    {
                        NullValueHandling = NullValueHandling.Include,
                        TypeNameHandling = TypeNameHandling.None
                    };
                    Ixririo_BACnetXmlAtt attVisu = new Ixririo_BACnetXmlAtt(itemCfg.Eigenschaften);
                    string dep = attVisu.GetBACnetProp("VisibilityDependency");
                    if (!string.IsNullOrWhiteSpace(dep))
                    {
                        string strOrg = SFU.DecodeFromHexString(dep);
                        tabDependency = JsonConvert.DeserializeObject(strOrg, typeof(Dictionary<uint, DpInfo.SourceDpVisibilityDependency>), settings) as Dictionary<uint, DpInfo.SourceDpVisibilityDependency>;
                    }
                }
                catch (Exception)
                {
                    tabDependency = null;
                }
            }
            return tabDependency;
        }
        /// <summary>
        /// Reads an ID order from the property strIdent of Eigenschaften in the form "(a;b;c)".
        /// Spaces are removed first, so "( 1; 2;3 )" gives [1, 2, 3]. A value without both
        /// parentheses, or "()", gives an empty list. Empty segments, as in "(1;;2)", are still
        /// passed to GpConvert.ToUInt.
        /// </summary>
        private List<uint> GetSortReihenfolgeFrom(string strIdent, CSaGPItemVisuObjektEnum oVisu)
        {
            List<uint> listSortReihe = new List<uint>();
            Ixririo_BACnetXmlAtt attVisu = new Ixririo_BACnetXmlAtt(oVisu.Eigenschaften);
            string strReihenfolge = attVisu.GetBACnetProp(strIdent);
            strReihenfolge = strReihenfolge.Replace(" ", "");
            if (strReihenfolge.StartsWith("(") && strReihenfolge.EndsWith(")") && strReihenfolge.Length - 2 > 0)
            {
                strReihenfolge = strReihenfolge.Substring(1, strReihenfolge.Length - 2);
                string[] astrReihe = strReihenfolge.Split(new char[] { ';' });
                foreach (string strIDx in astrReihe)
                    listSortReihe.Add(GpConvert.ToUInt(strIDx));
            }
            return listSortReihe;
        }
        /// <summary>
        /// Gives the IDs of a data sheet in row order, which can serve as a sort order. The list is
        /// empty when the sheet does not exist, and rows that do not convert to ItemDpVisuGrid are
        /// skipped.
        /// </summary>
        private List<uint> GetSortReihenfolgeFromDatenblatt(string strDatenblattGuid, CSaGPItemVisuObjektEnum oVisu)
        {
            List<uint> listSortReihe = new List<uint>();
            CSaGPItemVisuObjektData itemDatenblatt = oVisu.GetDatenBlatt(strDatenblattGuid);
            if (itemDatenblatt != null)
            {
                //
                // Create the Flg-Data
                //
                List<object> visuData = FormVisuGrafik.DeserializeVisuData(itemDatenblatt.VisuCfgValue);
                foreach (object oVisuItem in visuData)
                {
                    ItemDpVisuGrid itemDp = ItemDpVisuGrid.ConvertTo(oVisuItem, typeof(ItemDpVisuGrid)) as ItemDpVisuGrid;
                    if (itemDp != null)
                        listSortReihe.Add(itemDp.ID);
                }

            }
            return listSortReihe;
        }

        private void HelperLParaKennlinieKommentar(Dictionary<uint, KeyValuePair<string, string>> tabLParaHelperKommentar,
            uint uiIdFB, uint uiEANr, CSaGPItemListenParameter oLPara, IDpInfo info)
        {
            //
            // Kommentar der Parameter für die korrekte Beschriftung
            //
            if (!tabLParaHelperKommentar.ContainsKey(oLPara.ID))
            {
                IFbData fbData = info.GetTabInfoObject(uiIdFB) as IFbData;
                if (fbData != null && fbData.OValue is CSaGPItemFunktionsbaustein)
                {
                    string str1 = oLPara.Kommentar;
                    XML_Input oIn1 = ((CSaGPItemFunktionsbaustein)fbData.OValue).Input((int)uiEANr);
                    if (oIn1 != null)
                        tabLParaHelperKommentar.Add(oLPara.ID, new KeyValuePair<string, string>(str1, oIn1.Bezeichnung));
                    else
                        tabLParaHelperKommentar.Add(oLPara.ID, new KeyValuePair<string, string>(str1, ""));
                }
            }
        }

        /// <summary>
        /// Appends one JSON array element for a grid item to sbJsonFile and records each ID it
        /// writes in tabIdsDP, keeping the first object stored for an ID. iIdx counts written
        /// elements, and a separating comma is written only while iIdx &gt; 1. With a start value
        /// of 1, the first element gets no comma and later ones do; with 0, the first two elements
        /// would have no comma between them.
        /// </summary>
        private void WriteDPinJsonFromConfig(ref int iIdx, string strEinschub, ItemDpVisuGrid itemDP, IDpInfo info, Dictionary<uint, object> tabIdsDP, StringBuilder sbJsonFile, LangUtilsDyn instLang = null)
        {
            IDKenner kenner = IdMgr.GetKennerFromID(itemDP.ID);
            // Items of kind AX, MX or Ersatzwert are written as an object that maps a list
            // parameter ID to its value IDs. If the item is not a CSaGPItemListenParameter, or its
            // value field is empty, nothing is written and iIdx stays unchanged.
            if (kenner == IDKenner.Var_32Bit_AX || kenner == IDKenner.Var_32Bit_MX || kenner == IDKenner.Par_32Bit_Ersatzwert)
            {
                //
                // XI: Kennlinien werden als Liste verwendet!
                // Helfer, um die Kommentare zu erhalten, da hierbei der GrafProItemID verwendet wird!
                // Diese kann mehrfach vorkommen!
                //
                DpInfo.DpData dpData = info.GetTabInfoObject(itemDP.ID) as DpInfo.DpData;
                if (dpData != null)
                {
                    if (dpData.Value is CSaGPItemListenParameter)
                    {
                        CSaGPItemListenParameter itemPara = (CSaGPItemListenParameter)dpData.Value;
                        TabParaField paraValues = itemPara.WerteFeld;
                        if (paraValues.Count > 0)
                        {
                            if (iIdx > 1)
                                sbJsonFile.AppendLine(",");
                            iIdx++;
                            sbJsonFile.Append(strEinschub);
                            sbJsonFile.AppendLine("  {");
                            sbJsonFile.Append(strEinschub);
                            // The object has the form { "0x00000010": [ "0x...", ... ] }, with one
                            // quoted 8-digit hex ID per entry of the value field.
                            sbJsonFile.AppendLine("     \"0x" + itemPara.Id.ToString("X8") + "\":");
                            sbJsonFile.Append(strEinschub);
                            sbJsonFile.AppendLine("     [");
                            if (!tabIdsDP.ContainsKey(itemPara.Id))
                                tabIdsDP.Add(itemPara.Id, itemDP);
                            // Entries are read by the keys 1 to Count; keys missing from the field
                            // are skipped.
                            for (int iLPara = 1; iLPara <= paraValues.Count; iLPara++)
                            {
                                if (paraValues.ContainsKey((uint)iLPara))
                                {
                                    TabParaFieldItem tpfItem = (TabParaFieldItem)paraValues[(uint)iLPara];
                                    sbJsonFile.Append(strEinschub);
                                    sbJsonFile.Append("        \"0x" + tpfItem.ItemId.ToString("X8") + "\"");
                                    // A comma follows every entry except the one at position
                                    // Count.
                                    sbJsonFile.AppendLine(iLPara != paraValues.Count ? "," : "");


                                    //
                                    // käme vor, dass der gleiche Eintrag mehrfach innerhlab der Kennlinie verwendet wird -> auf den ersten achten ...
                                    //
                                    if (!tabIdsDP.ContainsKey(tpfItem.ItemId))
                                    {
                                        // The label uses instLang when it is given and the static
                                        // LangUtils otherwise. A blank comment is replaced by the
                                        // 1-based position, e.g. "3" for the third entry.
                                        string strTextKommentar = tpfItem.Kommentar;
                                        string strKom;
                                        if (instLang != null)
                                            strKom = strTextKommentar.Trim().Length > 0 ? instLang.TranslateCond(strTextKommentar) : iLPara.ToString();
                                        else
                                            strKom = strTextKommentar.Trim().Length > 0 ? LangUtils.TranslateCond(strTextKommentar) : iLPara.ToString();
                                        //
                                        // Der Index von itemPara.Id wird unter dem anderen Typ gespeichert, um die eindeutige IDs zu haben!
                                        //
                                        ItemLParaElemVisuGrid itemLPara = new ItemLParaElemVisuGrid(-1, tpfItem.ItemId, itemPara.Name, strKom, itemDP, tpfItem.Eigenschaften);
                                        // Recorded under the entry's own ItemId, with the parent
                                        // parameter name and grid item attached, so each ID maps
                                        // to its own entry.
                                        tabIdsDP.Add(tpfItem.ItemId, itemLPara);
                                    }
                                }
                            }
                            // Closes the array and the object; the separator before the next
                            // element is added on the next call.
                            sbJsonFile.Append(strEinschub);
                            sbJsonFile.AppendLine("     ]");
                            sbJsonFile.Append(strEinschub);
                            sbJsonFile.Append("  }");
                        }
                    }
                }
            }
            else
            {
                // All other kinds are written as a single quoted hex ID, e.g. ID 0x2A gives
                // "0x0000002A".
                if (iIdx > 1)
                    sbJsonFile.AppendLine(",");
                sbJsonFile.Append(strEinschub);
                sbJsonFile.Append("  \"0x" + itemDP.ID.ToString("X8") + "\"");
                iIdx++;
                //
                // goup by ID!
                //
                if (!tabIdsDP.ContainsKey(itemDP.ID))
                    tabIdsDP.Add(itemDP.ID, itemDP);
            }

        }

    }
}
