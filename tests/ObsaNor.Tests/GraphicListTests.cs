using System;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using IXRIRIO.GrafPro;
using IXRIRIO.GrafPro.Bibliothek;
using ObsaNorHost;
using Xunit;
using Xunit.Abstractions;

namespace ObsaNor.Tests
{
    public class GraphicListTests
    {
        private const string Konf1 = "B0D9E417-C436-4EFA-9B85-E947F2322C61";
        private const string Konf2 = "BABF2E8E-A2B5-49F0-8313-21B6DB09766F";
        private const string Dash = "4E7D691A-DA56-465A-A2F9-16705E615ABC";
        private const string Web = "DBF3B77F-D0B1-41ED-B576-941584FD984D";
        private readonly ITestOutputHelper m_out;
        public GraphicListTests(ITestOutputHelper o) { m_out = o; }

        private static ListView List(FormVisuGrafik frm) =>
            (ListView)typeof(FormVisuGrafik).GetField("listViewVisuDP", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(frm);

        private static FormVisuGrafik Open(HostMainForm host, string strIdent, string strKonf, string strBlatt)
        {
            var frm = (FormVisuGrafik)new Plugin().CreateInstance(strIdent, host);
            frm.Initialize();
            frm.SetVisuCfgData("Anlage1", strIdent, new HostVisuData("Anlage1", strKonf, strBlatt));
            frm.UpdateFormAnlageVisu();
            return frm;
        }

        private void Dump(FormVisuGrafik frm)
        {
            m_out.WriteLine("TITLE " + frm.Text);
            foreach (ListViewItem it in List(frm).Items)
                m_out.WriteLine((it.Group?.Tag ?? "-") + " | " + string.Join(" | ", it.SubItems.Cast<ListViewItem.ListViewSubItem>().Select(s => s.Text)) + " | tip=" + it.ToolTipText);
        }

        private static object Call(object o, string m, params object[] a) =>
            o.GetType().GetMethod(m, BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance).Invoke(o, a);
        private static T Field<T>(object o, string f) =>
            (T)o.GetType().GetField(f, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(o);

        [Fact]
        public void Explore2()
        {
            using var p = new TestProject();
            var host = new HostMainForm();
            host.Show();
            var frm = (FormVisuGrafik)host.OpenForm("DSBE", "Anlage1", new HostVisuData("Anlage1", Konf2, Dash));
            var lv = List(frm);
            // insert on empty list
            var ins = Field<ToolStripMenuItem>(frm, "toolStripInsertGrafik");
            ins.Tag = null;
            Call(frm, "toolStripInsertGrafik_Click", ins, EventArgs.Empty);
            Dump(frm);
            ins.Tag = null;
            Call(frm, "toolStripInsertGrafik_Click", ins, EventArgs.Empty);
            Dump(frm);
            var a = p.Reload();
            m_out.WriteLine(string.Join(",", FormVisuGrafik.GetAllGrafikObjectInFolder(a.VISUAL_ENUM.GetDatenBlatt(Konf2, Dash)).Select(x => x.ID.ToString("X") + x.Name)));
            foreach (var g in a.VISUAL_ENUM.Grafiken.Values) m_out.WriteLine(g.ID.ToString("X") + " " + g.Name + " " + g.VisuCfgExtData.Length);
            m_out.WriteLine(a.VISUAL_ENUM.GetItemEnum(Konf2).Eigenschaften);
        }

        [Fact]
        public void Explore3()
        {
            using var p = new TestProject();
            var host = new HostMainForm();
            host.Show();
            var frm = (FormVisuGrafik)host.OpenForm("WG", "Anlage1", new HostVisuData("Anlage1", Konf2, Web));
            var lv = List(frm);
            Application.DoEvents();
            Dump(frm);
            foreach (ListViewItem it in lv.Items) m_out.WriteLine(it.Text + " " + it.Bounds + " idx " + it.Index);
            // role of one
            var web = lv.Items[0];
            var cb = new ToolStripComboBox();
            foreach (var r in IXRIRIO.E33_Utils.GrafPro.GrafProSecurityRoles.GetRoles) cb.Items.Add(IXRIRIO.E33_Utils.GrafPro.LangUtils.Manager[r.Key]);
            cb.Tag = new System.Collections.Generic.KeyValuePair<ContextMenuStrip, CSaGPItemVisuObjektGrafik>(new ContextMenuStrip(), p.Plant.VISUAL_ENUM.GetItemGrafik(((ItemDpVisuGrid)web.Tag).ID));
            cb.SelectedIndexChanged += (s, e) => Call(frm, "miSub__SelectedIndexChanged", s, e);
            cb.SelectedIndex = 2;
            Dump(frm);
            // role of many
            lv.Items[2].Selected = true; lv.Items[3].Selected = true;
            var cb2 = new ToolStripComboBox();
            foreach (var r in IXRIRIO.E33_Utils.GrafPro.GrafProSecurityRoles.GetRoles) cb2.Items.Add(IXRIRIO.E33_Utils.GrafPro.LangUtils.Manager[r.Key]);
            cb2.Tag = new System.Collections.Generic.KeyValuePair<ContextMenuStrip, ListView.SelectedListViewItemCollection>(new ContextMenuStrip(), lv.SelectedItems);
            cb2.SelectedIndexChanged += (s, e) => Call(frm, "miSub__SelectedCollectionChanged", s, e);
            cb2.SelectedIndex = 1;
            Dump(frm);
            var a = p.Reload();
            foreach (var g in a.VISUAL_ENUM.Grafiken.Values) m_out.WriteLine(g.ID.ToString("X") + " " + g.Name + " " + g.SecurityRole);
        }

        [Fact]
        public void Explore4()
        {
            using var p = new TestProject();
            var host = new HostMainForm();
            host.Show();
            var frm = (FormVisuGrafik)host.OpenForm("WG", "Anlage1", new HostVisuData("Anlage1", Konf2, Web));
            var lv = List(frm);
            Application.DoEvents();
            var dlg = host.OpenEditor("Anlage1", 0x21000004, null);
            var shown = new System.Collections.Generic.List<string>();
            var t = new Timer { Interval = 200 };
            t.Tick += (s, e) => { foreach (Form f in Application.OpenForms.Cast<Form>().ToList()) if (f.GetType().Name.Contains("MessageBox")) { shown.Add(f.Text); f.Close(); } };
            t.Start();
            lv.Items[0].Selected = true; lv.Items[1].Selected = true;
            var mi = new ToolStripMenuItem { Tag = lv.SelectedItems };
            frm.DelDP_Click(mi, EventArgs.Empty);
            t.Stop();
            m_out.WriteLine("shown: " + string.Join(",", shown));
            Dump(frm);
            var a = p.Reload();
            foreach (var g in a.VISUAL_ENUM.Grafiken.Values) m_out.WriteLine(g.ID.ToString("X") + " " + g.Name);
            m_out.WriteLine(string.Join(",", FormVisuGrafik.GetAllGrafikObjectInFolder(a.VISUAL_ENUM.GetDatenBlatt(Konf2, Web)).Select(x => x.ID.ToString("X") + x.Name)));
            m_out.WriteLine(a.VISUAL_ENUM.GetItemEnum(Konf2).Eigenschaften);
            m_out.WriteLine(a.VISUAL_ENUM.GetItemEnum(Konf1).Eigenschaften);
        }

        private static void Drop(ListView lv, ListViewItem[] drag, ListViewItem target, DragDropEffects eff)
        {
            var t = typeof(ListViewWithReordering);
            var list = (System.Collections.Generic.List<ListViewItem>)t.GetField("m_listSelectedViewItem", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(lv);
            list.Clear(); list.AddRange(drag);
            t.GetField("m_strDraggedGroups", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(lv, drag[0].Group.Tag.ToString());
            var pt = lv.PointToScreen(new System.Drawing.Point(target.Bounds.X + 5, target.Bounds.Y + 3));
            var args = new DragEventArgs(new DataObject(), eff == DragDropEffects.Copy ? 8 : 0, pt.X, pt.Y, DragDropEffects.Copy | DragDropEffects.Move, eff);
            t.GetMethod("OnDragDrop", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(lv, new object[] { args });
        }

        [Fact]
        public void Explore5()
        {
            using var p = new TestProject();
            var host = new HostMainForm();
            host.Show();
            var frm = (FormVisuGrafik)host.OpenForm("WG", "Anlage1", new HostVisuData("Anlage1", Konf1, Web));
            var lv = List(frm);
            Application.DoEvents();
            Dump(frm);
            // move Reserve before Anlagenbild
            Drop(lv, new[] { lv.Items[3] }, lv.Items[1], DragDropEffects.Move);
            Dump(frm);
            // copy Web_Info: drop on itself is ignored, so add another first? drop copy onto ... only 1 in group
            var ins = Field<ToolStripMenuItem>(frm, "toolStripInsertGrafik");
            ins.Tag = null;
            Call(frm, "toolStripInsertGrafik_Click", ins, EventArgs.Empty);
            Application.DoEvents();
            Drop(lv, new[] { lv.Items[0] }, lv.Items[1], DragDropEffects.Copy);
            Dump(frm);
            var a = p.Reload();
            m_out.WriteLine(string.Join(",", FormVisuGrafik.GetAllGrafikObjectInFolder(a.VISUAL_ENUM.GetDatenBlatt(Konf1, Web)).Select(x => x.ID.ToString("X") + x.Name)));
            foreach (var g in a.VISUAL_ENUM.Grafiken.Values) m_out.WriteLine(g.ID.ToString("X") + " " + g.Name + " " + g.VisuConfiguredDP.Length);
            m_out.WriteLine(a.VISUAL_ENUM.GetItemEnum(Konf1).Eigenschaften);
        }

        [Fact]
        public void Explore()
        {
            using var p = new TestProject();
            var host = new HostMainForm();
            foreach (var k in new[] { Konf1, Konf2 })
            {
                Dump(Open(host, "DSBE", k, Dash));
                Dump(Open(host, "WG", k, Web));
            }
            m_out.WriteLine(p.Plant.VISUAL_ENUM.GetItemEnum(Konf1).Eigenschaften);
        }
    }
}
