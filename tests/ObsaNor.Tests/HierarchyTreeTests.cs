/*
 * Tests the host's lower page-hierarchy tree on the sample project. Open shows the host, loads the
 * plants and selects Konf1 in the upper tree; the tests then right-click nodes, walk context menus
 * by translated text, drag nodes and answer dialogs, all through private handlers reached by
 * reflection. The tree is compared as a shape string (names, with children in parentheses).
 * ShapeAfterRestart reloads the project into a fresh host, so each test checks what was stored and
 * not only what was shown. MessageBoxes and OnDialog poll the open forms on a 50 ms timer, because
 * modal dialogs block the test until they are answered.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Crownwood.DotNetMagic.Controls;
using IXRIRIO.E33_Utils.GrafPro;
using IXRIRIO.GrafPro.Bibliothek;
using ObsaNorHost;
using Xunit;
using static ObsaNor.Tests.TestUi;

namespace ObsaNor.Tests
{
    /// <summary>The page hierarchy tree (lower tree of the host) on the sample project, driven through its own handlers.</summary>
    public class HierarchyTreeTests
    {
        private const string Konf1 = "B0D9E417-C436-4EFA-9B85-E947F2322C61";
        private const string Web = "DBF3B77F-D0B1-41ED-B576-941584FD984D";
        private const BindingFlags Priv = BindingFlags.NonPublic | BindingFlags.Instance;

        /// <summary>
        /// Reads a private field declared on t; a subclass type would not find it.
        /// </summary>
        private static object Field(object o, Type t, string name) => t.GetField(name, Priv).GetValue(o);

        /// <summary>Shows the host and selects the configuration in the upper tree, as the user does.</summary>
        private static TreeViewVisuPMHierarchie Open(HostMainForm host)
        {
            host.Show();
            host.LoadPlants();
            // The two trees are private fields of the host's SplitterPanel: the configuration tree
            // above and the page hierarchy below.
            var upper = (TreeViewVisuPM)Field(host.Tree, typeof(SplitterPanel), "m_treeViewVisuCfg");
            var tree = (TreeViewVisuPMHierarchie)Field(host.Tree, typeof(SplitterPanel), "m_treeViewVisuCfgBlaetter");
            // Picks the Konf1 node under the first plant by the Guid in its tag, and clicks it as
            // the user does, which fills the lower tree.
            Click(upper, "TreeViewVisuPM_MouseUp", upper.Nodes[0].Nodes.First(n => ((VisuTag)n.Tag).Guid == Konf1), MouseButtons.Left);
            return tree;
        }

        private static void Click(TreeControl tc, string strHandler, Node n, MouseButtons b)
        {
            // Collapsed ancestors are expanded and laid out first, so the node has real bounds to
            // click in.
            for (Node p = n.Parent; p != null; p = p.Parent) p.Expand();
            Application.DoEvents();
            var r = n.Bounds;
            // Clicks 5 pixels in from the left edge, at the vertical middle of the node.
            Call(tc, strHandler, tc, new MouseEventArgs(b, 1, r.X + 5, r.Y + r.Height / 2, 0));
        }

        private static void Select(TreeViewVisuPMHierarchie tree, Node n) => Click(tree, "TreeViewVisuPMHierarchie_MouseUp", n, MouseButtons.Left);

        /// <summary>Right-clicks the node and gives the context menu the tree shows.</summary>
        private static ContextMenuStrip RightClick(TreeViewVisuPMHierarchie tree, Node n)
        {
            Click(tree, "TreeViewVisuPMHierarchie_MouseUp", n, MouseButtons.Right);
            return ShownContextMenu();
        }

        /// <summary>Item of the menu level with the text of the key.</summary>
        private static ToolStripItem Item(ToolStripItemCollection items, string strKey) =>
            items.Cast<ToolStripItem>().FirstOrDefault(it => it.Text == LangUtils.Manager[strKey]);

        /// <summary>Right-clicks the node and clicks the menu entry (path through submenus).</summary>
        private static void MenuClick(TreeViewVisuPMHierarchie tree, string strNode, params string[] path)
        {
            var cm = RightClick(tree, Find(tree.Nodes, strNode));
            ToolStripItemCollection items = cm.Items;
            ToolStripItem it = null;
            // Each key must name an enabled item on the current level. A non-menu item leaves
            // items null, so a further key fails. The path needs at least one key.
            foreach (string strKey in path)
            {
                it = items != null ? Item(items, strKey) : null;
                Assert.True(it != null && it.Enabled, strKey + " on " + strNode);
                items = (it as ToolStripMenuItem)?.DropDownItems;
            }
            // Only the last item is clicked, and the menu is closed afterwards so later right
            // clicks start from a closed menu.
            it.PerformClick();
            cm.Close();
        }

        /// <summary>
        /// Depth-first and in order, it returns the first node with this text, or null. Texts
        /// therefore need to be unique where tests look them up.
        /// </summary>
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

        /// <summary>
        /// The first child of the configuration node, which holds the user's pages the shape
        /// assertions look at.
        /// </summary>
        private static Node Container(TreeViewVisuPMHierarchie tree) => tree.Nodes[0].Nodes[0];

        /// <summary>Shape of the stored hierarchy of Konf1 after a restart, as the tree shows it.</summary>
        private static string ShapeAfterRestart(TestProject p)
        {
            p.Reload();
            var host = new HostMainForm();
            // The host is closed even if Open or Shape throws, so no form outlives the test.
            try { return Shape(Container(Open(host)).Nodes); }
            finally { host.Close(); }
        }

        [Fact]
        public void SelectingConfigurationShowsPagesAndSelectingPageOpensItsForm()
        {
            using var p = new TestProject();
            var host = new HostMainForm();
            try
            {
                var tree = Open(host);
                Assert.Equal("VKonf1", tree.Nodes[0].Text);
                Assert.Equal("Heizung(Heizkreis 1,Heizkreis 2,HK1_Grafik),Lueftung(Zuluft(Zuluft Werte),Zeitprogramme),Uebersicht,Anlagenbild",
                    Shape(Container(tree).Nodes));
                // The shortcut and dashboard groups show their language keys as node texts.
                Assert.Equal("$ProzView_Shortcuts_SollIst,$ProzView_Shortcuts_Timepgm,$ProzView_Shortcuts_KL", Shape(tree.Nodes[0].Nodes[1].Nodes));
                Assert.Equal("$ProzView_DashboardExt,$ProzView_WebGrafiken", Shape(tree.Nodes[0].Nodes[2].Nodes));

                // Selects the node and reports the ident and title of the form the host opened
                // last.
                string Opened(string text)
                {
                    Select(tree, Find(tree.Nodes, text));
                    var f = host.OpenForms.Last();
                    return ((SaPluginInterface.ISaFrmVisuView)f).Ident + " " + ((Form)f.IFrmView).Text;
                }
                Assert.Equal("PTK Anlage1 / VKonf1 / Heizung/Heizkreis 1", Opened("Heizkreis 1"));
                // the structure form (UTK, KTK, KGK) shows the level of the selected container
                string Level(string text)
                {
                    // For containers the structure form opens; row 2, cell 0 of its grid holds the
                    // level, which is empty for the plain container Zuluft.
                    Opened(text);
                    var f = (FormVisuStruct)host.OpenForms.Last().IFrmView;
                    return ((IXRIRIO.MSGrid.CGridTextCell)((IXRIRIO.MSGrid.CMSGrid)Field(f, typeof(FormVisuStruct), "m_cmsGrid")).rows[2].cells[0]).Value;
                }
                Assert.Equal("$ProzView_CoustomHierarchy", Level("$ProzView_CoustomHierarchy"));
                Assert.Equal("$ProzView_Shortcuts", Level("$ProzView_Shortcuts"));
                Assert.Equal("", Level("Zuluft"));
                Assert.Equal("CTK", Opened("$ProzView_Shortcuts_KL").Split(' ')[0]);
                Assert.Equal("WG", Opened("$ProzView_WebGrafiken").Split(' ')[0]);

                // a notice of a changed description rebuilds the tree from the stored data, expanded nodes stay open
                Find(tree.Nodes, "Zuluft").Expand();
                p.Plant.VISUAL_ENUM.GetDatenBlatt(Konf1, "07B85273-0D60-49D8-B241-5948100EFA12").Name = "Zuluft Messwerte";
                // The description-changed notice for Anlage1 makes the tree rebuild from the
                // stored data, where the sheet now has its new name.
                Globals.GrafProMessenger.RaiseSyncNotify(null, new SaPlugInEventArgs(EventHint.VISU_DIRTY_CHANGED_DESCRIPTION, "Anlage1"));
                Assert.True(Find(tree.Nodes, "Zuluft Messwerte").Parent.IsExpanded);
            }
            finally { host.Close(); }
        }

        [Fact]
        public void AddDuplicateAndNameNodes_StoredAndShownAfterRestart()
        {
            using var p = new TestProject();
            var host = new HostMainForm();
            try
            {
                var tree = Open(host);
                Node container = Container(tree);
                // Each add starts a label edit, and EndLabelEdit commits the name typed for the
                // new node.
                MenuClick(tree, container.Text, "GrafPro.ViewVisuHierarchie.MenueAddKnoten");
                EndLabelEdit(tree, "Kessel");
                MenuClick(tree, "Kessel", "GrafPro.ViewVisuHierarchie.MenueAddPlan");
                EndLabelEdit(tree, "Kessel Werte");
                // The inserted graphic gets a generated number, which the regex below replaces
                // with X before comparing.
                MenuClick(tree, "Kessel", "GrafPro.ViewCmInsertGrafik");
                // The duplicate appears as Kessel_CPY and, as the final shape shows, contains the
                // plan but not the graphic.
                MenuClick(tree, "Kessel", "GrafPro.ViewVisuHierarchie.MenueDupKnoten");

                // rename with F2; a name outside ZS_NAME is refused
                tree.SelectedNode = Find(tree.Nodes, "Uebersicht");
                // F2 starts a label edit on the selected node; the name with '/' is rejected and
                // the old text stays.
                Call(tree, "TreeViewVisuPMHierarchie_KeyUp", tree, new KeyEventArgs(Keys.F2));
                EndLabelEdit(tree, "Ueber/sicht");
                Assert.Equal("Uebersicht", tree.SelectedNode.Text);
                Call(tree, "TreeViewVisuPMHierarchie_KeyUp", tree, new KeyEventArgs(Keys.F2));
                EndLabelEdit(tree, "Gesamt");
            }
            finally { host.Close(); }

            // The rename, both added nodes and the duplicate are all stored and come back in this
            // order.
            Assert.Equal("Heizung(Heizkreis 1,Heizkreis 2,HK1_Grafik),Lueftung(Zuluft(Zuluft Werte),Zeitprogramme),Gesamt,Anlagenbild,"
                + "Kessel(Kessel_GrafikX,Kessel Werte),Kessel_CPY(Kessel Werte)",
                System.Text.RegularExpressions.Regex.Replace(ShapeAfterRestart(p), @"Kessel_Grafik\d+", "Kessel_GrafikX"));
        }
    
        /// <summary>Answers (Yes/OK) the plain WinForms message boxes, which MessageBoxEx.Answer does not reach, and records their texts.</summary>
        private sealed class MessageBoxes : IDisposable
        {
            /// <summary>
            /// Each entry is the box title followed by its controls' texts, joined with '|'.
            /// </summary>
            public readonly System.Collections.Generic.List<string> Texts = new System.Collections.Generic.List<string>();
            private readonly Timer m_timer = new Timer { Interval = 50 };

            public MessageBoxes()
            {
                m_timer.Tick += (s, e) =>
                {
                    // The timer ticks only while a message loop runs, such as the modal loop of a
                    // shown box. ToList takes a snapshot because clicking closes forms while they
                    // are being enumerated.
                    foreach (Form f in Application.OpenForms.Cast<Form>().Where(f => f.GetType().Name == "MessageBoxForm").ToList())
                    {
                        Texts.Add(f.Controls.Cast<Control>().Aggregate(f.Text, (a, c) => a + "|" + c.Text));
                        var yes = f.Controls.OfType<Button>().FirstOrDefault(b => b.DialogResult == DialogResult.Yes || b.DialogResult == DialogResult.OK);
                        // Boxes without a Yes or OK button are closed instead.
                        if (yes != null) yes.PerformClick(); else f.Close();
                    }
                };
                m_timer.Start();
            }

            /// <summary>
            /// Disposing stops the timer, so boxes after the using block are no longer answered.
            /// </summary>
            public void Dispose() => m_timer.Dispose();
        }

        [Fact]
        public void DeleteByMenuAndKey_RefusedWhileSheetOpenInEditor()
        {
            using var p = new TestProject();
            var host = new HostMainForm();
            try
            {
                var tree = Open(host);
                using var boxes = new MessageBoxes();
                // Opens HK1_Grafik in the editor, which makes deleting its parent Heizung refused
                // with a single box.
                MenuClick(tree, "HK1_Grafik", "GrafPro.BtnEinstellungen");
                MenuClick(tree, "Heizung", "GrafPro.ViewVisuHierarchie.MenueDelKnoten");
                Assert.Single(boxes.Texts);
                Assert.NotNull(Find(tree.Nodes, "Heizung"));

                // With the editors closed, deletes succeed: Lueftung through the menu and
                // Heizkreis 2 with the Delete key.
                foreach (Form f in Application.OpenForms.Cast<Form>().Where(f => f is SVGLibEditor.DlgXamlVecEditor).ToList()) f.Close();
                MenuClick(tree, "Lueftung", "GrafPro.ViewVisuHierarchie.MenueDelKnoten");
                tree.SelectedNode = Find(tree.Nodes, "Heizkreis 2");
                Call(tree, "TreeViewVisuPMHierarchie_KeyUp", tree, new KeyEventArgs(Keys.Delete));
            }
            finally { host.Close(); }

            Assert.Equal("Heizung(Heizkreis 1,HK1_Grafik),Uebersicht,Anlagenbild", ShapeAfterRestart(p));
            // The deleted Zuluft sheet is gone from the stored configuration, not only from the
            // tree.
            Assert.Null(p.Plant.VISUAL_ENUM.GetDatenBlatt(Konf1, "07B85273-0D60-49D8-B241-5948100EFA12"));
        }
    
        /// <summary>Drags node over (and drops it on) the point in the upper or lower half of target, through the tree's inner view.</summary>
        private static DragDropEffects Drag(TreeViewVisuPMHierarchie tree, Node node, Node target, bool bLowerHalf, bool bDrop)
        {
            // Ancestors are expanded and laid out so the target has real bounds.
            for (Node p = target.Parent; p != null; p = p.Parent) p.Expand();
            Application.DoEvents();
            var r = target.Bounds;
            // Aims 2 pixels inside the top or bottom edge; the half of the row decides where the
            // marker is drawn and where the node lands.
            var pt = tree.PointToScreen(new System.Drawing.Point(r.X + 5, bLowerHalf ? r.Bottom - 2 : r.Top + 2));
            var e = new DragEventArgs(new DataObject(node), 0, pt.X, pt.Y, DragDropEffects.Move, DragDropEffects.None);
            object inner = Field(tree, typeof(TreeControl), "Tree");
            // Calls the protected handler on the tree's inner control, which is the control that
            // receives drags. The result is the effect its handlers set.
            typeof(Control).GetMethod(bDrop ? "OnDragDrop" : "OnDragOver", Priv).Invoke(inner, new object[] { e });
            return e.Effect;
        }

        [Fact]
        public void MoveByDragAndDrop_MarkerShown_OwnSubtreeAndOutsideRefused()
        {
            using var p = new TestProject();
            var host = new HostMainForm();
            try
            {
                var tree = Open(host);
                Node plan = Find(tree.Nodes, "Uebersicht"), target = Find(tree.Nodes, "Heizkreis 1");
                // Hovering over the lower half of a leaf allows a move and draws the placeholder
                // below that node.
                Assert.Equal(DragDropEffects.Move, Drag(tree, plan, target, true, false));
                Assert.Equal(CDrawPlaceHolder.DrawTyp.DrawLeafBottomPlaceholders, tree.DrawPlaceHolder.Typ);
                Assert.Same(target, tree.DrawPlaceHolder.NodeOver);

                // Dragging Lueftung onto its own descendant is refused, and no marker is drawn.
                Assert.Equal(DragDropEffects.None, Drag(tree, Find(tree.Nodes, "Lueftung"), Find(tree.Nodes, "Zuluft Werte"), true, false));
                Assert.Equal(CDrawPlaceHolder.DrawTyp.DrawNothing, tree.DrawPlaceHolder.Typ);
                // Dropping onto a dashboard node outside the page hierarchy is refused as well.
                Assert.Equal(DragDropEffects.None, Drag(tree, Find(tree.Nodes, "Zeitprogramme"), Find(tree.Nodes, "$ProzView_DashboardExt"), false, true));

                // A successful drop clears the marker and moves Uebersicht under Heizkreis 1's
                // parent, just after it.
                Assert.Equal(DragDropEffects.Move, Drag(tree, plan, target, true, true));
                Assert.Equal(CDrawPlaceHolder.DrawTyp.DrawNothing, tree.DrawPlaceHolder.Typ);
                Assert.Equal(DragDropEffects.Move, Drag(tree, Find(tree.Nodes, "Anlagenbild"), Find(tree.Nodes, "Zuluft"), true, true));
            }
            finally { host.Close(); }

            Assert.Equal("Heizung(Heizkreis 1,Uebersicht,Heizkreis 2,HK1_Grafik),Lueftung(Zuluft(Zuluft Werte,Anlagenbild),Zeitprogramme)",
                ShapeAfterRestart(p));
        }
    
        // A drag started on a node whose tooltip shows (the pointer rested on it): no tooltip is up in the drag loop, where it
        // would cover the rows below.
        [Fact]
        public void DragOfHoveredNode_ItsTooltipHiddenForTheDrag()
        {
            using var p = new TestProject();
            var host = new HostMainForm();
            try
            {
                var tree = Open(host);
                var inner = (TreeView)Field(tree, typeof(TreeControl), "Tree");
                // A private field of Mono's TreeView that holds the tooltip while one is shown.
                FieldInfo shown = typeof(TreeView).GetField("tooltip_currently_showing", Priv);  // Mono's TreeView
                var node = (TreeNode)typeof(Node).GetField("TN", Priv).GetValue(Find(tree.Nodes, "Heizkreis 1"));
                node.Parent.Expand();
                Application.DoEvents();
                // Moving the mouse over the node makes the tree show its tooltip, which the
                // assertion confirms before the drag.
                typeof(Control).GetMethod("OnMouseMove", Priv).Invoke(inner, new object[] { new MouseEventArgs(MouseButtons.None, 0, node.Bounds.X + 5, node.Bounds.Y + 2, 0) });
                Assert.NotNull(shown.GetValue(inner));

                // the tree's own handler calls DoDragDrop, which waits for the mouse: a handler in its place looks into the drag
                tree.NodeDrag -= (StartDragEventHandler)Delegate.CreateDelegate(typeof(StartDragEventHandler), tree, typeof(TreeViewVisuPMHierarchie).GetMethod("TreeViewPM_NodeDrag", Priv));
                object inDrag = "";
                tree.NodeDrag += (tc, e) => inDrag = shown.GetValue(inner);
                // OnItemDrag raises NodeDrag; the replacement handler records whether a tooltip is
                // still shown at that point.
                typeof(TreeView).GetMethod("OnItemDrag", Priv).Invoke(inner, new object[] { new ItemDragEventArgs(MouseButtons.Left, node) });
                Assert.Null(inDrag);
            }
            finally { host.Close(); }
        }

        /// <summary>Runs work on the next dialog of type T once it is shown (modal dialogs block the caller).</summary>
        private static void OnDialog<T>(Action<T> work) where T : Form
        {
            // Polls every 50 ms from the message loop, so the check also runs inside a modal
            // dialog's loop.
            var timer = new Timer { Interval = 50 };
            int iTicks = 0;
            timer.Tick += (s, e) =>
            {
                T dlg = Application.OpenForms.OfType<T>().FirstOrDefault();
                // Stops after the dialog is found or after about 200 ticks (roughly 10 seconds),
                // so a dialog that never opens leaves no timer running.
                if (dlg != null || ++iTicks > 200) timer.Dispose();
                if (dlg != null) work(dlg);
            };
            timer.Start();
        }

        private static void ChooseRole(TreeViewVisuPMHierarchie tree, string strNode, string strRoleKey)
        {
            // Choosing an entry in the role combo, the first item of the role submenu, applies
            // that role to the node.
            var cm = RightClick(tree, Find(tree.Nodes, strNode));
            var role = (ToolStripMenuItem)Item(cm.Items, "GrafPro.FormVisuGrid.Benutzerrolle");
            ((ToolStripComboBox)role.DropDownItems[0]).SelectedItem = LangUtils.Manager[strRoleKey];
            cm.Close();
        }

        [Fact]
        public void RolesVisibilityRuleAndComment_Stored()
        {
            using var p = new TestProject();
            var host = new HostMainForm();
            try
            {
                var tree = Open(host);
                ChooseRole(tree, "Heizkreis 1", "$SecRole_Service");
                ChooseRole(tree, "HK1_Grafik", "$SecRole_Bediener");
                ChooseRole(tree, "$ProzView_Dashboard", "$SecRole_Administrator");

                // Registered before the menu click, because the dialog is modal and MenuClick does
                // not return until it closes.
                OnDialog<SaPluginInterface.DlgEditVisiDependency>(d =>
                {
                    d.Controls.OfType<FlowLayoutPanel>().SelectMany(f => f.Controls.OfType<Button>()).First(b => b.Text == "Neu").PerformClick();
                    d.VisiDependency.ID = 0x15000001;
                    d.VisiDependency.VisuMask = 3;
                    d.DialogResult = DialogResult.OK;
                });
                MenuClick(tree, "Heizkreis 1", "GrafPro.BtnEditRuleVisibilityPV");

                OnDialog<SVGLibEditor.DlgEditMultiLanguageComment>(d =>
                {
                    // The comment is entered as JSON with the text for "de"; the tooltip and the
                    // stored comment both show it.
                    d.Controls.OfType<TextBox>().Single().Text = "{\"DefaultKommentar\":{\"de\":\"Kreis eins\"}}";
                    d.Controls.OfType<FlowLayoutPanel>().Single().Controls.OfType<Button>().First(b => b.Text == "OK").PerformClick();
                });
                MenuClick(tree, "Heizkreis 1", "PlugInHW.MenueComment");
                Assert.Contains("Kreis eins", Find(tree.Nodes, "Heizkreis 1").Tooltip);
            }
            finally { host.Close(); }

            var plant = p.Reload();
            var sheet = plant.VISUAL_ENUM.GetDatenBlatt(Konf1, "D2080717-2035-4659-B5E4-83FC10A928EB");
            // Heizkreis 1's sheet stores role value 2. The rule is stored hex-encoded in the
            // VisibilityDependency property and decoded here as JSON.
            Assert.Equal(2, sheet.SecurityRole.Value);
            Assert.Equal("Kreis eins", sheet.Kommentar);
            string rule = IXRIRIO.E33_Utils.SFU.DecodeFromHexString(new IXRIRIO.GrafPro.BACnet.Ixririo_BACnetXmlAtt(sheet.Eigenschaften).GetBACnetProp("VisibilityDependency"));
            var dep = Newtonsoft.Json.JsonConvert.DeserializeObject<IXRIRIO.GrafPro.DataBase.DpInfo.SourceDpVisibilityDependency>(rule);
            Assert.Equal((0x15000001u, 3u), (dep.ID, dep.VisuMask));
            // HK1_Grafik stores role 1 and the dashboard role 3, matching the roles chosen above.
            Assert.Equal(1, plant.VISUAL_ENUM.GetItemGrafik(0x21000002).SecurityRole.Value);
            Assert.Equal(3, FormVisuDashboard.GetUserRoleDashboard(plant.VISUAL_ENUM.GetItemEnum(Konf1)).Value);
        }

        [Fact]
        public void AutoConfigurationItsUpdateAndGraphicCheck()
        {
            using var p = new TestProject();
            var host = new HostMainForm();
            try
            {
                var tree = Open(host);
                using var boxes = new MessageBoxes();
                MenuClick(tree, "VKonf1", "GrafPro.ViewVisuHierarchie.MenueCreateAutoConfig");
                // The existing hierarchy is replaced only after one confirmation box, which
                // MessageBoxes answers.
                Assert.Single(boxes.Texts); // the existing hierarchy is replaced only after asking
                Assert.Equal("Heizung(HK1,HK2),Lueftung(Zuluft)", Shape(Container(tree).Nodes));

                // after the import: a new data point of HK2 and a new element HK3 with one data point
                var fb = p.Plant.FbCfg;
                // Simulates an import: HK2 gets one new data point, and a new element HK3 gets a
                // block with one data point. The update then adds these.
                fb.SIG.Items.Add(new IXRIRIO.GrafPro.Datentypen.CSaGPItemDatenpunkt { Id = 0x15000010, Name = "HK2_TRL", Source = 83886082 });
                fb.PM.Items.Add(new CSaGProItemFbProzessModell { ID = 6, Name = "HK3", TypeKnoten = TypeKnotenProzessModell.element, ArrayIDs = new[] { 1 } });
                fb.Funktionsbausteine.Add(new IXRIRIO.GrafPro.Datentypen.CSaGPItemFunktionsbaustein { Id = 83886090, Name = "HK3_Regler", IdPlan = 6 });
                fb.SIG.Items.Add(new IXRIRIO.GrafPro.Datentypen.CSaGPItemDatenpunkt { Id = 0x15000011, Name = "HK3_TVL", Source = 83886090 });
                MenuClick(tree, "VKonf1", "GrafPro.ViewVisuHierarchie.MenueUpdateAutoConfig");

                // graphic check: Web_Info's animation V2 shows a data point that no longer exists
                fb.SIG.Items.RemoveAll(d => d.Id == 0x18000002);
                MenuClick(tree, "$ProzView_Dashboard", "GrafPro.ViewVisuHierarchie.MenueCheckGraphicConfiguration");
            }
            finally { host.Close(); }

            Assert.Equal("Heizung(HK1,HK2,HK3),Lueftung(Zuluft)", ShapeAfterRestart(p));
            var cfg = p.Plant.VISUAL_ENUM.GetItemEnum(Konf1);
            string Ids(string strName) => string.Join(",", FormVisuGrid.DeserializeVisuData(cfg.GetListDatenBlaetter().Single(d => d.Name == strName).VisuCfgValue)
                .Cast<ItemDpVisuGrid>().Select(i => i.ID.ToString("X")));
            Assert.Equal("15000002,15000004,1A000001,15000010", Ids("HK2"));
            Assert.Equal("15000011", Ids("HK3"));
            // The graphics of the replaced sheets are collected into the web graphics folder, and
            // no graphic sheet remains in the configuration.
            Assert.Equal("21000004,21000001,21000002,21000001", Ids("$ProzView_WebGrafiken")); // graphics of the old sheets into the folder
            Assert.DoesNotContain(cfg.GetListDatenBlaetter(), d => d.IsGrafik);
            var anim = new SA_GProManageDpLib.ListConfiguredAnimation(p.Plant.VISUAL_ENUM.GetItemGrafik(0x21000004).VisuConfiguredDP).Data[""].Tab;
            Assert.Equal((false, true), (anim["V1"].Deleted, anim["V2"].Deleted));
        }
    
        [Fact]
        public void GraphicEditFormatsMoveIntoFolderAndDelete()
        {
            using var p = new TestProject();
            var host = new HostMainForm();
            // The drawing typed into the editor, which is expected back unchanged as the graphic's
            // stored data.
            string strEdited = "<GraphicWorkSheet Version=\"1.0\" Format=\"\" Width=\"1920\" Height=\"1080\"><GraphicContentControlItem Id=\"T9\" Kind=\"Text\" Bounds=\"1 2 3 4\" /></GraphicWorkSheet>";
            try
            {
                var tree = Open(host);
                // Opens the graphic's original format in the editor; OK stores the edited drawing.
                MenuClick(tree, "Anlagenbild", "GrafPro.BtnEinstellungen", "GrafPro.BtnEinstellungen_Original");
                var editor = Application.OpenForms.OfType<SVGLibEditor.DlgXamlVecEditor>().Single();
                ((TextBox)Field(editor, editor.GetType(), "m_txtData")).Text = strEdited;
                editor.Controls.OfType<FlowLayoutPanel>().Single().Controls.OfType<Button>().First(b => b.Text == "OK").PerformClick();

                // Adds a GE6611 format and removes the 6610 panel format. Moving into the folder
                // then splits the graphic by format, as the assertions below show.
                MenuClick(tree, "Anlagenbild", "GrafPro.VisuGrid.MenuInsertNewGrafik", "GE6611 21:9 (2560 x 1080)");
                MenuClick(tree, "Anlagenbild", "GrafPro.VisuGrid.MenuDelGrafik", "Panel 6610 (800 x 480)");
                MenuClick(tree, "Anlagenbild", "GrafPro.VisuGrid.MenuMoveGrafik");
                MenuClick(tree, "HK1_Grafik", "GrafPro.VisuGrid.MenuDelGrafik");
            }
            finally { host.Close(); }

            Assert.Equal("Heizung(Heizkreis 1,Heizkreis 2),Lueftung(Zuluft(Zuluft Werte),Zeitprogramme),Uebersicht", ShapeAfterRestart(p));
            var ve = p.Plant.VISUAL_ENUM;
            var web = ve.GetItemGrafik(0x21000001);
            // The web part keeps the edited drawing, is named Anlagenbild_WEB and has no further
            // formats.
            Assert.Equal(("Anlagenbild_WEB", strEdited, ""), (web.Name, web.VisuCfg, string.Join(",", web.VisuCfgExt.GetListMultiDisplayFormatObjectGrafik())));
            var inFolder = FormVisuGrafik.GetAllGrafikObjectInFolder(ve.GetDatenBlatt(Konf1, Web)).Select(i => ve.GetItemGrafik(i.ID).Name);
            Assert.Equal(new[] { "Web_Info", "Anlagenbild_WEB" }, inFolder);
            var g6611 = FormVisuGrafik.GetAllGrafikObjectInFolder(ve.GetDatenBlatt(Konf1, "4E7D691A-DA56-465A-A2F9-16705E615ABC")).Select(i => ve.GetItemGrafik(i.ID)).Last();
            // The GE6611 part goes last into the dashboard sheet's folder as Anlagenbild_6611.
            Assert.Equal(("Anlagenbild_6611", "BEA0415A-1B2A-4CB3-AB45-A184467BBC78"), (g6611.Name, string.Join(",", g6611.VisuCfgExt.GetListMultiDisplayFormatObjectGrafik())));
            // Deleting HK1_Grafik removes both the graphic object and its sheet.
            Assert.Null(ve.GetItemGrafik(0x21000002));
            Assert.Null(ve.GetDatenBlatt(Konf1, "15D09D04-6CB2-47F6-B400-DFD25AE0D6DD"));
        }
    }
}
