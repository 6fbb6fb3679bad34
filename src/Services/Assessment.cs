/*
 * Turns a PcInfo snapshot into a Result. Evaluate first derives a CPU launch year from the
 * processor name. It combines that year with the BIOS and install dates to estimate when the
 * machine was built, then computes uptime, a 0–100 score, a level with a Hebrew headline, and a
 * single tip. PickTip chooses the tip from a fixed priority list, and the first matching problem
 * wins. CpuShort and RamLabel are separate display helpers for the same raw values. Every method
 * is static and takes the current time as a parameter, so results depend only on the inputs.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;

namespace VELNENEX.PCCheck.Services
{
    /// <summary>
    /// One value for each tip PickTip can return; None goes with the all-clear message.
    /// </summary>
    public enum Advice { None, Restart, Windows10, Hdd, DiskFull, LowRam, ReplacePc, OldFormat }

    public enum Level { Excellent, Good, Fair, Poor }

    public static class Assessment
    {
        /// <summary>
        /// Uptime in days from which PickTip puts the restart tip ahead of every other tip; it is a
        /// const so it can appear in the property pattern there.
        /// </summary>
        public const int RestartAfterDays = 7;
        /// <summary>
        /// Estimated age in years at or above which SuggestReplace is true.
        /// </summary>
        public const double ReplaceAfterYears = 2.5;

        /// <summary>
        /// Years between the estimated build date and now, using 365.25-day years; null when no
        /// build date could be estimated.
        /// </summary>
        public static double? AgeYears(Result r, DateTime now) =>
            r.BuiltEstimate is { } b ? (now - b).TotalDays / 365.25 : null;

        /// <summary>
        /// A null age compares as false, so a machine with no estimate is never flagged.
        /// </summary>
        public static bool SuggestReplace(Result r, DateTime now) => AgeYears(r, now) >= ReplaceAfterYears;

        /// <summary>
        /// Order matters: BuiltEstimate needs CpuYear, and PickTip reads Uptime and BuiltEstimate
        /// (through SuggestReplace), so both are set before the tip is chosen.
        /// </summary>
        public static Result Evaluate(PcInfo p, DateTime now)
        {
            var r = new Result { Pc = p, CpuYear = CpuYear(p.CpuName) };
            r.BuiltEstimate = EstimateBuilt(p.BiosDate, p.FirstInstall, r.CpuYear, now);
            // A last boot later than now is ignored, which leaves Uptime null so no restart tip
            // fires.
            if (p.LastBoot is { } lb && lb <= now) r.Uptime = now - lb;
            r.Score = Score(p, r.CpuYear, now);
            // Score bands: 80 and up is Excellent, 60–79 Good, 40–59 Fair, below 40 Poor.
            r.Level = r.Score >= 80 ? Level.Excellent : r.Score >= 60 ? Level.Good : r.Score >= 40 ? Level.Fair : Level.Poor;
            r.Headline = r.Level switch
            {
                Level.Excellent => "המחשב במצב מצוין",
                Level.Good => "המחשב במצב טוב",
                Level.Fair => "המחשב מתחיל להתעייף",
                _ => "הגיע הזמן לשדרג"
            };
            (r.Advice, r.Tip) = PickTip(p, r, now);
            return r;
        }

        /// <summary>
        /// Maps a processor name to an approximate launch year and returns null when nothing
        /// matches. The newer naming schemes are tried first so the older, looser patterns don't
        /// catch them. Examples: "Core(TM) Ultra 5 225U" gives 2023+2 = 2025, "Ryzen 7 5800X" gives
        /// 2016+5 = 2021, "Ryzen AI 9 HX 370" gives 2021+3 = 2024.
        /// </summary>
        public static int? CpuYear(string name)
        {
            if (string.IsNullOrEmpty(name)) return null;
            var m = Regex.Match(name, @"Core\(TM\)\s*Ultra\s*\d\s+(\d)\d{2}", RegexOptions.IgnoreCase);
            if (m.Success) return 2023 + int.Parse(m.Groups[1].Value);
            // Non-Ultra Core 3/5/7/9 names with a three-digit model and a letter suffix use the
            // same first-digit rule as Core Ultra.
            m = Regex.Match(name, @"Intel.*Core\(TM\)\s*[3579]\s+(\d)\d{2}[A-Z]", RegexOptions.IgnoreCase);
            if (m.Success) return 2023 + int.Parse(m.Groups[1].Value);
            m = Regex.Match(name, @"\bi[3579]-(\d{3,5})", RegexOptions.IgnoreCase);
            if (m.Success)
            {
                // The generation indexes the years table; index 0 is unused, and a generation
                // below 1 or above 14 gives null. For "i7-8565U" the generation is 8, giving 2017;
                // for "i5-1135G7" it is 11, giving 2020.
                int g = IntelGen(m.Groups[1].Value);
                int[] years = { 0, 2010, 2011, 2012, 2013, 2015, 2015, 2016, 2017, 2018, 2019, 2020, 2021, 2022, 2023 };
                return g >= 1 && g < years.Length ? years[g] : null;
            }
            m = Regex.Match(name, @"Ryzen\s+AI\s+(?:Max\+?\s+)?(?:\d\s+)?(?:HX\s+)?(\d)\d{2}\b", RegexOptions.IgnoreCase);
            if (m.Success) return 2021 + int.Parse(m.Groups[1].Value);
            m = Regex.Match(name, @"Ryzen\s+(?:Threadripper\s+)?(?:PRO\s+)?(?:\d\s+)?(?:PRO\s+)?(\d)\d{3}", RegexOptions.IgnoreCase);
            if (m.Success) return 2016 + int.Parse(m.Groups[1].Value);
            // The listed N-series models count as 2023; any other N plus four digits gives 2019
            // when it starts with 4 and 2021 when it starts with 5 or 6.
            if (Regex.IsMatch(name, @"\bN(50|95|97|100|150|200|250|300|305|355)\b")) return 2023;
            m = Regex.Match(name, @"\bN([4-6])\d{3}\b");
            if (m.Success) return m.Groups[1].Value == "4" ? 2019 : 2021;
            return null;
        }

        /// <summary>
        /// Reads an Intel generation from the model digits. Three digits count as generation 1,
        /// five digits or a leading 1 take the first two digits, otherwise the first digit is used.
        /// "920" gives 1, "12400" gives 12, "1135" gives 11, "8565" gives 8.
        /// </summary>
        static int IntelGen(string n) =>
            n.Length == 3 ? 1 :
            n.Length == 5 || n[0] == '1' ? int.Parse(n.Substring(0, 2)) : n[0] - '0';

        /// <summary>שם תצוגה קצר של המעבד ומשפחתו.</summary>
        public static (string Name, string Family) CpuShort(string name)
        {
            // Checks the patterns in the same order as CpuYear. The second value is a family label
            // (series or generation), or null where none applies. Example: "Intel(R) Core(TM)
            // i7-8565U" gives "Core i7" with generation 8.
            if (string.IsNullOrWhiteSpace(name)) return (null, null);
            var m = Regex.Match(name, @"Core\(TM\)\s*Ultra\s*(\d)\s+(\d)\d{2}", RegexOptions.IgnoreCase);
            if (m.Success) return ($"Core Ultra {m.Groups[1].Value}", $"סדרה {m.Groups[2].Value}");
            m = Regex.Match(name, @"Intel.*Core\(TM\)\s*([3579])\s+(\d)\d{2}[A-Z]", RegexOptions.IgnoreCase);
            if (m.Success) return ($"Core {m.Groups[1].Value}", $"סדרה {m.Groups[2].Value}");
            m = Regex.Match(name, @"\b(i[3579])-(\d{3,5})", RegexOptions.IgnoreCase);
            if (m.Success) return ($"Core {m.Groups[1].Value.ToLowerInvariant()}", $"דור {IntelGen(m.Groups[2].Value)}");
            m = Regex.Match(name, @"Ryzen\s+AI\s+(?:(Max\+?)\s+)?(\d)?", RegexOptions.IgnoreCase);
            // Uses the Max or Max+ word if present, otherwise the tier digit; when neither is
            // captured, the trailing space is trimmed away.
            if (m.Success) return ($"Ryzen AI {(m.Groups[1].Success ? m.Groups[1].Value : m.Groups[2].Value)}".Trim(), null);
            m = Regex.Match(name, @"Ryzen\s+(?:PRO\s+)?(\d)\s+(?:PRO\s+)?(\d)\d{3}", RegexOptions.IgnoreCase);
            if (m.Success) return ($"Ryzen {m.Groups[1].Value}", $"סדרה {m.Groups[2].Value}000");
            m = Regex.Match(name, @"\b((?:Celeron|Pentium)\S*\s+)?(N\d{2,4})\b");
            // Keeps the Celeron or Pentium word, minus any (R) mark, in front of the N model.
            if (m.Success) return ((Regex.Replace(m.Groups[1].Value, @"\(R\)", "") + m.Groups[2].Value).Trim(), null);
            // כללי: הסרת (TM)/(R)/@ ומילים מיותרות
            string s = Regex.Replace(name, @"\((R|TM)\)|\bCPU\b|@.*$|\d+th Gen|Processor|with Radeon.*$|w/ Radeon.*$", "", RegexOptions.IgnoreCase);
            // Spaces left by the removals are collapsed before the length check, so the
            // 18-character cut (with an ellipsis) applies to the visible text.
            s = Regex.Replace(s, @"\s+", " ").Trim();
            return (s.Length > 18 ? s.Substring(0, 18).Trim() + "…" : s, null);
        }

        /// <summary>
        /// Rounds to whole gigabytes, e.g. 7.8 gives "8GB"; zero or negative, meaning unknown,
        /// gives null.
        /// </summary>
        public static string RamLabel(double gb) => gb > 0 ? $"{Math.Round(gb):0}GB" : null;

        /// <summary>
        /// Takes the earliest plausible date among the BIOS and first-install dates, meaning year
        /// 2005 or later and not in the future. If a CPU year is known, it then keeps the date
        /// within two years after that year's 1 January. Example: CPU year 2019 with a BIOS date of
        /// 2018-06 moves to 2019-01-01, and a 2023 install with CPU year 2019 is pulled back to
        /// 2021-01-01. The result is capped at now, which matters when the CPU year lies in the
        /// future.
        /// </summary>
        public static DateTime? EstimateBuilt(DateTime? bios, DateTime? firstInstall, int? cpuYear, DateTime now)
        {
            DateTime? best = null;
            foreach (DateTime? d in new[] { bios, firstInstall })
                if (d is { Year: >= 2005 } && d <= now && (best is null || d < best)) best = d;
            if (cpuYear is { } y)
            {
                var launch = new DateTime(y, 1, 1);
                if (best is null || best < launch) best = launch;
                else if (best > launch.AddYears(2)) best = launch.AddYears(2);
            }
            return best > now ? now : best;
        }

        /// <summary>
        /// Adds six parts whose maxima sum to exactly 100: disk 25, RAM 20, CPU 25, free space 10,
        /// Windows 10, install age 10. Unknown inputs get a middle value instead of zero. Example:
        /// NVMe, 16 GB, a 2-year-old CPU, 30% free, Windows 11 and a 1-year-old install give 100.
        /// </summary>
        public static int Score(PcInfo p, int? cpuYear, DateTime now)
        {
            int disk = p.Disk == DiskKind.NvmeSsd ? 25 : p.Disk == DiskKind.Ssd ? 22
                     : p.Disk == DiskKind.Hdd ? 5 : 15;

            // Thresholds sit just below 16, 8 and 4 GB because the reported size is rounded; a
            // RamGb of 0 means unknown and scores 10.
            int ram = p.RamGb >= 15.5 ? 20 : p.RamGb >= 7.5 ? 15 : p.RamGb >= 3.5 ? 7 : p.RamGb > 0 ? 2 : 10;

            int cpu;
            if (cpuYear is { } y)
            {
                // Age uses calendar years only, so a CPU year of 2021 counts as 3 years old
                // anywhere in 2024.
                int age = now.Year - y;
                cpu = age <= 3 ? 25 : age <= 5 ? 20 : age <= 7 ? 14 : age <= 10 ? 8 : 4;
            }
            else
            {
                // Without a CPU year, the logical core count stands in.
                cpu = p.LogicalCores >= 12 ? 20 : p.LogicalCores >= 8 ? 16 : p.LogicalCores >= 4 ? 10 : 5;
            }

            int space;
            if (p.SystemTotalGb > 0)
            {
                double free = p.SystemFreeGb / p.SystemTotalGb * 100;
                space = free >= 20 ? 10 : free >= 10 ? 6 : free >= 5 ? 3 : 0;
            }
            else space = 6;

            // Build 0 means the OS reading failed and scores 5; any known build below Windows 11
            // scores 0.
            int os = p.OsBuild == 0 ? 5 : p.IsWindows11 ? 10 : 0;

            int installAge;
            if (p.FirstInstall is { } fi)
            {
                double years = (now - fi).TotalDays / 365.25;
                installAge = years < 2 ? 10 : years < 4 ? 7 : years < 6 ? 4 : 2;
            }
            else installAge = 6;

            return Math.Max(0, Math.Min(100, disk + ram + cpu + space + os + installAge));
        }

        /// <summary>
        /// Returns the first matching tip in fixed priority: long uptime, Windows 10, hard disk,
        /// under 10% free space, under 7.5 GB RAM, estimated age, then an install at least 1460
        /// days (about four years) old. If none match, it returns a general all-clear tip.
        /// </summary>
        static (Advice, string) PickTip(PcInfo p, Result r, DateTime now)
        {
            if (r.Uptime is { TotalDays: >= RestartAfterDays } up)
                return (Advice.Restart, $"המחשב לא הופעל מחדש כבר {Hebrew.Duration(up)} — הפעלה מחדש תחזיר לו מהירות.");
            if (p.OsBuild >= 10240 && !p.IsWindows11)
                return (Advice.Windows10, "Windows 10 כבר לא מקבל עדכוני אבטחה מ-Microsoft — מומלץ לשדרג ל-Windows 11.");
            if (p.Disk == DiskKind.Hdd)
                return (Advice.Hdd, "המחשב עובד עם דיסק קשיח ישן. החלפה ל-SSD תאיץ אותו פי כמה.");
            if (p.SystemTotalGb > 0 && p.SystemFreeGb / p.SystemTotalGb < 0.10)
                return (Advice.DiskFull, "הדיסק כמעט מלא — פינוי מקום ישפר את מהירות המחשב.");
            if (p.RamGb > 0 && p.RamGb < 7.5)
                return (Advice.LowRam, "יש למחשב מעט זיכרון (RAM). הוספת זיכרון תשפר את המהירות.");
            // BuiltEstimate is non-null here because SuggestReplace is false when the age is null.
            if (SuggestReplace(r, now))
                return (Advice.ReplacePc, $"המחשב בן {Hebrew.Age(r.BuiltEstimate!.Value, now)}. מומלץ לבחון החלפת מחשב לשיפור הביצועים.");
            if (p.FirstInstall is { } i && (now - i).TotalDays >= 1460)
                return (Advice.OldFormat, $"Windows הותקן {Hebrew.Ago(i, now)}. פורמט ורענון יחזירו למחשב את המהירות.");
            return (Advice.None, "הכל נראה טוב. מומלץ להפעיל את המחשב מחדש פעם בשבוע.");
        }
    }
}
