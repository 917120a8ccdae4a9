/*
 * Handles the editing actions of the visualization hierarchy tree. A double-click opens a graphic
 * data sheet in the vector editor. Delete removes a deletable node, with its subnodes, from both
 * the visu configuration and the tree. F2 starts label editing. The label-edit events check the
 * new name and write it to the node's data sheet. BeforeLabelEdit locks undo/redo and sets
 * m_bLabelEdit, and SA_EndLabelEdit releases both, so the two must run as a pair.
 * EditVisibility_Click edits a visibility dependency, which is kept as hex-encoded JSON inside the
 * data sheet's property string; changes are persisted through Daten.CurrentProjekt.store.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using System.Windows.Forms;

using SaPluginInterface;
using IXRIRIO.E33_Utils;
using IXRIRIO.E33_Utils.GrafPro;
using IXRIRIO.GrafPro;
using IXRIRIO.GrafPro.DataBase;
using IXRIRIO.GrafPro.Bibliothek;
using IXRIRIO.GrafPro.BACnet;



using Crownwood.DotNetMagic.Controls;
using Newtonsoft.Json;
using System.Runtime.Serialization.Formatters;

#pragma warning disable IDE1006
namespace ObsaNor
{
    /// <summary>
    /// Kontrollpanel-Hierarchie
    /// </summary>
    public partial class TreeViewVisuPMHierarchie
        : TreeControl, IMessengerNotify, PluginAnlageVisualization.ITreeViewVisu
    {
        /// <summary>
        /// This event is fired, when the user double clicks on a node (command 'edit')
        /// </summary>
        private void TreeViewVisuPMHierarchie_MouseDoubleClick(object sender, MouseEventArgs e)
        {
            // The node under the mouse position is resolved; clicks on empty space or on nodes
            // without a VisuTag are ignored.
            Node nd = GetNodeAt(e.X, e.Y);
            if (nd != null && nd.Tag != null && nd.Tag is VisuTag) {
                VisuTag vt = (VisuTag) nd.Tag;
                // The select event is raised for a double-click with any mouse button, before the
                // left-button test, so listeners see the selection even when no editor opens.
                RaiseSelectEvent (nd, ModifierKeys);
                if (e.Button == System.Windows.Forms.MouseButtons.Left) {
                    // Daten holen:
                    if (!Globals.OnlineBetrieb) {
                        // The project is looked up by the tag's NameAnlage; if it is unknown,
                        // nothing further happens.
                        Anlage objAnl = Daten.GetProjekt (vt.NameAnlage);
                        if (objAnl != null) {
                            // Only leaf (Blatt) nodes open the editor.
                            if (vt.TagNode == VisuTag.tagNode.Blatt) {
                                CSaGPItemVisuObjektEnum de = GetVisuKonfiguration ();
                                if (de != null) {
                                    CSaGPItemVisuObjektData dd = de.GetDatenBlatt (((VisuTagBlatt)vt).DatenBlattGuid);
                                    // The data sheet must be a graphic, and its graphic id must
                                    // also resolve in the project's VISUAL_ENUM, before an editor
                                    // item is built.
                                    if (dd != null && dd.IsGrafik) {
                                        CSaGPItemVisuObjektGrafik itemG = objAnl.VISUAL_ENUM.GetItemGrafik (dd.IdGrafik);
                                        if (itemG != null) {
                                            // The grid item takes the data sheet's graphic id,
                                            // name and comment.
                                            ItemDpVisuGrid item = new ItemDpVisuGrid (-1, dd.IdGrafik, dd.Name, dd.Kommentar);
                                            // BeginInvoke posts the work to the UI message queue,
                                            // so the double-click handler returns before the
                                            // waiter is added and the editor is started.
                                            BeginInvoke (new Action (() => {
                                                ((IAppFormFunc)Globals.AppForm).AddWaiter (1, "VecEditor_ImageLoaded",
                                                    LangUtils.TranslateCond ("$VEC_StartupEditor_WaitMessage"));
                                                // The wait pumps messages for 750 ms, so the waiter
                                                // added just above can be shown before
                                                // EditXamlVecGraphic runs.
                                                SFU.WaitAndDoEvents (750);
                                                ((IAppFormFunc)Globals.AppForm).EditXamlVecGraphic (objAnl.Name, vt.Guid, ((VisuTagBlatt)vt).DatenBlattGuid, item);
                                            }));
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// This event is fired, when the user strikes a specific keyboard key.
        /// </summary>
        private void TreeViewVisuPMHierarchie_KeyUp (object sender, KeyEventArgs e)
        {
            // Delete acts only outside online mode and only on a selected NodeVisu whose project
            // can be resolved.
            if (e.KeyCode == Keys.Delete) {
                // 'entf' => Delete
                if (!Globals.OnlineBetrieb) {
                    // A selection that is not a NodeVisu becomes null here, and the key press is
                    // ignored.
                    NodeVisu nt = SelectedNode as NodeVisu;
                    if (nt != null && nt.Tag != null && nt.Tag is VisuTag) {
                        VisuTag vt = (VisuTag) nt.Tag;
                        Anlage objAnl = Daten.GetProjekt (vt.NameAnlage);
                        // Only XamlVisuGFC, XamlVisuTFC and Blatt nodes may be deleted; plain GFC
                        // and TFC nodes are left alone even after confirmation would be possible.
                        if (objAnl != null) {
                            //
                            // Check, welche Knoten sind "löschbar"
                            //
                            // Nur diese Blätter der Hierarchie sind löschbar:
                            if (vt.TagNode == VisuTag.tagNode.XamlVisuGFC ||
                                vt.TagNode == VisuTag.tagNode.XamlVisuTFC || vt.TagNode == VisuTag.tagNode.Blatt) {
                                //
                                // Fragen
                                if (MessageBoxEx.Show (LangUtils.Manager ["TreeViewVisuHierarchie.MsgBoxKonfigLoeschen"],
                                        LangUtils.Manager ["GrafPro.FullTitle"] + " (" + nt.Text + ")",
                                        MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1) == DialogResult.Yes) {
                                    //
                                    // Löschen
                                    // remove them from the visuConfiguration
                                    // and then from the TreeView

                                    CSaGPItemVisuObjektEnum de = GetVisuKonfiguration ();
                                    // Without a visu configuration, the node stays in the tree,
                                    // but the hierarchy update and the store below still run.
                                    if (de != null) {
                                        // get a list of all nodes to delete (included of all subnodes):
                                        Hashtable nodeList = EnumVisuSubNodes (nt);
                                        // remove them from the visuConfiguration:
                                        de.DeleteItemData (nodeList);
                                        // and then from the TreeView
                                        nt.Remove ();
                                    }
                                    // store the changes:
                                    UpdateVisuHierarchie ();
                                    // The store call carries a text naming the change.
                                    Daten.CurrentProjekt.store ("TFC/GFC löschen");
                                    // select the root node
                                    Node root = Nodes [0];
                                    // After the removal, the first root node is selected and
                                    // announced, so listeners drop the removed node; this step
                                    // needs the tree to still hold at least one node.
                                    root.Select ();
                                    RaiseSelectEvent (root, ModifierKeys);
                                }
                            }
                        }
                    }
                }
            } else if (e.KeyCode == Keys.F2) {
                // 'F2' => Edit node label
                Node nd = SelectedNode;
                // F2 is not restricted to offline mode; whether editing is allowed is decided in
                // BeforeLabelEdit.
                if (nd != null) {
                    nd.BeginEdit ();
                }
            }
        }
        /// <summary>
        /// This event is fired, before the user starts editing the label inside the edit box.
        /// </summary>
        private void TreeViewVisuPMHierarchie_BeforeLabelEdit (TreeControl tc, LabelEditEventArgs e)
        {
            // Only nodes tagged with a VisuTag can be edited; every other case falls through to
            // the cancel at the end.
            Node nd = e.Node;
            if (nd != null && nd.Tag != null && nd.Tag is VisuTag) {
                VisuTag vt = (VisuTag) nd.Tag;
                // GFC's:
                if (vt.TagNode == VisuTag.tagNode.GFC || vt.TagNode == VisuTag.tagNode.XamlVisuGFC) {
                    // GFC and XamlVisuGFC labels may be edited; undo/redo stays locked until
                    // SA_EndLabelEdit unlocks it.
                    LockUndoRedo ();
                    m_bLabelEdit = true;
                    return;
                }
                // TFC's:
                if (vt.TagNode == VisuTag.tagNode.TFC || vt.TagNode == VisuTag.tagNode.XamlVisuTFC) {
                    // TFC and XamlVisuTFC nodes are handled the same way as GFCs.
                    LockUndoRedo ();
                    m_bLabelEdit = true;
                    return;
                }
                // Blätter:
                if (vt.TagNode == VisuTag.tagNode.Blatt) {
                    // Leaf nodes cannot be renamed in place, so the edit is cancelled and the flag
                    // cleared.
                    m_bLabelEdit = false;
                    e.Cancel = true;
                    return;
                }
            }
            // In allen anderen Fällen wird ein Edit nicht zugelassen:
            e.Cancel = true;
        }
        /// <summary>
        /// This event gets fired, when the label editing has been finished.
        /// </summary>
        private void TreeViewVisuPMHierarchie_AfterLabelEdit (TreeControl tc, LabelEditEventArgs e)
        {
            // Without a visu configuration, every label edit is cancelled.
            CSaGPItemVisuObjektEnum de = GetVisuKonfiguration ();
            if (de != null) {
                // A null label leaves the data unchanged, with no cancel and no message; an empty
                // label is cancelled with a warning.
                if (e.Label != null) {
                    if (e.Label.Length > 0) {
                        // The new label must pass the "ZS_NAME" character-set check; any result
                        // other than KORREKT cancels the edit with no message.
                        SaZeichensatz zs = ZsUtils.Zeichensatz ("ZS_NAME");
                        SaZeichensatz.CHECK ce = zs.Check (e.Label);
                        if (ce == SaZeichensatz.CHECK.KORREKT) {
                            // Berichts-Typ:
                            VisuTagBlatt vt = e.Node.Tag as VisuTagBlatt;
                            // The node tag must be a VisuTagBlatt, because its DatenBlattGuid
                            // selects the data sheet; other tags cancel the edit.
                            if (vt != null) {
                                // Daten holen:
                                CSaGPItemVisuObjektData dd = de.GetDatenBlatt (vt.DatenBlattGuid);
                                // The edit is cancelled if no data sheet matches the guid.
                                if (dd != null) {
                                    // GFC's:
                                    if (vt.TagNode == VisuTag.tagNode.GFC || vt.TagNode == VisuTag.tagNode.XamlVisuGFC) {
                                        // Check:
                                        if (dd.Name != e.Label) {
                                            // Update:
                                            dd.Name = e.Label;
                                            // A node that was just inserted also gets its
                                            // language-dependent DefaultKommentar (fallback
                                            // language) set to the new name in the JSON text, and
                                            // its tooltip refreshed.
                                            if (((NodeVisu)e.Node).Inserting) {
                                                // Sprachabhängiger Defaultkommentar analog TFC/Txfields
                                                dd.Text = dd.Text.SetInsideJsonStringEx ("DefaultKommentar", dd.Name, GrafProDpTextProperties.FallbackLanguage);
                                                UpdateNodeToolTip (vt.DatenBlattGuid);
                                            }
                                            // The store and the clearing of Inserting happen only
                                            // when the name really changed; an unchanged name
                                            // leaves Inserting set, so SA_EndLabelEdit stores
                                            // instead.
                                            Daten.CurrentProjekt.store ("VISU_DataChanged");
                                            ((NodeVisu)e.Node).Inserting = false;
                                        }
                                    // TFC's:
                                    } else if (vt.TagNode == VisuTag.tagNode.TFC || vt.TagNode == VisuTag.tagNode.XamlVisuTFC) {
                                        // Check:
                                        if (dd.Name != e.Label) {
                                            // Update:
                                            dd.Name = e.Label;
                                            // This is the same default-comment handling as for
                                            // GFCs.
                                            if (((NodeVisu)e.Node).Inserting) {
                                                // Sprachabhängiger Defaultkommentar analog TFC/Txfields
                                                dd.Text = dd.Text.SetInsideJsonStringEx ("DefaultKommentar", dd.Name, GrafProDpTextProperties.FallbackLanguage);
                                                UpdateNodeToolTip (vt.DatenBlattGuid);
                                            }
                                            Daten.CurrentProjekt.store ("VISU_DataChanged");
                                            ((NodeVisu)e.Node).Inserting = false;
                                        }
                                    // Plugin's:
                                    } else if (vt.TagNode == VisuTag.tagNode.Blatt) {
                                        // Check:
                                        if (dd.Name != e.Label) {
                                            // Update:
                                            dd.Name = e.Label;
                                            // The Blatt branch renames without setting a default
                                            // comment.
                                            Daten.CurrentProjekt.store ("VISU_DataChanged");
                                            ((NodeVisu)e.Node).Inserting = false;
                                        }
                                    }
                                } else
                                    e.Cancel = true;
                            } else
                                e.Cancel = true;
                        } else
                            e.Cancel = true;
                    } else {
                        // An empty label is rejected, and the user is warned.
                        e.Cancel = true;
                        // Leer:
                        MessageBoxSa.Show (LangUtils.Manager ["PlugInPM.ErrTxt3"],
                            LangUtils.Manager ["PlugInPM.MsgBoxEditKnotenLabel"], MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    }
                }
            } else
                e.Cancel = true;
        }
        /// <summary>
        /// This event gets fired, after the treenode label editor is inactive
        /// </summary>
        private void TreeViewVisuPMHierarchie_SA_EndLabelEdit (TreeControl tc, LabelEditEventArgs e)
        {
            // The undo/redo lock and m_bLabelEdit set in BeforeLabelEdit are released, whatever
            // the outcome of the edit.
            UnlockUndoRedo ();
            m_bLabelEdit = false;
            if (e.Node != null && e.Node is NodeVisu) {
                // Inserting is still set when AfterLabelEdit did not store, for example when the
                // name was unchanged, so the new node is persisted here.
                if (((NodeVisu)e.Node).Inserting)
                    Daten.CurrentProjekt.store ("VISU_DataChanged");
                ((NodeVisu)e.Node).Inserting = false;
                // The select event is raised again, focus moves to the parent control, and the
                // edited node is selected last.
                RaiseSelectEvent (SelectedNode, ModifierKeys);
                if (Parent != null)
                    Parent.Focus ();
                SelectedNode = e.Node;
            }
        }
        /// <summary>
        /// Visibility-Dependency editor (Sichtbarkeitsabhängigkeit)
        /// </summary>
        public void EditVisibility_Click (object sender, EventArgs e)
        {
            ToolStripMenuItem mi = sender as ToolStripMenuItem;
            // The menu item's Tag carries the data sheet to edit; items with any other tag do
            // nothing.
            if (mi != null && mi.Tag != null && mi.Tag is CSaGPItemVisuObjektData) {
                CSaGPItemVisuObjektData de = (CSaGPItemVisuObjektData)mi.Tag;
                if (de != null) {
                    // Visibility-Dependency:
                    Ixririo_BACnetXmlAtt objBNA = new Ixririo_BACnetXmlAtt (de.Eigenschaften);
                    // Serialization writes full type names with simple assembly names.
                    JsonSerializerSettings objJsonSetting = new JsonSerializerSettings() {
                        NullValueHandling = NullValueHandling.Include,
                        TypeNameHandling = TypeNameHandling.All,
                        TypeNameAssemblyFormat = FormatterAssemblyStyle.Simple
                    };
                    // Deserialization uses TypeNameHandling.None, and the target type is given
                    // explicitly as SourceDpVisibilityDependency.
                    JsonSerializerSettings objJsonReadSetting = new JsonSerializerSettings() {
                        NullValueHandling = NullValueHandling.Include,
                        TypeNameHandling = TypeNameHandling.None
                    };
                    DpInfo.SourceDpVisibilityDependency objSrcVisiDep = null;
                    // The dependency is stored as JSON, hex-encoded, in the BACnet property
                    // "VisibilityDependency" of the sheet's Eigenschaften.
                    string encoded = objBNA.GetBACnetProp ("VisibilityDependency");
                    if (!string.IsNullOrWhiteSpace (encoded)) {
                        // Decoding or parse errors are swallowed, and the dialog then opens with a
                        // null dependency, as if none existed.
                        try {
                            string decoded = SFU.DecodeFromHexString (encoded);
                            objSrcVisiDep = JsonConvert.DeserializeObject (decoded, typeof (DpInfo.SourceDpVisibilityDependency), objJsonReadSetting) as DpInfo.SourceDpVisibilityDependency;
                        } catch (Exception) {
                        }
                    }
                    // The dialog always receives the current project, not the project named in a
                    // tree tag.
                    Anlage objAnl = Daten.CurrentProjekt;
                    DlgEditVisiDependency diag = new DlgEditVisiDependency (objSrcVisiDep, de.Name, objAnl);
                    if (diag.ShowDialog () == DialogResult.OK) {
                        // The property string is parsed again from de.Eigenschaften as it stands
                        // after the dialog closes.
                        objBNA = new Ixririo_BACnetXmlAtt (de.Eigenschaften);
                        string old = objBNA.GetBACnetProp ("VisibilityDependency");
                        // A null dependency from the dialog is encoded as an empty string, which
                        // clears the property.
                        if (diag.VisiDependency != null) {
                            string decoded = JsonConvert.SerializeObject (diag.VisiDependency, objJsonSetting);
                            encoded = SFU.EncodeToHexString (decoded);
                        } else
                            encoded = "";
                        // Nothing is written unless the encoding changed; for example, when the
                        // old value is "" and the dialog returns null, no store happens.
                        if (old != encoded) {
                            objBNA.SetBACnetProp (encoded, "VisibilityDependency");
                            // The rebuilt property string replaces Eigenschaften before the
                            // project is stored.
                            de.Eigenschaften = objBNA.BuildPropertyString ();
                            Daten.CurrentProjekt.store ("TreeViewVisuHierarchie_VisibilityDependency");
                        }
                    }
                }
            }
        }
    } // class TreeViewVisuPMHierarchie
} // namespace ObsaNor
