/*
 * Shows a project's visualization configuration as a tree of groups, plans, graphics and folders,
 * and reports the user's node selection to the rest of the application. Selection goes through
 * RaiseSelectEvent, which turns each node kind into a sync notification on
 * Globals.GrafProMessenger and updates the GUIDs in GProPropVisu. The tree is built recursively
 * from an ArrayList of hierarchy items whose data sheets are looked up by GUID, and while it is
 * built the numeric suffixes of plan and group names raise m_iLastUsedNr. The reverse path walks
 * the custom-hierarchy branch back into such items, stores them as compressed SOAP, and reads them
 * back through a type-restricting binder. A rebuild keeps the user's expanded nodes, matched by
 * data-sheet GUID.
 */
using System;
using System.Collections;
using System.Windows.Forms;
using Crownwood.DotNetMagic.Controls;
using Crownwood.DotNetMagic.Common;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Soap;
using IXRIRIO.GrafPro.Bibliothek;
using IXRIRIO.GrafPro.DataBase;
using IXRIRIO.GrafPro.Registry;
using IXRIRIO.GrafPro.DbUtils;
using IXRIRIO.E33_Utils;
using IXRIRIO.E33_Utils.GrafPro;
using PluginAnlageVisualization;
using static IXRIRIO.GrafPro.Registry.Daten;
using System.Collections.Generic;

namespace ObsaNor
{
  public partial class TreeViewVisuPMHierarchie : Crownwood.DotNetMagic.Controls.TreeControl, IXRIRIO.E33_Utils.GrafPro.IMessengerNotify,
                                          PluginAnlageVisualization.ITreeViewVisu
  {
    private System.ComponentModel.IContainer components;

    protected SaPluginInterface.ICtlMain m_refCtlMain;

    /// <summary>
    /// Name prefixes checked by CalcLastUsedNr, the plan prefix before the node prefix; both must
    /// be set before any name is checked, because StartsWith throws on a null argument.
    /// </summary>
    private string m_strSearchPartPlan;
    private string m_strSearchPartKnoten;
    private string m_strSearchPartGrafik;

    private const int MAPSIZE = 128;

    private string NodeMap;

    public void UpdateLanguageTreeControl(bool bSuspend)
    {
      if (bSuspend) SuspendLayout();

      if (bSuspend) ResumeLayout(false);
    }

    /// <summary>
    /// Raises m_iLastUsedNr to the number that follows a known prefix in a plan or group name; it
    /// never lowers it. With a plan prefix "PL" and the name "PL17", the rest "17" parses to 17 and
    /// replaces any smaller value, while "PL" alone or "PL1a" change nothing. The prefix test uses
    /// the upper-cased name, but the number is cut from the name as given.
    /// </summary>
    private void CalcLastUsedNr(string strName)
    {
      if (strName.ToUpper().StartsWith(m_strSearchPartPlan))
      {
        if (strName.Length > m_strSearchPartPlan.Length)
        {
          string s = strName.Substring(m_strSearchPartPlan.Length);
          int iTmp;
          if (int.TryParse(s, out iTmp))
          {
            if (iTmp > m_iLastUsedNr) m_iLastUsedNr = iTmp;
          }
        }
      }
      else if (strName.ToUpper().StartsWith(m_strSearchPartKnoten))
      {
        if (strName.Length > m_strSearchPartKnoten.Length)
        {
          string s = strName.Substring(m_strSearchPartKnoten.Length);
          int iTmp;
          if (int.TryParse(s, out iTmp))
          {
            if (iTmp > m_iLastUsedNr) m_iLastUsedNr = iTmp;
          }
        }
      }
    }

    /// <summary>
    /// Sends one sub-event per node kind, wrapping a SaVisualCfgHint in a Hint_VisuKonfig_SubEvent,
    /// and then records the selected configuration or data sheet in GProPropVisu. It does nothing
    /// unless the node carries a VisuTag whose project GetProjekt can find; the project object
    /// itself is only tested for null.
    /// </summary>
    private void RaiseSelectEvent(Node tn, Keys kPressed)
    {
      if (tn != null && tn.Tag != null && tn.Tag is IXRIRIO.GrafPro.Bibliothek.VisuTag)
      {
        IXRIRIO.GrafPro.Bibliothek.VisuTag tag = (IXRIRIO.GrafPro.Bibliothek.VisuTag)tn.Tag;
        IXRIRIO.GrafPro.DataBase.Anlage objAnl = IXRIRIO.GrafPro.Daten.GetProjekt(tag.NameAnlage);
        if (objAnl != null)
        {
          // A plan-group node selects the whole configuration, so its GUID becomes the current
          // configuration and no data sheet stays current.
          if (tag.TagNode == VisuTag.tagNode.TN_PLANGRP || tag.TagNode == VisuTag.tagNode.TN_PLANGRP_GRAFIK)
          {
            SaVisualCfgHint subHint = new SaVisualCfgHint(EventHint.Hint_ProzessView_ItemData, 0, tag, kPressed);
            Globals.GrafProMessenger.RaiseSyncNotify(this, new SaPlugInEventArgs(EventHint.Hint_VisuKonfig_SubEvent, "TreeViewVisuPMHierarchie", 0, subHint));

            GProPropVisu.GUID_Konfig = tag.Guid;
            GProPropVisu.GUID_Datenblatt = string.Empty;

          }
          else if (tag.TagNode == VisuTag.tagNode.TN_PLAN || tag.TagNode == VisuTag.tagNode.TN_VISU_TABLE)
          {
            // Plans and tables raise their event only when the tag also carries a data sheet; a
            // plain VisuTag of this kind is ignored.
            VisuTagBlatt vt = tag as VisuTagBlatt;
            if (vt != null)
            {
              SaVisualCfgHint subHint = new SaVisualCfgHint(EventHint.Hint_ProzessView_SelPlan, 0, tag, kPressed);
              Globals.GrafProMessenger.RaiseSyncNotify(this, new SaPlugInEventArgs(EventHint.Hint_VisuKonfig_SubEvent, "TreeViewVisuPMHierarchie", 0, subHint));

              GProPropVisu.GUID_Datenblatt = vt.DatenBlattGuid;
            }
          }
          else if (tag.TagNode == VisuTag.tagNode.TN_GRAFIK)
          {
            SaVisualCfgHint subHint = new SaVisualCfgHint(EventHint.Hint_ProzessView_SelGrafik, 0, tag, kPressed);
            Globals.GrafProMessenger.RaiseSyncNotify(this, new SaPlugInEventArgs(EventHint.Hint_VisuKonfig_SubEvent, "TreeViewVisuPMHierarchie", 0, subHint));

            VisuTagBlatt vt = tag as VisuTagBlatt;
            GProPropVisu.GUID_Datenblatt = vt == null ? "" : vt.DatenBlattGuid;
          }
          else if (tag.TagNode == VisuTag.tagNode.TN_GROUP || tag.TagNode == VisuTag.tagNode.TN_GRPFIXED)
          {
            // Groups send the same SelGrafik hint as graphics, and both fall back to an empty
            // data-sheet GUID when the tag carries no sheet.
            SaVisualCfgHint subHint = new SaVisualCfgHint(EventHint.Hint_ProzessView_SelGrafik, 0, tag, kPressed);
            Globals.GrafProMessenger.RaiseSyncNotify(this, new SaPlugInEventArgs(EventHint.Hint_VisuKonfig_SubEvent, "TreeViewVisuPMHierarchie", 0, subHint));

            VisuTagBlatt vt = tag as VisuTagBlatt;
            GProPropVisu.GUID_Datenblatt = vt == null ? "" : vt.DatenBlattGuid;
          }
          else if (tag.TagNode == VisuTag.tagNode.TN_STANDARD)
          {
            SaVisualCfgHint subHint = new SaVisualCfgHint(EventHint.Hint_ProzessView_SelVisuStandardFolder, 0, tag, kPressed);
            Globals.GrafProMessenger.RaiseSyncNotify(this, new SaPlugInEventArgs(EventHint.Hint_VisuKonfig_SubEvent, "TreeViewVisuPMHierarchie", 0, subHint));

            GProPropVisu.GUID_Datenblatt = string.Empty;
          }
          else if (tag.TagNode == VisuTag.tagNode.TN_GRP_ALARM)
          {
            // Alarm folders share the standard-folder hint and also clear the current data sheet.
            SaVisualCfgHint subHint = new SaVisualCfgHint(EventHint.Hint_ProzessView_SelVisuStandardFolder, 0, tag, kPressed);
            Globals.GrafProMessenger.RaiseSyncNotify(this, new SaPlugInEventArgs(EventHint.Hint_VisuKonfig_SubEvent, "TreeViewVisuPMHierarchie", 0, subHint));

            GProPropVisu.GUID_Datenblatt = string.Empty;
          }
          else if (tag.TagNode == VisuTag.tagNode.TN_GRP_SPECIALS)
          {
            VisuTagBlatt vt = tag as VisuTagBlatt;
            if (vt != null)
            {
              SaVisualCfgHint subHint = new SaVisualCfgHint(EventHint.Hint_ProzessView_SelVisuSpecialFolder, 0, tag, kPressed);
              Globals.GrafProMessenger.RaiseSyncNotify(this, new SaPlugInEventArgs(EventHint.Hint_VisuKonfig_SubEvent, "TreeViewVisuPMHierarchie", 0, subHint));

              GProPropVisu.GUID_Datenblatt = vt.DatenBlattGuid;
            }
          }
          else if (tag.TagNode == VisuTag.tagNode.TN_GRP_TABELLE || tag.TagNode == VisuTag.tagNode.TN_GRP_TABELLE_GRP)
          {
            VisuTagBlatt vt = tag as VisuTagBlatt;
            if (vt != null)
            {
              SaVisualCfgHint subHint = new SaVisualCfgHint(EventHint.Hint_ProzessView_SelVisuTableFolder, 0, tag, kPressed);
              Globals.GrafProMessenger.RaiseSyncNotify(this, new SaPlugInEventArgs(EventHint.Hint_VisuKonfig_SubEvent, "TreeViewVisuPMHierarchie", 0, subHint));

              GProPropVisu.GUID_Datenblatt = vt.DatenBlattGuid;
            }
          }
        }
      }
    }

    /// <summary>
    /// Turns a GUID-to-node table into a set of the GUIDs whose nodes are expanded; the values are
    /// null because only the keys are looked up later. A null table gives an empty set.
    /// </summary>
    private System.Collections.Hashtable CreateTabExpandedNodes(Hashtable tab)
    {
      System.Collections.Hashtable tabResult = new Hashtable();
      if (tab != null)
      {
        System.Collections.IDictionaryEnumerator enumNodes = tab.GetEnumerator();
        while (enumNodes.MoveNext())
        {
          string strGUID = (string)enumNodes.Key;
          Crownwood.DotNetMagic.Controls.Node node = enumNodes.Value as Crownwood.DotNetMagic.Controls.Node;
          if (node != null && node.IsExpanded) tabResult.Add(strGUID, null);
        }
      }

      return tabResult;
    }

    /// <summary>
    /// Walks the tree below tnStart depth first and adds every node with a VisuTagBlatt to
    /// tabResult, keyed by its data-sheet GUID. An empty strGUID takes every such node; otherwise
    /// only nodes whose configuration GUID equals strGUID are taken, and the children of
    /// non-matching nodes are still visited. Hashtable.Add throws on a duplicate or null key, so
    /// each data-sheet GUID may appear only once in the subtree.
    /// </summary>
    private void EnumVisuNodesRF(System.Collections.Hashtable tabResult, Node tnStart, string strGUID)
    {
      if (tnStart != null)
      {
        if (tnStart.Tag != null && tnStart.Tag is IXRIRIO.GrafPro.Bibliothek.VisuTagBlatt)
        {
          if (strGUID.Length > 0)
          {
            if (((IXRIRIO.GrafPro.Bibliothek.VisuTagBlatt)tnStart.Tag).Guid == strGUID)
              tabResult.Add(((IXRIRIO.GrafPro.Bibliothek.VisuTagBlatt)tnStart.Tag).DatenBlattGuid, tnStart);
          }
          else tabResult.Add(((IXRIRIO.GrafPro.Bibliothek.VisuTagBlatt)tnStart.Tag).DatenBlattGuid, tnStart);
        }

        foreach (Crownwood.DotNetMagic.Controls.Node item in tnStart.Nodes)
          EnumVisuNodesRF(tabResult, item, strGUID);
      }
    }

    private System.Collections.Hashtable EnumVisuSubNodes(Node tnStart)
    {
      return EnumVisuSubNodes(tnStart, "");
    }

    /// <summary>
    /// Applies the same filter to tnStart itself and then hands each child to EnumVisuNodesRF, so
    /// the start node and its whole subtree end up in one table.
    /// </summary>
    private System.Collections.Hashtable EnumVisuSubNodes(Node tnStart, string strGUID)
    {
      System.Collections.Hashtable tabResult = new Hashtable();
      if (tnStart != null)
      {
        if (tnStart.Tag != null && tnStart.Tag is IXRIRIO.GrafPro.Bibliothek.VisuTagBlatt)
        {
          if (strGUID.Length > 0)
          {
            if (((IXRIRIO.GrafPro.Bibliothek.VisuTagBlatt)tnStart.Tag).Guid == strGUID)
              tabResult.Add(((IXRIRIO.GrafPro.Bibliothek.VisuTagBlatt)tnStart.Tag).DatenBlattGuid, tnStart);
          }
          else tabResult.Add(((IXRIRIO.GrafPro.Bibliothek.VisuTagBlatt)tnStart.Tag).DatenBlattGuid, tnStart);
        }

        foreach (Crownwood.DotNetMagic.Controls.Node item in tnStart.Nodes)
          EnumVisuNodesRF(tabResult, item, strGUID);
      }
      return tabResult;
    }

    /// <summary>
    /// Deep-copies a group node under nodeDest. The copy gets a new data sheet from voe that takes
    /// the name, text and security role of the old sheet, and keeps the configuration GUID of the
    /// source tag. The old sheet is read from objAnl and must exist, because it is used without a
    /// null check. Only child plans and groups are copied, recursively; graphics, tables and other
    /// kinds are left out.
    /// </summary>
    protected void CopyVisuGroup(Node nodeDest, Node nodeSrc, CSaGPItemVisuObjektEnum voe, Anlage objAnl)
    {
      VisuTagBlatt vt = nodeSrc.Tag as VisuTagBlatt;
      if (vt != null)
      {
        CSaGPItemVisuObjektData old = objAnl.VISUAL_ENUM.GetDatenBlatt(vt.Guid, vt.DatenBlattGuid);
        CSaGPItemVisuObjektData data = voe.CreateNewItemData("");
        data.Name = old.Name;
        data.Text = old.Text;
        data.SecurityRole = old.SecurityRole;

        NodeGroup nodeNewGroup = new NodeGroup(data.Name);
        nodeNewGroup.Tag = new VisuTagBlatt(VisuTag.tagNode.TN_GROUP, vt.NameAnlage, vt.Guid, data.DatenBlattGuid);

        // The new group is added before its children are copied, so the recursive calls attach
        // them under the node that is already in the tree.
        nodeDest.Nodes.Add(nodeNewGroup);
        foreach (Crownwood.DotNetMagic.Controls.Node item in nodeSrc.Nodes)
        {
          VisuTagBlatt vtI = item.Tag as VisuTagBlatt;
          if (vtI != null)
          {
            if (vtI.TagNode == VisuTag.tagNode.TN_PLAN) CopyVisuPlan(nodeNewGroup, item, voe, objAnl);
            else if (vtI.TagNode == VisuTag.tagNode.TN_GROUP) CopyVisuGroup(nodeNewGroup, item, voe, objAnl);
          }
        }
        // The tooltip is updated after the whole subtree has been copied.
        UpdateNodeToolTip(data.DatenBlattGuid);
      }
    }

    /// <summary>
    /// Copies a plan node under nodeDest with a new data sheet in voe, taking the name, text and
    /// security role of the old sheet. The configuration GUID is kept and the node gets the new
    /// data-sheet GUID.
    /// </summary>
    protected void CopyVisuPlan(Node nodeDest, Node nodeSrc, CSaGPItemVisuObjektEnum voe, Anlage objAnl)
    {
      VisuTagBlatt vt = nodeSrc.Tag as VisuTagBlatt;
      if (vt != null)
      {
        CSaGPItemVisuObjektData old = objAnl.VISUAL_ENUM.GetDatenBlatt(vt.Guid, vt.DatenBlattGuid);
        CSaGPItemVisuObjektData data = voe.CreateNewItemData("");
        data.Name = old.Name;
        data.Text = old.Text;
        data.SecurityRole = old.SecurityRole;

        //-> cleaning da
        //---
        List<ItemDpVisuGrid> tabSort = new List<ItemDpVisuGrid>();
        // Rebuilds the plan's grid data from copies of its items and leaves out every item whose
        // ID IdMgr classifies as DTYP. With three items of which one is DTYP, the copy holds the
        // other two in their original order.
        List<ItemDpVisuGrid> tabVisu = FormVisuGrid.DeserializeVisuDataWithTypedList(old.VisuCfgValue);
        foreach (ItemDpVisuGrid item in tabVisu)
        {
          IDKenner kID = IdMgr.GetKennerFromID(item.ID);
          if (kID == IDKenner.DTYP) continue; // it's a device type element
          ItemDpVisuGrid itemNew = new ItemDpVisuGrid(item);
          tabSort.Add(itemNew);
        }
        data.VisuCfgValue = FormVisuGrid.SerializeVisuData(new System.Collections.ArrayList(tabSort));
        //---< cleaning da

        NodePlan nodeNewPlan = new NodePlan(data.Name);
        nodeNewPlan.Tag = new VisuTagBlatt(VisuTag.tagNode.TN_PLAN, vt.NameAnlage, vt.Guid, data.DatenBlattGuid);

        nodeDest.Nodes.Add(nodeNewPlan);
        UpdateNodeToolTip(data.DatenBlattGuid);
      }
    }

    /// <summary>
    /// Resolves the project from the name in the tag of the first top-level node.
    /// </summary>
    protected Anlage GetAnlageFromRootNode()
    {
      Anlage objAnl = null;
      Node nodeRoot = (Node)Nodes[0];
      if (nodeRoot != null) objAnl = IXRIRIO.GrafPro.Daten.GetProjekt(TagVisuTN.GetTag(nodeRoot).NameAnlage);

      return objAnl;
    }

    /// <summary>
    /// Returns the configuration enum for the first top-level node, or null if that node has no
    /// VisuTag. The project named in the tag must exist, because its VISUAL_ENUM is used without a
    /// null check.
    /// </summary>
    protected CSaGPItemVisuObjektEnum GetVisuKonfiguration()
    {
      Node nodeConfig = (Node)Nodes.GetFirstNode();
      if (nodeConfig != null && nodeConfig.Tag != null && nodeConfig.Tag is VisuTag)
      {
        Anlage objAnl = IXRIRIO.GrafPro.Daten.GetProjekt(((VisuTag)nodeConfig.Tag).NameAnlage);

        return objAnl.VISUAL_ENUM.GetItemEnum(((VisuTag)nodeConfig.Tag).Guid);
      }
      else return null;
    }

    /// <summary>
    /// Rebuilds the tree from the configuration tag of its first node and keeps the user's expanded
    /// state. Nothing happens unless that node carries a VisuTagKonfig.
    /// </summary>
    private void RestoreDataInTree(string strAnlagenName)
    {
      Node nodeConfig = (Node)Nodes.GetFirstNode();
      if (nodeConfig != null && nodeConfig.Tag != null && nodeConfig.Tag is VisuTagKonfig)
      {
        // The expanded data-sheet GUIDs must be recorded before BuildProzessViewStruct runs,
        // because their nodes are replaced by new ones. The new nodes are then matched by those
        // GUIDs, so a sheet that no longer exists is simply not found.
        Hashtable tabExpNodes = CreateTabExpandedNodes(EnumVisuSubNodes(nodeConfig));

        VisuTagKonfig vt = (VisuTagKonfig)nodeConfig.Tag;
        SuspendLayout();
        BuildProzessViewStruct(vt, false); // --> rebuild complete tree

        // --> expand existing nodes (minus removed nodes)
        Hashtable tabAllGuids = EnumVisuSubNodes(Nodes.GetFirstNode());
        System.Collections.IDictionaryEnumerator enumNodes = tabAllGuids.GetEnumerator();
        while (enumNodes.MoveNext())
        {
          string strGUID = (string)enumNodes.Key;
          Crownwood.DotNetMagic.Controls.Node node = enumNodes.Value as Crownwood.DotNetMagic.Controls.Node;
          if (node != null && tabExpNodes.ContainsKey(strGUID)) node.Expanded = true;
        }
        // -->^ expand existing nodes (minus removed nodes)

        ResumeLayout();
      }
    }

    /// <summary>
    /// Builds the child nodes of nodeGrp from one level of the stored hierarchy and recurses into
    /// subgroups. Each item's data sheet is looked up in tabDatenBlaetter by its GUID. An item
    /// without a sheet is skipped, and for a group this drops its whole subtree. rootTag is only
    /// passed on to the recursive calls.
    /// </summary>
    private void HelperSelectItemVisualization(VisuTag.tagNode rootTag, string strNameAnlage, Node nodeGrp, ItemNodeVisuHierarchie itemNodeHierarchie, Hashtable tabDatenBlaetter, CSaGPItemVisuObjektEnum oVisu)
    {
      foreach (ItemVisuHierarchie item in itemNodeHierarchie.SubHierarchie)
      {
        if (item != null)
        {
          if (item is ItemNodeVisuHierarchie) // group
          {
            CSaGPItemVisuObjektData dataEnum = tabDatenBlaetter[item.DatenBlattGUID] as CSaGPItemVisuObjektData;
            if (dataEnum != null)
            {
              CalcLastUsedNr(dataEnum.Name);
              NodeGroup node = new NodeGroup(dataEnum.Name);
              node.Tag = new VisuTagBlatt(VisuTag.tagNode.TN_GROUP, strNameAnlage, item.GUID, item.DatenBlattGUID);
              nodeGrp.Nodes.Add(node);

              UpdateNodeToolTip(node, oVisu);
              HelperSelectItemVisualization(rootTag, strNameAnlage, node, (ItemNodeVisuHierarchie)item, tabDatenBlaetter, oVisu);
            }
          }
          else // item Grafik or Plan
          {
            CSaGPItemVisuObjektData dataEnum = tabDatenBlaetter[item.DatenBlattGUID] as CSaGPItemVisuObjektData;
            if (dataEnum != null)
            {
              // Graphic nodes take their caption from the graphic item, not from the data sheet,
              // and keep IdGrafik in their tag. They do not feed CalcLastUsedNr.
              if (dataEnum.IsGrafik)
              {
                Anlage objAnl = IXRIRIO.GrafPro.Daten.GetProjekt(strNameAnlage);
                CSaGPItemVisuObjektGrafik itemGrafik = objAnl.VISUAL_ENUM.GetItemGrafik(dataEnum.IdGrafik);

                NodeGrafik node = new NodeGrafik(itemGrafik.Name);
                node.Tag = new VisuTagBlattGrafik(VisuTag.tagNode.TN_GRAFIK, strNameAnlage, item.GUID, item.DatenBlattGUID, dataEnum.IdGrafik);
                nodeGrp.Nodes.Add(node);

                UpdateNodeToolTip(node, oVisu);
              }
              else
              {
								// Plan names, like group names, feed the running last-used number.
								CalcLastUsedNr(dataEnum.Name);
								NodePlan node = new NodePlan(dataEnum.Name);
                node.Tag = new VisuTagBlatt(VisuTag.tagNode.TN_PLAN, strNameAnlage, item.GUID, item.DatenBlattGUID);
                nodeGrp.Nodes.Add(node);

                UpdateNodeToolTip(node, oVisu);
              }
            }
          }
        }
      }
    }

    /// <summary>
    /// Handles sub-events whose hint data is a VisuTag. ItemData rebuilds the tree from that tag,
    /// RemoveItem empties it, and other hints are ignored. It always returns false.
    /// </summary>
    private bool SelectItemVisualization(SaVisualCfgHint subHint)
    {
      if (subHint != null)
      {
        Keys keyPressed = subHint.KeyPressed;
        VisuTag vt = subHint.Daten as VisuTag;
        if (vt != null)
        {
          switch (subHint.Hint)
          {
            case EventHint.Hint_ProzessView_ItemData:
              //-> in case of rebuild tree (data are reordered)
              SuspendLayout();
              BuildProzessViewStruct(vt, false);
              ResumeLayout();
              //---< in case of rebuild tree (data are reordered)
              break;
            case EventHint.Hint_ProzessView_RemoveItem:
              SuspendLayout();
              Nodes.Clear();
              ResumeLayout();
              break;
          }
        }
      }

      return false;
    }

    /// <summary>
    /// Writes the tree below itemNode into itemVisu in the same shape that
    /// HelperSelectItemVisualization reads. Normal and fixed groups become ItemNodeVisuHierarchie
    /// entries and are walked recursively; plans, graphics and tables become leaf items. Any other
    /// node kind is left out. Only the two GUIDs are stored, so names come back from the data
    /// sheets when the tree is rebuilt.
    /// </summary>
    protected void SerializeVisuHierarchieSubNode(ItemNodeVisuHierarchie itemVisu, Node itemNode)
    {
      foreach (Node subNode in itemNode.Nodes)
      {
        if (subNode.Tag != null && subNode.Tag is VisuTagBlatt)
        {
          VisuTagBlatt vt = (VisuTagBlatt)subNode.Tag;
          if (vt.TagNode == VisuTag.tagNode.TN_GROUP || vt.TagNode == VisuTag.tagNode.TN_GRPFIXED)
          {
            ItemNodeVisuHierarchie item = new ItemNodeVisuHierarchie();
            item.GUID = vt.Guid;
            item.DatenBlattGUID = vt.DatenBlattGuid;
            itemVisu.SubHierarchie.Add(item);

            SerializeVisuHierarchieSubNode(item, subNode);
          }
          else if (vt.TagNode == VisuTag.tagNode.TN_PLAN || vt.TagNode == VisuTag.tagNode.TN_GRAFIK || vt.TagNode == VisuTag.tagNode.TN_VISU_TABLE)
          {
            ItemVisuHierarchie item = new ItemVisuHierarchie();
            item.GUID = vt.Guid;
            item.DatenBlattGUID = vt.DatenBlattGuid;
            itemVisu.SubHierarchie.Add(item);
          }
        }
      }
    }

    /// <summary>
    /// Serializes the branch under the node found by the text "$ProzView_CoustomHierarchy". If no
    /// such node exists, an empty list is still serialized. The top level is handled the same way
    /// as in SerializeVisuHierarchieSubNode.
    /// </summary>
    protected string SerializeVisuHierarchie()
    {
      Node nodeRoot = FindNodeManagedFromText("$ProzView_CoustomHierarchy", Nodes);

      ArrayList arHierarchie = new ArrayList();

      if (nodeRoot != null)
      {
        foreach (Node rootNode in nodeRoot.Nodes)
        {
          if (rootNode.Tag != null && rootNode.Tag is VisuTagBlatt)
          {
            VisuTagBlatt vt = (VisuTagBlatt)rootNode.Tag;
            if (vt.TagNode == VisuTag.tagNode.TN_GROUP || vt.TagNode == VisuTag.tagNode.TN_GRPFIXED)
            {
              ItemNodeVisuHierarchie item = new ItemNodeVisuHierarchie();
              item.GUID = vt.Guid;
              item.DatenBlattGUID = vt.DatenBlattGuid;
              arHierarchie.Add(item);

              SerializeVisuHierarchieSubNode(item, rootNode);
            }
            else if (vt.TagNode == VisuTag.tagNode.TN_PLAN || vt.TagNode == VisuTag.tagNode.TN_GRAFIK || vt.TagNode == VisuTag.tagNode.TN_VISU_TABLE)
            {
              ItemVisuHierarchie item = new ItemVisuHierarchie();
              item.GUID = vt.Guid;
              item.DatenBlattGUID = vt.DatenBlattGuid;
              arHierarchie.Add(item);
            }
          }
        }
      }

      string strValue = "";
      try
      {
        SoapFormatter soap = new SoapFormatter();
        MemoryStream mStream = new MemoryStream();
        // MemoryStream.ToArray still returns the written bytes after Close, so the buffer is read
        // after the stream is closed.
        soap.Serialize(mStream, arHierarchie);
        mStream.Close();

        strValue = SFU.CompressByteArray(mStream.ToArray());
      }
      catch (Exception)
      {
        // On any failure the result is an empty string, which DeserializeVisuHierarchie reads back
        // as an empty hierarchy.
        strValue = "";
      }

      return strValue;
    }

    /// <summary>
    /// Returns an empty list for a null or empty string, and null if decompression, deserialization
    /// or the cast fails. Callers can therefore tell a failed read (null) from a hierarchy that is
    /// stored as empty.
    /// </summary>
    public static ArrayList DeserializeVisuHierarchie(string strCompressedHierarchie)
    {
      try
      {
        ArrayList arHierarchie = null;
        if (!string.IsNullOrEmpty(strCompressedHierarchie))
        {
          byte[] bytValue = SFU.DecompressByteArray(strCompressedHierarchie);
          MemoryStream mStream = new MemoryStream(bytValue);

          SoapFormatter soap = new SoapFormatter();
          // The binder limits the SOAP graph to the types it lists; any other type throws, and the
          // catch below turns that into a null result.
          soap.Binder = new VisuHierarchieBinder();
          arHierarchie = (System.Collections.ArrayList)soap.Deserialize(mStream);
        }
        else arHierarchie = new ArrayList();

        return arHierarchie;
      }
      catch (Exception)
      {
        return null;
      }
    }

    /// <summary>
    /// Maps a serialized type name to a type by its full name alone, ignoring the assembly name.
    /// Allowed are ArrayList, string, object, object[] and the two hierarchy item classes; every
    /// other name throws a SerializationException.
    /// </summary>
    private sealed class VisuHierarchieBinder : SerializationBinder
    {
      public override Type BindToType(string assemblyName, string typeName)
      {
        if (typeName == typeof(ArrayList).FullName) return typeof(ArrayList);
        if (typeName == typeof(string).FullName) return typeof(string);
        if (typeName == typeof(object).FullName) return typeof(object);
        if (typeName == typeof(object[]).FullName) return typeof(object[]);
        if (typeName == typeof(ItemVisuHierarchie).FullName) return typeof(ItemVisuHierarchie);
        if (typeName == typeof(ItemNodeVisuHierarchie).FullName) return typeof(ItemNodeVisuHierarchie);

        throw new SerializationException("Unexpected type in visualization hierarchy: " + typeName);
      }
    }
  }
}
