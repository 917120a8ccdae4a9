namespace ObsaNor
{
    partial class DlgFrmPropCfgItem
    {
        /// <summary>
        /// Erforderliche Designervariable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Verwendete Ressourcen bereinigen.
        /// </summary>
        /// <param name="disposing">True, wenn verwaltete Ressourcen gelöscht werden sollen; andernfalls False.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Vom Windows Form-Designer generierter Code

        /// <summary>
        /// Erforderliche Methode für die Designerunterstützung.
        /// Der Inhalt der Methode darf nicht mit dem Code-Editor geändert werden.
        /// </summary>
        private void InitializeComponent()
        {
            IXRIRIO.MSGrid.CNotifyList<IXRIRIO.MSGrid.CGridColumnHeader> cNotifyList1 = new IXRIRIO.MSGrid.CNotifyList<IXRIRIO.MSGrid.CGridColumnHeader>();
            IXRIRIO.MSGrid.CMSGridState cmsGridState1 = new IXRIRIO.MSGrid.CMSGridState();
            IXRIRIO.MSGrid.CNotifyList<IXRIRIO.MSGrid.CGridRow> cNotifyList2 = new IXRIRIO.MSGrid.CNotifyList<IXRIRIO.MSGrid.CGridRow>();
            IXRIRIO.MSGrid.CNotifyList<int> cNotifyList3 = new IXRIRIO.MSGrid.CNotifyList<int>();
            IXRIRIO.MSGrid.CNotifyList<IXRIRIO.MSGrid.CGridRow> cNotifyList4 = new IXRIRIO.MSGrid.CNotifyList<IXRIRIO.MSGrid.CGridRow>();
            this.cmsGrid1 = new IXRIRIO.MSGrid.CMSGrid();
            this.m_ctrlOKButton = new System.Windows.Forms.Button();
            this.m_ctrlCancelButton = new System.Windows.Forms.Button();
            this.m_ctrlApplyButton = new System.Windows.Forms.Button();
            this.btnHelp = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // cmsGrid1
            // 
            this.cmsGrid1.alternateRowBackColor = System.Drawing.Color.Gainsboro;
            this.cmsGrid1.BackColor = System.Drawing.Color.Gainsboro;
            this.cmsGrid1.columnHeaderHeight = 22;
            this.cmsGrid1.columnHeaders = cNotifyList1;
            this.cmsGrid1.drawBorder = false;
            this.cmsGrid1.focusedCellPosition = new System.Drawing.Point(-1, -1);
            this.cmsGrid1.gridState = cmsGridState1;
            this.cmsGrid1.highlightColor = System.Drawing.SystemColors.Highlight;
            this.cmsGrid1.highlightTextColor = System.Drawing.SystemColors.HighlightText;
            this.cmsGrid1.Location = new System.Drawing.Point(12, 12);
            this.cmsGrid1.multiselect = false;
            this.cmsGrid1.Name = "cmsGrid1";
            this.cmsGrid1.rowBackColor = System.Drawing.Color.Gainsboro;
            this.cmsGrid1.rowHeadersWidth = 30;
            this.cmsGrid1.rowHeight = 22;
            this.cmsGrid1.rows = cNotifyList2;
            this.cmsGrid1.selectedRow = null;
            this.cmsGrid1.selectedRowIndex = -1;
            this.cmsGrid1.selectedRowIndexes = cNotifyList3;
            this.cmsGrid1.selectedRows = cNotifyList4;
            this.cmsGrid1.Size = new System.Drawing.Size(513, 526);
            this.cmsGrid1.TabIndex = 0;
            this.cmsGrid1.textFormatFlags = System.Windows.Forms.TextFormatFlags.Default;
            this.cmsGrid1.toolTip = null;
            this.cmsGrid1.toolTipText = "";
            this.cmsGrid1.DoubleClick += new System.EventHandler(this.cmsGrid_DoubleClick);
            this.cmsGrid1.endCellEdit += new System.ComponentModel.CancelEventHandler(this.cmsGrid_endCellEdit);
            this.cmsGrid1.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.cmsGrid_KeyPress);
            this.cmsGrid1.cellValueChanged += new System.ComponentModel.CancelEventHandler(this.cmsGrid_cellValueChanged);
            // 
            // m_ctrlOKButton
            // 
            this.m_ctrlOKButton.AccessibleName = "btnOK1";
            this.m_ctrlOKButton.Enabled = false;
            this.m_ctrlOKButton.Location = new System.Drawing.Point(273, 544);
            this.m_ctrlOKButton.Name = "m_ctrlOKButton";
            this.m_ctrlOKButton.Size = new System.Drawing.Size(80, 23);
            this.m_ctrlOKButton.TabIndex = 2;
            this.m_ctrlOKButton.Text = "OK";
            this.m_ctrlOKButton.Click += new System.EventHandler(this.m_ctrlOKButton_Click);
            // 
            // m_ctrlCancelButton
            // 
            this.m_ctrlCancelButton.CausesValidation = false;
            this.m_ctrlCancelButton.Location = new System.Drawing.Point(359, 543);
            this.m_ctrlCancelButton.Name = "m_ctrlCancelButton";
            this.m_ctrlCancelButton.Size = new System.Drawing.Size(80, 23);
            this.m_ctrlCancelButton.TabIndex = 3;
            this.m_ctrlCancelButton.Text = "Abbrechen";
            this.m_ctrlCancelButton.Click += new System.EventHandler(this.m_ctrlCancelButton_Click);
            // 
            // m_ctrlApplyButton
            // 
            this.m_ctrlApplyButton.Enabled = false;
            this.m_ctrlApplyButton.Location = new System.Drawing.Point(445, 543);
            this.m_ctrlApplyButton.Name = "m_ctrlApplyButton";
            this.m_ctrlApplyButton.Size = new System.Drawing.Size(80, 23);
            this.m_ctrlApplyButton.TabIndex = 4;
            this.m_ctrlApplyButton.Text = "Übernehmen";
            this.m_ctrlApplyButton.Click += new System.EventHandler(this.m_ctrlApplyButton_Click);
            // 
            // btnHelp
            // 
            this.btnHelp.AccessibleName = "btnHelp1";
            this.btnHelp.Location = new System.Drawing.Point(12, 544);
            this.btnHelp.Name = "GrafPro.BtnHilfe";
            this.btnHelp.Size = new System.Drawing.Size(80, 23);
            this.btnHelp.TabIndex = 5;
            this.btnHelp.Text = "Hilfe";
            this.btnHelp.Visible = false;
            this.btnHelp.Click += new System.EventHandler(this.btnHelp_Click);
            // 
            // DlgFrmPropCfgItem
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(537, 578);
            this.Controls.Add(this.btnHelp);
            this.Controls.Add(this.m_ctrlApplyButton);
            this.Controls.Add(this.m_ctrlCancelButton);
            this.Controls.Add(this.m_ctrlOKButton);
            this.Controls.Add(this.cmsGrid1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Name = "DlgFrmPropCfgItem";
            this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Eigenschaften - Konfigurationselement";
            this.Load += new System.EventHandler(this.DlgFrmPropCfgItem_Load);
            this.ResumeLayout(false);

        }

        #endregion

        private IXRIRIO.MSGrid.CMSGrid cmsGrid1;
        private System.Windows.Forms.Button m_ctrlOKButton;
        private System.Windows.Forms.Button m_ctrlCancelButton;
        private System.Windows.Forms.Button m_ctrlApplyButton;
        private System.Windows.Forms.Button btnHelp;
    }
}
