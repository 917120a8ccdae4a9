// Stand-in host program: start of the engineering program that loads the plug-in. With only a project folder it opens
// the main window; the other commands run the plug-in's host calls from the command line.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using IXRIRIO.GrafPro;
using IXRIRIO.GrafPro.Bibliothek;
using IXRIRIO.GrafPro.DataBase;
using ObsaNor;
using PluginAnlageVisualization;
using SaPluginInterface;

namespace ObsaNorHost
{
    public static class HostProgram
    {
        public const string Usage =
            "usage: ObsaNorHost <project folder>                                   open the main window\n" +
            "       ObsaNorHost <project folder> export <plant> <configuration> <out folder> [station] [key ...]\n" +
            "       ObsaNorHost <project folder> check <plant>\n" +
            "       ObsaNorHost <project folder> cleanup <plant>\n" +
            "       ObsaNorHost <project folder> deletewebfiles";

        [STAThread]
        public static int Main(string[] args)
        {
            if (args.Length < 1 || !Directory.Exists(args[0]))
            {
                Console.Error.WriteLine(Usage);
                return 2;
            }
            Daten.LoadProjekt(args[0]);
            if (args.Length == 1)
            {
                Application.EnableVisualStyles();
                HostMainForm form = new HostMainForm();
                form.Shown += (s, e) => form.LoadPlants();
                Application.Run(form);
                return 0;
            }
            try
            {
                return RunCommand(args, Console.Out);
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine("error: " + ex.Message);
                return 1;
            }
        }

        public static int RunCommand(string[] args, TextWriter output)
        {
            Plugin plugin = new Plugin();
            if (IXRIRIO.E33_Utils.GrafPro.Globals.AppForm == null)
                IXRIRIO.E33_Utils.GrafPro.Globals.AppForm = new CommandLineAppForm(Console.Error);
            switch (args[1])
            {
                case "export":
                    {
                        Anlage anl = GetPlant(args[2]);
                        Daten.CurrentProjekt = anl;
                        CSaGPItemVisuObjektEnum cfg = anl.VISUAL_ENUM.GetListVisuObjects().Find(c => c.Name == args[3] || c.KonfigurationsGuid == args[3]);
                        if (cfg == null)
                            throw new ArgumentException("unknown configuration " + args[3]);
                        uint uiStation = args.Length > 5 ? uint.Parse(args[5]) : 0xffff;
                        // A symbol table run starts with a fresh data point info whose temp cache holds the table of
                        // the data points used in the graphics (station -> graphic -> format -> data points); the
                        // plug-in fetches that info with CreateDpInfo(false) and fills the table.
                        anl.FbCfg.CreateDpInfo(true).SymtabCreation_TempCache["SVG-Creation"] = new System.Collections.Hashtable();
                        // The web project folder of the station, where the graphics' page files are copied to.
                        Directory.CreateDirectory(IXRIRIO.E33_Utils.GrafPro.DriveUtil.WebProzessView(uiStation));
                        WebKonfigurationVisualization wkv = new WebKonfigurationVisualization();
                        string[] keys = args.Length > 6 ? args.Skip(6).ToArray() : new[] { "6610", "GE6611" };
                        foreach (string key in keys)
                            wkv.TabKonfig[key] = new List<WebKonfigurationVisualization.DataProjectJason>();
                        plugin.CreateWebKonfigurationString(wkv, anl.Name, cfg, false, uiStation, DateTime.Now);
                        Directory.CreateDirectory(args[4]);
                        int iFiles = 0;
                        foreach (KeyValuePair<string, List<WebKonfigurationVisualization.DataProjectJason>> pair in wkv.TabKonfig)
                        {
                            foreach (WebKonfigurationVisualization.DataProjectJason json in pair.Value)
                            {
                                string strFile = Path.Combine(args[4], pair.Key + (json.IdentLang.Length > 0 ? "_" + json.IdentLang : "") + ".json");
                                File.WriteAllText(strFile, json.Data.ToString(), new UTF8Encoding(false));
                                output.WriteLine(strFile);
                                iFiles++;
                            }
                        }
                        return iFiles > 0 ? 0 : 1;
                    }
                case "check":
                    {
                        Anlage anl = GetPlant(args[2]);
                        plugin.DataConsistencyCheck(anl.VISUAL_ENUM, anl.FbCfg.CreateDpInfo(), out List<string> listWarnings, out bool bOk);
                        foreach (string strWarning in listWarnings)
                            output.WriteLine(strWarning);
                        output.WriteLine(bOk ? "check done: " + listWarnings.Count + " warning(s)" : "check failed");
                        return bOk ? 0 : 1;
                    }
                case "cleanup":
                    {
                        Anlage anl = GetPlant(args[2]);
                        Daten.CurrentProjekt = anl;
                        plugin.DoJob("CLEANUP", anl, anl.FbCfg.CreateDpInfo(), null, out bool bOk);
                        output.WriteLine(bOk ? "cleanup done" : "cleanup failed");
                        return bOk ? 0 : 1;
                    }
                case "deletewebfiles":
                    plugin.DeleteVisuPageWebFiles_TabVisu();
                    output.WriteLine("web files deleted");
                    return 0;
            }
            output.WriteLine(Usage);
            return 2;
        }

        /// <summary>The host's application functions without a main window: status texts go to the writer; no graphic
        /// editor is open, so nothing blocks a delete.</summary>
        private sealed class CommandLineAppForm : IAppFormFunc
        {
            private readonly TextWriter m_log;

            public CommandLineAppForm(TextWriter log) { m_log = log; }

            public void AddWaiter(int iTyp, string strKey, string strMessage, object oParam1 = null, object oParam2 = null) => WriteStatusMessage(strMessage);
            public void WriteStatusMessage(string strMessage) { if (!string.IsNullOrEmpty(strMessage)) m_log.WriteLine(strMessage); }
            public void EditXamlVecGraphic(string strAnlage, uint uiIdGrafik, ItemMultiDisplayFormatObjectGrafik format) { }
            public void EditXamlVecGraphic(string strAnlage, string strKonfigurationsGuid, string strDatenBlattGuid, ItemDpVisuGrid item) { }
            public bool CanDeleteXamlVecGraphic(uint uiIdGrafik) => true;
            public bool CanDeleteNodeVisuHierarchie(System.Collections.Hashtable tabNodes) => true;
        }

        private static Anlage GetPlant(string strName)
        {
            Anlage anl = Daten.GetProjekt(strName);
            if (anl == null)
                throw new ArgumentException("unknown plant " + strName);
            return anl;
        }
    }
}
