/*
 * Starts the WinForms viewer. It begins creating the WebView2 environment in a per-user folder,
 * then reads command-line options for a document, a screenshot target and a script. It passes
 * these, along with the pending environment task, to MainForm. Log appends timestamped lines to a
 * log file in the same folder.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading.Tasks;
using System.Windows.Forms;
using Microsoft.Web.WebView2.Core;

namespace EdgePdf
{
    internal static class Program
    {
        internal static string LogFile = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "EdgePDFViewer", "log.txt");
        internal static readonly Stopwatch Clock = Stopwatch.StartNew();

        /// <summary>
        /// Any failure is swallowed, so logging never throws to the caller; this includes a write
        /// made before Main has created the folder.
        /// </summary>
        internal static void Log(string s)
        {
            try
            {
                File.AppendAllText(LogFile, "[" + Clock.ElapsedMilliseconds.ToString() + "ms] " + s + Environment.NewLine);
            }
            catch { }
        }

        [STAThread]
        static void Main(string[] args)
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);

            // WebView2 user-data folder
            string localApp = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
            string appDir = Path.Combine(localApp, "EdgePDFViewer");
            Directory.CreateDirectory(appDir);
            string udf = Path.Combine(appDir, "WebView2");
            Directory.CreateDirectory(udf);

            Task<CoreWebView2Environment> envTask;
            try
            {
                // The environment is requested before arguments are parsed and the form is built,
                // so it is created while they run. A null first argument means the installed
                // runtime is used.
                envTask = CoreWebView2Environment.CreateAsync(null, udf, null);
            }
            catch (Exception ex)
            {
                envTask = new Task<CoreWebView2Environment>(() => { throw ex; });
            }

            string file = null;
            string shot = null;
            string eval = null;
            // An option takes the next argument as its value, so "a.pdf --shot out.png" gives
            // file=a.pdf and shot=out.png. A trailing option with no value is skipped, and if
            // several existing files are given, the last one wins.
            for (int i = 0; i < args.Length; i++)
            {
                string arg = args[i];
                if (arg.Equals("--shot", StringComparison.OrdinalIgnoreCase) && i + 1 < args.Length)
                    shot = args[++i];
                else if (arg.Equals("--eval", StringComparison.OrdinalIgnoreCase) && i + 1 < args.Length)
                    eval = args[++i];
                else if (!arg.StartsWith("-") && File.Exists(arg))
                    file = arg;
            }

            Application.Run(new MainForm(file, shot, eval, envTask));
        }
    }
}
