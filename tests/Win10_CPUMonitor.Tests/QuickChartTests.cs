using System;
using System.Drawing;
using quickChartNS;
using Xunit;

namespace Win10_CPUMonitor.Tests
{
    public class QuickChartTests
    {
        private static quickChart newChart(long[] values)
        {
            quickChart chart = new quickChart(120, 100);
            chart.SetdrawQuality = "32bit";
            chart.SetLineColor = "#FF0000";
            chart.Values = values;
            return chart;
        }

        [Fact]
        public void DrawnSeriesHasLineColorPixels()
        {
            Assert.True(TestProfile.HasPixel(newChart(new long[] { 10, 90, 10, 90 }).Draw(), "#FF0000"));
        }

        [Fact]
        public void EmptyDataAndMismatchedTextsThrow()
        {
            Assert.Throws<Exception>(() => newChart(new long[0]).Draw());

            quickChart chart = newChart(new long[] { 1, 2 });
            chart.ShowTexts = true;
            chart.Texts = new string[] { "a" };
            Assert.Throws<Exception>(() => chart.Draw());
        }

        [Fact]
        public void ReusedBackgroundStaysUnchanged()
        {
            Bitmap background = newChart(new long[] { 1 }).Draw(true);
            Bitmap before = new Bitmap(background);

            Bitmap drawn = newChart(new long[] { 10, 90, 10, 90 }).Draw(false, background);

            Assert.True(TestProfile.HasPixel(drawn, "#FF0000"));
            Assert.False(TestProfile.HasPixel(background, "#FF0000"));
            for (int x = 0; x < before.Width; x++)
                for (int y = 0; y < before.Height; y++)
                    Assert.Equal(before.GetPixel(x, y), background.GetPixel(x, y));
        }
    }
}
