/*
 * Drives the setup window through NUnit tests. Each test builds an InstallerForm, sets the folder
 * box and check boxes found by their caption, clicks a button, and hands a stop condition to
 * Env.Run. Afterwards it checks the files, registry values, links or messages the run left behind.
 * SetUp gives each test a fresh working directory and clears the uninstall key and the desktop
 * link, so nothing from an earlier install is seen as this one's. Install is the shared path for
 * tests that need a finished setup, and it returns the folder it chose so callers can inspect it.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using EnvySetup;
using Microsoft.Win32;
using NUnit.Framework;

namespace Tests
{
    public class InstallerTests
    {
        [SetUp]
        public void SetUp()
        {
            // Mono's Start Menu folder lands in the current directory.
            Environment.CurrentDirectory = Env.NewDir();
            // Passing false keeps the delete from throwing when no earlier install registered the
            // key.
            Registry.CurrentUser.DeleteSubKeyTree(Env.UninstallKey, false);
            File.Delete(Env.DesktopLink);
        }

        private static bool OnFinishPage(Form form)
        {
            // The label can be found whichever page is showing, so the page is told by whether the
            // label's parent is visible.
            return Env.Find<Label>(form, "You're all set").Parent.Visible;
        }

        /// <summary>
        /// Runs setup on a fresh folder: choose() sets the welcome page, Install is clicked, and the
        /// window closes once the finish page shows and until() holds.
        /// </summary>
        private static string Install(Action<InstallerForm> choose, Func<InstallerForm, bool> until = null)
        {
            // The folder is a child of a new directory, so setup always starts on a path that
            // doesn't exist yet.
            string dir = Path.Combine(Env.NewDir(), "ENVY PDF");
            // finished keeps the last value of the stop condition, so the assert below fails if
            // the run ended without ever reaching the finish page.
            bool finished = false;
            using (var form = new InstallerForm(new Options()))
            {
                Env.Run(form, delegate
                {
                    Env.Find<TextBox>(form, null).Text = dir;
                    // choose runs after the folder is set, so a test can still change the welcome
                    // page's boxes before the click.
                    choose(form);
                    Env.Find<Button>(form, "Install ENVY PDF").PerformClick();
                }, () => (finished = OnFinishPage(form)) && (until == null || until(form)));
            }
            Assert.That(finished, "the finish page");
            return dir;
        }

        private static void Untick(Form form, string box)
        {
            Env.Find<CheckBox>(form, box).Checked = false;
        }

        // Install fills the folder, the registry and both links, shows the engine warning,
        // and the ticked launch box starts the installed reader.
        [Test]
        public void InstallReachesTheFinishPage()
        {
            // Deleting the log first means File.Exists in the stop condition only turns true once
            // the reader launched by this install writes it.
            File.Delete(EdgePdf.Program.LogFile);
            bool warned = false;
            // Because of &&, the log is only checked once the warning link is visible, and warned
            // records whether the warning was seen when the run stopped.
            string dir = Install(form => { }, form => (warned = Env.Find<LinkLabel>(form, "Open the Microsoft download page").Visible) && File.Exists(EdgePdf.Program.LogFile));
            string exe = Path.Combine(dir, "EnvyPDF.exe");
            try
            {
                Assert.That(warned, "engine warning");
                StringAssert.Contains("form: file=", File.ReadAllText(EdgePdf.Program.LogFile), "the reader started");
                foreach (string file in new[] { "EnvyPDF.exe", "WebView2Stub.dll", "EnvyUninstall.exe" })
                    Assert.That(File.Exists(Path.Combine(dir, file)), file);
                Assert.That(Env.Value(Env.UninstallKey, "InstallLocation"), Is.EqualTo(dir));
                // The quiet uninstall command is the quoted uninstaller path plus /S, the same
                // switch InstalledUninstallerTakesItAllAway runs it with.
                Assert.That(Env.Value(Env.UninstallKey, "QuietUninstallString"), Is.EqualTo("\"" + Path.Combine(dir, "EnvyUninstall.exe") + "\" /S"));
                Assert.That(Env.Value(@"Software\Classes\.pdf", ""), Is.EqualTo("EnvyPDF.PDF"));
                // The quotes keep the space in "ENVY PDF" inside one argument, for example
                // "/tmp/a/ENVY PDF/EnvyPDF.exe" "%1".
                Assert.That(Env.Value(@"Software\Classes\EnvyPDF.PDF\shell\open\command", ""), Is.EqualTo("\"" + exe + "\" \"%1\""));
                foreach (string lnk in new[] { Env.DesktopLink, Path.Combine(Env.StartMenu, "ENVY PDF.lnk") })
                {
                    byte[] link = File.ReadAllBytes(lnk);
                    // A shell link file begins with its header size, 0x4C, so the first byte shows
                    // the shortcut was written in that format.
                    Assert.That(link[0], Is.EqualTo(0x4C), lnk);
                    // Decoding the raw bytes as text lets the target path be searched for inside
                    // the binary link.
                    StringAssert.Contains(exe, Encoding.Default.GetString(link), lnk);
                }
            }
            finally
            {
                // This runs in finally so the launched reader is stopped even when an assertion
                // failed; processes whose /proc cmdline can't be read, or that exit first, are
                // skipped by the empty catch.
                foreach (Process p in Process.GetProcesses())
                    try { if (File.ReadAllText("/proc/" + p.Id + "/cmdline").Contains(exe)) p.Kill(); } catch { }
            }
        }

        // A cleared shortcut box takes away that link and leaves the other.
        [Test]
        public void ClearedShortcutBoxLeavesTheOther()
        {
            // On the false round the Start Menu box stays ticked and the desktop box is cleared;
            // on the true round it is the other way round, which is what the two asserts below
            // check.
            foreach (bool desktop in new[] { false, true })
            {
                // Calling SetUp again clears the first round's desktop link and uninstall key
                // before the second install.
                SetUp();
                Install(form =>
                {
                    Untick(form, desktop ? "Add ENVY PDF to the Start Menu" : "Create a desktop shortcut");
                    // The launch box is cleared so no reader process outlives the test.
                    Untick(form, "Open ENVY PDF when setup finishes");
                });
                Assert.That(File.Exists(Env.DesktopLink), Is.EqualTo(desktop));
                Assert.That(Directory.Exists(Env.StartMenu), Is.EqualTo(!desktop));
            }
        }

        // An empty folder is refused at once, a folder that can't be made (a file's path) by the
        // install; each with its message, back on the welcome page, with nothing registered.
        // (Mono's TextBox holds no path that Path.GetFullPath refuses, so that check can't be tried.)
        [Test]
        public void RefusedFolderReturnsToWelcome()
        {
            // An existing file's path can't become a directory, so this folder passes the welcome
            // page and fails during the install itself.
            string file = Path.Combine(Env.NewDir(), "a file");
            File.WriteAllText(file, "");
            // A folder of only spaces counts as empty and is refused before any install starts.
            foreach (string folder in new[] { "  ", file })
            {
                var said = new List<string>();
                bool welcome = false;
                using (var form = new InstallerForm(new Options()))
                using (Env.CloseMessageBoxes(said))
                {
                    Env.Run(form, delegate
                    {
                        Env.Find<TextBox>(form, null).Text = folder;
                        Env.Find<Button>(form, "Install ENVY PDF").PerformClick();
                    }, () => said.Count > 0 && (welcome = Env.Find<Label>(form, "INSTALL").Parent.Visible));
                }
                // There must be exactly one message, and its opening words depend on which folder
                // was tried.
                Assert.That(said, Has.Count.EqualTo(1).And.All.StartsWith(folder == file ? "Setup could not finish." : "Please choose an install location."));
                Assert.That(welcome);
                // No uninstall key shows that the refusal came before anything was registered.
                Assert.That(Env.KeyExists(Env.UninstallKey), Is.False);
            }
        }

        // A registered install whose folder exists opens as an update on that folder.
        [Test]
        public void RegisteredInstallOpensAsUpdate()
        {
            string dir = Env.NewDir();
            // The null round leaves the key that SetUp cleared absent, the "-gone" round registers
            // a folder that doesn't exist, and only the last round registers one that does; the
            // key carries over between rounds and is overwritten.
            foreach (string location in new[] { null, dir + "-gone", dir })
            {
                if (location != null)
                    using (RegistryKey k = Registry.CurrentUser.CreateSubKey(Env.UninstallKey)) k.SetValue("InstallLocation", location);
                bool update = location == dir;
                using (var form = new InstallerForm(new Options()))
                {
                    Assert.That(Env.Find<Label>(form, update ? "UPDATE" : "INSTALL"), Is.Not.Null, location);
                    Assert.That(Env.Find<Label>(form, update ? "Welcome back" : "Welcome to ENVY PDF"), Is.Not.Null, location);
                    // A fresh install offers the default folder from a new Options, while an
                    // update offers the registered one.
                    Assert.That(Env.Find<TextBox>(form, null).Text, Is.EqualTo(update ? dir : new Options().InstallDir));
                    Assert.That(Env.Find<CheckBox>(form, "Open ENVY PDF when setup finishes").Checked, Is.EqualTo(!update));
                }
            }
        }

        // The folder picked in Browse's dialog (here its "Personal" node, the home folder) goes into the box.
        [Test]
        public void BrowsePicksTheFolder()
        {
            string picked = null;
            using (var form = new InstallerForm(new Options()))
            using (var user = new System.Windows.Forms.Timer())
            {
                // The timer ticks on the UI thread's message loop, so it can answer the Browse
                // dialog while that dialog is open; the text box is read right after the click.
                user.Interval = 300;
                user.Tick += delegate
                {
                    // ToList copies the open forms first, because clicking OK closes the dialog
                    // and changes Application.OpenForms.
                    foreach (Form dialog in Application.OpenForms.Cast<Form>().Where(f => f.Text == "Browse For Folder").ToList())
                    {
                        TreeView tree = Env.Find<TreeView>(dialog, null);
                        foreach (TreeNode node in tree.Nodes[0].Nodes)
                            if (node.Text == "Personal") tree.SelectedNode = node;
                        Env.Find<Button>(dialog, "OK").PerformClick();
                    }
                };
                user.Start();
                Env.Run(form, delegate
                {
                    Env.Find<Button>(form, "Browse").PerformClick();
                    picked = Env.Find<TextBox>(form, null).Text;
                }, () => true);
            }
            Assert.That(picked, Is.EqualTo(Environment.GetFolderPath(Environment.SpecialFolder.Personal)));
        }

        // Closing while setup runs is refused with a message; afterwards the window closes.
        [Test]
        public void ClosingWhileBusyIsRefused()
        {
            var said = new List<string>();
            bool finished = false;
            using (var form = new InstallerForm(new Options()))
            using (Env.CloseMessageBoxes(said))
            {
                Env.Run(form, delegate
                {
                    Env.Find<TextBox>(form, null).Text = Path.Combine(Env.NewDir(), "ENVY PDF");
                    Untick(form, "Open ENVY PDF when setup finishes");
                    Env.Find<Button>(form, "Install ENVY PDF").PerformClick();
                    // Close is called straight after Install is clicked, while setup is still
                    // busy, which should produce the single captured message.
                    form.Close();
                }, () => finished = OnFinishPage(form));
                Assert.That(form.IsDisposed, "closed after setup");
            }
            Assert.That(finished);
            Assert.That(said, Is.EqualTo(new[] { "Please wait until setup has finished." }));
        }

        // Setup, then the installed EnvyUninstall.exe /S, leaves nothing of what setup wrote.
        [Test]
        public void InstalledUninstallerTakesItAllAway()
        {
            string dir = Install(form => Untick(form, "Open ENVY PDF when setup finishes"));
            Assert.That(Env.Mono(Path.Combine(dir, "EnvyUninstall.exe"), "/S"), Is.EqualTo(0));
            Env.AssertRemoved(null);
            // The folder goes only after the uninstaller has exited, so it is polled for rather
            // than checked once.
            Env.WaitFor(() => !Directory.Exists(dir), "install folder deleted");
        }
    }
}
