/*
 * Builds a borderless 720x540 setup window with a fixed brand strip on the left and three pages
 * (welcome, progress, finish) stacked in the same area to its right. The welcome page collects a
 * folder and three checkbox choices. StartInstall checks the folder, writes the choices into the
 * shared Options object, and runs Installer.Install on a BackgroundWorker, whose progress
 * callbacks drive the bar and status text on the UI thread. The busy flag is set before the worker
 * starts and cleared when it completes; while set, it blocks a second install and cancels any
 * attempt to close. On success the finish page appears, with an optional engine warning and a way
 * to start the installed program; on failure the welcome page returns for a retry.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.IO;
using System.Windows.Forms;

namespace EnvySetup
{
    // Borderless, centred installer window: a brand panel down the left,
    // light surfaces, one blue accent.
    internal sealed class InstallerForm : Form
    {
        /// <summary>
        /// Every page panel starts at x = SideW and is ClientSize.Width - SideW wide, so with the
        /// 720 px client each page is 480 px wide.
        /// </summary>
        private const int SideW = 240;

        /// <summary>
        /// Shared with Installer.Install. The constructor's values only seed the welcome page
        /// defaults; StartInstall overwrites Dir, NoShortcuts and NoLaunch before the worker reads
        /// them.
        /// </summary>
        private readonly Options opt;
        private readonly Bitmap logo;

        private Panel pageWelcome;
        private Panel pageProgress;
        private Panel pageFinish;

        private TextBox txtDir;
        private RoundButton btnBrowse;
        private CheckBox chkDesktop;
        private CheckBox chkStart;
        private CheckBox chkLaunch;
        private RoundButton btnInstall;

        private RoundButton btnOpen;
        private RoundButton btnFinish;

        private ProgressBarEx bar;
        private Label lblStatus;

        private Label lblWarning;
        private LinkLabel lnkWarning;

        /// <summary>
        /// A new worker is created for each install attempt, so a retry after a failure starts
        /// clean.
        /// </summary>
        private BackgroundWorker worker;
        /// <summary>
        /// True from the moment StartInstall commits until RunWorkerCompleted runs. It guards both
        /// re-entry and OnClosing.
        /// </summary>
        private bool busy;
        /// <summary>
        /// Assigned only after a successful result; until then Launch does nothing.
        /// </summary>
        private string installedExe;

        public InstallerForm(Options opt)
        {
            this.opt = opt;
            logo = Installer.LoadLogo();

            Text = "ENVY PDF Setup";
            FormBorderStyle = FormBorderStyle.None;
            StartPosition = FormStartPosition.CenterScreen;
            ClientSize = new Size(720, 540);
            BackColor = Color.White;
            Font = new Font("Segoe UI", 9F);
            DoubleBuffered = true;

            // Extracting the icon can throw. Any failure is ignored and the default form icon
            // stays.
            try { Icon = Icon.ExtractAssociatedIcon(Application.ExecutablePath); } catch { }

            // Brand panel down the left.
            BrandPanel brand = new BrandPanel(logo);
            brand.SetBounds(0, 0, SideW, ClientSize.Height);
            Controls.Add(brand);

            // All three pages must exist before ShowPage runs, because ShowPage reads every page
            // field.
            BuildWelcome();
            BuildProgress();
            BuildFinish();

            // With no window border, this box is the only title-bar style close control. It sits
            // at x = 678, inside the page area, so BringToFront keeps it above the page panels
            // added earlier.
            CloseBox close = new CloseBox();
            close.SetBounds(ClientSize.Width - 42, 12, 30, 30);
            close.Click += delegate { Close(); };
            Controls.Add(close);
            close.BringToFront();

            ShowPage(pageWelcome);
            FormClosing += OnClosing;
        }

        // ---------------------------------------------------------------
        // Pages
        // ---------------------------------------------------------------

        private Label MakeLabel(string text, float size, Color color, FontStyle style, int x, int y, int w, int h)
        {
            // AutoSize is off so text wraps inside the fixed bounds. The transparent background
            // lets the white page show through.
            Label l = new Label();
            l.Text = text;
            l.AutoSize = false;
            l.SetBounds(x, y, w, h);
            l.Font = new Font("Segoe UI", size, style);
            l.ForeColor = color;
            l.BackColor = Color.Transparent;
            return l;
        }

        /// <summary>
        /// Height is fixed at 24 for every checkbox; only the position and width vary.
        /// </summary>
        private CheckBox MakeCheck(string text, int x, int y, int w)
        {
            CheckBox c = new CheckBox();
            c.Text = text;
            c.SetBounds(x, y, w, 24);
            c.ForeColor = Color.FromArgb(52, 63, 80);
            c.BackColor = Color.White;
            c.UseVisualStyleBackColor = false;
            c.Font = new Font("Segoe UI", 9.25F);
            return c;
        }

        private void BuildWelcome()
        {
            pageWelcome = new Panel();
            pageWelcome.SetBounds(SideW, 0, ClientSize.Width - SideW, ClientSize.Height);
            pageWelcome.BackColor = Color.White;
            Controls.Add(pageWelcome);

            // A non-empty result means an earlier install exists. That switches the headings and
            // button text, makes the existing folder the default, and leaves the launch box
            // unchecked by default.
            string installed = Installer.GetInstalledDir();
            bool upgrading = !string.IsNullOrEmpty(installed);

            Label kicker = MakeLabel(upgrading ? "UPDATE" : "INSTALL", 8F, Color.FromArgb(26, 123, 226), FontStyle.Bold, 38, 46, 200, 18);
            Label big = MakeLabel(upgrading ? "Welcome back" : "Welcome to ENVY PDF", 21F, Color.FromArgb(24, 32, 46), FontStyle.Bold, 38, 66, 410, 38);
            Label sub = MakeLabel(
                upgrading
                    ? "A newer build is ready. Your bookmarks, stars and ink stay exactly where they are."
                    : "A calm, fast PDF reader for Windows. It installs just for you - no administrator needed.",
                9.5F, Color.FromArgb(100, 112, 130), FontStyle.Regular, 38, 108, 406, 46);

            Label where = MakeLabel("INSTALL LOCATION", 7.75F, Color.FromArgb(112, 124, 142), FontStyle.Bold, 38, 170, 220, 18);

            // Bordered field with the Browse button beside it.
            FieldPanel dirBox = new FieldPanel();
            dirBox.SetBounds(38, 190, 300, 34);
            txtDir = new TextBox();
            txtDir.BorderStyle = BorderStyle.None;
            txtDir.SetBounds(11, 8, 278, 20);
            txtDir.Font = new Font("Segoe UI", 9.5F);
            txtDir.BackColor = Color.White;
            // When upgrading, the folder already in use wins over opt.InstallDir.
            txtDir.Text = upgrading ? installed : opt.InstallDir;
            // The TextBox has no border of its own, so focus is shown by toggling the surrounding
            // field's focused look.
            txtDir.Enter += delegate { dirBox.SetFocused(true); };
            txtDir.Leave += delegate { dirBox.SetFocused(false); };
            dirBox.Controls.Add(txtDir);

            btnBrowse = new RoundButton();
            btnBrowse.Text = "Browse";
            btnBrowse.Outline = true;
            btnBrowse.Font = new Font("Segoe UI", 9F, FontStyle.Bold);
            btnBrowse.SetBounds(344, 190, 100, 34);
            btnBrowse.Click += delegate { Browse(); };

            chkDesktop = MakeCheck("Create a desktop shortcut", 38, 246, 300);
            // Both shortcut boxes take their initial state from the single NoShortcuts flag.
            chkDesktop.Checked = !opt.NoShortcuts;
            chkStart = MakeCheck("Add ENVY PDF to the Start Menu", 38, 274, 320);
            chkStart.Checked = !opt.NoShortcuts;
            chkLaunch = MakeCheck("Open ENVY PDF when setup finishes", 38, 302, 340);
            // On an upgrade this stays unchecked whatever NoLaunch says.
            chkLaunch.Checked = !upgrading && !opt.NoLaunch;

            btnInstall = new RoundButton();
            btnInstall.Text = upgrading ? "Update ENVY PDF" : "Install ENVY PDF";
            btnInstall.SetBounds(38, 364, 406, 48);
            btnInstall.Click += delegate { StartInstall(); };

            LinkLabel cancel = new LinkLabel();
            cancel.Text = "Cancel";
            cancel.SetBounds(38, 422, 406, 22);
            cancel.TextAlign = ContentAlignment.MiddleCenter;
            cancel.Font = new Font("Segoe UI", 9F);
            cancel.LinkColor = Color.FromArgb(118, 130, 148);
            cancel.ActiveLinkColor = Color.FromArgb(60, 72, 90);
            cancel.LinkBehavior = LinkBehavior.HoverUnderline;
            cancel.BackColor = Color.White;
            // Goes through OnClosing like every other close path. The welcome page is hidden while
            // busy, so this link cannot be clicked during an install.
            cancel.Click += delegate { Close(); };

            Label foot = MakeLabel("Free to use  |  Your files never leave this PC", 8.25F, Color.FromArgb(146, 156, 172), FontStyle.Regular, 38, 470, 406, 20);

            pageWelcome.Controls.Add(kicker);
            pageWelcome.Controls.Add(big);
            pageWelcome.Controls.Add(sub);
            pageWelcome.Controls.Add(where);
            pageWelcome.Controls.Add(dirBox);
            pageWelcome.Controls.Add(btnBrowse);
            pageWelcome.Controls.Add(chkDesktop);
            pageWelcome.Controls.Add(chkStart);
            pageWelcome.Controls.Add(chkLaunch);
            pageWelcome.Controls.Add(btnInstall);
            pageWelcome.Controls.Add(cancel);
            pageWelcome.Controls.Add(foot);
        }

        private void BuildProgress()
        {
            pageProgress = new Panel();
            pageProgress.SetBounds(SideW, 0, ClientSize.Width - SideW, ClientSize.Height);
            pageProgress.BackColor = Color.White;
            pageProgress.Visible = false;
            Controls.Add(pageProgress);

            Label kicker = MakeLabel("INSTALLING", 8F, Color.FromArgb(26, 123, 226), FontStyle.Bold, 38, 46, 200, 18);
            Label big = MakeLabel("Setting things up", 21F, Color.FromArgb(24, 32, 46), FontStyle.Bold, 38, 66, 410, 38);
            Label sub = MakeLabel("This usually takes less than a minute. Please keep this window open.", 9.5F, Color.FromArgb(100, 112, 130), FontStyle.Regular, 38, 108, 406, 44);

            lblStatus = MakeLabel("Getting ready...", 9.75F, Color.FromArgb(52, 63, 80), FontStyle.Regular, 38, 222, 406, 24);
            bar = new ProgressBarEx();
            bar.SetBounds(38, 250, 406, 14);
            Label foot = MakeLabel("Made for Windows 7, 8, 10 and 11  |  Installs just for you", 8.5F, Color.FromArgb(146, 156, 172), FontStyle.Regular, 38, 286, 406, 22);

            pageProgress.Controls.Add(kicker);
            pageProgress.Controls.Add(big);
            pageProgress.Controls.Add(sub);
            pageProgress.Controls.Add(lblStatus);
            pageProgress.Controls.Add(bar);
            pageProgress.Controls.Add(foot);
        }

        private void BuildFinish()
        {
            pageFinish = new Panel();
            pageFinish.SetBounds(SideW, 0, ClientSize.Width - SideW, ClientSize.Height);
            pageFinish.BackColor = Color.White;
            pageFinish.Visible = false;
            Controls.Add(pageFinish);

            CheckBadge badge = new CheckBadge();
            badge.SetBounds(38, 56, 64, 64);
            Label big = MakeLabel("You're all set", 21F, Color.FromArgb(24, 32, 46), FontStyle.Bold, 118, 62, 326, 36);
            Label sub = MakeLabel("ENVY PDF is installed and ready. Open a PDF, make it yours, and enjoy the quiet.", 9.5F, Color.FromArgb(100, 112, 130), FontStyle.Regular, 118, 104, 326, 46);

            // Stays empty and hidden unless the install result carries EngineWarning text. The
            // link below is shown only together with it.
            lblWarning = MakeLabel("", 8.75F, Color.FromArgb(173, 84, 24), FontStyle.Regular, 38, 174, 406, 52);
            lblWarning.Visible = false;
            lnkWarning = new LinkLabel();
            lnkWarning.Text = "Open the Microsoft download page";
            lnkWarning.SetBounds(38, 228, 320, 22);
            lnkWarning.LinkColor = Color.FromArgb(13, 95, 190);
            lnkWarning.Visible = false;
            lnkWarning.LinkClicked += delegate
            {
                // Starting a URL hands it to the shell's default handler. Any failure is ignored.
                try { System.Diagnostics.Process.Start("https://go.microsoft.com/fwlink/p/?LinkId=2124703"); } catch { }
            };

            btnOpen = new RoundButton();
            btnOpen.Text = "Open ENVY PDF";
            btnOpen.SetBounds(38, 318, 232, 48);
            btnOpen.Click += delegate { Launch(); };

            btnFinish = new RoundButton();
            btnFinish.Text = "Finish";
            btnFinish.Outline = true;
            btnFinish.SetBounds(282, 318, 162, 48);
            btnFinish.Click += delegate { Close(); };

            Label foot = MakeLabel("You can remove ENVY PDF anytime from Settings -> Apps, or from the Start Menu.", 8.5F, Color.FromArgb(146, 156, 172), FontStyle.Regular, 38, 392, 406, 40);

            pageFinish.Controls.Add(badge);
            pageFinish.Controls.Add(big);
            pageFinish.Controls.Add(sub);
            pageFinish.Controls.Add(lblWarning);
            pageFinish.Controls.Add(lnkWarning);
            pageFinish.Controls.Add(btnOpen);
            pageFinish.Controls.Add(btnFinish);
            pageFinish.Controls.Add(foot);
        }

        private void Browse()
        {
            using (FolderBrowserDialog dlg = new FolderBrowserDialog())
            {
                dlg.Description = "Choose where ENVY PDF should live";
                dlg.ShowNewFolderButton = true;
                // The dialog opens at the current text. Cancelling the dialog leaves the field
                // unchanged.
                dlg.SelectedPath = txtDir.Text;
                if (dlg.ShowDialog(this) == DialogResult.OK)
                    txtDir.Text = dlg.SelectedPath;
            }
        }

        private void StartInstall()
        {
            // The Install button is also disabled while busy; this check stops any second entry
            // regardless.
            if (busy) return;
            string dir = txtDir.Text.Trim();
            if (dir.Length == 0)
            {
                MessageBox.Show(this, "Please choose an install location.", "ENVY PDF Setup",
                    MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }

            try
            {
                // Relative input is resolved against the current directory, so "Apps\Envy" becomes
                // a full path under it. Malformed input throws and is reported as a bad path
                // instead of reaching the installer.
                dir = Path.GetFullPath(dir);
            }
            catch
            {
                MessageBox.Show(this, "That folder path does not look right. Please pick another one.", "ENVY PDF Setup",
                    MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }

            opt.Dir = dir;
            // The checkbox values are copied into locals because DoWork runs off the UI thread and
            // must not read controls.
            bool wantDesktop = chkDesktop.Checked;
            bool wantStart = chkStart.Checked;
            // NoShortcuts is true only when both boxes are cleared. If exactly one is cleared,
            // both shortcuts are still created and ApplyShortcutChoices deletes the unwanted one.
            // Example: desktop on, Start off gives NoShortcuts false, and the Start Menu folder is
            // removed afterwards.
            opt.NoShortcuts = !wantDesktop && !wantStart;
            // Passed to the installer, but the launch at completion reads chkLaunch directly.
            opt.NoLaunch = !chkLaunch.Checked;

            busy = true;
            btnInstall.Enabled = false;
            // Switches pages by hand; the result is the same as ShowPage(pageProgress).
            pageWelcome.Visible = false;
            pageProgress.Visible = true;
            lblStatus.Text = "Getting ready...";
            // Resets the bar and status text so a retry after a failure does not show the previous
            // run's progress.
            bar.Value = 0;

            worker = new BackgroundWorker();
            worker.WorkerReportsProgress = true;
            // Runs on a thread-pool thread. An exception from Install ends the work here, skips
            // ApplyShortcutChoices, and arrives as e.Error in RunWorkerCompleted.
            worker.DoWork += delegate(object sender, DoWorkEventArgs e)
            {
                // Each callback goes through ReportProgress, which raises ProgressChanged on the
                // UI thread where touching controls is allowed.
                e.Result = Installer.Install(opt, delegate(int pct, string text)
                {
                    ((BackgroundWorker)sender).ReportProgress(pct, text);
                });
                // Runs whenever Install returns without throwing, including when its result
                // reports Ok false.
                ApplyShortcutChoices(wantDesktop, wantStart);
            };
            worker.ProgressChanged += delegate(object sender, ProgressChangedEventArgs e)
            {
                // Clamps the reported value to 0..100 before assigning it, so 130 shows as 100 and
                // -5 as 0.
                bar.Value = Math.Max(0, Math.Min(100, e.ProgressPercentage));
                // A null or non-string state leaves the previous status text in place.
                if (e.UserState is string) lblStatus.Text = (string)e.UserState;
            };
            worker.RunWorkerCompleted += delegate(object sender, RunWorkerCompletedEventArgs e)
            {
                // Cleared before either outcome is handled, so the window can be closed once an
                // error box is dismissed.
                busy = false;
                if (e.Error != null)
                {
                    Installer.Log("ui install failed: " + e.Error);
                    MessageBox.Show(this,
                        "Setup could not finish.\n\n" + e.Error.Message,
                        "ENVY PDF Setup", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    pageProgress.Visible = false;
                    pageWelcome.Visible = true;
                    btnInstall.Enabled = true;
                    return;
                }

                // The as cast yields null for a null or non-InstallResult value, and that case is
                // treated the same as Ok being false.
                InstallResult res = e.Result as InstallResult;
                if (res == null || !res.Ok)
                {
                    MessageBox.Show(this, "Setup could not finish. Please try again.",
                        "ENVY PDF Setup", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    pageProgress.Visible = false;
                    pageWelcome.Visible = true;
                    btnInstall.Enabled = true;
                    return;
                }

                installedExe = res.ExePath;
                pageProgress.Visible = false;
                pageFinish.Visible = true;
                // A warning does not make the install fail; the finish page still shows, with the
                // warning and link added.
                if (!string.IsNullOrEmpty(res.EngineWarning))
                {
                    lblWarning.Text = res.EngineWarning;
                    lblWarning.Visible = true;
                    lnkWarning.Visible = true;
                }

                // Reads the checkbox at completion time, so the choice made on the welcome page
                // decides the launch.
                if (chkLaunch.Checked) Launch();
            };
            worker.RunWorkerAsync();
        }

        // Removes the shortcuts the user did not want after the install has run.
        private void ApplyShortcutChoices(bool wantDesktop, bool wantStart)
        {
            try
            {
                // Checks the user's desktop for "ENVY PDF.lnk" and Start Menu entries under an
                // "ENVY PDF" folder in the per-user Programs folder; each is removed only when its
                // box was cleared.
                string desk = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory), "ENVY PDF.lnk");
                if (!wantDesktop && File.Exists(desk)) File.Delete(desk);

                string prog = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Programs), "ENVY PDF");
                // The Start Menu folder is deleted recursively. Its own failure is swallowed
                // silently, while other errors reach the outer catch and are logged.
                if (!wantStart && Directory.Exists(prog)) try { Directory.Delete(prog, true); } catch { }
            }
            catch (Exception e) { Installer.Log("shortcut choice: " + e.Message); }
        }

        private void Launch()
        {
            // Does nothing before a successful install, or if the executable has since
            // disappeared.
            if (string.IsNullOrEmpty(installedExe) || !File.Exists(installedExe)) return;
            try
            {
                // Uses shell execution with the working directory set to the executable's own
                // folder, so relative paths inside the program resolve there. Failures are logged,
                // not shown.
                System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(installedExe)
                {
                    WorkingDirectory = Path.GetDirectoryName(installedExe),
                    UseShellExecute = true
                });
            }
            catch (Exception e) { Installer.Log("launch: " + e.Message); }
        }

        private void ShowPage(Panel page)
        {
            // Makes the given page the only visible one; a panel that is none of the three hides
            // all of them.
            pageWelcome.Visible = page == pageWelcome;
            pageProgress.Visible = page == pageProgress;
            pageFinish.Visible = page == pageFinish;
        }

        private void OnClosing(object sender, FormClosingEventArgs e)
        {
            // Every close path passes through here: the close box, Cancel, Finish and system close
            // requests. While busy the close is cancelled and the user is told to wait.
            if (busy)
            {
                e.Cancel = true;
                MessageBox.Show(this, "Please wait until setup has finished.", "ENVY PDF Setup",
                    MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            using (Pen p = new Pen(Color.FromArgb(222, 228, 236)))
            {
                // Width and height are reduced by one because a 1 px DrawRectangle covers one
                // pixel past the given size; this keeps the right and bottom edges inside the
                // client area.
                e.Graphics.DrawRectangle(p, 0, 0, ClientSize.Width - 1, ClientSize.Height - 1);
            }
        }
    }
}
