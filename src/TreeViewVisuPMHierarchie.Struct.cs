using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Crownwood.DotNetMagic.Controls;
using IXRIRIO.E33_Utils;
using IXRIRIO.E33_Utils.GrafPro;
using IXRIRIO.GrafPro;
using IXRIRIO.GrafPro.Bibliothek;
using IXRIRIO.GrafPro.DataBase;

namespace ObsaNor
{
    public partial class TreeViewVisuPMHierarchie
    {
        #region Hierarchie-Einträge (SOAP)

        /// <summary>
        /// Leaf entry of the stored hierarchy (plan, graphic or table): configuration GUID and data
        /// sheet GUID. Public fields, because the SoapFormatter writes the fields.
        /// </summary>
        [Serializable]
        public class ItemVisuHierarchie
        {
            public string GUID = "";
            public string DatenBlattGUID = "";
        }

        /// <summary>
        /// Group entry of the stored hierarchy; SubHierarchie holds its children in tree order.
        /// </summary>
        [Serializable]
        public class ItemNodeVisuHierarchie : ItemVisuHierarchie
        {
            public ArrayList SubHierarchie = new ArrayList();
        }

        #endregion

        #region VisuHierarchie

        public static class VisuHierarchie
        {
            /// <summary>
            /// Path of a data sheet in the stored hierarchy of a configuration: the sheet names from
            /// the top level down to the sheet, joined with "/", e.g. "Root/Sub". Gives "" when the
            /// plant, the configuration or the sheet is not found (also for an empty sheet GUID).
            /// </summary>
            public static string GetFullPath(Anlage objAnl, string strKonfigGuid, string strDatenBlattGuid)
            {
                if (objAnl == null || string.IsNullOrEmpty(strKonfigGuid) || string.IsNullOrEmpty(strDatenBlattGuid))
                    return "";

                CSaGPItemVisuObjektEnum oVisu = objAnl.VISUAL_ENUM.GetItemEnum(strKonfigGuid);
                if (oVisu == null)
                    return "";

                ArrayList arHierarchie = DeserializeVisuHierarchie(oVisu.Hierachie);
                List<string> path = new List<string>();
                if (arHierarchie == null || !FindPath(oVisu, arHierarchie, strDatenBlattGuid, path))
                    return "";

                return string.Join("/", path);
            }

            /// <summary>
            /// Depth-first search; on success path holds the names from the top down to the sheet.
            /// </summary>
            private static bool FindPath(CSaGPItemVisuObjektEnum oVisu, ArrayList list, string strDatenBlattGuid, List<string> path)
            {
                foreach (object o in list)
                {
                    ItemVisuHierarchie item = o as ItemVisuHierarchie;
                    if (item == null)
                        continue;

                    CSaGPItemVisuObjektData data = oVisu.GetDatenBlatt(item.DatenBlattGUID);
                    path.Add(data != null ? data.Name : "");

                    if (item.DatenBlattGUID == strDatenBlattGuid)
                        return true;

                    ItemNodeVisuHierarchie node = item as ItemNodeVisuHierarchie;
                    if (node != null && node.SubHierarchie != null && FindPath(oVisu, node.SubHierarchie, strDatenBlattGuid, path))
                        return true;

                    path.RemoveAt(path.Count - 1);
                }
                return false;
            }
        }

        #endregion

        #region Prüfergebnis Prozessview

        /// <summary>
        /// Result of checking one configuration: all data sheets and graphics, the ones the process
        /// view references, and from these the unused ones.
        /// </summary>
        public class ResultStructureTestProzessView
        {
            /// <summary>All data sheets of the configuration, by DatenBlattGuid.</summary>
            public Dictionary<string, CSaGPItemVisuObjektData> TabAll;

            /// <summary>Referenced data sheets, by DatenBlattGuid.</summary>
            public Dictionary<string, CSaGPItemVisuObjektData> TabReferenced;

            /// <summary>All graphics of the plant, by ID.</summary>
            public List<KeyValuePair<uint, CSaGPItemVisuObjektGrafik>> ListGraphicAll;

            /// <summary>Referenced graphics by ID; null until the check creates it.</summary>
            public List<KeyValuePair<uint, object>> ListGraphicReferenced;

            /// <summary>Marks a data sheet as referenced; marking it again changes nothing.</summary>
            public void AddGuidToReferenced(CSaGPItemVisuObjektData data)
            {
                if (data != null)
                    TabReferenced[data.DatenBlattGuid] = data;
            }

            /// <summary>Data sheets of TabAll that are not referenced.</summary>
            public Dictionary<string, CSaGPItemVisuObjektData> TabUnused
            {
                get { return TabAll.Where(kvp => !TabReferenced.ContainsKey(kvp.Key)).ToDictionary(kvp => kvp.Key, kvp => kvp.Value); }
            }

            /// <summary>IDs of the graphics in ListGraphicAll that are not referenced, each once.</summary>
            public List<uint> TabUnusedGraphic
            {
                get { return ListGraphicAll.Select(kvp => kvp.Key).Except(ListGraphicReferenced.Select(kvp => kvp.Key)).ToList(); }
            }
        }

        #endregion

        #region Knoten

        /// <summary>
        /// Node of a visualization object in the hierarchy. Inserting is set while a freshly added
        /// node gets its first name.
        /// </summary>
        public class NodeVisu : Node
        {
            public bool Inserting = false;

            public NodeVisu(string strText, string strImage) : base(strText)
            {
                Image = ImageLib.GetInstanceImage(strImage);
            }
        }

        /// <summary>Group (Knoten) node.</summary>
        public class NodeGroup : NodeVisu
        {
            public NodeGroup(string strText) : base(strText, "16_folder_closed.png")
            {
            }
        }

        /// <summary>Plan node.</summary>
        public class NodePlan : NodeVisu
        {
            public NodePlan(string strText) : base(strText, "16_element.png")
            {
            }
        }

        /// <summary>Graphic node.</summary>
        public class NodeGrafik : NodeVisu
        {
            public NodeGrafik(string strText) : base(strText, "16_palette.png")
            {
            }
        }

        #endregion

        #region Baum aufbauen

        /// <summary>
        /// Rebuilds the whole tree for the configuration named by vt (plant and configuration GUID):
        /// the configuration node (Root) with the custom hierarchy container (KnotenOffline), which
        /// is filled from the stored hierarchy, the standard objects (TN_STANDARD) with the shortcut
        /// sheets (TN_GRP_TABELLE) and the graphics folder (RootVisuOffline) with the dashboard and
        /// web board sheets (TN_GRP_SPECIALS). Without plant or configuration the tree stays empty.
        /// All callers pass bExpandAll = false: the configuration and the hierarchy container open.
        /// </summary>
        private void BuildProzessViewStruct(VisuTag vt, bool bExpandAll)
        {
            Nodes.Clear();
            Anlage objAnl = Daten.GetProjekt(vt.NameAnlage);
            if (objAnl == null)
                return;

            CSaGPItemVisuObjektEnum oVisu = objAnl.VISUAL_ENUM.GetItemEnum(vt.Guid);
            if (oVisu == null)
                return;

            Node nodeKonfig = new Node(oVisu.Name);
            nodeKonfig.Image = ImageLib.GetInstanceImage("16_row.png");
            nodeKonfig.Tag = new VisuTagKonfig(VisuTag.tagNode.Root, vt.NameAnlage, vt.Guid, oVisu.Name);

            Node nodeHierarchie = new Node(LangUtils.TranslateCond("$ProzView_CoustomHierarchy"));
            nodeHierarchie.Image = ImageLib.GetInstanceImage("16_folders.png");
            nodeHierarchie.Tag = new VisuTagKonfig(VisuTag.tagNode.KnotenOffline, vt.NameAnlage, vt.Guid, "$ProzView_CoustomHierarchy");
            nodeKonfig.Nodes.Add(nodeHierarchie);

            // unreadable data (null) is shown as an empty hierarchy
            ItemNodeVisuHierarchie itemRoot = new ItemNodeVisuHierarchie();
            itemRoot.SubHierarchie = DeserializeVisuHierarchie(oVisu.Hierachie) ?? new ArrayList();
            HelperSelectItemVisualization(VisuTag.tagNode.KnotenOffline, vt.NameAnlage, nodeHierarchie, itemRoot, oVisu.GetTabDatenBlaetter(), oVisu);

            // standard objects (shortcut sheets, FormVisuShortcut): selection opens the table folder
            Node nodeShortcuts = new Node(LangUtils.TranslateCond("$ProzView_Shortcuts"));
            nodeShortcuts.Image = ImageLib.GetInstanceImage("16_folders.png");
            nodeShortcuts.Tag = new VisuTagKonfig(VisuTag.tagNode.TN_STANDARD, vt.NameAnlage, vt.Guid, "$ProzView_Shortcuts");
            nodeKonfig.Nodes.Add(nodeShortcuts);
            foreach (CSaGProVisuObjekteEnum.ItemShortcut itemShortcut in CSaGProVisuObjekteEnum.ListItemShortcuts)
            {
                CSaGPItemVisuObjektData data = oVisu.GetDatenBlatt(itemShortcut.DatenblattGuid);
                if (data != null)
                    AddSheetNode(nodeShortcuts, VisuTag.tagNode.TN_GRP_TABELLE, vt.NameAnlage, vt.Guid, data, "16_table.png", oVisu);
            }

            // graphics: the dashboard and the web board folder sheets (FormVisuGrafik)
            Node nodeGrafiken = new Node(LangUtils.TranslateCond("$ProzView_Dashboard"));
            nodeGrafiken.Image = ImageLib.GetInstanceImage("16_layout_center.png");
            nodeGrafiken.Tag = new VisuTagKonfig(VisuTag.tagNode.RootVisuOffline, vt.NameAnlage, vt.Guid, "$ProzView_Dashboard");
            nodeKonfig.Nodes.Add(nodeGrafiken);
            foreach (string strGuidFolder in new string[] { "4E7D691A-DA56-465A-A2F9-16705E615ABC", "DBF3B77F-D0B1-41ED-B576-941584FD984D" })
            {
                CSaGPItemVisuObjektData data = oVisu.GetDatenBlatt(strGuidFolder);
                if (data != null)
                    AddSheetNode(nodeGrafiken, VisuTag.tagNode.TN_GRP_SPECIALS, vt.NameAnlage, vt.Guid, data, "16_palette.png", oVisu);
            }

            Nodes.Add(nodeKonfig);
            nodeKonfig.Expand();
            nodeHierarchie.Expand();
        }

        /// <summary>
        /// Node of a fixed sheet outside the custom hierarchy (shortcut or graphic folder); it is
        /// no NodeVisu, so it is neither moved, renamed nor deleted from the tree.
        /// </summary>
        private void AddSheetNode(Node nodeParent, VisuTag.tagNode kind, string strNameAnlage, string strKonfigGuid, CSaGPItemVisuObjektData data, string strImage, CSaGPItemVisuObjektEnum oVisu)
        {
            Node node = new Node(LangUtils.TranslateCond(data.Name));
            node.Image = ImageLib.GetInstanceImage(strImage);
            node.Tag = new VisuTagBlatt(kind, strNameAnlage, strKonfigGuid, data.DatenBlattGuid);
            nodeParent.Nodes.Add(node);
            UpdateNodeToolTip(node, oVisu);
        }

        #endregion

        #region Drag & Drop

        /// <summary>
        /// While dragging: a node of the custom hierarchy may be dropped before or after a plan or
        /// graphic, before or into a group, or into the container. A drop into its own subtree or
        /// outside the container is refused. The marker is redrawn only when the position changes.
        /// </summary>
        private void TreeViewPM_NodeDragOver(TreeControl tc, Node nodeTarget, DragEventArgs e)
        {
            if (GetDropPosition(GetDraggedNode(e.Data), nodeTarget, e, out _, out _, out CDrawPlaceHolder.DrawTyp typ, out Node nodeOver))
            {
                e.Effect = DragDropEffects.Move;

                NewNodeMap.Length = 0;
                for (Node n = nodeOver; n != null; n = n.Parent)
                    NewNodeMap.Insert(0, IndexInParent(n).ToString() + "|");
                NewNodeMap.Append((int)typ);

                if (NewNodeMap.ToString() != NodeMap)
                {
                    NodeMap = NewNodeMap.ToString();
                    m_DPH.Typ = typ;
                    m_DPH.NodeOver = nodeOver;
                    Invalidate();
                }
            }
            else
            {
                e.Effect = DragDropEffects.None;
                if (m_DPH.Typ != CDrawPlaceHolder.DrawTyp.DrawNothing)
                {
                    m_DPH.Clear();
                    NodeMap = "";
                    Invalidate();
                }
            }
        }

        /// <summary>
        /// Moves the dragged node to the marked position, then saves the hierarchy in the
        /// configuration and stores the project.
        /// </summary>
        private void TreeViewPM_NodeDragDrop(TreeControl tc, Node nodeTarget, DragEventArgs e)
        {
            Node nodeDrag = GetDraggedNode(e.Data);
            bool bValid = GetDropPosition(nodeDrag, nodeTarget, e, out Node nodeParent, out int iIndex, out _, out _);

            m_DPH.Clear();
            NodeMap = "";
            Invalidate();

            if (!bValid)
            {
                e.Effect = DragDropEffects.None;
                return;
            }
            e.Effect = DragDropEffects.Move;

            int iOldIndex = IndexInParent(nodeDrag);
            if (nodeDrag.Parent == nodeParent)
            {
                // same place: nothing to do
                if (iIndex == iOldIndex || iIndex == iOldIndex + 1)
                    return;
                if (iIndex > iOldIndex)
                    iIndex--;
            }

            SuspendLayout();
            nodeDrag.Remove();
            nodeParent.Nodes.Insert(iIndex, nodeDrag);
            if (nodeParent is NodeGroup)
                nodeParent.Expand();
            ResumeLayout();

            UpdateVisuHierarchie();
            Daten.CurrentProjekt.store("TFC verschieben");

            SelectedNode = nodeDrag;
            RaiseSelectEvent(nodeDrag, ModifierKeys);
        }

        /// <summary>
        /// The node carried by the drag data, or null.
        /// </summary>
        private static Node GetDraggedNode(IDataObject data)
        {
            return data.GetFormats().Select(strFormat => data.GetData(strFormat)).OfType<Node>().FirstOrDefault();
        }

        /// <summary>
        /// Position of a node among its siblings (top level: in Nodes).
        /// </summary>
        private int IndexInParent(Node node)
        {
            return ((node.Parent != null) ? node.Parent.Nodes : Nodes).ToList().IndexOf(node);
        }

        /// <summary>
        /// Where nodeDrag would land when dropped on nodeTarget at the mouse position of e: the new
        /// parent, the index in it, the marker kind and the node the marker is drawn at. False if
        /// the drop is not allowed.
        /// </summary>
        private bool GetDropPosition(Node nodeDrag, Node nodeTarget, DragEventArgs e, out Node nodeParent, out int iIndex, out CDrawPlaceHolder.DrawTyp typ, out Node nodeOver)
        {
            nodeParent = null;
            iIndex = -1;
            typ = CDrawPlaceHolder.DrawTyp.DrawNothing;
            nodeOver = null;

            // only visualization nodes of this tree's custom hierarchy are moved
            VisuTagBlatt tagDrag = (nodeDrag as NodeVisu)?.Tag as VisuTagBlatt;
            if (tagDrag == null || Nodes.Count == 0)
                return false;
            Node nodeTop = nodeDrag;
            while (nodeTop.Parent != null)
                nodeTop = nodeTop.Parent;
            if (nodeTop != Nodes[0] || !IsParentNode(nodeDrag.Parent, "$ProzView_CoustomHierarchy"))
                return false;

            if (nodeTarget == null || !IsParentNode(nodeTarget, "$ProzView_CoustomHierarchy"))
                return false;
            // not onto itself or into its own subtree
            if (IsParentNodeInProject(nodeTarget, tagDrag.DatenBlattGuid))
                return false;

            nodeOver = nodeTarget;
            bool bUpperHalf = (PointToClient(new Point(e.X, e.Y)).Y - nodeTarget.Bounds.Top) < nodeTarget.Bounds.Height / 2;
            // into the container itself, or into a group over its lower half
            if (!(nodeTarget is NodeVisu) || (nodeTarget is NodeGroup && !bUpperHalf))
            {
                nodeParent = nodeTarget;
                iIndex = nodeTarget.Nodes.Count;
                typ = CDrawPlaceHolder.DrawTyp.DrawAddToFolderPlaceholder;
                return true;
            }

            nodeParent = nodeTarget.Parent;
            iIndex = IndexInParent(nodeTarget);
            if (nodeTarget is NodeGroup)
                typ = CDrawPlaceHolder.DrawTyp.DrawFolderTopPlaceholders;
            else if (bUpperHalf)
                typ = CDrawPlaceHolder.DrawTyp.DrawLeafTopPlaceholders;
            else
            {
                typ = CDrawPlaceHolder.DrawTyp.DrawLeafBottomPlaceholders;
                iIndex++;
            }
            return true;
        }

        #endregion
    }
}
