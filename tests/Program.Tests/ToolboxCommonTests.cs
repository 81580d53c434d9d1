/*
 * Tests shared tool services: the licence check when no licence file exists, a preference kept
 * across instances through its XML file, how parameters are filled into strings, and how pasted
 * text is cut to the room left in a field. TestPrefs is a minimal ToolPreferences whose ToolName
 * decides the name of the preferences file.
 */
using System;
using System.IO;
using System.Windows;
using ToolboxCommon;
using ToolboxCommon.License;
using Xunit;

namespace Program.Tests
{
    [ToolName("ToolboxCommonTests")]
    public class TestPrefs : ToolPreferences
    {
        /// <summary>
        /// Count defaults to 3 through its metadata, and that default is what a new instance reads
        /// when no file holds a value.
        /// </summary>
        public static readonly DependencyProperty CountProp = DependencyProperty.Register("Count", typeof(int), typeof(TestPrefs), new PropertyMetadata(3));

        public int Count
        {
            get => (int)GetValue(CountProp);
            set => SetValue(CountProp, value);
        }
    }

    public class ToolboxCommonTests
    {
        [Fact]
        public void WithoutALicenceFile_WorkCannotContinue()
        {
            // The test assumes no licence file is present on the machine that runs it.
            Assert.False(File.Exists(LicenseManager.LicenseFilePath));
            Assert.False(LicenseManager.License.IsValid());
            Assert.False(LicenseManager.canContinueWork());
            Assert.False(LicenseManager.canContinueWork(null));
        }

        [Fact]
        public void APreference_IsKeptBetweenRuns()
        {
            // Deleting the file first is what makes the default of 3 visible.
            File.Delete(Path.Combine(ToolPreferences.PreferencesFolder, "ToolboxCommonTests.xml"));
            Assert.Equal(3, new TestPrefs().Count);

            // WPF saves on every change (OnPropertyChanged); Mono's WindowsBase never raises it,
            // so the value is saved here the way a tool saves one explicitly.
            var prefs = new TestPrefs { Count = 42 };
            prefs.save(TestPrefs.CountProp);

            // A new instance reads the saved 42 back from the file.
            Assert.Equal(42, new TestPrefs().Count);
        }

        [Fact]
        public void ReplaceParams_FillsToolNameAndNumberedValues()
        {
            // %10 is replaced as one token, not as %1 followed by 0, so the tenth value, ten,
            // appears.
            string text = "%TOOLNAME% has %1 of %2 and %10".ReplaceParams("1", "2", "3", "4", "5", "6", "7", "8", "9", "ten");

            Assert.Equal(Utils.getCurrentToolName() + " has 1 of 2 and ten", text);
        }

        [Theory]
        [InlineData("abc", "12345", 6, "123")]
        [InlineData("abcdef", "12345", 6, "")]
        [InlineData("", null, 6, "")]
        public void PastedText_IsCutToTheRoomLeft(string current, string pasted, int max, string expected)
        {
            Assert.Equal(expected, Utils.pasteSubstringOfText(current, pasted, max));
        }
    }
}
