/*
 * Drives Form1 directly by building windows and calling refreshTimer_Tick and the drag handler by
 * hand rather than waiting for the timer. Each test checks labels, the chart image, static fields
 * and the files under the profile that TestProfile.Reset prepares.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Management;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using Xunit;

namespace Win10_CPUMonitor.Tests
{
    public class Form1Tests
    {
        public Form1Tests()
        {
            TestProfile.Reset();
        }

        [Fact]
        public void OpensWhereItWasLeftOrTopRight()
        {
            // A stored place is used as is, and TopPoint and LeftPoint follow it.
            Form1.posLeft = 40;
            Form1.posTop = 30;
            using (Form1 form = new Form1())
            {
                Assert.Equal(new Point(40, 30), form.Location);
                Assert.Equal(30, Form1.TopPoint);
                Assert.Equal(40, Form1.LeftPoint);
            }

            // Both values at -1 put the window at the top right of the working area; 175 is its
            // width, because it has no border.
            Form1.posLeft = -1;
            Form1.posTop = -1;
            using (Form1 form = new Form1())
            {
                Rectangle area = Screen.PrimaryScreen.WorkingArea;
                Assert.Equal(new Point(area.Right - 175, area.Top), form.Location);
            }
        }

        [Fact]
        public void TickDrawsCpuChart()
        {
            // A line colour set before construction must appear as a pixel in the drawn chart.
            Form1.LineColor = "#FF0000";
            using (Form1 form = new Form1())
            {
                form.refreshTimer_Tick(null, EventArgs.Empty);
                Assert.Equal(form.chartBox.Size, form.chartBox.Image.Size);
                Assert.True(TestProfile.HasPixel((Bitmap)form.chartBox.Image, "#FF0000"));
                Assert.StartsWith("CPU: ", form.statusLabel.Text);
            }
        }

        [Fact]
        public void ShowsCpuNameAndSpeedFromWmi()
        {
            using (Form1 form = new Form1())
            using (ManagementObjectSearcher query = new ManagementObjectSearcher("SELECT Name FROM Win32_Processor"))
            {
                form.refreshTimer_Tick(null, EventArgs.Empty);
                // The name comes from the same Win32_Processor query that readProcessor uses.
                String name = query.Get().Cast<ManagementObject>().First()["Name"].ToString();
                Assert.NotEqual("", name);
                Assert.Equal(name, form.cpuNameLabel.Text);
                Assert.EndsWith(" MHz", form.speedLabel.Text);
            }
        }

        [Fact]
        public void TickAddsTrafficOfTheWatchedInterface()
        {
            // The loopback interface is chosen by name, so applySettings matches adapter.Name.
            Form1.networkInterface = "lo";
            using (Form1 form = new Form1())
            using (UdpClient client = new UdpClient())
            {
                // The first tick only records the byte counts, so it adds 0 to the totals.
                form.refreshTimer_Tick(null, EventArgs.Empty);
                long totalDown = Form1.totalDown;
                // 100 datagrams of 1000 bytes on loopback are both sent and received on "lo", at
                // least 100000 bytes each way.
                for (int i = 0; i < 100; i++)
                    client.Send(new byte[1000], 1000, new IPEndPoint(IPAddress.Loopback, 9));
                form.refreshTimer_Tick(null, EventArgs.Empty);

                Assert.InRange(Form1.totalDown - totalDown, 100000, 10000000);
                Assert.InRange(Form1.totalUp, 100000, 10000000);
                // readNetwork writes the totals on every tick, so the history file matches the
                // fields.
                Assert.Equal(new long[] { Form1.totalDown, Form1.totalUp }, CommonFunctions.getNetworkPerfData());
                // formatBytes divides by 1024 once it reaches 1024: 100000 bytes gives "97.7 KB".
                Assert.EndsWith("/s\n" + (Form1.totalDown / 1024.0).ToString("0.0") + " KB", form.downLabel.Text);
            }
        }

        // Mono's counters read 0 rather than fail; libgdiplus's failure on 16-bit bitmaps is
        // the failure that the tick meets here.
        [Fact]
        public void FailureIsLoggedAndWindowGoesOn()
        {
            Form1.drawColors = "16bit";
            using (Form1 form = new Form1())
            {
                // The status label is set before drawChart, so it holds text even though drawing
                // fails.
                form.refreshTimer_Tick(null, EventArgs.Empty);
                Assert.Contains("Chart: ", File.ReadAllText("debug.log"));
                Assert.StartsWith("CPU: ", form.statusLabel.Text);
            }
        }

        [Fact]
        public void DragReleaseSavesPlaceUnlessLocked()
        {
            MouseEventArgs leftUp = new MouseEventArgs(MouseButtons.Left, 1, 0, 0, 0);
            using (Form1 form = new Form1())
            {
                form.Location = new Point(70, 80);
                // A left release stores posLeft and posTop and writes them to the settings file.
                form.dragMouseUp(form, leftUp);
                Assert.Equal(80, Form1.TopPoint);
                Assert.Contains("PosX=70", File.ReadAllText(TestProfile.SettingsFile));

                // While locked, the release returns early, so posLeft stays 70.
                Form1.lockPosition = true;
                form.Location = new Point(90, 100);
                form.dragMouseUp(form, leftUp);
                Assert.Equal(70, Form1.posLeft);
            }
        }

        [Fact]
        public void ExitSavesSettings()
        {
            // There is no using block, because Exit closes and disposes the shown form itself.
            Form1 form = new Form1();
            form.Show();
            Form1.LineColor = "#ABCDEF";
            // Items[1] is Exit; Close raises FormClosing, which saves the settings.
            form.ContextMenuStrip.Items[1].PerformClick();
            Assert.True(form.IsDisposed);
            Assert.Contains("LineColor=#ABCDEF", File.ReadAllText(TestProfile.SettingsFile));
        }

        [Fact]
        public void SecondInstanceEndsAtOnce()
        {
            File.WriteAllText(TestProfile.SettingsFile, "singleInstance=True");
            // Holding the named mutex here makes createdNew false in Main, so it returns before
            // Application.Run; the five-second wait fails if a window opens instead.
            using (Mutex running = new Mutex(true, "Win10_CPUMonitor"))
            {
                // Program is internal and Main is private, so it is reached through reflection.
                MethodInfo main = typeof(Form1).Assembly.GetType("Win10_CPUMonitor.Program").GetMethod("Main", BindingFlags.NonPublic | BindingFlags.Static);
                Assert.True(Task.Run(() => main.Invoke(null, null)).Wait(5000));
            }
        }
    }
}
