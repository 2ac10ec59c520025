// Stand-in for WMI (System.Management), a Windows service: under Mono every System.Management
// query throws NotImplementedException. It holds only the members that the program calls and
// answers its two queries from this machine's own data (/proc/mounts, /sys/block, /proc/cpuinfo,
// lscpu, cpufreq). The build compiles it in place of System.Management when not on Windows.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;

namespace System.Management
{
    class ManagementObject
    {
        private Dictionary<String, Object> properties;

        public ManagementObject(Dictionary<String, Object> properties)
        {
            this.properties = properties;
        }

        public Object this[String propertyName]
        {
            get { return properties[propertyName]; }
        }
    }

    class ManagementObjectSearcher : IDisposable
    {
        private String queryString;

        public ManagementObjectSearcher(String queryString)
        {
            this.queryString = queryString;
        }

        public ManagementObject[] Get()
        {
            Match partitions = Regex.Match(queryString, @"^ASSOCIATORS OF \{Win32_LogicalDisk\.DeviceID='(.*)'\} WHERE ResultClass=Win32_DiskPartition$");
            if (partitions.Success)
                return getPartitions(partitions.Groups[1].Value);
            if (Regex.IsMatch(queryString, @"\bFROM Win32_Processor$", RegexOptions.IgnoreCase))
                return new ManagementObject[] { getProcessor() };
            throw new NotSupportedException("Query not served by the WMI stand-in: " + queryString);
        }

        public void Dispose()
        {
        }

        /// <summary>
        /// One partition for the device mounted at mountPoint, with the index of the physical disk
        /// that holds it; a device on no disk (tmpfs, overlay) gives none. Disks are the entries
        /// of /sys/block with a device behind them, in name order; a partition is a folder of its
        /// disk's entry.
        /// </summary>
        private static ManagementObject[] getPartitions(String mountPoint)
        {
            String device = File.ReadAllLines("/proc/mounts").Select(line => line.Split(' '))
                .Where(fields => fields[1].Replace(@"\040", " ") == mountPoint)
                .Select(fields => Path.GetFileName(fields[0])).LastOrDefault();
            String[] disks = Directory.GetDirectories("/sys/block").Where(disk => Directory.Exists(Path.Combine(disk, "device")))
                .Select(disk => Path.GetFileName(disk)).OrderBy(disk => disk, StringComparer.Ordinal).ToArray();
            for (int i = 0; i < disks.Length; i++)
                if (device != null && (device == disks[i] || Directory.Exists(Path.Combine("/sys/block", disks[i], device))))
                    return new ManagementObject[] { new ManagementObject(new Dictionary<String, Object> { { "DiskIndex", (UInt32)i } }) };
            return new ManagementObject[0];
        }

        // The name does not change while the program runs, so lscpu is asked once, not on every
        // query.
        private static String processorName;

        private static ManagementObject getProcessor()
        {
            String cpuInfo = File.ReadAllText("/proc/cpuinfo");
            if (processorName == null)
            {
                Match name = Regex.Match(cpuInfo, @"^model name\s*:\s*(.+)$", RegexOptions.Multiline);
                if (!name.Success)
                {
                    Process lscpu = Process.Start(new ProcessStartInfo("lscpu") { UseShellExecute = false, RedirectStandardOutput = true });
                    name = Regex.Match(lscpu.StandardOutput.ReadToEnd(), @"^Model name\s*:\s*(.+)$", RegexOptions.Multiline);
                    lscpu.WaitForExit();
                }
                processorName = name.Groups[1].Value.Trim();
            }
            Match cpuMHz = Regex.Match(cpuInfo, @"^cpu MHz\s*:\s*([\d.]+)", RegexOptions.Multiline);
            UInt32 infoMHz = cpuMHz.Success ? (UInt32)Double.Parse(cpuMHz.Groups[1].Value, System.Globalization.CultureInfo.InvariantCulture) : 0;

            return new ManagementObject(new Dictionary<String, Object> {
                { "Name", processorName },
                { "CurrentClockSpeed", readMHz("scaling_cur_freq", infoMHz) },
                { "MaxClockSpeed", readMHz("cpuinfo_max_freq", infoMHz) } });
        }

        // cpufreq gives kHz; where the machine has no cpufreq, cpuinfo's "cpu MHz" stands in.
        private static UInt32 readMHz(String cpufreqFile, UInt32 infoMHz)
        {
            String path = "/sys/devices/system/cpu/cpu0/cpufreq/" + cpufreqFile;
            return File.Exists(path) ? UInt32.Parse(File.ReadAllText(path).Trim()) / 1000 : infoMHz;
        }
    }
}

namespace System.Management.Instrumentation
{
}
