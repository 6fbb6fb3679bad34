/*
 * Mutable record of one assessment, built by Assessment.Evaluate and read by the window and the
 * text report.
 */
using System;

namespace VELNENEX.PCCheck.Services
{
    public sealed class Result
    {
        public PcInfo Pc;
        public int Score;
        public Level Level;
        public int? CpuYear;
        public DateTime? BuiltEstimate;
        public TimeSpan? Uptime;
        public Advice Advice;
        public string Headline;
        public string Tip;
    }
}
