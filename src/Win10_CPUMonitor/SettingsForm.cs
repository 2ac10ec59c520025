/*
 * Builds a settings window whose controls start from Form1's static settings fields, one labelled
 * row per setting. The table has four columns, so two settings share each table row. The colour
 * fields are read and written through reflection, by the names in colorSettings. Edits stay in the
 * controls until Save, which copies them into the fields, writes them with
 * CommonFunctions.saveSettings and then calls mainForm.applySettings. Cancel only closes, so the
 * fields keep their old values.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Net.NetworkInformation;
using System.Windows.Forms;

namespace Win10_CPUMonitor
{
    /// <summary>
    /// The settings window, placed beside the main window. Save writes the fields, saves them and
    /// lets the main window apply them; Cancel closes it with nothing changed.
    /// </summary>
    public class SettingsForm : Form
    {
        // The colour settings, each edited with a button that shows it and opens a ColorDialog.
        internal static readonly String[] colorSettings = { "StatusColor", "CPUNameColor", "FrequencyColor", "speedLineColor",
            "SystemBGColor", "BorderColor", "HeaderColor", "LineColor", "ChartBGColor", "ChartBorderColor", "CellColor",
            "networkDownColor", "networkUpColor" };

        /// <summary>
        /// The window whose applySettings is run after Save, so the new values take effect at once.
        /// </summary>
        private Form1 mainForm;
        private TableLayoutPanel rows = new TableLayoutPanel();
        internal NumericUpDown refreshSpeedBox = new NumericUpDown();
        internal NumericUpDown opacityBox = new NumericUpDown();
        private NumericUpDown drawQualityBox = new NumericUpDown();
        private ComboBox drawColorsBox = new ComboBox();
        private ComboBox networkInterfaceBox = new ComboBox();
        private ComboBox diskIndexBox = new ComboBox();
        private CheckBox lockPositionBox = new CheckBox();
        private CheckBox alwaysOnTopBox = new CheckBox();
        private CheckBox singleInstanceBox = new CheckBox();
        private CheckBox drawFrequencyBox = new CheckBox();
        private CheckBox drawBorderBox = new CheckBox();
        private CheckBox chartAutoZoomBox = new CheckBox();
        private CheckBox showDQLBox = new CheckBox();
        /// <summary>
        /// Runs parallel to colorSettings: the button at index i shows and edits the field named
        /// colorSettings[i].
        /// </summary>
        internal Button[] colorButtons;
        internal Button saveButton = new Button();
        internal Button cancelButton = new Button();

        public SettingsForm(Form1 mainForm)
        {
            this.mainForm = mainForm;
            Text = "Settings";
            FormBorderStyle = FormBorderStyle.FixedToolWindow;
            StartPosition = FormStartPosition.Manual;
            AutoSize = true;
            AutoSizeMode = AutoSizeMode.GrowAndShrink;
            // Each addRow fills two cells (label and control), so four columns put two settings on
            // each table row.
            rows.ColumnCount = 4;
            rows.AutoSize = true;
            Controls.Add(rows);

            // The limits are set before Value because NumericUpDown throws
            // ArgumentOutOfRangeException for a Value outside Minimum..Maximum, so a stored
            // refreshSpeed must lie between 500 and 2500.
            refreshSpeedBox.Minimum = 500;
            refreshSpeedBox.Maximum = 2500;
            refreshSpeedBox.Increment = 100;
            refreshSpeedBox.Value = Form1.refreshSpeed;
            opacityBox.DecimalPlaces = 2;
            opacityBox.Minimum = 0.1M;
            opacityBox.Maximum = 1;
            opacityBox.Increment = 0.05M;
            // The double setting becomes a Decimal here and must lie in 0.1..1, as the default .85
            // does.
            opacityBox.Value = (Decimal)Form1.MainOpacity;
            drawQualityBox.Minimum = 1;
            drawQualityBox.Maximum = 4;
            drawQualityBox.Value = Form1.drawQuality;
            // The stored choice is selected, or the first entry when it is not in the list.
            addChoices(drawColorsBox, new String[] { "16bit", "24bit", "32bit" }, Form1.drawColors);
            // The leading "" entry means no named interface, for which applySettings watches the
            // first interface that is up and not a loopback.
            addChoices(networkInterfaceBox, new String[] { "" }.Concat(NetworkInterface.GetAllNetworkInterfaces().Select(adapter => adapter.Name)).ToArray(), Form1.networkInterface);
            // "_Total", or each disk that holds a drive or is the chosen one, shown as "0 C: D:".
            addChoices(diskIndexBox, new String[] { "_Total" }.Concat(Enumerable.Range(0, 8).Select(index => CommonFunctions.rescanMasterDrive(index.ToString()))
                .Where(disk => disk.Contains(" ") || disk == Form1.diskIndex)).ToArray(), Form1.diskIndex);
            // Each check box mirrors one Boolean field and is written back only on Save.
            lockPositionBox.Checked = Form1.lockPosition;
            alwaysOnTopBox.Checked = Form1.alwaysOnTop;
            singleInstanceBox.Checked = Form1.singleInstance;
            drawFrequencyBox.Checked = Form1.DrawFrequency;
            drawBorderBox.Checked = Form1.DrawBorder;
            chartAutoZoomBox.Checked = Form1.ChartAutoZoom;
            showDQLBox.Checked = Form1.showDQL;

            // The order of addRow calls is the order of the table cells.
            addRow("Refresh (ms)", refreshSpeedBox);
            addRow("Opacity", opacityBox);
            addRow("Draw quality", drawQualityBox);
            addRow("Draw colors", drawColorsBox);
            addRow("Network", networkInterfaceBox);
            addRow("Disk", diskIndexBox);
            addRow("Lock position", lockPositionBox);
            addRow("Always on top", alwaysOnTopBox);
            addRow("Single instance", singleInstanceBox);
            addRow("Draw frequency", drawFrequencyBox);
            addRow("Draw border", drawBorderBox);
            addRow("Chart auto zoom", chartAutoZoomBox);
            addRow("Disk queue length", showDQLBox);
            // One button per colour name, in the same order, so the two arrays share indexes.
            colorButtons = colorSettings.Select(setting => new Button()).ToArray();
            for (int i = 0; i < colorSettings.Length; i++)
            {
                // Each click handler captures this per-iteration local; capturing the for loop's i
                // would see its final value, because C# shares one i across all iterations.
                Button colorButton = colorButtons[i];
                // GetField returns null for a name that is not a public field, so every name in
                // colorSettings must match a public static String field of Form1 holding HTML
                // colour text.
                colorButton.BackColor = ColorTranslator.FromHtml((String)typeof(Form1).GetField(colorSettings[i]).GetValue(null));
                colorButton.Click += delegate
                {
                    using (ColorDialog dialog = new ColorDialog())
                    {
                        // The dialog opens at the button's colour; a cancelled dialog leaves the
                        // button unchanged.
                        dialog.Color = colorButton.BackColor;
                        if (dialog.ShowDialog(this) == DialogResult.OK)
                            colorButton.BackColor = dialog.Color;
                    }
                };
                // The row's label is the field name itself.
                addRow(colorSettings[i], colorButton);
            }

            saveButton.Text = "Save";
            saveButton.Click += saveButton_Click;
            cancelButton.Text = "Cancel";
            // Nothing is written here, so the static fields keep their values.
            cancelButton.Click += delegate { Close(); };
            // Save and Cancel are added after all setting rows and take the next two cells.
            rows.Controls.Add(saveButton);
            rows.Controls.Add(cancelButton);
            // Placed beside the main window once it loads.
            Load += delegate { CommonFunctions.setChildPos(this); };
        }

        private void addRow(String text, Control control)
        {
            rows.Controls.Add(new Label { Text = text, AutoSize = true, Anchor = AnchorStyles.Left });
            rows.Controls.Add(control);
        }

        /// <summary>
        /// The list is DropDownList, so only listed choices can be picked. A choice matches when
        /// its whole text or its first word equals current: a stored disk "0" selects "0 C: D:".
        /// When nothing matches, FindIndex gives -1 and Math.Max turns it into 0, the first choice.
        /// </summary>
        private static void addChoices(ComboBox box, String[] choices, String current)
        {
            box.DropDownStyle = ComboBoxStyle.DropDownList;
            box.Items.AddRange(choices);
            box.SelectedIndex = Math.Max(0, Array.FindIndex(choices, choice => choice == current || choice.Split(' ')[0] == current));
        }

        /// <summary>
        /// Every field is written before saveSettings and applySettings, since both read the static
        /// fields. The colour loop keeps only R, G and B, so any alpha is dropped.
        /// </summary>
        private void saveButton_Click(object sender, EventArgs e)
        {
            // The cast fits Int16 because the box stops at 2500.
            Form1.refreshSpeed = (Int16)refreshSpeedBox.Value;
            Form1.MainOpacity = (Double)opacityBox.Value;
            Form1.drawQuality = (Int16)drawQualityBox.Value;
            // SelectedItem is never null, because addChoices always sets a SelectedIndex in a
            // DropDownList.
            Form1.drawColors = (String)drawColorsBox.SelectedItem;
            Form1.networkInterface = (String)networkInterfaceBox.SelectedItem;
            // A disk is kept by its index, the first word of its text.
            Form1.diskIndex = ((String)diskIndexBox.SelectedItem).Split(' ')[0];
            Form1.lockPosition = lockPositionBox.Checked;
            Form1.alwaysOnTop = alwaysOnTopBox.Checked;
            Form1.singleInstance = singleInstanceBox.Checked;
            Form1.DrawFrequency = drawFrequencyBox.Checked;
            Form1.DrawBorder = drawBorderBox.Checked;
            Form1.ChartAutoZoom = chartAutoZoomBox.Checked;
            Form1.showDQL = showDQLBox.Checked;
            // Kept as HTML text such as "#FF0000".
            for (int i = 0; i < colorSettings.Length; i++)
                typeof(Form1).GetField(colorSettings[i]).SetValue(null, String.Format("#{0:X2}{1:X2}{2:X2}", colorButtons[i].BackColor.R, colorButtons[i].BackColor.G, colorButtons[i].BackColor.B));

            // applySettings also clears the chart background and the disk counter, so a new disk
            // or counter type is used from the next tick.
            CommonFunctions.saveSettings();
            mainForm.applySettings();
            Close();
        }
    }
}
