using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Formatters.Binary;
using System.Threading;
using Launch;
using Xunit;

namespace Program.Tests
{
    public class LaunchTests
    {
        static string tempDir()
        {
            string dir = Path.Combine(Path.GetTempPath(), "launch-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }

        static LaunchFile item(int index, string path, LaunchType type)
            => new LaunchFile { Index = index, FileName = Path.GetFileName(path), LaunchPath = path, LaunchType = type };

        // SaveAll hands its work to the preferences' Dispatcher, which Mono's WindowsBase leaves null
        // (and its Dispatcher.Invoke keeps the process from ending), so the stored bytes are made
        // here the way SaveAll makes them; the "--notification" removal ends in SaveAll too and is
        // followed through the code instead.
        static byte[] serialize(List<LaunchFile> files)
        {
            using (var ms = new MemoryStream())
            {
                new BinaryFormatter().Serialize(ms, files);
                return ms.ToArray();
            }
        }

        [Fact]
        public void TheStoredSet_IsReadBackAtTheNextStart_AndABadStoreStillKeepsEdits()
        {
            string dir = tempDir();
            try
            {
                var stored = new LaunchPreferences { launchFileData = serialize(new List<LaunchFile>
                {
                    item(0, Path.Combine(dir, "a.txt"), LaunchType.File),
                    item(1, dir, LaunchType.Folder),
                    item(2, "https://example.org/page", LaunchType.Link),
                }) };
                // WPF writes a changed preference at once; Mono's WindowsBase does not tell, so it is written here.
                stored.save(LaunchPreferences.launchFilesProp);

                var next = new LaunchPreferences();
                next.launchFiles = null;   // the list is cached for every instance: drop it to read the stored bytes
                var loaded = next.launchFiles.OrderBy(x => x.Index).ToList();
                Assert.Equal(new[] { Path.Combine(dir, "a.txt"), dir, "https://example.org/page" }, loaded.Select(x => x.LaunchPath));
                Assert.Equal("File Folder Link", string.Join(" ", loaded.Select(x => x.LaunchType)));

                // Bytes that do not read as a set give an empty set that later edits go to.
                next.launchFiles = null;
                next.launchFileData = new byte[] { 1, 2, 3 };
                var set = next.launchFiles;
                set.Add(item(0, dir, LaunchType.Folder));
                Assert.Same(set, next.launchFiles);
            }
            finally
            {
                Directory.Delete(dir, true);
            }
        }

        [Fact]
        public void Launch_GoesInTheListsOrder_AndMarksAMissingFileInvalid()
        {
            string dir = tempDir();
            try
            {
                // Each program writes its process id (whole, by a rename): ids are handed out in the order processes start.
                string first = Path.Combine(dir, "first.sh"), second = Path.Combine(dir, "second.sh"), missing = Path.Combine(dir, "missing.txt");
                foreach (string script in new[] { first, second })
                    File.WriteAllText(script, "#!/bin/sh\necho $$ > \"$0.tmp\" && mv \"$0.tmp\" \"$0.pid\"\n");
                Process.Start("chmod", "+x \"" + first + "\" \"" + second + "\"").WaitForExit();

                App.Prefs.launchFiles = new List<LaunchFile> { item(2, second, LaunchType.File), item(1, missing, LaunchType.File), item(0, first, LaunchType.File) };
                // The list was reordered on screen: second now comes first.
                App.Prefs.setOrder(new[] { second, missing, first });

                Assert.False(LaunchController.LaunchAction());

                Assert.True(App.Prefs.launchFiles.Single(x => x.LaunchPath == missing).IsInvalid);
                Assert.DoesNotContain(App.Prefs.launchFiles, x => x.LaunchPath != missing && x.IsInvalid);
                int pid(string script)
                {
                    for (int i = 0; i < 100 && !File.Exists(script + ".pid"); i++)
                        Thread.Sleep(50);
                    return int.Parse(File.ReadAllText(script + ".pid").Trim());
                }
                Assert.True(pid(second) < pid(first));
            }
            finally
            {
                Directory.Delete(dir, true);
            }
        }
    }
}
