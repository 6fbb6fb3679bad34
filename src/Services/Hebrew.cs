/*
 * Builds the Hebrew wording for counts, durations and ages used in the tips. Count uses the
 * singular or dual word alone for 1 and 2, and the number plus the plural otherwise. The helpers
 * below truncate or round a time span into a single unit.
 */
using System;

namespace VELNENEX.PCCheck.Services
{
    /// <summary>פלורליזציה בעברית.</summary>
    public static class Hebrew
    {
        /// <summary>
        /// For 1 and 2 the word alone carries the number, so no digit is printed; Days(2) returns
        /// the dual form, while Days(5) returns "5" plus the plural.
        /// </summary>
        public static string Count(int n, string one, string two, string many) => n switch
        {
            1 => one,
            2 => two,
            _ => $"{n} {many}"
        };

        public static string Years(int n) => Count(n, "שנה", "שנתיים", "שנים");
        public static string Months(int n) => Count(n, "חודש", "חודשיים", "חודשים");
        public static string Days(int n) => Count(n, "יום", "יומיים", "ימים");
        public static string Hours(int n) => Count(n, "שעה", "שעתיים", "שעות");

        /// <summary>
        /// Truncates to whole hours under a day and to whole days beyond that; 8.9 days gives 8
        /// days.
        /// </summary>
        public static string Duration(TimeSpan t)
        {
            if (t.TotalHours < 1) return "פחות משעה";
            if (t.TotalDays < 1) return Hours((int)t.TotalHours);
            return Days((int)t.TotalDays);
        }

        public static string Ago(DateTime then, DateTime now)
        {
            // Compares dates only, so time of day is ignored; 400 days gives 400/365.25 = 1.1,
            // rounded to 1 year.
            double days = (now.Date - then.Date).TotalDays;
            if (days < 1) return "היום";
            if (days < 30) return "לפני " + Days((int)days);
            if (days < 365) return "לפני " + Months(Math.Max(1, (int)(days / 30.44)));
            return "לפני " + Years((int)Math.Round(days / 365.25));
        }

        public static string Age(DateTime built, DateTime now)
        {
            double y = (now - built).TotalDays / 365.25;
            if (y < 0.9) return "פחות משנה";
            int n = Math.Max(1, (int)Math.Round(y));
            return n == 2 ? "כשנתיים" : n == 1 ? "כשנה" : $"כ-{n} שנים";
        }
    }
}
