using System;
using System.IO;
using System.Windows.Forms;
using IXRIRIO.E33_Utils.GrafPro;
using IXRIRIO.GrafPro;
using IXRIRIO.GrafPro.DataBase;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ObsaNor.Tests
{
    /// <summary>
    /// A fresh copy of the sample project for each test, loaded as the host loads it. Message boxes answer Yes
    /// unless a test sets another answer.
    /// </summary>
    public class TestProject : IDisposable
    {
        public readonly string Folder;

        public TestProject()
        {
            string strSample = Path.Combine(RepoRoot(), "stubs", "SampleProject");
            Folder = Path.Combine(Path.GetTempPath(), "obsanor-test-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Folder);
            foreach (string strFile in Directory.GetFiles(strSample))
                File.Copy(strFile, Path.Combine(Folder, Path.GetFileName(strFile)));
            MessageBoxEx.Answer = _ => DialogResult.Yes;
            Daten.LoadProjekt(Folder);
        }

        public Anlage Plant => Daten.CurrentProjekt;

        /// <summary>Loads the project folder again, as a restart of the program does.</summary>
        public Anlage Reload()
        {
            Daten.LoadProjekt(Folder);
            return Daten.CurrentProjekt;
        }

        public static string RepoRoot()
        {
            string strDir = AppDomain.CurrentDomain.BaseDirectory;
            while (strDir != null && !Directory.Exists(Path.Combine(strDir, "stubs", "SampleProject")))
                strDir = Path.GetDirectoryName(strDir);
            return strDir;
        }

        public void Dispose()
        {
            MessageBoxEx.Answer = null;
            // windows a test left open (editors, hosts) would be found by the next test
            foreach (Form form in new System.Collections.Generic.List<Form>(System.Linq.Enumerable.Cast<Form>(Application.OpenForms)))
            {
                form.Close();
                form.Dispose();
            }
            try { Directory.Delete(Folder, true); } catch (IOException) { }
        }
    }
}
