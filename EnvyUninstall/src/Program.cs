/*
 * Uninstalls the app for the current user, either silently from command-line switches or through a
 * borderless confirmation window. Both paths end in Remover.Run, which closes running EnvyPDF
 * processes, deletes per-user registry entries, the desktop shortcut and the Start menu folder,
 * and then starts a temporary batch script that deletes the install folder and, if asked, the data
 * folder. The script is started before this process exits and deletes the folders after a fixed
 * pause. Each removal stage catches its own errors and appends them to a log in the temp folder,
 * so one failure does not stop the later stages. The remaining classes only draw the window; the
 * form calls Remover.Run when its remove button is clicked and closes itself shortly afterwards.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Text;
using System.Windows.Forms;
using Microsoft.Win32;

namespace EnvyUninstall
{
	internal static class Program
	{
		/// <summary>
		/// Parses switches case-insensitively in any order. "/S" or "--silent" skips the window
		/// entirely, and "--data" makes that silent run delete the data folder as well. Without a
		/// silent switch the window is shown, and "--data" has no effect because the checkbox
		/// decides instead.
		/// </summary>
		[STAThread]
		private static void Main(string[] args)
		{
			bool silent = false;
			bool keepData = false;
			foreach (string a in args)
			{
				if (a.Equals("/S", StringComparison.OrdinalIgnoreCase) || a.Equals("--silent", StringComparison.OrdinalIgnoreCase))
				{
					silent = true;
				}
				if (a.Equals("--data", StringComparison.OrdinalIgnoreCase))
				{
					keepData = true;
				}
			}
			if (silent)
			{
				Remover.Run(keepData);
				// The silent path always exits with code 0, whatever failed inside Run, since Run
				// reports problems only through the log.
				Environment.Exit(0);
				return;
			}
			Application.EnableVisualStyles();
			Application.SetCompatibleTextRenderingDefault(false);
			Application.Run(new UninstallForm());
		}
	}

	/// <summary>Removes an install of ENVY PDF.</summary>
	internal static class Remover
	{
		/// <summary>Where to look if an uninstall ever needs diagnosing.</summary>
		public static string LogPath
		{
			get
			{
				return Path.Combine(Path.GetTempPath(), "envy-pdf-uninstall.log");
			}
		}

		/// <summary>
		/// Appends one line stamped with the local time of day, for example "14:05:09  registry:
		/// ...". Any I/O failure is swallowed, so logging can never abort an uninstall step.
		/// </summary>
		public static void Log(string message)
		{
			try
			{
				File.AppendAllText(LogPath, DateTime.Now.ToString("HH:mm:ss") + "  " + message + "\r\n");
			}
			catch
			{
			}
		}

		/// <summary>The folder this program itself lives in.</summary>
		public static string InstallDir
		{
			get
			{
				// This is the folder the running uninstaller sits in. Run therefore deletes its
				// own folder, which is why the deletion is handed off to a batch script.
				return Path.GetDirectoryName(Application.ExecutablePath);
			}
		}

		public static string DataDir
		{
			get
			{
				return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "EdgePDFViewer");
			}
		}

		/// <summary>
		/// The stages run in a fixed order. Running app processes are closed first so their files
		/// are not locked when the folder is removed. The registry, shortcuts and Start menu
		/// entries are removed next, and the folder deletion is scheduled last. Each stage has its
		/// own try, so a failure only skips that stage.
		/// </summary>
		public static void Run(bool deleteData)
		{
			string dir = InstallDir;
			Log("remove " + dir + " data=" + deleteData);
			try
			{
				// Each process is asked to close its main window and is given two seconds before
				// it is killed. Errors for one process are ignored so the loop moves on, and the
				// outer try covers a failure to list processes at all.
				foreach (Process process in Process.GetProcessesByName("EnvyPDF"))
				{
					try
					{
						process.CloseMainWindow();
						if (!process.WaitForExit(2000))
						{
							process.Kill();
						}
					}
					catch
					{
					}
				}
			}
			catch
			{
			}
			try
			{
				// The false argument makes DeleteSubKeyTree quietly do nothing when the key is
				// already gone, so running the uninstall twice does not log an error here.
				Registry.CurrentUser.DeleteSubKeyTree("Software\\Microsoft\\Windows\\CurrentVersion\\Uninstall\\ENVY PDF", false);
			}
			catch (Exception ex)
			{
				Log("registry: " + ex.Message);
			}
			RemoveAssociations();
			try
			{
				string lnk = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory), "ENVY PDF.lnk");
				if (File.Exists(lnk))
				{
					File.Delete(lnk);
				}
			}
			catch (Exception ex)
			{
				Log("desktop link: " + ex.Message);
			}
			try
			{
				string menu = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Programs), "ENVY PDF");
				if (Directory.Exists(menu))
				{
					Directory.Delete(menu, true);
				}
			}
			catch (Exception ex)
			{
				Log("start menu: " + ex.Message);
			}
			// The data folder path is passed only when requested; null tells ScheduleDelete to
			// leave it out of the script.
			ScheduleDelete(dir, deleteData ? DataDir : null);
		}

		/// <summary>
		/// Unpick the file association first so nothing is left pointing at a
		/// program that is about to be deleted. The .pdf default is only cleared
		/// while it still names this app's ProgId, so another viewer's claim
		/// is left alone.
		/// </summary>
		private static void RemoveAssociations()
		{
			// Everything here shares one try, so an exception in one registry step skips the steps
			// after it, though Run itself still continues.
			try
			{
				using (RegistryKey key = Registry.CurrentUser.OpenSubKey("Software\\Classes\\.pdf\\OpenWithProgids", true))
				{
					if (key != null)
					{
						key.DeleteValue("EnvyPDF.PDF", false);
					}
				}
				using (RegistryKey key = Registry.CurrentUser.OpenSubKey("Software\\Classes\\.pdf", true))
				{
					if (key != null)
					{
						// A missing default value or one that is not a string becomes "", which
						// never matches the ProgId, so the default is left untouched.
						string current = key.GetValue("") as string ?? "";
						if (string.Equals(current, "EnvyPDF.PDF", StringComparison.OrdinalIgnoreCase))
						{
							key.DeleteValue("", false);
						}
					}
				}
				Registry.CurrentUser.DeleteSubKeyTree("Software\\Classes\\EnvyPDF.PDF", false);
				Registry.CurrentUser.DeleteSubKeyTree("Software\\Classes\\Applications\\EnvyPDF.exe", false);
				Registry.CurrentUser.DeleteSubKeyTree("Software\\ENVYPDF", false);
				using (RegistryKey key = Registry.CurrentUser.OpenSubKey("Software\\RegisteredApplications", true))
				{
					if (key != null)
					{
						key.DeleteValue("ENVY PDF", false);
					}
				}
				Log("associations removed");
			}
			catch (Exception ex)
			{
				Log("associations: " + ex.Message);
			}
		}

		/// <summary>
		/// A file cannot delete itself, so a small batch file waits for this
		/// process to be gone and then removes the folder. It runs from %TEMP%
		/// so the folder being removed is not its working directory.
		/// </summary>
		private static void ScheduleDelete(string dir, string dataDir)
		{
			try
			{
				// A fresh GUID in the name keeps two uninstall runs from overwriting each other's
				// script.
				string batch = Path.Combine(Path.GetTempPath(), "envy-remove-" + Guid.NewGuid().ToString("N") + ".bat");
				StringBuilder sb = new StringBuilder();
				sb.AppendLine("@echo off");
				// %~f0 near the end expands to the script's own full path, so the script deletes
				// itself after removing the folders.
				sb.AppendLine("cd /d \"%TEMP%\"");
				// This five-second pause is the script's only wait before rmdir. The install
				// folder can only be removed if this process has exited by then, and the window's
				// 700 ms close timer leaves time for that.
				sb.AppendLine("timeout /t 5 /nobreak >nul 2>&1");
				sb.AppendLine("rmdir /s /q \"" + BatchEscape(dir) + "\" >nul 2>&1");
				// An empty or null dataDir leaves the second rmdir out, which keeps the user's
				// data.
				if (!string.IsNullOrEmpty(dataDir))
				{
					sb.AppendLine("rmdir /s /q \"" + BatchEscape(dataDir) + "\" >nul 2>&1");
				}
				sb.AppendLine("del /f /q \"%~f0\" >nul 2>&1");
				// cmd reads batch files in the OEM code page, not the ANSI one, so the script is
				// written in it for non-ASCII characters in the paths to match the folders on disk.
				File.WriteAllText(batch, sb.ToString(), Encoding.GetEncoding(CultureInfo.CurrentCulture.TextInfo.OEMCodePage));
				// cmd /c strips the outermost pair of quotes, so wrapping the quoted path in one
				// more pair keeps a temp path with spaces intact.
				ProcessStartInfo psi = new ProcessStartInfo("cmd.exe", "/c \"\"" + batch + "\"\"");
				psi.UseShellExecute = false;
				psi.CreateNoWindow = true;
				psi.WorkingDirectory = Path.GetTempPath();
				Process.Start(psi);
				Log("delete scheduled");
			}
			catch (Exception ex)
			{
				Log("schedule: " + ex.Message);
			}
		}

		/// <summary>Keeps a percent sign in a path from being expanded by the batch file.</summary>
		private static string BatchEscape(string path)
		{
			// Inside a batch file %% is read as a literal percent, so a folder named "a%b" is
			// written as "a%%b". A null path is returned unchanged.
			return path == null ? path : path.Replace("%", "%%");
		}
	}

	/// <summary>Small drawing helpers.</summary>
	internal static class Ui
	{
		/// <summary>
		/// Builds a closed rounded rectangle from four quarter arcs. The arc diameter is clamped to
		/// the rectangle's width and height so the corners never overlap. For example, a 100x22
		/// rectangle with radius 11 gives d = 22, which equals the height, so both ends become full
		/// semicircles.
		/// </summary>
		public static GraphicsPath Round(Rectangle r, int radius)
		{
			GraphicsPath gp = new GraphicsPath();
			int d = radius * 2;
			if (d > r.Width)
			{
				d = r.Width;
			}
			if (d > r.Height)
			{
				d = r.Height;
			}
			gp.AddArc(r.X, r.Y, d, d, 180f, 90f);
			gp.AddArc(r.Right - d, r.Y, d, d, 270f, 90f);
			gp.AddArc(r.Right - d, r.Bottom - d, d, d, 0f, 90f);
			gp.AddArc(r.X, r.Bottom - d, d, d, 90f, 90f);
			gp.CloseFigure();
			return gp;
		}
	}

	/// <summary>The header strip, drawn rather than assembled from images.</summary>
	internal sealed class UninstallHeader : Control
	{
		private readonly Bitmap logo;

		public UninstallHeader(Bitmap logo)
		{
			this.logo = logo;
			// These styles make OnPaint draw everything into an off-screen buffer, which avoids
			// flicker when the control is repainted.
			this.SetStyle(ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer, true);
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			Graphics g = e.Graphics;
			g.SmoothingMode = SmoothingMode.AntiAlias;
			Rectangle r = base.ClientRectangle;
			// Paints a slightly tilted blue gradient across the whole strip. Then a faint white
			// circle is drawn, placed partly off the top-right edge so only a soft corner glow
			// shows.
			using (LinearGradientBrush gradient = new LinearGradientBrush(r, Color.FromArgb(8, 58, 128), Color.FromArgb(30, 136, 229), 12f))
			{
				g.FillRectangle(gradient, r);
			}
			using (SolidBrush glow = new SolidBrush(Color.FromArgb(22, 255, 255, 255)))
			{
				g.FillEllipse(glow, r.Width - 140, -80, 220, 220);
			}
			if (this.logo != null)
			{
				g.InterpolationMode = InterpolationMode.HighQualityBicubic;
				g.DrawImage(this.logo, new Rectangle(30, 24, 54, 54));
			}
			using (Font title = new Font("Segoe UI", 17f, FontStyle.Bold, GraphicsUnit.Point))
			{
				using (Font sub = new Font("Segoe UI", 8.5f, FontStyle.Regular, GraphicsUnit.Point))
				{
					using (SolidBrush titleBrush = new SolidBrush(Color.White))
					{
						using (SolidBrush subBrush = new SolidBrush(Color.FromArgb(220, 240, 248, 255)))
						{
							g.DrawString("ENVY PDF", title, titleBrush, 96f, 26f);
							g.DrawString("Uninstall", sub, subBrush, 98f, 58f);
						}
					}
				}
			}
			// The pill is anchored 132 px from the right edge. In the 520 px wide window it spans
			// x 388 to 488, and radius 11 on its 22 px height makes the ends round.
			Rectangle pill = new Rectangle(r.Width - 132, 40, 100, 22);
			using (GraphicsPath pp = Ui.Round(pill, 11))
			{
				using (SolidBrush pillFill = new SolidBrush(Color.FromArgb(40, 255, 255, 255)))
				{
					using (Pen pillBorder = new Pen(Color.FromArgb(85, 255, 255, 255)))
					{
						g.FillPath(pillFill, pp);
						g.DrawPath(pillBorder, pp);
					}
				}
			}
			using (Font badgeFont = new Font("Segoe UI", 7f, FontStyle.Bold, GraphicsUnit.Point))
			{
				TextRenderer.DrawText(g, "STABLE 2.0", badgeFont, pill, Color.White, TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter);
			}
		}
	}

	/// <summary>A rounded button with a clean white/red theme.</summary>
	internal sealed class RoundBtn : Button
	{
		private const int Radius = 9;

		/// <summary>
		/// These are public fields rather than properties and give the resting gradient colours.
		/// Hover and pressed states use fixed colours instead.
		/// </summary>
		public Color FillTop = Color.FromArgb(224, 90, 79);

		public Color FillBottom = Color.FromArgb(198, 40, 40);

		public bool Outline;

		private bool hot;

		private bool down;

		public RoundBtn()
		{
			this.SetStyle(ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer, true);
			base.FlatStyle = FlatStyle.Flat;
			base.FlatAppearance.BorderSize = 0;
			base.BackColor = Color.White;
			this.Font = new Font("Segoe UI", 9.5f, FontStyle.Bold, GraphicsUnit.Point);
			base.Cursor = Cursors.Hand;
			base.UseVisualStyleBackColor = false;
		}

		protected override bool ShowFocusCues
		{
			get
			{
				return false;
			}
		}

		protected override void OnMouseEnter(EventArgs e)
		{
			this.hot = true;
			base.Invalidate();
			base.OnMouseEnter(e);
		}

		protected override void OnMouseLeave(EventArgs e)
		{
			this.hot = false;
			// Leaving the button also clears the pressed look, so a press dragged off the button
			// does not stay drawn as pressed.
			this.down = false;
			base.Invalidate();
			base.OnMouseLeave(e);
		}

		protected override void OnMouseDown(MouseEventArgs e)
		{
			if (e.Button == MouseButtons.Left)
			{
				this.down = true;
				base.Invalidate();
			}
			base.OnMouseDown(e);
		}

		protected override void OnMouseUp(MouseEventArgs e)
		{
			this.down = false;
			base.Invalidate();
			base.OnMouseUp(e);
		}

		protected override void OnPaintBackground(PaintEventArgs e)
		{
			e.Graphics.Clear(base.BackColor);
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			Graphics g = e.Graphics;
			g.SmoothingMode = SmoothingMode.AntiAlias;
			g.PixelOffsetMode = PixelOffsetMode.HighQuality;
			g.Clear(base.BackColor);
			// The path is one pixel smaller than the control so the right and bottom edges of the
			// outline fall inside the drawable area.
			Rectangle r = new Rectangle(0, 0, base.Width - 1, base.Height - 1);
			using (GraphicsPath gp = Ui.Round(r, Radius))
			{
				if (this.Outline)
				{
					// For every colour choice, a pressed button takes priority over a hovered one,
					// and a hovered one over the resting colour.
					Color c = this.down ? Color.FromArgb(233, 239, 247) : (this.hot ? Color.FromArgb(246, 249, 253) : Color.FromArgb(255, 255, 255));
					using (SolidBrush b = new SolidBrush(c))
					{
						g.FillPath(b, gp);
					}
					using (Pen p = new Pen(this.hot ? Color.FromArgb(176, 193, 214) : Color.FromArgb(210, 218, 229)))
					{
						g.DrawPath(p, gp);
					}
				}
				else
				{
					Color top = this.down ? Color.FromArgb(190, 45, 40) : (this.hot ? Color.FromArgb(238, 108, 97) : this.FillTop);
					Color bottom = this.down ? Color.FromArgb(150, 25, 25) : (this.hot ? Color.FromArgb(205, 48, 48) : this.FillBottom);
					using (LinearGradientBrush br = new LinearGradientBrush(r, top, bottom, 90f))
					{
						g.FillPath(br, gp);
					}
					using (Pen edge = new Pen(Color.FromArgb(48, 110, 20, 20)))
					{
						g.DrawPath(edge, gp);
					}
					using (Pen shine = new Pen(Color.FromArgb(44, Color.White)))
					{
						// Short highlight lines along the top and left edges, set in by the corner
						// radius so they stay off the rounded corners.
						g.DrawLine(shine, Radius, 1, base.Width - Radius - 1, 1);
						g.DrawLine(shine, 1, Radius, 1, base.Height - Radius - 1);
					}
				}
			}
			// The text is centred over the full client area, in dark text on outline buttons and
			// white text on filled ones.
			TextRenderer.DrawText(g, this.Text, this.Font, base.ClientRectangle, this.Outline ? Color.FromArgb(46, 60, 82) : Color.White, TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter);
		}
	}

	/// <summary>Custom uninstall window, matching the installer's look.</summary>
	internal sealed class UninstallForm : Form
	{
		private readonly Bitmap logo;

		private CheckBox chkData;

		private RoundBtn btnRemove;

		private RoundBtn btnKeep;

		private Label lblBusy;

		private Timer timer;

		public UninstallForm()
		{
			this.logo = LoadLogo();
			base.Text = "Uninstall ENVY PDF";
			// The window has no border or title bar, so the Keep button and the timer after
			// removal are the window's own ways to close it.
			base.FormBorderStyle = FormBorderStyle.None;
			base.StartPosition = FormStartPosition.CenterScreen;
			base.ClientSize = new Size(520, 340);
			base.BackColor = Color.White;
			this.Font = new Font("Segoe UI", 9f, FontStyle.Regular, GraphicsUnit.Point);
			this.DoubleBuffered = true;
			try
			{
				// If the executable's icon cannot be extracted, the window keeps the default icon.
				base.Icon = Icon.ExtractAssociatedIcon(Application.ExecutablePath);
			}
			catch
			{
			}
			UninstallHeader header = new UninstallHeader(this.logo);
			header.SetBounds(0, 0, base.ClientSize.Width, 100);
			base.Controls.Add(header);
			Label txtTitle = this.MakeLabel("Remove ENVY PDF?", 15f, Color.FromArgb(29, 36, 48), FontStyle.Bold, 30, 118, 460, 28);
			Label txtSub = this.MakeLabel("This removes the app, its shortcuts and its entry in Settings. Your PDF files are never touched.", 9.25f, Color.FromArgb(97, 107, 122), FontStyle.Regular, 30, 150, 460, 40);
			this.chkData = new CheckBox();
			this.chkData.Text = "Also delete my bookmarks and ink";
			this.chkData.SetBounds(30, 196, 340, 24);
			this.chkData.ForeColor = Color.FromArgb(55, 64, 78);
			Label txtNote = this.MakeLabel("You can always install ENVY PDF again later.", 8.5f, Color.FromArgb(140, 148, 160), FontStyle.Regular, 30, 224, 460, 20);
			this.btnKeep = new RoundBtn();
			this.btnKeep.Text = "Keep it";
			this.btnKeep.Outline = true;
			this.btnKeep.SetBounds(30, 250, 110, 40);
			btnKeep.Click += (sender, e) => Close();
			this.btnRemove = new RoundBtn();
			this.btnRemove.Text = "Remove ENVY PDF";
			this.btnRemove.SetBounds(152, 250, 180, 40);
			btnRemove.Click += (sender, e) => Remove();
			// The busy label sits where the buttons were, and Remove swaps it in for them.
			this.lblBusy = this.MakeLabel("Removing ENVY PDF...", 9.5f, Color.FromArgb(97, 107, 122), FontStyle.Regular, 30, 260, 300, 24);
			this.lblBusy.Visible = false;
			base.Controls.Add(txtTitle);
			base.Controls.Add(txtSub);
			base.Controls.Add(this.chkData);
			base.Controls.Add(txtNote);
			base.Controls.Add(this.btnKeep);
			base.Controls.Add(this.btnRemove);
			base.Controls.Add(this.lblBusy);
			this.timer = new Timer();
			this.timer.Interval = 700;
			// This timer fires only once: it stops itself and closes the form. Closing makes
			// Application.Run return, Main ends, and the process exits while the batch script is
			// still paused.
			timer.Tick += delegate(object s, EventArgs e)
			{
				timer.Stop();
				Close();
			};
		}

		private Label MakeLabel(string text, float size, Color color, FontStyle style, int x, int y, int w, int h)
		{
			Label label = new Label();
			label.Text = text;
			label.SetBounds(x, y, w, h);
			label.Font = new Font("Segoe UI", size, style, GraphicsUnit.Point);
			label.ForeColor = color;
			label.BackColor = Color.Transparent;
			return label;
		}

		/// <summary>
		/// Hides the choices before starting so the removal cannot be triggered twice. Run executes
		/// on the UI thread, so the window stays busy until it returns; the timer is started only
		/// after that.
		/// </summary>
		private void Remove()
		{
			this.btnRemove.Visible = false;
			this.btnKeep.Visible = false;
			this.chkData.Visible = false;
			this.lblBusy.Visible = true;
			Remover.Run(this.chkData.Checked);
			this.timer.Start();
		}

		private static Bitmap LoadLogo()
		{
			try
			{
				using (Stream s = Assembly.GetExecutingAssembly().GetManifestResourceStream("AppLogo"))
				{
					if (s != null)
					{
						// The bitmap is copied so the result no longer depends on the resource
						// stream, which the using block disposes on return.
						using (Bitmap b = new Bitmap(s))
						{
							return new Bitmap(b);
						}
					}
				}
			}
			catch
			{
			}
			// If the logo resource is missing or unreadable, a plain blue 64x64 square is
			// returned, so the header always has something to draw.
			Bitmap fallback = new Bitmap(64, 64);
			using (Graphics g = Graphics.FromImage(fallback))
			{
				g.Clear(Color.FromArgb(30, 136, 229));
			}
			return fallback;
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			base.OnPaint(e);
			Graphics g = e.Graphics;
			// The footer band covers the bottom 42 px. In the 340 px high window it starts at y
			// 298, just below the buttons, which end at y 290.
			int y = base.ClientSize.Height - 42;
			using (SolidBrush bar = new SolidBrush(Color.FromArgb(250, 251, 253)))
			{
				g.FillRectangle(bar, 0, y, base.ClientSize.Width, 42);
			}
			using (Pen sep = new Pen(Color.FromArgb(229, 234, 241)))
			{
				g.DrawLine(sep, 0, y, base.ClientSize.Width, y);
			}
			using (Font regular = new Font("Segoe UI", 8.5f, FontStyle.Regular, GraphicsUnit.Point))
			{
				using (Font bold = new Font("Segoe UI", 8.5f, FontStyle.Bold, GraphicsUnit.Point))
				{
					TextRenderer.DrawText(g, "Made by A NOVAK", bold, new Rectangle(30, y + 12, 180, 20), Color.FromArgb(58, 67, 81), TextFormatFlags.VerticalCenter);
					TextRenderer.DrawText(g, "Made with love in Millbrook", regular, new Rectangle(base.ClientSize.Width - 230, y + 12, 200, 20), Color.FromArgb(95, 104, 118), TextFormatFlags.Right | TextFormatFlags.VerticalCenter);
				}
			}
		}
	}
}
