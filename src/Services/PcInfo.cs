/*
 * Holds one scan's raw readings, filled by PcScanner.Scan and read by Assessment. Fields left at 0
 * or null mean the reading failed or was unavailable, and Score and PickTip treat them as unknown.
 */
using System;

namespace VELNENEX.PCCheck.Services
{
    public enum DiskKind { Unknown, Hdd, Ssd, NvmeSsd }

    public sealed class PcInfo
    {
        public string? ComputerName;
        public string? OsName;           // "Windows 11 Pro"
        public string? OsVersion;        // "24H2"
        public int OsBuild;              // 26200
        public string? CpuName;          // "Intel(R) Core(TM) Ultra 5 225U"
        public int LogicalCores;
        public double RamGb;
        public string? DiskModel;
        public DiskKind Disk;
        public double SystemFreeGb;
        public double SystemTotalGb;
        public DateTime? BiosDate;
        public DateTime? FirstInstall;   // הערכת היום שה-PC נולד
        public DateTime? LastFeatureUpdate;
        public DateTime? LastBoot;
        public double? WinSatScore;      // 1.0–9.9
        /// <summary>
        /// Derived from the build number, so it is false when OsBuild is 0.
        /// </summary>
        public bool IsWindows11 => OsBuild >= 22000;
    }
}
