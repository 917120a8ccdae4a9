using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using GProWpfCtrlLib;
using IXRIRIO.E33_Utils.GrafPro;
using IXRIRIO.GrafPro.Bibliothek;
using IXRIRIO.GrafPro.BACnet;
using IXRIRIO.GrafPro.DataBase;
using IXRIRIO.MSGrid;
using ObsaNorHost;
using PluginAnlageVisualization;
using Xunit;

namespace ObsaNor.Tests
{
    /// <summary>Configuration (CVS), plant (AVS), structure (UTK) and node (KGK/KTK) forms, opened by the host.</summary>
    public class FormTests : IDisposable
    {
        const string Konf1 = "B0D9E417-C436-4EFA-9B85-E947F2322C61";    // AssocToStation FFFF
        const string Konf2 = "BABF2E8E-A2B5-49F0-8313-21B6DB09766F";    // AssocToStation 2
        const string SheetHeizung = "091994AD-9151-4785-8DEE-935C36D5E6C3";

        #region Helpers
        static string L(string key) => LangUtils.Manager[key];

        readonly List<HostMainForm> m_hosts = new List<HostMainForm>();

        HostMainForm Host()
        {
            var host = new HostMainForm();
            host.Show();
            m_hosts.Add(host);
            return host;
        }

        public void Dispose()
        {
            foreach (HostMainForm host in m_hosts) host.Close();
        }

        static CMSGrid Grid(Form f) => (CMSGrid)f.GetType().GetField("m_cmsGrid", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(f);

        /// <summary>Value of the grid's row, as the model holds it.</summary>
        static string Cell(Form f, int row) => ((CGridTextCell)Grid(f).rows[row].cells[0]).Value;

        static Form Cvs(HostMainForm host, string konf) => (Form)host.OpenForm("CVS", "Anlage1", new HostVisuEnum("Anlage1", konf)).IFrmView;

        /// <summary>The user picks an entry of the assignment combo (row 2).</summary>
        static void ChooseStation(Form f, string text) => Grid(f).Rows[2].Cells[0].Value = text;

        static string Prop(Anlage anl, string konf, string name) => new Ixririo_BACnetXmlAtt(anl.VISUAL_ENUM.GetItemEnum(konf).Eigenschaften).GetBACnetProp(name);
        static bool HasProp(Anlage anl, string konf, string name) => new Ixririo_BACnetXmlAtt(anl.VISUAL_ENUM.GetItemEnum(konf).Eigenschaften).IsBACnetPropAvailable(name);

        /// <summary>Double-clicks the active-CPUs cell (row 3) while a timer sets the station dialog's check marks and closes it.</summary>
        static List<string> EditCpus(Form f, bool[] check, DialogResult result)
        {
            var listed = new List<string>();
            var timer = new Timer { Interval = 50 };
            timer.Tick += (s, e) =>
            {
                var dlg = Application.OpenForms.OfType<CtrlEditActivatedStationProzessview>().FirstOrDefault(d => d.Modal);
                if (dlg == null) return;
                timer.Stop();
                CheckedListBox list = dlg.Controls.OfType<CheckedListBox>().Single();
                for (int i = 0; i < list.Items.Count; i++) { listed.Add(list.Items[i].ToString()); list.SetItemChecked(i, check[i]); }
                dlg.DialogResult = result;
            };
            timer.Start();
            try
            {
                CMSGrid grid = Grid(f);
                Rectangle r = grid.GetCellDisplayRectangle(0, 3, false);
                f.GetType().GetMethod("cmsGrid_MouseDoubleClick", BindingFlags.NonPublic | BindingFlags.Instance)
                    .Invoke(f, new object[] { grid, new MouseEventArgs(MouseButtons.Left, 2, r.X + r.Width / 2, r.Y + r.Height / 2, 0) });
            }
            finally { timer.Stop(); timer.Dispose(); }
            return listed;
        }
        #endregion

        // Plant, configuration, station assignment (with the plant's stations to choose) and active CPUs.
        [Fact]
        public void Cvs_ShowsPlantConfigurationAssignmentAndActiveCpus()
        {
            using var p = new TestProject();
            Form f = Cvs(Host(), Konf2);

            Assert.Equal(new[] { "Anlage1", "VKonf2", "2", L("GrafPro.FormAnlageVisu.AktivatedCPUs_All") }, Enumerable.Range(0, 4).Select(i => Cell(f, i)));
            var combo = (DataGridViewComboBoxCell)Grid(f).Rows[2].Cells[0];
            Assert.Equal(new object[] { L("GrafPro.FormAnlageVisu.NichtZuordnet"), L("GrafPro.FormAnlageVisu.DefaultZuordnung"), "1", "2" }, combo.Items.Cast<object>());
            Assert.True(Grid(f).rows[2].cells[0].enabled);
            Assert.Equal("Anlage1 / VKonf2", f.Text);
            Assert.Equal(f.ClientSize, Grid(f).Size);    // the designer's layout from the resx: the grid fills the form
        }

        // A station chosen in the combo is written to this configuration; the configuration that had it is freed; stored.
        [Fact]
        public void Cvs_ChoosingStation_WritesAssignmentAndFreesOtherConfiguration()
        {
            using var p = new TestProject();
            Form f = Cvs(Host(), Konf1);

            ChooseStation(f, "2");

            Anlage anl = p.Reload();
            Assert.Equal("2", Prop(anl, Konf1, "AssocToStation"));
            Assert.Equal("0", Prop(anl, Konf2, "AssocToStation"));
        }

        // Double-click on the active CPUs opens the station dialog with the plant's CPUs; the choice is stored.
        [Fact]
        public void Cvs_DoubleClickActiveCpus_EditsActivatedStationInStationDialog()
        {
            using var p = new TestProject();
            Form f = Cvs(Host(), Konf1);

            List<string> listed = EditCpus(f, new[] { true, false }, DialogResult.OK);

            Assert.Equal(new[] { "1  CPU-A  127.0.0.1", "2  CPU-B  127.0.0.2" }, listed);
            Assert.Equal("1", Cell(f, 3));
            Assert.Equal("1", Prop(p.Reload(), Konf1, "ActivatedStation"));
        }

        // AVS shows the plant, UTK plant, configuration and level; both take the notices they handle.
        [Fact]
        public void AvsAndUtk_ShowTheirDataAndReloadOnNotices()
        {
            using var p = new TestProject();
            HostMainForm host = Host();
            var list = p.Plant.VISUAL_ENUM.GetListVisuObjects().Select(c => (ISvgVisuEnum)new HostVisuEnum("Anlage1", c.KonfigurationsGuid)).ToList();
            Form avs = (Form)host.OpenForm("AVS", "Anlage1", list).IFrmView;
            Form utk = (Form)host.OpenForm("UTK", "Anlage1", new HostVisuEnum("Anlage1", Konf1)).IFrmView;

            Assert.Equal("Anlage1", Cell(avs, 0));
            Assert.Equal(new[] { "Anlage1", "VKonf1", "" }, Enumerable.Range(0, 3).Select(i => Cell(utk, i)));
            Assert.Equal(L("GrafPro.FormAnlageVisu.NameKonfigurationEbene"), Grid(utk).Rows[2].HeaderCell.Value);

            p.Plant.VISUAL_ENUM.GetItemEnum(Konf1).Name = "VKonf1neu";
            Globals.GrafProMessenger.RaiseSyncNotify(null, new SaPlugInEventArgs(EventHint.VisuChanges, "Anlage1"));
            Globals.GrafProMessenger.RaiseSyncNotify(null, new SaPlugInEventArgs(EventHint.DBI_ValueOnlineChanged, "Anlage1"));

            Assert.Equal("VKonf1neu", Cell(utk, 1));
            Assert.StartsWith("Anlage1 / VKonf1neu", utk.Text);
            Assert.Equal("Anlage1", Cell(avs, 0));
        }

        // Selecting a group (KGK) or the standard objects (KTK) in the page tree opens the node form with its data.
        [Fact]
        public void KgkAndKtk_OpenNodeFormFromPageTree()
        {
            using var p = new TestProject();
            HostMainForm host = Host();
            IXRIRIO.GrafPro.Registry.Daten.GProPropVisu.GUID_Konfig = "";      // the plant node was selected last

            var tags = new Dictionary<string, object>
            {
                { "KGK", new SaVisualCfgHint(EventHint.Hint_ProzessView_SelGrafik, 0, new VisuTagBlatt(VisuTag.tagNode.TN_GROUP, "Anlage1", Konf1, SheetHeizung), Keys.None) },
                { "KTK", new SaVisualCfgHint(EventHint.Hint_ProzessView_SelVisuStandardFolder, 0, new VisuTagKonfig(VisuTag.tagNode.TN_STANDARD, "Anlage1", Konf1, "$ProzView_Shortcuts"), Keys.None) },
            };
            foreach (var pair in tags)
            {
                Globals.GrafProMessenger.RaiseSyncNotify(null, new SaPlugInEventArgs(EventHint.Hint_VisuKonfig_SubEvent, "TreeViewVisuPMHierarchie", 0, pair.Value));
                var frm = host.OpenForms.Last();
                Form f = (Form)frm.IFrmView;
                Assert.IsType<FormVisuStruct>(f);
                Assert.Equal(new[] { "Anlage1", "VKonf1", pair.Key == "KTK" ? "$ProzView_Shortcuts" : "" }, Enumerable.Range(0, 3).Select(i => Cell(f, i)));
                Assert.StartsWith("Anlage1 / VKonf1 / ", f.Text);
            }
        }

        // Assignment rules: "not assigned" writes 0 and leaves the others alone; "default" writes FFFF and frees the one that had it.
        [Fact]
        public void Cvs_Assignment_SpecialEntries()
        {
            using var p = new TestProject();
            Form f = Cvs(Host(), Konf2);

            ChooseStation(f, L("GrafPro.FormAnlageVisu.NichtZuordnet"));
            Assert.Equal("0", Prop(p.Plant, Konf2, "AssocToStation"));
            Assert.Equal("FFFF", Prop(p.Plant, Konf1, "AssocToStation"));

            ChooseStation(f, L("GrafPro.FormAnlageVisu.DefaultZuordnung"));
            Anlage anl = p.Reload();
            Assert.Equal("FFFF", Prop(anl, Konf2, "AssocToStation"));
            Assert.Equal("0", Prop(anl, Konf1, "AssocToStation"));
        }

        // Station dialog rules: none active is stored as "", all active removes the property, cancel changes nothing.
        [Fact]
        public void Cvs_ActiveCpus_NoneAllAndCancel()
        {
            using var p = new TestProject();
            Form f = Cvs(Host(), Konf1);

            EditCpus(f, new[] { false, false }, DialogResult.OK);
            Assert.Equal("", Prop(p.Reload(), Konf1, "ActivatedStation"));
            Assert.True(HasProp(p.Plant, Konf1, "ActivatedStation"));
            Assert.Equal(L("GrafPro.FormAnlageVisu.AktivatedCPUs_None"), Cell(f, 3));

            f = Cvs(Host(), Konf1);
            EditCpus(f, new[] { true, false }, DialogResult.Cancel);
            Assert.True(HasProp(p.Reload(), Konf1, "ActivatedStation"));

            f = Cvs(Host(), Konf1);
            EditCpus(f, new[] { true, true }, DialogResult.OK);
            Assert.False(HasProp(p.Reload(), Konf1, "ActivatedStation"));
            Assert.Equal(L("GrafPro.FormAnlageVisu.AktivatedCPUs_All"), Cell(f, 3));
        }
    }
}
