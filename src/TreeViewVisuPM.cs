/*
 * Shows one plant (Anlage) as a root node whose children are its process-view configurations, and
 * lets the user add, rename, delete and check those configurations. Messenger notifications arrive
 * through ClientMessengerNotify and rebuild the tree from the plant's VISUAL_ENUM whenever plant
 * data changes, a checkpoint is restored or an undo runs. While the plant is not online, the
 * mouse, key, context-menu and label-edit handlers write each change to VISUAL_ENUM and then call
 * Daten.CurrentProjekt.store. Each selection goes through RaiseSelectEvent, which raises a
 * process-view command on the global messenger and records the selected configuration GUID in the
 * registry data. The check command uses CheckStructureProzessview to collect the referenced data
 * sheets and graphics of every configuration and offers to delete the unused ones.
 * InitializeTreeControl creates the messenger client that is used for replies, and
 * DisposeTreeControl terminates it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using SaPluginInterface;
using System.Windows.Forms;
using IXRIRIO.E33_Utils.GrafPro;
using IXRIRIO.GrafPro;
using PluginAnlageVisualization;
using IXRIRIO.E33_Utils.Exception;

using Crownwood.DotNetMagic.Controls;
using System.Collections;
using System.Drawing;
using IXRIRIO.E33_Utils;
using IXRIRIO.GrafPro.DataBase;
using System.Data;

using IXRIRIO.GrafPro.Bibliothek;
using IXRIRIO.GrafPro.DbUtils;
using GProWpfCtrlLib;

namespace ObsaNor
{
    #region Die Klasse des TreeView
    /// <summary>
    /// Summary description for TreeViewVisuPM.
    /// </summary>
    public class TreeViewVisuPM : Crownwood.DotNetMagic.Controls.TreeControl, IMessengerNotify, PluginAnlageVisualization.ITreeViewVisu
    {
        #region Membervariable

        /// <summary>
        /// Container that owns the tooltip created in InitializeComponent, so the tooltip is tied
        /// to this control's component lifetime.
        /// </summary>
        private System.ComponentModel.IContainer components;

        /// <summary>
        /// Interface des Haupt-Plugins
        /// </summary>
        protected ICtlMain m_refCtlMain;

        /// <summary>
        /// ein Font ohne verwendung einer Fontsdatei
        /// benötig zb. für den Menüeintrag Navigation, de muss Sans Serif konfiguriert sein
        /// </summary>
        private Font m_fSSerif9 = null;

        /// <summary>
        /// ToolTip for this notification
        /// </summary>
        private System.Windows.Forms.ToolTip m_TTip = null;

        /// <summary>
        /// Holds -99 at start and is set back to -99 each time the mouse-move handler clears the
        /// tooltip; no other value is assigned anywhere in this class.
        /// </summary>
        protected int m_oldIDTTip = -99;

        /// <summary>
        /// enthält denfond für den Root Knoten
        /// </summary>
        private Font m_fSA_RootNode = null;

        /// <summary>
        /// Class handling the transmit.
        /// </summary>
        private GpMessengerClient m_MailCli = null;

        /// <summary>
        /// True from the moment BeforeLabelEdit accepts an edit on a configuration node until
        /// SA_EndLabelEdit ends it.
        /// </summary>
        private bool m_bLabelEdit = false;

        /// <summary>LastUsed-Nr auf Konfiguration</summary>
        private int m_iLastUsedNr = 0;

        /// <summary>Name der Konfiguration (wird einsprachig verwendet)</summary>
        private string m_strDefaultName = "VKonf";

        #endregion

        #region Konstruktor/Dekonstruktor
        /// <summary>
        /// initialize the class with an interface of the main plugin
        /// </summary>
        /// <param name="refCtlMain"></param>
        public TreeViewVisuPM(ICtlMain refCtlMain)
        {
            // Kept only so that the PluginHost property can forward to the main plugin's host.
            m_refCtlMain = refCtlMain;

            // ACHTUNG!!! die Fonts müssen exakt genauso wie im Strukturbaum sein
            // der Font im MenuItem soll wie im Strukturbaum sein
            // der SemiBold-Font wird für die TreeViewNode's im Runtime-Dialog verwendet
            this.m_fSA_RootNode = new System.Drawing.Font("Sans Serif", 9f, System.Drawing.FontStyle.Bold);
            // Second bold 9-point font, created with the same family and style as the root-node
            // font above it.
            this.m_fSSerif9 = new System.Drawing.Font("Sans Serif", 9F, System.Drawing.FontStyle.Bold);

            // Localized base name for new configurations, which TA_AddCfgClick combines with a
            // running number.
            m_strDefaultName = LangUtils.Manager["GrafPro.ViewVisuPM.ConfigDefaultName"];
            // A resource value that is empty or only whitespace falls back to the fixed name, so
            // new configurations never receive a bare number as their name.
            if (!(m_strDefaultName.Trim().Length > 0))
                m_strDefaultName = "VKonf";
            // Upper-case copy of the base name, used by CalcLastUsedNr as a case-insensitive
            // prefix; for example "VKonf" becomes "VKONF". It must be set before the first tree is
            // built, because building the tree calls CalcLastUsedNr.
            m_strSearchPart = m_strDefaultName.ToUpper();

            // define Control's etc.
            this.InitializeComponent();
        }

        #region Component Designer generated code
        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(TreeViewVisuPM));
            this.m_TTip = new System.Windows.Forms.ToolTip(this.components);
            this.SuspendLayout();
            // 
            // m_TTip
            // 
            this.m_TTip.AutoPopDelay = 10000;
            this.m_TTip.InitialDelay = 1000;
            this.m_TTip.ReshowDelay = 500;
            this.m_TTip.ShowAlways = true;
            // 
            // TreeViewVisuPM
            // 
            this.AllowDrop = true;
            this.BackColor = System.Drawing.Color.White;
            this.BorderStyle = Crownwood.DotNetMagic.Controls.TreeBorderStyle.FixedSingle3D;
            this.CheckDrawStyle = Crownwood.DotNetMagic.Controls.DrawStyle.Normal;
            this.Cursor = System.Windows.Forms.Cursors.Default;
            resources.ApplyResources(this, "$this");
            this.EnableMouseWheel = false;
            this.ExpandOnDragHover = false;
            this.GroupBorderStyle = Crownwood.DotNetMagic.Controls.GroupBorderStyle.FixedSingle3D;
            this.GroupColoring = Crownwood.DotNetMagic.Controls.GroupColoring.Full;
            this.GroupExpandOnDragHover = false;
            this.GroupForeColor = System.Drawing.Color.Black;
            this.GroupHotFontStyle = System.Drawing.FontStyle.Bold;
            this.GroupHotTrack = false;
            this.GroupSelectedFontStyle = System.Drawing.FontStyle.Bold;
            this.GroupSelectedForeColor = System.Drawing.Color.Black;
            this.GroupTextRenderingHint = System.Drawing.Text.TextRenderingHint.SystemDefault;
            this.LineVisibility = Crownwood.DotNetMagic.Controls.LineBoxVisibility.Partial;
            this.SelectMode = Crownwood.DotNetMagic.Controls.SelectMode.NodeWidth;
            this.SelectSameLevel = true;
            this.VerticalGranularity = Crownwood.DotNetMagic.Controls.VerticalGranularity.Pixel;
            this.SA_EndLabelEdit += new Crownwood.DotNetMagic.Controls.LabelEditEventHandler(this.TreeViewVisuPM_SA_EndLabelEdit);
            this.MouseUp += new System.Windows.Forms.MouseEventHandler(this.TreeViewVisuPM_MouseUp);
            this.KeyUp += new System.Windows.Forms.KeyEventHandler(this.TreeViewVisuPM_KeyUp);
            this.AfterLabelEdit += new Crownwood.DotNetMagic.Controls.LabelEditEventHandler(this.TreeViewVisuPM_AfterLabelEdit);
            this.MouseMove += new System.Windows.Forms.MouseEventHandler(this.TreeViewVisuPM_MouseMove);
            this.BeforeLabelEdit += new Crownwood.DotNetMagic.Controls.LabelEditEventHandler(this.TreeViewVisuPM_BeforeLabelEdit);
            this.ResumeLayout(false);
        }
        #endregion  // Component Designer generated code

        /// <summary>
        /// called from the mainform after create the control (initialisation phase)
        /// 
        /// Create all Settings like events and eventlisteners
        /// </summary>
        public void InitializeTreeControl()
        {

            // Create a Clients
            if (null == m_MailCli)
                m_MailCli = Globals.GrafProMessenger.CreateClient(this);

        }
        /// <summary>
        /// 
        /// </summary>
        public void DisposeTreeControl()
        {

            // destroy the font
            if (m_fSA_RootNode != null)
                m_fSA_RootNode.Dispose();

            // Remove the client connection to the server.
            if (null != m_MailCli)
            {
                // Disconnects this control from the messenger. Clearing the field afterwards makes
                // a second call a no-op and lets InitializeTreeControl create a fresh client
                // later.
                m_MailCli.Terminate();
                m_MailCli = null;
            }

        }

        /// <summary>
        /// 
        /// </summary>
        public System.Windows.Forms.Control GetControl
        {
            // The tree control itself is the control that the host embeds.
            get { return this; }
        }
        #endregion

        #region messenger
        /// <summary>
        /// Handles all possible messages that pass through the messenger system.
        /// Function will use svInvokeRequired-Methode, with Invoked the function again
        /// </summary>
        /// <param name="source"> </param>
        /// <param name="args"></param>
        /// <param name="bUseInvokeRequired"></param>
        /// <returns></returns>
        public uint ClientMessengerNotify(object source, SaPlugInEventArgs args, bool bUseInvokeRequired)
        {
            // Messenger callbacks may arrive on another thread. When the caller asks for it and
            // the call is not on the UI thread, the same call is sent synchronously through
            // Invoke, the nested call runs the switch, and the outer call only returns 0.
            if (bUseInvokeRequired && this.InvokeRequired)
            {
                this.Invoke(new GpMessengerClient.MessengerNotifyDelegate(ClientMessengerNotify), source, args, bUseInvokeRequired);
            }
            else
            {
                // Hints that are not listed are ignored, and every path returns 0.
                switch (args.Hint)
                {
                    // ob ein Projekt geladen wurde
                    case EventHint.PlantDataChanged:
                        // The new plant travels in args.Daten. Any other payload type leaves the
                        // tree unchanged.
                        Anlage itemAnlage = args.Daten as Anlage;
                        // neu Knoten im TV aufgebaut
                        if (null != itemAnlage)
                        {
                            // Replaces the whole tree, because AddAnlageToProzessTree clears every
                            // node before it builds the plant anew.
                            AddAnlageToProzessTree(itemAnlage);
                        }
                        break;
                    // alle Eitnräge im TreeView löschen
                    case EventHint.ClearTreeView:
                        // Layout is suspended around the clear so the control repaints only once.
                        this.SuspendLayout();
                        this.Nodes.Clear();
                        this.ResumeLayout();
                        break;
                    case EventHint.SetRestoreCheckpoit:
                        // Restoring a checkpoint rebuilds the tree from the plant named in
                        // args.Name, because the configurations under it may have been replaced.
                        RestoreDataInTree(args.Name);
                        break;
                    case EventHint.UndoDataAction:
                        // Undo is handled exactly like a checkpoint restore, so nodes of
                        // configurations that were undone disappear from the tree.
                        RestoreDataInTree(args.Name);
                        break;
                    // Einstellungen nur zu aktivieren wenn die Anlage nicht online ist
                    case EventHint.SaOnlineStatus_ChangedStart:
                    case EventHint.SaOnlineStatus_ChangedEnd:
                        // Drag-drop and automatic label editing are turned off while
                        // Globals.OnlineBetrieb is set. The mouse and key handlers check the same
                        // flag separately before they change anything.
                        this.AllowDrop = !Globals.OnlineBetrieb;
                        this.AutoEdit = !Globals.OnlineBetrieb;
                        if (Globals.Online)
                        {
                        }
                        else
                        {
                        }
                        break;
                    case EventHint.SaPlantNodeName_Changed:
                        {
                            // Only the root's direct children are visited, which matches the
                            // two-level tree built by CreateProzessTreeFromAnlage.
                            Node tnRoot = (this.Nodes.Count > 0) ? this.Nodes[0] : null;
                            if ((null != tnRoot) && (tnRoot.Nodes.Count > 0))
                            {
                                foreach (Node tn in tnRoot.Nodes)
                                {
                                    // Children whose tag is not a VisuTagKonfig are skipped.
                                    VisuTagKonfig tag = tn.Tag as VisuTagKonfig;
                                    if (null != tag)
                                    {
                                        // Looks up the enum entry by the tag's GUID and rebuilds
                                        // the text with BuildNameWithZuordnung, which is the same
                                        // text that CreateProzessTreeFromAnlage sets, so the
                                        // assignment part of the name shows the new plant node
                                        // name.
                                        Anlage itemAnl = Daten.GetProjekt(tag.NameAnlage);
                                        CSaGPItemVisuObjektEnum itemGP = itemAnl.VISUAL_ENUM.GetItemEnum(tag.Guid);
                                        if (null != itemGP)
                                            tn.Text = itemGP.BuildNameWithZuordnung();
                                    }
                                }
                            }
                        }
                        break;
                    case EventHint.SaPlantPropertieChanged:
                        // Defaults to the first root node, and to the configuration GUID stored in
                        // the registry data by the last RaiseSelectEvent.
                        Node tnKey = (Nodes.Count > 0) ? Nodes[0] : null;
                        string strGUIDVisuKfg = IXRIRIO.GrafPro.Registry.Daten.GProPropVisu.GUID_Konfig;
                        NavToVisuObject itemInfo = args.Daten as NavToVisuObject;
                        // The payload's GUID is used only when both its configuration and
                        // data-sheet GUIDs are filled. For example, a payload with a configuration
                        // GUID but an empty DatenBlattGuid keeps the registry GUID.
                        if ((null != itemInfo) && (itemInfo.KonfigurationsGuid.Length > 0) && (itemInfo.DatenBlattGuid.Length > 0))
                        {
                            strGUIDVisuKfg = itemInfo.KonfigurationsGuid;
                        }
                        // A non-empty GUID replaces the root default with the result of the
                        // search. If the search finds nothing, tnKey becomes null and nothing is
                        // selected or answered. After a root selection the registry GUID is empty,
                        // so the root stays the target.
                        if (strGUIDVisuKfg != "")
                            tnKey = FindNodeFromGUID(strGUIDVisuKfg, Nodes);
                        // The reply is sent only after a node was found and selected, and it
                        // carries the original payload, which may be null.
                        if (null != tnKey)
                        {
                            // den ersten Eintrag auswählen
                            RaiseSelectEvent(tnKey, Control.ModifierKeys);

                            // Antwort auf diese Messugn senden
                            m_MailCli.RaiseSyncNotify(this, new SaPlugInEventArgs(EventHint.SaPlantPropertieChanged_SelectNode, itemInfo));
                        }
                        break;
                }
            }
            // The return value carries no meaning for any path.
            return 0;

        }
        #endregion

        #region Event
        /// <summary>
        /// 
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void TreeViewVisuPM_MouseMove(object sender, System.Windows.Forms.MouseEventArgs e)
        {

            // The node under the cursor is looked up on every move.
            Node node = GetNodeAt(e.X, e.Y);
            if (node != null)
            {
                // ggf. OnlineWerte im ToolTip des Knotens darstellen
            }

            // close the ToolTip
            if (null != m_TTip)
            {
                // Any mouse movement clears the tooltip and resets the shown id marker, so a
                // tooltip never stays up while the mouse moves.
                m_TTip.SetToolTip(this, null);  // remove the tool tip
                m_oldIDTTip = -99;
            }
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void TreeViewVisuPM_MouseUp(object sender, MouseEventArgs e)
        {
            // Any mouse button released over a node with a VisuTag selects it through
            // RaiseSelectEvent. The right button also builds a context menu, but only while not
            // online.
            Node node = GetNodeAt(e.X, e.Y);
            // ist es eine relevant Node
            if ((node != null) && (null != node.Tag) && (node.Tag is VisuTag))
            {
                VisuTag tag = (VisuTag)node.Tag;
                // dann den Event raisen
                RaiseSelectEvent(node, Control.ModifierKeys);

                // Kontext-Menü
                if (e.Button == MouseButtons.Right)
                {
                    // No context menu is offered while the plant is online, matching the AllowDrop
                    // and AutoEdit settings made on online-status changes.
                    if (!Globals.OnlineBetrieb)
                    {
                        ContextMenuStrip contextMenu = null;
                        // Menus are built only when the plant named in the node's tag is still
                        // loaded.
                        Anlage projekt = Daten.GetProjekt(tag.NameAnlage);
                        if (null != projekt)
                        {
                            // On the root node, bit 0x01 of VisualCfgTyp enables the add entry,
                            // and VisualCfgSubTyp caps the number of configurations. For example,
                            // with a cap of 3 and three existing children, 3 > 3 is false, so no
                            // entry is added and no menu appears.
                            if (tag.TagNode == VisuTag.tagNode.rootAnlagNode)
                            {
                                // knoten erstellen
                                if ((IXRIRIO.GrafPro.Registry.Daten.VisualCfgTyp & 0x01) != 0)
                                {
                                    // The child count is cast to uint so that it can be compared
                                    // with the unsigned registry limit.
                                    uint iCntNodes = (uint)node.Nodes.Count;
                                    uint iMaxCntNodes = IXRIRIO.GrafPro.Registry.Daten.VisualCfgSubTyp;
                                    if (iMaxCntNodes > iCntNodes)
                                    {
                                        if (null == contextMenu)
                                            contextMenu = new ContextMenuStrip();
                                        ToolStripMenuItem mnu = new ToolStripMenuItem();
                                        mnu.Text = LangUtils.Manager["GrafPro.ViewVisuPM.MenuAddTabConfig"];
                                        mnu.Image = ImageLib.GetInstanceImage("16_row.png");
                                        // The clicked node travels in the menu item's Tag, and
                                        // TA_AddCfgClick reads it back from there.
                                        mnu.Tag = node;
                                        mnu.Click += new EventHandler(TA_AddCfgClick);
                                        contextMenu.Items.Add(mnu);
                                    }
                                }
                                // Bit 0x02 produces only a notice, and no menu item is added for
                                // it.
                                if ((IXRIRIO.GrafPro.Registry.Daten.VisualCfgTyp & 0x02) != 0)
                                {
                                    MessageBoxSa.Show("Function VisualCfgTyp=0x02 not supported", LangUtils.Manager["GrafPro.FullTitle"],
                                        MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                                }
                            }
                            // Täb-Konfiguration auf höchster Ebene
                            else if (tag.TagNode == VisuTag.tagNode.TF_Config)
                            {
                                // On a configuration node the menu always holds two entries,
                                // delete and check, and both carry the node in their Tag.
                                contextMenu = new ContextMenuStrip();
                                ToolStripMenuItem mnu = new ToolStripMenuItem();
                                mnu.Text = LangUtils.Manager["GrafPro.ViewVisuPM.MenuDelConfig"];
                                mnu.Tag = node;
                                mnu.Click += new EventHandler(TFC_DelCfgClick);
                                mnu.Image = ImageLib.GetInstanceImage("16_row_delete.png");
                                contextMenu.Items.Add(mnu);
                                // Separator
                                contextMenu.Items.Add(new ToolStripSeparator());
                                mnu = new ToolStripMenuItem();
                                mnu.Text = LangUtils.Manager["GrafPro.ViewVisuPM.MenuCheckProcessview"];
                                mnu.Tag = node;
                                mnu.Click += new EventHandler(TFC_CheckCfgClick);
                                mnu.Image = null;
                                contextMenu.Items.Add(mnu);

                            }
                            // Grafik-Konfiguration auf höchster Ebene
                            else if (tag.TagNode == VisuTag.tagNode.GFC_Config)
                            {
                                // A graphic configuration node shows a notice instead of a menu,
                                // so contextMenu stays null.
                                MessageBoxSa.Show("Function GFC not supported", LangUtils.Manager["GrafPro.FullTitle"],
                                        MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                            }

                            // The menu opens 2 pixels right of and below the click, converted to
                            // screen coordinates, and only when at least one item was added.
                            if (null != contextMenu)
                                contextMenu.Show(this.PointToScreen(new Point(e.X + 2, e.Y + 2)));
                            // Focus returns to the tree whenever the plant was found, even when no
                            // menu was shown.
                            this.Focus();
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Delete removes the selected configuration after confirmation, and F2 starts a label
        /// edit.
        /// </summary>
        private void TreeViewVisuPM_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Delete)
            {
                // Deleting is refused while online, as in the context menu.
                if (!Globals.OnlineBetrieb)
                {
                    // The root is built as a plain Node, and only configuration children are
                    // NodeKonfig, so pressing Delete on the root does nothing.
                    NodeKonfig node = SelectedNode as NodeKonfig;
                    // ist es eine relevant Node
                    if ((node != null) && (null != node.Tag) && (node.Tag is VisuTag))
                    {
                        VisuTag tag = (VisuTag)node.Tag;
                        Anlage projekt = Daten.GetProjekt(tag.NameAnlage);
                        if (null != projekt)
                        {
                            // The dialog title shows the stored configuration name rather than the
                            // displayed text, which BuildNameWithZuordnung may have extended.
                            string strNameNodeWithout = node.Text;
                            if (node.Tag is VisuTagKonfig)
                                strNameNodeWithout = ((VisuTagKonfig)node.Tag).Name;

                            if (MessageBoxEx.Show(LangUtils.Manager["TreeViewVisuPM.MsgBoxKonfigLoeschen"], LangUtils.Manager["GrafPro.FullTitle"] + " (" + strNameNodeWithout + ")", MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1) == DialogResult.Yes)
                            {
                                // Deleting is refused while the application form reports that a
                                // hierarchy node is being edited, and the method returns before
                                // anything is changed.
                                if (!((IAppFormFunc)Globals.AppForm).CanDeleteNodeVisuHierarchie((Hashtable)null))
                                {
                                    MessageBox.Show(LangUtils.Translate("GrafPro.FormVisuGrid.KnotenWirdEditiert"), LangUtils.Translate("GrafPro.FullTitle"),
                                                MessageBoxButtons.OK, MessageBoxIcon.Information);
                                    return;
                                }
                                // The enum entry is deleted before the node is removed and the
                                // project is stored, so the stored state no longer contains the
                                // configuration.
                                projekt.VISUAL_ENUM.DeleteItemEnum(tag.Guid);
                                node.Remove();
                                Daten.CurrentProjekt.store("TFC/GFC loeschen");

                                // den ersten Eintrag auswählen
                                Node tnRoot = Nodes[0];
                                // Selecting the root afterwards and raising its event lets
                                // listeners leave the deleted configuration. The root must exist,
                                // since the deleted node was its child.
                                tnRoot.Select();
                                RaiseSelectEvent(tnRoot, Control.ModifierKeys);

                            }
                        }
                    }
                }
            }
            // Evtl. kann hier der Label-Edit direkt aufgerufen werden
            else if (e.KeyCode == Keys.F2)
            {
                // Editing starts on any selected node. BeforeLabelEdit then cancels it unless the
                // node is a configuration.
                Node nodeSel = SelectedNode;
                if (null != nodeSel)
                {
                    nodeSel.BeginEdit();
                }
            }            
        }
        /// <summary>
        /// Only TF and GFC configuration nodes may be renamed. For those, undo and redo on the
        /// current project's dataset are locked for the whole edit, and SA_EndLabelEdit unlocks
        /// them again. Every other node gets e.Cancel set.
        /// </summary>
        private void TreeViewVisuPM_BeforeLabelEdit(TreeControl tc, LabelEditEventArgs e)
        {
            Node node = e.Node;
            // ist es eine relevant Node
            if ((node != null) && (null != node.Tag) && (node.Tag is VisuTag))
            {
                VisuTag tag = (VisuTag)node.Tag;
                // nur auf der Visualisierungs-Tab und Gerfaik-Konfigurations-Transaktion die Namensänderung zulassen
                if (tag.TagNode == VisuTag.tagNode.TF_Config)
                {
                    // The lock keeps undo and redo from rebuilding the tree while the edit box is
                    // open.
                    LockUndoRedo();
                    m_bLabelEdit = true;
                    return;
                }
                else if (tag.TagNode == VisuTag.tagNode.GFC_Config)
                {
                    LockUndoRedo();
                    m_bLabelEdit = true;
                    return;
                }
            }
            e.Cancel = true;
        }

        /// <summary>
        /// A null label, meaning the edit was aborted, changes nothing. An empty label is rejected
        /// with a warning. Any other label must pass the ZS_NAME character-set check and belong to
        /// an existing TF or GFC enum entry, or the edit is cancelled.
        /// </summary>
        private void TreeViewVisuPM_AfterLabelEdit(TreeControl tc, LabelEditEventArgs e)
        {
            if (null != e.Label)
            {
                if (e.Label.Length > 0)
                {
                    SaZeichensatz zsName = ZsUtils.Zeichensatz("ZS_NAME");
                    // Labels with characters outside the ZS_NAME set are cancelled without a
                    // message.
                    SaZeichensatz.CHECK chkName = zsName.Check(e.Label);
                    if (chkName == SaZeichensatz.CHECK.Valid)
                    {

                        // name abändern
                        VisuTag tag = (VisuTag)e.Node.Tag;
                        if (null != tag)
                        {
                            Anlage projekt = Daten.GetProjekt(tag.NameAnlage);
                            if (null != projekt)
                            {
                                CSaGPItemVisuObjektEnum itemEnum = projekt.VISUAL_ENUM.GetItemEnum(tag.Guid);
                                if (null != itemEnum)
                                {
                                    // Only configuration tags are renamed here, and any other tag
                                    // kind cancels the edit.
                                    if ((tag.TagNode == VisuTag.tagNode.GFC_Config) || (tag.TagNode == VisuTag.tagNode.TF_Config))
                                    {
                                        // Leading and trailing spaces are trimmed before the
                                        // comparison. An unchanged name stores nothing and leaves
                                        // Inserting as it was, so SA_EndLabelEdit still stores a
                                        // newly inserted configuration.
                                        string strNewName = e.Label.Trim();
                                        if (itemEnum.Name != strNewName)
                                        {
                                            itemEnum.Name = strNewName;
                                            // The tag is replaced by a new one, so the name held
                                            // in the tag matches the renamed enum entry. The
                                            // dialogs and BuildNodeName rely on that name.
                                            e.Node.Tag = new VisuTagKonfig(tag.TagNode, tag.NameAnlage, tag.Guid, strNewName);
                                            // The store happens before Inserting is cleared, so
                                            // SA_EndLabelEdit does not store the same change a
                                            // second time.
                                            Daten.CurrentProjekt.store("VISU_KONFIG__DataChanged");
                                            ((NodeKonfig)e.Node).Inserting = false;
                                        }
                                    }
                                    else
                                        e.Cancel = true;
                                }
                                else
                                    e.Cancel = true;
                            }
                            else
                                e.Cancel = true;
                        }
                        else
                            e.Cancel = true;
                    }
                    else
                        e.Cancel = true;
                }
                else
                {
                    // An empty label is refused, and the user is warned.
                    e.Cancel = true;
                    MessageBoxSa.Show(LangUtils.Manager["PlugInPM.ErrTxt3"], LangUtils.Manager["PlugInPM.MsgBoxEditKnotenLabel"], MessageBoxButtons.OK, MessageBoxIcon.Warning);
                }
            }
        }
        /// <summary>
        /// Nach dem Editieren muss das Undo/Redo-Lock wieder aufgehoben werden
        /// </summary>
        private void TreeViewVisuPM_SA_EndLabelEdit(TreeControl tc, LabelEditEventArgs e)
        {
            // Undo and redo are unlocked here, the counterpart of the lock set in BeforeLabelEdit.
            UnlockUndoRedo();

            m_bLabelEdit = false;
            // The remaining steps apply only to configuration nodes.
            if ((null != e.Node) && (e.Node is NodeKonfig))
            {
                // If Inserting is still true, the new node was accepted without a rename, for
                // example with its default name kept, so the project is stored now. Either way,
                // the flag is cleared.
                if (((NodeKonfig)e.Node).Inserting)
                    Daten.CurrentProjekt.store("VISU_KONFIG__DataChanged");
                ((NodeKonfig)e.Node).Inserting = false;
                // During the edit the text was cut to the plain name, so this rebuilds the full
                // display text from the enum entry.
                BuildNodeName(((NodeKonfig)e.Node));
                // The edited node is selected through the messenger, and focus moves to the
                // parent. SelectedNode is set only after that, so the focus change does not undo
                // the selection.
                RaiseSelectEvent(e.Node, Control.ModifierKeys);
                // set focus on our parent, this is the SplitterPanel of SplitterControl
                if (null != this.Parent)
                    this.Parent.Focus();
                // set value after focus is set
                this.SelectedNode = e.Node;
            }

            
        }
        #endregion Event

        #region ContextMenu
        /// <summary>
        /// 
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void TA_AddCfgClick(object sender, EventArgs e)
        {
            // Creates a new TF configuration under the clicked root node, adds its node, and opens
            // a label edit on it. The edit handlers then finish the insertion and store the
            // project.
            ToolStripMenuItem mnu = sender as ToolStripMenuItem;
            if ((null != mnu) && (null != mnu.Tag) && (mnu.Tag is Node))
            {
                Node node = (Node)mnu.Tag;
                if ((null != node) && (null != node.Tag) && (node.Tag is VisuTag))
                {
                    VisuTag tag = (VisuTag)node.Tag;
                    Anlage projekt = Daten.GetProjekt(tag.NameAnlage);
                    if (null != projekt)
                    {
                        // einen neuen Enum-Eintrag anlegen
                        CSaGPItemVisuObjektEnum itemEnum = projekt.VISUAL_ENUM.CreateNewItemEnum("TF");
                        // unterschiedliche Namen vergeben
                        ++m_iLastUsedNr;
                        // The counter is raised before use. For example, after the tree was built
                        // with "VKonf2" as the highest name, m_iLastUsedNr is 2, and the new name
                        // is "VKonf3".
                        itemEnum.Name = m_strDefaultName + m_iLastUsedNr.ToString();

                        // die BACnet ID am Anfang wird leider extern überschrieben, muss hier vergeben werden
                        IXRIRIO.GrafPro.BACnet.Ixririo_BACnetXmlAtt bacCfg = new IXRIRIO.GrafPro.BACnet.Ixririo_BACnetXmlAtt(itemEnum.Eigenschaften);
                        // The first configuration under a plant gets the value "FFFF" for
                        // AssocToStation, and every later one gets "0". The value is set right
                        // here because it is overwritten elsewhere later.
                        bacCfg.SetBACnetProp((node.Nodes.Count <= 0) ? "FFFF" : "0", "AssocToStation");
                        // The updated property string is written back into the new enum entry.
                        itemEnum.Eigenschaften = bacCfg.BuildPropertyString();

                        // einen neuen Knoten hinzufügen
                        NodeKonfig tnNew = new NodeKonfig();
                        // The new node shows only the plain name. Its tag refers to the enum entry
                        // by IdentGuid, which the edit handlers need in order to find it again.
                        tnNew.Text = itemEnum.Name;
                        tnNew.Image = ImageLib.GetInstanceImage("16_row.png");
                        tnNew.Tag = new VisuTagKonfig(VisuTag.tagNode.TF_Config, projekt.Name, itemEnum.IdentGuid, itemEnum.Name);                       

                        // The node must be attached before its parent can be expanded and the edit
                        // can start.
                        node.Nodes.Add(tnNew);
                        tnNew.Parent.ExpandAll();

                        // Set before BeginEdit so that SA_EndLabelEdit stores the project even
                        // when the user keeps the default name.
                        tnNew.Inserting = true;

                        // The rename goes through BeforeLabelEdit, AfterLabelEdit and
                        // SA_EndLabelEdit, which set the final name and store it.
                        tnNew.BeginEdit();
                    }
                }
            }
        }
        /// <summary>
        /// Kontextmenü auf Visu-Kenfigurationen
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void GA_AddCfgClick(object sender, EventArgs e)
        {

        }
        /// <summary>
        /// 
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void TFC_DelCfgClick(object sender, EventArgs e)
        {
            // Runs the same confirmation, edit-lock check, delete and reselect sequence as the
            // Delete key, but takes the node from the menu item's Tag and uses its own store
            // label.
            ToolStripMenuItem mnu = sender as ToolStripMenuItem;
            if ((null != mnu) && (null != mnu.Tag) && (mnu.Tag is Node))
            {
                Node node = (Node)mnu.Tag;
                if ((null != node) && (null != node.Tag) && (node.Tag is VisuTag))
                {
                    VisuTag tag = (VisuTag)node.Tag;
                    Anlage projekt = Daten.GetProjekt(tag.NameAnlage);
                    if (null != projekt)
                    {
                        string strNameNodeWithout = node.Text;
                        if (node.Tag is VisuTagKonfig)
                            strNameNodeWithout = ((VisuTagKonfig)node.Tag).Name;

                        if (MessageBoxEx.Show(LangUtils.Manager["TreeViewVisuPM.MsgBoxKonfigLoeschen"], LangUtils.Manager["GrafPro.FullTitle"] + " (" + strNameNodeWithout + ")", MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1) == DialogResult.Yes)
                        {
                            // Deleting is refused while another view reports that a hierarchy node
                            // is being edited, as in the delete key handler.
                            if (!((IAppFormFunc)Globals.AppForm).CanDeleteNodeVisuHierarchie((Hashtable)null))
                            {
                                MessageBox.Show(LangUtils.Translate("GrafPro.FormVisuGrid.KnotenWirdEditiert"), LangUtils.Translate("GrafPro.FullTitle"),
                                            MessageBoxButtons.OK, MessageBoxIcon.Information);
                                return;
                            }

                            // The enum entry is deleted first, then the node is removed, then the
                            // project is stored.
                            projekt.VISUAL_ENUM.DeleteItemEnum(tag.Guid);
                            node.Remove();
                            Daten.CurrentProjekt.store("TFC loeschen");

                            // den ersten Eintrag auswählen
                            Node tnRoot = Nodes[0];
                            // The first root is reselected, so listeners do not keep showing the
                            // deleted configuration.
                            tnRoot.Select();
                            RaiseSelectEvent(tnRoot, Control.ModifierKeys);
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Kontextmenüaufruf
        /// DatenBlaetterCheckAll
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void TFC_CheckCfgClick(object sender, EventArgs e)
        {
            // Runs the structure check for every configuration of the plant, then reports and
            // optionally removes the unused data sheets and graphics of the clicked configuration.
            ToolStripMenuItem mnu = sender as ToolStripMenuItem;
            if ((null != mnu) && (null != mnu.Tag) && (mnu.Tag is Node))
            {
                Node node = (Node)mnu.Tag;
                if ((null != node) && (null != node.Tag) && (node.Tag is VisuTag))
                {
                    VisuTag tag = (VisuTag)node.Tag;
                    Anlage projekt = Daten.GetProjekt(tag.NameAnlage);
                    if (null != projekt)
                    {
                        if (node.Tag is VisuTagKonfig)
                        {
                            string strNameKonfig = ((VisuTagKonfig)node.Tag).Name;
                            // The check always covers the whole plant, because the final graphic
                            // references are shared by all configurations.
                            Dictionary<string, TreeViewVisuPMHierarchie.ResultStructureTestProzessView> tabResult = CheckStructureProzessview(tag.NameAnlage);
                            // With no result for the clicked configuration, neither the error
                            // dialog nor the Ok message is shown.
                            if (tabResult.ContainsKey(tag.Guid))
                            {
                                // das Ergebnis der angeklickten Konfiguration
                                KeyValuePair<string, TreeViewVisuPMHierarchie.ResultStructureTestProzessView> itemResultConfig =
                                    tabResult.First(x => x.Key == tag.Guid);
                                // Graphic ids and data sheets that the result for this
                                // configuration lists as unused.
                                List<uint> itemGUID = itemResultConfig.Value.TabUnusedGraphic;
                                Dictionary<string, CSaGPItemVisuObjektData> itemDatenblaetter = itemResultConfig.Value.TabUnused;

                                // If either list has entries, a report with a yes/no choice is
                                // shown. If both are empty, the Ok message is shown instead.
                                if ((itemGUID.Count > 0) || (itemDatenblaetter.Count > 0))
                                {
                                    StringBuilder info = BuildInfoText(projekt, strNameKonfig, itemResultConfig);
                                    StringBuilder text = new StringBuilder();
                                    text.AppendLine(LangUtils.Manager["GrafPro.ViewVisuPM.CheckCfg_Err"]);
                                    text.AppendLine();
                                    // The summary line depends on which lists have entries. For
                                    // example, 3 unused sheets and no graphics select the
                                    // leaf-item text with "3".
                                    if ((itemDatenblaetter.Count > 0) && (itemGUID.Count == 0))
                                        text.AppendLine(LangUtils.TranslateMsgBoxText("GrafPro.ViewVisuPM.CheckCfg_Err_LeafItem", itemDatenblaetter.Count.ToString()));
                                    else if ((itemDatenblaetter.Count == 0) && (itemGUID.Count > 0))
                                        text.AppendLine(LangUtils.TranslateMsgBoxText("GrafPro.ViewVisuPM.CheckCfg_Err_GraphicItem", itemGUID.Count.ToString()));
                                    else if ((itemDatenblaetter.Count > 0) && (itemGUID.Count > 0))
                                        text.AppendLine(LangUtils.TranslateMsgBoxText("GrafPro.ViewVisuPM.CheckCfg_Err_GraphicAndLeafItem", itemGUID.Count.ToString(), itemDatenblaetter.Count.ToString()));
                                    text.AppendLine();
                                    text.AppendLine(LangUtils.Manager["GrafPro.ViewVisuPM.CheckCfg_Err_WhatToDo"]);

                                    // The dialog's own button returns "$VEC_BtnYes". A second
                                    // button, "$VEC_BtnNo", is added, and the detail text from
                                    // BuildInfoText fills a 600 by 500 area.
                                    CtrlDlgInfoAndResponse wndInfo = new CtrlDlgInfoAndResponse(LangUtils.Manager["GrafPro.FullTitle"], text.ToString(), "$VEC_BtnYes");
                                    wndInfo.TextInfo = info.ToString();
                                    wndInfo.ExtSize = new CtrlDlgInfoAndResponse.DefinitionSize() { Width = 600, Height = 500 };
                                    wndInfo.ExtButton = new CtrlDlgInfoAndResponse.DefinitionButtons() { Btn2 = "$VEC_BtnNo" };
                                    // The dialog returns a nullable bool, so only an explicit true
                                    // result leads on to the response check.
                                    bool? bRet = wndInfo.ShowDialog();
                                    if ((bRet.HasValue) && (bRet.HasValue) && (bRet.Value))
                                    {
                                        // Only the yes response deletes anything.
                                        if (wndInfo.DialogResponse == "$VEC_BtnYes")
                                        {
                                            // Counts the sheets that DeleteItemData reports as
                                            // deleted, plus one for each graphic that
                                            // DeleteItemGrafik reports as deleted. The project is
                                            // stored only if this total is above 0.
                                            int iCntDel = 0;
                                            if (itemDatenblaetter.Count > 0)
                                            {
                                                // The Hashtable serves as a key set of
                                                // DatenBlattGuid values with null values.
                                                // Hashtable.Add throws if two unused entries carry
                                                // the same DatenBlattGuid.
                                                Hashtable table = new Hashtable();
                                                foreach (KeyValuePair<string, CSaGPItemVisuObjektData> data in itemDatenblaetter)
                                                    table.Add(data.Value.DatenBlattGuid, null);
                                                iCntDel += projekt.VISUAL_ENUM.DeleteItemData(itemResultConfig.Key, table);
                                            }
                                            if (itemGUID.Count > 0)
                                            {
                                                foreach (uint item in itemGUID)
                                                    iCntDel += (projekt.VISUAL_ENUM.DeleteItemGrafik(item)) ? 1 : 0;
                                            }
                                            if (iCntDel > 0)
                                            {
                                                // One store covers both kinds of deletion.
                                                Daten.CurrentProjekt.store("TFC reparieren");
                                            }
                                        }
                                    }
                                }
                                else
                                {
                                    // Shown when the configuration has neither unused sheets nor
                                    // unused graphics.
                                    MessageBox.Show(LangUtils.Manager["GrafPro.ViewVisuPM.CheckCfg_Ok"], LangUtils.Manager["GrafPro.FullTitle"]);
                                }
                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Kontextmenü auf Grafik-Konfigurationen
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void GFC_DelCfgClick(object sender, EventArgs e)
        {

        }
        /// <summary>
        /// Builds the detail text: a title with the configuration name, then a section of unused
        /// data sheets and a section of unused graphics. Each section has an underlined header and
        /// entries numbered from 1.
        /// </summary>
        private StringBuilder BuildInfoText(Anlage objAnl, string strProzessViewKonfiguration, 
            KeyValuePair<string, TreeViewVisuPMHierarchie.ResultStructureTestProzessView> kvp)
        {
            List<uint>lstUnusedGraphic = kvp.Value.TabUnusedGraphic;
            Dictionary<string, CSaGPItemVisuObjektData>tabDatenblatt = kvp.Value.TabUnused;
            StringBuilder text = new StringBuilder();
            text.AppendLine(LangUtils.TranslateMsgBoxText("GrafPro.ViewVisuPM.CheckCfg_ErrText_Title", strProzessViewKonfiguration));
            text.AppendLine();

            // The data-sheet section is written only when there are unused sheets.
            if (tabDatenblatt.Count > 0)
            {
                text.Append(MakeUnderlineString(LangUtils.Manager["GrafPro.ViewVisuPM.CheckCfg_Err_LeafItem_Text"], '-'));
                text.AppendLine();
                int idx = 1;
                foreach(KeyValuePair<string, CSaGPItemVisuObjektData> item in tabDatenblatt)
                {
                    text.Append(idx.ToString() + ". ");
                    // Sheets with an empty VisuCfg use the group-plan wording, and all others use
                    // the plan wording.
                    if (string.IsNullOrEmpty(item.Value.VisuCfg))
                        text.AppendLine(LangUtils.TranslateMsgBoxText("GrafPro.ViewVisuPM.CheckCfg_ErrText_GroupPlan", item.Value.Name));
                    else
                        text.AppendLine(LangUtils.TranslateMsgBoxText("GrafPro.ViewVisuPM.CheckCfg_ErrText_Plan", item.Value.Name));
                    idx++;    
                }
            }
            if (lstUnusedGraphic.Count > 0)
            {
                // A blank line separates the two sections only when both are present.
                if (tabDatenblatt.Count > 0)
                    text.AppendLine();
                text.Append(MakeUnderlineString(LangUtils.Manager["GrafPro.ViewVisuPM.CheckCfg_Err_GraphicItem_Text"], '-'));
                text.AppendLine();
                int idx = 1;
                foreach (uint itemID in lstUnusedGraphic)
                {
                    // Starts as null so that the hex fallback below is used when the lookup
                    // throws.
                    KeyValuePair<uint, CSaGPItemVisuObjektGrafik>? itemGraphic = null;
                    // falls die GUI nicht überstimmt ds es schief geht, notverbandslösung
                    try
                    {
                        // Looks up the graphic with this id in the full graphic list of the
                        // result, to show its name.
                        itemGraphic = kvp.Value.ListGraphicAll.Find(x => x.Key == itemID);
                    }
                    catch(Exception)
                    {
                        itemGraphic = null;
                    }

                    // Without a found entry, the id is printed as 0x plus eight hex digits. For
                    // example, id 255 prints 0x000000FF.
                    text.AppendLine(idx.ToString() + ". " + LangUtils.TranslateMsgBoxText("GrafPro.ViewVisuPM.CheckCfg_ErrText_Graphic", (itemGraphic != null) ? itemGraphic.Value.Value.Name : "0x" + itemID.ToString("X8")));
                    idx++;
                }
            }
            return text;
        }
        #endregion

        #region privat/internal Member
        /// <summary>
        /// Upper-case configuration name prefix, set once in the constructor and read by
        /// CalcLastUsedNr.
        /// </summary>
        private string m_strSearchPart;
        /// <summary>
        /// Aufdatierung im Falle eines Sprachwechsels
        /// </summary>
        /// <param name="bSuspend"></param>
        public void UpdateLanguageTreeControl(bool bSuspend)
        {
            // Layout is suspended only when asked, and the finally block resumes it with
            // base.ResumeLayout(false), so no layout pass is forced.
            if (bSuspend)
                this.SuspendLayout();
            try
            {
            }
            finally
            {
                if (bSuspend)
                    base.ResumeLayout(false);
            }
        }


        /// <summary>
        /// 
        /// </summary>
        /// <param name="strName"></param>
        private void CalcLastUsedNr(string strName)
        {
            // Keeps m_iLastUsedNr at the highest number found after the base name, comparing
            // without regard to case. For example, "vkonf12" raises it to 12, while "VKonf" alone
            // or "VKonfA" leaves it unchanged. The counter only grows, and rebuilding the tree
            // does not lower it.
            if (strName.ToUpper().StartsWith(m_strSearchPart))
            {
                // A name equal to the prefix has no number part and is skipped.
                if ( strName.Length > m_strSearchPart.Length )
                {
                    string strNr = strName.Substring(m_strSearchPart.Length);
                    int iNr;
                    // Only a remainder that parses as an int counts. A larger number replaces the
                    // current maximum.
                    if (int.TryParse(strNr, out iNr))
                    {
                        if (iNr > m_iLastUsedNr)
                            m_iLastUsedNr = iNr;
                    }
                }
            }
        }

        /// <summary>
        /// aus der Node den Event 107/108 raisen
        /// </summary>
        /// <param name="tn"></param>
        private void RaiseSelectEvent(Node tn, Keys kPressed)
        {
            // Root nodes raise TFKonfigSelected, and TF or GFC nodes raise VisuPlanSelected. Both
            // are sent synchronously as an Internal_ProcessViewCommand, and the registry GUIDs are
            // updated only after the notification returns. Nodes without a VisuTag, or whose plant
            // is not loaded, raise nothing.
            if ((null != tn) && (null != tn.Tag) && (tn.Tag is VisuTag))
            {
                VisuTag itemTag = (VisuTag)tn.Tag;
                Anlage itemAnl = Daten.GetProjekt(itemTag.NameAnlage);
                if (null != itemAnl)
                {
                    // The root tag carries an empty GUID, so selecting the root clears
                    // GUID_Konfig. The messenger handler then falls back to the root node.
                    if (itemTag.TagNode == VisuTag.tagNode.rootAnlagNode)
                    {
                        SaVisualCfgHint hint = new SaVisualCfgHint(EventHint.TFKonfigSelected, 0, itemTag, kPressed);
                        Globals.GrafProMessenger.RaiseSyncNotify(this, new SaPlugInEventArgs(EventHint.Internal_ProcessViewCommand, "TreeViewVisuPM", 0, hint));

                        IXRIRIO.GrafPro.Registry.Daten.GProPropVisu.GUID_Konfig = itemTag.Guid;
                        // The data-sheet GUID is cleared, since a root selection refers to no
                        // sheet.
                        IXRIRIO.GrafPro.Registry.Daten.GProPropVisu.GUID_Datenblatt = "";
                    }
                    else if ((itemTag.TagNode == VisuTag.tagNode.TF_Config) || (itemTag.TagNode == VisuTag.tagNode.GFC_Config))
                    {
                        // Configuration selections carry the node's own tag in the hint, together
                        // with the pressed modifier keys.
                        SaVisualCfgHint hint = new SaVisualCfgHint(EventHint.VisuPlanSelected, 0, itemTag, kPressed);
                        Globals.GrafProMessenger.RaiseSyncNotify(this, new SaPlugInEventArgs(EventHint.Internal_ProcessViewCommand, "TreeViewVisuPM", 0, hint));
                        // vom Überordneten Item
                        IXRIRIO.GrafPro.Registry.Daten.GProPropVisu.GUID_Konfig = itemTag.Guid;
                        // Any previously selected data sheet is cleared, so only the configuration
                        // GUID remains.
                        IXRIRIO.GrafPro.Registry.Daten.GProPropVisu.GUID_Datenblatt = "";
                    }
                }
            }
        }

        #endregion 

        #region Navigation
        /// <summary>
        /// 
        /// </summary>
        /// <param name="tnStart"></param>
        /// <param name="strNameAnlage"></param>
        /// <param name="oID"></param>
        /// <returns></returns>
        private Node FindNodeInAnlageWithId(Node tnStart, string strNameAnlage, VisuID oID)
        {
            // Depth-first search in pre-order. A node matches when both the plant name and the
            // VisuID in its TagVisuTN tag agree, and the first match found ends the search.
            if (null != tnStart)
            {
                TagVisuTN tag = TagVisuTN.GetTag(tnStart);
                // passt die ID
                if ((tag.NameAnlage == strNameAnlage) && (tag.ID.Equals(oID)))
                    return tnStart;
                foreach (Node tnChild in tnStart.Nodes)
                {
                    Node tnFind = FindNodeInAnlageWithId(tnChild, strNameAnlage, oID);
                    if (null != tnFind)
                        return tnFind;
                }
            }
            return null;
        }
        /// <summary>
        /// Searches each root subtree in order and returns the first match, or null if no node
        /// matches.
        /// </summary>
        private Node FindNodeInAnlageWithId(string strNameAnlage, VisuID oID)
        {
            foreach (Node tnRoot in Nodes)
            {
                Node tnFound = FindNodeInAnlageWithId(tnRoot, strNameAnlage, oID);
                if (null != tnFound)
                    return tnFound;
            }
            return null;
        }
        #endregion Navigation


        /// <summary>
        /// liefert die Anlage des Root-Knotens
        /// </summary>
        /// <returns></returns>
        protected Anlage GetAnlageFromRootNode()
        {
            // die erste Anlage des TreeViews abfragen
            Anlage itemAnlage = null;
            // Takes the plant from the first root node's tag.
            Node node = Nodes[0];
            if (null != node)
                itemAnlage = Daten.GetProjekt(TagVisuTN.GetTag(node).NameAnlage);
            return itemAnlage;
        }

        #region Tree-View
        /// <summary>
        /// 
        /// </summary>
        /// <param name="itemAnlage"></param>
        private void CreateProzessTreeFromAnlage(NodeCollection nodeColl, Anlage itemAnlage)
        {
            // Builds one root node for the plant, and under it one node for each TF entry when bit
            // 0x01 of VisualCfgTyp is set and for each GF entry when bit 0x02 is set. Null entries
            // and other types are skipped. For example, with VisualCfgTyp 3 both kinds appear.
            List<CSaGPItemVisuObjektEnum> tabProzeßListe = itemAnlage.VISUAL_ENUM.GetListVisuObjects();
            Node tnParent = new Node(itemAnlage.Name);
            tnParent.Image = ImageLib.GetInstanceImage("24_data");
            // The root tag has an empty GUID and name, which RaiseSelectEvent writes to the
            // registry when the root is selected.
            tnParent.Tag = new VisuTagKonfig(VisuTag.tagNode.rootAnlagNode,itemAnlage.Name,"","");

            foreach (CSaGPItemVisuObjektEnum itemVisuObjekt in tabProzeßListe)
            {
                if (null!=itemVisuObjekt)
                {
                    if (itemVisuObjekt.Typ == "TF")
                    {
                        if ((IXRIRIO.GrafPro.Registry.Daten.VisualCfgTyp & 0x01) != 0)
                        {
                            // Every loaded configuration name feeds the running number, so new
                            // configurations do not reuse an existing number.
                            CalcLastUsedNr(itemVisuObjekt.Name);
                            NodeKonfig tnKonfig = new NodeKonfig( itemVisuObjekt.BuildNameWithZuordnung() );
                            tnKonfig.Image = ImageLib.GetInstanceImage("16_row.png");
                            // The text includes the assignment part, while the tag keeps the plain
                            // name used in dialogs and rename checks.
                            tnKonfig.Tag = new VisuTagKonfig(VisuTag.tagNode.TF_Config, itemAnlage.Name, itemVisuObjekt.IdentGuid, itemVisuObjekt.Name);
                            tnParent.Nodes.Add(tnKonfig);
                        }
                    }
                    else if (itemVisuObjekt.Typ == "GF")
                    {
                        if ((IXRIRIO.GrafPro.Registry.Daten.VisualCfgTyp & 0x02) != 0)
                        {
                            // GF entries feed the same running number as TF entries.
                            CalcLastUsedNr(itemVisuObjekt.Name);
                            NodeKonfig tnKonfig = new NodeKonfig(itemVisuObjekt.BuildNameWithZuordnung());
                            tnKonfig.Image = ImageLib.GetInstanceImage("16_layout_center.png");
                            tnKonfig.Tag = new VisuTagKonfig(VisuTag.tagNode.GFC_Config, itemAnlage.Name, itemVisuObjekt.IdentGuid, itemVisuObjekt.Name);
                            tnParent.Nodes.Add(tnKonfig);
                        }
                    }
                }

            }
            // The subtree is expanded before it is attached to the collection.
            tnParent.ExpandAll();
            nodeColl.Add(tnParent);
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="itemAnlage"></param>
        private bool AddAnlageToProzessTree(Anlage itemAnlage)
        {
            // Clears all nodes and builds the given plant, inside a suspended layout. It always
            // returns true.
            SuspendLayout();
            try
            {

                Nodes.Clear();
                CreateProzessTreeFromAnlage(Nodes, itemAnlage);
                Invalidate();
            }
            finally
            {
                ResumeLayout();
            }
            return true;
        }


        /// <summary>
        /// Rebuilds the tree from a plant looked up by name, used after checkpoint restore and
        /// undo.
        /// </summary>
        private void RestoreDataInTree(string strAnlagenName)
        {
            SuspendLayout();
            try
            {
                Anlage itemAnlage = Daten.GetProjekt(strAnlagenName);
                // A missing plant is handed to Func.CHECK with code 10000 and the plant name,
                // before anything is cleared.
                IXRIRIO.E33_Utils.Exception.Func.CHECK(itemAnlage == null, 10000u, strAnlagenName);

                Nodes.Clear();
                CreateProzessTreeFromAnlage(Nodes, itemAnlage);
                Invalidate();
            }
            finally
            {
                ResumeLayout();
            }
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="strGUID"></param>
        /// <returns></returns>
        protected Node FindNodeFromGUID(string strGUID, NodeCollection listNode)
        {
            // Pre-order search. A node whose VisuTag GUID matches is returned without searching
            // its children, and the first match wins.
            foreach (Node tn in listNode)
            {
                if ((null != tn) && (null != tn.Tag) && (tn.Tag is IXRIRIO.GrafPro.Bibliothek.VisuTag) && ((IXRIRIO.GrafPro.Bibliothek.VisuTag)tn.Tag).Guid == strGUID)
                {
                    return tn;
                }
                else
                {
                    // A node without a matching tag still has its children searched.
                    Node tnFound = FindNodeFromGUID(strGUID, tn.Nodes);
                    if (null != tnFound)
                        return tnFound;
                }
            }
            return null;
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="tn"></param>
        protected void BuildNodeName(NodeKonfig tn)
        {
            // Sets the node text to the enum entry's name with its assignment. Nodes without a
            // VisuTagKonfig tag, or whose entry is not found by GUID, keep their text.
            if ((null != tn) && (null != tn.Tag) && (tn.Tag is VisuTagKonfig))
            {
                VisuTagKonfig tag = (VisuTagKonfig)tn.Tag;
                Anlage itemAnl = Daten.GetProjekt(tag.NameAnlage);
                CSaGPItemVisuObjektEnum itemEnum = itemAnl.VISUAL_ENUM[tag.Guid];
                if (null != itemEnum)
                    tn.Text = itemEnum.BuildNameWithZuordnung();
            }
        }
        #endregion

        /// <summary>
        /// 
        /// </summary>
        /// <param name="textBox"></param>
        protected override void OnLabelControlCreated(TextBox textBox)
        {
            // sicherstellen, dass am rechten Ende nur der eigentliche Zahlenstatus wieder erscheint
            int iStart = textBox.Text.LastIndexOfAny(new char[] { '[' });
            // Cuts the text from the last '[' onward, so the edit box holds only the plain name.
            // For example, "VKonf3 [2]" becomes "VKonf3". A '[' at position 0 is left alone
            // because iStart must be greater than 0.
            if (iStart > 0)
                textBox.Text = textBox.Text.Substring(0, iStart).Trim();
            base.OnLabelControlCreated(textBox);
        }

        /// <summary>
        /// build a string with a standard underscore and the text
        /// </summary>
        /// <param name="strText"></param>
        /// <param name="cUnderline"></param>
        /// <returns></returns>
        string MakeUnderlineString(string strText, char cUnderline = '-')
        {
            // Returns the text on one line and a line of cUnderline of the same length below it.
            // For example, "Graphics" gets eight dashes. An empty text still gets a single
            // underline character, because PadRight never shortens the string.
            StringBuilder str = new StringBuilder();
            str.AppendLine(strText);
            str.AppendLine(cUnderline.ToString().PadRight(strText.Length, cUnderline));

            return str.ToString();
        }



        /// <summary>
        /// 
        /// </summary>
        /// <param name="resultTest"></param>
        /// <param name="subHierarchie"></param>
        private void CheckStructureSubHierarchie(TreeViewVisuPMHierarchie.ResultStructureTestProzessView resultTest, ArrayList subHierarchie)
        {
            // Walks a deserialized hierarchy. Node items whose data sheet exists in TabAll are
            // marked as referenced, and the walk descends into their subtree. Leaf items are
            // marked as well. If a leaf sheet is not itself a graphic, its stored grid is read,
            // and entries whose ID kind is T_PIC are added to the referenced graphics.
            foreach (TreeViewVisuPMHierarchie.ItemVisuHierarchie item in subHierarchie)
            {
                if (item != null)
                {
                    // Node items have sub-hierarchies, and all other items are treated as leaves.
                    if (item is TreeViewVisuPMHierarchie.ItemNodeVisuHierarchie)
                    {
                        // Referenz finden
                        CSaGPItemVisuObjektData itemRef = resultTest.TabAll.ContainsKey(item.DatenBlattGUID) ? resultTest.TabAll[item.DatenBlattGUID] : null;
                        // A node item whose sheet is not in TabAll is skipped together with its
                        // whole subtree.
                        if (null != itemRef)
                        {
                            // gefunden
                            resultTest.AddGuidToReferenced(itemRef);

                            // rekursiv auf die Referenz zugreifen
                            CheckStructureSubHierarchie(resultTest, ((TreeViewVisuPMHierarchie.ItemNodeVisuHierarchie)item).SubHierarchie);
                        }

                    }
                    else
                    {
                        // Wird eine Grafik dargestellt?
                        CSaGPItemVisuObjektData itemRef = resultTest.TabAll.ContainsKey(item.DatenBlattGUID) ? resultTest.TabAll[item.DatenBlattGUID] : null;
                        if (null != itemRef)
                        {
                            // Sheets that are graphics themselves are added to the graphic list
                            // later by CheckStructureGraphics. Here only the graphics placed
                            // inside a sheet's grid are collected.
                            if (itemRef.IsGrafik == false)
                            {
                                // ist eine Grafik erforderlich, falls vorhanden, dann suchen wir diese Grafiken raus
                                List<object>   refList = (itemRef != null) ? FormVisuGrafik.DeserializeVisuData(itemRef.VisuCfgValue) : null;
                                if (null != refList)
                                {
                                    foreach (object objListe in refList)
                                    {
                                        ItemDpVisuGrid itemGridRef = ItemDpVisuGrid.ConvertTo(objListe, typeof(ItemDpVisuGrid)) as ItemDpVisuGrid;
                                        // Only grid entries whose ID kind is T_PIC count as
                                        // graphic references. Other grid entries are ignored.
                                        if ((null != itemGridRef) && (IdMgr.GetKennerFromID(itemGridRef.ID) == IDKenner.T_PIC))
                                        {
                                            // Created on first use. CheckStructureGraphics also
                                            // creates it if no leaf added anything.
                                            if (null == resultTest.ListGraphicReferenced)
                                                resultTest.ListGraphicReferenced = new List<KeyValuePair<uint, object>>();
                                            resultTest.ListGraphicReferenced.Add(new KeyValuePair<uint, object>(itemGridRef.ID, itemGridRef));
                                        }
                                    }
                                }
                            }

                            // Graphic and non-graphic leaf sheets are both marked as referenced.
                            resultTest.AddGuidToReferenced(itemRef);
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Prüft, ob alle Grafiken bzw. Datenblätter für die Prozessview in der Prozessview referenziert sind.
        /// Ohne aktuelle Prozessview bzw. einer "Stub-only" Prozessview werden alle Einträge im Enum<CSaGPItemVisuObjektEnum>
        /// nicht mehr referenzierter Datenblätter <CSaGPItemVisuObjektData> und Grafiken <List< <uint, CSaGPItemVisuObjektGrafik>>
        /// angezeigt, die mit GetListDatenBlaetter bzw. GetListVisuObjektGrafik gefunden werden.
        /// Kurs: 
        /// #1 Wird das Datenblatt im Objekt referenziert, dann noch Rekursion auf die Unter-Hierarcie abfragen
        /// #2 Für jedes Datenblatt muss geprüft weden, ob ein Grafik-Eintrag vorhanden ist, auch diese dann aus der Liste entnehmen
        /// #3 Nach der Prüfung der unbenutzten Datenblätter, werden alle unbenutzten Grafiken dem Benutzer vorgeschlagen, da diese mal verwendet aber nicht
        ///    genutzt und somit verwäßt sind. Speicherplatz-, Zeit- und Testverschwendung
        /// </summary>
        /// <returns></returns>
        protected Dictionary<string, TreeViewVisuPMHierarchie.ResultStructureTestProzessView> CheckStructureProzessview(string strNameAnlage)
        {
            // Result per configuration, keyed by IdentGuid. Each result holds all data sheets of
            // the configuration, the sheets reached from its hierarchy and shortcuts, and the
            // graphics those sheets reference.
            Dictionary<string, TreeViewVisuPMHierarchie.ResultStructureTestProzessView> tab = new Dictionary<string,
                TreeViewVisuPMHierarchie.ResultStructureTestProzessView>();

            // The plant is looked up by the name passed by the caller.
            Anlage itemAnlage = Daten.GetProjekt(strNameAnlage);
            List<KeyValuePair<uint, CSaGPItemVisuObjektGrafik>> lstGraphicAll = itemAnlage.VISUAL_ENUM.GetListVisuObjektGrafik(false);
            List<CSaGPItemVisuObjektEnum> lstEnum = itemAnlage.VISUAL_ENUM.GetListVisuObjects();

            // für alle Konfigurationen durchführen
            foreach (CSaGPItemVisuObjektEnum itemEnum in lstEnum)
            {
                // muss nicht sein, ist die Konfiguration schon ungültig
                if ((null == itemEnum) || (string.IsNullOrEmpty(itemEnum.Typ)) || (string.IsNullOrEmpty(itemEnum.IdentGuid)))
                    continue;

                // A duplicate IdentGuid reuses the existing result, and its tables are then
                // overwritten by the later entry.
                if (!tab.ContainsKey(itemEnum.IdentGuid))
                    tab.Add(itemEnum.IdentGuid, new TreeViewVisuPMHierarchie.ResultStructureTestProzessView());

                // Distinct removes repeated sheet objects. ToDictionary still throws if two
                // remaining entries share a DatenBlattGuid.
                tab[itemEnum.IdentGuid].TabAll = itemAnlage.VISUAL_ENUM.GetListDatenBlaetter(itemEnum.IdentGuid).Distinct().ToDictionary(i => i.DatenBlattGuid, i => i);
                // Every result gets the full list of plant graphics, which BuildInfoText uses to
                // print graphic names.
                tab[itemEnum.IdentGuid].ListGraphicAll = itemAnlage.VISUAL_ENUM.GetListVisuObjektGrafik(false);
                // Starts empty. The shortcut loop, CheckStructureSubHierarchie and
                // CheckStructureGraphics then fill it.
                tab[itemEnum.IdentGuid].TabReferenced = new Dictionary<string, CSaGPItemVisuObjektData>();

                // Wichtige Standrdobjekte immer vorübergehend refenrenziert setzen, auch etwaige Standardobjekte die deaktiviert sind
                List<string> lstGuidShortCuts = IXRIRIO.GrafPro.Bibliothek.CSaGProVisuObjekteEnum.ListItemShortcuts.Select(x => x.DatenblattGuid).ToList();
                // zusätzlich brauchen wir das Grafik-Datenblatt
                lstGuidShortCuts.Add("4E7D691A-DA56-465A-A2F9-16705E615ABC");
                // und die Grafik-Link-Auswahlliste
                lstGuidShortCuts.Add("DBF3B77F-D0B1-41ED-B576-941584FD984D");
                // Shortcut sheets and the two fixed sheets are marked as referenced only if they
                // belong to this configuration, so they are never reported as unused.
                foreach (string item in lstGuidShortCuts)
                {
                    if (tab[itemEnum.IdentGuid].TabAll.ContainsKey(item))
                        tab[itemEnum.IdentGuid].AddGuidToReferenced(tab[itemEnum.IdentGuid].TabAll[item]);
                }

                // The stored hierarchy text of the configuration is turned into the item list that
                // the recursive check walks.
                ArrayList arrListe = TreeViewVisuPMHierarchie.DeserializeVisuHierarchie(itemEnum.Hierachie);

                // den Prüfprozess rekursiv starten
                CheckStructureSubHierarchie(tab[itemEnum.IdentGuid], arrListe);

                // den Prüfprozess für hinterlegte Hintergrundgraphiken starten
                CheckStructureGraphics(tab[itemEnum.IdentGuid]);
            }

            // Grafiken gehören der Anlage: was eine Konfiguration referenziert, ist für alle referenziert
            List<KeyValuePair<uint, object>> lstGraphicReferenced = tab.Values.SelectMany(x => x.ListGraphicReferenced).ToList();
            // Each result is given the same combined list of referenced graphics. For example, if
            // configuration A references graphic 5 and B references graphic 7, both results hold 5
            // and 7, so a graphic used by any configuration is never reported as unused.
            // SelectMany relies on CheckStructureGraphics having created every list.
            foreach (TreeViewVisuPMHierarchie.ResultStructureTestProzessView result in tab.Values)
                result.ListGraphicReferenced = lstGraphicReferenced;

            // The result always has one entry for each valid configuration of the plant.
            return tab;
        }



        /// <summary>
        /// Prüft, ob alle Grafikren für die Datenblätter referenziert sind
        /// </summary>
        /// <returns></returns>
        private void CheckStructureGraphics(TreeViewVisuPMHierarchie.ResultStructureTestProzessView resultTest)
        {
            // Adds to the referenced graphics the IdGrafik of every referenced sheet that is a
            // graphic, and every grid entry of the two fixed sheets. Unlike the hierarchy walk, it
            // does not filter those grid entries by ID kind.
            if (null == resultTest.ListGraphicReferenced)
                resultTest.ListGraphicReferenced = new List<KeyValuePair<uint, object>>();

            // Durchlauf für alle Datenblätter im Datenblattpool, dann alle vorhanden Grafiken heraussuchen
            // und Referenz zu den Grafiken aufbauen
            foreach (KeyValuePair<string, CSaGPItemVisuObjektData> item in resultTest.TabReferenced.Select(x => x).Where(x => x.Value.IsGrafik))
                resultTest.ListGraphicReferenced.Add(new KeyValuePair<uint, object>(item.Value.IdGrafik, (object)item.Value));

            // die Standard-Kopfzeile möglicher weise auch vorhanden aufspüren
            CSaGPItemVisuObjektData itemF = null;
            // The fixed sheet is read only when it belongs to this configuration.
            if (resultTest.TabAll.ContainsKey("DBF3B77F-D0B1-41ED-B576-941584FD984D"))
            {
                itemF = resultTest.TabAll["DBF3B77F-D0B1-41ED-B576-941584FD984D"];
                List<object>refList = (itemF != null) ? FormVisuGrafik.DeserializeVisuData(itemF.VisuCfgValue) : null;
                if (null != refList)
                {
                    foreach (object objListe in refList)
                    {
                        ItemDpVisuGrid itemGrid = ItemDpVisuGrid.ConvertTo(objListe, typeof(ItemDpVisuGrid)) as ItemDpVisuGrid;
                        if (null != itemGrid)
                            resultTest.ListGraphicReferenced.Add(new KeyValuePair<uint, object>(itemGrid.ID, (object)itemGrid));
                    }
                }
            }

            // auch auf die Hintergrundtabelle abgefragt werden muss
            itemF = null;
            // The second fixed sheet is handled in the same way, so every grid entry in it is kept
            // as referenced.
            if (resultTest.TabAll.ContainsKey("4E7D691A-DA56-465A-A2F9-16705E615ABC"))
            {
                itemF = resultTest.TabAll["4E7D691A-DA56-465A-A2F9-16705E615ABC"];
                List<object> refList = (itemF != null) ? FormVisuGrafik.DeserializeVisuData(itemF.VisuCfgValue) : null;
                if (null != refList)
                {
                    foreach (object objListe in refList)
                    {
                        ItemDpVisuGrid itemGrid = ItemDpVisuGrid.ConvertTo(objListe, typeof(ItemDpVisuGrid)) as ItemDpVisuGrid;
                        if (null != itemGrid)
                            resultTest.ListGraphicReferenced.Add(new KeyValuePair<uint, object>(itemGrid.ID, (object)itemGrid));
                    }
                }
            }

        }

        #region Undo/Redo
        /// <summary>
        /// Plugin-Host des Haupt-Plugins
        /// </summary>
        public ISaPluginHost PluginHost
        {
            // Forwards to the host of the main plugin given to the constructor.
            get { return m_refCtlMain.PluginHost; }
        }

        /// <summary>
        /// liefert das DataSet des aktuellen Projekts
        /// </summary>
        /// <returns></returns>
        private TurboDataSetGP GetDS()
        {
            // Uses the current project, not the plant shown in the tree, so lock and unlock act on
            // the current project's dataset.
            Anlage projekt = Daten.CurrentProjekt;
            if (null != projekt)
            {
                TurboDataSetGP ds = projekt.DataSetProjekt;
                return ds;
            }
            else
                return null;
        }

        private void LockUndoRedo()
        {
            // Does nothing if no project is loaded.
            TurboDataSetGP ds = GetDS();
            if (null != ds)
                ds.LockUndoRedoStates();
        }

        private void UnlockUndoRedo()
        {
            // Does nothing if no project is loaded, matching LockUndoRedo.
            TurboDataSetGP ds = GetDS();
            if (null != ds)
                ds.UnlockUndoRedoStates();
        }
        #endregion

        /// <summary>
        /// Knoten einer Konfiguration im TreeView
        /// </summary>
        public class NodeKonfig : Crownwood.DotNetMagic.Controls.Node
        {
            /// <summary>Knoten wird gerade eingefügt</summary>
            public bool Inserting = false;

            /// <summary>
            /// Used for configuration nodes, whose Inserting flag is set until the first label edit
            /// of a new configuration ends.
            /// </summary>
            public NodeKonfig()
            {
            }

            /// <summary>
            /// Creates the node with its display text.
            /// </summary>
            public NodeKonfig(string strText) : base(strText)
            {
            }

            /// <summary>
            /// Every configuration node returns the same fixed string, whatever its text.
            /// </summary>
            public override string ToString()
            {
                return "NodeKonfig";
            }
        }

    }
    #endregion Die Klasse des TreeView
}
