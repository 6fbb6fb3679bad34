/*
 * Main window that scans the machine off the UI thread once loaded, evaluates the result and fills
 * the score ring, tiles, primary button and details panel. Its primary button either restarts
 * Windows after confirmation or opens a prefilled help chat, depending on the advice. DetailRows
 * is public and static because the text report builds its lines from the same rows. When
 * SnapshotPath is set, the window waits for rendering to finish, saves itself as a PNG and closes
 * without user input.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Navigation;
using System.Windows.Shapes;
using System.Windows.Threading;
using VELNENEX.PCCheck.Services;

namespace VELNENEX.PCCheck
{
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Base chat link; OpenHelp appends the escaped message text after "text=".
        /// </summary>
        private const string WhatsApp = "https://wa.me/972500000000?text=";

        /// <summary>
        /// Stays null until the scan finishes, so the click handlers must cope with no result.
        /// </summary>
        private Result _result;

        /// <summary>
        /// Must be set before the window loads; when non-null the window closes itself after saving
        /// the picture.
        /// </summary>
        public string SnapshotPath { get; set; }

        public MainWindow()
        {
            InitializeComponent();
            HeaderComputer.Text = Environment.MachineName;
            // Exceptions thrown by the scan inside this async handler are raised on the
            // dispatcher, where App's unhandled-exception handler logs them.
            Loaded += async (s, e) => await RunScan();
        }

        private async Task RunScan()
        {
            // Runs the scan on a pool thread so the window stays responsive; the code after the
            // await resumes on the UI thread.
            var info = await Task.Run(PcScanner.Scan);
            _result = Assessment.Evaluate(info, DateTime.Now);
            Show(_result);

            if (SnapshotPath != null)
                await SaveSnapshotAndClose();
        }

        /// <summary>
        /// Fills every control from one result; it takes a Result, so it does not hide
        /// Window.Show().
        /// </summary>
        private void Show(Result r)
        {
            var now = DateTime.Now;
            Color c = LevelColor(r.Level);
            Busy.Visibility = Visibility.Collapsed;

            // ---- ציון -----------------------------------------------------------
            ScoreText.Text = r.Score.ToString();
            ScoreText.Foreground = new SolidColorBrush(c);
            ScoreCaption.Text = "מתוך 100";
            DrawArc(r.Score, c);

            Headline.Text = r.Headline;
            Tip.Text = r.Tip;

            // ---- גיל -------------------------------------------------------------
            if (r.BuiltEstimate != null)
            {
                AgeValue.Text = Hebrew.Age(r.BuiltEstimate.Value, now);
                AgeSub.Text = $"ייצור משוער {r.BuiltEstimate.Value.Year}";

                // A replace suggestion overwrites the estimated-year text with the warning and
                // colours the tile orange.
                if (Assessment.SuggestReplace(r, now))
                {
                    AgeSub.Text = "מומלץ לבחון החלפה";
                    AgeValue.Foreground = AgeSub.Foreground = new SolidColorBrush(Color.FromRgb(232, 113, 10));
                    AgeTile.Background = new SolidColorBrush(Color.FromRgb(255, 243, 230));
                }
            }

            // ---- מעבד ------------------------------------------------------------
            var (cpu, cpuSub) = Assessment.CpuShort(r.Pc.CpuName);
            var ram = Assessment.RamLabel(r.Pc.RamGb);
            CpuValue.Text = cpu ?? "—";
            // Null parts are dropped before joining, so with no CPU subtitle and a known RAM label
            // only "RAM " plus that label remains.
            CpuSub.Text = string.Join(" · ", new[] { cpuSub, ram == null ? null : "RAM " + ram }.Where(x => x != null));

            // ---- זמן פעולה --------------------------------------------------------
            if (r.Uptime != null)
            {
                UptimeValue.Text = Hebrew.Duration(r.Uptime.Value);
                // Uses LastBoot.Value directly, relying on Pc.LastBoot having a value whenever
                // Uptime does.
                UptimeSub.Text = "מאז " + r.Pc.LastBoot.Value.ToString("dd.MM HH:mm");

                if (r.Advice == Advice.Restart)
                {
                    UptimeValue.Foreground = new SolidColorBrush(Color.FromRgb(232, 113, 10));
                    UptimeTile.Background = new SolidColorBrush(Color.FromRgb(255, 243, 230));
                }
            }

            // ---- פעולה ראשית -----------------------------------------------------
            PrimaryAction.Visibility = Visibility.Visible;
            if (r.Advice == Advice.Restart)
            {
                PrimaryIcon.Text = "\uE777";
                PrimaryText.Text = "הפעלה מחדש עכשיו";
                PrimaryHint.Text = "חשוב: \"כיבוי\" רגיל לא מאפס את המחשב. רק \"הפעלה מחדש\" מנקה אותו.";
                PrimaryHint.Visibility = Visibility.Visible;
            }
            else
            {
                // הכפתור הראשי כבר פותח עזרה, אין צורך בקישור נוסף
                PrimaryIcon.Text = "\uE8BD";
                PrimaryText.Text = "דברו עם טכנאי VELNENEX";
                // The same green that LevelColor uses for Excellent.
                PrimaryAction.Background = new SolidColorBrush(Color.FromRgb(30, 158, 90));
                HelpLink.Visibility = LinkSep.Visibility = Visibility.Collapsed;
            }

            // ---- פרטים -----------------------------------------------------------
            DetailsRows.Children.Clear();
            foreach (var (k, v) in DetailRows(r))
            {
                var row = new DockPanel { Margin = new Thickness(0, 4, 0, 4) };
                // The fixed 150-pixel width lines the values up in one column; the value added
                // last fills the rest of the row.
                var key = new TextBlock
                {
                    Text = k,
                    Width = 150,
                    Foreground = (Brush)FindResource("TextMuted"),
                    FontSize = 13
                };
                DockPanel.SetDock(key, Dock.Left);
                row.Children.Add(key);
                row.Children.Add(new TextBlock { Text = v, FontSize = 13, TextWrapping = TextWrapping.Wrap });
                DetailsRows.Children.Add(row);
            }
            // The details link stays disabled until rows exist.
            DetailsLink.IsEnabled = true;
        }

        /// <summary>שורות הפירוט, משותפות לחלון ולדוח הטקסטואלי.</summary>
        public static List<(string, string)> DetailRows(Result r)
        {
            // Any missing date prints as the "unknown" text.
            string D(DateTime? d) => d?.ToString("dd.MM.yyyy") ?? "לא ידוע";

            var pc = r.Pc;
            var rows = new List<(string, string)>
            {
                ("שם המחשב", pc.ComputerName),
                ("Windows", pc.OsName == null ? "לא ידוע" : $"{pc.OsName} {pc.OsVersion} (build {pc.OsBuild})".Trim()),
                ("מעבד", (pc.CpuName ?? "לא ידוע") + (r.CpuYear != null ? $" · משנת {r.CpuYear}" : "")),
                ("זיכרון (RAM)", pc.RamGb > 0 ? $"{pc.RamGb:0.#} GB" : "לא ידוע"),
                ("דיסק המערכת", pc.DiskModel + " · " + DiskName(pc.Disk)),
                ("מקום פנוי", pc.SystemTotalGb > 0 ? $"{pc.SystemFreeGb:0} GB מתוך {pc.SystemTotalGb:0} GB" : "לא ידוע"),
                ("גיל משוער", r.BuiltEstimate != null
                    ? $"{Hebrew.Age(r.BuiltEstimate.Value, DateTime.Now)} (ייצור משוער {r.BuiltEstimate.Value.Year})"
                    : "לא ידוע"),
                ("תאריך BIOS", D(pc.BiosDate)),
                ("התקנת Windows (פורמט)", D(pc.FirstInstall)),
                ("עדכון גרסה אחרון", D(pc.LastFeatureUpdate)),
                ("הפעלה אחרונה", pc.LastBoot?.ToString("dd.MM.yyyy HH:mm") ?? "לא ידוע"),
            };

            // The WinSAT row is added only when a score exists, always as the last row.
            if (pc.WinSatScore != null)
                rows.Add(("ציון Windows (WinSAT)", $"{pc.WinSatScore:0.0} מתוך 9.9"));

            return rows;
        }

        private static string DiskName(DiskKind k)
        {
            switch (k)
            {
                case DiskKind.NvmeSsd: return "SSD מהיר (NVMe)";
                case DiskKind.Ssd: return "SSD";
                case DiskKind.Hdd: return "דיסק קשיח (HDD)";
                default: return "סוג לא ידוע";
            }
        }

        private static Color LevelColor(Level l)
        {
            switch (l)
            {
                // Levels not listed, including any added later, fall to the red default.
                case Level.Fair: return Color.FromRgb(232, 113, 10);
                case Level.Good: return Color.FromRgb(32, 162, 219);
                case Level.Excellent: return Color.FromRgb(30, 158, 90);
                default: return Color.FromRgb(217, 48, 37);
            }
        }

        /// <summary>קשת הציון: מרכז (84,84), רדיוס 78, מתחילה למעלה ונעה עם כיוון השעון.</summary>
        private void DrawArc(int score, Color color)
        {
            // Score 0 is clamped to 1 degree so a dot is still drawn, and 100 to 359.9 degrees
            // because an arc whose end equals its start draws nothing. Score 75 gives 270 degrees,
            // which is 3π/2 radians.
            double angle = Math.Max(1, Math.Min(359.9, score * 3.6)) * Math.PI / 180;
            var start = new Point(84, 6);
            // With 270 degrees, sin is -1 and cos is 0, so the end is (6, 84), the left edge of
            // the circle.
            var end = new Point(84 + 78 * Math.Sin(angle), 84 - 78 * Math.Cos(angle));

            var figure = new PathFigure { StartPoint = start, IsClosed = false };
            // The large-arc flag must be true past 180 degrees, otherwise WPF draws the short way
            // round between the same points.
            figure.Segments.Add(new ArcSegment(end, new Size(78, 78), 0, angle > Math.PI, SweepDirection.Clockwise, true));

            ScoreArc.Data = new PathGeometry(new[] { figure });
            ScoreArc.Stroke = new SolidColorBrush(color);
        }

        public void ShowDetails()
        {
            DetailsPanel.Visibility = Visibility.Visible;
        }

        private void DetailsLink_Click(object sender, RoutedEventArgs e)
        {
            DetailsPanel.Visibility = DetailsPanel.Visibility == Visibility.Visible
                ? Visibility.Collapsed
                : Visibility.Visible;
        }

        private void PrimaryAction_Click(object sender, RoutedEventArgs e)
        {
            // A null result also takes this path, because null is not equal to Restart.
            if (_result?.Advice != Advice.Restart)
            {
                OpenHelp();
                return;
            }

            if (MessageBox.Show(this,
                    "לפני ההפעלה מחדש שמרו את כל הקבצים הפתוחים.\n\nלהפעיל את המחשב מחדש עכשיו?",
                    "הפעלה מחדש", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No,
                    MessageBoxOptions.RightAlign | MessageBoxOptions.RtlReading) != MessageBoxResult.Yes)
                return;

            // "/r /t 0" asks Windows for an immediate restart; the default button in the prompt
            // above is No.
            Process.Start(new ProcessStartInfo("shutdown.exe", "/r /t 0") { CreateNoWindow = true, UseShellExecute = false });
        }

        private void HelpLink_Click(object sender, RoutedEventArgs e)
        {
            OpenHelp();
        }

        private void OpenHelp()
        {
            var text = "שלום, הרצתי את בדיקת המחשב של VELNENEX"
                       + (_result != null ? $" (ציון {_result.Score}/100)" : "")
                       + " ואשמח לעזרה.";
            // EscapeDataString percent-encodes the spaces and Hebrew text so the message fits in
            // the query string.
            Open(WhatsApp + Uri.EscapeDataString(text));
        }

        private void Site_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            Open(e.Uri.AbsoluteUri);
            e.Handled = true;
        }

        private static void Open(string url)
        {
            // Launch failures, for example no handler for the link, are ignored.
            try { Process.Start(new ProcessStartInfo(url) { UseShellExecute = true }); } catch { }
        }

        /// <summary>שומר את תוכן החלון כ-PNG וסוגר אותו.</summary>
        private async Task SaveSnapshotAndClose()
        {
            // לתת לחלון לסיים לצייר לפני הצילום
            await Dispatcher.InvokeAsync(() => { }, DispatcherPriority.ApplicationIdle);

            // The bitmap is sized in device pixels: a Root 500 DIPs wide at a 1.5 scale gives a
            // 750-pixel-wide image.
            var dpi = VisualTreeHelper.GetDpi(this);
            var bitmap = new RenderTargetBitmap(
                (int)(Root.ActualWidth * dpi.DpiScaleX),
                (int)(Root.ActualHeight * dpi.DpiScaleY),
                dpi.PixelsPerInchX, dpi.PixelsPerInchY, PixelFormats.Pbgra32);

            var visual = new DrawingVisual();
            using (var dc = visual.RenderOpen())
            {
                // Flips the drawing horizontally around Root's centre line; the window lays out
                // RightToLeft, and this flip sets the picture's left-right orientation.
                dc.PushTransform(new ScaleTransform(-1, 1, Root.ActualWidth / 2, 0));
                dc.DrawRectangle(new VisualBrush(Root), null, new Rect(0, 0, Root.ActualWidth, Root.ActualHeight));
            }
            bitmap.Render(visual);

            var encoder = new PngBitmapEncoder();
            encoder.Frames.Add(BitmapFrame.Create(bitmap));
            // An existing file at the path is overwritten.
            using (var fs = File.Create(System.IO.Path.GetFullPath(SnapshotPath)))
                encoder.Save(fs);

            // Closing the only window ends the application under the default shutdown mode.
            Close();
        }
    }
}
