using System;
using VELNENEX.PCCheck.Services;
using Xunit;

namespace VELNENEX.PCCheck.Tests
{
    public class PcScannerTests
    {
        /// <summary>Here neither the registry nor WMI can be read, so every reading but the name fails.</summary>
        [Fact]
        public void Scan_LeavesUnreadableReadingsUnknown()
        {
            var p = PcScanner.Scan();
            Assert.Equal(Environment.MachineName, p.ComputerName);
            Assert.Null(p.CpuName);
            Assert.Equal(0, p.OsBuild);
            Assert.Equal(DiskKind.Unknown, p.Disk);
            Assert.Null(p.LastBoot);

            var r = Assessment.Evaluate(p, new DateTime(2026, 12, 15));
            Assert.Equal((47, Level.Fair, Advice.None), (r.Score, r.Level, r.Advice));
        }
    }
}
