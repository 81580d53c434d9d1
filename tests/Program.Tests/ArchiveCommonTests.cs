/*
 * Runs the archiving library end to end against a real 7-Zip binary, in a fresh temporary folder
 * for each test. The tests round-trip a file and a folder through a zip and walk the
 * password-question, wrong-password and right-password paths. They also feed in a file that is not
 * an archive and check how result paths avoid existing names. Finally they check that unarchive
 * history and the chosen output folder read back in a new preferences object.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using ArchiveCommon;
using ToolboxCommon;
using Xunit;

namespace Program.Tests
{
    /// <summary>
    /// Archive and Unarchive run their jobs through SevenZWrapper, made as they make
    /// it (7z.exe in the install folder; here Debian's 7z on the PATH).
    /// </summary>
    public class ArchiveCommonTests : IDisposable
    {
        /// <summary>
        /// xUnit makes a new instance for each test, and the GUID gives each one its own folder;
        /// Dispose deletes that folder with all its contents.
        /// </summary>
        readonly string _dir = Path.Combine(Path.GetTempPath(), "archive-tests-" + Guid.NewGuid().ToString("N"));

        public ArchiveCommonTests() => Directory.CreateDirectory(_dir);

        public void Dispose() => Directory.Delete(_dir, true);

        // Made on a thread of its own: the wrapper raises its events through the dispatcher of the
        // thread that made it, and a test thread may have one (from an earlier test) that nothing runs.
        static SevenZWrapper newWrapper()
        {
            SevenZWrapper wrapper = null;
            var thread = new System.Threading.Thread(() => wrapper = new SevenZWrapper(Path.Combine(Utils.getInstallLocation(), "7z.exe")));
            thread.Start();
            thread.Join();
            return wrapper;
        }

        /// <summary>A file and a folder with a file in it, with their bytes.</summary>
        string[] writeSources()
        {
            string file = Path.Combine(_dir, "notes.txt");
            File.WriteAllText(file, "first file\n");
            string folder = Path.Combine(_dir, "photos");
            Directory.CreateDirectory(folder);
            // Each byte is i*7 truncated to a byte: 0, 7, 14 and so on up to 252, then 3 at i = 37
            // (259 wraps to 3). This keeps the archived file from being all one value.
            File.WriteAllBytes(Path.Combine(folder, "a.bin"), Enumerable.Range(0, 5000).Select(i => (byte)(i * 7)).ToArray());
            return new[] { file, folder };
        }

        static SevenZWrapper.FinishedEventArgs waitFinished(SevenZWrapper wrapper, Action start)
        {
            SevenZWrapper.FinishedEventArgs result = null;
            var done = new ManualResetEventSlim();
            // Subscribing before start ensures that a job finishing at once is not missed, and the
            // event hands its arguments back to this thread.
            wrapper.Finished += e => { result = e; done.Set(); };
            start();
            // Wait returns false after 60 seconds, which fails the test with this message instead
            // of hanging.
            Assert.True(done.Wait(TimeSpan.FromSeconds(60)), "7-Zip did not finish");
            return result;
        }

        string archive(string[] sources, string password)
        {
            var archiver = newWrapper();
            archiver.SetResultPath(SevenZWrapper.GenerateFullResultArchivePath(sources));
            Assert.Equal(SevenZWrapper.FinishStatus.OK, waitFinished(archiver, () => archiver.Archive(sources, password)).Status);
            return archiver.TargetPath;
        }

        void assertSameContent(string extracted)
        {
            Assert.Equal(File.ReadAllBytes(Path.Combine(_dir, "notes.txt")), File.ReadAllBytes(Path.Combine(extracted, "notes.txt")));
            Assert.Equal(File.ReadAllBytes(Path.Combine(_dir, "photos", "a.bin")), File.ReadAllBytes(Path.Combine(extracted, "photos", "a.bin")));
        }

        [Fact]
        public void ArchivedFiles_UnarchiveToTheSameBytes()
        {
            string zip = archive(writeSources(), null);
            // With sources in _dir, the archive is named after that folder and placed inside it:
            // _dir/archive-tests-<guid>.zip.
            Assert.Equal(Path.Combine(_dir, Path.GetFileName(_dir) + ".zip"), zip);

            var unarchiver = newWrapper();
            // Dropping the .zip names a folder beside the archive, _dir/archive-tests-<guid>, as
            // checked below.
            unarchiver.SetResultPath(SevenZWrapper.GenerateOutputPathForExtract(zip));
            bool validated = false;
            unarchiver.OnValidationCompleted += () => validated = true;
            var end = waitFinished(unarchiver, () => unarchiver.Unarchive(zip, null));

            Assert.Equal(SevenZWrapper.FinishStatus.OK, end.Status);
            Assert.True(validated);
            Assert.Equal(Path.Combine(_dir, Path.GetFileName(_dir)), unarchiver.TargetPath);
            assertSameContent(unarchiver.TargetPath);
        }

        [Fact]
        public void ProtectedArchive_AsksForThePassword_RefusesAWrongOne_OpensWithTheRightOne()
        {
            string zip = archive(writeSources(), "s3cret pass");

            // No password: the question is asked and the job waits (nothing finished).
            var asking = newWrapper();
            var asked = new ManualResetEventSlim();
            bool finished = false;
            asking.OnPasswordQuestion += (w, e) => asked.Set();
            asking.Finished += e => finished = true;
            asking.Unarchive(zip, null);
            Assert.True(asked.Wait(TimeSpan.FromSeconds(60)));
            // The status is already FileProtected while the job waits for an answer.
            Assert.Equal(SevenZWrapper.FinishStatus.FileProtected, asking.GetFinishStatus());
            Assert.False(finished);

            // The user cancels the question: the job ends, keeping its protected status.
            var end = waitFinished(asking, () => asking.Cancel());
            Assert.Equal(SevenZWrapper.FinishStatus.FileProtected, end.Status);

            var wrong = newWrapper();
            bool wrongReported = false;
            wrong.OnWrongPassword += w => wrongReported = true;
            // Separate result folders keep any output of the wrong attempt apart from the right
            // attempt that assertSameContent checks.
            wrong.SetResultPath(Path.Combine(_dir, "wrong"));
            Assert.Equal(SevenZWrapper.FinishStatus.InvalidPass, waitFinished(wrong, () => wrong.Unarchive(zip, "guess")).Status);
            Assert.True(wrongReported);

            var right = newWrapper();
            right.SetResultPath(Path.Combine(_dir, "right"));
            Assert.Equal(SevenZWrapper.FinishStatus.OK, waitFinished(right, () => right.Unarchive(zip, "s3cret pass")).Status);
            assertSameContent(right.TargetPath);
        }

        [Fact]
        public void AFileThatIsNotAnArchive_ReachesOnNotAnArchive()
        {
            // The file has a .zip extension but plain text inside, so the verdict must come from
            // the content, not the name.
            string text = Path.Combine(_dir, "plain.zip");
            File.WriteAllText(text, "not an archive at all");
            var unarchiver = newWrapper();
            SevenZWrapper reported = null;
            unarchiver.OnNotAnArchive += w => reported = w;

            var end = waitFinished(unarchiver, () => unarchiver.Unarchive(text, null));

            Assert.Same(unarchiver, reported);
            Assert.Equal(SevenZWrapper.FinishStatus.NotAnArchive, end.Status);
            Assert.NotEqual(0, end.ExitCode);
        }

        [Fact]
        public void ResultPaths_NeverTakeAnExistingName()
        {
            string zip = Path.Combine(_dir, "notes.zip");
            // An empty notes.zip already exists, so the name derived from notes.txt moves on to
            // the first free one, notes (2).zip.
            File.WriteAllText(zip, "");
            string file = Path.Combine(_dir, "notes.txt");
            File.WriteAllText(file, "x");
            Assert.Equal(Path.Combine(_dir, "notes (2).zip"), SevenZWrapper.GenerateFullResultArchivePath(new[] { file }));
            // In another folder where nothing has that name yet, the name is kept and only the
            // folder changes.
            Assert.Equal(Path.Combine(_dir, "other", "notes.zip"), SevenZWrapper.CheckFileOrFolderExistAndIterateIfNeeded(zip, true, Path.Combine(_dir, "other")));

            Directory.CreateDirectory(Path.Combine(_dir, "backup"));
            // backup.tar.gz loses both extensions to give backup, which the folder just made
            // already takes, so the result is backup (2).
            Assert.Equal(Path.Combine(_dir, "backup (2)"), SevenZWrapper.GenerateOutputPathForExtract(Path.Combine(_dir, "backup.tar.gz")));

            // The --from-shell-ext marker and the path of a missing file are both dropped, and
            // only existing paths come back.
            Assert.Equal(new[] { file }, SevenZWrapper.GetFilesFromArgs(new[] { "--from-shell-ext", file, Path.Combine(_dir, "missing.txt") }));
        }

        [Fact]
        public void UnarchiveHistory_IsKeptBetweenRuns()
        {
            // Deleting the stored file before and after makes the test start from no history and
            // leave none behind.
            string stored = Path.Combine(ToolPreferences.PreferencesFolder, "Unarchive.xml");
            if (File.Exists(stored))
                File.Delete(stored);
            try
            {
                Assert.Empty(new Unarchive.UnarchivePreferences().CompletedItemsList);

                var prefs = new Unarchive.UnarchivePreferences();
                prefs.CompletedItemsList = new List<CompletedItem> { new CompletedItem { name = "a.zip", statusString = "Completed", fullResultPath = @"C:\a" } };
                // WPF writes a changed preference at once; Mono's WindowsBase does not tell, so it is written here.
                prefs.save(Unarchive.UnarchivePreferences.completedItemsProp);

                // A new object reads back what the first one wrote.
                var read = new Unarchive.UnarchivePreferences().CompletedItemsList;
                Assert.Equal("a.zip", read.Single().name);
                Assert.Equal(@"C:\a", read.Single().fullResultPath);
            }
            finally
            {
                if (File.Exists(stored))
                    File.Delete(stored);
            }
        }

        [Fact]
        public void OutputFolder_IsNextToTheSourceUntilTheUserPicksOne()
        {
            string tool = "ArchiveTests-" + Guid.NewGuid().ToString("N");
            var prefs = new FolderPreferences(PreferencesOutputFolders.Unarchive, tool);
            try
            {
                // Nothing is stored for this tool yet, so the path is null.
                Assert.Null(prefs.getFolderPath(FolderCheckAction.Choose));

                string picked = Path.Combine(_dir, "out");
                prefs.setFolder(KnownFolders.Custom, picked);
                Assert.Equal(picked, prefs.getFolderPath(FolderCheckAction.Show));
                // Show returns the path without creating it; only CreateIfNeeded, on a new object
                // reading the stored choice, makes the folder.
                Assert.False(Directory.Exists(picked));
                Assert.Equal(picked, new FolderPreferences(PreferencesOutputFolders.Unarchive, tool).getFolderPath(FolderCheckAction.CreateIfNeeded));
                Assert.True(Directory.Exists(picked));
            }
            finally
            {
                File.Delete(Path.Combine(ToolPreferences.PreferencesFolder, tool + ".folder"));
            }
        }
    }
}
