using System;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Text;
using Microsoft.Win32;

namespace EnvySetup
{
    /// <summary>
    /// Installs ENVY PDF for the current user: the files, the uninstall entry, the .pdf association
    /// and the links, all of which EnvyUninstall takes away again.
    /// </summary>
    internal static class Installer
    {
        public const string UninstallKey = @"Software\Microsoft\Windows\CurrentVersion\Uninstall\ENVY PDF";

        /// <summary>The prefix of the manifest resources that are written into the install folder.</summary>
        private const string Payload = "Payload/";

        public static string LogPath
        {
            get { return Path.Combine(Path.GetTempPath(), "envy-pdf-setup.log"); }
        }

        public static void Log(string message)
        {
            // Logging failures are swallowed so they cannot stop the install.
            try { File.AppendAllText(LogPath, DateTime.Now.ToString("HH:mm:ss") + "  " + message + "\r\n"); }
            catch { }
        }

        public static Bitmap LoadLogo()
        {
            try
            {
                using (Stream s = Assembly.GetExecutingAssembly().GetManifestResourceStream("AppLogo"))
                {
                    // Copied so the bitmap no longer needs the stream, which is disposed here.
                    if (s != null) using (Bitmap b = new Bitmap(s)) return new Bitmap(b);
                }
            }
            catch { }
            // A plain 64x64 blue square when the resource is missing or unreadable.
            Bitmap fallback = new Bitmap(64, 64);
            using (Graphics g = Graphics.FromImage(fallback)) g.Clear(Color.FromArgb(30, 136, 229));
            return fallback;
        }

        /// <summary>The folder of the registered install while it exists, else null.</summary>
        public static string GetInstalledDir()
        {
            using (RegistryKey k = Registry.CurrentUser.OpenSubKey(UninstallKey))
            {
                string dir = k == null ? null : k.GetValue("InstallLocation") as string;
                return !string.IsNullOrEmpty(dir) && Directory.Exists(dir) ? dir : null;
            }
        }

        /// <summary>Installs into opt.Dir, reporting a percentage and a status line at each step. A step that fails throws.</summary>
        public static InstallResult Install(Options opt, Action<int, string> progress)
        {
            Log("install " + opt.Dir + " shortcuts=" + !opt.NoShortcuts);
            string exe = Path.Combine(opt.Dir, "EnvyPDF.exe");
            string uninstaller = Path.Combine(opt.Dir, "EnvyUninstall.exe");

            progress(5, "Copying files...");
            Directory.CreateDirectory(opt.Dir);
            Assembly asm = Assembly.GetExecutingAssembly();
            foreach (string name in asm.GetManifestResourceNames())
            {
                if (!name.StartsWith(Payload, StringComparison.Ordinal)) continue;
                string path = Path.Combine(opt.Dir, name.Substring(Payload.Length));
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                using (Stream from = asm.GetManifestResourceStream(name))
                using (FileStream to = File.Create(path))
                    from.CopyTo(to);
            }

            progress(50, "Adding ENVY PDF to Settings...");
            using (RegistryKey k = Registry.CurrentUser.CreateSubKey(UninstallKey))
            {
                k.SetValue("DisplayName", "ENVY PDF");
                k.SetValue("DisplayVersion", "2.0");
                k.SetValue("Publisher", "A NOVAK");
                k.SetValue("DisplayIcon", exe);
                k.SetValue("InstallLocation", opt.Dir);
                k.SetValue("UninstallString", "\"" + uninstaller + "\"");
                k.SetValue("QuietUninstallString", "\"" + uninstaller + "\" /S");
            }

            progress(65, "Opening PDF files with ENVY PDF...");
            string open = "\"" + exe + "\" \"%1\"";
            SetValue(@"Software\Classes\EnvyPDF.PDF\shell\open\command", "", open);
            SetValue(@"Software\Classes\.pdf\OpenWithProgids", "EnvyPDF.PDF", "");
            SetValue(@"Software\Classes\.pdf", "", "EnvyPDF.PDF");
            SetValue(@"Software\Classes\Applications\EnvyPDF.exe\shell\open\command", "", open);
            SetValue(@"Software\ENVYPDF\Capabilities", "ApplicationName", "ENVY PDF");
            SetValue(@"Software\ENVYPDF\Capabilities\FileAssociations", ".pdf", "EnvyPDF.PDF");
            SetValue(@"Software\RegisteredApplications", "ENVY PDF", @"Software\ENVYPDF\Capabilities");

            if (!opt.NoShortcuts)
            {
                progress(80, "Creating shortcuts...");
                string desktop = Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory);
                string menu = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Programs), "ENVY PDF");
                Directory.CreateDirectory(desktop);
                Directory.CreateDirectory(menu);
                WriteLink(Path.Combine(desktop, "ENVY PDF.lnk"), exe);
                WriteLink(Path.Combine(menu, "ENVY PDF.lnk"), exe);
                WriteLink(Path.Combine(menu, "Uninstall ENVY PDF.lnk"), uninstaller);
            }

            progress(95, "Checking for the WebView2 Runtime...");
            InstallResult res = new InstallResult();
            res.Ok = true;
            res.ExePath = exe;
            if (!WebView2RuntimeInstalled())
                res.EngineWarning = "ENVY PDF needs the Microsoft Edge WebView2 Runtime to show documents, and it is not installed on this PC yet.";
            progress(100, "Done");
            Log("installed " + exe);
            return res;
        }

        private static void SetValue(string key, string name, string value)
        {
            using (RegistryKey k = Registry.CurrentUser.CreateSubKey(key)) k.SetValue(name, value);
        }

        /// <summary>The Runtime registers its EdgeUpdate client with a version, pv, machine-wide or per user.</summary>
        private static bool WebView2RuntimeInstalled()
        {
            const string Client = @"\Microsoft\EdgeUpdate\Clients\{F3017226-FE2A-4295-8BDF-00C3A9A7E4C5}";
            foreach (string key in new[] { @"HKEY_LOCAL_MACHINE\SOFTWARE\WOW6432Node" + Client, @"HKEY_LOCAL_MACHINE\SOFTWARE" + Client, @"HKEY_CURRENT_USER\Software" + Client })
            {
                string pv = Registry.GetValue(key, "pv", null) as string;
                if (!string.IsNullOrEmpty(pv) && pv != "0.0.0.0") return true;
            }
            return false;
        }

        /// <summary>
        /// Writes a link to a local file in the Shell Link binary format (MS-SHLLINK): the header, a
        /// LinkInfo with the target's path, ANSI and Unicode, and the working directory.
        /// </summary>
        private static void WriteLink(string lnk, string target)
        {
            byte[] ansi = Encoding.Default.GetBytes(target + "\0");
            byte[] wide = Encoding.Unicode.GetBytes(target + "\0");
            string dir = Path.GetDirectoryName(target);
            // LinkInfo: a 0x24 byte header, a 17 byte VolumeID, then the paths and their empty suffixes.
            const int header = 0x24, volume = 17;
            int basePath = header + volume, suffix = basePath + ansi.Length, basePathW = suffix + 1, suffixW = basePathW + wide.Length;
            using (BinaryWriter w = new BinaryWriter(File.Create(lnk)))
            {
                w.Write(0x4C);
                w.Write(new Guid("00021401-0000-0000-C000-000000000046").ToByteArray());
                w.Write(0x02 | 0x10 | 0x80);    // HasLinkInfo, HasWorkingDir, IsUnicode
                w.Write(0x20);                  // FILE_ATTRIBUTE_ARCHIVE
                w.Write(new byte[32]);          // three file times, file size, icon index
                w.Write(1);                     // SW_SHOWNORMAL
                w.Write(new byte[12]);          // hot key and reserved
                w.Write(suffixW + 2);
                w.Write(header);
                w.Write(1);                     // VolumeIDAndLocalBasePath
                w.Write(header);
                w.Write(basePath);
                w.Write(0);
                w.Write(suffix);
                w.Write(basePathW);
                w.Write(suffixW);
                w.Write(volume);
                w.Write(3);                     // DRIVE_FIXED
                w.Write(0);
                w.Write(0x10);                  // an empty volume label follows
                w.Write((byte)0);
                w.Write(ansi);
                w.Write((byte)0);
                w.Write(wide);
                w.Write((short)0);
                w.Write((short)dir.Length);
                w.Write(Encoding.Unicode.GetBytes(dir));
                w.Write(0);                     // no extra data
            }
        }
    }
}
