using System;
using System.IO;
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
            Assert.Equal(rootOnDisk ? "0 /" : "0", CommonFunctions.rescanMasterDrive("0"));
            Assert.Equal("7", CommonFunctions.rescanMasterDrive("7"));
        }
    }
}
