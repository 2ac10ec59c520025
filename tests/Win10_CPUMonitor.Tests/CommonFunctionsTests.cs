/*
 * Checks CommonFunctions' disk naming and its history file of daily network totals. xUnit creates
 * a new instance for each test, so TestProfile.Reset runs before every test.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

namespace Win10_CPUMonitor.Tests
{
    public class CommonFunctionsTests
    {
        public CommonFunctionsTests()
        {
            TestProfile.Reset();
        }

        // Through the WMI stand-in: "/" is on disk 0 where a device of /dev is mounted there, and
        // on no disk where it is an overlay or the like.
        [Fact]
        public void RescanMasterDriveNamesTheDrivesOfADisk()
        {
            Boolean rootOnDisk = Regex.IsMatch(File.ReadAllText("/proc/mounts"), @"^/dev/\S+ / ", RegexOptions.Multiline);
            // Disk 0 is named with its index followed by its mount points.
            Assert.Equal(rootOnDisk ? "0 /" : "0", CommonFunctions.rescanMasterDrive("0"));
            // With no drive on index 7, the name is the bare index.
            Assert.Equal("7", CommonFunctions.rescanMasterDrive("7"));
        }

        [Fact]
        public void TodaysNetworkTotalsAreSavedAndReadBack()
        {
            String today = DateTime.Now.ToString("yyyy-MM-dd");
            File.WriteAllText(TestProfile.HistoryFile, today + "=abc\n");
            // A line for today whose value cannot be read gives totals of 0.
            Assert.Equal(new long[] { 0, 0 }, CommonFunctions.getNetworkPerfData());

            File.WriteAllText(TestProfile.HistoryFile, "2020-01-01=5;6\n" + today + "=1;2\n");
            Form1.totalDown = 300;
            Form1.totalUp = 400;
            // Saving replaces today's line and keeps the other days as they are.
            CommonFunctions.saveNetworkPerfData();

            Assert.Equal(new long[] { 300, 400 }, CommonFunctions.getNetworkPerfData());
            Assert.Equal(new String[] { "2020-01-01=5;6", today + "=300;400" }, File.ReadAllLines(TestProfile.HistoryFile));
        }

        [Fact]
        public void LongHistoryIsCutToTheNewestDays()
        {
            // 95 days plus today's line make 96 lines; only the newest 90 are kept, so the first 6
            // are dropped, days[6] comes first and today's zero totals come last.
            String[] days = Enumerable.Range(0, 95).Select(i => new DateTime(2020, 1, 1).AddDays(i).ToString("yyyy-MM-dd") + "=1;1").ToArray();
            File.WriteAllLines(TestProfile.HistoryFile, days);
            CommonFunctions.saveNetworkPerfData();

            String[] kept = File.ReadAllLines(TestProfile.HistoryFile);
            Assert.Equal(90, kept.Length);
            Assert.Equal(days[6], kept[0]);
            Assert.Equal(DateTime.Now.ToString("yyyy-MM-dd") + "=0;0", kept[89]);
        }
    }
}
