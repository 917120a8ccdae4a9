/*
 * Shows one installation's name in a one-row, read-only grid inside a Windows Forms child window,
 * and connects that window to the messenger and to language-change events. The constructor stores
 * the plugin back reference, creates a per-instance GUID and builds the designer controls.
 * Initialize must run once the globals exist. SetVisuCfgData stores the installation name, ident
 * and list, then rebuilds the grid. Messenger notifications are marshalled to the UI thread and
 * then dispatched by hint. On close, Terminate detaches the messenger and the language handler
 * before the main form drops the window under its "AVS:" access string.
 */
namespace ObsaNor
{
	using System;
	using System.Collections.Generic;
	using System.ComponentModel;
	using System.Drawing;
	using System.Text;

	using System.Runtime.InteropServices;

	using IXRIRIO.MSGrid;

	using IXRIRIO.E33_Utils.GrafPro;

	using SaPluginInterface;
	using PluginAnlageVisualization;


	public class FormVisuAnlage : System.Windows.Forms.Form, IXRIRIO.E33_Utils.GrafPro.IMessengerNotify, PluginAnlageVisualization.IFormAnlageVisualization, SaPluginInterface.ISaFrmVisuView, SaPluginInterface.ISaFrmView
	{
		private System.Windows.Forms.ColumnHeader m_columnHeader1;
		private System.Windows.Forms.ColumnHeader m_columnHeader2;
		private IXRIRIO.MSGrid.CMSGrid m_cmsGrid;

		/// <summary>
		/// Terminate runs first so no messenger or language callback reaches a closing form; the
		/// key removed is FrmAccessString(), so m_strGUID must stay unchanged for the form's whole
		/// life.
		/// </summary>
		protected override void OnClosed(System.EventArgs evt)
		{
			Terminate();
			base.OnClosed( evt);
			MainForm.RemoveFrm(FrmAccessString());	// GUID
		}


		// Attribute
		GpMessengerClient m_MailCli = null;

		// Rueckverweis auf Plugin-Form
		private SaPluginInterface.ISaPluginMainForm		m_iFPlugin = null;

		// eindeutiger Identifier fuer das Fenster
		private string m_strGUID = "";

		private string m_strNameAnlage = "";

		private string m_strIdent = "";

		private List<ISvgVisuEnum> m_listVisuEnum = null;

		private System.ComponentModel.IContainer components = null;




		// Konstruktor
		public FormVisuAnlage(SaPluginInterface.ISaPluginMainForm iFPlugin)
		{
			m_iFPlugin = iFPlugin;

			// A fresh GUID per instance gives two windows for the same installation different
			// access strings.
			System.Guid guid = System.Guid.NewGuid();
			m_strGUID = guid.ToString();

			InitializeComponent();
		}


		public void Initialize()	// globals are ready
		{
			// The null check means repeated Initialize calls keep the one existing messenger
			// client.
			if (m_MailCli == null)
				m_MailCli = Globals.GrafProMessenger.CreateClient(this);

			// every view needs this: automatically update GUI when language changes
			IXRIRIO.E33_Utils.GrafPro.LangUtils.Manager.doUpdateLanguage -= new IXRIRIO.E33_Utils.GrafPro.CLanguageResourceManagerEx.OnUpdateLanguage(UpdateLanguage);
			// The removal just above drops any earlier subscription of this same handler, so
			// repeated Initialize calls leave exactly one UpdateLanguage subscription.
			IXRIRIO.E33_Utils.GrafPro.LangUtils.Manager.doUpdateLanguage += new IXRIRIO.E33_Utils.GrafPro.CLanguageResourceManagerEx.OnUpdateLanguage(UpdateLanguage);

			UpdateLanguage();  // update GUI with current language
		}



		// Termination
		public void Terminate()	// terminate messenger
		{
			if (m_MailCli != null)
			{
				m_MailCli.Terminate();
				// Clearing the field makes a second Terminate call skip the messenger, and
				// Initialize can then create a new client.
				m_MailCli = null;
			}
			IXRIRIO.E33_Utils.GrafPro.LangUtils.Manager.doUpdateLanguage -= new IXRIRIO.E33_Utils.GrafPro.CLanguageResourceManagerEx.OnUpdateLanguage(UpdateLanguage);
		}



		#region IFrmView Members

		public object IFrmView
		{
			get
			{
				return (object)this;
			}
		}

		public void SetVisuCfgData(string strAnlage, string strIdent, object listVisu)
		{
			m_strNameAnlage = strAnlage;
			m_strIdent = strIdent;
			// The as-cast yields null both for a null argument and for any object that is not a
			// List<ISvgVisuEnum>, so the CHECK condition below is true in either case.
			m_listVisuEnum = listVisu as List<ISvgVisuEnum>;
			IXRIRIO.E33_Utils.Exception.Func.CHECK((m_listVisuEnum == null), 45000, "FormVisuAnlage::SetVisuCfgData(): visuData is null or invalid");

			// The grid is rebuilt on every call, so new data replaces the single row rather than
			// adding to it.
			CreateMyGrid();
		}

		public object GetVisuCfgData()
		{
			return m_listVisuEnum;
		}

		public bool VisuCfgDataChanged()
		{
			// Always false, because nothing in this view edits the data.
			return false;
		}

		public void UpdateFormAnlageVisu()
		{
			StringBuilder strTitle = new StringBuilder();
			strTitle.Append(m_strNameAnlage);
			Text = strTitle.ToString();
			// The title is only the installation name, and the main form is told to take over the
			// new title.
			MainForm.MdiTitlePage(this);
		}

		public void RestoreDataInView()
		{
		}

		#endregion


		#region private, MainForm, UpdateLanguage

		SaPluginInterface.IMainForm MainForm
		{
			get
			{
				// Yields null when the form was built without a plugin back reference.
				return ((m_iFPlugin != null) ? m_iFPlugin.MainForm : null);
			}
		}


		void UpdateLanguage()
		{
		}
		#endregion


		#region IMessengerNotify Members

		public uint ClientMessengerNotify(object source, SaPlugInEventArgs args, bool bUseInvokeRequired)
		{
			// When the caller asks for marshalling from a worker thread, Invoke re-enters this
			// method synchronously on the UI thread with the same arguments; there InvokeRequired
			// is false, so the switch runs once.
			if (bUseInvokeRequired && InvokeRequired)
				Invoke(new GpMessengerClient.MessengerNotifyDelegate(ClientMessengerNotify), new object[] { source, args, bUseInvokeRequired });
			else
			{
				// show value changes
				switch (args.Hint)
				{
					// Online value changes and plausibility changes both lead to
					// RestoreDataInView.
					case EventHint.DBI_ValueOnlineChanged:
						{
							RestoreDataInView();
						}
						break;

					case EventHint.DBI_PlausibilitaetChanged:
						{
							RestoreDataInView();
						}
						break;

					case EventHint.DBI_TargetChanged:
						break;

					default:
						break;
				}

			}
			return 0;
		}


		#endregion


		#region IFormAnlageVisualization Members


		public int ID
		{
			get
			{
				// A constant 0 for every instance; windows are told apart by FrmAccessString
				// instead.
				return 0;
			}
		}

		public string AnlageName
		{
			get
			{
				return m_strNameAnlage;
			}
		}


		// IMDIWindow
		public bool FrmRestoreInfo(ref System.Drawing.PointF pos, ref float scale)
		{
			return false;
		}

		public void FrmSelected()
		{
		}

		public string FrmAccessString()
		{
			// The "AVS:" prefix keeps these keys apart from the "PGK:" keys of FormVisuPlan.
			return ("AVS:" + m_strGUID);
		}

		// IFrmVisuView
		public System.Drawing.Image Image
		{
			get
			{
				return IXRIRIO.E33_Utils.ImageLib.GetInstanceImage("16_data");
			}
		}

		public string Ident
		{
			get
			{
				return m_strIdent;
			}
		}

		public string KonfigurationsGuid	// Nicht mehr in der Anwendung
		{
			get
			{
				return "";
			}
		}

		public string DatenBlattGuid	// Nicht mehr in der Anwendung
		{
			get
			{
				return "";
			}
		}

 
		#endregion







		#region Grid		
		void CreateMyGrid()
		{
			// m_cmsGrid refresh
			MsGridUtils.SetDefault(m_cmsGrid);
			// Clearing first keeps repeated SetVisuCfgData calls from piling up columns and rows.
			MsGridUtils.Clear(m_cmsGrid);
			MsGridUtils.Alternate(m_cmsGrid, false);

			CGridRow row = null;

			// Gridheader
			m_cmsGrid.Text = IXRIRIO.E33_Utils.GrafPro.LangUtils.Translate("m_ctrl_EA_Bezeichnung");	// Grid Header
			
			// Replaces the designer's row-header width of 30 with 180 so the translated row label
			// fits.
			m_cmsGrid.rowHeadersWidth = 180;

			CGridColumnHeader columnHeader = new CGridColumnHeader();
			columnHeader.text = IXRIRIO.E33_Utils.GrafPro.LangUtils.Translate("m_ctrl_EA_Wert");
			columnHeader.width = 350;
			m_cmsGrid.columnHeaders.Add(columnHeader);

			row = new CGridRow(IXRIRIO.E33_Utils.GrafPro.LangUtils.TranslateCond("$GrafPro.ProjektName"));
			CGridTextCell cell = new CGridTextCell();
			// The tag holds the untranslated resource key, while the row header shows its
			// translation.
			cell.tag = "$GrafPro.ProjektName";
			// The read-only colour marks the installation name as display-only.
			cell.backColor = MsGridUtils.CELL_COLOR_ReadOnly;
			cell.Value = m_strNameAnlage;
			row.cells.Add(cell);

			m_cmsGrid.rows.Add(row);
		}
		#endregion


		#region Windows Form Designer generated code

		// Dispose hook for when a form is removed from the application
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		/// <summary>
		/// This method is required for the form designer's support - you must not modify
		/// it within the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			IXRIRIO.MSGrid.CNotifyList<IXRIRIO.MSGrid.CGridColumnHeader> cNotifyList1 = new IXRIRIO.MSGrid.CNotifyList<IXRIRIO.MSGrid.CGridColumnHeader>();
			IXRIRIO.MSGrid.CMSGridState cmsGridState1 = new IXRIRIO.MSGrid.CMSGridState();
			IXRIRIO.MSGrid.CNotifyList<IXRIRIO.MSGrid.CGridRow> cNotifyList2 = new IXRIRIO.MSGrid.CNotifyList<IXRIRIO.MSGrid.CGridRow>();
			IXRIRIO.MSGrid.CNotifyList<int> cNotifyList3 = new IXRIRIO.MSGrid.CNotifyList<int>();
			IXRIRIO.MSGrid.CNotifyList<IXRIRIO.MSGrid.CGridRow> cNotifyList4 = new IXRIRIO.MSGrid.CNotifyList<IXRIRIO.MSGrid.CGridRow>();
			this.m_columnHeader1 = new System.Windows.Forms.ColumnHeader();
			this.m_columnHeader2 = new System.Windows.Forms.ColumnHeader();
			this.m_cmsGrid = new IXRIRIO.MSGrid.CMSGrid();
			this.SuspendLayout();
			// 
			// m_cmsGrid
			// 
			this.m_cmsGrid.AllowDrop = true;
			this.m_cmsGrid.alternateRowBackColor = System.Drawing.Color.FromArgb(225, 225, 255);
			this.m_cmsGrid.BackColor = System.Drawing.SystemColors.ControlDark;
			this.m_cmsGrid.columnHeaderHeight = 22;
			this.m_cmsGrid.columnHeaders = cNotifyList1;
			this.m_cmsGrid.Dock = System.Windows.Forms.DockStyle.Fill;
			this.m_cmsGrid.drawBorder = true;
			this.m_cmsGrid.focusedCellPosition = new System.Drawing.Point(-1, -1);
			this.m_cmsGrid.gridState = cmsGridState1;
			this.m_cmsGrid.highlightColor = System.Drawing.SystemColors.Highlight;
			this.m_cmsGrid.highlightTextColor = System.Drawing.SystemColors.HighlightText;
			this.m_cmsGrid.Location = new System.Drawing.Point(0, 0);
			this.m_cmsGrid.multiselect = false;
			this.m_cmsGrid.Name = "m_cmsGrid";
			this.m_cmsGrid.rowBackColor = System.Drawing.Color.LightYellow;
			this.m_cmsGrid.rowHeadersWidth = 30;
			this.m_cmsGrid.rowHeight = 22;
			this.m_cmsGrid.rows = cNotifyList2;
			this.m_cmsGrid.selectedRow = null;
			this.m_cmsGrid.selectedRowIndex = -1;
			this.m_cmsGrid.selectedRowIndexes = cNotifyList3;
			this.m_cmsGrid.selectedRows = cNotifyList4;
			this.m_cmsGrid.Size = new System.Drawing.Size(525, 230);
			this.m_cmsGrid.TabIndex = 0;
			this.m_cmsGrid.Text = "cmsGrid1";
			this.m_cmsGrid.textFormatFlags = System.Windows.Forms.TextFormatFlags.Default;
			this.m_cmsGrid.toolTip = null;
			this.m_cmsGrid.toolTipText = "";
			// 
			// FormVisuAnlage
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(525, 230);
			this.Controls.Add(this.m_cmsGrid);
			this.Name = "FormVisuAnlage";
			this.Text = "FormVisuAnlage";
			this.ResumeLayout(false);
		}
		#endregion
	}


} // namespace
