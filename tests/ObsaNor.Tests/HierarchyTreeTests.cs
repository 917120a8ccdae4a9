using System;
using System.Collections;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Crownwood.DotNetMagic.Controls;
using IXRIRIO.E33_Utils.GrafPro;
using IXRIRIO.GrafPro;
using IXRIRIO.GrafPro.Bibliothek;
using ObsaNorHost;
using PluginAnlageVisualization;
using Xunit;

namespace ObsaNor.Tests
{
    /// <summary>The page hierarchy tree (lower tree of the host) on the sample project, driven through its own handlers.</summary>
    public class HierarchyTreeTests
    {
        private const string Konf1 = "B0D9E417-C436-4EFA-9B85-E947F2322C61";
        private const string Web = "DBF3B77F-D0B1-41ED-B576-941584FD984D";
        private const BindingFlags Priv = BindingFlags.NonPublic | BindingFlags.Instance;

        private static object Field(object o, Type t, string name) => t.GetField(name, Priv).GetValue(o);
        private static void Call(object o, string name, params object[] args) => o.GetType().GetMethod(name, Priv).Invoke(o, args);

        /// <summary>Shows the host and selects the configuration in the upper tree, as the user does.</summary>
        private static TreeViewVisuPMHierarchie Open(HostMainForm host)
        {
            host.Show();
            host.LoadPlants();
            var upper = (TreeViewVisuPM)Field(host.Tree, typeof(SplitterPanel), "m_treeViewVisuCfg");
            var tree = (TreeViewVisuPMHierarchie)Field(host.Tree, typeof(SplitterPanel), "m_treeViewVisuCfgBlaetter");
            upper.Dock = tree.Dock = DockStyle.Fill;
            Click(upper, "TreeViewVisuPM_MouseUp", upper.Nodes[0].Nodes.First(n => ((VisuTag)n.Tag).Guid == Konf1), MouseButtons.Left);
            return tree;
        }

        private static void Click(TreeControl tc, string strHandler, Node n, MouseButtons b)
        {
            for (Node p = n.Parent; p != null; p = p.Parent) p.Expand();
            Application.DoEvents();
            var r = n.Bounds;
            Call(tc, strHandler, tc, new MouseEventArgs(b, 1, r.X + 5, r.Y + r.Height / 2, 0));
        }

        private static void Select(TreeViewVisuPMHierarchie tree, Node n) => Click(tree, "TreeViewVisuPMHierarchie_MouseUp", n, MouseButtons.Left);

        /// <summary>Ends the running label edit with the text typed (null: Escape).</summary>
        private static void EndLabelEdit(TreeViewVisuPMHierarchie tree, string text)
        {
            var box = (TextBox)Field(tree, typeof(TreeControl), "_edit");
            Assert.NotNull(box);
            if (text != null) box.Text = text;
            typeof(TreeControl).GetMethod("EndEdit", Priv).Invoke(tree, new object[] { text != null });
        }

        private static ToolStripMenuItem Menu(Node n) => new ToolStripMenuItem { Tag = n };

        private static Node Find(NodeCollection nc, string text)
        {
            foreach (Node n in nc)
            {
                if (n.Text == text) return n;
                Node f = Find(n.Nodes, text);
                if (f != null) return f;
            }
            return null;
        }

        private static string Shape(NodeCollection nc) =>
            string.Join(",", nc.Select(n => n.Text + (n.Nodes.Count > 0 ? "(" + Shape(n.Nodes) + ")" : "")));

        private static Node Container(TreeViewVisuPMHierarchie tree) => tree.Nodes[0].Nodes[0];

        /// <summary>Shape of the stored hierarchy of Konf1 after a restart, as the tree shows it.</summary>
        private static string ShapeAfterRestart(TestProject p)
        {
            p.Reload();
            var host = new HostMainForm();
            try { return Shape(Container(Open(host)).Nodes); }
            finally { host.Close(); }
        }

        [Fact]
        public void Job1_SelectingConfigurationShowsPagesAndSelectingPageOpensItsForm()
        {
            using var p = new TestProject();
            var host = new HostMainForm();
            try
            {
                var tree = Open(host);
                Assert.Equal("VKonf1", tree.Nodes[0].Text);
                Assert.Equal("Heizung(Heizkreis 1,Heizkreis 2,HK1_Grafik),Lueftung(Zuluft(Zuluft Werte),Zeitprogramme),Uebersicht,Anlagenbild",
                    Shape(Container(tree).Nodes));
                Assert.Equal("$ProzView_Shortcuts_SollIst,$ProzView_Shortcuts_Timepgm,$ProzView_Shortcuts_KL", Shape(tree.Nodes[0].Nodes[1].Nodes));
                Assert.Equal("Dashboard,WEBboard", Shape(tree.Nodes[0].Nodes[2].Nodes));

                string Opened(string text)
                {
                    Select(tree, Find(tree.Nodes, text));
                    var f = host.OpenForms.Last();
                    return ((SaPluginInterface.ISaFrmVisuView)f).Ident + " " + ((Form)f.IFrmView).Text;
                }
                Assert.Equal("PTK Anlage1 / VKonf1 / Heizung/Heizkreis 1", Opened("Heizkreis 1"));
                Assert.Equal("KGK", Opened("Zuluft").Split(' ')[0]);
                Assert.Equal("CTK", Opened("$ProzView_Shortcuts_KL").Split(' ')[0]);
                Assert.Equal("WG", Opened("WEBboard").Split(' ')[0]);

                // a notice of a changed description rebuilds the tree from the stored data, expanded nodes stay open
                Find(tree.Nodes, "Zuluft").Expand();
                p.Plant.VISUAL_ENUM.GetDatenBlatt(Konf1, "07B85273-0D60-49D8-B241-5948100EFA12").Name = "Zuluft Messwerte";
                Globals.GrafProMessenger.RaiseSyncNotify(null, new SaPlugInEventArgs(EventHint.VISU_DIRTY_CHANGED_DESCRIPTION, "Anlage1"));
                Assert.True(Find(tree.Nodes, "Zuluft Messwerte").Parent.IsExpanded);
            }
            finally { host.Close(); }
        }

        [Fact]
        public void Job2_AddDuplicateAndNameNodes_StoredAndShownAfterRestart()
        {
            using var p = new TestProject();
            var host = new HostMainForm();
            try
            {
                var tree = Open(host);
                Node container = Container(tree);
                tree.TFC_AddGroupClick(Menu(container), EventArgs.Empty);
                EndLabelEdit(tree, "Kessel");
                Node group = Find(container.Nodes, "Kessel");
                tree.TFC_AddPlanClick(Menu(group), EventArgs.Empty);
                EndLabelEdit(tree, "Kessel Werte");
                tree.TFC_AddGrafikClick(Menu(group), EventArgs.Empty);
                tree.TFC_DuplicateNodelClick(Menu(group), EventArgs.Empty);

                // rename with F2; a name outside ZS_NAME is refused
                tree.SelectedNode = Find(tree.Nodes, "Uebersicht");
                Call(tree, "TreeViewVisuPMHierarchie_KeyUp", tree, new KeyEventArgs(Keys.F2));
                EndLabelEdit(tree, "Ueber/sicht");
                Assert.Equal("Uebersicht", tree.SelectedNode.Text);
                Call(tree, "TreeViewVisuPMHierarchie_KeyUp", tree, new KeyEventArgs(Keys.F2));
                EndLabelEdit(tree, "Gesamt");
            }
            finally { host.Close(); }

            Assert.Equal("Heizung(Heizkreis 1,Heizkreis 2,HK1_Grafik),Lueftung(Zuluft(Zuluft Werte),Zeitprogramme),Gesamt,Anlagenbild,"
                + "Kessel(Kessel_Grafik" + "X" + ",Kessel Werte),Kessel_CPY(Kessel Werte)",
                System.Text.RegularExpressions.Regex.Replace(ShapeAfterRestart(p), @"Kessel_Grafik\d+", "Kessel_GrafikX"));
        }
    
        /// <summary>Answers the next plain WinForms message box (which MessageBoxEx.Answer does not reach) and records its text.</summary>
        private static System.Collections.Generic.List<string> AnswerMessageBoxes()
        {
            var texts = new System.Collections.Generic.List<string>();
            var timer = new Timer { Interval = 50 };
            timer.Tick += (s, e) =>
            {
                foreach (Form f in Application.OpenForms.Cast<Form>().ToList())
                    if (f.GetType().Name == "MessageBoxForm") { texts.Add(f.Controls.Cast<Control>().Aggregate(f.Text, (a, c) => a + "|" + c.Text)); f.Close(); }
            };
            timer.Start();
            return texts;
        }

        [Fact]
        public void Job2_DeleteByMenuAndKey_RefusedWhileSheetOpenInEditor()
        {
            using var p = new TestProject();
            var host = new HostMainForm();
            try
            {
                var tree = Open(host);
                var boxes = AnswerMessageBoxes();
                Node heizung = Find(tree.Nodes, "Heizung");
                tree.TFCI_EditClick(Menu(Find(tree.Nodes, "HK1_Grafik")), EventArgs.Empty);
                tree.TFC_DelClick(Menu(heizung), EventArgs.Empty);
                Assert.Single(boxes);
                Assert.NotNull(Find(tree.Nodes, "Heizung"));

                foreach (Form f in Application.OpenForms.Cast<Form>().Where(f => f is SVGLibEditor.DlgXamlVecEditor).ToList()) f.Close();
                tree.TFC_DelClick(Menu(Find(tree.Nodes, "Lueftung")), EventArgs.Empty);
                tree.SelectedNode = Find(tree.Nodes, "Heizkreis 2");
                Call(tree, "TreeViewVisuPMHierarchie_KeyUp", tree, new KeyEventArgs(Keys.Delete));
            }
            finally { host.Close(); }

            Assert.Equal("Heizung(Heizkreis 1,HK1_Grafik),Uebersicht,Anlagenbild", ShapeAfterRestart(p));
            Assert.Null(p.Plant.VISUAL_ENUM.GetDatenBlatt(Konf1, "07B85273-0D60-49D8-B241-5948100EFA12"));
        }
    
        /// <summary>Drags node over (and drops it on) the point in the upper or lower half of target, through the tree's inner view.</summary>
        private static DragDropEffects Drag(TreeViewVisuPMHierarchie tree, Node node, Node target, bool bLowerHalf, bool bDrop)
        {
            for (Node p = target.Parent; p != null; p = p.Parent) p.Expand();
            Application.DoEvents();
            var r = target.Bounds;
            var pt = tree.PointToScreen(new System.Drawing.Point(r.X + 5, bLowerHalf ? r.Bottom - 2 : r.Top + 2));
            var e = new DragEventArgs(new DataObject(node), 0, pt.X, pt.Y, DragDropEffects.Move, DragDropEffects.None);
            object inner = Field(tree, typeof(TreeControl), "Tree");
            typeof(Control).GetMethod(bDrop ? "OnDragDrop" : "OnDragOver", Priv).Invoke(inner, new object[] { e });
            return e.Effect;
        }

        [Fact]
        public void Job3_MoveByDragAndDrop_MarkerShown_OwnSubtreeAndOutsideRefused()
        {
            using var p = new TestProject();
            var host = new HostMainForm();
            try
            {
                var tree = Open(host);
                Node plan = Find(tree.Nodes, "Uebersicht"), target = Find(tree.Nodes, "Heizkreis 1");
                Assert.Equal(DragDropEffects.Move, Drag(tree, plan, target, true, false));
                Assert.Equal(CDrawPlaceHolder.DrawTyp.DrawLeafBottomPlaceholders, tree.DrawPlaceHolder.Typ);
                Assert.Same(target, tree.DrawPlaceHolder.NodeOver);

                Assert.Equal(DragDropEffects.None, Drag(tree, Find(tree.Nodes, "Lueftung"), Find(tree.Nodes, "Zuluft Werte"), true, false));
                Assert.Equal(CDrawPlaceHolder.DrawTyp.DrawNothing, tree.DrawPlaceHolder.Typ);
                Assert.Equal(DragDropEffects.None, Drag(tree, Find(tree.Nodes, "Zeitprogramme"), Find(tree.Nodes, "Dashboard"), false, true));

                Assert.Equal(DragDropEffects.Move, Drag(tree, plan, target, true, true));
                Assert.Equal(CDrawPlaceHolder.DrawTyp.DrawNothing, tree.DrawPlaceHolder.Typ);
                Assert.Equal(DragDropEffects.Move, Drag(tree, Find(tree.Nodes, "Anlagenbild"), Find(tree.Nodes, "Zuluft"), true, true));
            }
            finally { host.Close(); }

            Assert.Equal("Heizung(Heizkreis 1,Uebersicht,Heizkreis 2,HK1_Grafik),Lueftung(Zuluft(Zuluft Werte,Anlagenbild),Zeitprogramme)",
                ShapeAfterRestart(p));
        }
    }
}
