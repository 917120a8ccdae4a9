/*
 * UI tests that open table pages (PTK) and shortcut lists (CTK) through a host form, drive them as
 * a user would through context menus, selector drop-downs, modal dialogs, drags and messenger
 * notices, and then reload the project to check what was stored. The helpers reach private fields
 * and handlers by reflection. RightClick selects rows and raises the list's MouseUp so the form
 * builds its menu, Choose applies a selector drop-down, and WithDialog answers a blocking modal
 * dialog from a timer. Stored reads a sheet's row IDs from the plant's serialized data, either on
 * the live plant or after Reload. Each host is recorded and closed in Dispose.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using IXRIRIO.E33_Utils;
using IXRIRIO.E33_Utils.GrafPro;
using IXRIRIO.GrafPro.Bibliothek;
using IXRIRIO.GrafPro.DataBase;
using IXRIRIO.GrafPro.Datentypen;
using IXRIRIO.TimeprogrammEditor;
using Newtonsoft.Json;
using ObsaNorHost;
using SA_GProManageDpLib;
using SaPluginInterface;
using SVGLibEditor;
using Xunit;
using static ObsaNor.Tests.TestUi;

namespace ObsaNor.Tests
{
    /// <summary>Table pages (PTK, FormVisuGrid) and shortcut lists (CTK, FormVisuShortcut), opened by the host.</summary>
    public class TablePageTests : IDisposable
    {
        /// <summary>
        /// xUnit makes a new instance for each test and disposes it afterwards, so this list only
        /// ever holds one test's hosts.
        /// </summary>
        private readonly List<HostMainForm> m_hosts = new List<HostMainForm>();

        public void Dispose()
        {
            foreach (HostMainForm host in m_hosts)
                host.Close();                                               // closes the forms and their messenger clients
        }

        /// <summary>
        /// Configuration key passed to OpenForm and used to look up sheets and properties; the
        /// other keys name sheets, shortcut lists or display definitions.
        /// </summary>
        const string Konf = "B0D9E417-C436-4EFA-9B85-E947F2322C61";
        const string SheetHK1 = "D2080717-2035-4659-B5E4-83FC10A928EB";    // Heizung/Heizkreis 1
        const string SheetHK2 = "B16DE8D9-5E4A-44FC-9B39-877F26BF272A";    // Heizung/Heizkreis 2
        const string SheetWeb = "DBF3B77F-D0B1-41ED-B576-941584FD984D";
        const string SheetDash = "4E7D691A-DA56-465A-A2F9-16705E615ABC";
        const string ShortSollIst = "7FF7448E-0703-4CF2-903C-52F7F7D7D6D4";
        const string ShortTimepgm = "FE4A2BC1-ADB9-47D1-8373-A3575C0A41D9";
        const string ShortKL = "D1A75621-5088-4A58-BEA5-FA26FF8B37D0";
        /// <summary>
        /// Display definition keys; the format sub-menus label their entries with
        /// Display.GetDisplayDefinition(key).ToString(), so tests find entries by that text.
        /// </summary>
        const string Panel6610 = "8C3D2E91-47A5-4F0B-B6E2-91D7A4C35B08";
        const string GE6611 = "BEA0415A-1B2A-4CB3-AB45-A184467BBC78";
        /// <summary>
        /// IDs of HK1 rows used throughout: HK1_TVL, HK1_TVL_SW, HK1_KL and the graphic
        /// Anlagenbild.
        /// </summary>
        const uint TVL = 0x15000001, TVL_SW = 0x17000001, KL = 0x22000001, Bild = 0x21000001;

        #region Helpers: the form as the user drives it
        /// <summary>
        /// Walks from the runtime type up through its base types because GetField with Instance
        /// does not return private fields declared on a base class; the first type that has the
        /// name wins, and a missing field throws MissingFieldException.
        /// </summary>
        static T Field<T>(object o, string name)
        {
            for (Type t = o.GetType(); t != null; t = t.BaseType)
            {
                FieldInfo fi = t.GetField(name, BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance);
                if (fi != null) return (T)fi.GetValue(o);
            }
            throw new MissingFieldException(name);
        }
        /// <summary>
        /// Looks only on the given type, so the caller passes the declaring type, as Drag does with
        /// ListViewWithReordering.
        /// </summary>
        static void Set(object o, Type t, string name, object value) => t.GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).SetValue(o, value);
        static object CallOn(Type t, object o, string name, params object[] args) =>
            t.GetMethod(name, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(o, args);
        /// <summary>
        /// The rows list of both PTK and CTK forms.
        /// </summary>
        static ListView Lv(Form f) => Field<ListView>(f, "listViewVisuDP");
        /// <summary>
        /// Throws when no row has that text, which fails the test at the lookup.
        /// </summary>
        static ListViewItem Row(Form f, string name) => Lv(f).Items.Cast<ListViewItem>().First(i => i.Text == name);
        static string[] Names(Form f) => Lv(f).Items.Cast<ListViewItem>().Select(i => i.Text).ToArray();
        /// <summary>
        /// Column meanings from the asserts: 0 name, 1 comment, 2 and 3 flags, 4 ID, 5 role, 7
        /// visibility rule.
        /// </summary>
        static string Col(Form f, string name, int col) => Row(f, name).SubItems[col].Text;
        /// <summary>
        /// Menu texts and role cells are compared against this lookup rather than against fixed
        /// strings.
        /// </summary>
        static string L(string key) => LangUtils.Manager[key];

        /// <summary>
        /// The ident picks the form kind (PTK or CTK); HostVisuData names the plant, Konf and the
        /// sheet or shortcut list, and IFrmView is the opened form.
        /// </summary>
        static Form Open(HostMainForm host, string ident, string sheet) =>
            (Form)host.OpenForm(ident, "Anlage1", new HostVisuData("Anlage1", Konf, sheet)).IFrmView;

        /// <summary>
        /// Shown before use so the forms it opens have a visible owner; recorded for Dispose.
        /// </summary>
        HostMainForm Host()
        {
            var host = new HostMainForm();
            host.Show();
            m_hosts.Add(host);
            return host;
        }

        /// <summary>Selects the rows and right-clicks the first (or below the last row); gives the context menu shown.</summary>
        static ContextMenuStrip RightClick(Form f, params string[] rows)
        {
            ListView lv = Lv(f);
            // Without this, a menu left open by an earlier RightClick would still be the one
            // ShownContextMenu finds.
            ShownContextMenu()?.Close();                                    // the click closes the menu still shown
            // Selection is set exactly: listed rows selected, all others cleared; no rows clears
            // the selection.
            foreach (ListViewItem i in lv.Items) i.Selected = rows.Contains(i.Text);
            // With no rows the click lands 5 px above the client bottom, e.g. (5, 195) for a 200
            // px high list, below the last row of a short list.
            Point pt = rows.Length > 0 ? Center(Row(f, rows[0]).Bounds) : new Point(5, lv.ClientSize.Height - 5);
            // A right-button MouseUp makes the form build and show its context menu for the
            // current selection.
            Call(f, "listViewVisuDP_MouseUp", lv, new MouseEventArgs(MouseButtons.Right, 1, pt.X, pt.Y, 0));
            return ShownContextMenu();
        }
        /// <summary>
        /// Integer halves: Rectangle(0, 20, 100, 17) gives (50, 28).
        /// </summary>
        static Point Center(Rectangle r) => new Point(r.X + r.Width / 2, r.Y + r.Height / 2);

        /// <summary>
        /// Matches the translated text of the key; Sub matches a literal text such as a display
        /// definition name.
        /// </summary>
        static ToolStripMenuItem Item(ToolStrip menu, string key) =>
            menu.Items.OfType<ToolStripMenuItem>().First(i => i.Text == L(key));
        static ToolStripMenuItem Sub(ToolStripMenuItem mi, string text) =>
            mi.DropDownItems.OfType<ToolStripMenuItem>().First(i => i.Text == text);

        /// <summary>Opens the selector drop-down of a menu item, selects the named entries and applies them.</summary>
        static void Choose(ToolStripMenuItem mi, params string[] names)
        {
            // An insert entry inside the add sub-menu is only visible while its parent's drop-down
            // is open.
            if (mi.OwnerItem is ToolStripMenuItem parent)
                parent.ShowDropDown();                                      // "add data point" sub-menu
            Assert.True(mi.Visible);                                        // shown, not a blank gap
            mi.ShowDropDown();
            // The entry's drop-down hosts a data point selector; entries are selected by exact
            // text and its private Apply inserts them.
            InterfaceDpSelector sel = ((ToolStripDropDownContainer)mi.DropDown).Selector;
            ListView list = Field<ListView>(sel, "m_list");
            foreach (ListViewItem i in list.Items) i.Selected = names.Contains(i.Text);
            Call(sel, "Apply");
        }

        /// <summary>Runs action while a timer answers the first open dialog of type T with edit and its result.</summary>
        static void WithDialog<T>(Action<T> edit, DialogResult result, Action action, Func<T, bool> which = null) where T : Form
        {
            var timer = new Timer { Interval = 50 };
            timer.Tick += (s, e) =>
            {
                // Only modal forms are taken, optionally filtered by which; the action blocks in
                // that dialog's ShowDialog while the timer ticks in its message loop.
                T dlg = Application.OpenForms.OfType<T>().FirstOrDefault(d => d.Modal && (which == null || which(d)));
                if (dlg == null) return;
                timer.Stop();
                edit(dlg);
                // Setting DialogResult on a modal form closes it and makes ShowDialog return that
                // value.
                dlg.DialogResult = result;
            };
            timer.Start();
            // The timer is stopped and disposed even when the action throws; if no matching dialog
            // ever opens, edit is never called.
            try { action(); } finally { timer.Stop(); timer.Dispose(); }
        }
        /// <summary>
        /// Any modal message box form found by its type name is answered with OK, e.g. a delete
        /// confirmation.
        /// </summary>
        static void WithMessageBox(Action action) =>
            WithDialog<Form>(d => { }, DialogResult.OK, action, d => d.GetType().Name == "MessageBoxForm");

        /// <summary>
        /// IDs in stored row order; on p.Plant it shows what the form wrote to the plant, after
        /// Reload what reached the file.
        /// </summary>
        static List<uint> Stored(Anlage anl, string sheet) =>
            FormVisuGrid.DeserializeVisuDataWithTypedList(anl.VISUAL_ENUM.GetDatenBlatt(Konf, sheet).VisuCfgValue).Select(i => i.ID).ToList();

        /// <summary>Records the notices of the messenger.</summary>
        class Listener : IMessengerNotify, IDisposable
        {
            public readonly List<SaPlugInEventArgs> Got = new List<SaPlugInEventArgs>();
            private readonly GpMessengerClient m_client;
            public Listener() { m_client = Globals.GrafProMessenger.CreateClient(this); }
            public uint ClientMessengerNotify(object source, SaPlugInEventArgs args, bool b) { Got.Add(args); return 0; }
            public void Dispose() => m_client.Terminate();
        }
        #endregion

        // Rows of a data sheet with name, comment, archive / limit flags, role and visibility rule; path in the title.
        [Fact]
        public void Ptk_ShowsRowsWithFlagsRoleRuleAndPathInTitle()
        {
            // The setup gives HK1_TVL the archive and limit flags and a visibility rule, and
            // HK1_TVL_SW only the alarm flag, before the form is opened.
            using var p = new TestProject();
            ((CSaGPItemDatenpunkt)p.Plant.FbCfg.DP(TVL)).Properties = "<ANALOG_VALUE Units=\"$dim_grad_c\" Arch=\"1\" Limit_Enable=\"1\"/>";
            ((CSaGPItemParameter)p.Plant.FbCfg.DP(TVL_SW)).Properties = "<ANALOG_VALUE Alarm_Value_Enable=\"1\"/>";
            // The rule table is serialized with type names and hex-encoded into the
            // configuration's VisibilityDependency property, keyed by the row's data point ID.
            var rules = new Dictionary<uint, DpInfo.SourceDpVisibilityDependency> { { TVL, new DpInfo.SourceDpVisibilityDependency { ID = 0x18000001, VisuMask = 1 } } };
            string json = JsonConvert.SerializeObject(rules, new JsonSerializerSettings { TypeNameHandling = TypeNameHandling.All });
            p.Plant.VISUAL_ENUM.GetItemEnum(Konf).Eigenschaften = "<PROPERTIES VisibilityDependency=\"" + SFU.EncodeToHexString(json) + "\"/>";

            Form f = Open(Host(), "PTK", SheetHK1);

            Assert.Equal(new[] { "HK1_TVL", "HK1_TVL_SW", "HK1_BA", "HK1_KL", "HK1_KL_PKT", "Anlagenbild" }, Names(f));
            // Worked case: Arch=1 gives Ja in column 2 and Limit_Enable=1 Ja in column 3;
            // HK1_TVL_SW without Arch shows Nein then Ja from Alarm_Value_Enable.
            Assert.Equal(new[] { "HK1_TVL", "Vorlauftemperatur HK1", L("$PDF_Flag_Ja"), L("$PDF_Flag_Ja"), "0x15000001", L("$SecRole_Jeder"), "", "0x18000001" },
                         Row(f, "HK1_TVL").SubItems.Cast<ListViewItem.ListViewSubItem>().Select(s => s.Text));
            Assert.Equal(new[] { L("$PDF_Flag_Nein"), L("$PDF_Flag_Ja"), L("$SecRole_Service"), "" }, new[] { Col(f, "HK1_TVL_SW", 2), Col(f, "HK1_TVL_SW", 3), Col(f, "HK1_TVL_SW", 5), Col(f, "HK1_TVL_SW", 7) });
            Assert.Equal("Heizkurve HK1", Col(f, "HK1_KL", 1));
            Assert.Equal("Uebersicht der Anlage", Col(f, "Anlagenbild", 1));
            // Title is plant / configuration / sheet path.
            Assert.Equal("Anlage1 / VKonf1 / Heizung/Heizkreis 1", f.Text);
        }

        // Data points through the selector drop-downs, a new graphic, a display format for a graphic.
        [Fact]
        public void Ptk_AddsDataPointsGraphicAndDisplayFormat()
        {
            using var p = new TestProject();
            Form f = Open(Host(), "PTK", SheetHK2);

            // A click below the last row builds the menu whose insert entries the Choose calls
            // reach through their fields.
            RightClick(f);
            Choose(Field<ToolStripMenuItem>(f, "toolStripInsertParaEx"), "LUE_TZU_SW");
            Choose(Field<ToolStripMenuItem>(f, "toolStripInsertSigEx"), "WMZ_Energie", "HK1_PU");
            RightClick(f);                                              // the entries work in every later popup too
            Choose(Field<ToolStripMenuItem>(f, "toolStripInsertCalendar"), "KAL_Ferien");
            Choose(Field<ToolStripMenuItem>(f, "toolStripInsertKennlinie"), "HK2_KL");
            RightClick(f, "HK2_TVL");                                   // inserted before the clicked row
            // The new graphic goes before the selected HK2_TVL, so it is row 0.
            Field<ToolStripMenuItem>(f, "toolStripInsertGrafik").PerformClick();
            uint idNew = ((ItemDpVisuGrid)Lv(f).Items[0].Tag).ID;
            ContextMenuStrip menu = RightClick(f, Lv(f).Items[0].Text);
            // Picking a display definition in this sub-menu adds that format to the selected
            // graphic.
            Sub(Item(menu, "GrafPro.VisuGrid.MenuInsertNewGrafik"), Display.GetDisplayDefinition(Panel6610).ToString()).PerformClick();

            Anlage anl = p.Reload();
            Assert.Equal(new uint[] { idNew, 0x15000002, 0x1A000001, 0x17000002, 0x15000004, 0x18000001, 0x2A000002, 0x22000002 }, Stored(anl, SheetHK2));
            // The top byte of an ID is its kind; for example 0x21000001 >> 24 gives 0x21.
            Assert.Equal((uint)IDKenner.Grafik, idNew >> 24);
            Assert.Equal(new[] { Panel6610 }, anl.VISUAL_ENUM.GetItemGrafik(idNew).VisuCfgExt.GetListMultiDisplayFormatObjectGrafik());
            Assert.Equal("KAL_Ferien", Col(f, "KAL_Ferien", 0));
        }

        // Properties dialog of a data point, the editor for a graphic, curve properties, visibility rule.
        [Fact]
        public void Ptk_EditsRowsThroughHostDialogs()
        {
            using var p = new TestProject();
            HostMainForm host = Host();
            Form f = Open(host, "PTK", SheetHK1);

            RightClick(f, "HK1_TVL");
            // The dialog edits WorkingCopy; on OK the change reaches both the row and the plant,
            // as the asserts after Reload show.
            WithDialog<Dlg_DpProp>(d => ((CSaGPItemDatenpunkt)d.WorkingCopy).Kommentar = "Vorlauf neu", DialogResult.OK,
                () => Call(f, "listViewVisuDP_MouseDoubleClick", Lv(f), new MouseEventArgs(MouseButtons.Left, 2, 0, 0, 0)));
            Assert.Equal("Vorlauf neu", Col(f, "HK1_TVL", 1));

            WithDialog<Dlg_GeneralValue>(d => Field<TextBox>(d, "m_tbKommentar").Text = "Kurve neu", DialogResult.OK,
                () => Item(RightClick(f, "HK1_KL"), "GrafPro.BtnEinstellungen").PerformClick());
            Assert.Equal("Kurve neu", Col(f, "HK1_KL", 1));

            WithDialog<DlgEditVisiDependency>(d =>
            {
                // SetRule is private and sets the rule the dialog returns on OK.
                Call(d, "SetRule", new DpInfo.SourceDpVisibilityDependency { ID = 0x18000001, VisuMask = 2 });
            }, DialogResult.OK, () => Item(RightClick(f, "HK1_TVL"), "GrafPro.BtnEditRuleVisibilityPV").PerformClick());
            Assert.Equal("0x18000001", Col(f, "HK1_TVL", 7));

            Sub(Item(RightClick(f, "Anlagenbild"), "GrafPro.BtnEinstellungen"), L("GrafPro.BtnEinstellungen_Original")).PerformClick();
            // PerformClick has returned while the editor is still open, so it opens modeless; ID
            // Bild and an empty Format mean the original drawing.
            Assert.Contains(Application.OpenForms.OfType<DlgXamlVecEditor>(), d => d.ID == Bild && d.Format == "");

            Anlage anl = p.Reload();
            Assert.Equal("Vorlauf neu", ((CSaGPItemDatenpunkt)anl.FbCfg.DP(TVL)).Kommentar);
            Assert.Equal("Kurve neu", anl.FbCfg.Kennlinie[KL].Kommentar);
            Assert.Contains("VisibilityDependency", anl.VISUAL_ENUM.GetItemEnum(Konf).Eigenschaften);
            // A fresh host reading the stored configuration shows the rule too.
            Assert.Equal("0x18000001", Col(Open(Host(), "PTK", SheetHK1), "HK1_TVL", 7));
        }

        // Role of one row (graphic) and of a multi-selection.
        [Fact]
        public void Ptk_SetsRoleOfOneRowAndOfASelection()
        {
            using var p = new TestProject();
            Form f = Open(Host(), "PTK", SheetHK1);

            // The role entry's first drop-down item is a combo box; choosing an item applies the
            // role at once to the selected rows.
            var combo = (ToolStripComboBox)Item(RightClick(f, "Anlagenbild"), "GrafPro.FormVisuGrid.Benutzerrolle").DropDownItems[0];
            combo.SelectedItem = L("$SecRole_Service");
            Assert.Equal(L("$SecRole_Service"), Col(f, "Anlagenbild", 5));

            // Four rows of different kinds (data point, signal, curve, graphic) get one role
            // together.
            combo = (ToolStripComboBox)Item(RightClick(f, "HK1_TVL", "HK1_BA", "HK1_KL", "Anlagenbild"), "GrafPro.FormVisuGrid.Benutzerrolle").DropDownItems[0];
            combo.SelectedItem = L("$SecRole_Bediener");
            Assert.Equal(new[] { L("$SecRole_Bediener"), L("$SecRole_Bediener") }, new[] { Col(f, "HK1_TVL", 5), Col(f, "Anlagenbild", 5) });

            Anlage anl = p.Reload();
            // Data points store the role as a number (Bediener is 1 here, Service 2 in the notice
            // test), graphics and curves as the language key.
            Assert.Equal(1, ((CSaGPItemDatenpunkt)anl.FbCfg.DP(TVL)).Benutzerrolle);
            // 0x18000003 is HK1_BA, third in both the name list and the stored IDs.
            Assert.Equal(1, ((CSaGPItemDatenpunkt)anl.FbCfg.DP(0x18000003)).Benutzerrolle);
            Assert.Equal("$SecRole_Bediener", anl.VISUAL_ENUM.GetItemGrafik(Bild).SecurityRole.Key);
            Assert.Equal("$SecRole_Bediener", anl.FbCfg.Kennlinie[0x22000001].SecurityRole.Key);   // the curve HK1_KL
        }

        // Delete rows (a graphic open in the editor stays), delete one display format.
        [Fact]
        public void Ptk_DeletesRowsButKeepsGraphicOpenInEditorAndDeletesOneFormat()
        {
            using var p = new TestProject();
            HostMainForm host = Host();
            Form f = Open(host, "PTK", SheetHK1);
            // With Bild open in the editor, the delete below must keep that row.
            host.OpenEditor("Anlage1", Bild, null);

            ContextMenuStrip menu = RightClick(f, "HK1_TVL", "HK1_KL", "Anlagenbild");
            WithMessageBox(() => Item(menu, "GrafPro.VisuGrid.MenuDelDP").PerformClick());
            // Of the three selected rows only Anlagenbild stays.
            Assert.Equal(new[] { "HK1_TVL_SW", "HK1_BA", "HK1_KL_PKT", "Anlagenbild" }, Names(f));

            menu = RightClick(f, "Anlagenbild");
            // Removes Panel6610, the graphic's only format, leaving the list empty.
            Sub(Item(menu, "GrafPro.VisuGrid.MenuDelGrafik"), Display.GetDisplayDefinition(Panel6610).ToString()).PerformClick();

            Anlage anl = p.Reload();
            Assert.Equal(new uint[] { TVL_SW, 0x18000003, 0x04000001, Bild }, Stored(anl, SheetHK1));
            Assert.Empty(anl.VISUAL_ENUM.GetItemGrafik(Bild).VisuCfgExt.GetListMultiDisplayFormatObjectGrafik());
        }

        // Move a graphic into the web folder sheet; navigate to a data point.
        [Fact]
        public void Ptk_MovesGraphicToWebFolderAndNavigatesToDataPoint()
        {
            using var p = new TestProject();
            Form f = Open(Host(), "PTK", SheetHK1);
            using var listener = new Listener();

            Item(RightClick(f, "HK1_TVL"), "GrafPro.VisuGrid.MenuNavToDP").PerformClick();
            // Up to 100 rounds of 20 ms, about two seconds, pumping messages so the asynchronous
            // request can arrive.
            for (int i = 0; i < 100 && !listener.Got.Any(a => a.Hint == EventHint.RequestPlanLoading); i++)
            {
                Application.DoEvents();                                     // the plan request goes out asynchronously
                System.Threading.Thread.Sleep(20);
            }
            SaPlugInEventArgs nav = listener.Got.First(a => a.Hint == EventHint.RequestPlanLoading);
            Assert.Equal(2, nav.Nr);                                        // plan of HK1_Regler, where HK1_TVL comes from
            Assert.Contains(listener.Got, a => a.Hint == EventHint.ActivatePlanDocument);

            Item(RightClick(f, "Anlagenbild"), "GrafPro.VisuGrid.MenuMoveGrafik").PerformClick();

            Anlage anl = p.Reload();
            Assert.DoesNotContain(Bild, Stored(anl, SheetHK1));
            // The moved graphic is appended after the web sheet's own row.
            Assert.Equal(new uint[] { 0x21000004, Bild }, Stored(anl, SheetWeb));
        }

        // Reorder by drag and by column sort; Ctrl-drag copies a graphic; stored and there after a restart.
        [Fact]
        public void Ptk_ReordersByDragAndSortAndCtrlDragCopiesGraphic()
        {
            using var p = new TestProject();
            Form f = Open(Host(), "PTK", SheetHK1);

            // the cells of a moved or copied row are drawn on its row
            void CellsOnRow(ListViewItem row) => Assert.All(row.SubItems.Cast<ListViewItem.ListViewSubItem>(), s => Assert.Equal(row.Bounds.Y, s.Bounds.Y));
            // Without Ctrl the dragged row moves in front of the target row.
            Drag(f, new[] { "Anlagenbild" }, "HK1_TVL", false);
            Assert.Equal(new uint[] { Bild, TVL, TVL_SW, 0x18000003, KL, 0x04000001 }, Stored(p.Plant, SheetHK1));
            CellsOnRow(Row(f, "Anlagenbild"));

            // With Ctrl a copy named CPY1_Anlagenbild goes in front of HK1_KL, at index 4; the
            // original stays at row 0.
            Drag(f, new[] { "Anlagenbild" }, "HK1_KL", true);
            // Read from the live plant: the drop already wrote the new order.
            uint idCopy = Stored(p.Plant, SheetHK1)[4];
            Assert.Equal("CPY1_Anlagenbild", Names(f)[4]);
            CellsOnRow(Row(f, "CPY1_Anlagenbild"));

            // A click on column 0 sorts by name and stores that order, as the IDs after Reload
            // show.
            Lv(f).GetType().GetMethod("OnColumnClick", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(Lv(f), new object[] { new ColumnClickEventArgs(0) });

            Anlage anl = p.Reload();
            Assert.Equal(new uint[] { Bild, idCopy, 0x18000003, KL, 0x04000001, TVL, TVL_SW }, Stored(anl, SheetHK1));
            Assert.Equal("CPY1_Anlagenbild", anl.VISUAL_ENUM.GetItemGrafik(idCopy).Name);
            Assert.Equal(new[] { "Anlagenbild", "CPY1_Anlagenbild", "HK1_BA", "HK1_KL", "HK1_KL_PKT", "HK1_TVL", "HK1_TVL_SW" },
                         Names(Open(Host(), "PTK", SheetHK1)));
        }

        /// <summary>
        /// A drag from the rows onto the target row: the list's drag state as its ItemDrag sets it (DoDragDrop itself
        /// waits for the mouse), then DragEnter, DragOver and, unless DragOver refused, DragDrop as Mono's drag loop calls
        /// them (KeyState 0, Ctrl only in the keyboard state). Gives the effect of the drag.
        /// </summary>
        static DragDropEffects Drag(Form f, string[] rows, string target, bool bCtrl)
        {
            // Drag state is set as ItemDrag would set it, and the handlers are then called
            // directly, because DoDragDrop would wait for real mouse input.
            ListView lv = Lv(f);
            Type t = typeof(ListViewWithReordering);
            List<ListViewItem> dragged = rows.Select(r => Row(f, r)).ToList();
            Set(lv, t, "m_listSelectedViewItem", dragged);
            Set(lv, t, "m_strDraggedGroups", "");
            // The payload carries copies of the rows' items, built with the ItemDpVisuGrid copy
            // constructor.
            var data = new FormVisuGrid.DataDragVisuGrid { ListDP = dragged.Select(i => new ItemDpVisuGrid((ItemDpVisuGrid)i.Tag)).ToList() };
            // DragEventArgs takes screen coordinates, so the target row's center is converted.
            Point pt = lv.PointToScreen(Center(Row(f, target).Bounds));
            var args = new DragEventArgs(new DataObject(data), 0, pt.X, pt.Y, DragDropEffects.Copy | DragDropEffects.Move, DragDropEffects.None);
            Action drag = () =>
            {
                CallOn(t, lv, "OnDragEnter", args);
                CallOn(t, lv, "OnDragOver", args);
                // DragOver decides the effect; None means refused, and then no drop happens.
                if (args.Effect != DragDropEffects.None)
                    CallOn(t, lv, "OnDragDrop", args);
            };
            if (bCtrl) WithCtrl(drag); else drag();
            // Callers compare this with None or Move to see whether the drag was refused.
            return args.Effect;
        }

        // Rows refresh on the notices the form handles.
        [Fact]
        public void Ptk_RowsRefreshOnNotices()
        {
            using var p = new TestProject();
            Form f = Open(Host(), "PTK", SheetHK1);
            var dp = (CSaGPItemDatenpunkt)p.Plant.FbCfg.DP(TVL);

            // The plant is changed directly; only the notice below makes the form refresh, keyed
            // by the ID as int.
            dp.Benutzerrolle = 2;
            Globals.GrafProMessenger.RaiseSyncNotify(null, new SaPlugInEventArgs(EventHint.RoleChanged, "Anlage1", 0, new Hashtable { { (int)TVL, null } }));
            Assert.Equal(L("$SecRole_Service"), Col(f, "HK1_TVL", 5));

            p.Plant.VISUAL_ENUM.GetItemGrafik(Bild).Name = "Bild neu";
            Globals.GrafProMessenger.RaiseSyncNotify(null, new SaPlugInEventArgs(EventHint.UpdateObjData, "Anlage1", 0, new Hashtable { { (int)Bild, null } }));
            Assert.Equal("Bild neu", Lv(f).Items[5].Text);

            p.Plant.FbCfg.SIG.Items.Remove(dp);                             // the data point is gone
            // A null table refreshes every row; the row whose data point is gone shows its hex ID
            // on a LightSalmon cell.
            Globals.GrafProMessenger.RaiseSyncNotify(null, new SaPlugInEventArgs(EventHint.UpdateObjData, "Anlage1", 0, null));
            Assert.Equal(Color.LightSalmon, Lv(f).Items[0].SubItems[0].BackColor);
            Assert.Equal("0x15000001", Lv(f).Items[0].Text);

            // Copying HK2's stored rows into HK1 and sending VecVisuEditorChanged reloads the
            // whole list.
            p.Plant.VISUAL_ENUM.GetDatenBlatt(Konf, SheetHK1).VisuCfgValue = p.Plant.VISUAL_ENUM.GetDatenBlatt(Konf, SheetHK2).VisuCfgValue;
            Globals.GrafProMessenger.RaiseSyncNotify(null, new SaPlugInEventArgs(EventHint.VecVisuEditorChanged, "Anlage1"));
            Assert.Equal(new[] { "HK2_TVL", "HK2_FG" }, Names(f));
        }

        // The shortcut lists: add menus by the sheet's NamePlan, rows, schedules and calendars through the host's dialogs.
        [Fact]
        public void Ctk_AddMenusByNamePlanAndCalendarsThroughHostDialog()
        {
            using var p = new TestProject();
            HostMainForm host = Host();
            Form kl = Open(host, "CTK", ShortKL);
            // A curve shortcut list offers only the curve insert entry.
            Assert.Equal(new[] { L("GrafPro.ViewCmInsertKl") }, RightClick(kl).Items.OfType<ToolStripMenuItem>().Select(i => i.Text));
            Form soll = Open(host, "CTK", ShortSollIst);
            Assert.Equal(new[] { "toolStripInsertParaEx", "toolStripInsertSigEx" },
                         Item(RightClick(soll), "GrafPro.VisuGrid.MenuAddDP").DropDownItems.Cast<ToolStripItem>().Select(i => i.Name));

            Form zp = Open(host, "CTK", ShortTimepgm);
            ToolStripMenuItem add = Item(RightClick(zp), "GrafPro.VisuGrid.MenuAddDP");
            Assert.Equal(new[] { "toolStripInsertScheduleRef", "toolStripInsertCalendar" }, add.DropDownItems.Cast<ToolStripItem>().Select(i => i.Name));
            Choose(Field<ToolStripMenuItem>(zp, "toolStripInsertCalendar"), "KAL_Ferien");
            RightClick(zp);                                             // the entries work in every later popup too
            Choose(Field<ToolStripMenuItem>(zp, "toolStripInsertScheduleRef"), "HK1_ZP");
            // The list's own calendar comes first, then the inserted entries in insert order.
            Assert.Equal(new[] { "KAL_Feiertage", "KAL_Ferien", "HK1_ZP" }, Names(zp));
            Assert.Equal(new[] { "Feiertage", L("$SecRole_Bediener") }, new[] { Col(zp, "KAL_Feiertage", 1), Col(zp, "KAL_Feiertage", 5) });

            WithDialog<DlgEditCalendarEx>(d => ((CSaGPItemCalendar)d.WorkingCopy).Kommentar = "Feiertage 2025", DialogResult.OK,
                () => Item(RightClick(zp, "KAL_Feiertage"), "GrafPro.BtnEinstellungen").PerformClick());
            Assert.Equal("Feiertage 2025", Col(zp, "KAL_Feiertage", 1));    // the row shows the edit at once

            Anlage anl = p.Reload();
            // Stored order is KAL_Feiertage, KAL_Ferien, HK1_ZP.
            Assert.Equal(new uint[] { 0x2A000001, 0x2A000002, 0x2B000002 }, Stored(anl, ShortTimepgm));
            Assert.Equal("Feiertage 2025", ((CSaGPItemCalendar)anl.FbCfg.DP(0x2A000001)).Kommentar);
        }

        // CTK: an edited row refreshes in its own list (ID key of the notice) and a graphic's role is stored.
        [Fact]
        public void Ctk_EditedRowRefreshesAndGraphicRoleIsStored()
        {
            using var p = new TestProject();
            Form f = Open(Host(), "CTK", ShortSollIst);

            RightClick(f, "HK1_TVL");
            WithDialog<Dlg_DpProp>(d => ((CSaGPItemDatenpunkt)d.WorkingCopy).Kommentar = "Vorlauf neu", DialogResult.OK,
                () => Call(f, "listViewVisuDP_MouseDoubleClick", Lv(f), new MouseEventArgs(MouseButtons.Left, 2, 0, 0, 0)));
            Assert.Equal("Vorlauf neu", Col(f, "HK1_TVL", 1));

            // With an empty selection the new graphic is appended after the list's two rows, so it
            // is row 2.
            Field<ToolStripMenuItem>(f, "toolStripInsertGrafik").PerformClick();
            ListViewItem grafik = Lv(f).Items[2];
            var combo = (ToolStripComboBox)Item(RightClick(f, grafik.Text), "GrafPro.FormVisuGrid.Benutzerrolle").DropDownItems[0];
            combo.SelectedItem = L("$SecRole_Service");
            Assert.Equal(L("$SecRole_Service"), grafik.SubItems[5].Text);

            Assert.Equal("$SecRole_Service", p.Reload().VISUAL_ENUM.GetItemGrafik(((ItemDpVisuGrid)grafik.Tag).ID).SecurityRole.Key);
        }

        // Moving a graphic that has the GE6611 format: the original (without that format) goes to the web folder as
        // NAME_WEB, a copy with an empty work sheet to the dashboard as NAME_6611.
        [Fact]
        public void Ptk_MoveOfGraphicWithGE6611FormatSplitsItIntoWebAndDashboardGraphic()
        {
            using var p = new TestProject();
            Form f = Open(Host(), "PTK", SheetHK1);
            ContextMenuStrip menu = RightClick(f, "Anlagenbild");
            // Adds GE6611 to Anlagenbild, which already has Panel6610.
            Sub(Item(menu, "GrafPro.VisuGrid.MenuInsertNewGrafik"), Display.GetDisplayDefinition(GE6611).ToString()).PerformClick();

            Item(RightClick(f, "Anlagenbild"), "GrafPro.VisuGrid.MenuMoveGrafik").PerformClick();

            Anlage anl = p.Reload();
            Assert.DoesNotContain(Bild, Stored(anl, SheetHK1));
            Assert.Equal(new uint[] { 0x21000004, Bild }, Stored(anl, SheetWeb));
            CSaGPItemVisuObjektGrafik web = anl.VISUAL_ENUM.GetItemGrafik(Bild);
            Assert.Equal("Anlagenbild_WEB", web.Name);
            // The web graphic keeps Panel6610 and drops GE6611; the dashboard copy is the last row
            // of its sheet.
            Assert.Equal(new[] { Panel6610 }, web.VisuCfgExt.GetListMultiDisplayFormatObjectGrafik());
            uint idCopy = Stored(anl, SheetDash).Last();
            Assert.Equal("Anlagenbild_6611", anl.VISUAL_ENUM.GetItemGrafik(idCopy).Name);
            Assert.Contains(GE6611, anl.VISUAL_ENUM.GetItemGrafik(idCopy).VisuCfgExt.GetListMultiDisplayFormatObjectGrafik());
        }

        // Deleting a graphic removes it from the plant and from the dashboard / web board sort lists; the other IDs stay.
        [Fact]
        public void Ptk_DeletedGraphicLeavesDashboardSortLists()
        {
            using var p = new TestProject();
            // Both sort lists hold Bild together with one other ID before the delete.
            p.Plant.VISUAL_ENUM.GetItemEnum(Konf).Eigenschaften = "<PROPERTIES SortDashboard=\"(0x21000001;0x21000003)\" SortWEBboard=\"(0x21000004;0x21000001)\"/>";
            Form f = Open(Host(), "PTK", SheetHK1);

            // The first entry of the delete sub-menu removes the graphic itself; the message box
            // is answered with OK.
            WithMessageBox(() => Item(RightClick(f, "Anlagenbild"), "GrafPro.VisuGrid.MenuDelGrafik").DropDownItems[0].PerformClick());

            Anlage anl = p.Reload();
            Assert.Null(anl.VISUAL_ENUM.GetItemGrafik(Bild));
            var att = new IXRIRIO.GrafPro.BACnet.Ixririo_BACnetXmlAtt(anl.VISUAL_ENUM.GetItemEnum(Konf).Eigenschaften);
            Assert.Equal("(0x21000003)", att.GetBACnetProp("SortDashboard"));
            Assert.Equal("(0x21000004)", att.GetBACnetProp("SortWEBboard"));
        }

        // Ctrl-drag copies only a single graphic: for a data point or several rows the drag is refused, without Ctrl
        // the same rows move.
        [Fact]
        public void Ptk_CtrlDragOfDataPointsIsRefused()
        {
            using var p = new TestProject();
            Form f = Open(Host(), "PTK", SheetHK1);

            // Ctrl-drag of a data point is refused, and so is Ctrl-drag of two rows even when one
            // is the graphic.
            Assert.Equal(DragDropEffects.None, Drag(f, new[] { "HK1_TVL" }, "HK1_KL", true));
            Assert.Equal(DragDropEffects.None, Drag(f, new[] { "HK1_TVL", "Anlagenbild" }, "HK1_KL", true));
            Assert.Equal(new[] { "HK1_TVL", "HK1_TVL_SW", "HK1_BA", "HK1_KL", "HK1_KL_PKT", "Anlagenbild" }, Names(f));
            // Still five graphics: the refused drags made no copy.
            Assert.Equal(5, p.Plant.VISUAL_ENUM.Grafiken.Count);

            Assert.Equal(DragDropEffects.Move, Drag(f, new[] { "HK1_TVL", "Anlagenbild" }, "HK1_KL", false));
            // Without Ctrl both rows move in front of HK1_KL, keeping their relative order.
            Assert.Equal(new uint[] { TVL_SW, 0x18000003, TVL, Bild, KL, 0x04000001 }, Stored(p.Reload(), SheetHK1));
        }
    }
}
