/*
 * Tests the reader's MainForm and its command line. One test runs the built reader with --eval and
 * --shot, then reads back the saved PNG and the timestamped log. The others construct MainForm
 * with a chosen WebView2 environment task and check the title text, the caption glyphs, the dark
 * title bar, and the message shown when no engine loads. Ready is a single environment task,
 * started once when the class loads and shared by the tests that need a working engine.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using EdgePdf;
using Microsoft.Web.WebView2.Core;
using Microsoft.Win32;
using NUnit.Framework;

namespace Tests
{
    public class ReaderTests
    {
        private const string Personalize = @"Software\Microsoft\Windows\CurrentVersion\Themes\Personalize";

        /// <summary>
        /// Passing null for the browser folder, user data folder and options asks WebView2 for its
        /// defaults.
        /// </summary>
        private static readonly Task<CoreWebView2Environment> Ready = CoreWebView2Environment.CreateAsync(null, null, null);

        private static TitleBar TitleBarOf(Form form)
        {
            // Single throws unless the form holds exactly one TitleBar among its direct controls.
            return form.Controls.OfType<TitleBar>().Single();
        }

        // EnvyPDF.exe file.pdf --eval ... --shot out.png opens the file, runs the script,
        // saves a PNG of the page and exits, logging each step.
        [Test]
        public void ShotSavesThePageAndExits()
        {
            string dir = Env.NewDir();
            string pdf = Path.Combine(dir, "Sample.pdf");
            string png = Path.Combine(dir, "page.png");
            // A minimal PDF with only a catalog and a trailer is enough for the navigation to
            // complete.
            File.WriteAllText(pdf, "%PDF-1.4\n1 0 obj<</Type/Catalog>>endobj\ntrailer<</Root 1 0 R>>\n%%EOF\n");
            File.Delete(Program.LogFile);
            Assert.That(Env.Mono(typeof(MainForm).Assembly.Location, pdf, "--eval", "document.title", "--shot", png), Is.EqualTo(0));
            // A width above 100 shows a real page was captured, and disposing the image releases
            // the file.
            using (Image page = Image.FromFile(png)) Assert.That(page.Width, Is.GreaterThan(100));
            string[] log = File.ReadAllLines(Program.LogFile);
            // Each log line must start with an elapsed-time stamp such as "[42ms] ".
            Assert.That(log, Has.All.Match(@"^\[\d+ms\] "));
            Assert.That(string.Join("\n", log), Does.Contain("navigate " + pdf).And.Contain("navigation completed: success=True")
                .And.Contain("eval: null").And.Contain("shot saved: " + png));
        }

        // A failed or an unstarted environment task ends in the message, not in a crash.
        [Test]
        public void NoEnvironmentShowsTheMessage()
        {
            // One task has already failed and the other was never started, so it stays unfinished;
            // both must end in the message.
            var tasks = new[]
            {
                Task.FromException<CoreWebView2Environment>(new DllNotFoundException("WebView2Loader.dll")),
                new Task<CoreWebView2Environment>(() => { throw new DllNotFoundException("WebView2Loader.dll"); })
            };
            foreach (var task in tasks)
            {
                string message = null;
                using (var form = new MainForm(null, null, null, task))
                    Env.Run(form, null, () => (message = form.Controls.OfType<Label>().Select(l => l.Text).FirstOrDefault()) != null);
                Assert.That(message, Does.Contain("Microsoft Edge WebView2 Runtime").And.Contain("WebView2Loader.dll"));
            }
        }

        // With no file the title is "ENVY PDF"; maximizing shows the restore glyph, and back.
        [Test]
        public void WindowStateDrivesTheTitleBar()
        {
            // kinds[0] is read after maximizing and kinds[1] after restoring.
            var kinds = new CaptionKind[2];
            using (var form = new MainForm(null, null, null, Ready))
            {
                // The glyph is taken from the one caption button that is neither Minimize nor
                // Close.
                Func<CaptionKind> glyph = () => TitleBarOf(form).Controls.OfType<EdgePdf.CaptionButton>().Single(b => b.Kind != CaptionKind.Minimize && b.Kind != CaptionKind.Close).Kind;
                Env.Run(form, delegate
                {
                    form.ToggleMaximize();
                    kinds[0] = glyph();
                    form.ToggleMaximize();
                    kinds[1] = glyph();
                }, () => true);
                Assert.That(form.Text, Is.EqualTo("ENVY PDF"));
            }
            Assert.That(kinds, Is.EqualTo(new[] { CaptionKind.Restore, CaptionKind.Maximize }));
        }

        // AppsUseLightTheme 0 gives a dark title bar, 1 a light one.
        [Test]
        public void AppsThemeSetsTheTitleBar()
        {
            try
            {
                foreach (int light in new[] { 0, 1 })
                {
                    // The value is written before the form is built, and Dark is checked right
                    // after construction, so the theme must be read when the form is created.
                    using (RegistryKey k = Registry.CurrentUser.CreateSubKey(Personalize)) k.SetValue("AppsUseLightTheme", light);
                    using (var form = new MainForm(null, null, null, Ready))
                        Assert.That(TitleBarOf(form).Dark, Is.EqualTo(light == 0));
                }
            }
            finally
            {
                // Passing false keeps cleanup from throwing if the key is already gone.
                Registry.CurrentUser.DeleteSubKeyTree(Personalize, false);
            }
        }
    }
}
