/*
 * Handles context-menu actions on the visualization hierarchy tree. One action builds a hierarchy
 * of data sheets and tree nodes from the plant's process model. A second adds newly exported data
 * points to that hierarchy. A third marks configured graphic animations whose data point no longer
 * exists, and a fourth adds a hand-named group node. Each handler expects the menu item's Tag to
 * hold the clicked Node, whose own Tag is a VisuTag naming the plant in NameAnlage. The add
 * handler saves the IDs it placed with SerializeLastImportTab; the update handler reads them back
 * with DeserializeLastImportTab, proceeds only when that returns true, and passes them to
 * CompleteTabWithExportedDP.
 */
using Crownwood.DotNetMagic.Controls;
using SA_GProManageDpLib;
using IXRIRIO.E33_Utils;
using IXRIRIO.E33_Utils.GrafPro;
using IXRIRIO.GrafPro;
using IXRIRIO.GrafPro.BACnet;
using IXRIRIO.GrafPro.Bibliothek;
using IXRIRIO.GrafPro.DataBase;
using IXRIRIO.GrafPro.Datentypen;
using IXRIRIO.GrafPro.DbUtils;
using SaPluginInterface;
using SVGLibEditor;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows.Forms;

namespace ObsaNor
{
    partial class TreeViewVisuPMHierarchie
    {
        /// <summary>
        /// Rebuilds the custom hierarchy from scratch. It first strips BACnet object graphics out
        /// of the existing sheets and files those graphics into two fixed folder sheets,
        /// duplicating some of them. It then clears the tree under the hierarchy node and recreates
        /// one node and sheet per process-model element or group. Finally it fills each element
        /// sheet with the data points CompleteTabWithExportedDP returns and records their IDs for
        /// later updates.
        /// </summary>
        public void TFC_AddAutoCfgClick(object sender, EventArgs e)
        {
            // The handler does nothing unless the menu item carries a Node whose Tag is a VisuTag.
            if (sender is ToolStripMenuItem tmi && tmi.Tag != null
                && tmi.Tag is Node node && node.Tag != null              //Auf der Wurzel
                && node.Tag is VisuTag tagWurzel                         //Element klicken
            )
            {
                // The generated hierarchy goes under the child node with this text; if the clicked
                // node has no such child, nothing happens.
                var nodeParent = FindNodeManagedFromText("$ProzView_CoustomHierarchy", node.Nodes);
                if (nodeParent != null)
                {
                    // The plant is taken from the hierarchy child's tag, not from the clicked
                    // node's tag.
                    VisuTag node1Tag = (VisuTag)(object)nodeParent.Tag;
                    var anlage = Daten.GetProjekt(node1Tag.NameAnlage);
                    if (anlage != null)
                    {
                        // ht stays null when no configuration is found, which skips
                        // SerializeLastImportTab at the end; the tree refresh and store below
                        // still run.
                        Hashtable ht = null;

                        // Every sheet this method reads, creates or deletes belongs to this
                        // configuration.
                        CSaGPItemVisuObjektEnum items = GetVisuKonfiguration();
                        if (items != null)
                        {
                            //Muss man erstmal abfragen mit Message?
                            if (nodeParent.Nodes.Count > 0)
                            {
                                var msg = LangUtils.Translate("GrafPro.ViewVisuHierarchie.QuestionConfigAvailable");
                                // The translated text marks line breaks with $LF$, which are
                                // turned into CRLF so the message box shows separate lines.
                                string strMsg = msg.Replace("$LF$", "\r\n");

                                DialogResult res = MessageBox.Show(strMsg, LangUtils.Translate("GrafPro.FullTitle")
                                    , MessageBoxButtons.YesNo, MessageBoxIcon.Question);
                                // The question is only asked when the hierarchy node already has
                                // children, since those are cleared below; answering No leaves
                                // everything unchanged.
                                if (res == DialogResult.No)
                                {
                                    return;
                                }
                            }

                            #region Alle Grafiken die BACnet Objects enthalten umbenutzen

                            // Gathers graphic IDs from all sheets as a plain list with no
                            // duplicate check, so an ID found on two sheets is handled twice in
                            // the loop over this list.
                            List<uint> listIDsGraficsCommon = new List<uint>();  //Alle IDs in einer doppelten Collection (von der Anzahl der Grafiken...)
                            // Counts sheets that were queued for deletion or had entries removed.
                            int iCntList = 0;

                            // Deletion of these sheets is deferred until the loop over listAllData
                            // has finished.
                            List<CSaGPItemVisuObjektData> delGraphics = new List<CSaGPItemVisuObjektData>();

                            List<CSaGPItemVisuObjektData> listAllData = items.GetListDatenBlaetter();
                            foreach (CSaGPItemVisuObjektData data in listAllData)
                            {
                                // These two fixed sheet GUIDs are the folder sheets that the loop
                                // over listAllData fills with graphic entries, so their own
                                // contents are left untouched here.
                                if (data.DatenBlattGuid == "4E7D691A-DA56-465A-A2F9-16705E615ABC" || data.DatenBlattGuid == "DBF3B77F-D0B1-41ED-B576-941584FD984D")
                                {
                                    continue;
                                }

                                #region Eigenschaften File xml IDGrafik kojungieren zu visucfg xml

                                // A sheet with no VisuCfgValue whose Eigenschaften mention
                                // IdGrafik in any letter case stands for a single graphic. The
                                // text check is only a pre-filter; the parsed attributes must
                                // confirm the property before the sheet's graphic ID is taken and
                                // the sheet is queued for deletion.
                                if (string.IsNullOrWhiteSpace(data.VisuCfgValue) && data.Eigenschaften.ToUpper().Contains("IdGrafik".ToUpper()))
                                {
                                    Ixririo_BACnetXmlAtt attObj = new Ixririo_BACnetXmlAtt(data.Eigenschaften);
                                    if (attObj.IsBACnetPropAvailable("IdGrafik"))
                                    {
                                        listIDsGraficsCommon.Add(GpConvert.ToUInt(attObj.GetBACnetProp("IdGrafik")));
                                        delGraphics.Add(data);
                                        ++iCntList;
                                        continue;
                                    }
                                }
                                #endregion

                                // Collects the entries that stay on the sheet after BACnet object
                                // graphics are pulled out.
                                var edit = new ArrayList();     //Umgeschriebene visu Config
                                var tabGrid = FormVisuGrid.DeserializeVisuData(data.VisuCfgValue);
                                // A null or empty deserialized grid leaves the sheet as it is.
                                if (tabGrid != null && tabGrid.Count > 0)
                                {
                                    foreach (var item in tabGrid)
                                    {
                                        // An entry that does not convert to ItemDpVisuGrid goes
                                        // into neither list, so it is also dropped when the sheet
                                        // is rewritten.
                                        ItemDpVisuGrid work = ItemDpVisuGrid.ConvertTo(item, typeof(ItemDpVisuGrid)) as ItemDpVisuGrid;
                                        if (work != null)
                                        {
                                            // The ID's kind comes from IdMgr; BACnet object
                                            // graphic IDs are moved to the common list, all other
                                            // entries are kept.
                                            var kenner = IdMgr.GetKennerFromID(work.ID);
                                            if (kenner == IDKenner.BACnetObjectgraphic)
                                            {
                                                listIDsGraficsCommon.Add(work.ID);
                                            }
                                            else
                                            {
                                                edit.Add(item);
                                            }
                                        }
                                    }

                                    // The sheet is rewritten only when something was removed. For
                                    // example, 5 entries of which 2 are graphics leave edit with
                                    // 3, so the sheet is saved with those 3.
                                    if (edit.Count != tabGrid.Count)
                                    {
                                        data.VisuCfgValue = FormVisuGrid.SerializeVisuData(edit);
                                        ++iCntList;
                                    }
                                }
                            }

                            #endregion

                            if (delGraphics.Count > 0)
                            {
                                foreach (CSaGPItemVisuObjektData obj in delGraphics)
                                {
                                    // Sheets are deleted by their GUID.
                                    items.DeleteItemData(obj.DatenBlattGuid);
                                }
                            }

                            // Every collected graphic ends up listed in the first folder sheet,
                            // except a special one whose copy could not be created. When the
                            // special marker is present, the graphic is also duplicated into the
                            // second sheet.
                            foreach (uint item in listIDsGraficsCommon)
                            {
                                var objGrafic = anlage.VISUAL_ENUM.GetItemGrafik(item);     //GrafikObj                                

                                // Captured before any rename, so both suffixes below build on the
                                // original name: for example, Pump becomes Pump_WEB and its copy
                                // Pump_6611.
                                string name = objGrafic.Name;
                                List<string> multi = objGrafic.VisuCfgExt.GetListMultiDisplayFormatObjectGrafik();
                                // Graphics whose multi display format list contains this fixed
                                // entry take the duplicating branch.
                                if (multi.Contains("BEA0415A-1B2A-4CB3-AB45-A184467BBC78"))       //Spezial Benennung
                                {
                                    //WEB Doppel erstellen und alte rename
                                    uint? neuID = FormVisuGrid.CreateCopyGrafik(anlage, objGrafic.ID);
                                    // If no copy could be created, the graphic is added to neither
                                    // folder sheet.
                                    if (neuID != null)
                                    {
                                        //Alte WEB rename in WEB bei Multi
                                        if (objGrafic.VisuCfgExt.RemoveMultiDisplayFormatObjectGrafik("BEA0415A-1B2A-4CB3-AB45-A184467BBC78"))
                                        {
                                            objGrafic.Name = name + "_WEB";
                                            objGrafic.Update();
                                            // Read-modify-write of the folder's contents: fetch
                                            // the current list, append an entry with -1 and the
                                            // graphic's ID and name, then write the whole list
                                            // back.
                                            var tmpWEB = FormVisuGrafik.GetAllGrafikObjectInFolder(anlage.VISUAL_ENUM.GetDatenBlatt(items.KonfigurationsGuid, "DBF3B77F-D0B1-41ED-B576-941584FD984D"));
                                            tmpWEB.Add(new ItemDpVisuGrid(-1, objGrafic.ID, objGrafic.Name, ""));
                                            FormVisuGrafik.SetAllGrafikObjectInFolder(anlage.VISUAL_ENUM.GetDatenBlatt(items.KonfigurationsGuid, "DBF3B77F-D0B1-41ED-B576-941584FD984D"), tmpWEB);
                                        }

                                        //6611 add
                                        var objGrafic2 = anlage.VISUAL_ENUM.GetItemGrafik(neuID.Value);     //GrafikObj
                                        objGrafic2.Name = name + "_6611";
                                        objGrafic2.Update();
                                        // The copy's VisuCfg is replaced by the editor's default
                                        // worksheet, so it does not carry the original's drawing.
                                        var xamlSheet = DlgXamlVecEditor.GetDefaultWorkSheet();
                                        objGrafic2.VisuCfg = xamlSheet.ToString();
                                        var tmp6611 = FormVisuGrafik.GetAllGrafikObjectInFolder(anlage.VISUAL_ENUM.GetDatenBlatt(items.KonfigurationsGuid, "4E7D691A-DA56-465A-A2F9-16705E615ABC"));
                                        tmp6611.Add(new ItemDpVisuGrid(-1, objGrafic2.ID, objGrafic2.Name, ""));
                                        FormVisuGrafik.SetAllGrafikObjectInFolder(anlage.VISUAL_ENUM.GetDatenBlatt(items.KonfigurationsGuid, "4E7D691A-DA56-465A-A2F9-16705E615ABC"), tmp6611);
                                    }
                                }
                                else
                                {
                                    // Graphics without the marker are listed in the first folder
                                    // sheet under their current name.
                                    var tmpWEB = FormVisuGrafik.GetAllGrafikObjectInFolder(anlage.VISUAL_ENUM.GetDatenBlatt(items.KonfigurationsGuid, "DBF3B77F-D0B1-41ED-B576-941584FD984D"));
                                    tmpWEB.Add(new ItemDpVisuGrid(-1, objGrafic.ID, objGrafic.Name, ""));
                                    FormVisuGrafik.SetAllGrafikObjectInFolder(anlage.VISUAL_ENUM.GetDatenBlatt(items.KonfigurationsGuid, "DBF3B77F-D0B1-41ED-B576-941584FD984D"), tmpWEB);
                                }
                            }

                            #region Alle DP zum auslesen aufsammeln

                            // Collects each data point ID placed on a sheet exactly once; this
                            // becomes the import table saved at the end.
                            ht = new Hashtable();

                            // Only element nodes get an entry here, so groups never receive data
                            // points from CompleteTabWithExportedDP.
                            var prozDic = new Hashtable();                                             //DakoID,List von Visudaten für die alle Werte ausgelsenwerden sollen
                            // Lets the returned data point lists be routed back to the sheet
                            // created for each element.
                            var mapIDTextTable = new Hashtable();                                      //DakoID,DatenBlattGuid

                            // Nodes are appended in the order SortTreePosList returns.
                            List<CSaGProItemFbProzessModell> liste = anlage.FbCfg.PM.SortTreePosList();
                            // Layout is suspended for the bulk rebuild and resumed after the
                            // hierarchy is built.
                            base.SuspendLayout();
                            // The old children are removed only after the user confirmed above.
                            nodeParent.Nodes.Clear();

                            #region Hierachie aufbauen
                            // Maps a process-model ID to the tree node created for it. This way an
                            // ancestor shared by many elements is created once, and later elements
                            // attach beneath it.
                            Hashtable added = new Hashtable();

                            Node n = null;
                            Node nInsert = null;


                            CSaGProItemFbProzessModell proz;
                            CSaGPItemVisuObjektData dataProzNew;
                            string guidDataBlatt;
                            CSaGPItemVisuObjektData dataPlanNew;
                            string guidDataBlatt2;

                            foreach (CSaGProItemFbProzessModell elem in liste)
                            {
                                // Each element starts at the hierarchy node and descends through
                                // its ancestor chain.
                                nInsert = (Node)nodeParent;
                                n = null;

                                //Elternknoten in der Hierachie anlegen
                                int[] parents = elem.ArrayIDs;
                                // IDs of zero or less are skipped. For example, an element with
                                // ArrayIDs {0, 3, 7} gets a node for 3 under the hierarchy node
                                // and a node for 7 under 3, both created only if missing; the
                                // element itself then goes under 7.
                                foreach (int parent in parents)
                                {
                                    if (parent > 0)
                                    {
                                        if (added[parent] == null)
                                        {
                                            proz = anlage.FbCfg.PM[parent];
                                            // Element ancestors become plant nodes backed by a
                                            // sheet and a prozDic entry; group ancestors become
                                            // group nodes backed by a sheet only.
                                            if (proz.TypeKnoten == TypeKnotenProzessModell.element)
                                            {
                                                if (!prozDic.ContainsKey((uint)proz.ID))       //Sicherheit prüfen ob diese ID noch nicht enthalten ist
                                                {
                                                    prozDic.Add((uint)proz.ID, new List<ItemDpVisuGrid>());
                                                }

                                                //DataBlatt zu proz anlegen                                                
                                                dataProzNew = items.CreateNewItemData("");
                                                dataProzNew.Name = proz.Name;                    //Proz Name
                                                // The sheet text is derived from the process-model
                                                // item by the shared helper, which the update
                                                // handler also uses.
                                                dataProzNew.Text = Helper_TFC_AddAutoCfgClick_CreateText(proz);

                                                guidDataBlatt = dataProzNew.DatenBlattGuid;
                                                if (!mapIDTextTable.ContainsKey((uint)proz.ID))
                                                {
                                                    mapIDTextTable.Add((uint)proz.ID, guidDataBlatt);
                                                }

                                                //Datablatt u. Node in Hierachie anlegen
                                                n = new NodePlan(proz.Name);           //Proz Name       
                                                // The tag ties the node to the configuration and the
                                                // new sheet's GUID, which the update handler later
                                                // reads back through DatenBlattGuid.
                                                n.Tag = new VisuTagBlatt(VisuTag.tagNode.visu_plant, node1Tag.NameAnlage, items.KonfigurationsGuid, guidDataBlatt);
                                                nInsert.Nodes.Add(n);
                                                UpdateNodeToolTip(n, items);

                                                added.Add(parent, n);
                                            }
                                            else if (proz.TypeKnoten == TypeKnotenProzessModell.gruppe)
                                            {
                                                //DataBlatt zu function anlegen                                                
                                                dataPlanNew = items.CreateNewItemData("");
                                                dataPlanNew.Name = proz.Name;                    //Proz Name
                                                dataPlanNew.Text = Helper_TFC_AddAutoCfgClick_CreateText(proz);

                                                guidDataBlatt2 = dataPlanNew.DatenBlattGuid;

                                                //Datablatt u. Node in Hierachie anlegen
                                                n = new NodeGroup(proz.Name);           //Funktion Name       
                                                n.Tag = new VisuTagBlatt(VisuTag.tagNode.visu_group, node1Tag.NameAnlage, items.KonfigurationsGuid, guidDataBlatt2);
                                                nInsert.Nodes.Add(n);
                                                UpdateNodeToolTip(n, items);

                                                added.Add(parent, n);
                                            }
                                        }
                                        // Descend, so the next ancestor or the element itself is
                                        // inserted under this node.
                                        nInsert = (Node)added[parent];
                                    }
                                }
                                // The element is skipped if an earlier element already created it
                                // as an ancestor.
                                if (added[elem.ID] == null)
                                {
                                    // Handled the same way as ancestors: elements get a plant node
                                    // and a prozDic entry, groups get a group node.
                                    if (elem.TypeKnoten == TypeKnotenProzessModell.element)
                                    {
                                        if (!prozDic.ContainsKey((uint)elem.ID))       //Sicherheit prüfen ob diese ID noch nicht enthalten ist
                                        {
                                            prozDic.Add((uint)elem.ID, new List<ItemDpVisuGrid>());
                                        }

                                        //DataBlatt zu proz anlegen                                        
                                        dataProzNew = items.CreateNewItemData("");
                                        dataProzNew.Name = elem.Name;                    //Proz Name
                                        dataProzNew.Text = Helper_TFC_AddAutoCfgClick_CreateText(elem);

                                        guidDataBlatt = dataProzNew.DatenBlattGuid;
                                        if (!mapIDTextTable.ContainsKey((uint)elem.ID))
                                        {
                                            mapIDTextTable.Add((uint)elem.ID, guidDataBlatt);
                                        }

                                        //Datablatt u. Node in Hierachie anlegen
                                        n = new NodePlan(elem.Name);           //Proz Name       
                                        n.Tag = new VisuTagBlatt(VisuTag.tagNode.visu_plant, node1Tag.NameAnlage, items.KonfigurationsGuid, guidDataBlatt);
                                        nInsert.Nodes.Add(n);
                                        UpdateNodeToolTip(n, items);

                                        added.Add(elem.ID, n);
                                    }
                                    else if (elem.TypeKnoten == TypeKnotenProzessModell.gruppe)
                                    {
                                        //DataBlatt zu function anlegen                                       
                                        dataPlanNew = items.CreateNewItemData("");
                                        dataPlanNew.Name = elem.Name;                    //Proz Name
                                        dataPlanNew.Text = Helper_TFC_AddAutoCfgClick_CreateText(elem);

                                        guidDataBlatt = dataPlanNew.DatenBlattGuid;

                                        //Datablatt u. Node in Hierachie anlegen
                                        n = new NodeGroup(elem.Name);           //Funktion Name       
                                        n.Tag = new VisuTagBlatt(VisuTag.tagNode.visu_group, node1Tag.NameAnlage, items.KonfigurationsGuid, guidDataBlatt);
                                        nInsert.Nodes.Add(n);
                                        UpdateNodeToolTip(n, items);

                                        added.Add(elem.ID, n);
                                    }
                                }
                            }

                            #endregion

                            // Layout resumes only after every node has been added.
                            base.ResumeLayout();
                            #endregion

                            #region Alle BACnet Objecte zum auslesen aufsammeln
                            // The data point lookup is created from the plant's function
                            // configuration.
                            IDpInfo ifDP = anlage.FbCfg.CreateDpInfo();

                            // Fills each element's list with its exported data points; null is
                            // passed where the update handler passes the previous import table.
                            Hashtable table = ifDP.CompleteTabWithExportedDP(prozDic, null);
                            foreach (DictionaryEntry item in table)
                            {
                                uint id = (uint)item.Key;
                                List<ItemDpVisuGrid> list = (List<ItemDpVisuGrid>)item.Value;
                                // Elements with no sheet GUID on record are skipped.
                                var value = mapIDTextTable[id] as string;                    //Hole datenblatt guid zur ID=key

                                if (value != null)
                                {
                                    var data = items.GetDatenBlatt(value);
                                    if (data != null)
                                    {
                                        var arr = new ArrayList(list);
                                        // A non-empty list is serialized into the sheet and its
                                        // IDs are recorded once each in ht; an empty list clears
                                        // the sheet's VisuCfg.
                                        if (arr.Count > 0)
                                        {
                                            data.VisuCfg = FormVisuGrid.SerializeVisuData(arr);

                                            foreach (ItemDpVisuGrid dpNew in list)
                                            {
                                                if (!ht.ContainsKey(dpNew.ID))
                                                {
                                                    ht.Add(dpNew.ID, null);
                                                }
                                            }
                                        }
                                        else
                                        {
                                            data.VisuCfg = "";
                                        }
                                    }
                                }
                            }


                            #endregion

                        }
                        // The refresh and the store under the label AddAutoCfg also run when no
                        // configuration was found.
                        UpdateVisuHierarchie();
                        Daten.CurrentProjekt.store("AddAutoCfg");

                        if (ht != null)
                        {
                            // Saves the placed IDs so that a later update can pass them to
                            // CompleteTabWithExportedDP.
                            SerializeLastImportTab(anlage, ht);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Adds data points to the existing hierarchy without clearing it. Using the previously
        /// saved import table, it collects the new points for each process-model item, finds or
        /// creates the item's node path, and appends the points to the sheet behind the final node.
        /// It then extends the saved table and reports how many points were added.
        /// </summary>
        public void TFC_UpdateAutoCfgClick(object sender, EventArgs e)
        {
            if (sender is ToolStripMenuItem tmi && tmi.Tag != null
                && tmi.Tag is Node node && node.Tag != null              //Auf der Wurzel
                && node.Tag is VisuTag tagWurzel                         //Element klicken
            )
            {
                var nodeParent = FindNodeManagedFromText("$ProzView_CoustomHierarchy", node.Nodes);
                if (nodeParent != null)
                {
                    VisuTag node1Tag = (VisuTag)(object)nodeParent.Tag;
                    var anlage = Daten.GetProjekt(node1Tag.NameAnlage);
                    if (anlage != null)
                    {
                        var items = GetVisuKonfiguration();
                        if (items != null)
                        {
                            Hashtable nextHash;
                            // Without a saved import table, the handler stops silently with no
                            // message.
                            if (DeserializeLastImportTab(anlage, out nextHash))
                            {
                                var ifDP = anlage.FbCfg.CreateDpInfo();

                                var prozDic = new Hashtable();                                             //DakoID,List von Visudaten für die alle Werte ausgelsenwerden sollen                                                            

                                List<CSaGProItemFbProzessModell> liste = anlage.FbCfg.PM.SortTreePosList();
                                // Unlike the add handler, every process-model item gets an entry
                                // here, groups included.
                                foreach (CSaGProItemFbProzessModell item in liste)
                                {
                                    if (!prozDic.ContainsKey((uint)item.ID))       //Sicherheit prüfen ob diese ID noch nicht enthalten ist
                                    {
                                        prozDic.Add((uint)item.ID, new List<ItemDpVisuGrid>());
                                    }
                                }

                                // The previous import table is passed so the returned lists can be
                                // appended as new entries.
                                Hashtable table = ifDP.CompleteTabWithExportedDP(prozDic, nextHash);

                                //Nicht exixtierende löschen
                                var listWeg = new List<uint>();
                                foreach (DictionaryEntry item in table)
                                {
                                    uint id = (uint)item.Key;
                                    var list = item.Value as List<ItemDpVisuGrid>;
                                    // Items whose list came back empty are collected first and
                                    // removed after the loop, since removing from a Hashtable
                                    // while enumerating it throws InvalidOperationException.
                                    if (list != null && list.Count <= 0)
                                    {
                                        listWeg.Add(id);
                                    }
                                }

                                foreach (var item in listWeg)
                                {
                                    table.Remove(item);
                                }

                                var listImportedDp = new List<uint>();

                                // When nothing is left to add, the tree and the project stay
                                // untouched, but the count message below still appears with 0.
                                if (table.Count > 0)
                                {
                                    base.SuspendLayout();

                                    foreach (CSaGProItemFbProzessModell item in liste)
                                    {
                                        if (table.ContainsKey((uint)item.ID))       //Sicherheit prüfen ob diese ID noch nicht enthalten ist
                                        {
                                            var listDP = (List<ItemDpVisuGrid>)table[(uint)item.ID];

                                            string visuMessage;
                                            // Walks from the hierarchy node down the item's
                                            // ancestor chain; CreateOrFindeNode yields the
                                            // matching child under the current node, creating it
                                            // when needed.
                                            Node nParent = nodeParent;
                                            int[] parents = item.ArrayIDs;
                                            foreach (int parent in parents)
                                            {
                                                if (parent > 0)
                                                {
                                                    var proz = anlage.FbCfg.PM[parent];                                                    
                                                    visuMessage = Helper_TFC_AddAutoCfgClick_CreateText(proz);
                                                    nParent = CreateOrFindeNode(items, node1Tag.NameAnlage, proz.Name, visuMessage, proz.TypeKnoten, nParent);
                                                }
                                            }
                                            visuMessage = Helper_TFC_AddAutoCfgClick_CreateText(item);
                                            nParent = CreateOrFindeNode(items, node1Tag.NameAnlage, item.Name, visuMessage, item.TypeKnoten, nParent);
                                            // Data points are added only when the final node
                                            // carries a VisuTagBlatt whose sheet exists and whose
                                            // VisuCfg deserializes.
                                            if (nParent != null && nParent.Tag is VisuTagBlatt visuTag)
                                            {
                                                var dataGuid = visuTag.DatenBlattGuid;
                                                var datenBlatt = items.GetDatenBlatt(dataGuid);
                                                if (datenBlatt != null)
                                                {
                                                    var arr = FormVisuGrid.DeserializeVisuData(datenBlatt.VisuCfg);
                                                    if (arr != null)
                                                    {
                                                        foreach (var neu in listDP)
                                                        {
                                                            arr.Add(neu);
                                                            listImportedDp.Add(neu.ID);
                                                        }
                                                        // The sheet's existing entries are kept and the new
                                                        // ones appended before serializing back.
                                                        datenBlatt.VisuCfg = FormVisuGrid.SerializeVisuData(arr);
                                                    }
                                                }
                                            }
                                        }
                                    }
                                    base.ResumeLayout();

                                    UpdateVisuHierarchie();

                                    Daten.CurrentProjekt.store("UpdateAutoCfg");
                                }

                                #region Die Importierten im HashTable mit aktuebkisieren

                                // The saved table is rewritten only when something was appended,
                                // adding each new ID once.
                                if (listImportedDp.Count > 0)
                                {
                                    foreach (var item in listImportedDp)
                                    {
                                        if (!nextHash.ContainsKey(item))
                                        {
                                            nextHash.Add(item, null);
                                        }
                                    }


                                    SerializeLastImportTab(anlage, nextHash);
                                }
                                // The count of appended data points is inserted into the
                                // translated message.
                                string message = LangUtils.Translate("GrafPro.TreeViewVisuHierarchie.ImportDP", listImportedDp.Count.ToString());
                                MessageBoxSa.Show(message, LangUtils.Translate("GrafPro.FullTitle"));
                                #endregion
                            }
                        }
                    }
                }
            }

        }

        /// <summary>
        /// Checks every visualization graphic's configured animations against the plant's data
        /// points. Entries with an empty status or one of two default statuses whose data point
        /// lookup returns null are marked Deleted. Changed graphics get their configuration
        /// rewritten, and the project is stored if anything changed. It then re-raises selection of
        /// the clicked node and stops the wait window.
        /// </summary>
        public void TFC_CheckGraphicConfigurationClick(object sender, EventArgs e)
        {
            if (sender is ToolStripMenuItem tmi && tmi.Tag != null
                && tmi.Tag is Node node && node.Tag != null              //Auf der Wurzel
                && node.Tag is VisuTag tagWurzel                         //Element klicken
            )
            {
                // The plant comes straight from the clicked node's tag; no hierarchy child is
                // looked up here.
                VisuTag node1Tag = (VisuTag)node.Tag;
                if (node1Tag != null)
                {
                    var anlage = Daten.GetProjekt(node1Tag.NameAnlage);
                    if (anlage != null)
                    {
                        // Caches FbCfg.DP per ID, null results included, so each ID is looked up
                        // only once across all graphics.
                        var store = new Dictionary<uint, object>();
                        int iCountModify = 0;
                        WaitWindowEx wait = new WaitWindowEx("", LangUtils.TranslateCond("$PDFBitteWarten"), LangUtils.TranslateCond("$VEC_CheckGrafik_WaitMessage"));
                        SFU.WaitAndDoEvents(1000); //  if showing bad wait can disapprited

                        var listObjVis = anlage.VISUAL_ENUM.GetListVisuObjektGrafik(false);
                        foreach (var item in listObjVis)
                        {
                            // The graphic's VisuConfiguredDP is parsed into per-key tables of
                            // animation items; graphics with no data are skipped.
                            var list = new ListConfiguredAnimation(item.Value.VisuConfiguredDP);
                            if (list != null && list.Data != null && list.Data.Count > 0)
                            {
                                Dictionary<string, ListConfiguredAnimation.DataConfiguredAnimation> tmp = list.Data;

                                // Counts the entries marked in this graphic alone, to decide
                                // whether it must be rewritten.
                                var iCountModifyGrafik = 0;

                                foreach (var roS in tmp)
                                {
                                    Dictionary<string, ListConfiguredAnimation.ItemConfiguredAnimation> roListe = roS.Value.Tab;
                                    foreach (var pair in roListe)
                                    {
                                        ListConfiguredAnimation.ItemConfiguredAnimation roItem = pair.Value;

                                        #region Aus C6657_EDV_DataBuilder.cs AddDP
                                        if (!store.ContainsKey(roItem.ID))
                                        {
                                            store.Add(roItem.ID, anlage.FbCfg.DP(roItem.ID));
                                        }

                                        // Only entries with an empty status or one of these two
                                        // status strings are checked; all others are left as they
                                        // are.
                                        if (string.IsNullOrWhiteSpace(roItem.Status)
                                            || roItem.Status == "I-D-DEF"
                                            || roItem.Status == "OI-D-DEF")
                                        {
                                            if(IdMgr.GetKennerFromID(roItem.ID) == IDKenner.BACnetObjectgraphic)    //User objekte nicht prüfen
                                            {
                                                continue;
                                            }

                                            // When a data point was found, whether as a parameter
                                            // field or as a BACnet object, the entry is not
                                            // changed.
                                            var tmp2 = store[roItem.ID];
                                            if (tmp2 != null)
                                            {
                                                if (tmp2 is TabParaFieldItem tabPara)
                                                {
                                                    string text = tabPara.Eigenschaften;
                                                    string idformat = roItem.RangeUsedValue;
                                                }
                                                else if (tmp2 is IBACnet_Object bo)
                                                {
                                                    string text = bo.Properties;
                                                    string idformat = roItem.RangeUsedValue;
                                                }
                                            }
                                            else
                                            {
                                                // An entry whose data point is missing is marked
                                                // Deleted and counted; an entry already marked is
                                                // not counted again.
                                                if (!roItem.Deleted)
                                                {
                                                    roItem.Deleted = !false;
                                                    ++iCountModifyGrafik;
                                                }
                                            }
                                        }
                                        #endregion
                                    }
                                }
                                // Only graphics with newly marked entries get their configuration
                                // re-zipped and assigned, and their count added to the total.
                                if (iCountModifyGrafik > 0)
                                {
                                    var grafic = anlage.VISUAL_ENUM.GetItemGrafik(item.Value.ID);
                                    grafic.VisuConfiguredDP = list.GetZippedJsonString(true);
                                    iCountModify += iCountModifyGrafik;
                                }
                            }
                        }

                        // The project is stored only when at least one entry was marked.
                        if (iCountModify > 0)
                        {
                            anlage.store("CheckGraphicConfiguration");
                        }

                        // Selection of the clicked node is raised again with the current modifier
                        // keys before the wait window is stopped.
                        RaiseSelectEvent(node, Control.ModifierKeys);

                        //Wait beenden
                        if(wait != null)wait.Stop(false);
                    }
                }
            }

        }

        /// <summary>
        /// Adds a new group under the clicked node, backed by a new sheet. The group gets a
        /// numbered default name and is put straight into label editing so the user can rename it.
        /// </summary>
        public void TFC_AddGroupClick(object sender, EventArgs e)
        {
            if (sender is ToolStripMenuItem ts && ts.Tag != null
                && ts.Tag is Node node && node.Tag != null
                && node.Tag is VisuTag tagVisuRoot
            )
            {
                //Erstellt eine Gruppe
                //Man muss einen Namen angeben
                var n = (Node)node;
                VisuTag tag = tagVisuRoot;

                var anlage = Daten.GetProjekt(tag.NameAnlage);
                if (anlage != null)
                {
                    var items = GetVisuKonfiguration();
                    if (items != null)
                    {
                        // The counter is incremented before use: if m_iLastUsedNr was 3, the name
                        // becomes the default prefix followed by 4.
                        m_iLastUsedNr++;

                        string ns = m_strDefaultNameKnoten + m_iLastUsedNr.ToString();

                        var dataPlanNew = items.CreateNewItemData("");
                        dataPlanNew.Name = ns;                    //Proz Name

                        //Texte
                        dataPlanNew.Text = SaTextExt.SetInsideJsonStringEx("", "DefaultKommentar", dataPlanNew.Name
                            , GrafProDpTextProperties.FallbackLanguage);

                        var guidDataBlatt = dataPlanNew.DatenBlattGuid;

                        base.SuspendLayout();

                        //Datablatt u. Node in Hierachie anlegen
                        NodeGroup nNewGroup = new NodeGroup(ns);           //Funktion Name                           
                        nNewGroup.Tag = new VisuTagBlatt(VisuTag.tagNode.visu_group, tag.NameAnlage, items.KonfigurationsGuid, guidDataBlatt);

                        // The group is added under the clicked node whatever its type, but only a
                        // NodeGroup parent is expanded to show it.
                        n.Nodes.Add(nNewGroup);

                        if (n is NodeGroup)
                        {
                            //n expand
                            n.Expand();                     //Nur Group kann geöffnet werden
                        }

                        // The node is flagged as Inserting and put into label edit while layout is
                        // still suspended.
                        nNewGroup.Inserting = true;
                        nNewGroup.BeginEdit();
                        base.ResumeLayout();

                        // The tooltip is refreshed through the new sheet's GUID once layout has
                        // resumed.
                        UpdateNodeToolTip(guidDataBlatt);
                    }

                    // The hierarchy is refreshed even when no configuration was found.
                    UpdateVisuHierarchie();
                }
            }
        }


    }
}
