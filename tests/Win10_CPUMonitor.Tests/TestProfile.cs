using System;
using System.Drawing;
using System.IO;
using Xunit;

// The tests share Form1's static settings and one settings file, so they run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Win10_CPUMonitor.Tests
{
    /// <summary>
    /// Points %userprofile% at a temporary folder before CommonFunctions first reads it; the
    /// static fields of CommonFunctions are therefore not read here.
    /// </summary>
    static class TestProfile
    {
        public static readonly String SettingsFile;
        public static readonly String HistoryFile;

        static TestProfile()
        {
            String profile = Path.Combine(Path.GetTempPath(), "WSMTests" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(profile, "Documents"));
            Environment.SetEnvironmentVariable("userprofile", profile);
            SettingsFile = Path.Combine(profile, "Documents") + @"\WSMsettings.cfg";
            HistoryFile = Path.Combine(profile, "Documents") + @"\WSMPerfdata.cfg";
        }

        /// <summary>
        /// An empty settings file makes loadSettings give every field its default. libgdiplus
        /// cannot draw 16-bit bitmaps, so the chart draws in 32 bits.
        /// </summary>
        public static void Reset()
        {
            File.WriteAllText(SettingsFile, "");
            File.Delete(HistoryFile);
            File.Delete("debug.log");
            CommonFunctions.loadSettings();
            Form1.drawColors = "32bit";
        }

        public static Boolean HasPixel(Bitmap bitmap, String htmlColor)
        {
            Color wanted = ColorTranslator.FromHtml(htmlColor);
            for (int x = 0; x < bitmap.Width; x++)
                for (int y = 0; y < bitmap.Height; y++)
                    if (bitmap.GetPixel(x, y).ToArgb() == wanted.ToArgb())
                        return true;
            return false;
        }
    }
}
