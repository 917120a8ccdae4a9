/*
 * Shows and edits one visualization plan held as SVG text, using a WPF control hosted in a Windows
 * Forms child window. SetVisuCfgData stores the data and calls DoPlanView. DoPlanView parses
 * VisuCfgValue into the canvas's XDoc and places a grid plus one content control per configuration
 * element. The form registers itself with the canvas as its update interface. DoUpdate compares
 * the canvas controls with XDoc, writes any differences back into VisuCfgValue and stores the
 * project. m_uiChanges counts those stored updates: it is reset when a plan is loaded or restored
 * and is reported by VisuCfgDataChanged. Messenger notifications about online values or
 * plausibility reload the plan.
 */
namespace ObsaNor
{
	using System;
	using System.Collections;
	using System.Collections.Generic;
	using System.ComponentModel;
	using System.Drawing;

	using System.Text;
	using System.Windows;
	using System.Runtime.InteropServices;

	using System.Windows.Forms;
	using System.Windows.Forms.Integration;

	using System.Xml.Schema;
	using System.Xml.Serialization;
	using System.Xml.XPath;
	using System.Xml.Xsl;

	using System.Xml.Linq;

	using IXRIRIO.E33_Utils.GrafPro;

	using SaPluginInterface;
	using PluginAnlageVisualization;

	public class FormVisuPlan : System.Windows.Forms.Form, IXRIRIO.E33_Utils.GrafPro.IMessengerNotify, PluginAnlageVisualization.IFormAnlageVisualization, SaPluginInterface.ISaFrmVisuView, SaPluginInterface.ISaFrmView, IAnlageVisualizationUpdate
	{
		protected override void OnClosed(System.EventArgs evt)
		{
			// Terminate runs before the window is removed under its "PGK:" key, so the GUID must
			// not change while the form is alive.
			Terminate();
			base.OnClosed( evt);
			MainForm.RemoveFrm(FrmAccessString());	// GUID
		}


		// Attribute
		GpMessengerClient m_MailCli = null;

		/// <summary>
		/// This host puts the WPF control m_visuCtrl into the form; the named canvas is looked up
		/// inside that control.
		/// </summary>
		private System.Windows.Forms.Integration.ElementHost m_elementHost = null;
		private VisuCfgControl m_visuCtrl = null;

		// Rueckverweis auf Plugin-Form
		private SaPluginInterface.ISaPluginMainForm		m_iFPlugin = null;
		// eindeutiger Identifier fuer das Fenster
		private string									m_strGUID = "";
		private string m_strNameAnlage = "";
		private string m_strIdent = "";
		private PluginAnlageVisualization.ISvgVisuData m_VisuData = null;

		/// <summary>
		/// Raised by one per DoUpdate pass that changed anything, however many elements changed;
		/// SetVisuCfgData and RestoreDataInView reset it to 0.
		/// </summary>
		private uint m_uiChanges = 0;                                // ungesicherte Aenderungen
		/// <summary>
		/// Set from the SVG document's size strings in DoPlanView and shown in the title; a failed
		/// load leaves the previous values in place.
		/// </summary>
		private uint m_uiWidth = 0;
		private uint m_uiHeight = 0;

		private System.ComponentModel.IContainer components = null;


		// Konstruktor
		public FormVisuPlan(SaPluginInterface.ISaPluginMainForm iFPlugin)
		{
			m_iFPlugin = iFPlugin;

			System.Guid guid = System.Guid.NewGuid();
			m_strGUID = guid.ToString();

			InitializeComponent();

			// The control has to exist before GetVisuCfgCanvas runs, because that method returns
			// null while m_visuCtrl is null and the canvas would then never learn about this form.
			m_visuCtrl = new VisuCfgControl();
			VisuDataCanvas cfgCanvas = GetVisuCfgCanvas();
			if (cfgCanvas != null)
				cfgCanvas.SetUpdateInterface(this);

			m_elementHost = new ElementHost();
			// Docking to Fill lets the hosted WPF control take the whole client area.
			m_elementHost.Dock = DockStyle.Fill;
			m_elementHost.Child = m_visuCtrl;
			this.Controls.Add(m_elementHost);
		}


		public void Initialize()	// globals are ready
		{
			if (m_MailCli == null)
				m_MailCli = Globals.GrafProMessenger.CreateClient(this);

			// every view needs this: automatically update GUI when language changes
			IXRIRIO.E33_Utils.GrafPro.LangUtils.Manager.doUpdateLanguage -= new IXRIRIO.E33_Utils.GrafPro.CLanguageResourceManagerEx.OnUpdateLanguage(UpdateLanguage);
			IXRIRIO.E33_Utils.GrafPro.LangUtils.Manager.doUpdateLanguage += new IXRIRIO.E33_Utils.GrafPro.CLanguageResourceManagerEx.OnUpdateLanguage(UpdateLanguage);

			UpdateLanguage();  // update GUI with current language
		}



		// Termination
		public void Terminate()	// terminate messenger
		{
			if (m_MailCli != null)
			{
				m_MailCli.Terminate();
				m_MailCli = null;
			}
			IXRIRIO.E33_Utils.GrafPro.LangUtils.Manager.doUpdateLanguage -= new IXRIRIO.E33_Utils.GrafPro.CLanguageResourceManagerEx.OnUpdateLanguage(UpdateLanguage);
		}

		public void SetVisuCfgData(string strAnlage, string strIdent, object visuData)
		{
			m_strNameAnlage = strAnlage;
			m_strIdent = strIdent;
			// The as-cast turns both null and wrong-typed arguments into null, so the CHECK
			// condition below covers both cases.
			m_VisuData = visuData as ISvgVisuData;
			IXRIRIO.E33_Utils.Exception.Func.CHECK((m_VisuData == null), 45000, "FormVisuPlan::SetVisuCfgData(): visuData is null or invalid");

			// The change counter is reset before loading, so a freshly loaded plan reports no
			// unsaved changes.
			m_uiChanges = 0;
			SuspendLayout();
			DoPlanView();
			ResumeLayout(false);
		}

		public object GetVisuCfgData()
		{
			return m_VisuData;
		}

		public bool VisuCfgDataChanged()
		{
			return (m_uiChanges != 0);
		}

		public void UpdateFormAnlageVisu()
		{
			StringBuilder strTitle = new StringBuilder();
			strTitle.Append(m_strNameAnlage);
			// Example: installation "A", configuration "K", plan "P", 800 wide and 600 high give
			// the title "A / K / P (800 x 600)"; without data the title is only "A".
			if (m_VisuData != null)
			{
				strTitle.Append(" / ");
				strTitle.Append(m_VisuData.NameKonfiguration);
				strTitle.Append(" / ");
				strTitle.Append(m_VisuData.NamePlan);
				strTitle.Append(" (");
				strTitle.Append(m_uiWidth.ToString() + " x " + m_uiHeight.ToString());
				strTitle.Append(")");
			}
			Text = strTitle.ToString();
			MainForm.MdiTitlePage(this);
		}

		public void RestoreDataInView()
		{
			if (m_VisuData != null)
			{
				// Refreshes the data object first, so DoPlanView rebuilds the canvas from the
				// refreshed VisuCfgValue and the change count starts again at 0.
				m_VisuData.Refresh();
				m_uiChanges = 0;
				// The timer starts before the rebuild, so the trace below reports how long
				// DoPlanView and the title update took.
				IXRIRIO.E33_Utils.Timer.CalcTimeSpan ts = new IXRIRIO.E33_Utils.Timer.CalcTimeSpan();
				DoPlanView();
				UpdateFormAnlageVisu();
				if (Globals.OnlineBetrieb)
				{
				}
				IXRIRIO.E33_Utils.Trace.GProTraceMsg.Debug.Send(ts.TimeStr(0, "ObsaNor::SetVisuCfgData(): RestorePlanData: $t$ ms"));
				System.GC.Collect();
			}
		}

		#region IFrmView Members

		public object IFrmView
		{
			get
			{
				return (object)this;
			}
		}

		#endregion

		#region private, MainForm, UpdateLanguage
		/// <summary>
		/// FindName searches the WPF control's name scope; this returns null when m_visuCtrl is
		/// missing or the element named "VisuCfgCanvas" is missing or is not a VisuDataCanvas.
		/// </summary>
		protected VisuDataCanvas GetVisuCfgCanvas()
		{
			if (m_visuCtrl != null)
			{
				System.Windows.Controls.Canvas cfgCanvas = m_visuCtrl.FindName("VisuCfgCanvas") as System.Windows.Controls.Canvas;
				if (cfgCanvas != null && cfgCanvas is VisuDataCanvas)
					return (VisuDataCanvas)cfgCanvas;
			}
			return null;
		}

		/// <summary>
		/// Requires m_VisuData to be set, since it is read without a null check.
		/// </summary>
		protected void DoPlanView()
		{
			// show Plan
			VisuDataCanvas cfgCanvas = GetVisuCfgCanvas();
			if (cfgCanvas != null)
			{
				SuspendLayout();
				// Clearing the children and XDoc first means an empty VisuCfgValue leaves an empty
				// canvas with XDoc null, and DoUpdate then does nothing.
				cfgCanvas.Children.Clear();
				cfgCanvas.XDoc = null;
				if (m_VisuData.VisuCfgValue.Length > 0)
				{
					SL_SvgObjectLib.SvgXDocument xDoc = null;
					try
					{
						xDoc = new SL_SvgObjectLib.SvgXDocument(XDocument.Parse(m_VisuData.VisuCfgValue) );
						string strID;
                        string strVersion;
                        string x;
                        string y;
                        // The out strings x and y give the document size; they feed the grid below
                        // and the width and height fields.
                        xDoc.GetSvgDocInfo(out strID, out strVersion, out x, out y);
 
                        // Damit das document mit einheitlicher Groesse im cfgCanvas angezeigt wird:
                        cfgCanvas.Children.Add(new VisuGrid(10, x, y, m_VisuData.Eigenschaften));

						SL_SvgObjectLib.SvgGraphicContainerObject SVGPlan = new SL_SvgObjectLib.SvgGraphicContainerObject(xDoc, 96.0, 96.0);
						// This XDoc is the reference document that DoUpdate later compares with
						// the canvas controls and serializes back.
						cfgCanvas.XDoc = new SL_SvgObjectLib.SvgXDocument(SVGPlan.Doc);

						List<SL_SvgObjectLib.SvgConfigurationElement> listSvgCfgElem = SVGPlan.ConvertToSvgConfigurationElemente();
						foreach (SL_SvgObjectLib.SvgConfigurationElement eSvgCfg in listSvgCfgElem)
						{
							// Each element control takes the canvas's "DesignerItemStyle"
							// resource; FindResource throws when that key cannot be found, which
							// lands in the catch below.
							SvgCfgContentControl csvgCfgCntl = new SvgCfgContentControl(eSvgCfg, cfgCanvas.FindResource("DesignerItemStyle") as System.Windows.Style);
							csvgCfgCntl.Visibility = System.Windows.Visibility.Visible;		// visible
							cfgCanvas.Children.Add(csvgCfgCntl);
						}
						m_uiWidth = IXRIRIO.E33_Utils.GpConvert.ToUInt(x);
                        m_uiHeight = IXRIRIO.E33_Utils.GpConvert.ToUInt(y);
                    }
					catch (Exception exc)
					{
						// Any failure while parsing or building clears the reference document, so
						// DoUpdate skips this canvas until the next successful load.
						xDoc = null;
						cfgCanvas.XDoc = null;
						string strDescr = "Exception: " + exc.Message + "\r\n";
						strDescr += "\r\nIf this exception mentions an invalid 'x' character, it may well be that a (presumed) bug in the XML libraries is preventing the specified DTD from being parsed properly.  Removing the DTD from the document's DOCTYPE tag may help.";
						System.Windows.MessageBox.Show(strDescr, "Unable to load document.", System.Windows.MessageBoxButton.OK);
					}
				}
				ResumeLayout();

				cfgCanvas.Focus();
			}
		}

		SaPluginInterface.IMainForm MainForm
		{
			get
			{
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
			// The same marshalling as in FormVisuAnlage: a worker-thread call runs again on the UI
			// thread through Invoke, and 0 is returned either way.
			if (bUseInvokeRequired && InvokeRequired)
				Invoke(new GpMessengerClient.MessengerNotifyDelegate(ClientMessengerNotify), new object[] { source, args, bUseInvokeRequired });
			else
			{
				// show value changes
				switch (args.Hint)
				{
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

					// Master-restore, online-init and target-change hints are deliberately left
					// without action.
					case EventHint.DBI_MasterRestored:
						break;

					case EventHint.DBI_OnlineInitialized:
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


		public void DoUpdate()
		{
			VisuDataCanvas cfgCanvas = GetVisuCfgCanvas();
			// Works only when a plan was loaded successfully, because XDoc is null otherwise.
			if (cfgCanvas != null && cfgCanvas.XDoc != null)
			{
				if (m_VisuData != null)
				{
					int iModified = 0;
					// The grid properties count as one change when their string differs from the
					// stored one.
					string strEigenschaften = cfgCanvas.EigenschaftenGrid();
					if (m_VisuData.Eigenschaften != strEigenschaften)
					{
						m_VisuData.Eigenschaften = strEigenschaften;
						iModified++;
					}
					// The map is keyed by element GUID, and matched entries are removed from it as
					// the loop goes. Example: the document holds A and B while the canvas holds a
					// moved A and a new C; A's box is copied, C is added and B is deleted, giving
					// iModified = 3.
					Dictionary<string, SL_SvgObjectLib.SvgCfgElementXml> dictXmlCfgDoc = cfgCanvas.XDoc.EnumSvgCfgInDoc();
					foreach (UIElement eUi in cfgCanvas.Children)
					{
						SvgCfgContentControl svgCfgCnt = eUi as SvgCfgContentControl;
						if (svgCfgCnt != null)
						{
							SL_SvgObjectLib.SvgCfgElementXml xmlCfg = svgCfgCnt.ConfigurationElement.ElementXml;
							if (dictXmlCfgDoc.ContainsKey(xmlCfg.GUID))
							{
								SL_SvgObjectLib.SvgCfgElementXml xmlCfgDoc = dictXmlCfgDoc[xmlCfg.GUID];
								// Compares the box values, and the document receives a new Rect
								// built from the control's coordinates.
								if (xmlCfgDoc.BoundingBox != xmlCfg.BoundingBox)
								{
									xmlCfgDoc.BoundingBox = new Rect(xmlCfg.BoundingBox.X, xmlCfg.BoundingBox.Y, xmlCfg.BoundingBox.Width, xmlCfg.BoundingBox.Height);
									++iModified;
								}
								// The DoUpdate flag asks for a full replace through delete and
								// add; clearing the flag stops the next pass from replacing the
								// element again.
								if (xmlCfg.DoUpdate)
								{
									cfgCanvas.XDoc.DeleteSvgCfgObject(xmlCfg.GUID);
									cfgCanvas.XDoc.AddSvgCfgObject(xmlCfg);
									xmlCfg.DoUpdate = false;
									++iModified;
								}
								// Removing the matched entry leaves in the map only elements that
								// no control on the canvas represents any more.
								dictXmlCfgDoc.Remove(xmlCfg.GUID);
							}
							else
							{
								// The document has no element with this GUID, so the element is
								// added to it.
								cfgCanvas.XDoc.AddSvgCfgObject(xmlCfg);
								++iModified;
							}
						}
					}
					if (dictXmlCfgDoc.Count > 0)
					{
						// Each leftover entry is an element whose control has gone from the
						// canvas, so it is deleted from the document.
						IDictionaryEnumerator dictEnum = (IDictionaryEnumerator)dictXmlCfgDoc.GetEnumerator();
						while (dictEnum.MoveNext())
						{
							SL_SvgObjectLib.SvgCfgElementXml svgCfgXml = (SL_SvgObjectLib.SvgCfgElementXml)dictEnum.Value;
							cfgCanvas.XDoc.DeleteSvgCfgObject(svgCfgXml.GUID);
							++iModified;
						}
					}

					// Daten in aendern
					if (cfgCanvas.XDoc != null && iModified > 0)
					{
						++m_uiChanges;
						m_VisuData.VisuCfgValue = cfgCanvas.XDoc.ToString();
						IXRIRIO.GrafPro.DataBase.Anlage anlg = IXRIRIO.GrafPro.Daten.GetProjekt(m_strNameAnlage);
						if (anlg != null) anlg.store("VisuPlan");
					}
				}
			}
		}

		public int ID
		{
			get
			{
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
			// The "PGK:" prefix keeps these keys apart from FormVisuAnlage's "AVS:" keys.
			return ("PGK:" + m_strGUID);
		}

		// IFrmVisuView
		public System.Drawing.Image Image
		{
			get
			{
				return IXRIRIO.E33_Utils.ImageLib.GetInstanceImage("16_element.png");
			}
		}

		public string Ident
		{
			get
			{
				return m_strIdent;
			}
		}

		public string KonfigurationsGuid // Nicht mehr in der Anwendung
		{
			get
			{
				// Returns an empty string until data has been set.
				return ((m_VisuData != null) ? m_VisuData.KonfigurationsGuid : "");
			}
		}

		public string DatenBlattGuid // Nicht mehr in der Anwendung
		{
			get
			{
				return ((m_VisuData != null) ? m_VisuData.DatenBlattGuid : "");
			}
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
			this.SuspendLayout();
			// 
			// FormVisuPlan
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.BackColor = System.Drawing.Color.White;
			this.ClientSize = new System.Drawing.Size(744, 436);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.SizableToolWindow;
			this.Name = "FormVisuPlan";
			this.Text = "FormAnlageVisualization";
			this.ResumeLayout(false);
		}
		#endregion
	}


} // namespace
