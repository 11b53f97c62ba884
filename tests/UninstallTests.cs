using System;
using System.IO;
using System.Windows.Forms;
using NUnit.Framework;

namespace Tests
{
    public class UninstallTests
    {
        [SetUp]
        public void SetUp()
        {
            Environment.CurrentDirectory = Env.NewDir();
            Directory.CreateDirectory(Env.DataDir);
        }

        // /S removes the install's traces; the batch file, run by stubs/cmd.exe, deletes the
        // folder once the uninstaller has exited, and the data folder only with --data. cmd reads
        // the batch file in the OEM code page, so a folder named in other letters than ASCII goes too.
        [TestCase(false, "OtherApp.PDF", "OtherApp.PDF", "ENVY PDF")]
        [TestCase(true, "EnvyPDF.PDF", null, "ENVY PDF")]
        [TestCase(false, "OtherApp.PDF", "OtherApp.PDF", "José")]
        public void SilentRemovesEverything(bool data, string pdfDefault, string pdfDefaultAfter, string folder)
        {
            Env.PlantInstall(pdfDefault);
            string installDir = Path.Combine(Env.NewDir(), folder);
            Directory.CreateDirectory(installDir);
            string exe = Path.Combine(installDir, "EnvyUninstall.exe");
            File.Copy(typeof(EnvyUninstall.Remover).Assembly.Location, exe);
            Assert.That(data ? Env.Mono(exe, "/S", "--data") : Env.Mono(exe, "--silent"), Is.EqualTo(0));
            Env.AssertRemoved(pdfDefaultAfter);
            Env.WaitFor(() => !Directory.Exists(installDir), "install folder deleted");
            Assert.That(Directory.Exists(Env.DataDir), Is.EqualTo(!data), "data folder");
        }

        // "Remove ENVY PDF" with the box ticked removes everything and passes the box on. In this
        // process the uninstaller's folder is the test runner's, so no cmd.exe is on PATH: the
        // scheduled delete fails, and is logged after the other steps.
        [Test]
        public void WindowRemoves()
        {
            Env.PlantInstall("EnvyPDF.PDF");
            File.Delete(EnvyUninstall.Remover.LogPath);
            bool busyShown = false;
            using (var form = new EnvyUninstall.UninstallForm())
            {
                Env.Run(form, delegate
                {
                    Env.Find<CheckBox>(form, "Also delete my bookmarks and ink").Checked = true;
                    Env.Find<Button>(form, "Remove ENVY PDF").PerformClick();
                    busyShown = Env.Find<Label>(form, "Removing ENVY PDF...").Visible;
                });
            }
            Assert.That(busyShown);
            Env.AssertRemoved(null);
            Assert.That(File.ReadAllText(EnvyUninstall.Remover.LogPath), Does.Contain("data=True").And.Contain("associations removed").And.Contain("schedule: "));
        }

        [Test]
        public void KeepItRemovesNothing()
        {
            Env.PlantInstall("EnvyPDF.PDF");
            using (var form = new EnvyUninstall.UninstallForm())
            {
                Env.Run(form, delegate { Env.Find<Button>(form, "Keep it").PerformClick(); });
            }
            Assert.That(Env.KeyExists(Env.UninstallKey));
            Assert.That(File.Exists(Env.DesktopLink));
            Assert.That(Directory.Exists(Env.StartMenu));
        }
    }
}
