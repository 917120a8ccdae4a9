using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using IXRIRIO.E33_Utils.GrafPro;
using IXRIRIO.GrafPro.Bibliothek;
using Newtonsoft.Json.Linq;
using ObsaNorHost;
using PluginAnlageVisualization;
using Xunit;

namespace ObsaNor.Tests
{
    /// <summary>The web export (Plugin.CreateWebKonfigurationString) of the sample project: the 6610 and GE6611 JSON texts
    /// and the graphic page files.</summary>
    public class WebExportTests
    {
        const string Konf1 = "B0D9E417-C436-4EFA-9B85-E947F2322C61";

        /// <summary>Runs action; the WinForms message boxes shown meanwhile are closed and their texts returned.</summary>
        static List<string> ClosingMessageBoxes(Action action) =>
            TestUi.ClosingMessageBoxes(action, f => (string)f.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(f));

        /// <summary>The start's command line "export Anlage1 VKonf1 &lt;folder&gt;/out [station] [key ...]"; gives the files
        /// written (name to JSON) and the message boxes shown.</summary>
        static (Dictionary<string, JObject> files, List<string> shown) Export(TestProject p, params string[] stationAndKeys)
        {
            string strOut = Path.Combine(p.Folder, "out");
            Globals.AppForm = null;
            int rc = -1;
            List<string> shown = ClosingMessageBoxes(() =>
                rc = HostProgram.RunCommand(new[] { p.Folder, "export", "Anlage1", "VKonf1", strOut }.Concat(stationAndKeys).ToArray(), TextWriter.Null));
            Assert.Equal(0, rc);
            return (Directory.GetFiles(strOut).ToDictionary(Path.GetFileName, f => JObject.Parse(File.ReadAllText(f))), shown);
        }

        /// <summary>Plugin.CreateWebKonfigurationString on Konf1 for all stations into the keys given; gives the texts
        /// per key and the message boxes shown.</summary>
        static (Dictionary<string, List<WebKonfigurationVisualization.DataProjectJason>> tab, List<string> shown) CreateString(
            TestProject p, bool bCreateFiles, params string[] keys)
        {
            var wkv = new WebKonfigurationVisualization();
            foreach (string key in keys)
                wkv.TabKonfig[key] = new List<WebKonfigurationVisualization.DataProjectJason>();
            CSaGPItemVisuObjektEnum cfg = p.Plant.VISUAL_ENUM.GetItemEnum(Konf1);
            List<string> shown = ClosingMessageBoxes(() =>
                new Plugin().CreateWebKonfigurationString(wkv, p.Plant.Name, cfg, bCreateFiles, 0xffff, new DateTime(2024, 5, 6)));
            return (wkv.TabKonfig, shown);
        }

        static string[] Row(JObject json, string id) => json["id"][id].Select(t => t.ToString()).ToArray();

        // 6610: the start's export writes one JSON file with the sheets, the data points with their
        // limits and stations, the graphics and the CPUs' IPs.
        [Fact]
        public void Export6610_WritesOneJsonWithSheetsDataPointsGraphicsAndIPs()
        {
            using var p = new TestProject();

            var (files, shown) = Export(p, "65535", "6610");

            Assert.Empty(shown);
            JObject o = Assert.Single(files, f => f.Key == "6610.json").Value;
            Assert.Single(files);
            Assert.Equal(new[] { "lastUpdate", "Anlagenname", "visu", "novisu", "id", "IP" }, o.Properties().Select(x => x.Name));
            Assert.Equal("Anlage1", (string)o["Anlagenname"]);
            Assert.Contains("0x15000001", o["visu"]["Gruppe Heizung"]["Werte Heizkreis 1"].Select(t => t.ToString()));
            Assert.Equal(new[] { "HK1_TVL", "Vorlauftemperatur HK1", "0.00000", "$dim_grad_c", "0", "100", "SA", "1" }, Row(o, "0x15000001").Take(8));
            Assert.Equal(new[] { "HK1_TVL_SW", "Sollwert Vorlauf HK1", "", "$dim_grad_c", "20", "90", "PA", "1" }, Row(o, "0x17000001").Take(8));
            Assert.Equal(new[] { "Anlagenbild", "Uebersicht der Anlage", "", "PV_1", "0", "0", "GR" }, Row(o, "0x21000001").Take(7));
            Assert.Equal(("127.0.0.1", "127.0.0.2"), ((string)o["IP"]["1"], (string)o["IP"]["2"]));
        }

        // GE6611: one JSON file per supported language, with the dashboard and web board lists,
        // shortcuts, menus, roles, scroll steps, visibility and oskar.
        [Fact]
        public void ExportGE6611_WritesOneJsonPerLanguageWithDashboardShortcutsRolesAndVisibility()
        {
            using var p = new TestProject();

            var (files, shown) = Export(p, "65535", "GE6611");

            Assert.Empty(shown);
            Assert.Equal(new[] { "GE6611_Deutsch.json", "GE6611_English.json" }, files.Keys.OrderBy(k => k));
            JObject o = files["GE6611_Deutsch.json"];
            Assert.Equal(o["id"].Select(t => ((JProperty)t).Name), files["GE6611_English.json"]["id"].Select(t => ((JProperty)t).Name));
            Assert.Equal(new[] { "#BEA0415A-1B2A-4CB3-AB45-A184467BBC78#_PV_3.jgui" }, o["DashboardGrafikenLokal"].Select(t => t.ToString()));
            string shortcut1 = (string)o["shortcuts"]["1"];
            Assert.Equal(new[] { "$ProzView_Shortcuts_SollIst", "Soll-Ist" }, Row(o, shortcut1).Take(2));
            Assert.Equal(new[] { "0x15000001", "0x17000001" }, o["visu"][shortcut1].Select(t => t.ToString()));
            Assert.Contains("0x21000004", o["visu"]["0x2D000001"].Select(t => t.ToString()));    // web board graphic
            string[] sw = Row(o, "0x17000001");
            Assert.Equal(new[] { "HK1_TVL_SW", "Sollwert Vorlauf HK1", "", "$dim_grad_c", "20", "90", "PA", "1" }, sw.Take(8));
            Assert.Equal(("0.5", "2"), (sw[10], sw[13]));                                            // scroll step, role
            string[] zu = Row(o, "0x15000003");
            Assert.Equal(("LUE_TZU", "2", "0x18000002", "0x00000003"), (zu[0], zu[7], zu[11], zu[12])); // station, visibility
            Assert.Equal("LUE_EIN", (string)o["oskar"]["0x18000002"][0]);
            Assert.Equal("127.0.0.1", (string)o["IP"]["1"]);
        }

        // The start's default export (both keys in one run) writes every graphic's page in each stored
        // display format into VisuCfgSvg and Web, and the data points only graphics use join both id blocks.
        [Fact]
        public void ExportBothKeys_WritesEveryGraphicPageAndAddsTheirDataPointsToTheIdBlocks()
        {
            using var p = new TestProject();

            var (files, shown) = Export(p);

            Assert.Empty(shown);
            string[] pages = { "PV_1.xpv", "PV_2.xpv", "PV_3.xpv", "PV_4.xpv", "PV_5.xpv",
                               "#8C3D2E91-47A5-4F0B-B6E2-91D7A4C35B08#_PV_1.xgui", "#5E0F6A3C-2B71-4D8E-9A47-3C1B0D8E6F21#_PV_2.xpv",
                               "#BEA0415A-1B2A-4CB3-AB45-A184467BBC78#_PV_3.xgui" };
            foreach (string dir in new[] { Path.Combine(p.Folder, "VisuCfgSvg", "ALL"), Path.Combine(p.Folder, "Web", "ALL") })
                foreach (string page in pages)
                    Assert.True(File.Exists(Path.Combine(dir, page)), Path.Combine(dir, page));
            string page4 = File.ReadAllText(Path.Combine(p.Folder, "Web", "ALL", "PV_4.xpv"));
            Assert.Contains("<PageIni Project=\"Anlage1\" ID=\"0x21000004\"", page4);
            Assert.Contains("UsedDP=\"0x15000003 0x18000002\"", page4);
            // HK1_PU is on the graphics Anlagenbild and HK1_Grafik only, LUE_EIN on the web board graphic Web_Info only.
            Assert.Equal("HK1_PU", Row(files["6610.json"], "0x18000001")[0]);
            Assert.Equal("HK1_PU", Row(files["GE6611_Deutsch.json"], "0x18000001")[0]);
            Assert.Equal("LUE_EIN", Row(files["GE6611_Deutsch.json"], "0x18000002")[0]);
        }

        // Stored data the export meets: the last page of a level whose sheet is gone, a list parameter without values,
        // a shortcut row of a graphic that the plant no longer has, and then a configuration with shortcuts but no
        // pages. Every JSON text written stays valid, read by a parser that refuses stray commas (Json.NET takes them),
        // and the graphic's row keeps the name stored with it.
        [Fact]
        public void Export_SkippedPagesEmptyListParameterAndRowOfDeletedGraphic_GiveValidJson()
        {
            using var p = new TestProject();
            void AssertStrictJson()
            {
                foreach (string strFile in Directory.GetFiles(Path.Combine(p.Folder, "out")))
                    new System.Web.Script.Serialization.JavaScriptSerializer().DeserializeObject(File.ReadAllText(strFile));
            }
            CSaGPItemVisuObjektEnum cfg = p.Plant.VISUAL_ENUM.GetItemEnum(Konf1);
            cfg.DeleteItemData("15D09D04-6CB2-47F6-B400-DFD25AE0D6DD");     // HK1_Grafik, last page below Heizung
            cfg.DeleteItemData("80F949ED-5773-4AE5-B60E-B84F6C13D1EE");     // Anlagenbild, last page of the top level
            ((CSaGPItemListenParameter)p.Plant.FbCfg.PARA.GetParameter(0x04000001)).WerteFeld.Clear();
            CSaGPItemVisuObjektData sheet = cfg.GetListDatenBlaetter().Single(d => d.Name == "$ProzView_Shortcuts_SollIst");
            var rows = FormVisuGrid.DeserializeVisuData(sheet.VisuCfgValue);
            rows.Add(new ItemDpVisuGrid(-1, 0x21000009, "Altbild", ""));
            sheet.VisuCfgValue = FormVisuGrid.SerializeVisuData(rows);

            var (files, shown) = Export(p);

            Assert.Empty(shown);
            AssertStrictJson();
            Assert.Equal(new[] { "Gruppe Heizung", "Gruppe Lueftung", "Uebersicht" }, files["6610.json"]["visu"].Select(t => ((JProperty)t).Name).Skip(3));   // after the shortcuts
            Assert.Equal("Altbild", Row(files["6610.json"], "0x21000009")[0]);
            Assert.Equal("Altbild", Row(files["GE6611_Deutsch.json"], "0x21000009")[0]);

            cfg.Hierachie = "";
            (files, shown) = Export(p);

            Assert.Empty(shown);
            AssertStrictJson();
            Assert.Equal(3, files["6610.json"]["visu"].Count());     // the shortcuts alone
        }

        // A "GF" configuration is refused with nothing made; so is bCreateFiles=true.
        [Fact]
        public void CreateWebKonfigurationString_RefusesGFConfigurationAndCreateFiles()
        {
            using var p = new TestProject();
            p.Plant.VISUAL_ENUM.GetItemEnum(Konf1).Typ = "GF";

            var (tabGF, shownGF) = CreateString(p, false, "6610");

            Assert.Empty(tabGF["6610"]);
            Assert.Equal(new[] { "ERROR-CreateWebKonfigurationsDateien(): CreateWebKonfigurationDateien(): itemVisu.Typ ==> GF is not supported" }, shownGF);

            p.Plant.VISUAL_ENUM.GetItemEnum(Konf1).Typ = "TF";
            var (_, shownTF) = CreateString(p, true);

            Assert.Equal(new[] { "ERROR-CreateWebKonfigurationsDateien(): CreateWebKonfigurationDateien(): TF Flag CreateFile (TRUE) is not supported" }, shownTF);
        }
    }
}
