/*
 * Tests the graphic list form and the editor's data proxy against the sample project. Each test
 * builds a TestProject and opens lists through a shown HostMainForm. It drives private handlers by
 * reflection as a user would, then checks the list view and, after Reload, the stored plant data.
 * The helpers reach private fields of FormVisuGrafik and ListViewWithReordering, so rows can be
 * read by group and drops can be simulated. Tests that change data close the host before
 * reloading, and then reopen the list to see what was stored.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using IXRIRIO.E33_Utils.GrafPro;
using IXRIRIO.GrafPro.Bibliothek;
using ObsaNorHost;
using SA_GProManageDpLib;
using SVGLibEditor;
using Xunit;
using static ObsaNor.Tests.TestUi;

namespace ObsaNor.Tests
{
    /// <summary>Graphic lists DSBE / WG (FormVisuGrafik), opened by the host, and the editor's data provider.</summary>
    public class GraphicListTests
    {
        /// <summary>
        /// Configuration and sheet identifiers of the sample project. Open passes the Konf values
        /// as the configuration and Dash or Web as the sheet, and GE6611 is compared with the
        /// editor's Format.
        /// </summary>
        const string Konf1 = "B0D9E417-C436-4EFA-9B85-E947F2322C61";
        const string Konf2 = "BABF2E8E-A2B5-49F0-8313-21B6DB09766F";
        const string Dash = "4E7D691A-DA56-465A-A2F9-16705E615ABC";
        const string Web = "DBF3B77F-D0B1-41ED-B576-941584FD984D";
        const string GE6611 = "BEA0415A-1B2A-4CB3-AB45-A184467BBC78";
        /// <summary>
        /// IDs of the sample's graphic objects, as GetItemGrafik takes them and as they appear in
        /// the stored sort property and folder lists.
        /// </summary>
        const uint Bild = 0x21000001, HK1 = 0x21000002, Dash6611 = 0x21000003, WebInfo = 0x21000004, Reserve = 0x21000005;
        /// <summary>
        /// Group tags of the list view. Rows filters on Group.Tag, so Own selects the sheet's own
        /// graphics and Plant the plant-wide ones.
        /// </summary>
        const string Own = "$VEC_Groups_Grafik", Plant = "$VEC_Groups_AnlagenGrafik";

        #region Helpers: the form as the user drives it
        /// <summary>
        /// GetField with NonPublic|Instance finds only fields declared on t, so t must be the
        /// declaring type, not a subclass. A wrong name yields a null FieldInfo and a
        /// NullReferenceException.
        /// </summary>
        static T Field<T>(object o, Type t, string name) => (T)t.GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(o);
        static ListView Lv(Form f) => Field<ListView>(f, typeof(FormVisuGrafik), "listViewVisuDP");
        /// <summary>
        /// First throws if no row has this text, so a missing row fails the test at the lookup
        /// rather than at a later assertion.
        /// </summary>
        static ListViewItem Row(Form f, string name) => Lv(f).Items.Cast<ListViewItem>().First(i => i.Text == name);
        /// <summary>
        /// Joins the texts of the group's rows in display order, for example
        /// "Reserve,HK1_Grafik,Anlagenbild". An empty group gives "".
        /// </summary>
        static string Rows(Form f, string group) =>
            string.Join(",", Lv(f).Items.Cast<ListViewItem>().Where(i => (string)i.Group.Tag == group).Select(i => i.Text));
        /// <summary>
        /// Expected texts go through the same translation as the form, so the assertions do not
        /// depend on the active language.
        /// </summary>
        static string L(string key) => LangUtils.Translate(key);

        static Form Open(HostMainForm host, string ident, string konf, string sheet)
        {
            // The host opens the form for plant "Anlage1" and returns its view. DoEvents lets
            // queued messages run, so the list is filled before the test reads it.
            var frm = (Form)host.OpenForm(ident, "Anlage1", new HostVisuData("Anlage1", konf, sheet)).IFrmView;
            Application.DoEvents();
            return frm;
        }

        /// <summary>The role combo of the row's context menu (one graphic or the selection), set to role index iRole.</summary>
        static void SetRole(Form f, object tag, string handler, int iRole)
        {
            // Items are added in GetRoles order, so index iRole matches GetRoles[iRole], which the
            // stored-role assertions compare against.
            var cb = new ToolStripComboBox();
            foreach (var r in GrafProSecurityRoles.GetRoles) cb.Items.Add(LangUtils.Manager[r.Key]);
            cb.Tag = tag;
            // The handler is attached before SelectedIndex is set, so that assignment raises the
            // event into the form's private handler.
            cb.SelectedIndexChanged += (s, e) => Call(f, handler, s, e);
            cb.SelectedIndex = iRole;
        }

        /// <summary>Drops the dragged rows on the target row (Ctrl held: copy), as Mono's drag loop calls the list.</summary>
        static void Drop(ListView lv, ListViewItem drag, ListViewItem target, bool bCtrl = false)
        {
            Type t = typeof(ListViewWithReordering);
            // Fills the list's private drag state as OnItemDrag would, because no real drag loop
            // is started. Without the Clear, rows from an earlier drop would be dragged as well.
            var selected = Field<List<ListViewItem>>(lv, t, "m_listSelectedViewItem");
            selected.Clear();                                               // as OnItemDrag does
            selected.Add(drag);
            // Records the dragged row's group tag in the field the list's drop code reads.
            t.GetField("m_strDraggedGroups", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(lv, (string)drag.Group.Tag);
            // DragEventArgs carries screen coordinates. The point lies 5,3 pixels inside the
            // target row, so the drop resolves to that row.
            Point pt = lv.PointToScreen(new Point(target.Bounds.X + 5, target.Bounds.Y + 3));
            // Both Copy and Move are allowed, and the list's handlers pick the effect from the key
            // state.
            var args = new DragEventArgs(new DataObject(), 0, pt.X, pt.Y, DragDropEffects.Copy | DragDropEffects.Move, DragDropEffects.None);
            Action drop = () =>
            {
                // DragOver runs before DragDrop, in the same order as the real loop, so the state
                // set while hovering is in place when the drop happens.
                foreach (string strStep in new[] { "OnDragOver", "OnDragDrop" })
                    t.GetMethod(strStep, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(lv, new object[] { args });
            };
            // WithCtrl holds Ctrl during both calls, which turns the drop into a copy
            // (CPY1_Web_Info in the second test).
            if (bCtrl) WithCtrl(drop); else drop();
        }

        /// <summary>
        /// Reads the private Items list, so the tests can look at the entries the proxy's selector
        /// lists hold.
        /// </summary>
        static List<ItemDpSelector> Items(ItemDpSelectorList list) =>
            (List<ItemDpSelector>)typeof(ItemDpSelectorList).GetField("Items", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(list);
        #endregion

        /// <summary>DSBE lists the dashboard sheet's graphics and the plant's GE6611 graphics, WG the web sheet's
        /// and all other plant graphics, in the stored order, with the statistics column and the title.</summary>
        [Fact]
        public void ListsShowSheetAndPlantGraphicsSortedWithStatistics()
        {
            using var p = new TestProject();
            // Stores a sort order for Konf1. The WG list then shows the plant graphics as Reserve,
            // HK1_Grafik, Anlagenbild, as asserted below.
            p.Plant.VISUAL_ENUM.GetItemEnum(Konf1).Eigenschaften = "<PROPERTIES SortWEBboard=\"(0x21000005;0x21000002;0x21000001)\"/>";
            // Animations under the format key "". V2 is unconfirmed and V4 has changed properties.
            // V3 points at 0x15000099, which the proxy test shows as unknown. The status column
            // counts these cases.
            var anim = new ListConfiguredAnimation(null);
            anim.Data[""] = new ListConfiguredAnimation.DataConfiguredAnimation();
            anim.Data[""].Tab["V1"] = new ListConfiguredAnimation.ItemConfiguredAnimation { ID = 0x15000003 };
            anim.Data[""].Tab["V2"] = new ListConfiguredAnimation.ItemConfiguredAnimation { ID = 0x18000002, Confirmed = false };
            anim.Data[""].Tab["V3"] = new ListConfiguredAnimation.ItemConfiguredAnimation { ID = 0x15000099 };
            anim.Data[""].Tab["V4"] = new ListConfiguredAnimation.ItemConfiguredAnimation { ID = 0x15000001, PropertiesChanged = true };
            // Stores the zipped JSON on Web_Info as its configured data points, which is what the
            // statistics column of its row is built from.
            p.Plant.VISUAL_ENUM.GetItemGrafik(WebInfo).VisuConfiguredDP = anim.GetZippedJsonString(true);
            var host = new HostMainForm();
            host.Show();

            // DSBE on Konf2 shows no graphics of the dashboard sheet itself and only
            // Dashboard_6611 from the plant.
            Form dsbe = Open(host, "DSBE", Konf2, Dash);
            Assert.Equal("", Rows(dsbe, Own));
            Assert.Equal("Dashboard_6611", Rows(dsbe, Plant));
            // Column 4 is the statistics column; for a GE6611 graphic it starts with the format
            // label.
            Assert.StartsWith("(GE6611 21:9) - " + L("$VEC_Grafik_MoreInfo_configured_DP"), Row(dsbe, "Dashboard_6611").SubItems[4].Text);

            Form wg = Open(host, "WG", Konf1, Web);
            Assert.StartsWith("Anlage1 / VKonf1 / ", wg.Text);
            Assert.Equal("Web_Info", Rows(wg, Own));
            Assert.Equal("Reserve,HK1_Grafik,Anlagenbild", Rows(wg, Plant));
            // With the counts 3, 1, 1 and 1 from the animations above, the cell lists each
            // category and is tinted (247,124,124).
            ListViewItem.ListViewSubItem stat = Row(wg, "Web_Info").SubItems[4];
            foreach (string part in new[] { L("$VEC_Grafik_MoreInfo_configured_DP_ok") + ": 3", L("$VEC_Grafik_MoreInfo_configured_DP_not_confirmed") + ": 1",
                                            L("$VEC_Grafik_MoreInfo_configured_DP_Deleted_In_GrafPro") + ": 1", L("$VEC_Grafik_MoreInfo_configured_DP_Changed_In_GrafPro") + ": 1" })
                Assert.Contains(part, stat.Text);
            Assert.Equal(Color.FromArgb(255, 247, 124, 124), stat.BackColor);
            // Column 3 shows the translated security role of the graphic.
            Assert.Equal(L("$SecRole_Bediener"), Row(wg, "HK1_Grafik").SubItems[3].Text);
            host.Close();
        }

        /// <summary>Insert, delete (refused while open in the editor), role of one and of many, reorder by drag, copy by Ctrl-drag;
        /// all there after a restart.</summary>
        [Fact]
        public void InsertDeleteRoleAndReorderAreStored()
        {
            using var p = new TestProject();
            var host = new HostMainForm();
            host.Show();
            Form wg = Open(host, "WG", Konf1, Web);
            ListView lv = Lv(wg);
            // The form's "insert graphic" entry, clicked after each right mouse up shows the
            // popup.
            var insert = Field<ToolStripMenuItem>(wg, typeof(FormVisuGrafik), "toolStripInsertGrafik");
            Row(wg, "Web_Info").Selected = true;
            Rectangle r = Row(wg, "Web_Info").Bounds;
            for (int i = 0; i < 2; i++)                                     // the second popup's entry works too
            {
                // A right mouse up at a point inside the Web_Info row opens the context menu for
                // that row.
                Call(wg, "listViewVisuDP_MouseUp", lv, new MouseEventArgs(MouseButtons.Right, 1, r.X + 5, r.Y + 3, 0));
                MouseClick(insert);
            }
            // The two new graphics get generated names. The list is sorted before comparing
            // because the test does not rely on where the new rows appear.
            Assert.Equal("Grafik6,Grafik7,Web_Info", string.Join(",", Rows(wg, Own).Split(',').OrderBy(x => x)));

            // Moves Reserve within the Plant group; the new order is stored and checked again
            // after the restart.
            Drop(lv, Row(wg, "Reserve"), Row(wg, "Anlagenbild"));
            Assert.Equal("Reserve,Anlagenbild,HK1_Grafik", Rows(wg, Plant));
            Drop(lv, Row(wg, "Web_Info"), Row(wg, "Grafik6"), true);
            // The copy is named with the CPY1_ prefix and takes Grafik6's position in the Own
            // group.
            Assert.StartsWith("Web_Info,CPY1_Web_Info,", Rows(wg, Own));         // the copy takes the target's place
            ListViewItem copy = Row(wg, "CPY1_Web_Info");                        // its cells are drawn on its row
            // Every cell of the copy has its row's Y, so the subitems are drawn on the copy's own
            // row.
            Assert.All(copy.SubItems.Cast<ListViewItem.ListViewSubItem>(), s => Assert.Equal(copy.Bounds.Y, s.Bounds.Y));

            // The tag pairs the menu with a single graphic, so role index 2 applies only to
            // Web_Info.
            SetRole(wg, new KeyValuePair<ContextMenuStrip, CSaGPItemVisuObjektGrafik>(new ContextMenuStrip(), p.Plant.VISUAL_ENUM.GetItemGrafik(WebInfo)), "miSub__SelectedIndexChanged", 2);
            lv.SelectedItems.Clear();
            Row(wg, "Reserve").Selected = Row(wg, "HK1_Grafik").Selected = true;
            // The tag pairs the menu with the selection, so role index 3 applies to both Reserve
            // and HK1_Grafik.
            SetRole(wg, new KeyValuePair<ContextMenuStrip, ListView.SelectedListViewItemCollection>(new ContextMenuStrip(), lv.SelectedItems), "miSub__SelectedCollectionChanged", 3);

            // Opening Web_Info in the editor makes the following delete refuse it.
            host.OpenEditor("Anlage1", WebInfo, null);
            lv.SelectedItems.Clear();
            Row(wg, "Web_Info").Selected = Row(wg, "Grafik7").Selected = true;
            // Deletes Web_Info and Grafik7 together. ClosingMessageBoxes closes the boxes raised
            // during the call and returns their titles: exactly one, carrying the full product
            // title. Grafik7 is removed and Web_Info stays.
            List<string> msgs = ClosingMessageBoxes(() => ((FormVisuGrafik)wg).DelDP_Click(new ToolStripMenuItem { Tag = lv.SelectedItems }, EventArgs.Empty), f => f.Text);
            Assert.Equal(new[] { L("GrafPro.FullTitle") }, msgs);
            Assert.Equal("CPY1_Web_Info,Grafik6,Web_Info", string.Join(",", Rows(wg, Own).Split(',').OrderBy(x => x)));
            host.Close();

            // Reload reads the stored project again, so the assertions below check what was saved
            // rather than the in-memory objects.
            p.Reload();
            Assert.Null(p.Plant.VISUAL_ENUM.GetItemGrafik(0x21000007));
            Assert.Equal(GrafProSecurityRoles.GetRoles[2], p.Plant.VISUAL_ENUM.GetItemGrafik(WebInfo).SecurityRole);
            Assert.Equal(GrafProSecurityRoles.GetRoles[3], p.Plant.VISUAL_ENUM.GetItemGrafik(HK1).SecurityRole);
            Assert.Equal(GrafProSecurityRoles.GetRoles[3], p.Plant.VISUAL_ENUM.GetItemGrafik(Reserve).SecurityRole);
            host = new HostMainForm();
            host.Show();
            wg = Open(host, "WG", Konf1, Web);
            // After a restart the Own order left by the Ctrl drop and the Plant order left by the
            // move are both unchanged.
            Assert.Equal("Web_Info,CPY1_Web_Info,Grafik6", Rows(wg, Own));
            Assert.Equal("Reserve,Anlagenbild,HK1_Grafik", Rows(wg, Plant));
            Assert.Equal(L(GrafProSecurityRoles.GetRoles[3].Key), Row(wg, "Reserve").SubItems[3].Text);
            host.Close();
        }

        /// <summary>A double click opens the graphic in the host's editor with its GE6611 drawing; on OK the
        /// drawing, the name and the proxy's export of the changed animations are written back, stored and shown.</summary>
        [Fact]
        public void EditorOpensGraphicAndWritesBackWhatTheProxyExports()
        {
            using var p = new TestProject();
            var host = new HostMainForm();
            host.Show();
            Form dsbe = Open(host, "DSBE", Konf1, Dash);
            Row(dsbe, "Dashboard_6611").Selected = true;
            // A left double click on the selected row opens the host's editor dialog for that
            // graphic.
            Call(dsbe, "listViewVisuDP_MouseDoubleClick", Lv(dsbe), new MouseEventArgs(MouseButtons.Left, 2, 5, 5, 0));
            DlgXamlVecEditor dlg = Application.OpenForms.OfType<DlgXamlVecEditor>().Single();
            Assert.Equal(GE6611, dlg.Format);
            // Collects the text boxes on the dialog and one level of nested controls.
            List<TextBox> boxes = dlg.Controls.Cast<Control>().SelectMany(c => c.Controls.Cast<Control>().Prepend(c)).OfType<TextBox>().ToList();
            // The single multiline box holds the drawing; the name box is the one showing the
            // current name.
            TextBox data = boxes.Single(b => b.Multiline), name = boxes.First(b => b.Text == "Dashboard_6611");
            Assert.Contains("<DataPoint>0x15000004</DataPoint>", data.Text);
            // Adds an item N1 bound to 0x15000001 just before the closing tag of the worksheet.
            data.Text = data.Text.Replace("</GraphicWorkSheet>", "<GraphicContentControlItem><Id>N1</Id><DataPoint>0x15000001</DataPoint></GraphicContentControlItem></GraphicWorkSheet>");
            name.Text = "Panel_Neu";
            // OK writes the drawing and the name back. DoEvents lets the list refresh, so the row
            // shows the new name and a count of 3.
            dlg.Controls.Cast<Control>().SelectMany(c => c.Controls.Cast<Control>()).OfType<Button>().First(b => b.Text == "OK").PerformClick();
            Application.DoEvents();
            Assert.Contains(L("$VEC_Grafik_MoreInfo_configured_DP_ok") + ": 3", Row(dsbe, "Panel_Neu").SubItems[4].Text);
            host.Close();

            p.Reload();
            CSaGPItemVisuObjektGrafik g = p.Plant.VISUAL_ENUM.GetItemGrafik(Dash6611);
            Assert.Equal("Panel_Neu", g.Name);
            // The drawing is stored compressed in the graphic's entry for the GE6611 format.
            Assert.Contains("<Id>N1</Id>", IXRIRIO.E33_Utils.SFU.DecompressString(g.VisuCfgExt.GetMultiDisplayFormatObjectGrafik(GE6611).CompessedData));
            var anim = new ListConfiguredAnimation(g.VisuConfiguredDP);
            Assert.Equal(0x15000001u, anim.Data[GE6611].Tab["N1"].ID);
            // The first ';'-separated field of each change entry for GE6611, in stored order: D,
            // then A.
            Assert.Equal(new[] { "D", "A" }, anim.DTchange[GE6611].Select(o => o.ToString().Split(';')[0]));
            // The animations under the key "" stay stored next to the new GE6611 ones.
            Assert.True(anim.Data.ContainsKey(""));
        }

        /// <summary>The editor's data through the proxy's public calls: data-point lists, look-ups, properties, replacement texts,
        /// number formats, name, animations and multi-language items; GetEditorManagerData exports only what changed.</summary>
        [Fact]
        public void ProxyAnswersTheEditorAndExportsOnlyChanges()
        {
            using var p = new TestProject();
            // A proxy for Web_Info with the format key "" on plant Anlage1.
            var px = new ProxyDataGrafikEditor(WebInfo, "", "Anlage1");
            // GetList holds the data point 0x17000001, which is flagged as a parameter.
            ItemDpSelector sw = Items(px.GetList()).Single(i => i.Id == 0x17000001);
            Assert.True(sw.DpObject.IsPara);
            Assert.Equal(new[] { "001", "002", "003" }, Items(px.GetListLParaItem(0x4000001)).Select(i => i.Name));
            Assert.StartsWith("<ANALOG_VALUE", Items(px.GetListLParaItem(0x4000001))[0].DpObject.Properties);
            // CompleteTabDP fills in the values of the keys it is given, here with the list item's
            // index in brackets.
            Assert.Equal("HK1_KL_PKT [002]", px.CompleteTabDP(new Dictionary<uint, ItemDpObject> { { 0x17000012, null } })[0x17000012].Name);
            Assert.Equal(0x15000001u, px.GetFromDpName(new Dictionary<string, ItemDpObject> { { "HK1_TVL", null } })["HK1_TVL"].Id);
            // An unknown ID keeps its key with a null value; the key is not dropped.
            Assert.Null(px.GetFromDpID(new Dictionary<uint, ItemDpObject> { { 0x15000099, null } })[0x15000099]);

            // Returns 1 and hands back the name, type, unit and the lower and upper limits; the
            // other outputs are not checked.
            Assert.Equal(1, px.GetPropertiesFromDP(out string n, out _, out _, out _, out string typ, out _, out string unit, out string ug, out string og, out _, 0x15000003));
            Assert.Equal("LUE_TZU|ANALOG|$dim_grad_c|-20|60", string.Join("|", n, typ, unit, ug, og));
            Assert.Equal(1, px.GetPropertiesFromDP(out _, out _, out _, out _, out typ, out _, out _, out ug, out og, out _, 0x18000003));
            Assert.Equal("BINARY|1|3", string.Join("|", typ, ug, og));
            // Replacement texts are keyed by value in ascending order: 0, 1, 2.
            Assert.Equal("0=Aus,1=Tag,2=Nacht", string.Join(",", px.GetErsatztexteFromDP(0x18000003).Select(x => x.Key + "=" + x.Value)));
            Assert.Equal("F1", px.GetNkFormatFromDP(0x17000001));
            Assert.Equal("F0", px.GetNkFormatFromDP(0x17000012));

            // SetName changes only the proxy's copy; the stored graphic keeps "Web_Info" until the
            // editor's data is written back.
            Assert.True(px.SetName(WebInfo, "Neu"));
            Assert.Equal("Neu", px.GetName(WebInfo));
            Assert.Equal("Web_Info", p.Plant.VISUAL_ENUM.GetItemGrafik(WebInfo).Name);

            // Setting back the unchanged animations leaves nothing to export: GetEditorManagerData
            // returns true with both strings null.
            px.SetListConfiguredAnimation(0, px.GetListConfiguredAnimation());
            Assert.True(px.GetEditorManagerData(out string strDP, out string strML));
            Assert.Null(strDP);
            Assert.Null(strML);

            Assert.True(px.SetItemMultiLangText("T1", new VecEditorMultiLanguage.ItemVecEditorMultiLanguage { DefaultText = "Hallo", ErsatzTexte = { "Aus", "Ein" } }));
            Assert.Equal("Hallo", px.GetItemMultiLangText("T1").DefaultText);
            ListConfiguredAnimation.DataConfiguredAnimation dca = px.GetListConfiguredAnimation();
            // Replacing V3 with another ID, together with the multi-language item, makes both
            // exports non-null.
            dca.Tab["V3"] = new ListConfiguredAnimation.ItemConfiguredAnimation { ID = 0x15000001 };
            px.SetListConfiguredAnimation(1, dca);
            px.GetEditorManagerData(out strDP, out strML);
            var anim = new ListConfiguredAnimation(strDP);
            Assert.Equal(new[] { "V1", "V2", "V3" }, anim.Data[""].Tab.Keys);
            // The replaced V3 adds change entries to the "" key; two are stored.
            Assert.Equal(2, anim.DTchange[""].Count);
            Assert.Equal(new[] { "Aus", "Ein" }, new VecEditorMultiLanguage(strML).Data[""].Tab["T1"].ErsatzTexte);
        }

        /// <summary>The statics other files use.</summary>
        [Fact]
        public void StaticsReadWriteFoldersAndFilterPlantGraphics()
        {
            using var p = new TestProject();
            CSaGPItemVisuObjektData web = p.Plant.VISUAL_ENUM.GetDatenBlatt(Konf2, Web);
            // The folder's graphics come back in stored order: WebInfo, then Bild.
            Assert.Equal(new[] { WebInfo, Bild }, FormVisuGrafik.GetAllGrafikObjectInFolder(web).Select(x => x.ID));
            Assert.True(FormVisuGrafik.SetAllGrafikObjectInFolder(web, new List<ItemDpVisuGrid> { new ItemDpVisuGrid(-1, HK1, "HK1_Grafik") }));
            // A null folder is refused with false, and reading a null folder gives an empty list.
            Assert.False(FormVisuGrafik.SetAllGrafikObjectInFolder(null, new List<ItemDpVisuGrid>()));
            Assert.Equal(new[] { HK1 }, FormVisuGrafik.GetAllGrafikObjectInFolder(web).Select(x => x.ID));
            Assert.Empty(FormVisuGrafik.GetAllGrafikObjectInFolder(null));

            // All plant graphics, keyed by ID in ascending order, with their comments.
            Dictionary<uint, ItemDpVisuGrid> all = FormVisuGrafik.CreateListUsed_Web_Grafik(p.Plant);
            Assert.Equal(new[] { Bild, Dash6611, HK1, Reserve, WebInfo }, all.Keys);
            Assert.Equal("Uebersicht der Anlage", all[Bild].Kommentar);
            // Filtering for Konf2 drops HK1, and filtering for Konf1 drops Dash6611 and WebInfo.
            Assert.Equal(new[] { Bild, Dash6611, Reserve, WebInfo }, FormVisuGrafik.RemoveAllGrafikInSpecialFolders(all, Konf2, p.Plant).Keys);
            Assert.Equal(new[] { Bild, HK1, Reserve }, FormVisuGrafik.RemoveAllGrafikInSpecialFolders(all, Konf1, p.Plant).Keys);

            string s = FormVisuGrafik.SerializeVisuData(new ArrayList { new ItemDpVisuGrid(-1, Bild, "A", "K") });
            // Serialising and deserialising keeps the comment of the item.
            Assert.Equal("K", ((ItemDpVisuGrid)FormVisuGrafik.DeserializeVisuData(s).Single()).Kommentar);
            // An empty string gives an empty list and an unreadable one gives null. The typed
            // variant returns an empty list for both.
            Assert.Empty(FormVisuGrafik.DeserializeVisuData(""));
            Assert.Null(FormVisuGrafik.DeserializeVisuData("zz"));
            Assert.Empty(FormVisuGrafik.DeserializeVisuDataWithTypedList("zz"));
        }
    }
}
