/*
 * Context-menu handlers for a tree of visualization elements: they add plans, graphics and groups,
 * duplicate a node's subtree, delete subtrees, edit comments and open the vector graphic editor.
 * Each handler reads the tree Node stored in the clicked ToolStripMenuItem's Tag, resolves the
 * project (Anlage) by the name in the node's VisuTag, and gets the configuration manager from
 * GetVisuKonfiguration. New entries are created first as data sheets in the manager, and then a
 * tree node is attached whose tag carries the configuration guid and data sheet guid. Later
 * handlers use those guids to find the data sheet again. The plan and group creators share the
 * counter m_iLastUsedNr for default names. Most changing handlers finish with
 * UpdateVisuHierarchie, and several also store the project under a short label.
 */
using System;
using System.IO;
using System.Text;
using System.Windows.Forms;
using System.Collections;
using System.Collections.Generic;
using Crownwood.DotNetMagic.Controls;
using SVGLibEditor;
using IXRIRIO.GrafPro;
using IXRIRIO.GrafPro.Bibliothek;
using IXRIRIO.GrafPro.DataBase;
using IXRIRIO.E33_Utils;
using SaPluginInterface;

using IXRIRIO.E33_Utils.GrafPro;
using PluginAnlageVisualization;

namespace ObsaNor
{
	//===============================================================================================
	/// <summary>
	/// TreeDrag Control
	/// </summary>
	public partial class TreeViewVisuPMHierarchie : TreeControl, IMessengerNotify, ITreeViewVisu
	{
		#region create evt. "old" FactoryHandled visu-nodes: Grafik, Datenblatt..
		/// <summary>
		/// Click auf ContextMenu->"Neuer Plan" (send-tagNode: TFC)
		/// </summary>
		public void TFC_AddPlanClick(Object sender, EventArgs e)
		{
			// The menu item's Tag must hold the Node the menu was opened on, and that node must
			// carry a VisuTag; if any nested check fails, the click does nothing.
			ToolStripMenuItem tsmi = sender as ToolStripMenuItem;
			if (tsmi != null)
			{
				if (tsmi.Tag != null)
				{
					if (tsmi.Tag is Node)
					{
						if (((Node)tsmi.Tag).Tag != null)
						{
							if (((Node)tsmi.Tag).Tag is VisuTag)
							{
								Node node = (Node)tsmi.Tag;
								VisuTag tag = (VisuTag)node.Tag;

								// The project is looked up by the name stored in the tag; when it
								// is not found, nothing is created or refreshed.
								Anlage anlage = Daten.GetProjekt(tag.NameAnlage);
								if (anlage != null)
								{
									CSaGPItemVisuObjektEnum manager = GetVisuKonfiguration();
									if (manager != null)
									{
										//Neuen Plan aufnehmen
										m_iLastUsedNr++;
										// The shared counter is incremented before use, so if it
										// was 4 the new plan is named with the plan prefix
										// followed by 5.
										string name = m_strDefaultNamePlan + m_iLastUsedNr.ToString();

										CSaGPItemVisuObjektData itemData = manager.CreateNewItemData("");
										itemData.Name = name;
										// Starting from an empty text, the plan name is written as
										// the DefaultKommentar entry for the fallback language.
										itemData.Text = SaTextExt.SetInsideJsonStringEx("", "DefaultKommentar", itemData.Name, GrafProDpTextProperties.FallbackLanguage);
										// The data sheet guid is the key that links the tree node
										// to its data; it goes into the node tag and is used for
										// the tooltip refresh.
										string strCurKey = itemData.DatenBlattGuid;

										// Layout is suspended while the node is added and edited,
										// and resumed before the tooltip is updated.
										this.SuspendLayout();

										NodePlan nodePlan = new NodePlan(name);
										// The tag records the Plan kind, the project name, the
										// manager's configuration guid and the new data sheet
										// guid.
										nodePlan.Tag = new VisuTagBlatt(VisuTag.tagNode.Plan, tag.NameAnlage, manager.KonfigurationsGuid, strCurKey);

										node.Nodes.Add(nodePlan);

										if (node is NodeGroup)
										{//bei Gruppe unmittelbar einen neuen Plan aufnehmen, deshalb NodePlan evt. auch expandieren
											// Only group nodes are expanded here, so the new child
											// is visible when label editing starts.
											node.Expand();
										}

										// The node is marked as inserting and its label edit is
										// opened at once, so the user can rename the default name.
										nodePlan.Inserting = true;
										nodePlan.BeginEdit();
										this.ResumeLayout();
										UpdateNodeToolTip(strCurKey);
									}

									// The hierarchy is refreshed whenever the project exists, even
									// if no manager was found and nothing was added.
									UpdateVisuHierarchie();
								}
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Click auf ContextMenu->"Neue Grafik" (send-tagNode: TFC)
		/// </summary>
		public void TFC_AddGrafikClick(Object sender, EventArgs e)
		{
			ToolStripMenuItem tsmi = sender as ToolStripMenuItem;
			if (tsmi != null)
			{
				if (tsmi.Tag != null)
				{
					if (tsmi.Tag is Node)
					{
						if (((Node)tsmi.Tag).Tag != null)
						{
							if (((Node)tsmi.Tag).Tag is VisuTag)
							{
								Node node = (Node)tsmi.Tag;
								VisuTag tag = (VisuTag)node.Tag;

								ISaIdMgr idMgr = Globals.IdMgr as ISaIdMgr;
								Anlage anlage = Daten.GetProjekt(tag.NameAnlage);
								if (anlage != null && idMgr != null)
								{
									CSaGPItemVisuObjektEnum manager = GetVisuKonfiguration();
									if (manager != null)
									{
										// The graphic is created in the project's VISUAL_ENUM with
										// an ID requested from the ID manager for the VisuGrafik
										// kind.
										CSaGPItemVisuObjektGrafik grafik = anlage.VISUAL_ENUM.CreateNewItemGrafik(idMgr.GetId(IDKenner.VisuGrafik));
										// The mask keeps the low 24 bits of the ID, so an ID of
										// 0x0100002A gives 42 and a node text "Pumps" gives the
										// name "Pumps_Grafik42".
										uint id = grafik.ID & 0x0ffffff;
										string name = node.Text + "_Grafik" + id.ToString();
										grafik.Name = name;
										// The graphic starts with the empty graphic data that
										// Display returns for an empty format string.
										StringBuilder cfg = Display.GetEmptyGrafikDataWithFormat("");//Grafikdatei erzeugen
										grafik.VisuCfg = cfg.ToString();

										CSaGPItemVisuObjektData itemData = manager.CreateNewItemData("");
										// The new data sheet is turned into a reference to the
										// graphic's ID, so the sheet and the graphic stay linked.
										itemData.MakeVisuDataObjectToGrafik(grafik.ID);
										itemData.Name = name;
										string strCurKey = itemData.DatenBlattGuid;

										this.SuspendLayout();

										NodeGrafik nodeGrafik = new NodeGrafik(name);
										// Unlike a plan tag, this tag also stores the graphic ID,
										// which TFC_DelClick reads to delete the graphic.
										nodeGrafik.Tag = new VisuTagBlattGrafik(VisuTag.tagNode.Grafik, tag.NameAnlage, manager.KonfigurationsGuid, strCurKey, grafik.ID);
										// Graphics are inserted as the first child, whereas new
										// plans are appended at the end.
										node.Nodes.Insert(0, nodeGrafik);

										if (node is NodeGroup)
										{//bei Gruppe unmittelbar einen neuen Plan aufnehmen, deshalb NodePlan evt. auch expandieren
											node.Expand();
										}

										nodeGrafik.Inserting = true;
										nodeGrafik.BeginEdit();
										this.ResumeLayout();
										UpdateNodeToolTip(strCurKey);
									}

									UpdateVisuHierarchie();

									// The project is stored only inside the project-found branch,
									// and this happens even if no manager was available.
									Daten.CurrentProjekt.store("TFCI hinzufügen");
								}
							}
						}
					}
				}
			}
		}
		/// <summary>
		/// Click auf ContextMenu->"Duplizieren" (send-tagNode: TFC)
		/// </summary>
		public void TFC_DuplicateNodelClick(Object sender, EventArgs e)
		{
			ToolStripMenuItem tsmi = sender as ToolStripMenuItem;
			// The source node must carry a VisuTagBlatt, because the data sheet guid is needed to
			// find the data to copy.
			if (tsmi != null && tsmi.Tag != null && tsmi.Tag is Node && ((Node)tsmi.Tag).Tag != null && ((Node)tsmi.Tag).Tag is VisuTagBlatt)
			{
				Node node = (Node)tsmi.Tag;
				// The copy is attached as a sibling under the source node's parent.
				Node parent = node.Parent;

				VisuTagBlatt tag = (VisuTagBlatt)node.Tag;

				ISaIdMgr idMgr = Globals.IdMgr as ISaIdMgr;
				Anlage anlage = Daten.GetProjekt(tag.NameAnlage);
				if (anlage != null && idMgr != null)
				{
					// The source data sheet is fetched from the project by the tag's configuration
					// guid and data sheet guid; without it, nothing is copied.
					CSaGPItemVisuObjektData datenBlatt = anlage.VISUAL_ENUM.GetDatenBlatt(tag.Guid, tag.DatenBlattGuid);
					CSaGPItemVisuObjektEnum manager = GetVisuKonfiguration();
					if (manager != null && datenBlatt != null)
					{
						CSaGPItemVisuObjektData itemData = manager.CreateNewItemData("");
						// Name, text and security role are copied, and the name gets a suffix, so
						// "Pumps" becomes "Pumps_CPY".
						itemData.Name = datenBlatt.Name + "_CPY";
						itemData.Text = datenBlatt.Text;
						itemData.SecurityRole = datenBlatt.SecurityRole;

						this.SuspendLayout();
						NodeGroup nodeGroup = new NodeGroup(itemData.Name);
						// The copy is always a NodeGroup with the Group kind, and it keeps the
						// source tag's configuration guid rather than the manager's.
						nodeGroup.Tag = new VisuTagBlatt(VisuTag.tagNode.Group, tag.NameAnlage, tag.Guid, itemData.DatenBlattGuid);
						parent.Nodes.Add(nodeGroup);

						//Copy - Start
						//####################################
						foreach (Node n in node.Nodes)
						{
							VisuTagBlatt nTag = n.Tag as VisuTagBlatt;
							if (nTag != null)
							{
								if (nTag.TagNode == VisuTag.tagNode.Plan)
									CopyVisuPlan(nodeGroup, n, manager, anlage);
								else if (nTag.TagNode == VisuTag.tagNode.Group)
									CopyVisuGroup(nodeGroup, n, manager, anlage);
							}
						}
						//####################################
						//Copy - Ende

						this.ResumeLayout();
						UpdateNodeToolTip(itemData.DatenBlattGuid);
						UpdateVisuHierarchie();

						// The project is stored once, after the whole subtree has been copied.
						Daten.CurrentProjekt.store("TFCG duplicate");
					}
				}
			}
		}
		#endregion

		#region create "new" Visuelements (Group and Plan)

		/// <summary>
		/// AddNewTreeNode-New Group (send-tagNode: GFC)
		/// </summary>
		public void GFC_AddGroupClick(Object sender, EventArgs e)
		{
			// This uses the same guard chain as the TFC handlers; any failed check makes the click
			// a no-op.
			ToolStripMenuItem tsmi = sender as ToolStripMenuItem;
			if (tsmi != null)
			{
				if (tsmi.Tag != null)
				{
					if (tsmi.Tag is Node)
					{
						if (((Node)tsmi.Tag).Tag != null)
						{
							if (((Node)tsmi.Tag).Tag is VisuTag)
							{
								Node node = (Node)tsmi.Tag;
								VisuTag tag = (VisuTag)node.Tag;

								Anlage anlage = Daten.GetProjekt(tag.NameAnlage);
								if (anlage != null)
								{
									CSaGPItemVisuObjektEnum manager = GetVisuKonfiguration();
									if (manager != null)
									{
										//Neuen Knoten aufnehmen
										m_iLastUsedNr++;
										// The group name uses the node prefix, but numbering
										// continues from the same counter as new plans.
										string name = m_strDefaultNameKnoten + m_iLastUsedNr.ToString();

										CSaGPItemVisuObjektData itemData = manager.CreateNewItemData("");
										itemData.Name = name;
										itemData.Text = SaTextExt.SetInsideJsonStringEx("", "DefaultKommentar", itemData.Name, GrafProDpTextProperties.FallbackLanguage);
										string strCurKey = itemData.DatenBlattGuid;

										this.SuspendLayout();
										//=============================================
										NodeGroup nodeGroup = new NodeGroup(name);
										// The group is tagged GroupGFC, a kind the duplicate
										// handler does not copy.
										nodeGroup.Tag = new VisuTagBlatt(VisuTag.tagNode.GroupGFC, tag.NameAnlage, manager.KonfigurationsGuid, strCurKey);
										node.Nodes.Add(nodeGroup);
										// ExpandAll opens the whole subtree under the parent, not
										// only the parent itself.
										node.ExpandAll();
										nodeGroup.Inserting = true;
										nodeGroup.BeginEdit();
										//=============================================
										this.ResumeLayout();
									}

									UpdateVisuHierarchie();
								}
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Click auf ContextMenu (send-tagNode: GFC)
		/// </summary>
		public void GFC_AddPlanClick(Object sender, EventArgs e)
		{
			ToolStripMenuItem tsmi = sender as ToolStripMenuItem;
			if (tsmi != null)
			{
				if (tsmi.Tag != null)
				{
					if (tsmi.Tag is Node)
					{
						if (((Node)tsmi.Tag).Tag != null)
						{
							if (((Node)tsmi.Tag).Tag is VisuTag)
							{
								Node node = (Node)tsmi.Tag;
								VisuTag tag = (VisuTag)node.Tag;

								Anlage anlage = Daten.GetProjekt(tag.NameAnlage);
								if (anlage != null)
								{
									CSaGPItemVisuObjektEnum manager = GetVisuKonfiguration();
									if (manager != null)
									{
										//Neuen Plan aufnehmen
										m_iLastUsedNr++;
										// Default naming and the default comment follow the same
										// steps as TFC_AddPlanClick.
										string name = m_strDefaultNamePlan + m_iLastUsedNr.ToString();

										CSaGPItemVisuObjektData itemData = manager.CreateNewItemData("");
										itemData.Name = name;
										itemData.Text = SaTextExt.SetInsideJsonStringEx("", "DefaultKommentar", itemData.Name, GrafProDpTextProperties.FallbackLanguage);
										string strCurKey = itemData.DatenBlattGuid;

										// Default Visucfg-Svg laden
										double doubWidth = 800;
										double doubHeight = 600;
										string strSvgData = "";
										// If the template file is missing, strSvgData stays empty,
										// the replacements change nothing, and VisuCfg is set to
										// an empty string.
										string strPath = Path.Combine(DriveUtil.VisuElementePfad(), @"DefaultCfg\DefaultVisuCfg.svg");
										if (File.Exists(strPath))
										{
											// The template is read as UTF-8 in full, and the
											// reader is closed right after.
											StreamReader file = new StreamReader(strPath, Encoding.UTF8);
											strSvgData = file.ReadToEnd();
											file.Close();
										}
										// The numbers are turned into text with double.ToString,
										// so 800 becomes "800"; the name placeholder becomes
										// "SVG_" plus the plan name.
										strSvgData = strSvgData.Replace("$$WIDTH$$", doubWidth.ToString());
										strSvgData = strSvgData.Replace("$$HEIGHT$$", doubHeight.ToString());
										strSvgData = strSvgData.Replace("$$NAME$$", "SVG_" + name);
										itemData.VisuCfg = strSvgData;

										this.SuspendLayout();
										//=============================================
										NodePlan nodePlan = new NodePlan(name);
										// The plan is tagged PlanGFC, so the plan-only graphic
										// cleanup in TFC_DelClick does not scan it.
										nodePlan.Tag = new VisuTagBlatt(VisuTag.tagNode.PlanGFC, tag.NameAnlage, manager.KonfigurationsGuid, strCurKey);
										node.Nodes.Add(nodePlan);
										node.ExpandAll();
										nodePlan.Inserting = true;
										nodePlan.BeginEdit();
										//=============================================
										this.ResumeLayout();
									}

									UpdateVisuHierarchie();
								}
							}
						}
					}
				}
			}
		}
		#endregion

		#region delete Visu-Element
		/// <summary>
		/// DelClick auf ContextMenu (send-tagNode: TFC) evt. "old" FactoryHandled visu-nodes: Grafik, Datenblatt..
		/// </summary>
		public void TFC_DelClick(Object sender, EventArgs e)
		{
			ToolStripMenuItem tsmi = sender as ToolStripMenuItem;
			// The whole guard is one condition here; anything other than a Node with a VisuTag
			// ends the handler.
			if (tsmi != null && tsmi.Tag != null && tsmi.Tag is Node && ((Node)tsmi.Tag).Tag != null && ((Node)tsmi.Tag).Tag is VisuTag)
			{
				VisuTag tag = (VisuTag)((Node)tsmi.Tag).Tag;

				Anlage anlage = Daten.GetProjekt(tag.NameAnlage);
				if (anlage != null)
				{
					Node node = (Node)tsmi.Tag;
					// Nothing is deleted unless the user answers Yes; the dialog title includes
					// the node text.
					if (MessageBoxEx.Show(LangUtils.Manager["TreeViewVisuHierarchie.MsgBoxKonfigLoeschen"], LangUtils.Manager["GrafPro.FullTitle"] + " (" + node.Text + ")",
					  System.Windows.Forms.MessageBoxButtons.YesNo, System.Windows.Forms.MessageBoxIcon.Question, System.Windows.Forms.MessageBoxDefaultButton.Button1) == System.Windows.Forms.DialogResult.Yes)
					{
						CSaGPItemVisuObjektEnum manager = GetVisuKonfiguration();
						if (manager != null)
						{
							Node parent = node.Parent;

							// The sub-nodes collected here are checked for editing, scanned for
							// graphics, and then passed to DeleteItemData.
							Hashtable htSubNodes = EnumVisuSubNodes(node);
							// If the application form reports that a node is being edited, a
							// message is shown and the handler returns before any deletion,
							// refresh or store.
							if (((IAppFormFunc)Globals.AppForm).CanDeleteNodeVisuHierarchie(htSubNodes) == false)
							{
								MessageBox.Show(LangUtils.Translate("GrafPro.FormVisuGrid.KnotenWirdEditiert"), LangUtils.Translate("GrafPro.FullTitle"),
								  MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
								return;
							}
							else
							{
								//==============================================================================
								Dictionary<uint, Object> htIdGrafik = new Dictionary<uint, Object>();
								IDictionaryEnumerator dicEnumerator = htSubNodes.GetEnumerator();
								while (dicEnumerator.MoveNext())
								{
									Node n = dicEnumerator.Value as Node;
									if (n != null && n.Tag != null)
									{
										// The graphic tag is tested first, so graphic nodes take
										// this branch instead of the generic VisuTagBlatt branch.
										if (n.Tag is VisuTagBlattGrafik)
										{
											//entfernen der Grafikdatei
											anlage.VISUAL_ENUM.DeleteItemGrafik(((VisuTagBlattGrafik)n.Tag).IdGrafik);

											if (htIdGrafik.ContainsKey(((VisuTagBlattGrafik)n.Tag).IdGrafik) == false)
												htIdGrafik.Add(((VisuTagBlattGrafik)n.Tag).IdGrafik, null);
										}
										else if (n.Tag is VisuTagBlatt)
										{
											// Only Plan nodes are scanned for graphics embedded in
											// their SVG data; PlanGFC and group nodes are not.
											if (((VisuTagBlatt)n.Tag).TagNode == VisuTag.tagNode.Plan)
											{
												//evt. eingebettete Grafiken in der Svg-Datenstruktur entfernen: $VISU_GRAFIK(0x00000101);... 
												//und aus der Visu-Layout-Sortierliste entfernen

												CSaGPItemVisuObjektData datenBlatt = manager.GetDatenBlatt(((VisuTagBlatt)n.Tag).DatenBlattGuid);
												if (datenBlatt != null)
												{
													// The plan's VisuCfgValue is deserialized into grid
													// entries; each entry whose ID has the VisuGrafik
													// kind gets its graphic deleted and its ID recorded.
													ArrayList alVisuGrid = FormVisuGrid.DeserializeVisuData(datenBlatt.VisuCfgValue);
													//=========================================================
													foreach (Object objInfo in alVisuGrid)
													{
														ItemDpVisuGrid itemDp = ItemDpVisuGrid.ConvertTo(objInfo, typeof(ItemDpVisuGrid)) as ItemDpVisuGrid;
														if (itemDp != null)
														{
															if (IXRIRIO.GrafPro.DbUtils.IdMgr.GetKennerFromID(itemDp.ID) == IDKenner.VisuGrafik)
															{
																//entfernen der Grafikdatei
																anlage.VISUAL_ENUM.DeleteItemGrafik(itemDp.ID);

																if (htIdGrafik.ContainsKey(itemDp.ID) == false)
																	htIdGrafik.Add(itemDp.ID, null);
															}
														}
													}
												}
											}
										}
									}
								}
								//==============================================================================
								bool blRes = FormVisuGrid.UpdateSortDashboard(tag.NameAnlage, manager.KonfigurationsGuid, null, htIdGrafik);
								// Data sheets are deleted before the tree node is removed.
								manager.DeleteItemData(htSubNodes);//Visudatei löschen
								node.Remove();
							}
						}

						// This refresh and store run after any confirmed deletion in which the
						// project was found, even if no manager was available.
						UpdateVisuHierarchie();
						Daten.CurrentProjekt.store("TFC löschen");

						// erste Node anwählen
						Node selectNode = Nodes[0];
						selectNode.Select();
						RaiseSelectEvent(selectNode, System.Windows.Forms.Control.ModifierKeys);
					}
				}
			}
		}

		/// <summary>
		/// DelClick auf ContextMenu (send-tagNode: GFC)
		/// </summary>
		public void GFC_DelClick(Object sender, EventArgs e)
		{
			// This path has no check for nodes being edited and no graphic cleanup; only data
			// sheets and the tree node are removed.
			ToolStripMenuItem tsmi = sender as ToolStripMenuItem;
			if (tsmi != null)
			{
				if (tsmi.Tag != null)
				{
					if (tsmi.Tag is Node)
					{
						if (((Node)tsmi.Tag).Tag != null)
						{
							if (((Node)tsmi.Tag).Tag is VisuTag)
							{
								VisuTag tag = (VisuTag)((Node)tsmi.Tag).Tag;

								Anlage anlage = Daten.GetProjekt(tag.NameAnlage);
								if (anlage != null)
								{
									Node node = (Node)tsmi.Tag;
									if (MessageBoxEx.Show(LangUtils.Manager["TreeViewVisuHierarchie.MsgBoxKonfigLoeschen"], LangUtils.Manager["GrafPro.FullTitle"] + " (" + node.Text + ")",
										System.Windows.Forms.MessageBoxButtons.YesNo, System.Windows.Forms.MessageBoxIcon.Question, System.Windows.Forms.MessageBoxDefaultButton.Button1) == System.Windows.Forms.DialogResult.Yes)
									{
										CSaGPItemVisuObjektEnum manager = GetVisuKonfiguration();
										if (manager != null)
										{
											Hashtable htSubNodes = EnumVisuSubNodes(node);
											// The sub-nodes' data sheets are deleted first, and
											// then the node is taken out of the tree.
											manager.DeleteItemData(htSubNodes);//Visudatei löschen
											Node parent = node.Parent;
											node.Remove();
										}

										UpdateVisuHierarchie();
										Daten.CurrentProjekt.store("GFC löschen");

										// erste Node anwählen
										Node selectNode = Nodes[0];
										selectNode.Select();
										RaiseSelectEvent(selectNode, System.Windows.Forms.Control.ModifierKeys);
									}
								}
							}
						}
					}
				}
			}
		}
		#endregion

		#region node-edit

		/// <summary>
		/// Kommentarzeile ändern (send-tagNode: TFCG)
		/// </summary>
		public void TFCG_EditComment(Object sender, EventArgs e)
		{
			// The guard only requires a VisuTag; the data sheet lookup below reads the tag as a
			// VisuTagBlatt.
			ToolStripMenuItem tsmi = sender as ToolStripMenuItem;
			if (tsmi != null && tsmi.Tag != null && tsmi.Tag is Node && ((Node)tsmi.Tag).Tag != null && ((Node)tsmi.Tag).Tag is VisuTag)
			{
				VisuTag tag = (VisuTag)((Node)tsmi.Tag).Tag;

				Anlage anlage = Daten.GetProjekt(tag.NameAnlage);
				if (anlage != null)
				{
					Node node = (Node)tsmi.Tag;
					CSaGPItemVisuObjektEnum manager = GetVisuKonfiguration();
					if (manager != null)
					{
						CSaGPItemVisuObjektData datenBlatt = manager.GetDatenBlatt(((VisuTagBlatt)tag).DatenBlattGuid);
						if (datenBlatt != null)
						{
							// The full hierarchy path of the node is passed to the multi-language
							// comment dialog together with the current text.
							string strFullPath = VisuHierarchie.GetFullPath(anlage, tag.Guid, ((VisuTagBlatt)tag).DatenBlattGuid);
							DlgEditMultiLanguageComment dlg = new DlgEditMultiLanguageComment(strFullPath, datenBlatt.Text);
							dlg.ShowDialog();
							// The sheet is updated, refreshed and stored only on OK and only if
							// the text really changed; an unchanged text causes no store.
							if (dlg.DialogResult == DialogResult.OK)
							{
								if (datenBlatt.Text != dlg.ChangedText)
								{
									datenBlatt.Text = dlg.ChangedText;
									UpdateVisuHierarchie();
									UpdateNodeToolTip(datenBlatt.DatenBlattGuid);
									Daten.CurrentProjekt.store("TFCG edit Comment");
								}
							}
						}
					}
				}
			}
		}

		/// <summary>Menu-Eintrag "Mit XamlVecEditor bearbeiten" (send-tagNode: TFCI)</summary>
		public void TFCI_EditClick(Object sender, EventArgs e)
		{
			ToolStripMenuItem tsmi = sender as ToolStripMenuItem;
			// Only nodes tagged as graphics reach the editor; the data sheet must also report
			// IsGrafik.
			if (tsmi != null && tsmi.Tag != null && tsmi.Tag is Node && ((Node)tsmi.Tag).Tag != null && ((Node)tsmi.Tag).Tag is VisuTagBlattGrafik)
			{
				VisuTagBlattGrafik tag = (VisuTagBlattGrafik)((Node)tsmi.Tag).Tag;

				Anlage anlage = Daten.GetProjekt(tag.NameAnlage);
				if (anlage != null)
				{
					CSaGPItemVisuObjektEnum manager = GetVisuKonfiguration();
					if (manager != null)
					{
						CSaGPItemVisuObjektData datenBlatt = manager.GetDatenBlatt(((VisuTagBlatt)tag).DatenBlattGuid);
						if (datenBlatt != null && datenBlatt.IsGrafik)
						{
							// The graphic is resolved through the data sheet's IdGrafik, not
							// through the ID stored in the node tag.
							CSaGPItemVisuObjektGrafik grafik = anlage.VISUAL_ENUM.GetItemGrafik(datenBlatt.IdGrafik);
							if (grafik != null)
							{
								// The editor gets a grid item built from the graphic ID, name and
								// comment; a wait message is registered under the key
								// VecEditor_ImageLoaded before the editor starts.
								ItemDpVisuGrid ndp = new ItemDpVisuGrid(-1, datenBlatt.IdGrafik, datenBlatt.Name, datenBlatt.Kommentar);
								((IAppFormFunc)Globals.AppForm).AddWaiter(1, "VecEditor_ImageLoaded", LangUtils.TranslateCond("$VEC_StartupEditor_WaitMessage"), null);
								((IAppFormFunc)Globals.AppForm).EditXamlVecGraphic(anlage.Name, tag.Guid, tag.DatenBlattGuid, ndp);
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Menu-Eintrag "Mit XamlVecEditor bearbeiten" (send-tagNode: TFCI)
		/// </summary>
		public void TFCI_SubEditClick(Object sender, EventArgs e)
		{
			ToolStripMenuItem tsmi = sender as ToolStripMenuItem;
			// This item's Tag is a list that holds the name, the graphic and the display
			// definition at positions 0 to 2.
			if (tsmi != null && tsmi.Tag != null && tsmi.Tag is List<object>)
			{
				String name = null;
				CSaGPItemVisuObjektGrafik grafik = null;
				Display.Definition display = null;

				// A shorter list, or an entry of the wrong type, leaves a value null, and the
				// handler then does nothing.
				if (((List<object>)tsmi.Tag).Count >= 3)
				{
					name = ((List<object>)tsmi.Tag)[0] as String;
					grafik = ((List<object>)tsmi.Tag)[1] as CSaGPItemVisuObjektGrafik;
					display = ((List<object>)tsmi.Tag)[2] as Display.Definition;
				}

				if (name != null && grafik != null && display != null)
				{
					// The graphic's entry for this display format is looked up by display ID; the
					// editor opens only if that entry exists, and it receives the name, graphic ID
					// and entry.
					ManageMultiDisplayFormatObjectGrafik.ItemMultiDisplayFormatObjectGrafik item = grafik.VisuCfgExt.GetMultiDisplayFormatObjectGrafik(display.ID);
					if (item != null)
					{
						((IAppFormFunc)Globals.AppForm).AddWaiter(1, "VecEditor_ImageLoaded", LangUtils.TranslateCond("$VEC_StartupEditor_WaitMessage"), null);
						((IAppFormFunc)Globals.AppForm).EditXamlVecGraphic(name, grafik.ID, item);
					}
				}
			}
		}
		#endregion
	}
}
