/*
 * Shows one plant visualization configuration as a small grid with three labelled rows: the plant
 * name, the configuration name and a view level taken from the ident. The host plugin passes the
 * data in through SetVisuCfgData, which casts it, checks it and builds the grid. Initialize
 * registers a messenger client, so VisuChanges and ZeichnungChanges messages reload the data
 * through RestoreDataInView, which rebuilds the grid and the window title. Terminate, which also
 * runs on close, releases the client and the language subscription before the form removes itself
 * from the main form by its GUID-based access string.
 */
using System;
using System.Drawing;
using System.Text;
using System.Windows.Forms;

using IXRIRIO.MSGrid;

using IXRIRIO.E33_Utils;
using IXRIRIO.E33_Utils.Exception;
using IXRIRIO.E33_Utils.Trace;
using IXRIRIO.E33_Utils.Timer;

using IXRIRIO.GrafPro;
using IXRIRIO.GrafPro.Bibliothek;

using IXRIRIO.E33_Utils.GrafPro;
using static ObsaNor.TreeViewVisuPMHierarchie;

using ObsaNor;

namespace ObsaNor
{
	public partial class FormVisuStruct : Form, IMessengerNotify, PluginAnlageVisualization.IFormAnlageVisualization, SaPluginInterface.ISaFrmVisuView, SaPluginInterface.ISaFrmView
	{
		/// <summary>
		/// Terminate runs before base.OnClosed, so no messenger callback reaches the closing form;
		/// RemoveFrm then uses the same access string the main form knows this window by.
		/// </summary>
		protected override void OnClosed(EventArgs evt)
		{
			this.Terminate();
			base.OnClosed(evt);

			this.MainForm.RemoveFrm(this.FrmAccessString());
		}

		private GpMessengerClient m_MailCli = null;
		private SaPluginInterface.ISaPluginMainForm m_iFPlugin = null;

		/// <summary>
		/// Created once in the constructor; FrmAccessString builds on it, so two windows for the
		/// same plant still get different keys.
		/// </summary>
		private string m_strGUID = "";			// GUID für den AccessString

		private string m_strNameAnlage = "";	// Name der Anlage/Station
		private string m_strIdent = "";
		private PluginAnlageVisualization.ISvgVisuEnum m_VisuData = null;

		/// <summary>
		/// RestoreDataInView sets it back to 0 after reloading; VisuCfgDataChanged reports any
		/// nonzero value as a change.
		/// </summary>
		private uint m_uiChanges = 0;			// Wird bei Aenderung um eins erhoeht

        public FormVisuStruct(SaPluginInterface.ISaPluginMainForm iFPlugin)
		{
			this.m_iFPlugin = iFPlugin;

			// GUID für AccessString erzeugen
			Guid guid = Guid.NewGuid( );
			m_strGUID = guid.ToString( );

			InitializeComponent();
		}

		public void Initialize()
		{
			// The null check stops a repeated Initialize from creating a second messenger client.
			if(m_MailCli == null)
				m_MailCli = Globals.GrafProMessenger.CreateClient(this);

			// Removing before adding keeps a single subscription when Initialize runs more than
			// once; Terminate removes it again.
			LangUtils.Manager.doUpdateLanguage -= UpdateLanguage;
			LangUtils.Manager.doUpdateLanguage += UpdateLanguage;
			UpdateLanguage();
		}

		public void Terminate() 
		{
			if(m_MailCli != null)
			{
				m_MailCli.Terminate();
				m_MailCli = null;
			}
			LangUtils.Manager.doUpdateLanguage -= UpdateLanguage;
		}

		public object IFrmView
		{
			get { return this; }
		}

        public void SetVisuCfgData(string strAnlage, string strIdent, object visuData)
		{
			m_strNameAnlage = strAnlage;
			m_strIdent = strIdent;
			m_VisuData = visuData as PluginAnlageVisualization.ISvgVisuEnum;

			// The condition covers both a null argument and an object that is not an ISvgVisuEnum,
			// since either makes the cast yield null.
			Func.CHECK(m_VisuData == null, 45000, "FormVisuKonfiguration::SetVisuCfgData(): visuData is null or invalid");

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
        ///  Fenstername 
        /// </summary>
        public void UpdateFormAnlageVisu()
        {
            // For plant "A1" with configuration "K", the title becomes "A1 / K / " followed by the
            // hierarchy path; without data it is just "A1".
            StringBuilder sbTextBuilder = new StringBuilder();
            sbTextBuilder.Append(m_strNameAnlage);
            if (m_VisuData != null)
            {
                sbTextBuilder.Append(" / ");
                sbTextBuilder.Append(m_VisuData.NameKonfiguration);
                sbTextBuilder.Append(" / ");
                string strTreeHierarchy = VisuHierarchie.GetFullPath(Daten.GetProjekt(m_strNameAnlage), m_VisuData.KonfigurationsGuid, "");
                sbTextBuilder.Append(strTreeHierarchy);
            }
            Text = sbTextBuilder.ToString();
			MainForm.MdiTitlePage(this);
        }

		public void RestoreDataInView()
        {
            if (m_VisuData != null)
            {
				// The data object is reloaded first, then the counter is cleared because the
				// rebuilt view matches the data again.
				m_VisuData.Refresh();
				m_uiChanges = 0;

                // Times the grid rebuild and title update; TimeStr fills the elapsed milliseconds
                // into the $t$ placeholder for the debug trace.
                CalcTimeSpan x = new CalcTimeSpan();

                CreateMyGrid();

                this.UpdateFormAnlageVisu();

				GProTraceMsg.Debug.Send(x.TimeStr(0, "ObsaNor::SetVisuCfgData(): RestorePlanData: $t$ ms"));

				GC.Collect();
            }
        }

		private SaPluginInterface.IMainForm MainForm
		{
			get	{ return m_iFPlugin != null ? m_iFPlugin.MainForm : null; }
        }

        /// <summary>
        /// Die Sprache hat sich geändert
        /// </summary>
		private void UpdateLanguage()
		{
		}

		public uint ClientMessengerNotify(object source, SaPlugInEventArgs args, bool bUseInvokeRequired)
		{
            // When the caller asks for it and the call is off the UI thread, it is re-sent
            // synchronously to the UI thread with the same arguments; this call then returns 0 and
            // the re-sent call does the work.
            if (bUseInvokeRequired && InvokeRequired) { Invoke(new GpMessengerClient.MessengerNotifyDelegate(ClientMessengerNotify), new object[] { source, args, bUseInvokeRequired }); return 0; }

			// Visualization and drawing changes both cause a full reload; the other hints do
			// nothing here.
			switch(args.Hint)
			{
			case EventHint.VisuChanges:
				{
					RestoreDataInView();
				} break;
			case EventHint.ZeichnungChanges:
				{
					RestoreDataInView();
				} break;
			case EventHint.Disposes:
				{
				} break;
			case EventHint.ZeichnungSpaltenChanged:
				{
				} break;

			}
			return 0;
        }


		#region Interface SaPluginInterface.ISaFrmView

		public int ID
		{
			get { return 0; }
		}

		public string AnlageName
		{
			get { return m_strNameAnlage; }
		}

		public bool FrmRestoreInfo(ref PointF pos, ref float scale)
		{
			return false;
		}

		public void FrmSelected()		
		{
		}

		public string FrmAccessString()
		{
			// Diese Forms referenzieren
			return "KK :" + m_strGUID;
		}

		public System.Drawing.Image Image
		{
			get { return ImageLib.GetInstanceImage( "16_folder_closed.png" ); }
		}

		#endregion

		#region ISaFrmVisuView Member
		
		public string Ident
		{
            get { return m_strIdent; }
		}

        public string KonfigurationsGuid
        {
            get { return (m_VisuData != null) ? m_VisuData.KonfigurationsGuid : ""; }
        }

        public string DatenBlattGuid
        {
            // Both branches return an empty string.
            get { return (m_VisuData != null) ? "" : ""; }
        }



		#endregion

		#region Portierungsanteil

        /// <summary>
        /// Defaults are applied and the grid cleared first, so each call from SetVisuCfgData or
        /// RestoreDataInView rebuilds the rows instead of appending to them.
        /// </summary>
        private void CreateMyGrid()
        {
            MsGridUtils.SetDefault( m_cmsGrid );
            MsGridUtils.Clear( m_cmsGrid );
            MsGridUtils.Alternate( m_cmsGrid, false );

            CGridRow cGridRow = null;
            m_cmsGrid.Text = "m_ctrl_EA_Bezeichnung".Translate();
            m_cmsGrid.rowHeadersWidth = 180;

            CGridColumnHeader columnHeader = new CGridColumnHeader();
            columnHeader.text = "m_ctrl_EA_Wert".Translate();
            columnHeader.width = 350;
            m_cmsGrid.columnHeaders.Add(columnHeader);

            // The row label uses TranslateCond on the "$"-prefixed key, while the cell tag keeps
            // the raw key.
            cGridRow = new CGridRow("$GrafPro.ProjektName".TranslateCond());

            CGridTextCell cGridTextCell = new CGridTextCell();
            cGridTextCell.tag = "$GrafPro.ProjektName";
            cGridTextCell.backColor = MsGridUtils.CELL_COLOR_ReadOnly;
            cGridTextCell.Value = m_strNameAnlage;
            cGridRow.cells.Add(cGridTextCell);

            m_cmsGrid.rows.Add(cGridRow);


            cGridRow = new CGridRow("GrafPro.FormAnlageVisu.NameKonfiguration".Translate());

            cGridTextCell = new CGridTextCell();
            cGridTextCell.tag = "GrafPro.FormAnlageVisu.NameKonfiguration";
            cGridTextCell.backColor = MsGridUtils.CELL_COLOR_ReadOnly;
            cGridTextCell.Value = (m_VisuData != null) ? m_VisuData.NameKonfiguration : "";
            cGridRow.cells.Add(cGridTextCell);

            m_cmsGrid.rows.Add(cGridRow);


            cGridRow = new CGridRow("GrafPro.FormAnlageVisu.NameKonfigurationEbene".Translate());

            cGridTextCell = new CGridTextCell();
            string strNameEbene = "";
            // The ident is compared with enum member names; only the custom-hierarchy and
            // shortcuts views name a level, and any other ident leaves the cell empty.
            if (m_strIdent == VisuTag.tagNode.AnsichtCustomHierarchy.ToString())
                strNameEbene = "$ProzView_CoustomHierarchy";
            else if (m_strIdent == VisuTag.tagNode.AnsichtShortcuts.ToString())
                strNameEbene = "$ProzView_Shortcuts";

            cGridTextCell.tag = "GrafPro.FormAnlageVisu.NameKonfigurationEbene";
            cGridTextCell.backColor = MsGridUtils.CELL_COLOR_ReadOnly;
            cGridTextCell.Value = (strNameEbene.Length > 0) ? strNameEbene.Translate() : "";
            cGridRow.cells.Add(cGridTextCell);

            m_cmsGrid.rows.Add(cGridRow);
        }
		#endregion
	}
}
