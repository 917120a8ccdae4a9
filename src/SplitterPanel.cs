/*
 * Shows two tree views stacked in a horizontally split container: TreeViewVisuPM in the upper pane
 * and TreeViewVisuPMHierarchie in the lower, both built from the same main-control reference. The
 * constructor creates the trees, runs the designer setup, then docks each tree into its pane.
 * InitializeTreeControl and DisposeTreeControl forward to both trees, upper first. While the
 * splitter is dragged the cursor changes, and it resets once the move ends.
 */
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace ObsaNor
{
    public class SplitterPanel : System.Windows.Forms.Panel, PluginAnlageVisualization.ITreeViewVisu
    {
        private System.Windows.Forms.SplitContainer splitContainerVisuPM;

        protected SaPluginInterface.ICtlMain m_refCtlMain = null;

        protected TreeViewVisuPM m_treeViewVisuCfg = null;
        protected TreeViewVisuPMHierarchie m_treeViewVisuCfgBlaetter = null;


        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        public SplitterPanel(SaPluginInterface.ICtlMain refCtlMain)
        {
            // The trees are created before InitializeComponent, but they can only be placed after
            // it, because the split container does not exist until then.
            m_treeViewVisuCfg = new TreeViewVisuPM(refCtlMain);
            m_treeViewVisuCfgBlaetter = new TreeViewVisuPMHierarchie(refCtlMain);
            m_refCtlMain = refCtlMain;


            //
            // Wichtig für Splitter zwischen beiden Strukturdarstellungen
            //
            this.SuspendLayout();

            //
            // Required for Windows Form Designer support
            //
            InitializeComponent();

            // Adding the trees any earlier would fail, since splitContainerVisuPM is still null
            // before InitializeComponent runs.
            splitContainerVisuPM.Panel1.Controls.Add((Control)m_treeViewVisuCfg);
            splitContainerVisuPM.Panel2.Controls.Add((Control)m_treeViewVisuCfgBlaetter);
            // beide Bäume füllen ihr Panel
            m_treeViewVisuCfg.Dock = DockStyle.Fill;
            m_treeViewVisuCfgBlaetter.Dock = DockStyle.Fill;

            splitContainerVisuPM.BorderStyle = BorderStyle.None;

            // Ends the layout suspension begun above without forcing an immediate layout pass.
            this.ResumeLayout(false);
        }

        public void InitializeTreeControl()
        {
            if (m_treeViewVisuCfg != null)
                m_treeViewVisuCfg.InitializeTreeControl();
            if (m_treeViewVisuCfgBlaetter != null)
                m_treeViewVisuCfgBlaetter.InitializeTreeControl();

        }

        public void DisposeTreeControl()
        {
            if (m_treeViewVisuCfg != null)
                m_treeViewVisuCfg.DisposeTreeControl();
            if (m_treeViewVisuCfgBlaetter != null)
                m_treeViewVisuCfgBlaetter.DisposeTreeControl();
        }



        /// <summary>
        /// Returns the panel itself, so the host embeds the whole split view rather than either
        /// tree alone.
        /// </summary>
        public System.Windows.Forms.Control GetControl
        {
            get { return this; }
        }

        void splitContainer_SplitterMoving(object sender, SplitterCancelEventArgs e)
        {
            // With the Horizontal orientation set by the designer, this takes the else branch and
            // shows the horizontal no-move cursor.
            if (splitContainerVisuPM.Orientation == Orientation.Vertical)
                System.Windows.Forms.Cursor.Current = Cursors.NoMoveVert;
            else
                System.Windows.Forms.Cursor.Current = Cursors.NoMoveHoriz;

        }

        void splitContainer_SplitterMoved(object sender, SplitterEventArgs e)
        {
            // Restores the normal cursor that was replaced while the splitter was being dragged.
            System.Windows.Forms.Cursor.Current = Cursors.Default;
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.splitContainerVisuPM = new System.Windows.Forms.SplitContainer();

            this.splitContainerVisuPM.SuspendLayout();
            this.SuspendLayout();
            // 
            // splitContainerVisuPM
            // 
            this.splitContainerVisuPM.BackColor = System.Drawing.Color.WhiteSmoke;
            this.splitContainerVisuPM.Dock = System.Windows.Forms.DockStyle.Fill;
            this.splitContainerVisuPM.Location = new System.Drawing.Point(0, 0);
            this.splitContainerVisuPM.Name = "splitContainerVisuPM";
            this.splitContainerVisuPM.Orientation = System.Windows.Forms.Orientation.Horizontal;
            this.splitContainerVisuPM.Panel2MinSize = 100;
            this.splitContainerVisuPM.Size = new System.Drawing.Size(200, 200);
            this.splitContainerVisuPM.SplitterDistance = 96;
            this.splitContainerVisuPM.TabIndex = 0;
            this.splitContainerVisuPM.Text = "splitContainer";
            this.splitContainerVisuPM.SplitterMoving += new SplitterCancelEventHandler(splitContainer_SplitterMoving);
            this.splitContainerVisuPM.SplitterMoved += new SplitterEventHandler(splitContainer_SplitterMoved);

            // 
            // MySplitContainer
            // 
            this.BackColor = System.Drawing.SystemColors.Control;
            this.Controls.Add(this.splitContainerVisuPM);
            this.Dock = System.Windows.Forms.DockStyle.Fill;
            this.Name = "MySplitContainer";
            this.Text = "SplitContainer";
            

            this.splitContainerVisuPM.ResumeLayout(false);
            this.ResumeLayout(false);

        }
        #endregion
    }
}
