/*
 * Checks CommonFunctions.saveSettings and loadSettings against Form1's public static fields,
 * through reflection and through handwritten settings files.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Xunit;

namespace Win10_CPUMonitor.Tests
{
    public class SettingsTests
    {
        /// <summary>
        /// xUnit creates a new instance for each test, so every test starts with an empty settings
        /// file and default values.
        /// </summary>
        public SettingsTests()
        {
            TestProfile.Reset();
        }

        // Every saved field gets a value of its type; TopPoint, LeftPoint and the network totals
        // (Int32, Int64) are not settings.
        private static void setAll(FieldInfo[] fields, int n)
        {
            // n = 1 gives true, 600, 0.25 and "#000010"; n = 2 gives false, 1200, 0.5 and
            // "#000020", so the two sets differ in every field.
            foreach (FieldInfo field in fields)
                if (field.FieldType == typeof(Boolean))
                    field.SetValue(null, n == 1);
                else if (field.FieldType == typeof(Int16))
                    field.SetValue(null, (Int16)(600 * n));
                else if (field.FieldType == typeof(Double))
                    field.SetValue(null, .25 * n);
                else
                    field.SetValue(null, "#0000" + n + "0");
        }

        [Fact]
        public void SavedSettingsAreLoadedBack()
        {
            FieldInfo[] fields = typeof(Form1).GetFields(BindingFlags.Public | BindingFlags.Static)
                .Where(f => f.FieldType != typeof(Int32) && f.FieldType != typeof(Int64)).ToArray();
            setAll(fields, 1);
            CommonFunctions.saveSettings();
            // The fields are overwritten after saving, so the assertion passes only if loading
            // really restores them from the file.
            setAll(fields, 2);

            CommonFunctions.loadSettings();

            object[] loaded = fields.Select(f => f.GetValue(null)).ToArray();
            // The expected values are rebuilt the same way as the saved ones and then compared
            // field by field with what was loaded.
            setAll(fields, 1);
            Assert.Equal(fields.Select(f => f.GetValue(null)).ToArray(), loaded);
        }

        [Fact]
        public void LoadSettingsRules()
        {
            // 2600 falls back to the default 500, the key is matched regardless of case, and an
            // empty value gives CellColor its default.
            File.WriteAllText(TestProfile.SettingsFile, "refreshSpeed=2600\nLINECOLOR=#111111\nCellColor=\n");
            CommonFunctions.loadSettings();
            Assert.Equal(500, Form1.refreshSpeed);
            Assert.Equal("#111111", Form1.LineColor);
            Assert.Equal("#002F51", Form1.CellColor);

            // Neither a repeated key nor the values 499 and 2500 move refreshSpeed off 500.
            File.WriteAllText(TestProfile.SettingsFile, "refreshSpeed=499\nrefreshSpeed=2500");
            CommonFunctions.loadSettings();
            Assert.Equal(500, Form1.refreshSpeed);

            File.Delete(TestProfile.SettingsFile);
            Form1.LineColor = "#222222";
            // With no file, loading leaves the fields as they were instead of resetting them.
            CommonFunctions.loadSettings();
            Assert.Equal("#222222", Form1.LineColor);
        }
    }
}
