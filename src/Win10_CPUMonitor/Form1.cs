using System;
using System.Diagnostics;
using System.Drawing;
using System.Linq;
using System.Management;
using System.Net.NetworkInformation;
using System.Windows.Forms;
using quickChartNS;

namespace Win10_CPUMonitor
{
    /// <summary>
    /// The main window. Its static fields are the settings that CommonFunctions loads and saves,
    /// each starting at the default that loadSettings gives it.
    /// </summary>
    public class Form1 : Form
    {
        public static Boolean lockPosition = false;
        public static Int16 refreshSpeed = 500;
        public static Boolean singleInstance = false;
        public static String StatusColor = "#FFFFFF";
        public static String FrequencyColor = "#008BEF";
        public static String speedLineColor = "#00538E";
        public static Boolean DrawFrequency = false;
        public static String CPUNameColor = "#FF0000";
        public static String SystemBGColor = "#000000";
        public static Double MainOpacity = .85;
        public static String BorderColor = "#EFEFEF";
        public static Boolean DrawBorder = false;
        public static String HeaderColor = "#00FF00";
        public static String LineColor = "#0074FF";
        public static String ChartBGColor = "#000000";
        public static String ChartBorderColor = "#686768";
        public static String CellColor = "#002F51";
        public static Boolean ChartAutoZoom = false;
        public static Int16 posTop = -1;
        public static Int16 posLeft = -1;
        public static String networkInterface = "";
        public static String networkDownColor = "#0094FF";
        public static String networkUpColor = "#FF6A00";
        public static Boolean checkUpdate = false;
        public static Boolean alwaysOnTop = false;
        public static String diskIndex = "_Total";
        public static Boolean showDQL = false;
        public static Int16 drawQuality = 4;
        public static String drawColors = "16bit";
        // Today's network totals in bytes, kept in the history file.
        public static long totalDown = 0;
        public static long totalUp = 0;

        // The window's current place, which setChildPos puts child windows beside.
        public static Int32 TopPoint;
        public static Int32 LeftPoint;

        internal Label cpuNameLabel = new Label();
        internal PictureBox chartBox = new PictureBox();
        internal Label speedLabel = new Label();
        internal Label statusLabel = new Label();
        internal Label downLabel = new Label();
        internal Label upLabel = new Label();
        internal Timer refreshTimer = new Timer();
        private PerformanceCounter cpuCounter;
        private PerformanceCounter diskCounter;

        // CPU load and speed (percent of the highest) histories, oldest first; the newest sample
        // is shifted in at the end.
        internal long[] cpuHistory = new long[50];
        private long[] speedHistory = new long[50];
        // The watched interface and its byte counts at the last tick; -1 until the first one.
        private NetworkInterface watchedInterface;
        private long lastReceived = -1;
        private long lastSent = -1;
        // The chart's grid, made once by quickChart and handed to every later draw.
        private Bitmap chartBackground;
        private Size dragOffset;

        public Form1()
        {
            FormBorderStyle = FormBorderStyle.None;
            StartPosition = FormStartPosition.Manual;
            Font = new Font("Arial", 7.5F);
            ClientSize = new Size(175, 173);
            cpuNameLabel.SetBounds(5, 3, 165, 14);
            chartBox.SetBounds(5, 18, 165, 90);
            speedLabel.SetBounds(5, 110, 165, 14);
            statusLabel.SetBounds(5, 125, 165, 14);
            downLabel.SetBounds(5, 141, 82, 28);
            upLabel.SetBounds(88, 141, 82, 28);
            foreach (Label networkLabel in new Label[] { downLabel, upLabel })
            {
                networkLabel.ImageAlign = ContentAlignment.MiddleLeft;
                networkLabel.TextAlign = ContentAlignment.MiddleRight;
            }

            ContextMenuStrip = new ContextMenuStrip();
            ContextMenuStrip.Items.Add("Settings", null, delegate { new SettingsForm(this).Show(this); });
            ContextMenuStrip.Items.Add("Exit", null, delegate { Close(); });

            Controls.AddRange(new Control[] { cpuNameLabel, chartBox, speedLabel, statusLabel, downLabel, upLabel });
            foreach (Control control in Controls.Cast<Control>().Concat(new Control[] { this }))
            {
                control.ContextMenuStrip = ContextMenuStrip;
                control.MouseDown += dragMouseDown;
                control.MouseMove += dragMouseMove;
                control.MouseUp += dragMouseUp;
            }

            if (posLeft == -1 && posTop == -1)
                Location = new Point(Screen.PrimaryScreen.WorkingArea.Right - Width, Screen.PrimaryScreen.WorkingArea.Top);
            else
                Location = new Point(posLeft, posTop);
            TopPoint = Top;
            LeftPoint = Left;

            long[] totals = CommonFunctions.getNetworkPerfData();
            totalDown = totals[0];
            totalUp = totals[1];

            FormClosing += delegate
            {
                CommonFunctions.saveSettings();
                CommonFunctions.saveNetworkPerfData();
            };
            refreshTimer.Tick += refreshTimer_Tick;
            applySettings();
            refreshTimer.Start();
        }

        /// <summary>
        /// Puts the settings in the static fields into effect. The chart's background is made anew
        /// on the next draw.
        /// </summary>
        internal void applySettings()
        {
            BackColor = ColorTranslator.FromHtml(SystemBGColor);
            Opacity = MainOpacity;
            TopMost = alwaysOnTop;
            statusLabel.ForeColor = ColorTranslator.FromHtml(StatusColor);
            cpuNameLabel.ForeColor = ColorTranslator.FromHtml(CPUNameColor);
            speedLabel.ForeColor = ColorTranslator.FromHtml(FrequencyColor);
            downLabel.ForeColor = ColorTranslator.FromHtml(networkDownColor);
            downLabel.Image = CommonFunctions.drawArrow(true, networkDownColor);
            upLabel.ForeColor = ColorTranslator.FromHtml(networkUpColor);
            upLabel.Image = CommonFunctions.drawArrow(false, networkUpColor);
            refreshTimer.Interval = refreshSpeed;
            chartBackground = null;
            diskCounter = null;

            // While no interface is named, the first one that is up and not a loopback.
            watchedInterface = NetworkInterface.GetAllNetworkInterfaces().FirstOrDefault(adapter => networkInterface == "" ?
                adapter.OperationalStatus == OperationalStatus.Up && adapter.NetworkInterfaceType != NetworkInterfaceType.Loopback : adapter.Name == networkInterface);
            lastReceived = -1;
            lastSent = -1;
            Invalidate();
        }

        /// <summary>
        /// Reads a counter, making it first where it is missing. A counter or query that fails is
        /// written to debug.log and reads 0, so the window goes on.
        /// </summary>
        private static float readCounter(ref PerformanceCounter counter, Func<PerformanceCounter> newCounter)
        {
            try
            {
                if (counter == null)
                    counter = newCounter();
                return counter.NextValue();
            }
            catch (Exception ex)
            {
                CommonFunctions.debugLog("Counter: " + ex.Message);
                return 0;
            }
        }

        internal void refreshTimer_Tick(object sender, EventArgs e)
        {
            Array.Copy(cpuHistory, 1, cpuHistory, 0, cpuHistory.Length - 1);
            Array.Copy(speedHistory, 1, speedHistory, 0, speedHistory.Length - 1);
            cpuHistory[cpuHistory.Length - 1] = (long)readCounter(ref cpuCounter, () => new PerformanceCounter("Processor", "% Processor Time", "_Total"));
            readProcessor();

            // The disk's instance is "_Total" or the name that rescanMasterDrive gives, such as
            // "0 C: D:".
            float disk = readCounter(ref diskCounter, () => new PerformanceCounter("PhysicalDisk", showDQL ? "Current Disk Queue Length" : "% Disk Time",
                diskIndex == "_Total" ? "_Total" : CommonFunctions.rescanMasterDrive(diskIndex)));
            statusLabel.Text = "CPU: " + cpuHistory[cpuHistory.Length - 1] + "%  " + (showDQL ? "Disk queue: " + disk.ToString("0.##") : "Disk: " + disk.ToString("0") + "%");
            readNetwork();
            drawChart();
        }

        /// <summary>
        /// The bytes received and sent since the last tick give the speeds and are added to today's
        /// totals, which are written at once.
        /// </summary>
        private void readNetwork()
        {
            if (watchedInterface == null)
                return;
            try
            {
                IPv4InterfaceStatistics statistics = watchedInterface.GetIPv4Statistics();
                long down = lastReceived < 0 ? 0 : statistics.BytesReceived - lastReceived;
                long up = lastSent < 0 ? 0 : statistics.BytesSent - lastSent;
                lastReceived = statistics.BytesReceived;
                lastSent = statistics.BytesSent;
                totalDown += down;
                totalUp += up;
                downLabel.Text = formatBytes(down * 1000 / refreshTimer.Interval) + "/s\n" + formatBytes(totalDown);
                upLabel.Text = formatBytes(up * 1000 / refreshTimer.Interval) + "/s\n" + formatBytes(totalUp);
                CommonFunctions.saveNetworkPerfData();
            }
            catch (Exception ex)
            {
                CommonFunctions.debugLog("Network: " + ex.Message);
            }
        }

        private static String formatBytes(double bytes)
        {
            String[] units = { "B", "KB", "MB", "GB", "TB" };
            int unit = 0;
            while (bytes >= 1024 && unit < units.Length - 1)
            {
                bytes /= 1024;
                unit++;
            }
            return bytes.ToString(unit == 0 ? "0" : "0.0") + " " + units[unit];
        }

        /// <summary>
        /// The CPU's name and current speed from WMI; the speed is also kept as a percentage of the
        /// highest speed for the chart's second line.
        /// </summary>
        private void readProcessor()
        {
            try
            {
                ManagementObjectSearcher query = new ManagementObjectSearcher("SELECT Name, CurrentClockSpeed, MaxClockSpeed FROM Win32_Processor");
                foreach (ManagementObject processor in query.Get())
                {
                    long currentMHz = Convert.ToInt64(processor["CurrentClockSpeed"]);
                    long maxMHz = Convert.ToInt64(processor["MaxClockSpeed"]);
                    cpuNameLabel.Text = processor["Name"].ToString().Trim();
                    speedLabel.Text = currentMHz + " MHz";
                    speedHistory[speedHistory.Length - 1] = maxMHz > 0 ? currentMHz * 100 / maxMHz : 0;
                    break;
                }
                query.Dispose();
            }
            catch (Exception ex)
            {
                CommonFunctions.debugLog("Win32_Processor: " + ex.Message);
            }
        }

        private void drawChart()
        {
            quickChart chart = new quickChart(chartBox.Width, chartBox.Height);
            chart.topdownSpace = 15;
            chart.leftrightSpace = 5;
            chart.ShowNoTexts = true;
            chart.SetLineColor = LineColor;
            chart.SetBackgroundColor = ChartBGColor;
            chart.SetBorderColor = ChartBorderColor;
            chart.SetCellColor = CellColor;
            chart.SetHeadercolor = HeaderColor;
            chart.SetQualityLevel = drawQuality;
            chart.SetDrawColors = drawColors;
            chart.ForceHighestValue = ChartAutoZoom ? -1 : 100;
            chart.Values = cpuHistory;
            if (DrawFrequency)
            {
                chart.ValuesB = speedHistory;
                chart.SetBLineColor = speedLineColor;
            }
            chart.Header = "CPU " + cpuHistory[cpuHistory.Length - 1] + "%";
            try
            {
                if (chartBackground == null)
                    chartBackground = chart.Draw(true);
                Image oldImage = chartBox.Image;
                chartBox.Image = chart.Draw(false, chartBackground);
                if (oldImage != null)
                    oldImage.Dispose();
            }
            catch (Exception ex)
            {
                // A chart that cannot be drawn (libgdiplus has no 16-bit bitmaps) is logged, and the
                // window goes on without it.
                CommonFunctions.debugLog("Chart: " + ex.Message);
            }
        }

        private void dragMouseDown(object sender, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Left)
                dragOffset = new Size(Cursor.Position.X - Left, Cursor.Position.Y - Top);
        }

        private void dragMouseMove(object sender, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Left && !lockPosition)
                Location = Cursor.Position - dragOffset;
        }

        /// <summary>
        /// On release the new place is stored and written, unless the position is locked.
        /// </summary>
        internal void dragMouseUp(object sender, MouseEventArgs e)
        {
            if (e.Button != MouseButtons.Left || lockPosition)
                return;
            posLeft = (Int16)Left;
            posTop = (Int16)Top;
            LeftPoint = Left;
            TopPoint = Top;
            CommonFunctions.saveSettings();
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            if (DrawBorder)
                using (Pen borderPen = new Pen(ColorTranslator.FromHtml(BorderColor)))
                    e.Graphics.DrawRectangle(borderPen, 0, 0, Width - 1, Height - 1);
        }
    }
}
