/*
 * Tests for quickChart that build small charts with a red line, draw them, and inspect the
 * resulting bitmaps pixel by pixel. newChart gives every test the same size, colour mode and line
 * colour, so a pixel difference can only come from the values or the settings a test changes.
 * samePixels compares two bitmaps, and TestProfile.HasPixel looks for one exact colour. The cases
 * cover the exceptions thrown for bad input, drawing onto a supplied background without changing
 * it, repeatable output, and whether one chart's settings reach another.
 */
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
            quickChart chart = new quickChart(200, 150);
            chart.SetDrawColors = "32bit";
            // HasPixel matches the full ARGB value exactly, so the tests look for this same red.
            chart.SetLineColor = "#FF0000";
            chart.Values = values;
            return chart;
        }

        /// <summary>
        /// Only a's size is walked, so b must be at least as large as a; the loop stops at the
        /// first pixel that differs.
        /// </summary>
        private static Boolean samePixels(Bitmap a, Bitmap b)
        {
            for (int x = 0; x < a.Width; x++)
                for (int y = 0; y < a.Height; y++)
                    if (a.GetPixel(x, y) != b.GetPixel(x, y))
                        return false;
            return true;
        }

        [Fact]
        public void DrawnSeriesHasLineColorPixels()
        {
            // The values alternate between low and high, so the line crosses the plot and is sure
            // to leave red pixels.
            Assert.True(TestProfile.HasPixel(newChart(new long[] { 10, 90, 10, 90 }).Draw(), "#FF0000"));
        }

        [Fact]
        public void EmptyDataAndMismatchedTextsThrow()
        {
            // Assert.Throws passes only when the exception's type is exactly System.Exception, not
            // a subclass.
            Assert.Throws<Exception>(() => newChart(new long[0]).Draw());

            quickChart chart = newChart(new long[] { 1, 2 });
            chart.ShowTexts = true;
            // There are two values but only one text, which is the mismatch that must throw.
            chart.Texts = new string[] { "a" };
            Assert.Throws<Exception>(() => chart.Draw());
        }

        [Fact]
        public void ReusedBackgroundStaysUnchanged()
        {
            Bitmap background = newChart(new long[] { 1 }).Draw(true);
            // This copy is taken before the second chart draws, so it can later show whether
            // background was changed in place.
            Bitmap before = new Bitmap(background);

            Bitmap drawn = newChart(new long[] { 10, 90, 10, 90 }).Draw(false, background);

            Assert.True(TestProfile.HasPixel(drawn, "#FF0000"));
            // The background came from a one-value chart, so the red pixels in drawn must have
            // been added to a copy.
            Assert.False(TestProfile.HasPixel(background, "#FF0000"));
            Assert.True(samePixels(before, background));
        }

        // One chart asked again for its background and for its data gives the same pictures.
        [Fact]
        public void DrawingAgainOnOneChartGivesTheSamePictures()
        {
            quickChart chart = newChart(new long[] { 10, 90, 10, 90 });
            Bitmap background = chart.Draw(true);
            Assert.True(samePixels(background, chart.Draw(true)));

            // Drawing twice on the same background also fails if the first draw marked that
            // bitmap.
            Bitmap drawn = chart.Draw(false, background);
            Assert.True(samePixels(drawn, chart.Draw(false, background)));
        }

        [Fact]
        public void NewChartDoesNotKeepAnotherChartsScaleOrSecondLineColor()
        {
            long[] values = { 10, 90, 10, 90 };
            quickChart chart = newChart(values);
            chart.ValuesB = values;
            Bitmap plain = chart.Draw();
            quickChart other = newChart(values);
            other.ForceHighestValue = 1000;
            // other is given a higher scale and a second line colour but is never drawn, so any
            // effect on the next chart would come from state the charts share.
            other.SetBLineColor = "#00FF00";

            chart = newChart(values);
            chart.ValuesB = values;
            Assert.True(samePixels(plain, chart.Draw()));
        }
    }
}
