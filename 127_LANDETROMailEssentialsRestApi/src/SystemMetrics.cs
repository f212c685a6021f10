// Metrics of this machine for GET api/appmanager/serverdetails: processor and memory use, disks, host name, uptime.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;

namespace LANDETRO.MailEssentials.RestApi
{
    internal static class SystemMetrics
    {
        public class MemoryInfo
        {
            public long TotalPhysicalMemoryMB { get; set; }
            public long AvailablePhysicalMemoryMB { get; set; }
            public float MemoryUtilizationPercentage { get; set; }
        }

        public class DiskInfo
        {
            public string Name { get; set; }
            public long TotalSizeGB { get; set; }
            public long FreeSpaceGB { get; set; }
            public float UsagePercentage { get; set; }
        }

        /// <summary>Processor use of the whole machine over a short sample, in percent; 0 when it cannot be read.</summary>
        public static float GetCpuUtilization()
        {
            try
            {
                using (var counter = new PerformanceCounter("Processor", "% Processor Time", "_Total"))
                {
                    counter.NextValue();
                    Thread.Sleep(500);
                    return counter.NextValue();
                }
            }
            catch (Exception)
            {
                return 0;
            }
        }

        public static MemoryInfo GetMemoryUtilization()
        {
            var info = new MemoryInfo();
            try
            {
                using (var total = new PerformanceCounter("Mono Memory", "Total Physical Memory"))
                using (var available = new PerformanceCounter("Mono Memory", "Available Physical Memory"))
                {
                    info.TotalPhysicalMemoryMB = total.RawValue / (1024 * 1024);
                    info.AvailablePhysicalMemoryMB = available.RawValue / (1024 * 1024);
                }
                if (info.TotalPhysicalMemoryMB > 0)
                    info.MemoryUtilizationPercentage = 100f * (info.TotalPhysicalMemoryMB - info.AvailablePhysicalMemoryMB) / info.TotalPhysicalMemoryMB;
            }
            catch (Exception)
            {
            }
            return info;
        }

        public static List<DiskInfo> GetDiskUsage()
        {
            var disks = new List<DiskInfo>();
            foreach (var drive in DriveInfo.GetDrives().Where(d => d.DriveType == DriveType.Fixed && d.IsReady))
            {
                long total = drive.TotalSize, free = drive.TotalFreeSpace;
                disks.Add(new DiskInfo
                {
                    Name = drive.Name,
                    TotalSizeGB = total / (1024L * 1024 * 1024),
                    FreeSpaceGB = free / (1024L * 1024 * 1024),
                    UsagePercentage = total > 0 ? 100f * (total - free) / total : 0
                });
            }
            return disks;
        }

        public static string GetHostName()
        {
            return Environment.MachineName;
        }

        /// <summary>Seconds since the machine started (the monotonic clock counts from boot).</summary>
        public static long GetUptime()
        {
            return Stopwatch.GetTimestamp() / Stopwatch.Frequency;
        }
    }
}
