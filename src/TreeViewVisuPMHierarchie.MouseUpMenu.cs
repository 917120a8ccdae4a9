/*
 * Turns a mouse-up on this tree into selection and, on a right click, a context menu. The handler
 * finds the clicked node and ignores it unless its Tag is a VisuTag. It raises the selection event
 * for any button. For a right click, and only while Globals.OnlineBetrieb is false, it looks up
 * the project named in the tag and builds a ContextMenuStrip whose entries depend on the tag's
 * TagNode kind. Every entry stores the node, a data object or an object list in its Tag, so the
 * shared click and change handlers know their target. The finished menu is shown next to the
 * pointer.
 */
#region using

using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using Crownwood.DotNetMagic.Controls;
using IXRIRIO.E33_Utils;
using IXRIRIO.E33_Utils.GrafPro;
using IXRIRIO.GrafPro;
using IXRIRIO.GrafPro.BACnet;
using IXRIRIO.GrafPro.Bibliothek;
using IXRIRIO.GrafPro.DataBase;
using Display = SVGLibEditor.Display;
using Definition = SVGLibEditor.Display.Definition;

#endregion

namespace ObsaNor
{
    /// <summary>
    /// TreeView Anlage der Projekt
    /// </summary>
    public partial class TreeViewVisuPMHierarchie : Crownwood.DotNetMagic.Controls.TreeControl, IMessengerNotify, PluginAnlageVisualization.ITreeViewVisu
    {
        #region MouseUp


        /// <summary>
        /// Runs after every mouse button release over the tree. Any node kind or state that no
        /// branch below handles ends without a menu. A missing project also ends without a menu,
        /// though the selection event has still been raised.
        /// </summary>
        private void TreeViewVisuPMHierarchie_MouseUp(object sender, MouseEventArgs e)
        {
            // GetNodeAt takes client coordinates from the event. A click on empty space yields
            // null and the handler does nothing.
            Node node = this.GetNodeAt(e.X, e.Y);
            // Nodes without a Tag, or whose Tag is not a VisuTag, get neither selection nor a
            // menu.
            if (node != null && node.Tag != null)
            {
                if (node.Tag is VisuTag)
                {
                    VisuTag tag = (VisuTag)node.Tag;
                    // Selection is raised before the button check, so left and right clicks both
                    // select the node. The current ModifierKeys are passed along so the receiver
                    // can see Ctrl or Shift held during the click.
                    this.RaiseSelectEvent(node, ModifierKeys);

                    // Only the right button goes on to build a menu. Other buttons stop after the
                    // selection event.
                    if (e.Button == MouseButtons.Right)
                    {
                        // Menü für rechte Mausklick, nur wenn Offline

                        if (Globals.OnlineBetrieb == false)
                        {
                            // Gives the tree keyboard focus before the menu is built and shown.
                            Focus();

                            // Stays null when the project is not found or the TagNode value
                            // matches none of the branches below. In that case nothing is shown at
                            // the end.
                            ContextMenuStrip cm = null;
                            // The project is resolved by the tag's NameAnlage. All menu branches
                            // need it, if only for its path or VISUAL_ENUM.
                            Anlage projekt = Daten.GetProjekt(tag.NameAnlage);
                            if (projekt != null)
                            {
                                // Root node: offers creating an automatic configuration, and
                                // updating it when an import file exists.
                                if (tag.TagNode == VisuTag.tagNode.Root)
                                {
                                    cm = new ContextMenuStrip();

                                    ToolStripMenuItem mi_CreateAutoConfig = new ToolStripMenuItem();
                                    // LangUtils.Manager is indexed with a resource key to get the
                                    // localized menu text. Each item text in this method is
                                    // obtained the same way unless noted.
                                    mi_CreateAutoConfig.Text = LangUtils.Manager["GrafPro.ViewVisuHierarchie.MenueCreateAutoConfig"];
                                    mi_CreateAutoConfig.Image = ImageLib.GetInstanceImage("16_row_new.png");
                                    // The node goes into the item's Tag so TFC_AddAutoCfgClick can
                                    // tell which tree node the command was opened on.
                                    mi_CreateAutoConfig.Tag = node;
                                    mi_CreateAutoConfig.Enabled = Globals.OnlineBetrieb == false;
                                    mi_CreateAutoConfig.Click += this.TFC_AddAutoCfgClick;
                                    cm.Items.Add(mi_CreateAutoConfig);

                                    // Builds the visu folder from the project path and
                                    // DriveUtil.WebVisu. For a project path P this is P combined
                                    // with that folder name, and the file checked is
                                    // LastImportProzessview.dat inside it.
                                    String strVisuPath = Path.Combine(projekt.ProjektPfad, DriveUtil.WebVisu);
                                    String fileImportCfg = Path.Combine(strVisuPath, "LastImportProzessview.dat");
                                    // The update entry appears only when that file exists on disk
                                    // at the moment the menu is built. Without the file, the root
                                    // menu holds just the create entry.
                                    if (File.Exists(fileImportCfg) == true)
                                    {
                                        ToolStripMenuItem mi_UpdateAutoConfig = new ToolStripMenuItem();
                                        mi_UpdateAutoConfig.Text = LangUtils.Manager["GrafPro.ViewVisuHierarchie.MenueUpdateAutoConfig"];
                                        mi_UpdateAutoConfig.Tag = node;
                                        mi_UpdateAutoConfig.Enabled = Globals.OnlineBetrieb == false;
                                        mi_UpdateAutoConfig.Click += this.TFC_UpdateAutoCfgClick;
                                        mi_UpdateAutoConfig.Image = ImageLib.GetInstanceImage("16_row_refresh.png");
                                        cm.Items.Add(mi_UpdateAutoConfig);
                                    }
                                }
                                else if (tag.TagNode == VisuTag.tagNode.RootVisuOnline || tag.TagNode == VisuTag.tagNode.RootVisuOffline)
                                {
                                    // Both online and offline visu roots get the configuration
                                    // check entry. Only the offline root additionally gets the
                                    // user-role selector.
                                    cm = new ContextMenuStrip();

                                    ToolStripMenuItem mi_CheckGraphicConfiguration = new ToolStripMenuItem();
                                    mi_CheckGraphicConfiguration.Text = LangUtils.Manager["GrafPro.ViewVisuHierarchie.MenueCheckGraphicConfiguration"];
                                    mi_CheckGraphicConfiguration.Tag = node;
                                    mi_CheckGraphicConfiguration.Enabled = Globals.OnlineBetrieb == false;
                                    mi_CheckGraphicConfiguration.Click += this.TFC_CheckGraphicConfigurationClick;
                                    mi_CheckGraphicConfiguration.Image = ImageLib.GetInstanceImage("16_table_view.png");
                                    cm.Items.Add(mi_CheckGraphicConfiguration);

                                    // A separator and the role submenu are added only for the
                                    // offline root.
                                    if (tag.TagNode == VisuTag.tagNode.RootVisuOffline)
                                    {
                                        cm.Items.Add(new ToolStripSeparator());

                                        ToolStripMenuItem mi_SecurityRole = new ToolStripMenuItem(LangUtils.Manager["GrafPro.FormVisuGrid.Benutzerrolle"], ImageLib.GetInstanceImage("16_id_card.png"));
                                        mi_SecurityRole.Enabled = Globals.OnlineBetrieb == false;

                                        ToolStripComboBox cb_SecurityRole = new ToolStripComboBox();

                                        // The enum object is fetched from the project's
                                        // VISUAL_ENUM by the tag's Guid. It is passed both to the
                                        // dashboard role lookup and, through the combo Tag, to the
                                        // change handler.
                                        CSaGPItemVisuObjektEnum objEnum = projekt.VISUAL_ENUM.GetItemEnum(tag.Guid);

                                        cb_SecurityRole.FlatStyle = FlatStyle.Standard;
                                        // DropDownList style means no free text can be typed, so
                                        // the selection is always one of the listed role names.
                                        cb_SecurityRole.ComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
                                        // With IntegralHeight off, the drop-down list height is
                                        // not forced to a whole number of item rows.
                                        cb_SecurityRole.IntegralHeight = false;
                                        // The handler is attached before the initial SelectedItem
                                        // is set. Setting that value can therefore raise
                                        // SelectedIndexChanged once while the menu is still being
                                        // built. mi_GrafikUserRoleChanged must cope with receiving
                                        // the value that is already stored.
                                        cb_SecurityRole.SelectedIndexChanged += this.mi_GrafikUserRoleChanged;
                                        // The pair gives the change handler both the owning menu
                                        // and the enum object it must update, read back from the
                                        // sender's Tag.
                                        cb_SecurityRole.Tag = new KeyValuePair<ContextMenuStrip, CSaGPItemVisuObjektEnum>(cm, objEnum);

                                        // Role names are added in the order
                                        // GrafProSecurityRoles.GetRoles returns them, so a combo
                                        // index equals the position in that list. Only the
                                        // translated key is shown; the int value is not stored in
                                        // the combo.
                                        List<KeyValuePair<string, int>> roles = GrafProSecurityRoles.GetRoles;
                                        foreach (KeyValuePair<string, int> role in roles)
                                            cb_SecurityRole.Items.Add(LangUtils.Manager[role.Key]);

                                        // The current role comes from
                                        // FormVisuDashboard.GetUserRoleDashboard. It is selected
                                        // by comparing translated text. If that text is not among
                                        // the items, no entry becomes selected. If two roles
                                        // translate to the same text, the first one wins.
                                        KeyValuePair<string, int> cRoleDashboard = FormVisuDashboard.GetUserRoleDashboard(objEnum);
                                        cb_SecurityRole.SelectedItem = LangUtils.Manager[cRoleDashboard.Key];
                                        
                                        // The combo sits inside the role item's drop-down, so the
                                        // user opens "user role" and picks from the list there.
                                        mi_SecurityRole.DropDownItems.Add(cb_SecurityRole);
                                        cm.Items.Add(mi_SecurityRole);
                                    }
                                }
                                else if (tag.TagNode == VisuTag.tagNode.KnotenOffline)
                                {
                                    // Group node in the offline tree: add a subgroup, add a plan,
                                    // or insert a graphic.
                                    cm = new ContextMenuStrip();

                                    ToolStripMenuItem mi_AddKnoten = new ToolStripMenuItem();
                                    mi_AddKnoten.Text = LangUtils.Manager["GrafPro.ViewVisuHierarchie.MenueAddKnoten"];
                                    mi_AddKnoten.Image = ImageLib.GetInstanceImage("16_folder_closed_add.png");
                                    mi_AddKnoten.Tag = node;
                                    mi_AddKnoten.Enabled = Globals.OnlineBetrieb == false;
                                    mi_AddKnoten.Click += this.TFC_AddGroupClick;
                                    cm.Items.Add(mi_AddKnoten);

                                    ToolStripMenuItem mi_AddPlan = new ToolStripMenuItem();
                                    mi_AddPlan.Text = LangUtils.Manager["GrafPro.ViewVisuHierarchie.MenueAddPlan"];
                                    mi_AddPlan.Image = ImageLib.GetInstanceImage("16_element_add.png");
                                    mi_AddPlan.Tag = node;
                                    mi_AddPlan.Enabled = Globals.OnlineBetrieb == false;
                                    mi_AddPlan.Click += this.TFC_AddPlanClick;
                                    cm.Items.Add(mi_AddPlan);

                                    ToolStripMenuItem mi_AddGrafik = new ToolStripMenuItem();
                                    mi_AddGrafik.Text = LangUtils.Manager["GrafPro.ViewCmInsertGrafik"];
                                    mi_AddGrafik.Image = ImageLib.GetInstanceImage("16_palette_add.png");
                                    mi_AddGrafik.Tag = node;
                                    // Graphic insertion is disabled whenever IsDefNodeGrafik
                                    // returns true for this node's child nodes. Add group and add
                                    // plan stay enabled regardless.
                                    mi_AddGrafik.Enabled = Globals.OnlineBetrieb == false && IsDefNodeGrafik(node.Nodes) == false;
                                    mi_AddGrafik.Click += this.TFC_AddGrafikClick;
                                    cm.Items.Add(mi_AddGrafik);
                                }
                                else if (tag.TagNode == VisuTag.tagNode.TabelleOffline)
                                {
                                    // Table node: the same three add entries as a group node, then
                                    // duplicate, delete, role, visibility rule and comment,
                                    // separated into blocks.
                                    cm = new ContextMenuStrip();

                                    ToolStripMenuItem mi_AddKnoten = new ToolStripMenuItem();
                                    mi_AddKnoten.Text = LangUtils.Manager["GrafPro.ViewVisuHierarchie.MenueAddKnoten"];
                                    mi_AddKnoten.Image = ImageLib.GetInstanceImage("16_folder_closed_add.png");
                                    mi_AddKnoten.Tag = node;
                                    mi_AddKnoten.Enabled = Globals.OnlineBetrieb == false;
                                    mi_AddKnoten.Click += this.TFC_AddGroupClick;
                                    cm.Items.Add(mi_AddKnoten);

                                    ToolStripMenuItem mi_AddPlan = new ToolStripMenuItem();
                                    mi_AddPlan.Text = LangUtils.Manager["GrafPro.ViewVisuHierarchie.MenueAddPlan"];
                                    mi_AddPlan.Image = ImageLib.GetInstanceImage("16_element_add.png");
                                    mi_AddPlan.Tag = node;
                                    mi_AddPlan.Enabled = Globals.OnlineBetrieb == false;
                                    mi_AddPlan.Click += this.TFC_AddPlanClick;
                                    cm.Items.Add(mi_AddPlan);

                                    ToolStripMenuItem mi_AddGrafik = new ToolStripMenuItem();
                                    mi_AddGrafik.Text = LangUtils.Manager["GrafPro.ViewCmInsertGrafik"];
                                    mi_AddGrafik.Image = ImageLib.GetInstanceImage("16_palette_add.png");
                                    mi_AddGrafik.Tag = node;
                                    // Same child-node check as for group nodes decides whether a
                                    // graphic may be inserted here.
                                    mi_AddGrafik.Enabled = Globals.OnlineBetrieb == false && IsDefNodeGrafik(node.Nodes) == false;
                                    mi_AddGrafik.Click += this.TFC_AddGrafikClick;
                                    cm.Items.Add(mi_AddGrafik);

                                    cm.Items.Add(new ToolStripSeparator());

                                    ToolStripMenuItem mi_DupKnoten = new ToolStripMenuItem();
                                    mi_DupKnoten.Text = LangUtils.Manager["GrafPro.ViewVisuHierarchie.MenueDupKnoten"];
                                    mi_DupKnoten.Image = ImageLib.GetInstanceImage("16_folders.png");
                                    mi_DupKnoten.Tag = node;
                                    mi_DupKnoten.Enabled = Globals.OnlineBetrieb == false;
                                    // Duplicate receives the node through its Tag, like the other
                                    // node commands.
                                    mi_DupKnoten.Click += TFC_DuplicateNodelClick;
                                    cm.Items.Add(mi_DupKnoten);

                                    cm.Items.Add(new ToolStripSeparator());

                                    ToolStripMenuItem mi_DelKnoten = new ToolStripMenuItem();
                                    mi_DelKnoten.Text = LangUtils.Manager["GrafPro.ViewVisuHierarchie.MenueDelKnoten"];
                                    mi_DelKnoten.Image = ImageLib.GetInstanceImage("16_folder_closed_delete.png");
                                    mi_DelKnoten.Tag = node;
                                    mi_DelKnoten.Enabled = Globals.OnlineBetrieb == false;
                                    // TFC_DelClick is shared with plan deletion further down. It
                                    // tells the two apart only through the node passed in Tag.
                                    mi_DelKnoten.Click += this.TFC_DelClick;
                                    cm.Items.Add(mi_DelKnoten);

                                    cm.Items.Add(new ToolStripSeparator());

                                    // Role and visibility entries depend on the visu configuration
                                    // returned by GetVisuKonfiguration. When it is null, those
                                    // entries are skipped but the separators around them are still
                                    // added.
                                    CSaGPItemVisuObjektEnum objEnum = this.GetVisuKonfiguration();
                                    if (objEnum != null)
                                    {
                                        // Only tags of type VisuTagBlatt carry a DatenBlattGuid.
                                        // Other VisuTag instances skip the role and visibility
                                        // entries.
                                        VisuTagBlatt tagBlatt = tag as VisuTagBlatt;
                                        if (tagBlatt != null)
                                        {
                                            // The data sheet is looked up by that guid in the
                                            // configuration. An unknown guid returns null here and
                                            // the two entries are left out.
                                            CSaGPItemVisuObjektData objData = objEnum.GetDatenBlatt(tagBlatt.DatenBlattGuid);
                                            if (objData != null)
                                            {
                                                ToolStripMenuItem mi_SecurityRole = new ToolStripMenuItem(LangUtils.Manager["GrafPro.FormVisuGrid.Benutzerrolle"], ImageLib.GetInstanceImage("16_id_card.png"));
                                                mi_SecurityRole.Enabled = Globals.OnlineBetrieb == false;

                                                ToolStripComboBox cb_SecurityRole = new ToolStripComboBox();
                                                cb_SecurityRole.FlatStyle = FlatStyle.Standard;
                                                cb_SecurityRole.ComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
                                                cb_SecurityRole.IntegralHeight = false;
                                                // This combo uses mi_UserRoleChanged and carries the
                                                // data sheet. The visu root combo instead uses
                                                // mi_GrafikUserRoleChanged with the enum object. The
                                                // graphic combo uses TFCI_UserRoleChange with the
                                                // graphic tag. Each handler expects its own
                                                // KeyValuePair type in Tag.
                                                cb_SecurityRole.SelectedIndexChanged += this.mi_UserRoleChanged;
                                                cb_SecurityRole.Tag = new KeyValuePair<ContextMenuStrip, CSaGPItemVisuObjektData>(cm, objData);

                                                List<KeyValuePair<string, int>> roles = GrafProSecurityRoles.GetRoles;
                                                foreach (KeyValuePair<string, int> role in roles)
                                                    cb_SecurityRole.Items.Add(LangUtils.Manager[role.Key]);
                                                // The stored role's Key is translated the same way
                                                // as the list entries, so the text comparison finds
                                                // the matching item. A key whose translation is not
                                                // in the list leaves nothing selected.
                                                cb_SecurityRole.SelectedItem = LangUtils.Manager[objData.SecurityRole.Key];
                                                mi_SecurityRole.DropDownItems.Add(cb_SecurityRole);
                                                cm.Items.Add(mi_SecurityRole);

                                                // The visibility editor gets the data sheet itself
                                                // in its Tag, not the tree node. Its handler is
                                                // passed through the constructor instead of being
                                                // attached to Click afterwards.
                                                ToolStripMenuItem mi_EditVisibility = new ToolStripMenuItem(LangUtils.Manager["GrafPro.BtnEditRuleVisibilityPV"], ImageLib.GetInstanceImage("16_window_edit.png"), new EventHandler(this.EditVisibility_Click));
                                                mi_EditVisibility.Tag = objData;
                                                mi_EditVisibility.Enabled = Globals.OnlineBetrieb == false;
                                                cm.Items.Add(mi_EditVisibility);
                                            }
                                        }
                                    }

                                    cm.Items.Add(new ToolStripSeparator());

                                    // Unlike the other texts, the comment entry is translated
                                    // through LangUtils.Translate with a PlugInHW key.
                                    // TFCG_EditComment receives the node.
                                    ToolStripMenuItem mi_Comment = new ToolStripMenuItem(LangUtils.Translate("PlugInHW.MenueComment"), ImageLib.GetInstanceImage("16_text"), new EventHandler(this.TFCG_EditComment));
                                    mi_Comment.Tag = node;
                                    mi_Comment.Enabled = Globals.OnlineBetrieb == false;
                                    cm.Items.Add(mi_Comment);
                                }
                                else if (tag.TagNode == VisuTag.tagNode.PlanOffline)
                                {
                                    // Plan node: delete first, then the same role, visibility and
                                    // comment tail as a table node, built from the same data-sheet
                                    // lookup.
                                    cm = new ContextMenuStrip();

                                    ToolStripMenuItem mi_DelPlan = new ToolStripMenuItem();
                                    mi_DelPlan.Text = LangUtils.Manager["GrafPro.ViewVisuHierarchie.MenueDelPlan"];
                                    mi_DelPlan.Image = ImageLib.GetInstanceImage("16_element_delete.png");
                                    mi_DelPlan.Tag = node;
                                    mi_DelPlan.Enabled = Globals.OnlineBetrieb == false;
                                    mi_DelPlan.Click += this.TFC_DelClick;
                                    cm.Items.Add(mi_DelPlan);

                                    cm.Items.Add(new ToolStripSeparator());

                                    CSaGPItemVisuObjektEnum objEnum = this.GetVisuKonfiguration();
                                    if (objEnum != null)
                                    {
                                        VisuTagBlatt tagBlatt = tag as VisuTagBlatt;
                                        if (tagBlatt != null)
                                        {
                                            // Same guid lookup as for tables. A plan whose sheet
                                            // is missing gets only delete and comment.
                                            CSaGPItemVisuObjektData objData = objEnum.GetDatenBlatt(tagBlatt.DatenBlattGuid);
                                            if (objData != null)
                                            {
                                                ToolStripMenuItem mi_SecurityRole = new ToolStripMenuItem(LangUtils.Manager["GrafPro.FormVisuGrid.Benutzerrolle"], ImageLib.GetInstanceImage("16_id_card.png"));
                                                mi_SecurityRole.Enabled = Globals.OnlineBetrieb == false;

                                                ToolStripComboBox cb_SecurityRole = new ToolStripComboBox();
                                                cb_SecurityRole.FlatStyle = FlatStyle.Standard;
                                                cb_SecurityRole.ComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
                                                cb_SecurityRole.IntegralHeight = false;
                                                // Same handler and Tag shape as the table case, so
                                                // mi_UserRoleChanged treats plans and tables alike.
                                                cb_SecurityRole.SelectedIndexChanged += this.mi_UserRoleChanged;
                                                cb_SecurityRole.Tag = new KeyValuePair<ContextMenuStrip, CSaGPItemVisuObjektData>(cm, objData);

                                                List<KeyValuePair<string, int>> roles = GrafProSecurityRoles.GetRoles;
                                                foreach (KeyValuePair<string, int> role in roles)
                                                    cb_SecurityRole.Items.Add(LangUtils.Manager[role.Key]);
                                                cb_SecurityRole.SelectedItem = LangUtils.Manager[objData.SecurityRole.Key];
                                                mi_SecurityRole.DropDownItems.Add(cb_SecurityRole);
                                                cm.Items.Add(mi_SecurityRole);

                                                ToolStripMenuItem mi_EditVisibility = new ToolStripMenuItem(LangUtils.Manager["GrafPro.BtnEditRuleVisibilityPV"], ImageLib.GetInstanceImage("16_window_edit.png"), new EventHandler(this.EditVisibility_Click));
                                                mi_EditVisibility.Tag = objData;
                                                mi_EditVisibility.Enabled = Globals.OnlineBetrieb == false;
                                                cm.Items.Add(mi_EditVisibility);
                                            }
                                        }
                                    }

                                    cm.Items.Add(new ToolStripSeparator());

                                    ToolStripMenuItem mi_Comment = new ToolStripMenuItem(LangUtils.Translate("PlugInHW.MenueComment"), ImageLib.GetInstanceImage("16_text"), new EventHandler(this.TFCG_EditComment));
                                    mi_Comment.Tag = node;
                                    mi_Comment.Enabled = Globals.OnlineBetrieb == false;
                                    cm.Items.Add(mi_Comment);
                                }
                                else if (tag.TagNode == VisuTag.tagNode.GrafikOffline)
                                {
                                    // Graphic node. item and objGrafik stay null when there is no
                                    // visu configuration or the tag is not a VisuTagBlattGrafik.
                                    // In that case only the plain settings, move and delete
                                    // entries plus possible insert entries are built.
                                    VisuTagBlattGrafik item = null;
                                    CSaGPItemVisuObjektGrafik objGrafik = null;
                                    CSaGPItemVisuObjektEnum objEnum = this.GetVisuKonfiguration();
                                    if (objEnum != null)
                                    {
                                        item = tag as VisuTagBlattGrafik;
                                        if (item != null)
                                        {
                                            // The graphic is fetched from the project's
                                            // VISUAL_ENUM by IdGrafik. The configuration from
                                            // GetVisuKonfiguration is only used as a null gate
                                            // here.
                                            objGrafik = projekt.VISUAL_ENUM.GetItemGrafik(item.IdGrafik);
                                        }
                                    }

                                    //Mögliche Grafikformatliste aufbauen
                                    List<Definition> lstEditGrafikFormatMoegl = new List<Definition>();
                                    // Filled below with translated definitions of the display
                                    // formats this graphic already has as separate variants.
                                    List<Definition> manageMultiDisplayFormatGrafikFormats;

                                    // Collects the formats a new variant could be created for: the
                                    // definition must be UsedAsNewContainer, have a Medium, and
                                    // the graphic must not yet hold that format. Example:
                                    // supported A (container, medium), B (container, no medium), C
                                    // (not container). A graphic already holding A yields an empty
                                    // list, while a graphic without VisuCfgExt yields just A.
                                    foreach (Definition df in Display.SupportedDisplay)
                                    {
                                        // A translated copy is built for display. ID, sizes and
                                        // the container flag are carried over, while Format and
                                        // the Medium target go through TranslateCond. A null
                                        // Medium stays null, so the source definitions in
                                        // Display.SupportedDisplay are left as they are.
                                        Definition defTranslated = new Definition(df.ID,
                                        LangUtils.TranslateCond(df.Format), df.Size, df.Medium != null ? new Definition.Browser(LangUtils.TranslateCond(df.Medium.Target), df.Medium.Size) : null, df.UsedAsNewContainer);

                                        if (defTranslated != null && defTranslated.UsedAsNewContainer == true)
                                        {
                                            if (objGrafik != null && objGrafik.VisuCfgExt != null)
                                            {
                                                // A null result means the graphic has no variant for
                                                // this format ID yet, which makes the format a
                                                // candidate.
                                                ManageMultiDisplayFormatObjectGrafik.ItemMultiDisplayFormatObjectGrafik item_MultiDisp = objGrafik.VisuCfgExt.GetMultiDisplayFormatObjectGrafik(defTranslated.ID);
                                                if (item_MultiDisp == null)
                                                {
                                                    if (defTranslated.Medium != null)
                                                    {
                                                        lstEditGrafikFormatMoegl.Add(defTranslated);
                                                    }
                                                }
                                            }
                                            else
                                            {
                                                if (defTranslated.Medium != null)
                                                {
                                                    lstEditGrafikFormatMoegl.Add(defTranslated);
                                                }
                                            }
                                        }
                                    }

                                    // Turns the graphic's stored format IDs back into definitions
                                    // through Display.GetDisplayDefinition. IDs it cannot resolve,
                                    // or whose definition is not a container, are dropped. The
                                    // rest are translated the same way as above.
                                    manageMultiDisplayFormatGrafikFormats = new List<Definition>();
                                    if (objGrafik != null && objGrafik.VisuCfgExt != null)
                                    {
                                        foreach (string idFormat in objGrafik.VisuCfgExt.GetListMultiDisplayFormatObjectGrafik())
                                        {
                                            Definition def = Display.GetDisplayDefinition(idFormat);
                                            if (def != null && def.UsedAsNewContainer == true)
                                            {
                                                Definition defTranslated = new Definition(def.ID,
                                                LangUtils.TranslateCond(def.Format), def.Size, new Definition.Browser(LangUtils.TranslateCond(def.Medium.Target), def.Medium.Size), def.UsedAsNewContainer);
                                                manageMultiDisplayFormatGrafikFormats.Add(defTranslated);
                                            }
                                        }
                                    }

                                    // The menu is created only after both lists exist, because
                                    // their counts decide between plain entries and submenus.
                                    cm = new ContextMenuStrip();

                                    //Edit Grafik Blatt
                                    if (manageMultiDisplayFormatGrafikFormats.Count > 0)
                                    {
                                        // With existing variants, Settings becomes a submenu. The
                                        // first entry edits the original through the node,
                                        // followed by a separator and one entry per variant
                                        // format.
                                        ToolStripMenuItem mi_EditVisuGrafik = new ToolStripMenuItem();
                                        mi_EditVisuGrafik.Text = LangUtils.Manager["GrafPro.BtnEinstellungen"];
                                        mi_EditVisuGrafik.Image = ImageLib.GetInstanceImage("16_window_edit.png");
                                        mi_EditVisuGrafik.Enabled = Globals.OnlineBetrieb == false;

                                        ToolStripMenuItem mi_EditVisuGrafik_Item = new ToolStripMenuItem();
                                        mi_EditVisuGrafik_Item.Text = LangUtils.Manager["GrafPro.BtnEinstellungen_Original"];
                                        mi_EditVisuGrafik_Item.Tag = node;
                                        mi_EditVisuGrafik_Item.Click += this.TFCI_EditClick;
                                        mi_EditVisuGrafik.DropDownItems.Add(mi_EditVisuGrafik_Item);
                                        mi_EditVisuGrafik.DropDownItems.Add(new ToolStripSeparator());

                                        foreach (Definition df in manageMultiDisplayFormatGrafikFormats)
                                        {
                                            mi_EditVisuGrafik_Item = new ToolStripMenuItem();
                                            // Shows the format's ToString, or a placeholder if the
                                            // list ever held a null entry.
                                            mi_EditVisuGrafik_Item.Text = df != null ? df.ToString() : "-undef-";
                                            // The sub-edit handler receives a three-element list
                                            // in this order: plant name, graphic object, format
                                            // definition. It must read the items by these
                                            // positions.
                                            mi_EditVisuGrafik_Item.Tag = new List<Object>() { tag.NameAnlage, objGrafik, df };
                                            mi_EditVisuGrafik_Item.Click += this.TFCI_SubEditClick;
                                            mi_EditVisuGrafik.DropDownItems.Add(mi_EditVisuGrafik_Item);
                                        }

                                        cm.Items.Add(mi_EditVisuGrafik);
                                    }
                                    else
                                    {
                                        // Without variants, Settings is a single entry that edits
                                        // the graphic through the node, the same target as the
                                        // Original sub-entry above.
                                        ToolStripMenuItem mi_EditVisuGrafik = new ToolStripMenuItem();
                                        mi_EditVisuGrafik.Text = LangUtils.Manager["GrafPro.BtnEinstellungen"];
                                        mi_EditVisuGrafik.Image = ImageLib.GetInstanceImage("16_window_edit.png");
                                        mi_EditVisuGrafik.Enabled = Globals.OnlineBetrieb == false;
                                        mi_EditVisuGrafik.Tag = node;
                                        mi_EditVisuGrafik.Click += this.TFCI_EditClick;
                                        cm.Items.Add(mi_EditVisuGrafik);
                                    }

                                    // The role selector needs both the graphic object, for the
                                    // current role, and the graphic tag, which is what the change
                                    // handler receives.
                                    if (objGrafik != null && item != null)
                                    {
                                        ToolStripMenuItem mi_SecurityRole = new ToolStripMenuItem(LangUtils.Manager["GrafPro.FormVisuGrid.Benutzerrolle"], ImageLib.GetInstanceImage("16_id_card.png"));
                                        mi_SecurityRole.Enabled = Globals.OnlineBetrieb == false;

                                        ToolStripComboBox cb_SecurityRole = new ToolStripComboBox();
                                        cb_SecurityRole.FlatStyle = FlatStyle.Standard;
                                        cb_SecurityRole.ComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
                                        cb_SecurityRole.IntegralHeight = false;
                                        cb_SecurityRole.SelectedIndexChanged += this.TFCI_UserRoleChange;
                                        // Unlike the data-sheet combos, the Tag pairs the menu
                                        // with the VisuTagBlattGrafik rather than with the data
                                        // object.
                                        cb_SecurityRole.Tag = new KeyValuePair<ContextMenuStrip, VisuTagBlattGrafik>(cm, item);

                                        List<KeyValuePair<string, int>> roles = GrafProSecurityRoles.GetRoles;
                                        foreach (KeyValuePair<string, int> role in roles)
                                            cb_SecurityRole.Items.Add(LangUtils.Manager[role.Key]);
                                        // The current selection is taken from the graphic's own
                                        // SecurityRole and matched by translated text, as in the
                                        // other role combos.
                                        cb_SecurityRole.SelectedItem = LangUtils.Manager[objGrafik.SecurityRole.Key];
                                        mi_SecurityRole.DropDownItems.Add(cb_SecurityRole);
                                        cm.Items.Add(mi_SecurityRole);
                                    }

                                    cm.Items.Add(new ToolStripSeparator());

                                    // The insert submenu and the separator after it are added only
                                    // when at least one candidate format exists. This avoids an
                                    // empty submenu.
                                    if (lstEditGrafikFormatMoegl.Count > 0)
                                    {
                                        ToolStripMenuItem mi_InsertNewVisuGrafik = new ToolStripMenuItem();
                                        mi_InsertNewVisuGrafik.Text = LangUtils.Manager["GrafPro.VisuGrid.MenuInsertNewGrafik"];
                                        mi_InsertNewVisuGrafik.Image = ImageLib.GetInstanceImage("16_palette_add.png");
                                        mi_InsertNewVisuGrafik.Enabled = Globals.OnlineBetrieb == false;

                                        foreach (var display in lstEditGrafikFormatMoegl)
                                        {
                                            ToolStripMenuItem mi_EditVisuGrafik_Item = new ToolStripMenuItem();
                                            mi_EditVisuGrafik_Item.Text = display.ToString();
                                            // Four elements in this order: plant name, graphic
                                            // object (may be null), target definition, data-sheet
                                            // guid or null when the tag was not a graphic tag.
                                            mi_EditVisuGrafik_Item.Tag = new List<Object>() { tag.NameAnlage, objGrafik, display, item != null ? item.DatenBlattGuid : null };
                                            mi_EditVisuGrafik_Item.Click += this.TFCI_InsertFormatClick;
                                            mi_InsertNewVisuGrafik.DropDownItems.Add(mi_EditVisuGrafik_Item);
                                        }
                                        cm.Items.Add(mi_InsertNewVisuGrafik);
                                        cm.Items.Add(new ToolStripSeparator());
                                    }

                                    // Move has no image and always targets the node, whether or
                                    // not variants exist.
                                    ToolStripMenuItem mi_MoveGrafik = new ToolStripMenuItem();
                                    mi_MoveGrafik.Text = LangUtils.Manager["GrafPro.VisuGrid.MenuMoveGrafik"];
                                    mi_MoveGrafik.Image = null;
                                    mi_MoveGrafik.Enabled = Globals.OnlineBetrieb == false;
                                    mi_MoveGrafik.Tag = node;
                                    mi_MoveGrafik.Click += this.TFCI_MoveClick;
                                    cm.Items.Add(mi_MoveGrafik);
                                    cm.Items.Add(new ToolStripSeparator());

                                    // Delete mirrors the settings entry. With variants there is an
                                    // "all" entry taking the node, then one entry per variant
                                    // format.
                                    if (manageMultiDisplayFormatGrafikFormats.Count > 0)
                                    {
                                        ToolStripMenuItem mi_DelVisuGrafik = new ToolStripMenuItem();
                                        mi_DelVisuGrafik.Text = LangUtils.Manager["GrafPro.VisuGrid.MenuDelGrafik"];
                                        mi_DelVisuGrafik.Image = ImageLib.GetInstanceImage("16_palette_delete.png");
                                        mi_DelVisuGrafik.Enabled = Globals.OnlineBetrieb == false;

                                        ToolStripMenuItem mi_DelVisuGrafik_Item = new ToolStripMenuItem();
                                        mi_DelVisuGrafik_Item.Text = LangUtils.Manager["GrafPro.VisuGrid.MenuDelGrafik_ALL"];
                                        mi_DelVisuGrafik_Item.Tag = node;
                                        mi_DelVisuGrafik_Item.Click += this.TFCI_DelClick;
                                        mi_DelVisuGrafik.DropDownItems.Add(mi_DelVisuGrafik_Item);
                                        mi_DelVisuGrafik.DropDownItems.Add(new ToolStripSeparator());

                                        foreach (Definition df in manageMultiDisplayFormatGrafikFormats)
                                        {
                                            mi_DelVisuGrafik_Item = new ToolStripMenuItem();
                                            mi_DelVisuGrafik_Item.Text = df != null ? df.ToString() : "-undef-";
                                            // The per-format delete list has four elements, adding
                                            // the data-sheet guid. The per-format edit list above
                                            // has only three, so TFCI_SubDelClick and
                                            // TFCI_SubEditClick read different shapes.
                                            mi_DelVisuGrafik_Item.Tag = new List<Object>() { tag.NameAnlage, objGrafik, df, item != null ? item.DatenBlattGuid : null };
                                            mi_DelVisuGrafik_Item.Click += this.TFCI_SubDelClick;
                                            mi_DelVisuGrafik.DropDownItems.Add(mi_DelVisuGrafik_Item);
                                        }

                                        cm.Items.Add(mi_DelVisuGrafik);
                                    }
                                    else
                                    {
                                        // Without variants, delete is a single entry acting on the
                                        // node, the same handler as the "all" sub-entry.
                                        ToolStripMenuItem mi_DelVisuGrafik = new ToolStripMenuItem();
                                        mi_DelVisuGrafik.Text = LangUtils.Manager["GrafPro.VisuGrid.MenuDelGrafik"];
                                        mi_DelVisuGrafik.Image = ImageLib.GetInstanceImage("16_palette_delete.png");
                                        mi_DelVisuGrafik.Enabled = Globals.OnlineBetrieb == false;
                                        mi_DelVisuGrafik.Tag = node;
                                        mi_DelVisuGrafik.Click += this.TFCI_DelClick;
                                        cm.Items.Add(mi_DelVisuGrafik);
                                    }
                                }
                            }

                            // No menu is shown when the project lookup failed or no branch matched
                            // the node kind.
                            if (cm != null)
                            {
                                // The click point is converted from tree coordinates to screen
                                // coordinates and moved by 2 pixels in each direction. A click at
                                // (100, 40) opens the menu at the screen position of (102, 42).
                                cm.Show(this.PointToScreen(new System.Drawing.Point(e.X + 2, e.Y + 2)));
                            }
                        }
                    }
                }
            }
        }
        #endregion
    }
}
