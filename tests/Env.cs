using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Win32;
using NUnit.Framework;

namespace Tests
{
    /// <summary>What the tests share: the checkout's folders, child programs under mono, and what an install leaves behind.</summary>
    internal static class Env
    {
        public const string UninstallKey = @"Software\Microsoft\Windows\CurrentVersion\Uninstall\ENVY PDF";

        // Every key that Remover.Run and RemoveAssociations delete whole.
        public static readonly string[] Keys = { UninstallKey, @"Software\Classes\EnvyPDF.PDF", @"Software\Classes\Applications\EnvyPDF.exe", @"Software\ENVYPDF" };

        /// <summary>The checkout: the first folder above the tests that holds stubs/.</summary>
        public static readonly string Root = FindRoot(TestContext.CurrentContext.TestDirectory);

        public static string DesktopLink
        {
            get { return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory), "ENVY PDF.lnk"); }
        }

        // Mono's SpecialFolder.Programs is empty, so this is relative to the current directory.
        public static string StartMenu
        {
            get { return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Programs), "ENVY PDF"); }
        }

        public static string DataDir
        {
            get { return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "EdgePDFViewer"); }
        }

        private static string FindRoot(string dir)
        {
            while (!Directory.Exists(Path.Combine(dir, "stubs"))) dir = Path.GetDirectoryName(dir);
            return dir;
        }

        public static string NewDir()
        {
            string dir = Path.Combine(Path.GetTempPath(), "envy-test-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }

        /// <summary>Runs a program under mono, as the README starts it: stubs/ first on PATH, in the current directory.</summary>
        public static int Mono(string exe, params string[] args)
        {
            ProcessStartInfo psi = new ProcessStartInfo("mono", string.Join(" ", new[] { exe }.Concat(args).Select(a => "\"" + a + "\"")));
            psi.UseShellExecute = false;
            psi.WorkingDirectory = Environment.CurrentDirectory;
            psi.EnvironmentVariables["PATH"] = Path.Combine(Root, "stubs") + ":" + Environment.GetEnvironmentVariable("PATH");
            using (Process p = Process.Start(psi))
            {
                Assert.That(p.WaitForExit(60000), "mono " + exe + " did not exit");
                return p.ExitCode;
            }
        }

        public static void WaitFor(Func<bool> done, string what)
        {
            for (int i = 0; i < 300 && !done(); i++) Thread.Sleep(100);
            Assert.That(done(), what);
        }

        /// <summary>The first control of type T under root with that text, or with any text when text is null.</summary>
        public static T Find<T>(Control root, string text) where T : Control
        {
            foreach (Control c in root.Controls)
            {
                if (c is T && (text == null || c.Text == text)) return (T)c;
                T inner = Find<T>(c, text);
                if (inner != null) return inner;
            }
            return null;
        }

        /// <summary>
        /// Runs the form's message loop: does the user's part once it is shown, then closes it when
        /// until() holds, or after 20 seconds.
        /// </summary>
        public static void Run(Form form, Action user, Func<bool> until = null)
        {
            using (var poll = new System.Windows.Forms.Timer())
            {
                int ticks = 0;
                poll.Interval = 100;
                poll.Tick += delegate { if ((until != null && until()) || ++ticks > 200) form.Close(); };
                form.Shown += delegate { if (user != null) user(); poll.Start(); };
                Application.Run(form);
            }
        }

        /// <summary>Closes each message box as it opens and keeps its text: Mono's MessageBox is a form of its own.</summary>
        public static System.Windows.Forms.Timer CloseMessageBoxes(List<string> said)
        {
            var poll = new System.Windows.Forms.Timer();
            poll.Interval = 100;
            poll.Tick += delegate
            {
                foreach (Form box in Application.OpenForms.Cast<Form>().Where(f => f.GetType().Name == "MessageBoxForm").ToList())
                {
                    said.Add((string)box.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(box));
                    box.Close();
                }
            };
            poll.Start();
            return poll;
        }

        public static bool KeyExists(string name)
        {
            using (RegistryKey k = Registry.CurrentUser.OpenSubKey(name)) return k != null;
        }

        public static object Value(string key, string name)
        {
            using (RegistryKey k = Registry.CurrentUser.OpenSubKey(key)) return k == null ? null : k.GetValue(name);
        }

        /// <summary>Plants what an install leaves in HKCU, on the desktop and in the Start Menu.</summary>
        public static void PlantInstall(string pdfDefault)
        {
            foreach (string name in Keys)
                using (RegistryKey k = Registry.CurrentUser.CreateSubKey(name + @"\shell")) k.SetValue("", "x");
            using (RegistryKey k = Registry.CurrentUser.CreateSubKey(@"Software\Classes\.pdf")) k.SetValue("", pdfDefault);
            using (RegistryKey k = Registry.CurrentUser.CreateSubKey(@"Software\Classes\.pdf\OpenWithProgids")) k.SetValue("EnvyPDF.PDF", "");
            using (RegistryKey k = Registry.CurrentUser.CreateSubKey(@"Software\RegisteredApplications")) k.SetValue("ENVY PDF", @"Software\ENVYPDF\Capabilities");
            Directory.CreateDirectory(Path.GetDirectoryName(DesktopLink));
            File.WriteAllText(DesktopLink, "");
            Directory.CreateDirectory(StartMenu);
            File.WriteAllText(Path.Combine(StartMenu, "ENVY PDF.lnk"), "");
        }

        /// <summary>Checks that nothing of an install is left, but a .pdf default that names another program.</summary>
        public static void AssertRemoved(string pdfDefault)
        {
            foreach (string name in Keys) Assert.That(KeyExists(name), Is.False, name);
            Assert.That(Value(@"Software\Classes\.pdf\OpenWithProgids", "EnvyPDF.PDF"), Is.Null);
            Assert.That(Value(@"Software\RegisteredApplications", "ENVY PDF"), Is.Null);
            Assert.That(Value(@"Software\Classes\.pdf", ""), Is.EqualTo(pdfDefault));
            Assert.That(File.Exists(DesktopLink), Is.False, "desktop link");
            Assert.That(Directory.Exists(StartMenu), Is.False, "Start Menu folder");
        }
    }
}
