/*
 * Starts in one of two modes chosen from the command line. With --report it scans, writes a text
 * report and exits with 0 or 10 without opening a window. Otherwise it opens the main window,
 * optionally passing a snapshot path or showing the details panel. Unhandled UI-thread exceptions
 * are logged to the temp folder and shown, and the app keeps running.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Threading;
using VELNENEX.PCCheck.Services;

namespace VELNENEX.PCCheck
{
    public partial class App : System.Windows.Application
    {
        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);

            // מצב ללא חלונות: מתאים להפעלה אוטומטית ברקע
            //   VELNENEX-PC-Check.exe --report out.txt
            var report = Arg(e.Args, "--report");
            if (report != null)
            {
                // The process then ends only through the explicit Shutdown call, which carries the
                // report's exit code.
                ShutdownMode = ShutdownMode.OnExplicitShutdown;
                Shutdown(WriteReport(report));
                // Returning here skips creating the window in report mode.
                return;
            }

            var win = new MainWindow { SnapshotPath = Arg(e.Args, "--snapshot") };
            win.Show();

            if (e.Args.Any(a => a.Equals("--details", StringComparison.OrdinalIgnoreCase)))
                win.ShowDetails();
        }

        /// <summary>
        /// דוח טקסטואלי לצוות / לבדיקה מרחוק
        ///
        /// UTF-8 *עם* BOM חייב להישאר. בלי ה-BOM, notepad קורא את
        /// הקובץ כ-cp1252 וכל עברית עולה כג'יבריש.
        /// </summary>
        static int WriteReport(string path)
        {
            try
            {
                // The same DetailRows list the window shows is used, so the report lists the same
                // rows in the same order.
                var r = Assessment.Evaluate(PcScanner.Scan(), DateTime.Now);
                var sb = new System.Text.StringBuilder();

                sb.AppendLine("VELNENEX - בדיקת מחשב");
                sb.AppendLine($"Score: {r.Score}/100 ({r.Level}) - {r.Headline}");
                sb.AppendLine($"Tip: {r.Tip}");
                foreach (var (k, v) in VELNENEX.PCCheck.MainWindow.DetailRows(r))
                    sb.AppendLine($"{k}: {v}");

                File.WriteAllText(Path.GetFullPath(path), sb.ToString(),
                                  new System.Text.UTF8Encoding(encoderShouldEmitUTF8Identifier: true));
                return 0;
            }
            catch (Exception ex)
            {
                // A failure writes the exception beside the target path; a failure of that write
                // is ignored so the exit code is still returned.
                try { File.WriteAllText(Path.GetFullPath(path) + ".error.txt", ex.ToString()); } catch { }
                return 10;
            }
        }

        /// <summary>הערך שאחרי מילת מפתח (case-insensitive), כמקובל ב-Windows.</summary>
        static string Arg(string[] args, string name)
        {
            int i = Array.FindIndex(args, a => a.Equals(name, StringComparison.OrdinalIgnoreCase));
            // A name given as the last argument has no value and yields null, so "--report" alone
            // falls back to window mode.
            return (i >= 0 && i + 1 < args.Length) ? args[i + 1] : null;
        }

        private void OnUnhandled(object sender, DispatcherUnhandledExceptionEventArgs e)
        {
            try
            {
                File.AppendAllText(Path.Combine(Path.GetTempPath(), "VELNENEX-PC-Check.error.log"),
                                   $"[{DateTime.Now:u}] {e.Exception}{Environment.NewLine}");
                MessageBox.Show("אירעה שגיאה לא צפויה:\n\n" + e.Exception.Message, "VELNENEX - בדיקת מחשב",
                                MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.OK,
                                MessageBoxOptions.RightAlign | MessageBoxOptions.RtlReading);
            }
            catch { }
            // Set outside the try so the exception counts as handled even if logging or the
            // message box fails.
            e.Handled = true;
        }
    }
}
