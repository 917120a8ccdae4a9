/*
 * Checks the plan page's element property dialog and the format-list instructions on a hand-built
 * SVG group element. Element builds a group with two numbered parts, a rect as eleNr 1 and a text
 * as eleNr 2, plus a cfg child that carries type, edit flag, optional id and the shared
 * FormatList. Find walks the control tree, so the tests reach dialog controls by type or text. The
 * first test drives the dialog as a user would: it reads the link cell, double-clicks it, lets a
 * timer answer the selector, picks a format and presses OK, then checks the dialog's element and
 * the original. The second test applies parsed instructions to the element directly.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using System.Xml.Linq;
using SL_SvgObjectLib;
using Xunit;

namespace ObsaNor.Tests
{
    /// <summary>The plan page's element property dialog and the format instructions (the WPF canvas does not run under Mono).</summary>
    public class PlanDialogTests
    {
        /// <summary>
        /// Two named formats joined by ";", each a brace list of "part-[attribute]-[value]"
        /// instructions; the number picks the part by eleNr, "Value" sets the part's text (the
        /// second test reads text.Value as ALARM), and "*" before the attribute lets the
        /// instruction add it when missing, as blink is added while stroke is not.
        /// </summary>
        private const string FormatList = "Normal:{1-[fill]-[grey]};Alarm:{1-[fill]-[red],2-[Value]-[ALARM],2-*[blink]-[1],1-[stroke]-[blue]}";

        /// <summary>
        /// strId null leaves the id attribute out, because XElement skips null content, while ""
        /// keeps an empty id; formatUse starts at Normal, so part 1 begins with fill grey.
        /// </summary>
        private static SvgCfgElementXml Element(string strTypDP, string strCanEdit, string strId)
        {
            XNamespace ns = SvgXDocument.IxririoNs;
            XNamespace svg = "http://www.w3.org/2000/svg";
            return new SvgCfgElementXml(new XElement(svg + "g",
                new XAttribute(XNamespace.Xmlns + "ixririo", ns), new XAttribute(ns + "guid", "G1"), new XAttribute(ns + "size", "10 20 50 30"),
                new XElement(svg + "rect", new XAttribute(ns + "eleNr", "1"), new XAttribute("width", "40"), new XAttribute("height", "20"), new XAttribute("fill", "grey")),
                new XElement(svg + "text", new XAttribute(ns + "eleNr", "2"), "0.0"),
                new XElement(ns + "cfg", new XAttribute(ns + "typDP", strTypDP), new XAttribute(ns + "canEdit", strCanEdit), strId == null ? null : new XAttribute(ns + "id", strId),
                    new XAttribute(ns + "kommentar", ""), new XAttribute(ns + "formatList", FormatList), new XAttribute(ns + "formatUse", "Normal:{1-[fill]-[grey]}"))), false);
        }

        /// <summary>
        /// Depth-first: for each child it yields the child itself (null if not a T), then the first
        /// match in its subtree, and returns the first non-null candidate that matches, or null;
        /// with g =&gt; true that is simply the first T in this order.
        /// </summary>
        private static T Find<T>(Control parent, Func<T, bool> match) where T : Control =>
            parent.Controls.Cast<Control>().SelectMany(c => new[] { c as T }.Concat(new[] { Find(c, match) })).FirstOrDefault(c => c != null && match(c));

        [Fact]
        public void Dialog_LinksParameterAndAppliesFormat()
        {
            using var p = new TestProject();
            // An element not linked yet has no id: its dialog shows the placeholder.
            using (var dlgNew = new DlgFrmPropCfgItem(Element("ANALOG_VALUE", "1", null), p.Plant))
            {
                dlgNew.Show();
                // Row 0, column 0 is the link cell; with no id it shows the placeholder.
                Assert.Equal("---", Find<IXRIRIO.MSGrid.CMSGrid>(dlgNew, g => true).Rows[0].Cells[0].Value);
            }
            SvgCfgElementXml elem = Element("ANALOG_VALUE", "1", "0x17000002");
            // The canvas opens the dialog on a copy of its element.
            using var dlg = new DlgFrmPropCfgItem(new SvgCfgElementXml(elem.XElem, true), p.Plant);
            dlg.Show();
            var grid = Find<IXRIRIO.MSGrid.CMSGrid>(dlg, g => true);
            Assert.Equal("LUE_TZU_SW [0x17000002]", grid.Rows[0].Cells[0].Value);

            // Double-click on the link: the selector lists the analog parameters; choose HK1_TVL_SW.
            string[] listed = null;
            // The double-click below blocks in the modal selector; this WinForms timer ticks on
            // the UI thread inside that modal loop, polls every 100 ms and stops before answering,
            // so it acts only once.
            var timer = new Timer { Interval = 100 };
            timer.Tick += (s, e) =>
            {
                Form sel = Application.OpenForms.OfType<SA_GProManageDpLib.DlgDpSelector>().FirstOrDefault();
                if (sel == null) return;
                timer.Stop();
                Find<TextBox>(sel, t => true).Text = "";
                ListView list = Find<ListView>(sel, l => true);
                listed = list.Items.Cast<ListViewItem>().Select(i => i.Text).ToArray();
                list.Items.Cast<ListViewItem>().First(i => i.Text.StartsWith("HK1_TVL_SW")).Selected = true;
                Find<Button>(sel, b => b.Text == "OK").PerformClick();
            };
            timer.Start();
            grid.CurrentCell = grid.Rows[0].Cells[0];
            // OnDoubleClick is protected, so it is invoked by reflection; CurrentCell is set first
            // so the handler sees the link cell, and Invoke returns only after the tick has closed
            // the selector.
            typeof(Control).GetMethod("OnDoubleClick", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(grid, new object[] { EventArgs.Empty });
            // The selector offered the no-link entry and both analog parameters, in that order.
            Assert.Equal(new[] { "---", "HK1_TVL_SW [0x17000001]", "LUE_TZU_SW [0x17000002]" }, listed);

            // Row 2 holds the format choice; the value is set directly, as picking it from the
            // list would.
            grid.Rows[2].Cells[0].Value = "Alarm";   // the format chosen from the cell's list
            Find<Button>(dlg, b => b.Name == "m_ctrlOKButton").PerformClick();

            Assert.Equal(DialogResult.OK, dlg.DialogResult);
            // After OK the dialog's element has the chosen id, that parameter's comment, formatUse
            // Alarm, and Alarm's instruction 1-[fill]-[red] applied to part 1.
            XElement cfg = dlg.ElemXML.ConfigData;
            Assert.Equal("0x17000001", (string)cfg.Attribute(SvgXDocument.IXRIRIO_XNAME("id")));
            Assert.Equal("Sollwert Vorlauf HK1", (string)cfg.Attribute(SvgXDocument.IXRIRIO_XNAME("kommentar")));
            Assert.StartsWith("Alarm:", (string)cfg.Attribute(SvgXDocument.IXRIRIO_XNAME("formatUse")));
            Assert.Equal("red", (string)dlg.ElemXML.FindEleNr("1").Attribute("fill"));
            Assert.Equal("0x17000002", (string)elem.ConfigData.Attribute(SvgXDocument.IXRIRIO_XNAME("id")));
        }

        [Fact]
        public void FormatList_ParsesAndAppliesToNumberedParts_Repeatedly()
        {
            SvgCfgElementXml elem = Element("BINARY_VALUE", "0", "");
            var list = new IxririoCfgFormatList(FormatList);
            Assert.Equal(new[] { "Normal", "Alarm" }, list.EnumFormatNamen());

            // Alarm, Normal, Alarm: an attribute added by "*" is found again the next time.
            foreach (string strName in new[] { "Alarm", "Normal", "Alarm" })
                IxririoCfgFormatListItem.DoListInstruction(list.FindName(strName).ListInstruction, elem, null);

            Assert.Equal("red", (string)elem.FindEleNr("1").Attribute("fill"));
            // The rect never had stroke, and without "*" none of the three passes adds it.
            Assert.Null(elem.FindEleNr("1").Attribute("stroke"));   // no "*": not added
            XElement text = elem.FindEleNr("2");
            Assert.Equal("ALARM", text.Value);
            // Normal has no blink instruction, so the attribute added by the first Alarm pass
            // stays and the third pass sets the same attribute to 1 again.
            Assert.Equal("1", (string)text.Attribute(SvgXDocument.IXRIRIO_XNAME("blink")));
        }
    }
}
