/*
 * Drives NetworkUsage's Observer with made-up adapter counters and timestamps, then checks what
 * HistoryManager keeps in its month files and exports. Each test points XDG_DATA_HOME at a fresh
 * temp folder; its finally block restores the old value and deletes the folder, so the data folder
 * resolves there only while the test runs. Observer.update turns counter differences into speeds
 * and day totals, save writes them, and a second Observer reads the day back from the file. The
 * theory checks amountToString, which the CSV export also uses for its amounts.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using NetworkUsage;
using Xunit;

namespace Program.Tests
{
    // The month files are redirected through the process's environment: no other test runs meanwhile.
    [Collection(nameof(NetworkUsageTests))]
    public class NetworkUsageTests
    {
        /// <summary>
        /// Every channel is an active Ethernet one; only the id, the name and the two cumulative
        /// counters differ between calls.
        /// </summary>
        static NetworkChannelInfo counters(string id, string name, ulong sent, ulong received)
            => new NetworkChannelInfo { Id = id, Name = name, Sent = sent, Received = received, Type = NetworkChannelType.Ethernet, IsActive = true };

        /// <summary>
        /// All readings share one month and year, so a single month file holds both days.
        /// </summary>
        static DateTime at(int day, int hour, int minute, int second)
            => new DateTime(2026, 3, day, hour, minute, second, DateTimeKind.Local);

        [Fact]
        public void TheDaysTraffic_IsKeptInTheMonthFile_GoesOnAfterARestart_AndIsExportedPerDay()
        {
            // Mono takes LocalApplicationData from XDG_DATA_HOME: the month files go under a temp folder.
            string root = Path.Combine(Path.GetTempPath(), "networkusage-" + Guid.NewGuid().ToString("N"));
            string saved = Environment.GetEnvironmentVariable("XDG_DATA_HOME");
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", root);
            try
            {
                // This check shows that the redirect took effect before any file is written.
                Assert.StartsWith(root, HistoryManager.DataFolderPath);
                var observer = new Observer();
                Measurement speed = null;
                observer.MeasurementChanged += m => speed = m;

                observer.update(new[] { counters("{ETH}", "Ethernet", 1000, 5000), counters("{WIFI}", "Wi-Fi", 200, 300) }, at(14, 10, 0, 0));
                observer.update(new[] { counters("{ETH}", "Ethernet", 2500, 7500), counters("{WIFI}", "Wi-Fi", 300, 700) }, at(14, 10, 0, 2));
                Assert.Equal(800ul, speed.Upload);      // (1500 + 100) bytes in 2 s
                Assert.Equal(1450ul, speed.Download);   // (2500 + 400) bytes in 2 s
                observer.save();

                // Asked for any time on the 14th, the saved day comes back with one entry per
                // adapter id, holding that adapter's traffic for the day.
                var day = HistoryManager.getWorkingEntryForDay(at(14, 12, 0, 0));
                var eth = day.Entries.Single(x => x.ID == "{ETH}");
                var wifi = day.Entries.Single(x => x.ID == "{WIFI}");
                // These are the counter differences: Ethernet 2500 − 1000 and 7500 − 5000, Wi-Fi
                // 300 − 200 and 700 − 300.
                Assert.Equal(new[] { 1500ul, 2500ul, 100ul, 400ul }, new[] { eth.Sent, eth.Received, wifi.Sent, wifi.Received });

                // A restart the same day (the adapter's counters began again) goes on from the file.
                var restarted = new Observer();
                restarted.update(new[] { counters("{ETH}", "Ethernet", 10, 20) }, at(14, 23, 59, 58));
                restarted.update(new[] { counters("{ETH}", "Ethernet", 110, 20) }, at(14, 23, 59, 59));
                // This is 1500 from the file plus the 100 between the two new readings. The first
                // reading of 10 and 20 adds nothing by itself.
                Assert.Equal(1600ul, restarted.Networks.Single().Sent);
                // Midnight writes the day and starts the next one from nothing.
                restarted.update(new[] { counters("{ETH}", "Ethernet", 140, 70) }, at(15, 0, 0, 1));
                // Only the rise from 110 to 140 after midnight counts. The 50 received, from 20 to
                // 70, shows up in the export.
                Assert.Equal(30ul, restarted.Networks.Single().Sent);
                restarted.save();
                // The 14th occurs once among the month's entries, so writing it again after the
                // restart did not add a second record.
                Assert.Single(HistoryManager.getEntriesForMonth(at(14, 0, 0, 0)), x => x.Timestamp.Date == at(14, 0, 0, 0).Date);

                string csv = Path.Combine(root, "export.csv");
                HistoryManager.exportData(csv);
                var inv = CultureInfo.InvariantCulture;
                // Rows go by date, then one per network. Ethernet's 14th gives 1600 up, 2500 down
                // and 4100 in total. Wi-Fi keeps the 14th's values even though the restarted
                // observer never saw it.
                Assert.Equal(new[]
                {
                    "Date,Network,Upload,Download,Total",
                    "2026-03-14,\"Ethernet\",\"" + Observer.amountToString(1600, inv) + "\",\"" + Observer.amountToString(2500, inv) + "\",\"" + Observer.amountToString(4100, inv) + "\"",
                    "2026-03-14,\"Wi-Fi\",\"100 B\",\"400 B\",\"500 B\"",
                    "2026-03-15,\"Ethernet\",\"30 B\",\"50 B\",\"80 B\"",
                }, File.ReadAllLines(csv));
            }
            finally
            {
                // Restored even when an assertion fails, since the variable belongs to the whole
                // process.
                Environment.SetEnvironmentVariable("XDG_DATA_HOME", saved);
                if (Directory.Exists(root))
                    Directory.Delete(root, true);
            }
        }

        [Fact]
        public void AnUnreadableMonthFile_IsNotOverwrittenWhenItsEntriesAreAskedFor()
        {
            string root = Path.Combine(Path.GetTempPath(), "networkusage-" + Guid.NewGuid().ToString("N"));
            string saved = Environment.GetEnvironmentVariable("XDG_DATA_HOME");
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", root);
            try
            {
                Directory.CreateDirectory(HistoryManager.DataFolderPath);
                string month = Path.Combine(HistoryManager.DataFolderPath, "202603.json");
                // A truncated JSON array that cannot be parsed.
                File.WriteAllText(month, "[{\"Id\":");
                // Reading the month still returns one entry instead of throwing.
                Assert.Single(HistoryManager.getEntriesForMonth(at(14, 0, 0, 0)));
                // The broken content is left as it was, so asking for entries does not rewrite the
                // file.
                Assert.Equal("[{\"Id\":", File.ReadAllText(month));
            }
            finally
            {
                Environment.SetEnvironmentVariable("XDG_DATA_HOME", saved);
                if (Directory.Exists(root))
                    Directory.Delete(root, true);
            }
        }

        [Theory]
        [InlineData(1023ul, "en-US", "1023 B")]
        [InlineData(1536ul, "en-US", "1.5 KB")]
        [InlineData(1536ul, "de-DE", "1,5 KB")]
        [InlineData(1342177280ul, "en-US", "1.25 GB")]
        [InlineData(3ul * 1024 * 1024 * 1024 * 1024 * 1024, "en-US", "3072 TB")]
        public void Amounts_AreShownInTheLargestUnit(ulong bytes, string culture, string expected)
        {
            // Units step by 1024: 1536 is 1.5 KB and 1342177280 is 1.25 GB. The culture picks the
            // decimal mark, and 3 × 1024^5 bytes stays in TB as 3072, because TB is the largest
            // unit used.
            Assert.Equal(expected, Observer.amountToString(bytes, new CultureInfo(culture)));
        }
    }

    /// <summary>
    /// The name must match the Collection attribute on NetworkUsageTests for xUnit to group them.
    /// </summary>
    [CollectionDefinition(nameof(NetworkUsageTests), DisableParallelization = true)]
    public class NetworkUsageTestsCollection
    {
    }
}
