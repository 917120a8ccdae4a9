/*
 * Tests of the host's configuration tree on the sample project. Open reads the tree from a private
 * field of the host's SplitterPanel, and the helpers call its mouse-up and key-up handlers
 * directly at a node's position, so no real input is sent. Plant notices go through the global
 * messenger, and each test asserts right after raising one. AnswerDialogs starts a timer that
 * answers dialogs while a click or key blocks, and Dispose stops it. Tests that change global
 * settings reset them in finally, and they close the host before reloading the project to check
 * what was stored.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Crownwood.DotNetMagic.Controls;
using GProWpfCtrlLib;
using IXRIRIO.E33_Utils.GrafPro;
using IXRIRIO.GrafPro.Bibliothek;
using IXRIRIO.GrafPro.DataBase;
using ObsaNorHost;
using Xunit;
using static ObsaNor.Tests.TestUi;
using RegDaten = IXRIRIO.GrafPro.Registry.Daten;

namespace ObsaNor.Tests
{
    /// <summary>The configuration tree (upper tree of the host) on the sample project, driven through its own handlers.</summary>
    public class ConfigTreeTests : IDisposable
    {
        /// <summary>
        /// Konf2 is assigned to station 2 and is shown as "[2]"; Konf1 is shown with the default
        /// assignment text.
        /// </summary>
        private const string Konf1 = "B0D9E417-C436-4EFA-9B85-E947F2322C61";
        private const string Konf2 = "BABF2E8E-A2B5-49F0-8313-21B6DB09766F";
        private const BindingFlags Priv = BindingFlags.NonPublic | BindingFlags.Instance;

        /// <summary>
        /// Show comes before LoadPlants so the tree has a window and a size to fill, and DoEvents
        /// runs the pending messages so layout is done before the tests measure it.
        /// </summary>
        private static TreeViewVisuPM Open(HostMainForm host)
        {
            host.Show();
            host.LoadPlants();
            Application.DoEvents();
            // The field name is looked up by reflection, so if it is renamed GetField returns null
            // and GetValue throws.
            return (TreeViewVisuPM)typeof(SplitterPanel).GetField("m_treeViewVisuCfg", Priv).GetValue(host.Tree);
        }

        private static TreeViewVisuPMHierarchie Lower(HostMainForm host) =>
            (TreeViewVisuPMHierarchie)typeof(SplitterPanel).GetField("m_treeViewVisuCfgBlaetter", Priv).GetValue(host.Tree);

        /// <summary>
        /// First throws when no child has the GUID, for example after the configuration is deleted,
        /// and every child's Tag must be a VisuTag or the cast throws.
        /// </summary>
        private static Node Konf(TreeViewVisuPM tree, string strGuid) => tree.Nodes[0].Nodes.First(n => ((VisuTag)n.Tag).Guid == strGuid);

        /// <summary>
        /// The plant name defaults to Anlage1, the plant the TestProject loads.
        /// </summary>
        private static void Raise(EventHint hint, string strName = "Anlage1", object daten = null) =>
            Globals.GrafProMessenger.RaiseSyncNotify(null, new SaPlugInEventArgs(hint, strName, 0, daten));

        private static void Click(TreeViewVisuPM tree, Node n, MouseButtons b)
        {
            // The point is 5 pixels into the node and at half its height, e.g. bounds X=20, Y=40,
            // Height=16 give (25, 48), so the handler's hit test finds this node.
            var r = n.Bounds;
            Call(tree, "TreeViewVisuPM_MouseUp", tree, new MouseEventArgs(b, 1, r.X + 5, r.Y + r.Height / 2, 0));
        }

        /// <summary>Right-clicks the node and clicks the menu entry with the text of the key; false when the entry is not offered.</summary>
        private static bool MenuClick(TreeViewVisuPM tree, Node n, string strKey)
        {
            // The right click lets the tree build the context menu for this node, which may leave
            // entries out, for example while online.
            Click(tree, n, MouseButtons.Right);
            var cm = ShownContextMenu();
            // Entries are matched by their localized text, so the key must resolve through the
            // same language manager the tree uses.
            var it = cm?.Items.Cast<ToolStripItem>().FirstOrDefault(i => i.Text == LangUtils.Manager[strKey]);
            cm?.Close();
            it?.PerformClick();
            // The result is false both when no menu is shown and when the menu lacks the entry.
            return it != null;
        }

        /// <summary>
        /// A null edit box means no label edit was started, as for the plant node.
        /// </summary>
        private static TextBox EditBox(TreeViewVisuPM tree) => (TextBox)typeof(TreeControl).GetField("_edit", Priv).GetValue(tree);

        private static void Key(TreeViewVisuPM tree, Node n, Keys key)
        {
            // The key handler gets no node, only the key, so the node must be selected first.
            tree.SelectedNode = n;
            Call(tree, "TreeViewVisuPM_KeyUp", tree, new KeyEventArgs(key));
        }

        /// <summary>Answers the dialogs that open (plain message boxes are closed; the check dialog: the given button) and records their texts.</summary>
        private List<string> AnswerDialogs(string strButton)
        {
            var texts = new List<string>();
            // It is a Windows Forms timer, so its ticks run on the UI thread, and only while
            // messages are pumped, for example inside a modal dialog's loop.
            var timer = m_timer = new Timer { Interval = 50 };
            timer.Tick += (s, e) =>
            {
                // ToList copies the open forms because closing one changes Application.OpenForms
                // during the loop.
                foreach (Form f in Application.OpenForms.Cast<Form>().ToList())
                {
                    if (f is CtrlDlgInfoAndResponse dlg)
                    {
                        texts.Add(dlg.TextInfo);
                        // Buttons are searched one level below the dialog's own controls, and
                        // First throws when no button has the given text.
                        dlg.Controls.Cast<Control>().SelectMany(c => c.Controls.OfType<Button>()).First(b => b.Text == strButton).PerformClick();
                    }
                    else if (f.GetType().Name == "MessageBoxForm")
                    {
                        // The message box form is known by its type name only, and its text is
                        // read from a private field.
                        texts.Add((string)f.GetType().GetField("msgbox_text", Priv).GetValue(f));
                        f.Close();
                    }
                }
            };
            timer.Start();
            // The list is returned at once and filled later by the ticks, so it is read only after
            // the actions that open the dialogs.
            return texts;
        }

        private Timer m_timer;

        /// <summary>
        /// m_timer is null when the test did not call AnswerDialogs.
        /// </summary>
        public void Dispose() => m_timer?.Dispose();

        /// <summary>
        /// Names are joined in the plant's list order, and a plant without configurations gives "".
        /// </summary>
        private static string Names(Anlage anl) => string.Join(",", anl.VISUAL_ENUM.GetListVisuObjects().Select(c => c.Name));

        [Fact]
        public void TreeFollowsPlantNotices_AndOnlineSwitchesEditAndDragOff()
        {
            using var p = new TestProject();
            var host = new HostMainForm();
            try
            {
                var tree = Open(host);
                // A height above 96 shows the tree was laid out to the panel and not left at a
                // default size.
                Assert.True(tree.Size == tree.Parent.ClientSize && tree.Height > 96, "the tree fills the upper panel");
                Assert.Equal("Anlage1(VKonf1 [GrafPro.FormAnlageVisu.DefaultZuordnung],VKonf2 [2])", Shape(tree.Nodes));

                // The name is changed in the data, and only the name notice makes the node show
                // it.
                p.Plant.VISUAL_ENUM.GetItemEnum(Konf2).Name = "Halle";
                Raise(EventHint.SaPlantNodeName_Changed);
                Assert.Equal("Halle [2]", Konf(tree, Konf2).Text);

                Raise(EventHint.ClearTreeView);
                Assert.Equal(0, tree.Nodes.Count);
                p.Plant.VISUAL_ENUM.CreateNewItemEnum("TF").Name = "Neu";
                // The restore notice rebuilds the tree from the plant, so the new configuration
                // appears, and it has no station, so it shows no brackets.
                Raise(EventHint.SetRestoreCheckpoit);
                Assert.Equal("Anlage1(VKonf1 [GrafPro.FormAnlageVisu.DefaultZuordnung],Halle [2],Neu)", Shape(tree.Nodes));
                Raise(EventHint.ClearTreeView);
                // Undo also rebuilds a cleared tree, here with all three configurations.
                Raise(EventHint.UndoDataAction);
                Assert.Equal(3, tree.Nodes[0].Nodes.Count);

                // the navigation notice selects the configuration of the GUID: the host opens its form
                Raise(EventHint.SaPlantPropertieChanged, null, new NavToVisuObject { KonfigurationsGuid = Konf2, DatenBlattGuid = "1B796A17-C920-4D6D-A850-4450A1A4AC10" });
                Assert.Equal("Anlage1 / Halle", ((Form)host.OpenForms.Last().IFrmView).Text);
                Assert.Equal(Konf2, RegDaten.GProPropVisu.GUID_Konfig);

                // The flag is set before the notice because the tree reads it while handling the
                // notice, turning off drop and label edit and dropping the delete entry.
                Globals.OnlineBetrieb = true;
                Raise(EventHint.SaOnlineStatus_ChangedStart);
                Assert.False(tree.AllowDrop || tree.AutoEdit);
                Assert.False(MenuClick(tree, Konf(tree, Konf2), "GrafPro.ViewVisuPM.MenuDelConfig"));
                Globals.OnlineBetrieb = false;
                Raise(EventHint.SaOnlineStatus_ChangedEnd);
                Assert.True(tree.AllowDrop && tree.AutoEdit);
            }
            finally { Globals.OnlineBetrieb = false; host.Close(); }
        }

        [Fact]
        public void AddConfiguration_NumberedAfterHighest_StoredAndOfferedOnlyBelowLimit()
        {
            using var p = new TestProject();
            // With the highest number at 7 the new name is VKonf8, not one more than the count of
            // two.
            p.Plant.VISUAL_ENUM.GetItemEnum(Konf2).Name = "VKonf7";
            uint uiMax = RegDaten.VisualCfgSubTyp;
            // With the limit at 3, the third configuration fills it and the add entry is no longer
            // offered. The old limit is restored in finally.
            RegDaten.VisualCfgSubTyp = 3;
            var host = new HostMainForm();
            try
            {
                var tree = Open(host);
                Assert.True(MenuClick(tree, tree.Nodes[0], "GrafPro.ViewVisuPM.MenuAddTabConfig"));
                Assert.Equal("VKonf8", EditBox(tree).Text);
                EndLabelEdit(tree, null);   // the default name is kept
                Assert.Equal("VKonf8", tree.Nodes[0].Nodes[2].Text);
                Assert.False(MenuClick(tree, tree.Nodes[0], "GrafPro.ViewVisuPM.MenuAddTabConfig"));
            }
            finally { RegDaten.VisualCfgSubTyp = uiMax; host.Close(); }

            // The reload reads the stored file: the new configuration has type TF and station 0,
            // not assigned.
            CSaGPItemVisuObjektEnum neu = p.Reload().VISUAL_ENUM.GetListVisuObjects().Last();
            Assert.Equal("VKonf8 TF 0", neu.Name + " " + neu.Typ + " " + new IXRIRIO.GrafPro.BACnet.Ixririo_BACnetXmlAtt(neu.Eigenschaften).GetBACnetProp("AssocToStation"));
        }

        [Fact]
        public void Rename_BadNameRefused_GoodNameTrimmedAndStored_PlantNotEditable()
        {
            using var p = new TestProject();
            var host = new HostMainForm();
            try
            {
                var tree = Open(host);
                // F2 on the plant node opens no edit box.
                Key(tree, tree.Nodes[0], Keys.F2);
                Assert.Null(EditBox(tree));

                Node n = Konf(tree, Konf2);
                Key(tree, n, Keys.F2);
                Assert.Equal("VKonf2", EditBox(tree).Text);   // without the station
                // "Halle/2" is refused, so the text stays unchanged.
                EndLabelEdit(tree, "Halle/2");
                Assert.Equal("VKonf2 [2]", n.Text);
                Key(tree, n, Keys.F2);
                // An empty name is refused too, and the stored name stays VKonf2.
                EndLabelEdit(tree, "");
                Assert.Equal("VKonf2", p.Reload().VISUAL_ENUM.GetItemEnum(Konf2).Name);

                Key(tree, n, Keys.F2);
                EndLabelEdit(tree, "  Halle 2 ");
                Assert.Equal("Halle 2 [2]", n.Text);
            }
            finally { host.Close(); }
            Assert.Equal("VKonf1,Halle 2", Names(p.Reload()));
        }

        // With two plants the tree shows the last loaded; a change in it is stored in that plant's file.
        [Fact]
        public void TwoPlants_RenameIsStoredInTheShownPlant()
        {
            using var p = new TestProject();
            // The copy differs only in the plant name, so Anlage2 has the same configurations and
            // GUIDs as Anlage1.
            System.IO.File.WriteAllText(System.IO.Path.Combine(p.Folder, "Anlage2.json"),
                System.IO.File.ReadAllText(System.IO.Path.Combine(p.Folder, "Anlage1.json")).Replace("\"Name\": \"Anlage1\"", "\"Name\": \"Anlage2\""));
            p.Reload();
            var host = new HostMainForm();
            try
            {
                var tree = Open(host);
                Assert.Equal("Anlage2", tree.Nodes[0].Text);
                Key(tree, Konf(tree, Konf2), Keys.F2);
                EndLabelEdit(tree, "Nord");
            }
            finally { host.Close(); }
            p.Reload();
            // The rename is found in Anlage2, not in Anlage1.
            Assert.Equal("VKonf1,Nord", Names(IXRIRIO.GrafPro.Daten.GetProjekt("Anlage2")));
        }

        [Fact]
        public void DeleteByMenuAndKey_RefusedWhileGraphicOpenInEditor()
        {
            using var p = new TestProject();
            var host = new HostMainForm();
            try
            {
                var tree = Open(host);
                // 0x21000001 has top byte 0x21 = 33, a graphic; while it is open in the editor,
                // deleting a configuration is refused.
                var dlg = host.OpenEditor("Anlage1", 0x21000001, null);
                // No check dialog is expected here; the timer closes the two refusal message boxes
                // and keeps their texts.
                var texts = AnswerDialogs("");
                Assert.True(MenuClick(tree, Konf(tree, Konf2), "GrafPro.ViewVisuPM.MenuDelConfig"));
                // A Yes answer to the delete key's question makes sure the refusal comes from the
                // open graphic.
                MessageBoxEx.Answer = _ => DialogResult.Yes;
                Key(tree, Konf(tree, Konf1), Keys.Delete);
                Assert.All(texts, t => Assert.Contains("GrafPro.FormVisuGrid.KnotenWirdEditiert", t));
                Assert.Equal(2, texts.Count);
                Assert.Equal(2, tree.Nodes[0].Nodes.Count);
                dlg.Close();

                // With the editor closed, No to the question keeps the configuration.
                MessageBoxEx.Answer = _ => DialogResult.No;
                Key(tree, Konf(tree, Konf1), Keys.Delete);
                Assert.Equal(2, tree.Nodes[0].Nodes.Count);
                MessageBoxEx.Answer = _ => DialogResult.Yes;
                Assert.True(MenuClick(tree, Konf(tree, Konf2), "GrafPro.ViewVisuPM.MenuDelConfig"));
                Key(tree, Konf(tree, Konf1), Keys.Delete);
                Assert.Equal("Anlage1", Shape(tree.Nodes));
            }
            finally { host.Close(); }
            // Both deletions were stored, so the reloaded plant has no configurations.
            Assert.Equal("", Names(p.Reload()));
        }

        [Fact]
        public void SelectConfiguration_HostOpensItsFormAndLowerTreeShowsItsPages()
        {
            using var p = new TestProject();
            var host = new HostMainForm();
            try
            {
                var tree = Open(host);
                // A left click opens the configuration's CVS form and fills the lower tree with
                // its pages.
                Click(tree, Konf(tree, Konf2), MouseButtons.Left);
                var f = host.OpenForms.Last();
                Assert.Equal("CVS Anlage1 / VKonf2", ((SaPluginInterface.ISaFrmVisuView)f).Ident + " " + ((Form)f.IFrmView).Text);
                Assert.Equal("VKonf2", Lower(host).Nodes[0].Text);
                Assert.Equal("Allgemein", Lower(host).Nodes[0].Nodes[0].Nodes[0].Text);
                Assert.Equal(Konf2, RegDaten.GProPropVisu.GUID_Konfig);

                // Clicking the plant opens the AVS form and empties the lower tree.
                Click(tree, tree.Nodes[0], MouseButtons.Left);
                Assert.Equal("AVS", ((SaPluginInterface.ISaFrmVisuView)host.OpenForms.Last()).Ident);
                Assert.Equal(0, Lower(host).Nodes.Count);   // the plant shows no configuration's pages
            }
            finally { host.Close(); }
        }

        [Fact]
        public void CheckProcessView_ListsUnusedOfClickedConfiguration_YesDeletesAndStores()
        {
            using var p = new TestProject();
            p.Plant.VISUAL_ENUM.GetItemEnum(Konf2).DeleteItemData("1B796A17-C920-4D6D-A850-4450A1A4AC10");   // a page of the hierarchy without its sheet
            var host = new HostMainForm();
            List<string> texts;
            try
            {
                var tree = Open(host);
                Key(tree, Konf(tree, Konf2), Keys.F2);
                EndLabelEdit(tree, "Halle 2");      // the check names the configuration by its new name
                // Yes in the check dialog deletes what it lists; Single below requires that
                // exactly one dialog appeared.
                texts = AnswerDialogs("$VEC_BtnYes");
                Assert.True(MenuClick(tree, Konf(tree, Konf2), "GrafPro.ViewVisuPM.MenuCheckProcessview"));
            }
            finally { host.Close(); }

            // Alt_Plan is not in the hierarchy of VKonf2; the graphic Reserve is used by no configuration,
            // HK1_Grafik is used by VKonf1 only and stays
            string info = texts.Single();
            Assert.Contains("Halle 2", info);
            Assert.Contains("Alt_Plan", info);
            Assert.Contains("Reserve", info);
            Assert.DoesNotContain("HK1_Grafik", info);
            Anlage anl = p.Reload();
            Assert.Null(anl.VISUAL_ENUM.GetItemEnum(Konf2).GetDatenBlatt("2C096749-9D8B-4B80-822D-E195472FC494"));
            Assert.Null(anl.VISUAL_ENUM.GetItemGrafik(0x21000005));
            Assert.NotNull(anl.VISUAL_ENUM.GetItemGrafik(0x21000002));
            // VKonf1 keeps all 15 sheets, so only the clicked configuration is cleaned.
            Assert.Equal(15, anl.VISUAL_ENUM.GetItemEnum(Konf1).GetListDatenBlaetter().Count);
        }
    }
}
