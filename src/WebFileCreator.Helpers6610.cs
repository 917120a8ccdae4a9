/*
 * Builds the hierarchy part of a JSON project file and the field tail that describes one data
 * point in format 6610. HelperCreateJsonFromConfig6610 walks an ItemNodeVisuHierarchie
 * recursively. It writes each sub-node as a named object and each data sheet or graphic as a named
 * array, indenting three more spaces per level. Every key passes through
 * HandleDuplicateHierarchieName, which keeps per-group name counters in
 * m_tabHandleDuplicateHierarchieName; InitHandleDuplicateHierarchieName resets those counters and
 * picks the grouping. HelperCreateJsonMakeIdBlock6610 builds the comma-prefixed fields for one
 * data point or parameter, caches them per id and station, and records every station it resolves
 * in the caller's tabStationToIP.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using IXRIRIO.GrafPro.DataBase;
using static IXRIRIO.GrafPro.DataBase.DpInfo;
using SaPluginInterface;
using static ObsaNor.TreeViewVisuPMHierarchie;
using IXRIRIO.GrafPro.Bibliothek;
using IXRIRIO.GrafPro.BACnet;
using System.Linq;
using IXRIRIO.E33_Utils.GrafPro;
using IXRIRIO.GrafPro.Datentypen;
using IXRIRIO.GrafPro.DbUtils;
using IXRIRIO.E33_Utils;

namespace ObsaNor
{
    /// <summary>
    /// 
    /// </summary>
    partial class WebFileCreator
    {
        /// <summary>
        /// 
        /// </summary>
        /// <param name="bHandleDuplicateOnLevel"></param>
        private void InitHandleDuplicateHierarchieName(bool bHandleDuplicateOnLevel = false)
        {
            // The flag picks the grouping key in HandleDuplicateHierarchieName. When true, names
            // are counted separately for each hierarchy collection (its hash string). When false,
            // every name in the file shares the single "ALL" group.
            m_bHandleDuplicateOnLevel = bHandleDuplicateOnLevel;

            // The inner counter dictionaries of the previous table are emptied before the outer
            // table is replaced, so a new walk starts with no names seen.
            if (m_tabHandleDuplicateHierarchieName != null)
            {
                foreach (var Dic in m_tabHandleDuplicateHierarchieName) Dic.Value.Clear();
            }
            
            m_tabHandleDuplicateHierarchieName = new Dictionary<string, Dictionary<string, int>>();
        }


        /// <summary>
        /// erstellt einen unique string aus Name & GetHashCode einer Hirarchie/Ebene
        /// damit Hierarchienamen eindeutig bleiben
        /// </summary>
        /// <param name="strName">String</param>
        /// <param name="strHashLevel">String</param>
        /// <returns></returns>
        private string HandleDuplicateHierarchieName(string strName, string strHashLevel)
        {
            // For example, with the flag off, "Pumpe" under two different parents still counts as
            // a duplicate, because both land in the "ALL" group.
            string strGroup = m_bHandleDuplicateOnLevel ? strHashLevel : "ALL";

            // If the table was never initialised, this block is skipped. Every name, even its
            // first occurrence, then gets the GUID suffix at the end.
            if (m_tabHandleDuplicateHierarchieName != null)
            {
                if (!m_tabHandleDuplicateHierarchieName.ContainsKey(strGroup))
                    m_tabHandleDuplicateHierarchieName.Add(strGroup, new Dictionary<string, int>());

                Dictionary<string, int> tabCntPerName = m_tabHandleDuplicateHierarchieName[strGroup];
                // The first occurrence of a name in its group is returned unchanged, and its
                // counter starts at 0.
                if (!tabCntPerName.ContainsKey(strName))
                {
                    tabCntPerName.Add(strName, 0);
                    return strName;
                }

                #region fatal if create fails then create a guid
                string strResult = "";
                // The counter is stored on the base name, so each repeat gets the next number. The
                // second "Pumpe" becomes "Pumpe [DUP-001]" and the third "Pumpe [DUP-002]". D3
                // pads to three digits; from 1000 on the number simply has more digits.
                int iCount = tabCntPerName[strName];
                iCount++;
                strResult = strName + " [DUP-" + iCount.ToString("D3") + "]";
                tabCntPerName[strName] = iCount;
                // The generated name is registered as a name of its own, so a later real entry
                // with that exact text is also made unique. If the generated name already exists,
                // no further number is tried and the GUID suffix below is used instead.
                if (!tabCntPerName.ContainsKey(strResult))
                {
                    tabCntPerName.Add(strResult, 0);
                    return strResult;
                }
                #endregion
            }

            // This fallback is reached when the table is null or the numbered name collides. A new
            // GUID makes the key unique on every call.
            return strName + " [" + Guid.NewGuid().ToString() + "]";
        }

        /// <summary>
        /// Returns DP listns as JSON-Array string.
        /// Id format 6610 [ID, {'Type', 'Name', iHelpData01, iHelpData02, 'IdString', 'IPOIstr', 'KommEN', 'Arch'} ].
        /// </summary>
        /// <param name="objAnl">Anlage</param>
        /// <param name="info">IDpInfo</param>
        /// <param name="uiIdDP">UInt32</param>
        /// <param name="tabStationToIP">Hashtable</param>
        /// <param name="sbJsonFile">StringBuilder</param>
        /// <param name="uiStationBuild">UInt32</param>
        /// <returns></returns>
        private StringBuilder HelperCreateJsonMakeIdBlock6610(Anlage objAnl, IDpInfo info, uint uiIdDP
                                                              , Hashtable tabStationToIP, StringBuilder sbJsonFile, uint uiStationBuild)
        {
            // An empty result at the end means no branch produced fields. The default block
            // further down is then used, so the caller always receives the same leading field
            // layout.
            StringBuilder sbResult = new StringBuilder();

            // Anything that is not an IDpData with a non-null Value skips both branches and ends
            // in the default block.
            IDpData value = info.GetTabInfoObject(uiIdDP) as IDpData;
            if (value != null && value.Value != null)
            {
                if (value.Value is CSaGPItemDatenpunkt)
                {
                    #region Datenpunkt
                    CSaGPItemDatenpunkt nDP = (CSaGPItemDatenpunkt)value.Value;
                    uint uiStationQuelle = 0;
                    // The Source id points to the object that carries the station: an FbData, or
                    // else a ZpRefData or ModbusData. Any other object, or Source 0, leaves the
                    // station at 0, and then nothing is written here.
                    uint source = value.Source;
                    if (source != 0)
                    {
                        FbData data = info.GetTabInfoObject(source) as FbData;
                        if (data != null)
                        {
                            // TA 4335
                            uiStationQuelle = data.Station;
                        }
                        else
                        {
                            object oZpData = info.GetTabInfoObject(source);
                            if (oZpData != null)
                            {
                                // TA 4335
                                if (oZpData is ZpRefData) uiStationQuelle = ((ZpRefData)oZpData).Station;
                                else if (oZpData is ModbusData) uiStationQuelle = ((ModbusData)oZpData).Station;
                                // TA 4335 end
                            }
                            else { };
                        }
                    }
                    else { }

                    // TA 4335
                    if (uiStationQuelle != 0)
                    {
                        // The station is registered in the caller's table once, with a null value.
                        // Only the key matters here; it lets the caller collect every station the
                        // described points come from.
                        if (!tabStationToIP.ContainsKey(uiStationQuelle)) tabStationToIP.Add(uiStationQuelle, null);

                        // Cached text is looked up by empty prefix, point id, station and format
                        // "6610". On a hit, the BACnet properties are not read again.
                        StringBuilder sbCache = GetJsonDpDescriptionFromCache("", nDP.Id, uiStationQuelle, "6610", info);
                        if (sbCache == null)
                        {
                            // All values below come from the BACnet attribute set parsed from the
                            // point's Properties.
                            Ixririo_BACnetXmlAtt objAtt = new Ixririo_BACnetXmlAtt(nDP.Properties);

                            // Analog value layout: , "value", "unit", min, max, "SA", "station",
                            // "", "arch". The start value is quoted, while min and max are written
                            // as bare numbers.
                            if (nDP.Object_Type == BACnet_Object_Type.ANALOG_VALUE)
                            {
                                string strUnit = objAtt.GetBACnetProp("Units");
                                // The no-units marker becomes an empty unit; any other unit text
                                // is translated with LangUtils.Translate and argument 2.
                                if (strUnit == "$dim_no-units") strUnit = "";
                                else strUnit = IXRIRIO.E33_Utils.GrafPro.LangUtils.Translate(strUnit, 2);
                                double dValueOfDP = GpConvert.ToDouble(objAtt.GetBACnetProp("IniValue"));
                                double dValueMin = GpConvert.ToDouble(objAtt.GetBACnetProp("Min_Pres_Value"));
                                double dValueMax = GpConvert.ToDouble(objAtt.GetBACnetProp("Max_Pres_Value"));
                                bool bArch = GpConvert.ToBool(objAtt.GetBACnetProp("Arch"));

                                sbResult.Append(", \"");
                                // F5 gives five decimals, and any comma is replaced with a dot so
                                // the number is valid JSON under a culture with a decimal comma.
                                // For example, 21.5 formatted as "21,50000" becomes "21.50000".
                                sbResult.Append(dValueOfDP.ToString("F5").Replace(',', '.'));
                                sbResult.Append("\", \"");
                                sbResult.Append(strUnit);
                                sbResult.Append("\", ");
                                sbResult.Append(dValueMin.ToString("F5").Replace(',', '.'));
                                sbResult.Append(", ");
                                sbResult.Append(dValueMax.ToString("F5").Replace(',', '.'));
                                sbResult.Append(", \"SA\", \"");
                                sbResult.Append(uiStationQuelle.ToString());
                                sbResult.Append("\", \"\"");
                                sbResult.Append(", \"");
                                sbResult.Append(bArch ? "1" : "0");
                                sbResult.Append("\"");
                            }
                            else if (nDP.Object_Type == BACnet_Object_Type.BINARY_VALUE)
                            {
                                // Binary value layout: the start value, the 0 and 1 texts joined
                                // with StrSepEST, a fixed range 0 to 1, type "SB", the station, an
                                // empty field and the archive flag.
                                int iValueOfDP = GpConvert.ToInt(objAtt.GetBACnetProp("IniValue"));
                                string strNullText = info.TranslateEST(0, objAtt.GetBACnetProp("txt0"), null);
                                string strEinsText = info.TranslateEST(1, objAtt.GetBACnetProp("txt1"), null);
                                string strInOutMBTxt = strNullText + StrSepEST + strEinsText;
                                bool bArch = GpConvert.ToBool(objAtt.GetBACnetProp("Arch"));

                                sbResult.Append(", \"");
                                sbResult.Append(iValueOfDP.ToString());
                                sbResult.Append("\", \"");
                                sbResult.Append(strInOutMBTxt);
                                sbResult.Append("\", 0, 1, \"SB\", \"");
                                sbResult.Append(uiStationQuelle.ToString());
                                sbResult.Append("\", \"\"");
                                sbResult.Append(", \"");
                                sbResult.Append(bArch ? "1" : "0");
                                sbResult.Append("\"");
                            }
                            else if (nDP.Object_Type == BACnet_Object_Type.MULTI_STATE_VALUE)
                            {
                                int iValueOfDP = GpConvert.ToInt(objAtt.GetBACnetProp("IniValue"));
                                int iAnzahlMultiCnt = 0;
                                // TranslateEST returns the joined state texts and sets
                                // iAnzahlMultiCnt by reference. The range is written as 0 to count
                                // minus 1; with three states that is 0, 2.
                                StringBuilder InMBTxt = info.TranslateEST(ref iAnzahlMultiCnt, objAtt.GetBACnetPropMultiStateTxtList(), StrSepEST, null);
                                bool bArch = GpConvert.ToBool(objAtt.GetBACnetProp("Arch"));

                                sbResult.Append(", \"");
                                sbResult.Append(iValueOfDP.ToString());
                                sbResult.Append("\", \"");
                                sbResult.Append(InMBTxt.ToString());
                                sbResult.Append("\", ");
                                sbResult.Append((0).ToString());
                                sbResult.Append(", ");
                                sbResult.Append(iAnzahlMultiCnt - 1);
                                sbResult.Append(", \"");
                                // Here the type code comes from JsonTab.FieldShortKomEN.SM rather
                                // than a string literal. It is appended unquoted into the quotes
                                // already written around it.
                                sbResult.Append(JsonTab.FieldShortKomEN.SM);
                                sbResult.Append("\", \"");
                                sbResult.Append(uiStationQuelle.ToString());
                                sbResult.Append("\", \"\"");
                                sbResult.Append(", \"");
                                sbResult.Append(bArch ? "1" : "0");
                                sbResult.Append("\"");
                            }
                            else if (nDP.Object_Type == BACnet_Object_Type.IXRIRIO_PROP_ZEITPLANZEIT)
                            {
                                // The schedule time layout matches the binary layout with type
                                // "ZP". The seventh field, however, carries a schedule id instead
                                // of staying empty.
                                int iValueOfDP = GpConvert.ToInt(objAtt.GetBACnetProp("IniValue"));
                                string strNullText = info.TranslateEST(0, objAtt.GetBACnetProp("txt0"), null);
                                string strEinsText = info.TranslateEST(1, objAtt.GetBACnetProp("txt1"), null);
                                string strInOutMBTxt = strNullText + StrSepEST + strEinsText;
                                bool bArch = GpConvert.ToBool(objAtt.GetBACnetProp("Arch"));

                                sbResult.Append(", \"");
                                sbResult.Append(iValueOfDP.ToString());
                                sbResult.Append("\", \"");
                                sbResult.Append(strInOutMBTxt);
                                sbResult.Append("\", 0, 1, \"ZP\", \"");
                                sbResult.Append(uiStationQuelle.ToString());
                                // Only the first schedule id found for this point is written, as
                                // "0x" plus eight upper-case hex digits. For example, id 4660
                                // gives "0x00001234"; when there is none, the field stays empty.
                                List<uint> lstIDSchedule = info.GetIdScheduleFromZpRefId(nDP.Id);
                                if (lstIDSchedule.Count > 0) { sbResult.Append("\", \""); sbResult.Append("0x" + lstIDSchedule[0].ToString("X8")); }
                                else sbResult.Append("\", \"");
                                sbResult.Append("\"");
                                sbResult.Append(", \"");
                                sbResult.Append(bArch ? "1" : "0");
                                sbResult.Append("\"");
                            }

                            // Only non-empty results are cached. Object types not handled above
                            // produce nothing, so they fall to the default block each time and are
                            // never cached.
                            if (sbResult.Length > 0) SetJsonDpDescriptionToCache(sbResult, "", nDP.Id, uiStationQuelle, "6610", info);
                        }
                        else sbResult = sbCache;
                    }
                    #endregion
                }
                else if (value.Value is CSaGPItemParameter)
                {
                    #region Parameter
                    // Parameters have no Source. Their station is taken from the stations the
                    // parameter is used in, TabValueUsedInStation.
                    CSaGPItemParameter nPara = (CSaGPItemParameter)value.Value;
                    uint uiStationQuelle = 0;
                    #region search station

                    // PA kann auf mehreren Stationen am Leben sein, zuerst versuchen eine Station in der aktuellen Station zu finden
                    if (value.TabValueUsedInStation.ContainsKey(uiStationBuild)) uiStationQuelle = uiStationBuild;
                    else
                    {
                        // When the station being built is not among the keys, the first non-zero
                        // key in enumeration order is used. If the table is empty or holds only 0,
                        // the station stays 0 and nothing is written.
                        IDictionaryEnumerator enStation = value.TabValueUsedInStation.GetEnumerator();
                        while (enStation.MoveNext())
                        {
                            uiStationQuelle = (uint)enStation.Key;
                            if (uiStationQuelle != 0) break;
                        }
                    }
                    #endregion end search station

                    if (uiStationQuelle != 0)
                    {
                        // This is the same one-time station registration and cache lookup as for
                        // data points, keyed by the parameter's id.
                        if (!tabStationToIP.ContainsKey(uiStationQuelle)) tabStationToIP.Add(uiStationQuelle, null);

                        StringBuilder sbCache = GetJsonDpDescriptionFromCache("", nPara.Id, uiStationQuelle, "6610", info);
                        if (sbCache == null)
                        {
                            Ixririo_BACnetXmlAtt objAtt = new Ixririo_BACnetXmlAtt(nPara.Properties);

                            // Parameter blocks always write an empty value field and have no
                            // archive field, so they are one field shorter than data point blocks.
                            // The type codes are PA, PB and PM here, and AL, BL and ML for the
                            // BASIS_PA kinds.
                            if (nPara.Object_Type == BACnet_Object_Type.ANALOG_VALUE)
                            {
                                string strUnit = objAtt.GetBACnetProp("Units");
                                if (strUnit == "$dim_no-units") strUnit = "";
                                else strUnit = IXRIRIO.E33_Utils.GrafPro.LangUtils.Translate(strUnit, 2);
                                double dValueMin = GpConvert.ToDouble(objAtt.GetBACnetProp("Min_Pres_Value"));
                                double dValueMax = GpConvert.ToDouble(objAtt.GetBACnetProp("Max_Pres_Value"));

                                sbResult.Append(", \"");
                                sbResult.Append("");
                                sbResult.Append("\", \"");
                                sbResult.Append(strUnit);
                                sbResult.Append("\", ");
                                sbResult.Append(dValueMin.ToString("F5").Replace(',', '.'));
                                sbResult.Append(", ");
                                sbResult.Append(dValueMax.ToString("F5").Replace(',', '.'));
                                sbResult.Append(", \"PA\", \"");
                                sbResult.Append(uiStationQuelle.ToString());
                                sbResult.Append("\", \"\"");
                            }
                            else if (nPara.Object_Type == BACnet_Object_Type.BINARY_VALUE)
                            {
                                string strNullText = info.TranslateEST(0, objAtt.GetBACnetProp("txt0"), null);
                                string strEinsText = info.TranslateEST(1, objAtt.GetBACnetProp("txt1"), null);
                                string strInOutMBTxt = strNullText + StrSepEST + strEinsText;

                                sbResult.Append(", \"");
                                sbResult.Append("");
                                sbResult.Append("\", \"");
                                sbResult.Append(strInOutMBTxt);
                                sbResult.Append("\", 0, 1, \"PB\", \"");
                                sbResult.Append(uiStationQuelle.ToString());
                                sbResult.Append("\", \"\"");
                            }
                            else if (nPara.Object_Type == BACnet_Object_Type.MULTI_STATE_VALUE)
                            {
                                int iAnzahlMultiCnt = 0;
                                // As with data points, the maximum is the number of state texts
                                // minus 1; with four texts the range is 0, 3.
                                StringBuilder InMBTxt = info.TranslateEST(ref iAnzahlMultiCnt, objAtt.GetBACnetPropMultiStateTxtList(), StrSepEST, null);

                                sbResult.Append(", \"");
                                sbResult.Append("");
                                sbResult.Append("\", \"");
                                sbResult.Append(InMBTxt.ToString());
                                sbResult.Append("\", ");
                                sbResult.Append((0).ToString());
                                sbResult.Append(", ");
                                sbResult.Append(iAnzahlMultiCnt - 1);
                                sbResult.Append(", \"");
                                sbResult.Append(JsonTab.FieldShortKomEN.PM);
                                sbResult.Append("\", \"");
                                sbResult.Append(uiStationQuelle.ToString());
                                sbResult.Append("\", \"\"");
                            }
                            else if (nPara.Object_Type == BACnet_Object_Type.IXRIRIO_PROP_BASIS_PA_ANALOG)
                            {
                                string strUnit = objAtt.GetBACnetProp("Units");
                                if (strUnit == "$dim_no-units") strUnit = "";
                                else strUnit = IXRIRIO.E33_Utils.GrafPro.LangUtils.Translate(strUnit, 2);
                                double dValueMin = GpConvert.ToDouble(objAtt.GetBACnetProp("Min_Pres_Value"));
                                double dValueMax = GpConvert.ToDouble(objAtt.GetBACnetProp("Max_Pres_Value"));

                                sbResult.Append(", \"");
                                sbResult.Append("");
                                sbResult.Append("\", \"");
                                sbResult.Append(strUnit);
                                sbResult.Append("\", ");
                                sbResult.Append(dValueMin.ToString("F5").Replace(',', '.'));
                                sbResult.Append(", ");
                                sbResult.Append(dValueMax.ToString("F5").Replace(',', '.'));
                                sbResult.Append(", \"AL\", \"");
                                sbResult.Append(uiStationQuelle.ToString());
                                sbResult.Append("\", \"\"");
                            }
                            else if (nPara.Object_Type == BACnet_Object_Type.IXRIRIO_PROP_BASIS_PA_BINARY)
                            {
                                string strNullText = info.TranslateEST(0, objAtt.GetBACnetProp("txt0"), null);
                                string strEinsText = info.TranslateEST(1, objAtt.GetBACnetProp("txt1"), null);
                                string strInOutMBTxt = strNullText + StrSepEST + strEinsText;

                                sbResult.Append(", \"");
                                sbResult.Append("");
                                sbResult.Append("\", \"");
                                sbResult.Append(strInOutMBTxt);
                                sbResult.Append("\", 0, 1, \"BL\", \"");
                                sbResult.Append(uiStationQuelle.ToString());
                                sbResult.Append("\", \"\"");
                            }
                            else if (nPara.Object_Type == BACnet_Object_Type.IXRIRIO_PROP_BASIS_PA_MULTISTATE)
                            {
                                int iAnzahlMultiCnt = 0;
                                StringBuilder InMBTxt = info.TranslateEST(ref iAnzahlMultiCnt, objAtt.GetBACnetPropMultiStateTxtList(), StrSepEST, null);

                                sbResult.Append(", \"");
                                sbResult.Append("");
                                sbResult.Append("\", \"");
                                sbResult.Append(InMBTxt.ToString());
                                sbResult.Append("\", ");
                                sbResult.Append((0).ToString());
                                sbResult.Append(", ");
                                sbResult.Append(iAnzahlMultiCnt - 1);
                                sbResult.Append(", \"");
                                sbResult.Append(JsonTab.FieldShortKomEN.ML);
                                sbResult.Append("\", \"");
                                sbResult.Append(uiStationQuelle.ToString());
                                sbResult.Append("\", \"\"");
                            }

                            // The result is cached under the parameter's id and the resolved
                            // station, so the same parameter on another station gets its own
                            // entry.
                            if (sbResult.Length > 0) SetJsonDpDescriptionToCache(sbResult, "", nPara.Id, uiStationQuelle, "6610", info);
                        }
                        else sbResult = sbCache;
                    }
                    #endregion
                }
            }

            // Default block: , "", "", 0, 0, "", "", "". It is seven fields with no archive field,
            // matching the parameter layout.
            if (!(sbResult.Length > 0))
            {
                sbResult.Append(", \"");
                sbResult.Append("");
                sbResult.Append("\", \"");
                sbResult.Append("");
                sbResult.Append("\", ");
                sbResult.Append((0).ToString());
                sbResult.Append(", ");
                sbResult.Append((0).ToString());
                sbResult.Append(", \"");
                sbResult.Append("");
                sbResult.Append("\", \"");
                sbResult.Append("");
                sbResult.Append("\", \"\"");
            }

            // The fields are appended to sbJsonFile only when one is given, and the StringBuilder
            // is returned either way.
            if (sbJsonFile != null) sbJsonFile.Append(sbResult.ToString());
            return sbResult;
        }

        /// <summary>
        /// Write Hierarchie into Project.json file
        /// </summary>
        /// <param name="objAnl">Anlage</param>
        /// <param name="info">IDpInfo</param>
        /// <param name="tabDatenBlaetter">Hashtable</param>
        /// <param name="tabIdsDP">Dictionary<uint, object></param>
        /// <param name="iEinschubSpaces">Int32</param>
        /// <param name="itemNodeHierarchie">ItemNodeVisuHierarchie</param>
        /// <param name="sbJsonFile">StringBuilder</param>
        private void HelperCreateJsonFromConfig6610(Anlage objAnl, IDpInfo info, Hashtable tabDatenBlaetter
                                                   , Dictionary<uint, object> tabIdsDP, int iEinschubSpaces
                                                   , ItemNodeVisuHierarchie itemNodeHierarchie, StringBuilder sbJsonFile)
        {
            // Each recursion level indents three spaces more than its parent; strEinr holds that
            // many spaces for this level.
            iEinschubSpaces += 3;
            // The collection's hash code, as eight hex digits, is the grouping key used when
            // duplicates are counted per level. Names are then only compared among siblings of
            // this one collection.
            string strHashCode = itemNodeHierarchie.SubHierarchie.GetHashCode().ToString("X8");
            string strEinr = "";
            strEinr = strEinr.PadLeft(iEinschubSpaces, ' ');
            // The counter starts at 1 and rises only after an entry is written. A comma line is
            // therefore emitted only before the second and later written entries.
            int iLfdNrHierarchieTempWrite = 1;
            foreach (ItemVisuHierarchie itemHierarchie in itemNodeHierarchie.SubHierarchie)
            {
                if (itemHierarchie != null)
                {
                    #region PreWriteNote
                    // The separator is written only for an entry whose data sheet is known, so
                    // skipped entries leave no extra comma.
                    if (iLfdNrHierarchieTempWrite > 1 && tabDatenBlaetter[itemHierarchie.DatenBlattGUID] is CSaGPItemVisuObjektData)
                        sbJsonFile.AppendLine(",");
                    #endregion

                    #region Subhierarchie
                    // A sub-node becomes a named JSON object, and its children are written inside
                    // it by the recursive call.
                    if (itemHierarchie is ItemNodeVisuHierarchie)
                    {
                        CSaGPItemVisuObjektData oDatenBlatt = tabDatenBlaetter[itemHierarchie.DatenBlattGUID] as CSaGPItemVisuObjektData;
                        if (oDatenBlatt != null)
                        {
                            string strZweiteOebeneText = oDatenBlatt.Text.GetFromJsonStringEx(IXRIRIO.GrafPro.Bibliothek.JsonTab.FieldBez.DefaultKommentar
                                                        , oDatenBlatt.Name, IXRIRIO.E33_Utils.GrafPro.LangUtils.Language);
                            // A display text that is blank or just "-" is replaced with the
                            // sheet's Name, so the key is never empty.
                            if (strZweiteOebeneText.Trim() == "-" || !(strZweiteOebeneText.Trim().Length > 0))
                                strZweiteOebeneText = oDatenBlatt.Name;

                            // Line breaks in a node title become " | " so the key stays on one
                            // line.
                            if (strZweiteOebeneText.IndexOf("\r\n") > 0)
                                strZweiteOebeneText = strZweiteOebeneText.Replace("\r\n", " | ");
                            // The text is escaped for JSON before the duplicate check, so
                            // duplicates are counted on the escaped form that actually appears in
                            // the file.
                            strZweiteOebeneText = strZweiteOebeneText.ConvertToJsonStringInProjectJsonFile();
                            strZweiteOebeneText = HandleDuplicateHierarchieName(strZweiteOebeneText, strHashCode);

                            sbJsonFile.Append(strEinr);
                            sbJsonFile.AppendLine("\"" + strZweiteOebeneText + "\":");
                            sbJsonFile.Append(strEinr);
                            sbJsonFile.AppendLine("{");

                            // The recursive call writes the children at three more spaces of
                            // indent. Its own closing newline sits before the closing brace
                            // written below.
                            HelperCreateJsonFromConfig6610(objAnl, info, tabDatenBlaetter, tabIdsDP, iEinschubSpaces
                                                          , (ItemNodeVisuHierarchie)itemHierarchie, sbJsonFile);

                            sbJsonFile.Append(strEinr);
                            sbJsonFile.Append("}");
                            iLfdNrHierarchieTempWrite++;
                        }
                    }
                    #endregion
                    #region Element is Datenblatt
                    else
                    {
                        CSaGPItemVisuObjektData oDatenBlatt = tabDatenBlaetter[itemHierarchie.DatenBlattGUID] as CSaGPItemVisuObjektData;
                        if (oDatenBlatt != null)
                        {
                            // A data sheet that refers to a graphic is written as an array holding
                            // just that graphic, named after the graphic's text or Name.
                            if (oDatenBlatt.IsGrafik)
                            {
                                #region Grafik
                                CSaGPItemVisuObjektGrafik oGrafik = objAnl.VISUAL_ENUM.GetItemGrafik(oDatenBlatt.IdGrafik);
                                string strGrafikName = oGrafik.Text.GetFromJsonStringEx(IXRIRIO.GrafPro.Bibliothek.JsonTab.FieldBez.DefaultKommentar
                                                       , oGrafik.Name, IXRIRIO.E33_Utils.GrafPro.LangUtils.Language);
                                if (strGrafikName.Trim() == "-" || !(strGrafikName.Trim().Length > 0))
                                    strGrafikName = oGrafik.Name;

                                strGrafikName = strGrafikName.ConvertToJsonStringInProjectJsonFile();
                                strGrafikName = HandleDuplicateHierarchieName(strGrafikName, strHashCode);
                                sbJsonFile.Append(strEinr);
                                sbJsonFile.AppendLine("\"" + strGrafikName + "\":");
                                sbJsonFile.Append(strEinr);
                                sbJsonFile.AppendLine("[");

                                uint uiGrafikID = oDatenBlatt.IdGrafik;
                                ItemDpVisuGrid iDPVisuGrid;
                                // The graphic id is wrapped in an ItemDpVisuGrid with first
                                // argument -1 and added to tabIdsDP once. A graphic met again
                                // reuses the existing key, and the new wrapper is used only for
                                // writing.
                                iDPVisuGrid = new ItemDpVisuGrid(-1, uiGrafikID, oDatenBlatt.Name, "");
                                if (!tabIdsDP.ContainsKey(uiGrafikID))
                                    tabIdsDP.Add(uiGrafikID, iDPVisuGrid);

                                // The running number starts at 1 for each array;
                                // WriteDPinJsonFromConfig gets it by reference so it can advance
                                // it.
                                int iHelperWriteLfdBasedOne = 1;
                                // The graphic itself is the only element of this array.
                                WriteDPinJsonFromConfig(ref iHelperWriteLfdBasedOne, strEinr, iDPVisuGrid, info, tabIdsDP, sbJsonFile);

                                sbJsonFile.Append(strEinr);
                                sbJsonFile.Append("]");
                                iLfdNrHierarchieTempWrite++;
                                #endregion
                            }
                            else
                            {
                                #region Datenblatt
                                string strZweiteOebeneText = oDatenBlatt.Text.GetFromJsonStringEx(IXRIRIO.GrafPro.Bibliothek.JsonTab.FieldBez.DefaultKommentar
                                                        , oDatenBlatt.Name, IXRIRIO.E33_Utils.GrafPro.LangUtils.Language);
                                if (strZweiteOebeneText.Trim() == "-" || !(strZweiteOebeneText.Trim().Length > 0))
                                    strZweiteOebeneText = oDatenBlatt.Name;

                                strZweiteOebeneText = strZweiteOebeneText.ConvertToJsonStringInProjectJsonFile();
                                strZweiteOebeneText = HandleDuplicateHierarchieName(strZweiteOebeneText, strHashCode);
                                sbJsonFile.Append(strEinr);
                                sbJsonFile.AppendLine("\"" + strZweiteOebeneText + "\":");
                                sbJsonFile.Append(strEinr);
                                sbJsonFile.AppendLine("[");

                                #region Write Datenpunkte of Datenblatt
                                // A plain data sheet becomes an array of its data points, taken
                                // from the cache. If the list is null, the array is written with
                                // no element line and no inner newline.
                                ArrayList oValuesArray = GetListDPFromCache(oDatenBlatt, info);
                                if (oValuesArray != null)
                                {
                                    int iLfdNrDP = 1;
                                    foreach (object value in oValuesArray)
                                    {
                                        // Entries that cannot be converted to ItemDpVisuGrid are
                                        // skipped.
                                        ItemDpVisuGrid dpDVG = ItemDpVisuGrid.ConvertTo(value, typeof(ItemDpVisuGrid)) as ItemDpVisuGrid;
                                        if (dpDVG != null)
                                        {
                                            IDKenner iKenner = IdMgr.GetKennerFromID(dpDVG.ID);
                                            object objTabInfoData = info.GetTabInfoObject(dpDVG.ID);
                                            // A point is written when info knows its id, or when
                                            // its id is of kind MB even if info has no entry for
                                            // it.
                                            if (((objTabInfoData != null) || (iKenner == IDKenner.MB)))
                                            {
                                                // iLfdNrDP is shared across this sheet's points by
                                                // reference, so numbering continues from one written
                                                // point to the next.
                                                WriteDPinJsonFromConfig(ref iLfdNrDP, strEinr, dpDVG, info, tabIdsDP, sbJsonFile);
                                            }
                                        }
                                    }

                                    // Ends the last element's line before the closing bracket is
                                    // written.
                                    sbJsonFile.AppendLine();
                                }
                                #endregion

                                sbJsonFile.Append(strEinr);
                                sbJsonFile.Append("]");
                                iLfdNrHierarchieTempWrite++;
                                #endregion
                            }
                        }
                    }
                    #endregion
                }
            }
            // Ends the last entry of this level so the caller's closing brace or bracket starts on
            // a new line.
            sbJsonFile.AppendLine();
        }
    }
}
