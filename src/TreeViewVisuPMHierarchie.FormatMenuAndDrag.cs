/*
 * Handles the context-menu and drag actions of the visualization tree. These actions change the
 * security role of a graphic, a data object or a folder of graphics, add or remove a display
 * format on a graphic, delete a graphic, or move it into other folders. Each handler reads its
 * target from the Tag of the menu item or combo box that raised it and changes the project model.
 * It then saves the project with a short description via store, and refreshes a node tooltip or
 * rebuilds the hierarchy. The rest exposes the plugin host and draw placeholder, locks or unlocks
 * undo/redo on the current project's data set, and runs node dragging.
 */
#region Using directives

using System;
using System.Collections.Generic;
using System.Text;
using System.Windows.Forms;


using Crownwood.DotNetMagic.Controls;
using Crownwood.DotNetMagic.Docking;
using Crownwood.DotNetMagic.Common;
using IXRIRIO.GrafPro;
using IXRIRIO.GrafPro.Bibliothek;
using IXRIRIO.GrafPro.DataBase;
using IXRIRIO.E33_Utils;
using SVGLibEditor;
using IXRIRIO.E33_Utils.GrafPro;
using SaPluginInterface;
using IXRIRIO.GrafPro.BACnet;

#endregion Using Directives

namespace ObsaNor
{
    public partial class TreeViewVisuPMHierarchie : TreeControl, IMessengerNotify, PluginAnlageVisualization.ITreeViewVisu
    {
        #region TreeToolFormatContextMenu
        /// <summary>
        /// Needs the combo's Tag to be a pair of the owning context menu and the graphic's leaf
        /// tag. The selected text is compared with the localized name of each role from
        /// GrafProSecurityRoles.GetRoles, so the combo must list names translated the same way.
        /// Picking the role the graphic already has, or text that matches no role, changes nothing.
        /// </summary>
        public void TFCI_UserRoleChange(object sender, EventArgs e)
        {
            ToolStripComboBox mi = sender as ToolStripComboBox;
            if ((mi != null) && (mi.Tag != null) && (mi.Tag is KeyValuePair<ContextMenuStrip, VisuTagBlattGrafik>))
            {
                KeyValuePair<ContextMenuStrip, VisuTagBlattGrafik> kvp = (KeyValuePair<ContextMenuStrip, VisuTagBlattGrafik>)mi.Tag;
                Anlage prj = Daten.GetProjekt(kvp.Value.NameAnlage);
                if (prj != null)
                {
                    CSaGPItemVisuObjektGrafik grafik = prj.VISUAL_ENUM.GetItemGrafik(kvp.Value.IdGrafik);
                    if (grafik != null)
                    {
                        string roleName = (string)mi.SelectedItem;
                        List<KeyValuePair<String, Int32>> rollen = GrafProSecurityRoles.GetRoles;
                        foreach (KeyValuePair<String, Int32> role in rollen)
                        {
                            // The match is on translated text, not on the role key; with two roles
                            // translated alike, the first one whose value differs from the current
                            // role wins.
                            String lang = LangUtils.Manager[role.Key];
                            if (roleName == lang)
                            {
                                if (grafik.SecurityRole.Value != role.Value)
                                {
                                    // The whole pair (key and value) is stored; the menu closes
                                    // and the method returns right after, so at most one role is
                                    // applied per selection.
                                    grafik.SecurityRole = role;
                                    kvp.Key.Close();                                    
                                    Daten.CurrentProjekt.store("Benutzerrolle Grafik geändert");
                                    UpdateNodeToolTip(kvp.Value.DatenBlattGuid);
                                    return;
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The Tag must be a list of at least four entries: project name, graphic, display
        /// definition and the node key used for the tooltip refresh. A shorter list leaves all of
        /// them null and the click does nothing.
        /// </summary>
        public void TFCI_InsertFormatClick(object sender, EventArgs e)
        {
            ToolStripMenuItem mi = sender as ToolStripMenuItem;
            if ((mi != null) && (mi.Tag != null) && (mi.Tag is List<object>))
            {
                string projekt = null;
                CSaGPItemVisuObjektGrafik vobjGrafik = null;
                Display.Definition def = null;
                string nodeKey = null;
                if (((List<object>)mi.Tag).Count >= 4)
                {
                    projekt = ((List<object>)mi.Tag)[0] as string;
                    vobjGrafik = ((List<object>)mi.Tag)[1] as CSaGPItemVisuObjektGrafik;
                    def = ((List<object>)mi.Tag)[2] as Display.Definition;
                    nodeKey = ((List<object>)mi.Tag)[3] as string;
                }

                if ((projekt != null) && (vobjGrafik != null) && (def != null))
                {
                    // The new format entry takes the definition's ID, its ToString text as the
                    // comment, and an empty graphic for that format compressed by
                    // SFU.CompressString.
                    ManageMultiDisplayFormatObjectGrafik.ItemMultiDisplayFormatObjectGrafik item = new ManageMultiDisplayFormatObjectGrafik.ItemMultiDisplayFormatObjectGrafik();
                    item.ID = def.ID;
                    item.Comment = def.ToString();
                    StringBuilder grafikData = Display.GetEmptyGrafikDataWithFormat(def.ID);
                    item.CompessedData = SFU.CompressString(grafikData.ToString());
                    // The graphic is updated, the project stored and the tooltip refreshed only
                    // when SetMultiDisplayFormatObjectGrafik returns a value above zero.
                    if (vobjGrafik.VisuCfgExt.SetMultiDisplayFormatObjectGrafik(item, true) > 0)
                    {
                        vobjGrafik.Update();
                        Daten.CurrentProjekt.store("TFCI einfügen");
                        UpdateNodeToolTip(nodeKey);
                    }
                }
            }
        }

        /// <summary>
        /// The Tag is the tree Node itself, whose own Tag must be a VisuTagBlattGrafik. Nothing is
        /// deleted unless the user answers Yes and the application form allows deleting this
        /// graphic ID.
        /// </summary>
        public void TFCI_DelClick(object sender, EventArgs e)
        {
            ToolStripMenuItem mi = sender as ToolStripMenuItem;
            if ((mi != null) && (mi.Tag != null) &&
                (mi.Tag is Node) && (((Node)mi.Tag).Tag != null) &&
                (((Node)mi.Tag).Tag is VisuTagBlattGrafik))
            {
                Node node = (Node)mi.Tag;
                VisuTagBlattGrafik tagBlattGrafik = (VisuTagBlattGrafik)((Node)mi.Tag).Tag;

                Anlage prj = Daten.GetProjekt(tagBlattGrafik.NameAnlage);
                if (prj != null)
                {
                    if (MessageBoxEx.Show(LangUtils.Manager["TreeViewVisuHierarchie.MsgBoxKonfigLoeschen"],
                        LangUtils.Manager["GrafPro.FullTitle"] + " (" + node.Text + ")",
                        MessageBoxButtons.YesNo, MessageBoxIcon.Question,
                        MessageBoxDefaultButton.Button1) == DialogResult.Yes)
                    {
                        // The parent is read before node.Remove() so it can be selected once the
                        // node is gone.
                        Node parent = node.Parent;

                        if (!((IAppFormFunc)Globals.AppForm).CanDeleteXamlVecGraphic(tagBlattGrafik.IdGrafik))
                        {
                            // A graphic the application form refuses to delete only produces this
                            // information box, and the method returns with the model untouched.
                            MessageBox.Show(LangUtils.Translate("GrafPro.FormVisuGrid.DpWirdEditiert"),
                                LangUtils.Translate("GrafPro.FullTitle"),
                                MessageBoxButtons.OK, MessageBoxIcon.Information);
                            return;
                        }

                        CSaGPItemVisuObjektEnum itemVisualENUM = GetVisuKonfiguration();
                        if (itemVisualENUM != null)
                        {
                            // The graphic goes from the project's enumeration and its leaf data
                            // from the current visual configuration. The tree node is then
                            // removed, and the graphic ID is dropped from the dashboard sort order
                            // via a dictionary that maps the ID to null.
                            prj.VISUAL_ENUM.DeleteItemGrafik(tagBlattGrafik.IdGrafik);
                            itemVisualENUM.DeleteItemData(tagBlattGrafik.DatenBlattGuid);

                            node.Remove();

                            bool changed = FormVisuGrid.UpdateSortDashboard(tagBlattGrafik.NameAnlage, itemVisualENUM.KonfigurationsGuid,
                                null, new Dictionary<uint, object> { { tagBlattGrafik.IdGrafik, null } });

                            // The hierarchy is rebuilt before storing, so the tree already
                            // reflects the deletion when the project is saved.
                            UpdateVisuHierarchie();

                            Daten.CurrentProjekt.store("TFCI löschen");

                            // Selecting the parent and raising the select event with the current
                            // modifier keys lets listeners treat the parent as the new selection;
                            // a root-level node has no parent and skips this.
                            if (parent != null)
                            {
                                parent.Select();
                                RaiseSelectEvent(parent, Control.ModifierKeys);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Uses the same four-entry Tag as TFCI_InsertFormatClick. It proceeds only when a visual
        /// configuration exists, the graphic actually holds a format entry for def.ID, and the user
        /// confirms.
        /// </summary>
        public void TFCI_SubDelClick(object sender, EventArgs e)
        {
            ToolStripMenuItem mi = sender as ToolStripMenuItem;
            if ((mi != null) && (mi.Tag != null) && (mi.Tag is List<object>))
            {
                string projekt = null;
                CSaGPItemVisuObjektGrafik vobjGrafik = null;
                Display.Definition def = null;
                string nodeKey = null;
                if (((List<object>)mi.Tag).Count >= 4)
                {
                    projekt = ((List<object>)mi.Tag)[0] as string;
                    vobjGrafik = ((List<object>)mi.Tag)[1] as CSaGPItemVisuObjektGrafik;
                    def = ((List<object>)mi.Tag)[2] as Display.Definition;
                    nodeKey = ((List<object>)mi.Tag)[3] as string;
                }

                if ((projekt != null) && (vobjGrafik != null) && (def != null))
                {
                    CSaGPItemVisuObjektEnum itemVisualENUM = GetVisuKonfiguration();
                    ManageMultiDisplayFormatObjectGrafik.ItemMultiDisplayFormatObjectGrafik itmGrafik = vobjGrafik.VisuCfgExt.GetMultiDisplayFormatObjectGrafik(def.ID);

                    if ((itemVisualENUM != null) && (itmGrafik != null))
                    {
                        if (MessageBoxEx.Show(LangUtils.Manager["TreeViewVisuHierarchie.MsgBoxGrafikFormatLoeschen"],
                            LangUtils.Manager["GrafPro.FullTitle"] + " (" + vobjGrafik.Name + ")",
                            MessageBoxButtons.YesNo, MessageBoxIcon.Question,
                            MessageBoxDefaultButton.Button1) == DialogResult.Yes)
                        {
                            // The follow-up updates run only if the removal reports success. They
                            // update the grid's management data for that format ID and the
                            // dashboard sort for that format, both keyed by the graphic's ID, then
                            // the graphic, the store and the tooltip.
                            if (vobjGrafik.VisuCfgExt.RemoveMultiDisplayFormatObjectGrafik(itmGrafik.ID))
                            {
                                FormVisuGrid.UpdateGrafikManagementData(vobjGrafik, def.ID);
                                FormVisuGrid.UpdateSortDashboard(projekt, itemVisualENUM.KonfigurationsGuid, def.ID,
                                    new Dictionary<uint, object> { { vobjGrafik.ID, null } });
                                vobjGrafik.Update();

                                Daten.CurrentProjekt.store("TFCI löschen");

                                UpdateNodeToolTip(nodeKey);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The move depends on the graphic's format list. If it contains the fixed format ID
        /// checked below, the graphic is split into a copy and a trimmed original, each added to
        /// its own folder. Otherwise the graphic is added unchanged to the folder data sheet used
        /// for the original.
        /// </summary>
        public void TFCI_MoveClick(object sender, EventArgs e)
        {
            ToolStripMenuItem mi = sender as ToolStripMenuItem;
            if ((mi != null) && (mi.Tag != null) &&
                (mi.Tag is Node) && (((Node)mi.Tag).Tag != null) &&
                (((Node)mi.Tag).Tag is VisuTagBlattGrafik))
            {
                Node node = (Node)mi.Tag;
                VisuTagBlattGrafik tagBlattGrafik = (VisuTagBlattGrafik)((Node)mi.Tag).Tag;

                CSaGPItemVisuObjektEnum itemVisualENUM = GetVisuKonfiguration();
                Anlage prj = Daten.GetProjekt(tagBlattGrafik.NameAnlage);
                if ((prj != null) && (itemVisualENUM != null))
                {
                    CSaGPItemVisuObjektGrafik itemGrafik = prj.VISUAL_ENUM.GetItemGrafik(tagBlattGrafik.IdGrafik);
                    // The name is kept before any rename so both new names derive from it, e.g.
                    // "Pump" becomes "Pump_WEB" and "Pump_6611".
                    string orgName = itemGrafik.Name;
                    List<string> listMultiDisplayFormat = itemGrafik.VisuCfgExt.GetListMultiDisplayFormatObjectGrafik();
                    if (listMultiDisplayFormat.Contains("BEA0415A-1B2A-4CB3-AB45-A184467BBC78"))
                    {
                        // When no copy could be created (null), the original, its folders and the
                        // tree node stay as they were.
                        uint? newItemID = FormVisuGrid.CreateCopyGrafik(prj, itemGrafik.ID);
                        if (newItemID != null)
                        {
                            // Org-Objekt bereinigen
                            if (itemGrafik.VisuCfgExt.RemoveMultiDisplayFormatObjectGrafik("BEA0415A-1B2A-4CB3-AB45-A184467BBC78"))
                            {
                                // Reached only when the format was removed from the original.
                                // Otherwise the original keeps its name and folder, while the copy
                                // below is still renamed and filed.
                                itemGrafik.Name = orgName + "_WEB";
                                itemGrafik.Update();

                                // A folder's contents are read, extended by one entry (first
                                // argument -1, last an empty string) and written back as the whole
                                // list. The same data sheet is looked up for both the read and the
                                // write.
                                List<ItemDpVisuGrid> items = FormVisuGrafik.GetAllGrafikObjectInFolder(prj.VISUAL_ENUM.GetDatenBlatt(itemVisualENUM.KonfigurationsGuid, "DBF3B77F-D0B1-41ED-B576-941584FD984D"));
                                items.Add(new ItemDpVisuGrid(-1, itemGrafik.ID, itemGrafik.Name, ""));
                                FormVisuGrafik.SetAllGrafikObjectInFolder(prj.VISUAL_ENUM.GetDatenBlatt(itemVisualENUM.KonfigurationsGuid, "DBF3B77F-D0B1-41ED-B576-941584FD984D"), items);
                            }

                            // neue Grafik konfigurieren
                            CSaGPItemVisuObjektGrafik itmGrafik =  prj.VISUAL_ENUM.GetItemGrafik(newItemID.Value);
                            // The copy is looked up again by its new ID, so the rename and
                            // worksheet below act on the stored copy, not on the original.
                            itmGrafik.Name = orgName + "_6611";
                            itmGrafik.Update();

                            // Arbeitsfläche konfigurieren
                            StringBuilder defData = DlgXamlVecEditor.GetDefaultWorkSheet();
                            // The copy's VisuCfg is set to the default worksheet text from
                            // DlgXamlVecEditor.
                            itmGrafik.VisuCfg = defData.ToString();

                            List<ItemDpVisuGrid> itemsWeb = FormVisuGrafik.GetAllGrafikObjectInFolder(
                                prj.VISUAL_ENUM.GetDatenBlatt(itemVisualENUM.KonfigurationsGuid, "4E7D691A-DA56-465A-A2F9-16705E615ABC"));
                            itemsWeb.Add(new ItemDpVisuGrid(-1, itmGrafik.ID, itmGrafik.Name, ""));
                            FormVisuGrafik.SetAllGrafikObjectInFolder(
                                prj.VISUAL_ENUM.GetDatenBlatt(itemVisualENUM.KonfigurationsGuid, "4E7D691A-DA56-465A-A2F9-16705E615ABC"), itemsWeb);

                            // The node is removed and the tree rebuilt only after both folder
                            // lists were written, so the rebuild sees the copy and the renamed
                            // original.
                            node.Remove();

                            UpdateVisuHierarchie();

                            Daten.CurrentProjekt.store("FormVisuGrid_MoveGrafik");
                        }
                    }
                    else
                    {
                        // In this branch the node is removed and the tree rebuilt before the
                        // folder list is written. The graphic keeps its name and format list.
                        node.Remove();

                        UpdateVisuHierarchie();

                        List<ItemDpVisuGrid> items = FormVisuGrafik.GetAllGrafikObjectInFolder(prj.VISUAL_ENUM.GetDatenBlatt(itemVisualENUM.KonfigurationsGuid, "DBF3B77F-D0B1-41ED-B576-941584FD984D"));
                        items.Add(new ItemDpVisuGrid(-1, itemGrafik.ID, itemGrafik.Name, ""));
                        FormVisuGrafik.SetAllGrafikObjectInFolder(prj.VISUAL_ENUM.GetDatenBlatt(itemVisualENUM.KonfigurationsGuid, "DBF3B77F-D0B1-41ED-B576-941584FD984D"), items);

                        Daten.CurrentProjekt.store("FormVisuGrid_MoveGrafik");
                    }
                }
            }
        }
        #endregion TreeToolFormatContextMenu

        /// <summary>
        /// Same role matching as TFCI_UserRoleChange, but the Tag pair holds a data object whose
        /// SecurityRole is set directly. The tooltip is refreshed by that object's DatenBlattGuid.
        /// </summary>
        private void mi_UserRoleChanged(object sender, EventArgs e)
        {
            ToolStripComboBox mi = sender as ToolStripComboBox;
            if ((mi != null) && (mi.Tag != null))
            {
                // The Tag is cast without a type check, so this handler must only be attached to
                // combos tagged with this exact pair type.
                KeyValuePair<ContextMenuStrip, CSaGPItemVisuObjektData> kvp = (KeyValuePair<ContextMenuStrip, CSaGPItemVisuObjektData>)mi.Tag;
                string roleName = (string)mi.SelectedItem;
                List<KeyValuePair<String, Int32>> rollen = GrafProSecurityRoles.GetRoles;
                foreach (KeyValuePair<String, Int32> role in rollen)
                {
                    String lang = LangUtils.Manager[role.Key];
                    if (roleName == lang)
                    {
                        if (kvp.Value.SecurityRole.Value != role.Value)
                        {
                            kvp.Value.SecurityRole = role;
                            kvp.Key.Close();                            
                            Daten.CurrentProjekt.store("Benutzerrolle geändert");
                            UpdateNodeToolTip(kvp.Value.DatenBlattGuid);
                            return;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Same role matching, but the Tag pair holds a visual enumeration. Its dashboard role is
        /// read and written through FormVisuDashboard by value only, and no tooltip is refreshed.
        /// </summary>
        private void mi_GrafikUserRoleChanged(object sender, EventArgs e)
        {
            ToolStripComboBox mi = sender as ToolStripComboBox;
            if ((mi != null) && (mi.Tag != null))
            {
                KeyValuePair<ContextMenuStrip, CSaGPItemVisuObjektEnum> kvp = (KeyValuePair<ContextMenuStrip, CSaGPItemVisuObjektEnum>)mi.Tag;
                string roleName = (string)mi.SelectedItem;
                List<KeyValuePair<String, Int32>> rollen = GrafProSecurityRoles.GetRoles;
                foreach (KeyValuePair<String, Int32> role in rollen)
                {
                    String lang = LangUtils.Manager[role.Key];
                    if (roleName == lang)
                    {
                        if (FormVisuDashboard.GetUserRoleDashboard(kvp.Value).Value != role.Value)
                        {
                            FormVisuDashboard.SetUserRoleDashboard(role.Value, kvp.Value);
                            kvp.Key.Close();                                
                            Daten.CurrentProjekt.store("Benutzerrolle Ordner Grafiken geändert");
                            return;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Forwards the plugin host of the control held in m_refCtlMain.
        /// </summary>
        public ISaPluginHost PluginHost
        {
            get { return m_refCtlMain.PluginHost; }
        }			

        /// <summary>
        /// Returns the current project's data set, or null when no project is current. Both
        /// undo/redo helpers below then do nothing.
        /// </summary>
        private TurboDataSetGP GetDS()
        {
            Anlage currentProjekt = Daten.CurrentProjekt;
            if (currentProjekt != null)
            {
                TurboDataSetGP ds = currentProjekt.DataSetProjekt;
                return ds;
            }
            else
                return null;
        }

        /// <summary>
        /// UnlockUndoRedo is the counterpart. Each looks up the current project at call time, so if
        /// the current project changes between the two calls they act on different data sets.
        /// </summary>
        private void LockUndoRedo()
        {
            TurboDataSetGP ds = GetDS();
            if (ds != null) ds.LockUndoRedoStates();
        }

        private void UnlockUndoRedo()
        {
            TurboDataSetGP ds = GetDS();
            if (ds != null) ds.UnlockUndoRedoStates();
        }

        /// <summary>
        /// Returns the placeholder held in m_DPH, which the drag handlers below clear when the drag
        /// leaves the tree.
        /// </summary>
        public CDrawPlaceHolder DrawPlaceHolder
        {
            get { return m_DPH; }
        }

        #region Event Handler

        /// <summary>
        /// Clearing here keeps no drop marker on screen once the pointer leaves the tree during a
        /// drag.
        /// </summary>
        private void TreeViewPM_DragLeave(object sender, EventArgs e)
        {
            DrawPlaceHolder.Clear();
        }

        /// <summary>
        /// Starts a drag carrying the dragged object and offers only the Move effect. WinForms
        /// DoDragDrop does not return until the drag ends.
        /// </summary>
        private void TreeViewPM_NodeDrag(global::Crownwood.DotNetMagic.Controls.TreeControl tc, global::Crownwood.DotNetMagic.Controls.StartDragEventArgs e)
        {            
			DoDragDrop(e.Object, DragDropEffects.Move);            
        }

        #endregion
    }
}
