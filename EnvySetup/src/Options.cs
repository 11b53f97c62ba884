using System;
using System.IO;

namespace EnvySetup
{
    /// <summary>What the user chose on the welcome page, read by Installer.Install.</summary>
    internal sealed class Options
    {
        /// <summary>The folder offered on a fresh install: per user, so no administrator is needed.</summary>
        public string InstallDir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Programs", "ENVY PDF");

        /// <summary>The folder to install into, absolute.</summary>
        public string Dir;

        public bool NoShortcuts;

        public bool NoLaunch;
    }

    internal sealed class InstallResult
    {
        public bool Ok;

        /// <summary>The installed EnvyPDF.exe.</summary>
        public string ExePath;

        /// <summary>Set when ENVY PDF cannot show documents yet; the finish page shows it.</summary>
        public string EngineWarning;
    }
}
