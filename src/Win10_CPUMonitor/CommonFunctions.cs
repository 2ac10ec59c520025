/*
 * Static helpers for the monitor window. They load and save its settings, track daily network
 * traffic totals, place child forms and draw small arrow images. Settings live in a plain
 * "name=value" text file. loadSettings copies each value into Form1's static fields, and
 * saveSettings writes those fields back under the same names, so the two must be kept in step.
 * Traffic totals live in a second file with one "yyyy-MM-dd=down;up" line per day.
 * getNetworkPerfData reads today's line, and saveNetworkPerfData updates or appends it and keeps
 * the file to at most 90 days.
 */
using System;
using System.IO;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using System.Drawing;
using System.Management;
using System.Net.NetworkInformation;
using System.Threading;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Management.Instrumentation;

namespace Win10_CPUMonitor
{
    /// <summary>
    /// Holds no instance state; every member is static and works through the two file paths below
    /// and Form1's static fields.
    /// </summary>
    class CommonFunctions
    {
        /// <summary>
        /// Path is built under the user's Documents folder by expanding %userprofile%; the file is
        /// created empty on first read if it does not exist.
        /// </summary>
        static string settingsFile = Path.Combine(System.Environment.ExpandEnvironmentVariables("%userprofile%"),"Documents") + @"\WSMsettings.cfg";
        /// <summary>
        /// Public so other code can reach the traffic history file; each line is
        /// "yyyy-MM-dd=down;up" with today's date formatted the same way when read and written.
        /// </summary>
        public static string historyFile = Path.Combine(System.Environment.ExpandEnvironmentVariables("%userprofile%"), "Documents") + @"\WSMPerfdata.cfg";

        /// <summary>
        /// Returns the text after "ParamName=" on the first line whose start matches
        /// case-insensitively. For example, the line "refreshSpeed= 1000" gives "1000". A missing
        /// file is created empty and yields Default, and so does a missing key or an empty value.
        /// </summary>
        public static string getSettingsValue(string ParamName,string Default="")
        {
            if (!File.Exists(settingsFile))
            {
                File.AppendAllText(settingsFile,"");
                return Default;
            }
            using (StreamReader reader = new StreamReader(settingsFile))
            {
                String line = "";
                String returnedVal = "";
                while ((line = reader.ReadLine()) != null)
                    if (line.StartsWith(ParamName + "=", true, System.Globalization.CultureInfo.InvariantCulture))
                    {
                        // The prefix is removed with a case-insensitive Regex.Replace so
                        // "RefreshSpeed=" and "refreshSpeed=" both strip; Trim drops the
                        // surrounding whitespace.
                        returnedVal = Regex.Replace(line, ParamName + "=", "", RegexOptions.IgnoreCase).Trim();
                        break;
                    }
                reader.Close();

                // An empty stored value cannot be told apart from a missing key, so both fall back
                // to Default.
                if (returnedVal == "")
                    return Default;

                return returnedVal;
            }
        }

        /// <summary>
        /// Appends a timestamped line to debug.log, resolved against the process's current working
        /// directory rather than the settings folder.
        /// </summary>
        public static void debugLog(String msg)
        {
            File.AppendAllText(@"debug.log","[" + DateTime.Now.ToString("yyyy.MM.dd HH:mm:ss") + "] " + msg + Environment.NewLine);
        }

        /// <summary>
        /// Does nothing when the settings file is absent, so Form1's fields keep whatever values
        /// they already hold. Numeric settings go through Convert, which throws FormatException on
        /// non-numeric text.
        /// </summary>
        public static void loadSettings()
        {
            if (File.Exists(settingsFile))
            {
                // Booleans are reset to false first and become true only when the stored text is
                // exactly "True", which is how bool.ToString in saveSettings writes them.
                Form1.lockPosition = false;
                if (getSettingsValue("lockPosition", "False") == "True")
                    Form1.lockPosition = true;

                Form1.refreshSpeed = Convert.ToInt16(getSettingsValue("refreshSpeed","500"));
                // Values outside 500 to 2500 are replaced rather than clamped, so a stored 3000
                // becomes 500, not 2500.
                if (Form1.refreshSpeed < 500 || Form1.refreshSpeed > 2500)
                    Form1.refreshSpeed = 500;

                Form1.singleInstance = false;
                if (getSettingsValue("singleInstance", "False") == "True")
                    Form1.singleInstance = true;

                Form1.StatusColor = getSettingsValue("StatusColor", "#FFFFFF");
                Form1.FrequencyColor = getSettingsValue("FrequencyColor", "#008BEF");
                Form1.speedLineColor = getSettingsValue("speedLineColor", "#00538E");
                Form1.DrawFrequency = false;
                if (getSettingsValue("DrawFrequency", "False") == "True")
                    Form1.DrawFrequency = true;
                Form1.CPUNameColor = getSettingsValue("CPUNameColor", "#FF0000");
                Form1.SystemBGColor = getSettingsValue("SystemBGColor", "#000000");
                Form1.MainOpacity = Convert.ToDouble(getSettingsValue("WindowOpacity", ".85"));
                Form1.BorderColor = getSettingsValue("BorderColor", "#EFEFEF");
                Form1.DrawBorder = false;
                if (getSettingsValue("DrawBorder", "False") == "True") Form1.DrawBorder = true;
                Form1.HeaderColor = getSettingsValue("HeaderColor", "#00FF00");
                Form1.LineColor = getSettingsValue("LineColor", "#0074FF");
                Form1.ChartBGColor = getSettingsValue("ChartBGColor", "#000000");
                Form1.ChartBorderColor = getSettingsValue("ChartBorderColor", "#686768");
                Form1.CellColor = getSettingsValue("CellColor", "#002F51");
                Form1.ChartAutoZoom = true;
                // Unlike the other flags, this one defaults to true and turns false only when the
                // stored text is exactly "False"; a missing key also gives false because Default
                // is "False".
                if (getSettingsValue("ChartAutoZoom", "False") == "False") Form1.ChartAutoZoom = false;
                // A value of -1 comes back when no position has been saved.
                Form1.posTop = Convert.ToInt16(getSettingsValue("PosY", "-1"));
                Form1.posLeft = Convert.ToInt16(getSettingsValue("PosX", "-1"));
                Form1.networkInterface = getSettingsValue("NetworkInterface", "");
                Form1.networkDownColor = getSettingsValue("networkDownColor", "#0094FF");
                Form1.networkUpColor = getSettingsValue("networkUpColor", "#FF6A00");

                Form1.singleInstance = false;
                if (getSettingsValue("singleInstance", "False") == "True")
                    Form1.singleInstance = true;

                Form1.checkUpdate = false;
                if (getSettingsValue("checkUpdate", "False") == "True")
                    Form1.checkUpdate = true;

                Form1.alwaysOnTop = false;
                if (getSettingsValue("alwaysOnTop", "False") == "True")
                    Form1.alwaysOnTop = true;

                Form1.diskIndex = getSettingsValue("diskIndex", "_Total");

                Form1.showDQL = false;
                if (getSettingsValue("showDQL", "False") == "True")
                    Form1.showDQL = true;

                Form1.drawQuality = Convert.ToInt16(getSettingsValue("drawQuality", "4"));

                Form1.drawColors = getSettingsValue("drawColors", "16bit");
            }

        }

        /// <summary>
        /// Rewrites the whole settings file from Form1's static fields; the StreamWriter
        /// constructor truncates any previous content. Each key name here must match the one
        /// loadSettings reads, or that setting falls back to its default on the next load.
        /// </summary>
        public static void saveSettings()
        {
            using (StreamWriter writer = new StreamWriter(settingsFile))
            {
                writer.WriteLine("lockPosition=" + Form1.lockPosition);
                writer.WriteLine("refreshSpeed=" + Form1.refreshSpeed);
                writer.WriteLine("singleInstance=" + Form1.singleInstance);
                writer.WriteLine("checkUpdate=" + Form1.checkUpdate);
                writer.WriteLine("alwaysOnTop=" + Form1.alwaysOnTop);
                writer.WriteLine("StatusColor=" + Form1.StatusColor);
                writer.WriteLine("FrequencyColor=" + Form1.FrequencyColor);
                writer.WriteLine("DrawFrequency=" + Form1.DrawFrequency);
                writer.WriteLine("speedLineColor=" + Form1.speedLineColor);
                writer.WriteLine("CPUNameColor=" + Form1.CPUNameColor);
                writer.WriteLine("SystemBGColor=" + Form1.SystemBGColor);
                writer.WriteLine("WindowOpacity=" + Form1.MainOpacity);
                writer.WriteLine("BorderColor=" + Form1.BorderColor);
                writer.WriteLine("DrawBorder=" + Form1.DrawBorder);
                writer.WriteLine("HeaderColor=" + Form1.HeaderColor);
                writer.WriteLine("LineColor=" + Form1.LineColor);
                writer.WriteLine("ChartBGColor=" + Form1.ChartBGColor);
                writer.WriteLine("ChartBorderColor=" + Form1.ChartBorderColor);
                writer.WriteLine("CellColor=" + Form1.CellColor);
                writer.WriteLine("BorderColor=" + Form1.BorderColor);
                writer.WriteLine("ChartAutoZoom=" + Form1.ChartAutoZoom);
                writer.WriteLine("PosY=" + Form1.posTop);
                writer.WriteLine("PosX=" + Form1.posLeft);
                writer.WriteLine("NetworkInterface=" + Form1.networkInterface);
                writer.WriteLine("networkDownColor=" + Form1.networkDownColor);
                writer.WriteLine("networkUpColor=" + Form1.networkUpColor);
                writer.WriteLine("diskIndex=" + Form1.diskIndex);
                writer.WriteLine("showDQL=" + Form1.showDQL);
                writer.WriteLine("drawQuality=" + Form1.drawQuality);
                writer.WriteLine("drawColors=" + Form1.drawColors);
                writer.Close();
            }
        }

        /// <summary>
        /// Puts a child form with its top edge at Form1.TopPoint and its right edge at
        /// Form1.LeftPoint, then pulls it back inside the screen.
        /// </summary>
        public static void setChildPos(Form thisObject)
        {
            thisObject.Top = Form1.TopPoint;
            thisObject.Left = Form1.LeftPoint - thisObject.Width;

            Screen rightScreen;
            try
            {
                // The screen of the active form is used; if that lookup throws, the primary screen
                // is used instead.
                rightScreen = Screen.FromControl(Form.ActiveForm);
            }
            catch
            {
                rightScreen = Screen.PrimaryScreen;
            }

            // The bottom edge is clamped against the working area's bottom so the child does not
            // extend below the taskbar region.
            if (thisObject.Top + thisObject.Height > rightScreen.WorkingArea.Bottom)
                thisObject.Top = rightScreen.WorkingArea.Bottom - thisObject.Height;
            // When there is no room on the left, the child moves to the right side instead. For
            // example, LeftPoint 100 and Width 300 give Left -200, which is replaced by 275.
            if (thisObject.Left < 0)
                thisObject.Left = Form1.LeftPoint + 175;
        }

        /// <summary>
        /// Builds a string of the disk index followed by every drive letter whose partition sits on
        /// that physical disk. For example, diskIndex "0" with C: and D: on disk 0 returns "0 C:
        /// D:", and with no matching drive it returns just "0".
        /// </summary>
        public static String rescanMasterDrive(string diskIndex = "0")
        {
            DriveInfo[] drives = DriveInfo.GetDrives();
            String driveName = "";
            String returnedString = diskIndex + " ";
            foreach (DriveInfo drive in drives)
            {
                // DriveInfo names look like "C:\"; trimming the backslash gives "C:", the form
                // Win32_LogicalDisk.DeviceID uses in the WMI query.
                driveName = drive.Name.Trim(new Char[] { '\\' });
                // The doubled braces in the format string turn into literal braces around the WMI
                // object path; an ASSOCIATORS OF query returns the Win32_DiskPartition objects
                // linked to that logical disk.
                ManagementObjectSearcher query = new ManagementObjectSearcher(
                    String.Format("ASSOCIATORS OF {{Win32_LogicalDisk.DeviceID='{0}'}} WHERE ResultClass=Win32_DiskPartition", driveName));
                foreach (ManagementObject mgtObject in query.Get())
                {
                    // DiskIndex is compared as trimmed text, so the caller must pass the index as
                    // plain digits.
                    if (mgtObject["DiskIndex"].ToString().Trim() == diskIndex)
                        returnedString += driveName + " ";
                }
                query.Dispose();
            }

            return returnedString.Trim();
        }

        /// <summary>
        /// Returns a new 10x10 transparent bitmap with a 4-pixel vertical line down its middle. The
        /// arrowhead is at the bottom when upToDown is true and at the top otherwise. color is
        /// parsed by ColorTranslator.FromHtml, for example "#0094FF", and the caller owns the
        /// returned image.
        /// </summary>
        public static Image drawArrow(Boolean upToDown, String color)
        {
            Image returnedImage = new Bitmap(10, 10, PixelFormat.Format32bppArgb);
            Pen thisPen = new Pen(ColorTranslator.FromHtml(color), 4);
            if (upToDown)
            {
                thisPen.StartCap = LineCap.NoAnchor;
                thisPen.EndCap = LineCap.ArrowAnchor;
            }
            else
            {
                thisPen.StartCap = LineCap.ArrowAnchor;
                thisPen.EndCap = LineCap.NoAnchor;
            }
            Graphics graphicObj = Graphics.FromImage(returnedImage);
            // The line runs the full height at x = 4.5, so the 4-pixel pen covers roughly columns
            // 3 to 6 of the 10-pixel width.
            graphicObj.DrawLine(thisPen, 4.5F, 0.0F, 4.5F, 10.0F);
            thisPen.Dispose();
            graphicObj.Dispose();
            return returnedImage;
        }

        /// <summary>
        /// Returns today's totals as {down, up}. A missing history file is created with a
        /// "today=0;0" line and zeros are returned.
        /// </summary>
        public static long[] getNetworkPerfData()
        {
            String todayDate = DateTime.Now.ToString("yyyy-MM-dd");

            if (!File.Exists(historyFile))
            {
                File.AppendAllText(historyFile, todayDate + "=0;0" + Environment.NewLine);
                return new long[2] { 0,0};
            }
            else
            {
                String todayDataLine = "";
                using (StreamReader reader = new StreamReader(historyFile))
                {
                    String line = "";
                    while ((line = reader.ReadLine()) != null)
                        if (line.StartsWith(todayDate + "=", true, System.Globalization.CultureInfo.InvariantCulture))
                        {
                            todayDataLine = Regex.Replace(line, todayDate + "=", "", RegexOptions.IgnoreCase).Trim();
                            break;
                        }
                    reader.Close();
                    reader.Dispose();
                }

                // If no line for today was found, todayDataLine is empty and the conversion
                // throws, so the catch returns zeros. A line with a missing or non-numeric part
                // also ends up in the catch.
                try
                {
                    return new long[2] {Convert.ToInt64(todayDataLine.Split(';')[0]), Convert.ToInt64(todayDataLine.Split(';')[1])};
                }
                catch
                {
                    return new long[2] { 0,0 };
                }
            }
        }

        /// <summary>
        /// Writes Form1.totalDown and Form1.totalUp into today's line of the history file. It
        /// rewrites that line if it exists, or appends one if not. File access failures get one
        /// retry after 500 ms and are then dropped without error.
        /// </summary>
        public static void saveNetworkPerfData()
        {
            String todayDate = DateTime.Now.ToString("yyyy-MM-dd");

            if (!File.Exists(historyFile))
            {
                try
                {
                    File.AppendAllText(historyFile, todayDate + "=" + Form1.totalDown + ";" + Form1.totalUp + Environment.NewLine);
                }
                catch {
                    Thread.Sleep(500);
                    try
                    {
                        File.AppendAllText(historyFile, todayDate + "=" + Form1.totalDown + ";" + Form1.totalUp + Environment.NewLine);
                    }
                    catch {  }
                    
                }
            }
            else
            {
                Boolean found = false;
                String line = "";
                Int32 lineCounter = 0;

                FileStream histFileStream = null;

                try
                {
                    // FileShare.ReadWrite lets the scan open the file while another handle may
                    // have it open.
                    histFileStream = new FileStream(historyFile, FileMode.Open, FileAccess.ReadWrite, FileShare.ReadWrite);
                }
                catch
                {
                    Thread.Sleep(500);

                    try
                    {
                        histFileStream = new FileStream(historyFile, FileMode.Open, FileAccess.ReadWrite, FileShare.ReadWrite);
                    }
                    catch
                    {
                        return;
                    }
                }

                int retryCounter = 0;
                int maxRetry = 5;

                // While scanning, lineCounter counts the lines before today's entry. When found,
                // it is that entry's zero-based index; otherwise it equals the file's total line
                // count.
                using (StreamReader reader = new StreamReader(histFileStream))
                {
                    try
                    {
                        while ((line = reader.ReadLine()) != null)
                        {
                            if (line.StartsWith(todayDate + "=", true, System.Globalization.CultureInfo.InvariantCulture))
                            {
                                found = true;
                                break;
                            }
                            else
                                lineCounter++;
                        }
                    }
                    catch {
                        // A read error sleeps briefly and counts a retry; the scan then ends with
                        // whatever was found so far.
                        Thread.Sleep(10);
                        retryCounter++;
                        if (retryCounter > maxRetry)
                        {
                            try
                            {
                                histFileStream.Close();
                                histFileStream.Dispose();
                            }
                            catch { }
                            return;
                        }
                    }
                }

                // The stream is closed before the rewrite because File.ReadAllLines and
                // WriteAllLines open the file again on their own. Disposing the reader has already
                // closed it, so any error here is ignored.
                try
                {
                    histFileStream.Close();
                    histFileStream.Dispose();
                }
                catch { }

                if (!found)
                {
                    // Once 90 or more older lines exist, only the last 89 are kept so that
                    // appending today's line leaves 90. For example, 95 lines copy indexes 6 to 94
                    // down to 0 to 88, the array is cut to 89, and the file is rewritten.
                    if (lineCounter > 89)
                    {
                        string[] leftLines = System.IO.File.ReadAllLines(historyFile);
                        System.Array.Copy(leftLines, leftLines.Length - 89, leftLines, 0, 89);
                        System.Array.Resize(ref leftLines, 89);
                        System.IO.File.WriteAllLines(historyFile, leftLines);
                    }

                    try
                    {
                        File.AppendAllText(historyFile, todayDate + "=" + Form1.totalDown + ";" + Form1.totalUp + Environment.NewLine);
                    }
                    catch
                    {
                        Thread.Sleep(500);
                        try
                        {
                            File.AppendAllText(historyFile, todayDate + "=" + Form1.totalDown + ";" + Form1.totalUp + Environment.NewLine);
                        }
                        catch
                        {
                            return;
                        }
                    }
                }
                else
                {
                    try
                    {
                        string[] leftLines = System.IO.File.ReadAllLines(historyFile);
                        // Replaces today's line in place at the index found by the scan, keeping
                        // every other line and its order.
                        leftLines[lineCounter] = todayDate + "=" + Form1.totalDown + ";" + Form1.totalUp;
                        System.IO.File.WriteAllLines(historyFile, leftLines);
                    }
                    catch
                    {
                        Thread.Sleep(500);
                        try
                        {
                            string[] leftLines = System.IO.File.ReadAllLines(historyFile);
                            leftLines[lineCounter] = todayDate + "=" + Form1.totalDown + ";" + Form1.totalUp;
                            System.IO.File.WriteAllLines(historyFile, leftLines);
                        }
                        catch
                        {
                            return;
                        }
                    }
                }

            }
        }

    }
}
