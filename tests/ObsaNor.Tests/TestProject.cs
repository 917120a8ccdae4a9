using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Crownwood.DotNetMagic.Controls;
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
            // the drawing objects the test left are finalized now and not while the next test draws:
            // Mono's libgdiplus has been seen to free a font twice when its finalizer thread deletes fonts meanwhile
            GC.Collect();
            GC.WaitForPendingFinalizers();
            try { Directory.Delete(Folder, true); } catch (IOException) { }
        }
    }

    /// <summary>Helpers the tests share to drive the plug-in's controls.</summary>
    public static class TestUi
    {
        /// <summary>Calls the instance method (mostly an event handler) of o by name.</summary>
        public static object Call(object o, string name, params object[] args) =>
            o.GetType().GetMethod(name, BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance).Invoke(o, args);

        /// <summary>Runs action with Ctrl held as Mono's keyboard state has it (Control.ModifierKeys): its drag loop under X11 gives KeyState 0.</summary>
        public static void WithCtrl(Action action)
        {
            object driver = typeof(Control).Assembly.GetType("System.Windows.Forms.XplatUI").GetField("driver", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
            object keyboard = driver.GetType().GetField("Keyboard", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
            var keys = (byte[])keyboard.GetType().GetField("key_state_table", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(keyboard);
            keys[(int)Keys.ControlKey] = 0x80;
            try { action(); } finally { keys[(int)Keys.ControlKey] = 0; }
        }

        /// <summary>The context menu shown last; null if none is shown.</summary>
        public static ContextMenuStrip ShownContextMenu()
        {
            // Mono keeps the created tool strips in ToolStripManager
            var strips = (List<WeakReference>)typeof(ToolStripManager).GetField("toolstrips", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
            return strips.Select(w => w.Target).OfType<ContextMenuStrip>().LastOrDefault(c => c.Visible);
        }

        /// <summary>Clicks the menu entry with the mouse in the menu or drop-down it was put into (its owner).</summary>
        public static void MouseClick(ToolStripItem item)
        {
            var args = new MouseEventArgs(MouseButtons.Left, 1, item.Bounds.X + item.Bounds.Width / 2, item.Bounds.Y + item.Bounds.Height / 2, 0);
            foreach (string strStep in new[] { "OnMouseMove", "OnMouseDown", "OnMouseUp" })
                typeof(ToolStrip).GetMethod(strStep, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(item.Owner, new object[] { args });
        }

        /// <summary>Ends the running label edit of the tree with the text typed (null: Escape).</summary>
        public static void EndLabelEdit(TreeControl tree, string text)
        {
            var box = (TextBox)typeof(TreeControl).GetField("_edit", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(tree);
            Assert.NotNull(box);
            if (text != null) box.Text = text;
            typeof(TreeControl).GetMethod("EndEdit", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(tree, new object[] { text != null });
        }

        /// <summary>The node texts, children in brackets: "A(B,C),D".</summary>
        public static string Shape(NodeCollection nc) =>
            string.Join(",", nc.Select(n => n.Text + (n.Nodes.Count > 0 ? "(" + Shape(n.Nodes) + ")" : "")));

        /// <summary>Runs action; the WinForms message boxes shown meanwhile are closed and what text gives of them returned.</summary>
        public static List<string> ClosingMessageBoxes(Action action, Func<Form, string> text)
        {
            var shown = new List<string>();
            var timer = new Timer { Interval = 50 };
            timer.Tick += (s, e) =>
            {
                foreach (Form f in Application.OpenForms.Cast<Form>().Where(f => f.GetType().Name == "MessageBoxForm").ToList())
                {
                    shown.Add(text(f));
                    f.Close();
                }
            };
            timer.Start();
            try { action(); } finally { timer.Stop(); timer.Dispose(); }
            return shown;
        }
    }
}
