/*
 * Produces JSON fragments for a web export. One routine puts dashboard graphics in order and
 * writes their file names as an array. The other writes the value row for a single datapoint,
 * parameter, calendar or schedule. Both append to a StringBuilder the caller owns and also return
 * their result. Datapoint and parameter rows are cached by language, id and station through
 * GetJsonDpDescriptionFromCache and SetJsonDpDescriptionToCache. Each non-zero station such a row
 * uses is added to the caller's station table. Numbers are written with a dot as the decimal
 * separator whatever the current culture.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using IXRIRIO.E33_Utils;
using IXRIRIO.E33_Utils.GrafPro;
using IXRIRIO.GrafPro;
using IXRIRIO.GrafPro.BACnet;
using IXRIRIO.GrafPro.Bibliothek;
using IXRIRIO.GrafPro.Datentypen;
using IXRIRIO.GrafPro.DataBase;
using IXRIRIO.GrafPro.DbUtils;

namespace ObsaNor
{
    internal partial class WebFileCreator
    {
        /// <summary>
        /// Returns the graphics of one fixed format in dashboard order. When there is at least one,
        /// it also writes a "DashboardGrafikenLokal" array of their file names to sbJsonFile. With
        /// oVisu null nothing is read or written and an empty list comes back. Any exception inside
        /// is caught: the list is returned as far as it was collected, and any text already
        /// appended to sbJsonFile stays there.
        /// </summary>
        private List<CSaGPItemVisuObjektGrafik> DashboardGrafiken(StringBuilder sbJsonFile, CSaGPItemVisuObjektEnum oVisu, SaPluginInterface.IDpInfo info, string strHelperEndLine)
        {
            List<CSaGPItemVisuObjektGrafik> listDash = new List<CSaGPItemVisuObjektGrafik>();

            if (oVisu != null)
                try
                {
                    // All graphics of the format named by this identifier, keyed by id. Entries
                    // are removed as they are placed, so at the end the dictionary holds only the
                    // ids that no sort order mentions.
                    Dictionary<uint, object> dic = info.GetListAllGrafikWithFormat("BEA0415A-1B2A-4CB3-AB45-A184467BBC78");
                    // The datasheet order comes first and the SortDashboard order is appended
                    // after it. An id that appears in both keeps its datasheet position, because
                    // its second occurrence finds the dictionary entry already removed.
                    List<uint> lstSortReihenfolgeDatenblatt = GetSortReihenfolgeFromDatenblatt("4E7D691A-DA56-465A-A2F9-16705E615ABC", oVisu);
                    List<uint> lstSortReihenfolge = GetSortReihenfolgeFrom("SortDashboard", oVisu);
                    lstSortReihenfolgeDatenblatt.AddRange(lstSortReihenfolge);
                    // Example: datasheet order [5, 3], SortDashboard order [7, 5], graphics {3, 5,
                    // 9}. The loop adds 5 and then 3, skips 7 as unknown and skips the second 5 as
                    // already placed. The loop after it then appends 9.
                    foreach (uint uiIdGef in lstSortReihenfolgeDatenblatt)
                    {
                        if (dic.ContainsKey(uiIdGef))
                        {
                            // Only real graphic objects go into the list. The removal below still
                            // happens for other objects, so those ids never reach the trailing
                            // loop either.
                            if (dic[uiIdGef] is CSaGPItemVisuObjektGrafik)
                                listDash.Add((CSaGPItemVisuObjektGrafik)dic[uiIdGef]);
                            dic.Remove(uiIdGef);
                        }
                    }

                    //Nicht zugewiesene Objekte werden jetzt hinten angehängt um auch die schon geschriebenen Pläne nicht umzuschreiben damit sie sonst nicht geändert werden.
                    if (dic.Count > 0)
                    {
                        // Leftovers are appended in the order the dictionary enumerates them. This
                        // loop only reads the dictionary and removes nothing from it.
                        foreach (KeyValuePair<uint, object> kvp in dic)
                        {
                            CSaGPItemVisuObjektGrafik oGrafik = dic[kvp.Key] as CSaGPItemVisuObjektGrafik;
                            if (oGrafik != null)
                                listDash.Add(oGrafik);

                        }//ende_foreach

                    }

                    // With no graphics at all, the "DashboardGrafikenLokal" property is not
                    // written.
                    if (listDash.Count > 0)
                    {
                        // Each array entry is indented by three spaces.
                        int iTab = 3;
                        string strTab = "";
                        strTab = strTab.PadLeft(iTab, ' ');
                        sbJsonFile.AppendLine("\"DashboardGrafikenLokal\":");
                        sbJsonFile.AppendLine("[");
                        foreach (CSaGPItemVisuObjektGrafik oGrafik in listDash)
                        {
                            // The file name wraps the format identifier in '#' and appends "_PV_",
                            // the number IdMgr.LfdnrFromId gives for the graphic id, and ".jgui".
                            // For a number of 12 the name ends in "_PV_12.jgui".
                            uint idx = IdMgr.LfdnrFromId(oGrafik.ID);
                            string strDashID = "#BEA0415A-1B2A-4CB3-AB45-A184467BBC78#_PV_" + idx.ToString() + ".jgui";
                            sbJsonFile.Append(strTab);
                            // Every entry, the last one included, is written with a trailing
                            // comma. The check below deals with the last one.
                            sbJsonFile.AppendLine("\"" + strDashID + "\",");

                        }
                        // If the text ends with strHelperEndLine, one character is removed where
                        // that ending starts. When the ending begins with the comma, this drops
                        // the comma after the final entry and keeps its line break.
                        if (sbJsonFile.ToString().EndsWith(strHelperEndLine))
                            sbJsonFile.Remove(sbJsonFile.Length - strHelperEndLine.Length, 1);

                        sbJsonFile.AppendLine("],");
                    }


                }//ende_try
                catch (Exception)
                {
                }
            return listDash;
        }//ende_DashboardGrafiken

        

        #region GE6611GenerateJson
        /// <summary>
        /// Builds the value row for one info object id. The row is a run of thirteen values, each
        /// introduced by ", ". Values 3 and 4 are the minimum and maximum and are written as bare
        /// numbers; all the others are quoted strings. The fifth value is a two-letter type code
        /// such as SA, PB or CL, and the last two are the security role and the description. The
        /// row is appended to sbJsonFile when that is not null, and it is returned either way.
        /// </summary>
        private StringBuilder HelperCreateJsonMakeIdBlockGE6611(LangUtilsDyn instLang, Anlage objAnl, SaPluginInterface.IDpInfo info, uint uiIdDP, Hashtable tabStationToIP, StringBuilder sbJsonFile, uint uiStationBuild, Dictionary<uint, DpInfo.SourceDpVisibilityDependency> dicVisibilityDependencies)
        {
            StringBuilder sbValues = new StringBuilder();
            // The id is resolved through info. Anything that is not an IDpData, or has no Value,
            // falls through to the placeholder row at the end.
            SaPluginInterface.IDpData dpValue = info.GetTabInfoObject(uiIdDP) as SaPluginInterface.IDpData;
            if ((dpValue != null) && (dpValue.Value != null))
            {
                //Hier ist modbus und zp
                if (dpValue.Value is CSaGPItemDatenpunkt)
                {
                    CSaGPItemDatenpunkt dp = (CSaGPItemDatenpunkt)dpValue.Value;


                    // Stays 0 unless the source element yields a station. At 0 no row is built for
                    // this datapoint and the placeholder row is used instead.
                    uint stationBuildComp = 0;


                    // The station comes from the datapoint's source element. A function block
                    // supplies its own station; otherwise a ZpRefData, ModbusData or ExternData
                    // entry supplies it. Any other source type, or a source of 0, leaves the
                    // station at 0.
                    uint srcEle = dpValue.Source;
                    if (srcEle != 0)
                    {
                        DpInfo.FbData srcFB = info.GetTabInfoObject(srcEle) as DpInfo.FbData;
                        if (srcFB != null)
                        {
                            stationBuildComp = srcFB.Station;
                        }
                        else
                        {
                            SaPluginInterface.IDpInfoObjectData dpInfoObject = info.GetTabInfoObject(srcEle);
                            if (dpInfoObject != null)
                            {
                                if(dpInfoObject is DpInfo.ZpRefData) { stationBuildComp = ((DpInfo.ZpRefData) dpInfoObject).Station; }
                                else if (dpInfoObject is DpInfo.ModbusData) { stationBuildComp = ((DpInfo.ModbusData)dpInfoObject).Station; }
                                else if (dpInfoObject is DpInfo.ExternData) { stationBuildComp = ((DpInfo.ExternData)dpInfoObject).Station; }
                            }
                        }
                    }

                    if (stationBuildComp != 0)
                    {
                        // Adds the station as a key with a null value, so the caller's table ends
                        // up listing every station a row refers to. A station that is already
                        // present is left untouched.
                        if (!tabStationToIP.ContainsKey(stationBuildComp))
                            tabStationToIP.Add(stationBuildComp, null);

                        // A cached row for this language, id, station and the "GE6611" tag is
                        // taken as the result. The BACnet properties are read and a new row is
                        // built only when the lookup returns null.
                        StringBuilder sbHelper = GetJsonDpDescriptionFromCache(instLang.Language, dp.Id,  stationBuildComp, "GE6611", info);
                        if (sbHelper == null)
                        {
                            Ixririo_BACnetXmlAtt propDp = new Ixririo_BACnetXmlAtt(dp.Properties);
                            // Looks up the Oskar manager for this datapoint. Without one, data
                            // stays null and CalcOskarComplete is called with null.
                            Dictionary<uint, SaPluginInterface.IOskarManager> tabDpToOskarFBs = info.CreateTabDpToOskarFBs();
                            SaPluginInterface.IOskarManager manager = tabDpToOskarFBs.ContainsKey(dp.Id) ? tabDpToOskarFBs[dp.Id] : null;
                            SaPluginInterface.IOskarData data = null;
                            #region ANALOG_VALUE
                            // Analog datapoint row: initial value, unit, Min_Pres_Value and
                            // Max_Pres_Value, code SA, station, an empty value, the archive flag,
                            // the scroll step, the two CalcOskarComplete strings, the security
                            // role and the description.
                            if (dp.Object_Type == BACnet_Object_Type.OBJECT_ANALOG_VALUE)
                            {
                                if (manager != null)
                                    data = manager.GetRelevantOskarData();

                                string strMEH = propDp.GetBACnetProp("Units");
                                // The no-units marker becomes an empty unit. Any other unit key is
                                // translated through instLang.
                                if (strMEH == "$dim_no-units")
                                    strMEH = "";
                                else
                                    strMEH = instLang.Translate(strMEH, 2);

                                double dIniValue = GpConvert.ToDouble(propDp.GetBACnetProp("IniValue"));
                                double dMinValue = GpConvert.ToDouble(propDp.GetBACnetProp("Min_Pres_Value"));
                                double dMaxValue = GpConvert.ToDouble(propDp.GetBACnetProp("Max_Pres_Value"));
                                bool bArch = GpConvert.ToBool(propDp.GetBACnetProp("Arch"));
                                sbValues.Append(", \"");
                                // F5 always gives five decimals, and the comma replacement keeps
                                // the output the same in every culture. For example, 21.5 becomes
                                // "21.50000" even where the culture would print "21,50000".
                                sbValues.Append(dIniValue.ToString("F5").Replace(',', '.')); //hier müsen schon Punkte sein 
                                sbValues.Append("\", \"");
                                sbValues.Append(strMEH);
                                sbValues.Append("\", ");
                                sbValues.Append(dMinValue.ToString("F5").Replace(',', '.'));
                                sbValues.Append(", ");
                                sbValues.Append(dMaxValue.ToString("F5").Replace(',', '.'));
                                // The value after the station is left empty for analog datapoints.
                                // Schedule-time datapoints put a schedule id in that place.
                                sbValues.Append(", \"" + "SA" + "\", \"" + stationBuildComp.ToString()+ "\", \"" + "");
                                sbValues.Append("\", \"");
                                sbValues.Append(bArch ? "1" : "0");
                                sbValues.Append("\"");

                                // The datapoint's own ScrollSchritt is used only when it holds a
                                // KeyValuePair<string, double>. Otherwise the step defaults to
                                // 0.01.
                                double dScrollSchritt = dp.ScrollSchritt != null && dp.ScrollSchritt is KeyValuePair<string, double> ? ((KeyValuePair<string, double>)dp.ScrollSchritt).Value : 0.01;
                                KeyValuePair<string, string> kvp = CalcOskarComplete(data, dp.Id, dicVisibilityDependencies);

                                sbValues.Append(", \"");
                                // The step is rounded to six decimals with halves away from zero,
                                // printed in the current culture, and then any comma is turned
                                // into a dot. For example, 0.12345678 is written as "0.123457".
                                sbValues.Append(Math.Round(dScrollSchritt, 6, MidpointRounding.AwayFromZero).ToString().Replace(",", "."));
                                sbValues.Append("\", \"");
                                // The Key and Value that CalcOskarComplete returns for this id
                                // become the tenth and eleventh values.
                                sbValues.Append(kvp.Key);
                                sbValues.Append("\", \"");
                                sbValues.Append(kvp.Value);
                                sbValues.Append("\", \"");
                                sbValues.Append(dp.SecurityRole.Value.ToString() + "\"");

                                sbValues.Append(", \"");
                                sbValues.Append(BuildTextFrom("Beschreibung", instLang, dp, true));
                                sbValues.Append("\"");
                            }
                            else
                            #endregion
                            #region BINARY_VALUE
                            if (dp.Object_Type == BACnet_Object_Type.OBJECT_BINARY_VALUE)
                            {
                                if (manager != null)
                                    data = manager.GetRelevantOskarData();


                                int iIniValue = GpConvert.ToInt(propDp.GetBACnetProp("IniValue"));
                                // Each text passes through info.TranslateEST with its own state
                                // index: 0 for txt0 and 1 for txt1.
                                string strOn = info.TranslateEST(0, propDp.GetBACnetProp("txt0"), instLang);
                                string strOff = info.TranslateEST(1, propDp.GetBACnetProp("txt1"), instLang);
                                // The two texts become one string, with StrSepEST between them.
                                string strEST = strOn + StrSepEST + strOff;

                                bool bArch = GpConvert.ToBool(propDp.GetBACnetProp("Arch"));
                                sbValues.Append(", \"");
                                sbValues.Append(iIniValue.ToString());
                                sbValues.Append("\", \"");
                                sbValues.Append(strEST);
                                sbValues.Append("\", " + 0 + ", " + 1 + ", \"" + "SB" + "\", \"" + stationBuildComp.ToString() + "\", \"" + "");
                                sbValues.Append("\", \"");
                                sbValues.Append(bArch ? "1" : "0");
                                sbValues.Append("\"");

                                KeyValuePair<string, string> kvp = CalcOskarComplete(data, dp.Id, dicVisibilityDependencies);
                                sbValues.Append(", \"");
                                sbValues.Append("");
                                sbValues.Append("\", \"");
                                sbValues.Append(kvp.Key);
                                sbValues.Append("\", \"");
                                sbValues.Append(kvp.Value);
                                sbValues.Append("\", \"");
                                sbValues.Append(dp.SecurityRole.Value.ToString() + "\"");

                                sbValues.Append(", \"");
                                sbValues.Append(BuildTextFrom("Beschreibung", instLang, dp, true));
                                sbValues.Append("\"");
                            }
                            else
                            #endregion
                            #region MULTI_STATE_VALUE
                            if (dp.Object_Type == BACnet_Object_Type.OBJECT_MULTI_STATE_VALUE)
                            {
                                if (manager != null)
                                    data = manager.GetRelevantOskarData();

                                int iIniValue = GpConvert.ToInt(propDp.GetBACnetProp("IniValue"));

                                int iNumbersOfStates = 0;
                                // TranslateEST builds the StrSepEST-separated list of state texts
                                // and sets iNumbersOfStates through the ref argument.
                                StringBuilder strIniValues = info.TranslateEST(ref iNumbersOfStates, propDp.GetBACnetPropMultiStateTxtList(), StrSepEST, instLang);

                                bool bArch = GpConvert.ToBool(propDp.GetBACnetProp("Arch"));
                                sbValues.Append(", \"");
                                sbValues.Append(iIniValue.ToString());
                                sbValues.Append("\", \"");
                                sbValues.Append(strIniValues.ToString());
                                sbValues.Append("\", ");
                                sbValues.Append("0"); //Min hier grund immer 0
                                sbValues.Append(", ");
                                // The maximum is the highest zero-based state index. For example,
                                // four states give 3.
                                sbValues.Append((iNumbersOfStates - 1).ToString());
                                sbValues.Append(", \"" + "SM" + "\", \"" + stationBuildComp.ToString() + "\", \"" + "");
                                sbValues.Append("\", \"");
                                sbValues.Append(bArch ? "1" : "0");
                                sbValues.Append("\"");

                                KeyValuePair<string, string> kvp = CalcOskarComplete(data, dp.Id, dicVisibilityDependencies);
                                sbValues.Append(", \"");
                                sbValues.Append("");
                                sbValues.Append("\", \"");
                                sbValues.Append(kvp.Key);
                                sbValues.Append("\", \"");
                                sbValues.Append(kvp.Value);
                                sbValues.Append("\", \"");
                                sbValues.Append(dp.SecurityRole.Value.ToString() + "\"");

                                sbValues.Append(", \"");
                                sbValues.Append(BuildTextFrom("Beschreibung", instLang, dp, true));
                                sbValues.Append("\"");
                            }
                            else
                            #endregion
                            #region ZP_REF
                            if (dp.Object_Type == BACnet_Object_Type.IXRIRIO_PROP_ZEITPLANZEIT)
                            {
                                if (manager != null)
                                    data = manager.GetRelevantOskarData();

                                int iIniValue = GpConvert.ToInt(propDp.GetBACnetProp("IniValue"));
                                string strOn = info.TranslateEST(0, propDp.GetBACnetProp("txt0"), instLang);
                                string strOff = info.TranslateEST(1, propDp.GetBACnetProp("txt1"), instLang);
                                string strEST = strOn + StrSepEST + strOff;

                                bool bArch = GpConvert.ToBool(propDp.GetBACnetProp("Arch"));
                                sbValues.Append(", \"");
                                sbValues.Append(iIniValue.ToString());
                                sbValues.Append("\", \"");
                                sbValues.Append(strEST);
                                sbValues.Append("\", " + 0 + ", " + 1 + ", \"" + "ZP" + "\", \"" + stationBuildComp.ToString());
                                // The schedule ids linked to this reference are looked up through
                                // info.
                                List<uint> lstIdSchedule = info.GetIdScheduleFromZpRefId(dp.Id);
                                sbValues.Append("\", \"");
                                // Only the first linked schedule is written, as "0x" followed by
                                // eight upper-case hex digits; 255 gives "0x000000FF". With no
                                // linked schedule the field stays empty.
                                if (lstIdSchedule.Count > 0)
                                    sbValues.Append("0x" + lstIdSchedule[0].ToString("X8"));
                                sbValues.Append("\"");
                                sbValues.Append(", \"");
                                sbValues.Append(bArch ? "1" : "0");
                                sbValues.Append("\"");

                                KeyValuePair<string, string> kvp = CalcOskarComplete(data, dp.Id, dicVisibilityDependencies);
                                sbValues.Append(", \"");
                                sbValues.Append("");
                                sbValues.Append("\", \"");
                                sbValues.Append(kvp.Key);
                                sbValues.Append("\", \"");
                                sbValues.Append(kvp.Value);
                                sbValues.Append("\", \"");
                                sbValues.Append(dp.SecurityRole.Value.ToString() + "\"");

                                sbValues.Append(", \"");
                                sbValues.Append(BuildTextFrom("Beschreibung", instLang, dp, true));
                                sbValues.Append("\"");
                            }
                            #endregion

                            // An object type that matches no branch leaves sbValues empty. Nothing
                            // is cached then, and the placeholder row below is written.
                            if (sbValues.Length > 0)
                                SetJsonDpDescriptionToCache(sbValues, instLang.Language, dp.Id,  stationBuildComp, "GE6611", info);
                        }//ende_if (sbHelper == null)
                        else
                        {
                            // The cached builder is used as the result.
                            sbValues = sbHelper;
                        }

                    }//ende_if (stationBuildComp != 0)

                }//ende_ if (dpValue.Value is CSaGPItemDatenpunkt)
                else if (dpValue.Value is CSaGPItemParameter)
                {

                    CSaGPItemParameter param = (CSaGPItemParameter)dpValue.Value;
                    // Stays 0 unless the station table below yields a station. At 0 the
                    // placeholder row is written.
                    uint stationBuildComp = 0;

                    //Station für das der Paramater definite ist;
                    if (dpValue.TabValueUsedInStation.ContainsKey(uiStationBuild))
                    { stationBuildComp = uiStationBuild; }
                    else
                    {
                        // When uiStationBuild is not among the stations the parameter is used in,
                        // the first key in enumeration order that is non-zero is taken. Example:
                        // keys 0, 4, 9 give 4. Each key is assigned before it is checked, so a
                        // table with no non-zero key ends at 0.
                        IDictionaryEnumerator enumListStationForParameter = dpValue.TabValueUsedInStation.GetEnumerator();
                        while (enumListStationForParameter.MoveNext()) //Zuallererste Enume ist nehmen
                        {
                            stationBuildComp = (uint)enumListStationForParameter.Key;
                            if (stationBuildComp != 0)
                            {
                                break;
                            }
                        }//ende_while(enumListStationForParameter.MoveNext())

                    }//ende_if (dpValue.TabValueUsedInStation.ContainsKey(uiStationBuild))

                    if (stationBuildComp != 0)
                    {
                        // Same registration as for datapoints: the station is added with a null
                        // value unless it is already present.
                        if (!tabStationToIP.ContainsKey(stationBuildComp))
                            tabStationToIP.Add(stationBuildComp, null);

                        // Same cache lookup as for datapoints, here keyed by the parameter id.
                        StringBuilder sbHelper = GetJsonDpDescriptionFromCache(instLang.Language, param.Id,  stationBuildComp, "GE6611", info);
                        if (sbHelper == null)
                        {
                            Ixririo_BACnetXmlAtt propDp = new Ixririo_BACnetXmlAtt(param.Properties);
                            Dictionary<uint, SaPluginInterface.IOskarManager> tabDpToOskarFBs = info.CreateTabDpToOskarFBs();
                            SaPluginInterface.IOskarManager manager = tabDpToOskarFBs.ContainsKey(param.Id) ? tabDpToOskarFBs[param.Id] : null;
                            SaPluginInterface.IOskarData data = null;


                            #region ANALOG_VALUE
                            // Parameter analog row, code PA. The initial-value place is empty, and
                            // the eighth value is empty where datapoint rows put the archive flag.
                            if (param.Object_Type == BACnet_Object_Type.OBJECT_ANALOG_VALUE)
                            {
                                if (manager != null)
                                    data = manager.GetRelevantOskarData();


                                // A role from info.CreateTabDpToRole takes precedence over the
                                // parameter's own SecurityRole. The local parameter types further
                                // down fall back to GrafProSecurityRoles.GetSecRoleDefault
                                // instead.
                                Dictionary<uint, int> tab = info.CreateTabDpToRole();
                                int iRole = tab.ContainsKey(param.ID) ? tab[param.ID] : param.SecurityRole.Value;

                                // The scroll step comes from info.CreateTabDpToScrollSchritt when
                                // the parameter is listed there, and is 0.01 otherwise. It is
                                // rounded and printed the same way as for analog datapoints.
                                Dictionary<uint, double> tabScroll = info.CreateTabDpToScrollSchritt();
                                double dScrollStep = 0.01;
                                if (tabScroll.ContainsKey(param.ID))
                                    dScrollStep = tabScroll[param.ID];

                                string strMEH = propDp.GetBACnetProp("Units");
                                if (strMEH == "$dim_no-units")
                                    strMEH = "";
                                else
                                    strMEH = instLang.Translate(strMEH, 2);
                                double dMinValue = GpConvert.ToDouble(propDp.GetBACnetProp("Min_Pres_Value"));
                                double dMaxValue = GpConvert.ToDouble(propDp.GetBACnetProp("Max_Pres_Value"));
                                sbValues.Append(", \"");
                                sbValues.Append("");// Immer Leer
                                sbValues.Append("\", \"");
                                sbValues.Append(strMEH);
                                sbValues.Append("\", ");
                                sbValues.Append(dMinValue.ToString("F5").Replace(',', '.'));
                                sbValues.Append(", ");
                                sbValues.Append(dMaxValue.ToString("F5").Replace(',', '.'));
                                sbValues.Append(", \"" + "PA" + "\", \"" + stationBuildComp.ToString() + "\", \"" + "");
                                sbValues.Append("\"");

                                KeyValuePair<string, string> kvp = CalcOskarComplete(data, param.Id, dicVisibilityDependencies);
                                sbValues.Append(", \"");
                                sbValues.Append("");
                                sbValues.Append("\", \"");
                                sbValues.Append(Math.Round(dScrollStep, 6, MidpointRounding.AwayFromZero).ToString().Replace(",", "."));
                                sbValues.Append("\", \"");
                                sbValues.Append(kvp.Key);
                                sbValues.Append("\", \"");
                                sbValues.Append(kvp.Value);
                                sbValues.Append("\", \"");
                                sbValues.Append(iRole.ToString() + "\"");

                                sbValues.Append(", \"");
                                sbValues.Append(BuildTextFrom("Beschreibung", instLang, param, true));
                                sbValues.Append("\"");
                            }
                            else
                            #endregion
                            #region BINARY_VALUE
                            if (param.Object_Type == BACnet_Object_Type.OBJECT_BINARY_VALUE)
                            {
                                if (manager != null)
                                    data = manager.GetRelevantOskarData();

                                Dictionary<uint, int> tab = info.CreateTabDpToRole();
                                int iRole = tab.ContainsKey(param.ID) ? tab[param.ID] : param.SecurityRole.Value;

                                string strOn = info.TranslateEST(0, propDp.GetBACnetProp("txt0"), instLang);
                                string strOff = info.TranslateEST(1, propDp.GetBACnetProp("txt1"), instLang);
                                string strEST = strOn + StrSepEST + strOff;

                                sbValues.Append(", \"");
                                sbValues.Append("");// immer leer
                                sbValues.Append("\", \"");
                                sbValues.Append(strEST);
                                sbValues.Append("\", " + 0 + ", " + 1 + ", \"" + "PB" + "\", \"" + stationBuildComp.ToString() + "\", \"" + "");
                                sbValues.Append("\"");

                                KeyValuePair<string, string> kvp = CalcOskarComplete(data, param.Id, dicVisibilityDependencies);
                                sbValues.Append(", \"");
                                sbValues.Append("");
                                sbValues.Append("\", \"");
                                sbValues.Append("");
                                sbValues.Append("\", \"");
                                sbValues.Append(kvp.Key);
                                sbValues.Append("\", \"");
                                sbValues.Append(kvp.Value);
                                sbValues.Append("\", \"");
                                sbValues.Append(iRole.ToString() + "\"");

                                sbValues.Append(", \"");
                                sbValues.Append(BuildTextFrom("Beschreibung", instLang, param, true));
                                sbValues.Append("\"");
                            }
                            else
                            #endregion
                            #region MULTI_STATE_VALUE
                            if (param.Object_Type == BACnet_Object_Type.OBJECT_MULTI_STATE_VALUE)
                            {
                                if (manager != null)
                                    data = manager.GetRelevantOskarData();

                                Dictionary<uint, int> tab = info.CreateTabDpToRole();
                                int iRole = tab.ContainsKey(param.ID) ? tab[param.ID] : param.SecurityRole.Value;

                                int iNumbersOfStates = 0;
                                StringBuilder strIniValues = info.TranslateEST(ref iNumbersOfStates, propDp.GetBACnetPropMultiStateTxtList(), StrSepEST, instLang);

                                sbValues.Append(", \"");
                                sbValues.Append("");// immmer leer
                                sbValues.Append("\", \"");
                                sbValues.Append(strIniValues.ToString());
                                sbValues.Append("\", ");
                                sbValues.Append("0"); //Min hier grund immer 0
                                sbValues.Append(", ");
                                sbValues.Append((iNumbersOfStates - 1).ToString());
                                sbValues.Append(", \"" + "PM" + "\", \"" + stationBuildComp.ToString() + "\", \"" + "");
                                sbValues.Append("\"");

                                KeyValuePair<string, string> kvp = CalcOskarComplete(data, param.Id, dicVisibilityDependencies);
                                sbValues.Append(", \"");
                                sbValues.Append("");
                                sbValues.Append("\", \"");
                                sbValues.Append("");
                                sbValues.Append("\", \"");
                                sbValues.Append(kvp.Key);
                                sbValues.Append("\", \"");
                                sbValues.Append(kvp.Value);
                                sbValues.Append("\", \"");
                                sbValues.Append(iRole.ToString() + "\"");

                                sbValues.Append(", \"");
                                sbValues.Append(BuildTextFrom("Beschreibung", instLang, param, true));
                                sbValues.Append("\"");
                            }
                            else
                            #endregion
                            #region ANALOG_LOCAL
                            if (param.Object_Type == BACnet_Object_Type.IXRIRIO_PROP_BASIS_PA_ANALOG)
                            {
                                if (manager != null)
                                    data = manager.GetRelevantOskarData();


                                Dictionary<uint, int> tab = info.CreateTabDpToRole();
                                // Without an entry in the role table, local parameter types use
                                // the default security role rather than the parameter's own.
                                int iRole = tab.ContainsKey(param.ID) ? tab[param.ID] : GrafProSecurityRoles.GetSecRoleDefault.Value;

                                string strMEH = propDp.GetBACnetProp("Units");
                                if (strMEH == "$dim_no-units")
                                    strMEH = "";
                                else
                                    strMEH = instLang.Translate(strMEH, 2);
                                double dMinValue = GpConvert.ToDouble(propDp.GetBACnetProp("Min_Pres_Value"));
                                double dMaxValue = GpConvert.ToDouble(propDp.GetBACnetProp("Max_Pres_Value"));
                                sbValues.Append(", \"");
                                sbValues.Append("");// Immer leer
                                sbValues.Append("\", \"");
                                sbValues.Append(strMEH);
                                sbValues.Append("\", ");
                                sbValues.Append(dMinValue.ToString("F5").Replace(',', '.'));
                                sbValues.Append(", ");
                                sbValues.Append(dMaxValue.ToString("F5").Replace(',', '.'));
                                sbValues.Append(", \"" + "AL" + "\", \"" + stationBuildComp.ToString() + "\", \"" + "");
                                sbValues.Append("\"");

                                KeyValuePair<string, string> kvp = CalcOskarComplete(data, param.Id, dicVisibilityDependencies);
                                sbValues.Append(", \"");
                                sbValues.Append("");
                                sbValues.Append("\", \"");
                                sbValues.Append("");
                                sbValues.Append("\", \"");
                                sbValues.Append(kvp.Key);
                                sbValues.Append("\", \"");
                                sbValues.Append(kvp.Value);
                                sbValues.Append("\", \"");
                                sbValues.Append(iRole.ToString() + "\"");

                                sbValues.Append(", \"");
                                sbValues.Append(BuildTextFrom("Beschreibung", instLang, param, true));
                                sbValues.Append("\"");
                            }
                            else
                            #endregion
                            #region BINARY_LOCAL

                            if (param.Object_Type == BACnet_Object_Type.IXRIRIO_PROP_BASIS_PA_BINARY)
                            {
                                if (manager != null)
                                    data = manager.GetRelevantOskarData();

                                Dictionary<uint, int> tab = info.CreateTabDpToRole();
                                int iRole = tab.ContainsKey(param.ID) ? tab[param.ID] : GrafProSecurityRoles.GetSecRoleDefault.Value;

                                string strOn = info.TranslateEST(0, propDp.GetBACnetProp("txt0"), instLang);
                                string strOff = info.TranslateEST(1, propDp.GetBACnetProp("txt1"), instLang);
                                string strEST = strOn + StrSepEST + strOff;

                                sbValues.Append(", \"");
                                sbValues.Append("");// immer leer
                                sbValues.Append("\", \"");
                                sbValues.Append(strEST);
                                sbValues.Append("\", " + 0 + ", " + 1 + ", \"" + "BL" + "\", \"" + stationBuildComp.ToString() + "\", \"" + "");
                                sbValues.Append("\"");

                                KeyValuePair<string, string> kvp = CalcOskarComplete(data, param.Id, dicVisibilityDependencies);
                                sbValues.Append(", \"");
                                sbValues.Append("");
                                sbValues.Append("\", \"");
                                sbValues.Append("");
                                sbValues.Append("\", \"");
                                sbValues.Append(kvp.Key);
                                sbValues.Append("\", \"");
                                sbValues.Append(kvp.Value);
                                sbValues.Append("\", \"");
                                sbValues.Append(iRole.ToString() + "\"");

                                sbValues.Append(", \"");
                                sbValues.Append(BuildTextFrom("Beschreibung", instLang, param, true));
                                sbValues.Append("\"");
                            }
                            else
                            #endregion
                            #region MULTI_STATE_LOCAL
                            if (param.Object_Type == BACnet_Object_Type.IXRIRIO_PROP_BASIS_PA_MULTISTATE)
                            {
                                if (manager != null)
                                    data = manager.GetRelevantOskarData();

                                Dictionary<uint, int> tab = info.CreateTabDpToRole();
                                int iRole = tab.ContainsKey(param.ID) ? tab[param.ID] : GrafProSecurityRoles.GetSecRoleDefault.Value;

                                int iNumbersOfStates = 0;
                                StringBuilder strIniValues = info.TranslateEST(ref iNumbersOfStates, propDp.GetBACnetPropMultiStateTxtList(), StrSepEST, instLang);

                                sbValues.Append(", \"");
                                sbValues.Append("");// immmer leer
                                sbValues.Append("\", \"");
                                sbValues.Append(strIniValues.ToString());
                                sbValues.Append("\", ");
                                sbValues.Append("0"); //Min hier grund immer 0
                                sbValues.Append(", ");
                                sbValues.Append((iNumbersOfStates - 1).ToString());
                                sbValues.Append(", \"" + "ML" + "\", \"" + stationBuildComp.ToString() + "\", \"" + "");
                                sbValues.Append("\"");

                                KeyValuePair<string, string> kvp = CalcOskarComplete(data, param.Id, dicVisibilityDependencies);
                                sbValues.Append(", \"");
                                sbValues.Append("");
                                sbValues.Append("\", \"");
                                sbValues.Append("");
                                sbValues.Append("\", \"");
                                sbValues.Append(kvp.Key);
                                sbValues.Append("\", \"");
                                sbValues.Append(kvp.Value);
                                sbValues.Append("\", \"");
                                sbValues.Append(iRole.ToString() + "\"");

                                sbValues.Append(", \"");
                                sbValues.Append(BuildTextFrom("Beschreibung", instLang, param, true));
                                sbValues.Append("\"");
                            }

                            #endregion
                            // As for datapoints, only a non-empty row is stored in the cache under
                            // the parameter id and station.
                            if (sbValues.Length > 0)
                                SetJsonDpDescriptionToCache(sbValues, instLang.Language, param.Id,  stationBuildComp, "GE6611", info);
                        }//ende_if (sbHelper == null)
                        else
                        {
                            sbValues = sbHelper;
                        }
                    }//ende_ if (stationBuildComp != 0)

                }//ende_ if (dpValue.Value is CSaGPItemParameter)
                #region CALENDER
                else if (dpValue.Value is CSaGPItemCalendar)
                {
                    // Calendar row, code CL. It has no station, limits 0 and 0, and fills only the
                    // security role and the description; the role is "0" when no calendar is
                    // present.
                    CSaGPItemCalendar calendar = (CSaGPItemCalendar)dpValue.Value;
                    sbValues.Append(", \"");
                    sbValues.Append("");
                    sbValues.Append("\", \"");
                    sbValues.Append("");
                    sbValues.Append("\", ");
                    sbValues.Append("0"); //Min hier grund immer 0
                    sbValues.Append(", ");
                    sbValues.Append("0");
                    sbValues.Append(", \"" + "CL" + "\", \"");
                    sbValues.Append("" + "\", \"");

                    sbValues.Append("" + "\", \"");

                    sbValues.Append("");
                    sbValues.Append("\", \"");
                    sbValues.Append("");
                    sbValues.Append("\", \"");
                    sbValues.Append("");
                    sbValues.Append("\", \"");
                    sbValues.Append("");
                    sbValues.Append("\", \"");
                    sbValues.Append((calendar != null ? calendar.SecurityRole.Value.ToString() : "0"));
                    sbValues.Append("\"");
                    sbValues.Append(", \"");
                    sbValues.Append(BuildTextFrom("Beschreibung", instLang, calendar, true));
                    sbValues.Append("\"");
                }
                #endregion
                #region SCHEDULE
                else if (dpValue.Value is CSaGPItemSchedule)
                {
                    CSaGPItemSchedule schedule = (CSaGPItemSchedule)dpValue.Value;
                    //Role ist wichtig wegen des anlegens von Zeitprogrammen im Dashboard
                    int roleSchedule = GrafProSecurityRoles.GetSecRoleDefault.Value;
                    // The schedule's own role replaces the default only when the registry flag
                    // IsUserRoleScheduleChangeable is set.
                    if (IXRIRIO.GrafPro.Registry.Daten.IsUserRoleScheduleChangeable)
                        roleSchedule = schedule != null ? schedule.SecurityRole.Value : 0;

                    sbValues.Append(", \"");
                    sbValues.Append("");
                    sbValues.Append("\", \"");
                    sbValues.Append("");
                    sbValues.Append("\", ");
                    sbValues.Append("0"); //Min hier grund immer 0
                    sbValues.Append(", ");
                    sbValues.Append("0");
                    // Schedules share the ZP code with schedule-time datapoints, but carry no
                    // station and no schedule id.
                    sbValues.Append(", \"" + "ZP" + "\", \"");
                    sbValues.Append("");
                    sbValues.Append("\", \"");

                    sbValues.Append("" + "\", \"");

                    sbValues.Append("");
                    sbValues.Append("\", \"");
                    sbValues.Append("");
                    sbValues.Append("\", \"");
                    sbValues.Append("");
                    sbValues.Append("\", \"");
                    sbValues.Append("");
                    sbValues.Append("\", \"");
                    sbValues.Append(roleSchedule.ToString());
                    sbValues.Append("\"");
                    sbValues.Append(", \"");
                    sbValues.Append(BuildTextFrom("Beschreibung", instLang, schedule, true));
                    sbValues.Append("\"");
                }
                #endregion

            }//ende_ if ((dpValue != null) && (dpValue.Value != null))

            // Reached when the id is unknown, its value has an unhandled type, no station was
            // found, or the object type matched no branch. The placeholder keeps the
            // thirteen-value layout, with an empty code, limits 0 and 0, and role "0".
            if (!(sbValues.Length > 0))
            {
                sbValues.Append(", \"");
                sbValues.Append("");
                sbValues.Append("\", \"");
                sbValues.Append("");
                sbValues.Append("\", ");
                sbValues.Append("0"); //Min hier grund immer 0
                sbValues.Append(", ");
                sbValues.Append("0");
                sbValues.Append(", \"" + "" + "\", \"" + "" + "\", \"" + "");
                sbValues.Append("\"");
                sbValues.Append(", \"");
                sbValues.Append("");
                sbValues.Append("\", \"");
                sbValues.Append("");
                sbValues.Append("\", \"");
                sbValues.Append("");
                sbValues.Append("\", \"");
                sbValues.Append("");
                sbValues.Append("\", \"");
                sbValues.Append("0");
                sbValues.Append("\"");
                sbValues.Append(", \"");
                sbValues.Append("");
                sbValues.Append("\"");
            }

            // A null sbJsonFile is accepted; the row is then only returned.
            if (sbJsonFile != null)
                sbJsonFile.Append(sbValues.ToString());
            return sbValues;
        }

        #endregion
    }
}
