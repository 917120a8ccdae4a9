/*
 * Collects the graphics shown on the web board and, if asked, writes a "WebBoardGrafikenLokal"
 * array of their data file names into the project JSON. Graphics listed in the sort order from a
 * data sheet and from "SortWEBboard" come first. The remaining graphics from info follow, unless
 * their id is in a filter list taken from another data sheet. Any exception is swallowed, and the
 * graphics gathered up to that point are returned.
 */
using IXRIRIO.GrafPro.Bibliothek;
using IXRIRIO.GrafPro.BACnet;
using IXRIRIO.GrafPro.DataBase;
using static IXRIRIO.GrafPro.DataBase.DpInfo;
using IXRIRIO.GrafPro.DbUtils;
using IXRIRIO.GrafPro.Datentypen;
using SaPluginInterface;
using System;
using System.Collections.Generic;
using System.Text;
using IXRIRIO.E33_Utils;

namespace ObsaNor
{
    /// <summary>
    ///
    /// </summary>
    partial class WebFileCreator
    {

        /// <summary>
        /// webboard im Project.json erstellen
        /// und
        /// prüfen ob webboard Grafiken nicht im Hierarchiebaum vorhanden sind und liefert alle Grafiken
        /// </summary>
        /// <param name="sbJsonFile">StringBuilder</param>
        /// <param name="oVisu">CSaGPItemVisuObjektEnum</param>
        /// <param name="info">IDpInfo</param>
        /// <param name="strHelperEndLine">String</param>
        /// <param name="bAddWebGrafikBlock">Boolean</param>
        /// <returns></returns>
        private List<CSaGPItemVisuObjektGrafik> WebBoardGrafiken(StringBuilder sbJsonFile, CSaGPItemVisuObjektEnum oVisu
                                                                 , SaPluginInterface.IDpInfo info, string strHelperEndLine
                                                                 , bool bAddWebGrafikBlock = false)
        {
            List<CSaGPItemVisuObjektGrafik> lstResult = new List<CSaGPItemVisuObjektGrafik>();

            if (oVisu != null)
            {
                // On an exception, lstResult keeps what was collected so far, and sbJsonFile may
                // already hold a partly written array.
                try
                {
                    #region TYPE-8
                    List<uint> lstFilterID;
                    // The filter ids only remove graphics from the unsorted remainder. A graphic
                    // named in the sort order is still included.
                    lstFilterID = GetSortReihenfolgeFromDatenblatt("4E7D691A-DA56-465A-A2F9-16705E615ABC", oVisu);
                    #endregion

                    Dictionary<uint, object> tabGrafikIDsDP = info.GetListAllGrafikWithFormat("");

                    #region get GUID sort List from datenblatt TYPE-1 / TYPE-8
                    // The data sheet order comes first and the "SortWEBboard" order follows. An id
                    // listed in both is added once, because its entry is removed on the first
                    // match.
                    List<uint> lstSortID_WebBoard = GetSortReihenfolgeFromDatenblatt("DBF3B77F-D0B1-41ED-B576-941584FD984D", oVisu);
                    lstSortID_WebBoard.AddRange(GetSortReihenfolgeFrom("SortWEBboard", oVisu));
                    #endregion

                    #region write webboard component and collect all webboard grafik
                    foreach (uint id in lstSortID_WebBoard)
                    {
                        if (tabGrafikIDsDP.ContainsKey(id))
                        {
                            CSaGPItemVisuObjektGrafik oGrafikWebBoard = tabGrafikIDsDP[id] as CSaGPItemVisuObjektGrafik;
                            if (oGrafikWebBoard != null) lstResult.Add(oGrafikWebBoard);

                            // Removing the entry keeps the remainder pass below from adding this
                            // graphic a second time.
                            tabGrafikIDsDP.Remove(id);
                        }
                    }

                    //check nicht sortierte boards
                    if (tabGrafikIDsDP.Count > 0)
                    {
                        // Unsorted graphics follow in the dictionary's enumeration order.
                        foreach (var kvp in tabGrafikIDsDP)
                        {
                            CSaGPItemVisuObjektGrafik oGrafikWebBoard = tabGrafikIDsDP[kvp.Key] as CSaGPItemVisuObjektGrafik;
                            if (oGrafikWebBoard != null)
                            {
                                if (!lstFilterID.Contains(oGrafikWebBoard.ID)) lstResult.Add(oGrafikWebBoard);
                            }
                        }
                    }

                    // The array is written only when requested and at least one graphic was found,
                    // so no empty array appears.
                    if (bAddWebGrafikBlock && lstResult.Count > 0)
                    {
                        int iEinschubSpaces = 3;
                        string strEinr = ""; strEinr = strEinr.PadLeft(iEinschubSpaces, ' ');

                        #region create "WebBoardGrafikenLokal" Array
                        sbJsonFile.AppendLine("\"WebBoardGrafikenLokal\":");
                        sbJsonFile.AppendLine("[");

                        foreach (CSaGPItemVisuObjektGrafik oGrafikWebBoard in lstResult)
                        {
                            // The file name uses the graphic's running number taken from its id;
                            // running number 12 gives "PV_12.js".
                            uint uiGrafikLfdNr = IdMgr.LfdnrFromId(oGrafikWebBoard.ID);
                            string strWebBoardDataFilename = "PV_" + uiGrafikLfdNr.ToString() + ".js";
                            sbJsonFile.Append(strEinr);
                            sbJsonFile.AppendLine("\"" + strWebBoardDataFilename + "\",");
                        }

                        // Every element is written with a trailing comma. When the builder ends
                        // with strHelperEndLine, one character is removed where that ending
                        // starts, which drops the last element's comma when the ending begins with
                        // it.
                        if (sbJsonFile.ToString().EndsWith(strHelperEndLine))
                            sbJsonFile.Remove(sbJsonFile.Length - (strHelperEndLine.Length), 1);
                        sbJsonFile.AppendLine("],");
                        #endregion
                    }
                    #endregion

                }
                catch (Exception)
                {
                }
            }

            return lstResult;
        }
    }
}
