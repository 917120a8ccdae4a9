namespace ObsaNor
{
    partial class FormVisuStruct
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
			this.m_cmsGrid = new IXRIRIO.MSGrid.CMSGrid();
            this.SuspendLayout();
            // 
            // m_cmsGrid
            // 
            this.m_cmsGrid.alternateRowBackColor = System.Drawing.Color.FromArgb(((int)(((byte)(225)))), ((int)(((byte)(225)))), ((int)(((byte)(255)))));
            this.m_cmsGrid.AllowDrop = true;
            this.m_cmsGrid.BackColor = System.Drawing.SystemColors.ControlDark;
            this.m_cmsGrid.columnHeaderHeight = 22;
			this.m_cmsGrid.columnHeaders = new IXRIRIO.MSGrid.CNotifyList<IXRIRIO.MSGrid.CGridColumnHeader>();
            this.m_cmsGrid.Dock = System.Windows.Forms.DockStyle.Fill;
            this.m_cmsGrid.drawBorder = true;
            this.m_cmsGrid.focusedCellPosition = new System.Drawing.Point(-1, -1);
			this.m_cmsGrid.gridState = new IXRIRIO.MSGrid.CMSGridState();
            this.m_cmsGrid.highlightColor = System.Drawing.SystemColors.Highlight;
            this.m_cmsGrid.highlightTextColor = System.Drawing.SystemColors.HighlightText;
            this.m_cmsGrid.Location = new System.Drawing.Point(0, 0);
            this.m_cmsGrid.multiselect = false;
            this.m_cmsGrid.Name = "m_cmsGrid";
            this.m_cmsGrid.rowBackColor = System.Drawing.Color.LightYellow;
            this.m_cmsGrid.rowHeadersWidth = 30;
            this.m_cmsGrid.rowHeight = 22;
            this.m_cmsGrid.rows = new IXRIRIO.MSGrid.CNotifyList<IXRIRIO.MSGrid.CGridRow>();
            this.m_cmsGrid.selectedRow = null;
            this.m_cmsGrid.selectedRowIndex = -1;
            this.m_cmsGrid.selectedRowIndexes = new IXRIRIO.MSGrid.CNotifyList<int>();
            this.m_cmsGrid.selectedRows = new IXRIRIO.MSGrid.CNotifyList<IXRIRIO.MSGrid.CGridRow>();
            this.m_cmsGrid.Size = new System.Drawing.Size(630, 350);
            this.m_cmsGrid.TabIndex = 5;
            this.m_cmsGrid.Text = "cmsGrid1";
            this.m_cmsGrid.textFormatFlags = System.Windows.Forms.TextFormatFlags.Default;
            this.m_cmsGrid.toolTip = null;
            this.m_cmsGrid.toolTipText = "";
            // 
            // FormVisuStruct
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(630, 350);
            this.Controls.Add(this.m_cmsGrid);
            this.Name = "FormVisuStruct";
            this.Text = "FormVisuStruct";
            this.ResumeLayout(false);

        }

        #endregion

        private IXRIRIO.MSGrid.CMSGrid m_cmsGrid;
    }
}
