/*
 * Checks Assessment's scoring and parsing against a fixed clock. A helper builds PcInfo machines
 * that carry each problem from a chosen Advice onward, so one enum value sets both the input and
 * the expected first tip. Further theories feed CPU model strings to CpuYear and CpuShort, and
 * BIOS and install dates to EstimateBuilt, expecting implausible dates to be set aside.
 */
using System;
using System.Globalization;
using VELNENEX.PCCheck.Services;
using Xunit;

namespace VELNENEX.PCCheck.Tests
{
    public class AssessmentTests
    {
        /// <summary>
        /// A fixed instant keeps every boot age, install age and date clamp independent of the
        /// runner's clock; it sits at noon, which the last EstimateBuilt row expects exactly.
        /// </summary>
        static readonly DateTime Now = new DateTime(2026, 12, 15, 12, 0, 0);

        /// <summary>
        /// A machine with every problem from <paramref name="from"/> down PickTip's list, and none
        /// before it; Advice.None gives a new, healthy machine.
        /// </summary>
        static PcInfo Machine(Advice from)
        {
            // Problems switch on by enum order: Machine(Advice.Hdd) sets the hard disk and every
            // later problem, such as the full disk and low RAM, but leaves the restart and Windows
            // 10 readings healthy; the None guard keeps None from turning anything on.
            bool Has(Advice a) => from != Advice.None && a >= from;
            // Each value sits on one side of Assessment's threshold: eight days since boot against
            // one, 5 GB free of 100 against 30, 4 GB RAM against 16, and an older Core i7 against
            // a Core Ultra.
            return new PcInfo
            {
                ComputerName = "PC",
                LastBoot = Now.AddDays(Has(Advice.Restart) ? -8 : -1),
                OsBuild = Has(Advice.Windows10) ? 19045 : 26100,
                Disk = Has(Advice.Hdd) ? DiskKind.Hdd : DiskKind.NvmeSsd,
                SystemTotalGb = 100,
                SystemFreeGb = Has(Advice.DiskFull) ? 5 : 30,
                RamGb = Has(Advice.LowRam) ? 4 : 16,
                CpuName = Has(Advice.ReplacePc) ? "Intel(R) Core(TM) i7-8565U CPU @ 1.80GHz" : "Intel(R) Core(TM) Ultra 5 225U",
                FirstInstall = Has(Advice.OldFormat) ? new DateTime(2021, 6, 1) : Now.AddYears(-1),
            };
        }

        [Fact]
        public void Evaluate_ScoresNewAndOldMachines()
        {
            var r = Assessment.Evaluate(Machine(Advice.None), Now);
            Assert.Equal(100, r.Score);
            Assert.Equal(Level.Excellent, r.Level);
            Assert.Equal("המחשב במצב מצוין", r.Headline);
            Assert.Equal(Advice.None, r.Advice);
            Assert.Equal("הכל נראה טוב. מומלץ להפעיל את המחשב מחדש פעם בשבוע.", r.Tip);

            // Machine(Advice.Restart) starts at the top of the list, so it carries every problem
            // the helper can set and must fall to Poor with the upgrade headline.
            var old = Assessment.Evaluate(Machine(Advice.Restart), Now);
            Assert.Equal(Level.Poor, old.Level);
            Assert.Equal("הגיע הזמן לשדרג", old.Headline);
        }

        /// <summary>
        /// Because Machine(expected) also carries every later problem, each row passes only if the
        /// expected advice outranks all of them; the None row checks that a healthy machine gets no
        /// advice.
        /// </summary>
        [Theory]
        [InlineData(Advice.Restart)]
        [InlineData(Advice.Windows10)]
        [InlineData(Advice.Hdd)]
        [InlineData(Advice.DiskFull)]
        [InlineData(Advice.LowRam)]
        [InlineData(Advice.ReplacePc)]
        [InlineData(Advice.OldFormat)]
        [InlineData(Advice.None)]
        public void Tip_FirstProblemInPriorityWins(Advice expected)
        {
            Assert.Equal(expected, Assessment.Evaluate(Machine(expected), Now).Advice);
        }

        /// <summary>
        /// Rows cover Intel's generation and series schemes, Ryzen, and bare model names; family is
        /// null where no generation or series is read, and an unrecognised Xeon gets no year and a
        /// shortened name ending in an ellipsis.
        /// </summary>
        [Theory]
        [InlineData("Intel(R) Core(TM) Ultra 5 225U", 2025, "Core Ultra 5", "סדרה 2")]
        [InlineData("Intel(R) Core(TM) 5 120U", 2024, "Core 5", "סדרה 1")]
        [InlineData("Intel(R) Core(TM) i7-920 CPU @ 2.67GHz", 2010, "Core i7", "דור 1")]
        [InlineData("Intel(R) Core(TM) i7-8565U CPU @ 1.80GHz", 2017, "Core i7", "דור 8")]
        [InlineData("11th Gen Intel(R) Core(TM) i5-1135G7 @ 2.40GHz", 2020, "Core i5", "דור 11")]
        [InlineData("12th Gen Intel(R) Core(TM) i5-12400", 2021, "Core i5", "דור 12")]
        [InlineData("AMD Ryzen AI 9 HX 370 w/ Radeon 890M", 2024, "Ryzen AI 9", null)]
        [InlineData("AMD Ryzen 7 5800X 8-Core Processor", 2021, "Ryzen 7", "סדרה 5000")]
        [InlineData("Intel(R) N100", 2023, "N100", null)]
        [InlineData("Intel(R) Celeron(R) N4020 CPU @ 1.10GHz", 2019, "Celeron N4020", null)]
        [InlineData("Intel(R) Xeon(R) Gold 6248R CPU @ 3.00GHz", null, "Intel Xeon Gold 62…", null)]
        public void CpuYearAndShort_ReadEachNamingScheme(string name, int? year, string shortName, string? family)
        {
            Assert.Equal(year, Assessment.CpuYear(name));
            Assert.Equal((shortName, family), Assessment.CpuShort(name));
        }

        /// <summary>
        /// A BIOS date before the CPU year is raised to that year's start, an install more than two
        /// years after it is pulled back to two years after, BIOS dates before 2005 or after Now
        /// give way to the install date, and a CPU year past Now yields Now itself.
        /// </summary>
        [Theory]
        [InlineData("2018-06-01", null, 2019, "2019-01-01")]            // before the CPU year
        [InlineData(null, "2023-05-01", 2019, "2021-01-01")]            // over two years after it
        [InlineData("2004-12-31", "2010-06-01", null, "2010-06-01")]    // before 2005
        [InlineData("2026-12-16", "2012-03-01", null, "2012-03-01")]    // after now
        [InlineData(null, null, 2027, "2026-12-15 12:00")]              // never past now
        public void EstimateBuilt_KeepsPlausibleDates(string? bios, string? install, int? cpuYear, string expected)
        {
            // Invariant parsing keeps the expected dates independent of the runner's culture, and
            // null stays null, meaning no reading.
            DateTime? D(string? s) => s == null ? null : DateTime.Parse(s, CultureInfo.InvariantCulture);
            Assert.Equal(D(expected), Assessment.EstimateBuilt(D(bios), D(install), cpuYear, Now));
        }
    }
}
