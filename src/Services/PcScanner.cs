/*
 * Collects a PcInfo from the registry, WMI and the file system. Scan runs each reading inside Try,
 * so a failing query or missing key leaves only those fields at their defaults and the other
 * readings still run. ReadOs must run before ReadInstallDates because it sets LastFeatureUpdate,
 * which seeds the search for the earliest install date. First, WmiDate, Unix and Clean are shared
 * helpers that turn query results into nullable values.
 */
using System;
using System.IO;
using System.Linq;
using System.Management;
using Microsoft.Win32;

namespace VELNENEX.PCCheck.Services
{
    public static class PcScanner
    {
        public static PcInfo Scan()
        {
            var p = new PcInfo { ComputerName = Environment.MachineName };
            Try(() => ReadOs(p));
            Try(() => ReadInstallDates(p));
            Try(() => p.LastBoot = WmiDate(First("SELECT LastBootUpTime FROM Win32_OperatingSystem")?["LastBootUpTime"]));
            // If the logical processor property is missing, the runtime's processor count is used
            // instead; repeated spaces in the name are collapsed.
            Try(() => { var cpu = First("SELECT Name, NumberOfLogicalProcessors FROM Win32_Processor"); p.CpuName = Clean(cpu?["Name"] as string); p.LogicalCores = Convert.ToInt32(cpu?["NumberOfLogicalProcessors"] ?? Environment.ProcessorCount); });
            Try(() => p.RamGb = ReadRamGb());
            Try(() => p.BiosDate = WmiDate(First("SELECT ReleaseDate FROM Win32_BIOS")?["ReleaseDate"]));
            Try(() => ReadSystemDisk(p));
            Try(() =>
            {
                var w = First("SELECT WinSPRLevel, WinSATAssessmentState FROM Win32_WinSAT");
                // The score is kept only when the assessment state is 1 and the level is positive.
                if (w != null && Convert.ToInt32(w["WinSATAssessmentState"]) == 1)
                {
                    double level = Convert.ToDouble(w["WinSPRLevel"]);
                    if (level > 0) p.WinSatScore = level;
                }
            });
            return p;
        }

        static void ReadOs(PcInfo p)
        {
            // Build, edition and version come from the CurrentVersion key; DisplayVersion is
            // preferred, falling back to ReleaseId.
            using var k = Hklm().OpenSubKey(@"SOFTWARE\Microsoft\Windows NT\CurrentVersion");
            if (k == null) return;
            int.TryParse(k.GetValue("CurrentBuildNumber") as string, out p.OsBuild);
            string ed = (k.GetValue("EditionID") as string ?? "").ToLowerInvariant();
            string edition = ed.StartsWith("professional") ? "Pro" : ed.StartsWith("core") ? "Home"
                           : ed.StartsWith("enterprise") ? "Enterprise" : ed.StartsWith("education") ? "Education" : "";
            // Build 22000 and up is named Windows 11 and 10240 and up Windows 10, matching
            // IsWindows11 and the Windows 10 tip; an unknown edition leaves only the Windows name,
            // trimmed.
            p.OsName = (p.OsBuild >= 22000 ? "Windows 11 " : p.OsBuild >= 10240 ? "Windows 10 " : "Windows ") + edition;
            p.OsName = p.OsName.Trim();
            p.OsVersion = (k.GetValue("DisplayVersion") as string) ?? (k.GetValue("ReleaseId") as string);
            p.LastFeatureUpdate = Unix(k.GetValue("InstallDate"));
        }

        /// <summary>
        /// Starts from the current install date and takes the earliest InstallDate under any Source
        /// OS subkey, so FirstInstall is never later than LastFeatureUpdate.
        /// </summary>
        static void ReadInstallDates(PcInfo p)
        {
            // HKLM\SYSTEM\Setup\Source OS (<version>) — each feature update leaves one behind
            DateTime? first = p.LastFeatureUpdate;
            using (var setup = Hklm().OpenSubKey(@"SYSTEM\Setup"))
            {
                if (setup != null)
                    foreach (var name in setup.GetSubKeyNames().Where(n => n.StartsWith("Source OS", StringComparison.OrdinalIgnoreCase)))
                    {
                        using var sub = setup.OpenSubKey(name);
                        var d = Unix(sub?.GetValue("InstallDate"));
                        if (d != null && (first == null || d < first)) first = d;
                    }
            }
            p.FirstInstall = first;
        }

        /// <summary>
        /// Sums the capacity of every memory module in bytes. If that gives nothing, it uses the
        /// computer system's total physical memory instead, then converts to GiB rounded to one
        /// decimal.
        /// </summary>
        static double ReadRamGb()
        {
            using var s = new ManagementObjectSearcher("SELECT Capacity FROM Win32_PhysicalMemory");
            double bytes = s.Get().Cast<ManagementObject>().Sum(m => Convert.ToDouble(m["Capacity"] ?? 0.0));
            if (bytes <= 0) bytes = Convert.ToDouble(First("SELECT TotalPhysicalMemory FROM Win32_ComputerSystem")?["TotalPhysicalMemory"] ?? 0.0);
            return Math.Round(bytes / (1024.0 * 1024 * 1024), 1);
        }

        static void ReadSystemDisk(PcInfo p)
        {
            // Sizes are in GiB for the volume holding the system directory; free space is the
            // amount available to the current user.
            string root = Path.GetPathRoot(Environment.SystemDirectory)!;   // "C:\"
            var di = new DriveInfo(root);
            p.SystemTotalGb = di.TotalSize / 1073741824.0;
            p.SystemFreeGb = di.AvailableFreeSpace / 1073741824.0;

            string letter = root.Substring(0, 1);
            // Finds the disk number of the system drive's partition, then the physical disk with
            // that id, both in the storage namespace; if either lookup finds nothing, the disk
            // kind stays Unknown.
            var part = First($"SELECT DiskNumber FROM MSFT_Partition WHERE DriveLetter = '{letter}'", @"root\Microsoft\Windows\Storage");
            if (part == null) return;
            var phys = First($"SELECT FriendlyName, MediaType, BusType FROM MSFT_PhysicalDisk WHERE DeviceId = '{part["DiskNumber"]}'", @"root\Microsoft\Windows\Storage");
            if (phys == null) return;
            p.DiskModel = Clean(phys["FriendlyName"] as string);
            int media = Convert.ToInt32(phys["MediaType"] ?? 0), bus = Convert.ToInt32(phys["BusType"] ?? 0);
            // A bus type of 17 is taken as NVMe regardless of media type; otherwise media type 4
            // is SSD and 3 is HDD.
            p.Disk = bus == 17 ? DiskKind.NvmeSsd : media == 4 ? DiskKind.Ssd : media == 3 ? DiskKind.Hdd : DiskKind.Unknown;
        }

        /// <summary>
        /// The 64-bit view is opened explicitly so the same keys are read whatever the process
        /// bitness.
        /// </summary>
        static RegistryKey Hklm() => RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64);
        /// <summary>
        /// Runs a query in the given namespace, root\cimv2 by default, and returns the first result
        /// or null when there is none.
        /// </summary>
        static ManagementBaseObject? First(string query, string scope = @"root\cimv2")
        { using var s = new ManagementObjectSearcher(scope, query); return s.Get().Cast<ManagementBaseObject>().FirstOrDefault(); }
        /// <summary>
        /// Empty values and strings the converter rejects become null.
        /// </summary>
        static DateTime? WmiDate(object? v) { var s = v as string; try { return string.IsNullOrEmpty(s) ? null : ManagementDateTimeConverter.ToDateTime(s); } catch { return null; } }
        /// <summary>
        /// Keeps only the low 32 bits, so a value returned as a negative signed number becomes its
        /// unsigned seconds count; zero becomes null, and the result is in local time.
        /// </summary>
        static DateTime? Unix(object? v) { if (v == null) return null; long t = Convert.ToInt64(v) & 0xFFFFFFFFL; return t <= 0 ? null : DateTimeOffset.FromUnixTimeSeconds(t).LocalDateTime; }
        static string? Clean(string? s) => s == null ? null : string.Join(" ", s.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries));
        /// <summary>
        /// Swallows any exception so one failed reading does not stop Scan.
        /// </summary>
        static void Try(Action a) { try { a(); } catch { } }
    }
}
