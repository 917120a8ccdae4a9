using System.ComponentModel;

namespace ObsaNor
{
    public partial class FormVisuDashboard
    {
        private IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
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
            this.listViewVisuDP = new ListViewWithReordering();
            this.colName = new System.Windows.Forms.ColumnHeader();
            this.colKommentar = new System.Windows.Forms.ColumnHeader();
            this.colID = new System.Windows.Forms.ColumnHeader();
            this.colBenutzerrolle = new System.Windows.Forms.ColumnHeader();
            this.colBeschreibungstext = new System.Windows.Forms.ColumnHeader();
            this.SuspendLayout();
            // 
            // listViewVisuDP
            // 
            this.listViewVisuDP.AllowDrop = true;
            this.listViewVisuDP.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.colName,
            this.colKommentar,
            this.colID,
            this.colBenutzerrolle,
            this.colBeschreibungstext});
            this.listViewVisuDP.Dock = System.Windows.Forms.DockStyle.Fill;
            this.listViewVisuDP.FullRowSelect = true;
            this.listViewVisuDP.GridLines = true;
            this.listViewVisuDP.LabelWrap = false;
            this.listViewVisuDP.Location = new System.Drawing.Point(0, 0);
            this.listViewVisuDP.Name = "listViewVisuDP";
            this.listViewVisuDP.ShowGroups = false;
            this.listViewVisuDP.Size = new System.Drawing.Size(1404, 350);
            this.listViewVisuDP.TabIndex = 4;
            this.listViewVisuDP.UseCompatibleStateImageBehavior = false;
            this.listViewVisuDP.View = System.Windows.Forms.View.Details;
            this.listViewVisuDP.ColumnClick += new System.Windows.Forms.ColumnClickEventHandler(this.listViewVisuDP_ColumnClick);
            this.listViewVisuDP.MouseDoubleClick += new System.Windows.Forms.MouseEventHandler(this.listViewVisuDP_MouseDoubleClick);
            // 
            // colName
            // 
            this.colName.Tag = "GrafPro.FormVisuGrid.Name";
            this.colName.Text = "Name";
            this.colName.Width = 450;
            // 
            // colKommentar
            // 
            this.colKommentar.Tag = "GrafPro.FormVisuGrid.Kommentar";
            this.colKommentar.Text = "Kommentar";
            this.colKommentar.Width = 294;
            // 
            // colID
            // 
            this.colID.Tag = "GrafPro.FormVisuGrid.ID";
            this.colID.Text = "ID";
            this.colID.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            this.colID.Width = 115;
            // 
            // colBenutzerrolle
            // 
            this.colBenutzerrolle.Tag = "GrafPro.FormVisuGrid.Benutzerrolle";
            this.colBenutzerrolle.Text = "Benutzerrolle";
            this.colBenutzerrolle.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            this.colBenutzerrolle.Width = 150;
            // 
            // colBeschreibungstext
            // 
            this.colBeschreibungstext.Tag = "GrafPro.FormVisuGrid.Beschreibungstext";
            this.colBeschreibungstext.Text = "Beschreibungstext";
            this.colBeschreibungstext.Width = 309;
            // 
            // FormVisuDashboard
            //
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(1404, 350);
            this.Controls.Add(this.listViewVisuDP);
            this.Name = "FormVisuDashboard";
            this.Text = "FormVisuShortcut";
            this.ResumeLayout(false);

        }

        #endregion

        private ListViewWithReordering listViewVisuDP;
        private System.Windows.Forms.ColumnHeader colName;
        private System.Windows.Forms.ColumnHeader colKommentar;
        private System.Windows.Forms.ColumnHeader colID;
        private System.Windows.Forms.ColumnHeader colBenutzerrolle;
        private System.Windows.Forms.ColumnHeader colBeschreibungstext;
    }
}
