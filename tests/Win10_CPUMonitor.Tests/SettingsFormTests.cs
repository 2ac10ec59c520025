/*
 * UI tests for SettingsForm running against a real Form1, each starting from default settings. One
 * test shows that cancel discards an edit. It then shows that save writes the settings file and
 * updates Form1's static colours, its timer interval, its opacity and the chart drawn on the next
 * tick. The other test checks where the window opens relative to Form1.LeftPoint and TopPoint.
 */
using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using Xunit;

namespace Win10_CPUMonitor.Tests
{
    public class SettingsFormTests
    {
        /// <summary>
        /// xUnit creates a new instance for each test, so the reset runs before every fact.
        /// </summary>
        public SettingsFormTests()
        {
            TestProfile.Reset();
        }

        [Fact]
        public void SaveWritesSettingsAndMainWindowTakesThem()
        {
            using (Form1 form = new Form1())
            {
                SettingsForm settings = new SettingsForm(form);
                settings.Show();
                settings.refreshSpeedBox.Value = 2000;
                settings.cancelButton.PerformClick();
                // 500 is the default refresh speed that the reset loaded, so the cancelled 2000
                // was never applied.
                Assert.Equal(500, Form1.refreshSpeed);

                settings = new SettingsForm(form);
                settings.Show();
                settings.refreshSpeedBox.Value = 1500;
                settings.opacityBox.Value = 0.5M;
                // colorButtons lines up with the names in colorSettings, so the LineColor button
                // is found by that name's index.
                settings.colorButtons[Array.IndexOf(SettingsForm.colorSettings, "LineColor")].BackColor = Color.FromArgb(255, 0, 0);
                settings.saveButton.PerformClick();

                Assert.Equal("#FF0000", Form1.LineColor);
                Assert.Contains("refreshSpeed=1500", File.ReadAllText(TestProfile.SettingsFile));
                Assert.Equal(1500, form.refreshTimer.Interval);
                Assert.Equal(0.5, form.Opacity);
                // Calling the tick handler directly redraws the chart without waiting for the
                // timer.
                form.refreshTimer_Tick(null, EventArgs.Empty);
                Assert.True(TestProfile.HasPixel((Bitmap)form.chartBox.Image, "#FF0000"));
            }
        }

        // setChildPos puts the window left of the main one, right of it where the left has no
        // room, and keeps its bottom within the working area.
        [Fact]
        public void OpensBesideTheMainWindow()
        {
            Form1.LeftPoint = 600;
            Form1.TopPoint = 100;
            using (SettingsForm settings = new SettingsForm(null))
            {
                settings.Show();
                // The right edge of the window meets x 600, and the top lines up with the main
                // window.
                Assert.Equal(new Point(600 - settings.Width, 100), settings.Location);
            }

            Form1.LeftPoint = 50;
            Form1.TopPoint = Screen.PrimaryScreen.WorkingArea.Height - 10;
            using (SettingsForm settings = new SettingsForm(null))
            {
                settings.Show();
                // Starting at x 50 leaves no room to the left, so the window moves to x 225. Its
                // top is raised so that its bottom sits on the working area's edge instead of 10
                // pixels above it.
                Assert.Equal(new Point(225, Screen.PrimaryScreen.WorkingArea.Height - settings.Height), settings.Location);
            }
        }
    }
}
