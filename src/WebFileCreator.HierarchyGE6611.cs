/*
 * Writes a visualization hierarchy into a StringBuilder as nested JSON, with each entry keyed by
 * an eight-digit hex ID. The method calls itself for each node, so every level is one more JSON
 * object and is indented three spaces deeper. Child nodes and non-graphic leaves take their IDs
 * from tabMenue.AddMenue. Graphic leaves become empty objects and their IDs are recorded in
 * tabIdsDP. Other leaves become arrays of data points written by WriteDPinJsonFromConfig, so the
 * builder, the menu table and the ID table are shared across every level of the recursion.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using System.Windows;

using IXRIRIO.E33_Utils.GrafPro;
using IXRIRIO.GrafPro.Bibliothek;
using IXRIRIO.GrafPro.DataBase;
using IXRIRIO.GrafPro.DbUtils;

using SaPluginInterface;
using static ObsaNor.TreeViewVisuPMHierarchie;

namespace ObsaNor
{
    partial class WebFileCreator
    {
        #region GE6611 helpers
        private void HelperCreateJsonFromConfigGE6611(LangUtilsDyn instLang, Anlage objAnl, IDpInfo info, Hashtable tabDatenBlaetter, Dictionary<uint, object> tabIdsDP, int iEinschubSpaces, ItemNodeVisuHierarchie itemNodeHierarchie, TabMenueNode tabMenue, StringBuilder sbJsonFile)
        {
            // The increment happens on a local copy, so siblings share one indent. For example, a
            // call with 0 writes its keys at 3 spaces, and the nested call made from it writes at
            // 6.
            iEinschubSpaces += 3;
            String sEinschubSpaces = "";
            sEinschubSpaces = sEinschubSpaces.PadLeft(iEinschubSpaces, ' ');
            // Counts entries written at this level, starting at 1 so that no comma is written
            // before the first entry.
            int iWriteDelimiter = 1;
            foreach (ItemVisuHierarchie item in itemNodeHierarchie.SubHierarchie)
            {
                if (item != null)
                {
                    // A comma is written only once an entry exists and the current item has a
                    // CSaGPItemVisuObjektData sheet. Items without one produce no output below, so
                    // they also produce no stray comma.
                    if (iWriteDelimiter > 1 && tabDatenBlaetter[item.DatenBlattGUID] is CSaGPItemVisuObjektData)
                        sbJsonFile.AppendLine(",");

                    if (item is ItemNodeVisuHierarchie)
                    {
                        CSaGPItemVisuObjektData datenblatt = tabDatenBlaetter[item.DatenBlattGUID] as CSaGPItemVisuObjektData;
                        if (datenblatt != null)
                        {
                            uint iIdTabmenue = tabMenue.AddMenue(datenblatt);

                            sbJsonFile.Append(sEinschubSpaces);
                            sbJsonFile.AppendLine("\"0x" + iIdTabmenue.ToString("X8") + "\":");
                            sbJsonFile.Append(sEinschubSpaces);
                            sbJsonFile.AppendLine("{");
                            // The child level gets the unincremented indent and adds its own three
                            // spaces.
                            HelperCreateJsonFromConfigGE6611(instLang, objAnl, info, tabDatenBlaetter, tabIdsDP, iEinschubSpaces, item as ItemNodeVisuHierarchie, tabMenue, sbJsonFile);
                            sbJsonFile.Append(sEinschubSpaces);
                            // The closing brace gets no newline, so the next sibling's comma or
                            // the final AppendLine ends the line.
                            sbJsonFile.Append("}");
                            iWriteDelimiter++;
                        }
                    }
                    else
                    {
                        CSaGPItemVisuObjektData datenblatt = tabDatenBlaetter[item.DatenBlattGUID] as CSaGPItemVisuObjektData;
                        if (datenblatt != null)
                        {
                            if (datenblatt.IsGrafik)
                            {
                                uint iIdGrafik = datenblatt.IdGrafik;

                                sbJsonFile.Append(sEinschubSpaces);
                                // A graphic leaf has no children and no data points, so it is
                                // written as an empty object keyed by its graphic ID.
                                sbJsonFile.Append("\"0x" + iIdGrafik.ToString("X8") + "\": {}");
                                iWriteDelimiter++;

                                ItemDpVisuGrid item1 = new ItemDpVisuGrid(-1, iIdGrafik, datenblatt.Name, "");
                                // Only the first entry per graphic ID is kept, so a repeated ID
                                // does not throw.
                                if (!tabIdsDP.ContainsKey(iIdGrafik)) tabIdsDP.Add(iIdGrafik, item1); // store track-ids for later use
                            }
                            else
                            {
                                uint iIdTabmenue = tabMenue.AddMenue(datenblatt);

                                sbJsonFile.Append(sEinschubSpaces);
                                sbJsonFile.AppendLine("\"0x" + iIdTabmenue.ToString("X8") + "\":");
                                sbJsonFile.Append(sEinschubSpaces);
                                sbJsonFile.AppendLine("[");
                                // If the list is null, the array is written as an empty "[" … "]"
                                // pair.
                                ArrayList alTabInfo = GetListDPFromCache(datenblatt, info);
                                if (alTabInfo != null)
                                {
                                    // This is a separate comma counter for the array. It is passed
                                    // by ref so the callee can carry it from one data point to the
                                    // next.
                                    int iWriteDelimiterElem = 1;
                                    foreach (object item1 in alTabInfo)
                                    {
                                        ItemDpVisuGrid itemDPLocal = ItemDpVisuGrid.ConvertTo(item1, typeof(ItemDpVisuGrid)) as ItemDpVisuGrid;
                                        if (itemDPLocal != null)
                                        {
                                            IDKenner idKenner = IdMgr.GetKennerFromID(itemDPLocal.ID);
                                            Object objGetTabInfoObject = info.GetTabInfoObject(itemDPLocal.ID);
                                            // A data point is written only if the info source
                                            // knows its ID, apart from text references, which are
                                            // written even without a tab info object.
                                            if (objGetTabInfoObject != null || idKenner == IDKenner.keTextReferenz/*für "SPARE"-Adernr*/)
                                            {
                                                WriteDPinJsonFromConfig(ref iWriteDelimiterElem, sEinschubSpaces, itemDPLocal, info, tabIdsDP, sbJsonFile, instLang);
                                            }
                                        }
                                    }
                                    sbJsonFile.AppendLine();
                                }
                                sbJsonFile.Append(sEinschubSpaces);
                                sbJsonFile.Append("]");
                                iWriteDelimiter++;
                            }
                        }
                    }
                }
            }
            // Ends the line of the last entry at this level before the caller closes the brace.
            sbJsonFile.AppendLine();
        }
        #endregion GE6611 helpers
    }
}
