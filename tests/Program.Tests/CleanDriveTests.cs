/*
 * Exercises the drive cleaner's categories without its window. A subclass of the system-logs
 * cleaner is aimed at a temporary tree, and its calculate and clean runs are awaited through an
 * event. The stored category choice is written and then read back through a new preferences
 * object. Every CleanItemsType value is checked through reflection for its text, tooltip resource
 * and cleaner type. Each test removes what it creates in a finally block.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using CleanDriveCommon;
using ToolboxCommon;
using Xunit;

namespace Program.Tests
{
    public class CleanDriveTests
    {
        /// <summary>
        /// The tool's system-logs cleaner, pointed at a folder the test lays out and without its
        /// pacing delay. The cleaners raise their events on the UI thread through WPF's Application,
        /// which Mono lacks: here the worker signals the test instead.
        /// </summary>
        class LogsCleaner : CleanerBase.SystemLogsCleaner
        {
            /// <summary>
            /// The only folder the cleaner scans, set once by the constructor.
            /// </summary>
            readonly string _root;
            /// <summary>
            /// Auto-reset, so each WaitOne consumes exactly one signal: the test can wait for
            /// calculate, then clean, then calculate again on the same event without a stale signal
            /// letting a later wait pass early.
            /// </summary>
            public readonly AutoResetEvent Done = new AutoResetEvent(false);

            public LogsCleaner(string root) { _root = root; }

            public override string[] getFoldersList() => new[] { _root };
            protected override TimeSpan generateDelay() => TimeSpan.Zero;
            protected override void onCalculationStarted() { }
            protected override void onCalculationProgress() { }
            /// <summary>
            /// finishWork runs before Done.Set, so whatever it does is finished by the time the
            /// test's wait returns and reads the sizes.
            /// </summary>
            protected override void onCalculationFinished() { finishWork(); Done.Set(); }
            protected override void onCleanProgress() { }
            /// <summary>
            /// CleaningInProgress is cleared before the signal, so it is already false when the
            /// test calls calculate a second time.
            /// </summary>
            protected override void onCleanFinished() { finishWork(); CleaningInProgress = false; Done.Set(); }
        }

        /// <summary>
        /// Writes a zero-filled file of the given length at root/relative, creates any missing
        /// parent folders, and returns the full path.
        /// </summary>
        static string file(string root, string relative, int bytes)
        {
            string path = Path.Combine(root, relative);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllBytes(path, new byte[bytes]);
            return path;
        }

        [Fact]
        public void AFolderCategory_IsMeasuredCleanedAndRescannedToWhatRemains()
        {
            // A fresh GUID-named folder under the temp path, so runs never see each other's files.
            string root = Path.Combine(Path.GetTempPath(), "cleandrive-" + Guid.NewGuid().ToString("N"));
            string top = file(root, "c.txt", 20);
            string skipped = file(root, "Parallels-1.log.0", 7);             // skipped by name, never counted
            string vetoed = file(root, Path.Combine("keep", "parallels.log"), 40); // never deleted
            string keptSibling = file(root, Path.Combine("keep", "a.log"), 100);
            string deep = file(root, Path.Combine("other", "deep", "b.log"), 60);
            var cleaner = new LogsCleaner(root);
            try
            {
                cleaner.calculate();
                Assert.True(cleaner.Done.WaitOne(10000));
                // The five files add up to 20+7+40+100+60 = 227 bytes. The expected 220 bytes and
                // four files leave out only the 7-byte file, and the per-disk totals must sum to
                // the same 220.
                Assert.Equal(220, cleaner.Size);
                Assert.Equal(220, cleaner.StoredDisks.Values.Sum());
                Assert.Equal(4, cleaner.Files.Count);
                Assert.True(cleaner.ContainsFiles);

                cleaner.clean();
                Assert.True(cleaner.Done.WaitOne(10000));
                // 180 = 20 + 100 + 60, the three deleted files; the 40 bytes of keep/parallels.log
                // are what remains.
                Assert.Equal(180, cleaner.CleanedSize);
                Assert.Equal(40, cleaner.RemainedSize);
                Assert.False(File.Exists(top) || File.Exists(keptSibling) || File.Exists(deep));
                Assert.True(File.Exists(vetoed) && File.Exists(skipped));
                // A top folder holding a file that stays is kept; the others go whole.
                Assert.False(Directory.Exists(Path.Combine(root, "other")));

                // A second scan of the same root must find only the file that stayed: Size is 40
                // and CleanedSize is back to 0.
                cleaner.calculate();
                Assert.True(cleaner.Done.WaitOne(10000));
                Assert.Equal(40, cleaner.Size);
                Assert.Equal(0, cleaner.CleanedSize);
                Assert.Equal(40, cleaner.RemainedSize);
            }
            finally
            {
                Directory.Delete(root, true);
            }
        }

        [Fact]
        public void TheChosenCategories_AreKeptBetweenRuns()
        {
            // The file the preferences class persists to. It is removed before and after the test,
            // so the defaults come from an empty store and no choice carries over into other runs.
            string stored = Path.Combine(ToolPreferences.PreferencesFolder, "CleanDrive.xml");
            if (File.Exists(stored))
                File.Delete(stored);
            try
            {
                var prefs = new CleanDrive.CleanDrivePreferences();
                var defaults = prefs.Items;   // nothing stored yet
                Assert.Contains(CleanItemsType.RecycleBin, defaults);
                prefs.addItem(CleanItemsType.DownloadsFolder);
                prefs.removeItem(CleanItemsType.RecycleBin);
                prefs.saveItems();
                // WPF writes a changed preference at once; Mono's WindowsBase does not tell, so it is written here.
                prefs.save(CleanDrive.CleanDrivePreferences.CheckedItemsProp);

                var next = new CleanDrive.CleanDrivePreferences();
                // The reread list must be the defaults without RecycleBin, in their original
                // order, with DownloadsFolder appended last. For example, defaults "A RecycleBin
                // B" read back as "A B DownloadsFolder".
                Assert.Equal(string.Join(" ", defaults.Where(x => x != CleanItemsType.RecycleBin)) + " DownloadsFolder", string.Join(" ", next.Items));
            }
            finally
            {
                if (File.Exists(stored))
                    File.Delete(stored);
            }
        }

        [Fact]
        public void EveryCategory_HasItsTextItsOwnCleanerAndTheAttributesTheListReads()
        {
            // Maps each enum value to its display text, read from the enum's own assembly.
            var texts = Utils.getEnumStringsFromAssembly<CleanItemsType>(typeof(CleanItemsType).Assembly);
            var values = (CleanItemsType[])Enum.GetValues(typeof(CleanItemsType));

            Assert.Equal("Recycle Bin", texts[CleanItemsType.RecycleBin]);
            Assert.Equal("iTunes temp files", texts[CleanItemsType.iTunesTempFiles]);
            for (int i = 0; i < values.Length; i++)
            {
                CleanItemsType value = values[i];
                FieldInfo field = typeof(CleanItemsType).GetField(value.ToString());
                // The tool finds a category's row at its value's position.
                Assert.Equal(i, (int)value);
                // Each text must be a real display string, not a fallback to the value's own name.
                Assert.NotEqual(value.ToString(), texts[value]);
                Assert.NotNull(field.GetCustomAttribute<CheckVisibilityAttribute>());
                string tip = field.GetCustomAttribute<ItemTooltipAttribute>().Tooltip;
                // The tooltip attribute holds a resource key that must resolve to a non-empty
                // string; the key is passed as the failure message.
                Assert.False(string.IsNullOrEmpty(CleanDriveCommon.Properties.Strings.ResourceManager.GetString(tip)), tip);

                Type cleanerType = field.GetCustomAttribute<CleanerTypeAttribute>().Value;
                // Every cleaner type needs a parameterless constructor, because instances are made
                // through Activator.CreateInstance.
                Assert.NotNull(cleanerType.GetConstructor(Type.EmptyTypes));
                if (value != CleanItemsType.RecycleBin)   // its constructor is the Shell's: only the folder cleaners are made here
                    Assert.Equal(value, ((CleanerBase)Activator.CreateInstance(cleanerType)).ItemType);
            }
        }
    }
}
