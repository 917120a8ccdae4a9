using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using IXRIRIO.E33_Utils.GrafPro;
using IXRIRIO.GrafPro;
using IXRIRIO.GrafPro.Bibliothek;
using IXRIRIO.GrafPro.DataBase;
using Xunit;

namespace ObsaNor.Tests
{
    /// <summary>The plug-in's host calls: consistency check, CLEANUP job, deleting the generated web files.</summary>
    public class PluginJobTests
    {
        const string Konf1 = "B0D9E417-C436-4EFA-9B85-E947F2322C61";
        const string SheetZuluftWerte = "07B85273-0D60-49D8-B241-5948100EFA12";    // holds the unknown 0x150000FF
        const string SheetHK1 = "D2080717-2035-4659-B5E4-83FC10A928EB";

        static List<string> Check(Anlage anl)
        {
            new Plugin().DataConsistencyCheck(anl.VISUAL_ENUM, anl.FbCfg.CreateDpInfo(), out List<string> warnings, out bool bOk);
            Assert.True(bOk);
            return warnings;
        }

        static List<uint> Rows(Anlage anl, string sheet) =>
            FormVisuGrid.DeserializeVisuDataWithTypedList(anl.VISUAL_ENUM.GetDatenBlatt(Konf1, sheet).VisuCfgValue).Select(i => i.ID).ToList();

        /// <summary>Runs CLEANUP on the current plant; gives its result, the message shown and whether RaiseUIControl was sent.</summary>
        static (bool ok, string message, bool notified) Cleanup(string strJob = "CLEANUP")
        {
            string message = null;
            MessageBoxEx.Answer = text => { message = text; return DialogResult.OK; };
            var listener = new Listener();
            GpMessengerClient client = Globals.GrafProMessenger.CreateClient(listener);
            try
            {
                Anlage anl = Daten.CurrentProjekt;
                new Plugin().DoJob(strJob, anl, anl.FbCfg.CreateDpInfo(), null, out bool bOk);
                return (bOk, message, listener.Got.Contains(EventHint.RaiseUIControl));
            }
            finally { client.Terminate(); }
        }

        class Listener : IMessengerNotify
        {
            public readonly List<EventHint> Got = new List<EventHint>();
            public uint ClientMessengerNotify(object source, SaPlugInEventArgs args, bool b) { Got.Add(args.Hint); return 0; }
        }

        // One warning for the row whose data point the project does not know.
        [Fact]
        public void DataConsistencyCheck_WarnsForRowWithUnknownDataPoint()
        {
            using var p = new TestProject();

            List<string> warnings = Check(p.Plant);

            Assert.Single(warnings);
            Assert.EndsWith(" 0x150000FF;" + Konf1 + ";" + SheetZuluftWerte, warnings[0]);
            new Plugin().DataConsistencyCheck(null, null, out _, out bool bWrongArgs);
            Assert.False(bWrongArgs);
        }

        // CLEANUP removes the row, stores, notifies and shows the count; an unknown job gives false.
        [Fact]
        public void DoJob_Cleanup_RemovesUnknownRowsStoresNotifiesAndShowsCount()
        {
            using var p = new TestProject();
            List<uint> before = Rows(p.Plant, SheetZuluftWerte);

            var result = Cleanup();

            Assert.True(result.ok);
            Assert.True(result.notified);
            Assert.EndsWith(" 1", result.message);
            Anlage anl = p.Reload();
            Assert.Equal(before.Where(id => id != 0x150000FF), Rows(anl, SheetZuluftWerte));
            Assert.Empty(Check(anl));
            Assert.False(Cleanup("UNKNOWN").ok);
        }

        // Subfolders of VisuCfgSvg (but CACHE ones) and Web are deleted, files lying directly in them stay.
        [Fact]
        public void DeleteVisuPageWebFiles_DeletesSubfoldersButCacheAndTopFiles()
        {
            using var p = new TestProject();
            string svg = Path.Combine(p.Folder, "VisuCfgSvg"), web = Path.Combine(p.Folder, "Web");
            foreach (string f in new[] { "VisuCfgSvg/Page1/sub/b.svg", "VisuCfgSvg/SvgCache/c.svg", "VisuCfgSvg/top.svg", "Web/ALL/x/y.json", "Web/index.html" })
            {
                string path = Path.Combine(p.Folder, f);
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                File.WriteAllText(path, "x");
            }

            new Plugin().DeleteVisuPageWebFiles_TabVisu();

            Assert.Equal(new[] { Path.Combine(svg, "SvgCache") }, Directory.GetDirectories(svg));
            Assert.True(File.Exists(Path.Combine(svg, "SvgCache", "c.svg")));
            Assert.True(File.Exists(Path.Combine(svg, "top.svg")));
            Assert.Empty(Directory.GetDirectories(web));
            Assert.True(File.Exists(Path.Combine(web, "index.html")));
        }

        // A DUMMY ID is no warning for the check, but CLEANUP removes it with the unknown ones.
        [Fact]
        public void DummyRows_SkippedByCheck_RemovedByCleanup()
        {
            using var p = new TestProject();
            CSaGPItemVisuObjektData sheet = p.Plant.VISUAL_ENUM.GetDatenBlatt(Konf1, SheetHK1);
            ArrayList rows = FormVisuGrid.DeserializeVisuData(sheet.VisuCfgValue);
            int known = rows.Count;
            rows.Add(new ItemDpVisuGrid(0, 0x000000FF));
            sheet.VisuCfgValue = FormVisuGrid.SerializeVisuData(rows);

            Assert.Single(Check(p.Plant));
            var result = Cleanup();

            Assert.EndsWith(" 2", result.message);
            Assert.Equal(known, Rows(p.Reload(), SheetHK1).Count);
        }

        // Nothing to remove: the project file is not written, but the notice and the count 0 still follow.
        [Fact]
        public void DoJob_Cleanup_NothingToRemove_DoesNotStore()
        {
            using var p = new TestProject();
            Cleanup();
            p.Reload();
            string file = Directory.GetFiles(p.Folder, "*.json").Single();
            DateTime old = new DateTime(2000, 1, 1, 0, 0, 0, DateTimeKind.Utc);
            File.SetLastWriteTimeUtc(file, old);

            var result = Cleanup();

            Assert.True(result.ok);
            Assert.True(result.notified);
            Assert.EndsWith(" 0", result.message);
            Assert.Equal(old, File.GetLastWriteTimeUtc(file));
        }
    }
}
