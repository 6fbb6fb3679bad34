/*
 * Checks the Hebrew wording helpers against a fixed noon clock: singular, dual and plural day
 * counts, durations cut down to one whole unit, relative phrases at each unit edge, and ages given
 * in whole years.
 */
using System;
using VELNENEX.PCCheck.Services;
using Xunit;

namespace VELNENEX.PCCheck.Tests
{
    public class HebrewTests
    {
        static readonly DateTime Now = new DateTime(2026, 12, 15, 12, 0, 0);

        [Theory]
        [InlineData(1, "יום")]
        [InlineData(2, "יומיים")]
        [InlineData(5, "5 ימים")]
        public void Count_UsesOneTwoAndManyForms(int n, string expected) => Assert.Equal(expected, Hebrew.Days(n));

        [Theory]
        [InlineData(0.9, "פחות משעה")]
        [InlineData(23.9, "23 שעות")]
        [InlineData(8.9 * 24, "8 ימים")]
        public void Duration_TruncatesToOneUnit(double hours, string expected) =>
            Assert.Equal(expected, Hebrew.Duration(TimeSpan.FromHours(hours)));

        /// <summary>
        /// Now is noon, so 0.4 days back stays on the same date while 0.6 days back lands on the
        /// previous one; 364 days still reads in months and 365 switches to a year.
        /// </summary>
        [Theory]
        [InlineData(0.4, "היום")]
        [InlineData(0.6, "לפני יום")]        // another calendar day, though under 24 hours
        [InlineData(29, "לפני 29 ימים")]
        [InlineData(30, "לפני חודש")]
        [InlineData(364, "לפני 11 חודשים")]
        [InlineData(365, "לפני שנה")]
        public void Ago_ChangesUnitAtItsEdges(double days, string expected) =>
            Assert.Equal(expected, Hebrew.Ago(Now.AddDays(-days), Now));

        [Theory]
        [InlineData(325, "פחות משנה")]
        [InlineData(330, "כשנה")]
        [InlineData(730, "כשנתיים")]
        [InlineData(1100, "כ-3 שנים")]
        public void Age_RoundsToYears(int days, string expected) =>
            Assert.Equal(expected, Hebrew.Age(Now.AddDays(-days), Now));
    }
}
