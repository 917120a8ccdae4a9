/*
 * Shows, in a details list, the graphic visualisation objects of one project that have the display
 * format keyed by m_strGrafikFormatKenner, in a user-chosen order that is persisted as a
 * serialised ID list inside the Eigenschaften string of one enumeration item. SetVisuCfgData
 * records the project name and ident and then CreateMyGrid builds the rows from the stored order,
 * appending new objects and rewriting the stored list when it no longer matches. A drag reorder or
 * a column click goes through ReOderListDashboardGrafik, which serialises the row order back and
 * stores the project. Messenger notifications either refresh the texts of existing rows or rebuild
 * the grid. Initialize must follow the constructor to create the messenger client, and Terminate,
 * run from OnClosed, releases it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

using System.Runtime.Serialization.Formatters.Soap;
using System.Drawing.Text;
using System.Text;

using IXRIRIO.E33_Utils;
using IXRIRIO.E33_Utils.GrafPro;
using IXRIRIO.E33_Utils.Timer;
using IXRIRIO.E33_Utils.Trace;
using IXRIRIO.GrafPro.BACnet;
using IXRIRIO.GrafPro.Bibliothek;
using IXRIRIO.GrafPro.DataBase;
using IXRIRIO.GrafPro.DbUtils;
using ObsaNor;

// Eigene
using Northwoods.Go;
using PluginAnlageVisualization;
using IXRIRIO.GrafPro;


namespace ObsaNor
{
	public partial class FormVisuDashboard : System.Windows.Forms.Form, IMessengerNotify, IFormAnlageVisualization, SaPluginInterface.ISaFrmVisuView, SaPluginInterface.ISaFrmView, ISaGoUpdateWithObject, SaPluginInterface.IEditDpProp, SaPluginInterface.IFbGraphDoc
	{
		#region 
		/// <summary>
		/// Created once in Initialize and set back to null by Terminate, so a second Initialize
		/// only creates a client again after Terminate.
		/// </summary>
		private GpMessengerClient			m_MailCli				= null;

		/// <summary>
		/// Supplies the main form used for the window title and for removing the form on close;
		/// when it is null, MainForm yields null.
		/// </summary>
		private SaPluginInterface.ISaPluginMainForm	m_iFPlugin		= null;

		/// <summary>
		/// A new GUID per instance, so FrmAccessString gives each open dashboard its own key, e.g.
		/// "PTK:" followed by the GUID text.
		/// </summary>
		private string						m_strGUID				= "";
		private string						m_strNameAnlage			= "";
		private string						m_strIdent				= "";
		/// <summary>
		/// Set to null by SetVisuCfgData; while it stays null, KonfigurationsGuid and
		/// DatenBlattGuid return "" and the trace in DoUpdateVisibleDP carries an empty parameter.
		/// </summary>
		private ISvgVisuData				m_VisuData				= null;
		private uint						m_uiChanges				= 0;

		// Sortierung:
		private const  string m_strGrafikFormatKenner				= "BEA0415A-1B2A-4CB3-AB45-A184467BBC78";
		/// <summary>
		/// Name of the property within the enumeration item's Eigenschaften that holds the
		/// serialised row order, e.g. "(0x0000000A;0x0000001F)".
		/// </summary>
		private const  string strSortAttribute						= "SortDashboard";
		/// <summary>
		/// Keys looked up in an object's language-dependent JSON text to fill the comment and
		/// description columns.
		/// </summary>
		private const  string stKeyKommentar						= "DefaultKommentar";
		private const  string stKeyBeschreibung						= "Beschreibung";
		/// <summary>
		/// -1 means no column has been clicked yet, so the first click on any column sorts
		/// ascending.
		/// </summary>
		private int								m_iLastSortColumn	= -1;
		private SortOrder						m_lSortOrder		= SortOrder.None;




		/// <summary>
		/// Terminate runs first so the messenger client and language handler are detached before
		/// the form is removed from the main form under its access key.
		/// </summary>
		protected override void OnClosed(System.EventArgs evt)
		{
			Terminate();
			base.OnClosed(evt);
			MainForm.RemoveFrm(FrmAccessString());

		}

		/// <summary>
		/// Persists the current visual row order: it serialises the tagged rows, writes them into
		/// the sort property, rebuilds the Eigenschaften string and stores the project. When the
		/// project or enumeration item is missing, nothing is written back, but the focus reset and
		/// store still run.
		/// </summary>
		protected void ReOderListDashboardGrafik()
		{
			Anlage fbCfg = Daten.GetProjekt(m_strNameAnlage);
			if (fbCfg != null)
			{
				CSaGPItemVisuObjektEnum itemVisuCfgEnum = fbCfg.VISUAL_ENUM.GetItemEnum(m_strIdent);
				if (itemVisuCfgEnum != null)
				{
					Ixririo_BACnetXmlAtt bACnetAttr = new Ixririo_BACnetXmlAtt(itemVisuCfgEnum.Eigenschaften);
					string strListeDP = this.SerializeVisuData();
					bACnetAttr.SetBACnetProp(strListeDP, strSortAttribute);

					//---------------------------------------
					itemVisuCfgEnum.Eigenschaften = bACnetAttr.BuildPropertyString();
					//---------------------------------------

				}	// if (itemVisuCfgEnum != null)
			}	// if (fbCfg != null)

			//--------------------
			// Grid refreshen:
			foreach (ListViewItem rowDP in listViewVisuDP.Items)
			{
				// Clears the focus mark on every row after the reorder.
				rowDP.Focused = false;
			}

			Daten.CurrentProjekt.store("FormVisuDashboard_Reordered");
			//--------------------
		}

		/// <summary>
		/// Builds one list row for an ID. Only graphic objects get a Tag, text and the four
		/// sub-items (comment, hex ID, translated role, description) in column order; other kinds
		/// yield an empty row with no Tag, which SerializeVisuData then skips.
		/// </summary>
		private ListViewItem CreateItemRow(uint uID)
		{
			string strImage = IdMgr.GetImageStringFromID(uID);
			Image imgID = ImageLib.GetInstanceImage(strImage);
			// The image list is shared by all rows and keyed by image string, so each image is
			// added once; SmallImageList must already exist, which the constructor ensures.
			if (!listViewVisuDP.SmallImageList.Images.ContainsKey(strImage))
				listViewVisuDP.SmallImageList.Images.Add(strImage, imgID);
			ListViewItem rowDP = new ListViewItem();


			Anlage fbCfg = Daten.GetProjekt(m_strNameAnlage);
			if (fbCfg != null)
			{
				IDKenner idKenner = IdMgr.GetKennerFromID(uID);
				switch (idKenner)
				{
					case IDKenner.kLeitbild:
					{
						break;
					}
					case IDKenner.kVisuObjektGrafik:
					{
						CSaGPItemVisuObjektGrafik itemGrafik = fbCfg.VISUAL_ENUM.GetItemGrafik(uID);

						rowDP.Tag = new ItemDpVisuGrid(-1, uID, itemGrafik.Name, itemGrafik.Text.GetFromJsonStringEx(stKeyKommentar, "", LangUtils.Language));
						rowDP.Text = itemGrafik.Name;
						rowDP.ImageKey = strImage;

						ListViewItem.ListViewSubItem listItem = null;
						listItem = new ListViewItem.ListViewSubItem();
						listItem.Text = itemGrafik.Text.GetFromJsonStringEx(stKeyKommentar, "", LangUtils.Language);
						rowDP.SubItems.Add(listItem);
						//------
						listItem = new ListViewItem.ListViewSubItem();
						// Fixed eight upper-case hex digits, e.g. ID 31 becomes "0x0000001F", so
						// the text is the same format the sort property uses.
						listItem.Text = "0x" + uID.ToString("X8");
						rowDP.SubItems.Add(listItem);
						//------
						listItem = new ListViewItem.ListViewSubItem();
						listItem.Text = itemGrafik != null ? LangUtils.Translate(itemGrafik.SecurityRole.Key) : "-//-";
						rowDP.SubItems.Add(listItem);
						//------
						listItem = new ListViewItem.ListViewSubItem();
						listItem.Text = itemGrafik.Text.GetFromJsonStringEx(stKeyBeschreibung, "", LangUtils.Language);
						rowDP.SubItems.Add(listItem);
						break;
					}
					default:
					{
						break;
					}

				}

			}	// if (fbCfg != null)

			return rowDP;

		}

		/// <summary>
		/// Rebuilds the grid: stored IDs that are still valid come first in their stored order,
		/// then all other matching graphics are appended. Any exception is swallowed and leaves the
		/// rows added so far.
		/// </summary>
		private void CreateMyGrid()
		{
			listViewVisuDP.SuspendLayout();
			try
			{
				listViewVisuDP.Items.Clear();
				listViewVisuDP.SmallImageList.Images.Clear();
				// With Sorting at None the list keeps rows in insertion order, which is what
				// carries the stored order onto the screen.
				listViewVisuDP.Sorting = SortOrder.None;
				Anlage fbCfg = Daten.GetProjekt(m_strNameAnlage);
				if (fbCfg != null)
				{
					CSaGPItemVisuObjektEnum itemVisuCfgEnum = fbCfg.VISUAL_ENUM.GetItemEnum(m_strIdent);

					Ixririo_BACnetXmlAtt bACnetAttr = new Ixririo_BACnetXmlAtt(itemVisuCfgEnum.Eigenschaften);

					string sortedListDP = bACnetAttr.GetBACnetProp(strSortAttribute);

					// Candidates keyed by ID; each one placed from the stored order is removed, so
					// what remains afterwards are the objects the stored list does not contain.
					Dictionary<uint, ItemDpVisuGrid> listDP = CreateListUsed_66112_Grafik(fbCfg);

					// Sortierten Liste der Datenpunkte erzeugen:
					List<uint> sortedDP = DeserializeVisuData(sortedListDP);

					// Zwischenparameter zur Erkennung geädnderter Parameterliste
					bool bDataDPListChanged = (listDP.Count != sortedDP.Count) ? true : false;
					//----------------

					foreach (uint uiIdSorted in sortedDP)
					{
						// Stored IDs that no longer exist are skipped, and a duplicate ID finds
						// its key already removed, so each object gets one row.
						if (listDP.ContainsKey(uiIdSorted))
						{
							ItemDpVisuGrid item = listDP[uiIdSorted];

							//------
							ListViewItem rowDP = CreateItemRow(item.ID);
							listViewVisuDP.Items.Add(rowDP);
							//------

							listDP.Remove(uiIdSorted);
						}
					}

					// Example: stored order has IDs A, B, X where X no longer exists and C is new;
					// counts are 3 against 3, rows become A, B, C, and the leftover C sets the
					// flag so the list is rewritten as A, B, C.
					if (listDP.Count > 0)
					{

						// Verbliebene DP anhängen:
						foreach (KeyValuePair<uint, ItemDpVisuGrid> kvp in listDP)
						{
							ItemDpVisuGrid item = kvp.Value;

							//------
							ListViewItem rowDP = CreateItemRow(item.ID);
							listViewVisuDP.Items.Add(rowDP);
							//------

						}	// foreach (KeyValuePair<uint, ItemDpVisuGrid> kvp in listDP)

						//----------------

						bDataDPListChanged = true;

					}	// if (listDP.Count > 0)

					//----------------
					// Sortierte ID-Liste geändert wenn einer der Einträge ungültig wurde:
					if (bDataDPListChanged)
					{
						// The new list is taken from the rows just built, so stale IDs drop out
						// and appended IDs are kept at the end.
						sortedListDP = this.SerializeVisuData();
						bACnetAttr.SetBACnetProp(sortedListDP, strSortAttribute);

						//---------------------------------------
						itemVisuCfgEnum.Eigenschaften = bACnetAttr.BuildPropertyString();
						//---------------------------------------

						Daten.CurrentProjekt.store("FormVisuDashboard_Reordered");
					}

				}	// if (fbcfg != null)
			}
			catch (Exception)
			{
			}
			listViewVisuDP.ResumeLayout();
		}

		/// <summary>
		/// Overwrites the five cells of a row and resets their background to white. The row must
		/// have five sub-items as built by CreateItemRow; index 0 is the row's own text, and a
		/// shorter row makes the indexer throw.
		/// </summary>
		private void UpdateRowGrafik(
			ListViewItem itemVisuDP, 
			uint uiID,
			string strName, string strKommentar,
			string strBenutzerrolle, string strBeschreibungstext)
		{
			ListViewItem.ListViewSubItem subItem = null;

			// Name
			subItem = itemVisuDP.SubItems[0];
			if (subItem != null)
			{
				subItem.Text = strName;
				subItem.BackColor = System.Drawing.Color.White;
			}

			// Kommentar
			subItem = itemVisuDP.SubItems[1];
			if (subItem != null)
			{
				subItem.Text = strKommentar;
				subItem.BackColor = System.Drawing.Color.White;
			}

			// ID
			subItem = itemVisuDP.SubItems[2];
			if (subItem != null)
			{
				subItem.Text = "0x" + uiID.ToString("X8");
				subItem.BackColor = System.Drawing.Color.White;
			}

			// Benutzerrolle
			subItem = itemVisuDP.SubItems[3];
			if (subItem != null)
			{
				subItem.Text = strBenutzerrolle;
				subItem.BackColor = System.Drawing.Color.White;
			}
			// Beschreibungstext
			subItem = itemVisuDP.SubItems[4];
			if (subItem != null)
			{
				subItem.Text = strBeschreibungstext;
				subItem.BackColor = System.Drawing.Color.White;
			}
		}

		/// <summary>
		/// Refreshes the texts of existing rows after an object or enumeration change; it adds or
		/// removes no rows and keeps their order. The elapsed time is traced whether or not the
		/// project matched.
		/// </summary>
		private void DoUpdateVisibleDP(string strNameAnlage, object oArgs)
		{
			Hashtable htCacheCfgItems = oArgs as Hashtable;

			Stopwatch swPerf = new Stopwatch();
			swPerf.Start();
			// Notifications for other projects only produce the timing trace.
			if (m_strNameAnlage == strNameAnlage)
			{
				try
				{
					this.SuspendLayout();

					Anlage fbCfg = Daten.GetProjekt(m_strNameAnlage);
					if (fbCfg != null)
					{
						foreach (ListViewItem rowDP in listViewVisuDP.Items)
						{
							if (rowDP != null)
							{

								ItemDpVisuGrid grid = rowDP.Tag as ItemDpVisuGrid;
								if (grid != null)
								{

									IDKenner kenner = IdMgr.GetKennerFromID(grid.ID);
									switch (kenner)
									{
										case IDKenner.kLeitbild:
										{
											break;
										}
										case IDKenner.kVisuObjektGrafik:
										{
											// The cache is keyed by boxed int, and a boxed uint
											// would never equal a boxed int key, so the ID is cast
											// before lookup; only rows whose ID is in the cache
											// are refreshed.
											if ((htCacheCfgItems != null) && (htCacheCfgItems.ContainsKey((int)grid.ID)))
											{
												CSaGPItemVisuObjektGrafik itemGrafik = htCacheCfgItems[(int)grid.ID] as CSaGPItemVisuObjektGrafik;
												// A cache entry of another type falls back to the
												// project's own graphic object for that ID.
												if (itemGrafik == null)
													itemGrafik = fbCfg.VISUAL_ENUM.GetItemGrafik(grid.ID);
												if (itemGrafik != null)
												{
													grid.Name		= itemGrafik.Name;
													grid.Kommentar	= itemGrafik.Text.GetFromJsonStringEx(stKeyKommentar, "", LangUtils.Language);
													UpdateRowGrafik(rowDP, grid.ID,
														grid.Name, grid.Kommentar,
														LangUtils.Translate(itemGrafik.SecurityRole.Key),
														itemGrafik.Text.GetFromJsonStringEx(stKeyBeschreibung, "", LangUtils.Language));
												}
											}
											break;
										}
										default:
										{
											break;
										}

									}

								}
							}

						}	// foreach (ListViewItem rowDP in listViewVisuDP.Items)

					}	// if (fbCfg != null)
				}
				finally
				{
					this.ResumeLayout(true);
				}
			}	// if (m_strNameAnlage == strNameAnlage)
			//----------
			String strDebugParam = "";
			if (m_VisuData != null)
				strDebugParam = m_VisuData.NameKonfiguration + "|" + m_VisuData.NamePlan;
			//----------
			// Performance-Messung:
			GProTraceMsg.Debug.Send(" *FormVisuDashboard::DoUpdateVisibleDP: [" + strDebugParam + "] " + swPerf.GetSplitTimeInMilliseconds().ToString("f3") + " [ms]");
		}

		#endregion

		/// <summary>
		/// Collects the Tag of each row in display order, which is the order that gets persisted.
		/// </summary>
		protected string SerializeVisuData()
		{
			ArrayList list = new ArrayList();

			foreach (ListViewItem rowDP in listViewVisuDP.Items)
			{
				if (rowDP != null)
				{
					ItemDpVisuGrid grid = rowDP.Tag as ItemDpVisuGrid;
					if (grid != null)
						list.Add(grid);
				}
			}

			return SerializeVisuData(list);
		}

		/// <summary>
		/// Joins IDs as "0x" plus eight hex digits separated by ";" inside parentheses, e.g. IDs 10
		/// and 31 give "(0x0000000A;0x0000001F)"; a null or empty list gives "()".
		/// </summary>
		public static string SerializeVisuData(ArrayList list)
		{
			System.Text.StringBuilder sb = new System.Text.StringBuilder();

			if (list != null)
			{
				try
				{
					int i = 0;
					foreach (ItemDpVisuGrid grid in list)
					{
						if (i > 0)
							sb.Append(";");

						sb.Append("0x" + grid.ID.ToString("X8"));
						i++;
					}
				}
				catch (Exception)
				{
					// An entry that is not an ItemDpVisuGrid fails the foreach cast, and the whole
					// result falls back to "()".
					sb.Clear();
				}
			}

			return "(" + sb.ToString() + ")";
		}


		/// <summary>
		/// Same format as the ArrayList overload, taking raw IDs.
		/// </summary>
		public static string SerializeVisuData(List<uint> list)
		{
			System.Text.StringBuilder sb = new System.Text.StringBuilder();

			if (list != null)
			{
				try
				{
					int i = 0;
					foreach (uint uiId in list)
					{
						if (i > 0)
							sb.Append(";");
						sb.Append("0x" + uiId.ToString("X8"));
						i++;
					}
				}
				catch (Exception)
				{
					sb.Clear();
				}
			}

			return "(" + sb.ToString() + ")";
		}

		/// <summary>
		/// Reverses the serialisation: spaces are removed, the parentheses stripped and each
		/// ";"-separated piece converted with GpConvert.ToUInt. Input without both parentheses,
		/// "()" and null all give an empty list, null through the swallowed exception.
		/// </summary>
		public static List<uint> DeserializeVisuData(string strSerializedListeDP)
		{
			// Resultat erstellen
			List<uint> listDP = new List<uint>();

			try
			{
				strSerializedListeDP = strSerializedListeDP.Replace(" ", "");
				// For "()" the length minus two is 0, so no empty piece is ever converted.
				if (strSerializedListeDP.StartsWith("(")
					&& strSerializedListeDP.EndsWith(")")
					&& (strSerializedListeDP.Length - 2) > 0)
				{
					strSerializedListeDP = strSerializedListeDP.Substring(1, strSerializedListeDP.Length - 2);
					string[] listIDs = strSerializedListeDP.Split(new char[] { ';' });
					foreach (string strID in listIDs)
						listDP.Add(GpConvert.ToUInt(strID));
				}
			}
			catch (Exception) { /* ignored */ }

			return listDP;
		}

		#region 

		/// <summary>
		/// Opens the vector graphic editor for the one selected graphic object in the dashboard
		/// format; with zero or several rows selected nothing happens.
		/// </summary>
		protected void DoEditDP(ListView.SelectedListViewItemCollection colDP)
		{
			if (colDP != null)
			{
				if (colDP.Count == 1)
				{
					ItemDpVisuGrid grid = colDP[0].Tag as ItemDpVisuGrid;
					if (grid != null)
					{
						Anlage fbCfg = Daten.GetProjekt(m_strNameAnlage);
						if (fbCfg != null)
						{
							IDKenner kenner = IdMgr.GetKennerFromID(grid.ID);
							switch (kenner)
							{
								case IDKenner.kLeitbild:
								{
									break;
								}
								case IDKenner.kVisuObjektGrafik:
								{
									CSaGPItemVisuObjektGrafik itemGrafik = fbCfg.VISUAL_ENUM.GetItemGrafik(grid.ID);
									if (itemGrafik != null)
									{
										ItemMultiDisplayFormatObjectGrafik format = itemGrafik.VisuCfgExt.GetMultiDisplayFormatObjectGrafik(
											m_strGrafikFormatKenner);
										if (format != null)
										{
											// The wait message is registered before the editor is
											// started so it is already shown while the editor
											// loads.
											SaPluginInterface.IAppFormFunc appForm = (SaPluginInterface.IAppFormFunc)(object)Globals.AppForm;
											appForm.AddWaiter(1, "VecEditor_ImageLoaded", LangUtils.TranslateCond("$VEC_StartupEditor_WaitMessage"));
											appForm.EditXamlVecGraphic(m_strNameAnlage, itemGrafik.ID, format);
										}
									}
									break;
								}
								default:
								{
									break;
								}
							}
						}
					}
					return;
				}
			}
		}

		#endregion

		#region Ctor und Sonstiges

		/// <summary>
		/// Column texts are replaced by translations of their Tag keys, and an image list is
		/// created before any row is built, since CreateItemRow adds images to it.
		/// </summary>
		public FormVisuDashboard(SaPluginInterface.ISaPluginMainForm iFPlugin)
		{
			m_iFPlugin = iFPlugin;

			Guid uidGuid = Guid.NewGuid();
			m_strGUID = uidGuid.ToString();

			InitializeComponent();

			foreach (ColumnHeader header in listViewVisuDP.Columns)
			{
				if (header.Tag != null)
				{
					if (header.Tag is string)
						header.Text = LangUtils.Translate((string)header.Tag);
				}
			}
			listViewVisuDP.SmallImageList = new ImageList();
			listViewVisuDP.VisuDataRef = "DASH";
			//--------
			listViewVisuDP.Reordered += new ListViewWithReordering.ReorderEventHandler(listViewVisuDP_Reordered);
		}
		/// <summary>
		/// Allows initialization of other things after the Form.InitializeComponent() method has been called.
		/// </summary>
		public void Initialize()
		{
			if (m_MailCli == null)
				m_MailCli = Globals.GrafProMessenger.CreateClient(this);

			//----------------
			LangUtils.Manager.doUpdateLanguage -= new CLanguageResourceManagerEx.OnUpdateLanguage(UpdateLanguage);
			// Removing before adding keeps the handler registered once when Initialize runs more
			// than once.
			LangUtils.Manager.doUpdateLanguage += new CLanguageResourceManagerEx.OnUpdateLanguage(UpdateLanguage);
			UpdateLanguage();
			//----------------
		}

		/// <summary>
		/// Termination function, which terminates the messenger client.
		/// </summary>
		/// <remarks>
		/// Called when the form is closed.
		/// </remarks>
		public void Terminate()
		{
			if (m_MailCli != null)
			{
				m_MailCli.Terminate();
				m_MailCli = null;
			}
			LangUtils.Manager.doUpdateLanguage -= new CLanguageResourceManagerEx.OnUpdateLanguage(UpdateLanguage);
		}

		#endregion

		#region Hauptlogik des Plugins

		/// <summary>
		/// Gathers the project's graphic objects that carry the dashboard display format, keyed by
		/// ID; for a repeated ID the first entry wins.
		/// </summary>
		public static Dictionary<uint, ItemDpVisuGrid> CreateListUsed_66112_Grafik(Anlage objAnl)
		{
			Dictionary<uint, ItemDpVisuGrid> gridList = new Dictionary<uint, ItemDpVisuGrid>();

			// Datenquelle: Dashboard der 66112 Sicherheitslösung für Grafikdarstellung
			List<KeyValuePair<uint, CSaGPItemVisuObjektGrafik>> listVisu = objAnl.VISUAL_ENUM.GetListVisuObjektGrafik(false);
			foreach (KeyValuePair<uint, CSaGPItemVisuObjektGrafik> kvp in listVisu)
			{
				ManageMultiDisplayFormatObjectGrafik.ItemMultiDisplayFormatObjectGrafik format = kvp.Value.VisuCfgExt.GetMultiDisplayFormatObjectGrafik(
					m_strGrafikFormatKenner);
				if (format != null)
				{
					if (!gridList.ContainsKey(kvp.Key))
						gridList.Add(kvp.Key,
							new ItemDpVisuGrid(-1, kvp.Key, kvp.Value.Name, kvp.Value.Text.GetFromJsonStringEx(stKeyKommentar, "", LangUtils.Language)));
				}	// if (format != null)
			}	// foreach (KeyValuePair<uint, CSaGPItemVisuObjektGrafik> kvp in listVisu)

			return gridList;
		}

		/// <summary>
		/// Maps each stored ID to its position, skipping repeats without using up a position; e.g.
		/// a stored list A, B, A, C gives A→0, B→1, C→2. A missing project, item or parse error
		/// yields an empty map.
		/// </summary>
		public static Dictionary<uint, int> GetTabSortedIDs(Anlage objAnl, string strIdent, string strSortAttribute)
		{
			Dictionary<uint, int> tabList = new Dictionary<uint, int>();

			if (objAnl != null)
			{
				CSaGPItemVisuObjektEnum itemVisuCfgEnum = objAnl.VISUAL_ENUM.GetItemEnum(strIdent);
				if (itemVisuCfgEnum != null)
				{
					Ixririo_BACnetXmlAtt bACnetAttr = new Ixririo_BACnetXmlAtt(itemVisuCfgEnum.Eigenschaften);
					try
					{
						string sortedListDP = bACnetAttr.GetBACnetProp(strSortAttribute);
						List<uint> sortedIDs = FormVisuDashboard.DeserializeVisuData(sortedListDP);
						if (sortedIDs != null)
						{
							if (sortedIDs.Count > 0)
							{
								int i = 0;
								foreach (uint uiID in sortedIDs)
								{
									if (!tabList.ContainsKey(uiID))
									{
										tabList.Add(uiID, i);
										i++;
									}
								}
							}
						}
					}
					catch (Exception)
					{ }
				}	// if (itemVisuCfgEnum != null)
			}	// if (objAnl != null)

			return tabList;
		}


		/// <summary>
		/// Writes a ready serialised list into the given sort property; Eigenschaften is only
		/// reassigned when the rebuilt string differs. Returns true whenever the enumeration item
		/// exists and does not store the project.
		/// </summary>
		public static bool SetTabSortedIDs(string strSortedIdList, Anlage objAnl, string strIdent, string strSortAttribute)
		{
			if (objAnl != null)
			{
				CSaGPItemVisuObjektEnum itemVisuCfgEnum = objAnl.VISUAL_ENUM.GetItemEnum(strIdent);
				if (itemVisuCfgEnum != null)
				{
					Ixririo_BACnetXmlAtt bACnetAttr = new Ixririo_BACnetXmlAtt(itemVisuCfgEnum.Eigenschaften);
					//---------------------------------------
					bACnetAttr.SetBACnetProp(strSortedIdList, strSortAttribute);
					//---------------------------------------
					string strNewProp = bACnetAttr.BuildPropertyString();
					if (strNewProp != itemVisuCfgEnum.Eigenschaften)
						itemVisuCfgEnum.Eigenschaften = strNewProp;

					return true;

				}	// if (itemVisuCfgEnum != null)
			}	// if (objAnl != null)

			return false;
		}


		/// <summary>
		/// Sets the security role on the enumeration item's data sheet with the fixed GUID key;
		/// false when the item or that data sheet is missing.
		/// </summary>
		public static bool SetUserRoleDashboard(int iRole, CSaGPItemVisuObjektEnum itemCfg)
		{
			if (itemCfg != null)
			{
				CSaGPItemVisuObjektData itemData = itemCfg.GetDatenBlatt("DBF3B77F-D0B1-41ED-B576-941584FD984D");
				if (itemData != null)
				{
					KeyValuePair<string, int> kvpUserRole = GrafProSecurityRoles.GetSecRoleUser(iRole);
					itemData.SecurityRole = kvpUserRole;
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Falls back to the default role when the item or its data sheet is missing.
		/// </summary>
		public static KeyValuePair<string, int> GetUserRoleDashboard(CSaGPItemVisuObjektEnum itemCfg)
		{
			if (itemCfg != null)
			{
				CSaGPItemVisuObjektData itemData = itemCfg.GetDatenBlatt("DBF3B77F-D0B1-41ED-B576-941584FD984D");
				if (itemData != null)
				{
					return itemData.SecurityRole;
				}
			}
			return GrafProSecurityRoles.GetSecRoleDefault;
		}

		#endregion


		///////////////////////////////////////////////////////
		// Implement IFormAnlageVisualization

		public object IFrmView
		{
			get 
			{
				return this;
			}
		}

		/// <summary>
		/// Project name and ident must be set before CreateMyGrid, which looks up both.
		/// </summary>
		public void SetVisuCfgData(string strAnlage, string strIdent, object visuData)
		{
			m_strNameAnlage	= strAnlage;
			m_strIdent		= strIdent;
			m_VisuData		= null;

			CreateMyGrid();
		}

		public object GetVisuCfgData()
		{
			return m_VisuData;
		}

		public bool VisuCfgDataChanged()
		{
			return m_uiChanges != 0;
		}

		/// <summary>
		/// Title is the project name, " / " and the translated dashboard label.
		/// </summary>
		public void UpdateFormAnlageVisu()
		{
			System.Text.StringBuilder sbTitle = new System.Text.StringBuilder();

			sbTitle.Append(m_strNameAnlage);
			sbTitle.Append(" / ");
			sbTitle.Append(LangUtils.TranslateCond("$ProzView_Dashboard"));
			this.Text = sbTitle.ToString();

			MainForm.MdiTitlePage(this);
		}

		/// <summary>
		/// Full rebuild of rows and title, with the elapsed time traced.
		/// </summary>
		public void RestoreDataInView()
		{
			CalcTimeSpan dt = new CalcTimeSpan();

			CreateMyGrid();
			UpdateFormAnlageVisu();

			// Performance
			GProTraceMsg.Debug.Send(dt.TimeStr(0, "ObsaNor::FormVisuDashboard(): RestoreDataInView: $t$ ms"));
		}

		#region Hilfsfunktionen

		private SaPluginInterface.IMainForm MainForm
		{
			get
			{
				return (m_iFPlugin != null) ? m_iFPlugin.MainForm : null;
			}
		}

		private void UpdateLanguage()
		{
		}
		#endregion

		#region Messenger Implementation
		/// <summary>
		/// Method gets called if an event has occured to which we have been registered.
		/// </summary>
		/// <remarks>
		/// Discharge the calling thread as soon as possible. DO NOT CALL
		/// events in the main thread, don't call methods on objects
		/// created by the application.
		/// For further information look at the MSDN article 22003:
		/// CoreDCOM: Processing DCOM Events in a Multi-Threaded Client 
		/// </remarks>
		public UInt32 ClientMessengerNotify(Object source, SaPlugInEventArgs args, bool bUseInvokeRequired)
		{
			// When called off the UI thread with marshalling requested, the same call is re-run
			// synchronously on the UI thread, where InvokeRequired is false and the switch runs.
			if (bUseInvokeRequired && this.InvokeRequired)
				this.Invoke(
					new GpMessengerClient.MessengerNotifyDelegate(ClientMessengerNotify), 
					new object[] {source, args, bUseInvokeRequired});
			else
			{
				switch (args.Hint)
				{
					// Mode change, reboot and alarm list change rebuild the grid from the stored
					// order; function block and data point list changes are ignored.
					case EventHint.SaSec_ModeHasChanged:
					{
						RestoreDataInView();
						break;
					}
					case EventHint.SaSec_Rebooting:
					{
						RestoreDataInView();
						break;
					}
					case EventHint.ProjektFbListeChanged:
					{
						break;
					}
					case EventHint.ProjektDpListeChanged:
					{
						break;
					}
					// Object or enumeration changes refresh row texts only, with the notification
					// data used as the object cache.
					case EventHint.ProjektVisuObjektChanged:
					case EventHint.ProjektVisuEnumChanged:
						DoUpdateVisibleDP(args.Name, args.Daten);
						break;
					case EventHint.ProjektAlarmListeChanged:
					{
						RestoreDataInView();
						break;
					}
				}
			}
			return 0;
		} // public UInt32 ClientMessengerNotify(Object source, SaPlugInEventArgs args, bool bUseInvokeRequired)

		#endregion

#region Event Handlers

		/// <summary>
		/// Editing is only offered while Globals.OnlineBetrieb is false.
		/// </summary>
		private void listViewVisuDP_MouseDoubleClick(object sender, MouseEventArgs e)
		{
			if (!Globals.OnlineBetrieb)
				DoEditDP(listViewVisuDP.SelectedItems);
		}
		#endregion

		/// <summary>
		/// Raised by the list after a drag reorder so the new order is persisted.
		/// </summary>
		public void listViewVisuDP_Reordered(object sender)
		{
			ReOderListDashboardGrafik();
		}

		private void listViewVisuDP_ColumnClick(object sender, System.Windows.Forms.ColumnClickEventArgs e)
		{
			try
			{
				try
				{
					// Determine if clicked column is already the column that is being sorted.
					if (e.Column != m_iLastSortColumn)
					{
						// Example: click column 1 gives ascending, a second click descending, a
						// third ascending again; clicking column 2 then restarts at ascending.
						m_iLastSortColumn = e.Column;
						m_lSortOrder = SortOrder.Ascending;
					}
					else
					{
						if (m_lSortOrder == SortOrder.Ascending)
							m_lSortOrder = SortOrder.Descending;
						else
							m_lSortOrder = SortOrder.Ascending;
					}

					listViewVisuDP.Sorting = m_lSortOrder;
					listViewVisuDP.Sort();

					// Assigning a sorter to a ListView sorts its items with it, here by the
					// clicked column's text.
					listViewVisuDP.ListViewItemSorter = new ColumnSorter(e.Column, m_lSortOrder);

					// Sorting goes back to None so the list stops sorting automatically, and the
					// order just produced is written to the stored order next; exceptions anywhere
					// in the click are swallowed.
					listViewVisuDP.Sorting = System.Windows.Forms.SortOrder.None;

					ReOderListDashboardGrafik();

				}
				catch (Exception)
				{ }
			}
			finally
			{ }
		}

		#region Klasse DataDragShortcutGrid

		/// <summary>
		/// Plain data holder with a configuration ID, a data sheet ID and a list of row items.
		/// </summary>
		public class DataDragShortcutGrid
		{
			public string								KonfigID		= "";
			public string								DatenblattID	= "";
			public List<ItemDpVisuGrid>					ListDP			= new List<ItemDpVisuGrid>();

			public DataDragShortcutGrid() { }
		}

		#endregion
		//----------------------------
		// ListItemSorter

		public class ColumnSorter : IComparer
		{
			private int col;
			private SortOrder order;

			public ColumnSorter()
			{
				col = 0;
				order = System.Windows.Forms.SortOrder.Ascending;
			}

			public ColumnSorter(int column, SortOrder order)
			{
				col = column;
				this.order = order;
			}

			/// <summary>
			/// Compares the chosen sub-item texts with String.Compare and negates for descending;
			/// because IDs are padded to eight hex digits, e.g. "0x0000000A" before "0x0000001F",
			/// the ID column sorts in numeric order.
			/// </summary>
			public int Compare(object x, object y)
			{
				int returnVal;
				try
				{
					returnVal = String.Compare(((ListViewItem)x).SubItems[col].Text,
						((ListViewItem)y).SubItems[col].Text);
					if (order == SortOrder.Descending) returnVal *= -1;
				}
				// if x and/or are not of type listviewitem or listview sub items
				catch
				{
					// Non-ListViewItem arguments or a missing sub-item count as equal.
					returnVal = 0;
				}
				return returnVal;
			}
		}


		#region IGrafprojektSaParameterObjektIDLookUp (nicht verwendet)

		/// <summary>
		/// Whenever the graphic needs to find for a special ID an IXRIRIO parameter object the method is called.
		/// </summary>
		/// <remarks>
		/// The IGrafprojektSaParameterObjektIDLookUp implementation must provide this function.
		/// </remarks>
		public int ID
		{
			get
			{
				return 0;
			}
		}

		/// <summary>
		/// Whenever the graphic needs to find for a special ID an IXRIRIO parameter object the method is called.
		/// </summary>
		/// <remarks>
		/// The IGrafprojektSaParameterObjektIDLookUp implementation must provide this function.
		/// </remarks>
		public string AnlageName
		{
			get
			{
				return m_strNameAnlage;
			}
		}
		#endregion

		#region ISaFrmVisuView

		/// <summary>
		/// Returns false and leaves position and scale untouched, so no view position is restored.
		/// </summary>
		public bool FrmRestoreInfo(ref PointF pos, ref float scale)
		{
			return false;
		}

		public void FrmSelected() { }

		/// <summary>
		/// Same key that OnClosed uses to remove the form from the main form.
		/// </summary>
		public string FrmAccessString()
		{
			return "PTK:" + m_strGUID;
		}

		public Image Image
		{
			get
			{
				return ImageLib.GetInstanceImage("16_element.png");
			}
		}

		#endregion

		#region ISaGoUpdateWithObject
		/// <summary>
		/// Returns false for every argument.
		/// </summary>
		public bool UpdateWithObject(Object obj)
		{
			if (obj == null)
				return false;

			//-------------------
			Anlage fbCfg = Daten.GetProjekt(m_strNameAnlage);
			if (fbCfg != null)
			{

			}
			//-------------------

			return false;
		}			

		#endregion

		#region IFbGraphDoc
		public SaPluginInterface.IFbGraphDoc IFDoc
		{
			get
			{
				return this;
			}
		}

		public bool OnlineBetrieb() {
			return Globals.OnlineBetrieb;
		}

		public void DoUpdateObjectData(System.Collections.Hashtable tab) { }

		/// <summary>
		/// Looks up the project by this form's own project name; 0 when that project is not found.
		/// </summary>
		public uint AssocByAdmin(uint uiId)
		{
			Anlage anlage = Daten.GetProjekt(IFDoc.NameAnlage);
			return (anlage != null) ? anlage.FbCfg.AdminObj.AssocBy(uiId) : 0;
		}

		public object AssocWithEA(uint uiId)
		{
			return null;
		}


		/// <summary>
		/// Callers get an exception; this form holds no graph objects to remove or look up.
		/// </summary>
		public void RemoveObj(GoObject obj)
		{
			throw new Exception("This Method ist not supportet in this Class");
		}

		public GoObject GetSaParameterObject(uint uiID, string strSequence)
		{
			throw new Exception("This Method ist not supportet in this Class");
		}

		public string NameAnlage
		{
			get
			{
				return m_strNameAnlage;
			}
		}

		public int IdPlanPM
		{
			get
			{
				return 0;
			}
		}
	

		public uint IdCPU
		{
			get
			{
				Anlage anlage = Daten.GetProjekt(IFDoc.NameAnlage);
				if (anlage != null)
				{
				}

				return 0;
			}
		}



		public GoView View
		{
			get
			{
				throw new Exception("This Method ist not supportet in this Class");
			}
		}

		public string Ident
		{
			get
			{
				return m_strIdent;
			}
		}

		/// <summary>
		/// Both GUIDs are "" while no visualisation data is held.
		/// </summary>
		public string KonfigurationsGuid
		{
			get
			{
				if (m_VisuData != null)
					return m_VisuData.KonfigurationsGuid;
				return "";
			}
		}

		public string DatenBlattGuid
		{
			get
			{
				if (m_VisuData != null)
					return m_VisuData.DatenBlattGuid;
				return "";
			}
		}

		#endregion
	}
}
