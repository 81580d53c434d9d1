/*
 * Runs EncryptFiles' 7-Zip wrapper end to end in a temporary folder: files and folders are
 * encrypted into an ENC_EXT archive, decrypted again, and the results are compared byte for byte.
 * Each job goes through newEncryptor, which builds the wrapper on a separate thread, and through
 * run, which starts the job and blocks until Finished fires. Every test instance gets its own
 * folder under the temp path; the constructor creates it and Dispose deletes it with everything
 * inside. FileItemInfo, the list entry for a chosen path, is checked for identity, name order and
 * existence.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using ArchiveCommon;
using EncryptFiles;
using ToolboxCommon;
using Xunit;

namespace Program.Tests
{
    /// <summary>
    /// EncryptFiles' MainPanel (a WPF control) runs its jobs as these tests do: a SevenZWrapper
    /// from the install folder, the target from GenerateFullResultArchivePath with ENC_EXT, and
    /// the texts from EncryptStringsKeeper, which ProgressPanel shows.
    /// </summary>
    public class EncryptFilesTests : IDisposable
    {
        const string Password = "pässword 1";
        /// <summary>
        /// A fresh GUID per instance keeps runs from sharing or reusing each other's files.
        /// </summary>
        readonly string _dir = Path.Combine(Path.GetTempPath(), "encrypt-tests-" + Guid.NewGuid().ToString("N"));

        public EncryptFilesTests() => Directory.CreateDirectory(_dir);

        public void Dispose() => Directory.Delete(_dir, true);

        // Made on a thread of its own: the wrapper raises its events through the dispatcher of the
        // thread that made it, and a test thread may have one (from an earlier test) that nothing runs.
        static SevenZWrapper newEncryptor()
        {
            SevenZWrapper wrapper = null;
            var thread = new System.Threading.Thread(() => wrapper = new SevenZWrapper(Path.Combine(Utils.getInstallLocation(), "7z.exe")));
            thread.Start();
            // Join waits for the constructor to run before wrapper is read.
            thread.Join();
            return wrapper;
        }

        static SevenZWrapper.FinishedEventArgs run(SevenZWrapper wrapper, Action start)
        {
            SevenZWrapper.FinishedEventArgs result = null;
            var done = new ManualResetEventSlim();
            // The handler is added before start runs, so a job that ends at once is still caught.
            // It stores the result before releasing the wait.
            wrapper.Finished += e => { result = e; done.Set(); };
            start();
            // Sixty seconds bounds a stuck 7-Zip process, so the assertion fails the test instead
            // of hanging it.
            Assert.True(done.Wait(TimeSpan.FromSeconds(60)), "7-Zip did not finish");
            return result;
        }

        string encrypt(params string[] files)
        {
            var encryptor = newEncryptor();
            // The archive path is derived from the chosen items, with no explicit name and the
            // ENC_EXT extension. For a single letter.txt it becomes letter.pboxz beside the file,
            // as the second test shows.
            encryptor.SetResultPath(SevenZWrapper.GenerateFullResultArchivePath(files, null, SevenZWrapper.ENC_EXT));
            // A failed encryption stops the test here, so callers only ever get the path of a
            // finished archive.
            Assert.Equal(SevenZWrapper.FinishStatus.OK, run(encryptor, () => encryptor.Encrypt(files.Select(f => f).ToList(), Password)).Status);
            return encryptor.TargetPath;
        }

        [Fact]
        public void FilesAndAFolder_EncryptIntoPboxz_AndDecryptToTheSameBytes()
        {
            string file = Path.Combine(_dir, "report.txt");
            File.WriteAllText(file, "quarterly numbers\n");
            string folder = Path.Combine(_dir, "scans");
            Directory.CreateDirectory(Path.Combine(folder, "inner"));
            // 3000 bytes cycling through 0 to 250 give a payload whose exact bytes are compared
            // after decryption.
            byte[] scan = Enumerable.Range(0, 3000).Select(i => (byte)(i % 251)).ToArray();
            File.WriteAllBytes(Path.Combine(folder, "inner", "page.bin"), scan);

            string pboxz = encrypt(file, folder);
            Assert.Equal(SevenZWrapper.ENC_EXT, Path.GetExtension(pboxz));

            var decryptor = newEncryptor();
            string outDir = Path.Combine(_dir, "out");
            Directory.CreateDirectory(outDir);
            decryptor.SetResultPath(outDir);
            var end = run(decryptor, () => decryptor.Decrypt(pboxz, Password));

            Assert.Equal(SevenZWrapper.FinishStatus.OK, end.Status);
            Assert.Equal(0, end.ExitCode);
            // Several items come out in a folder named after the archive.
            Assert.Equal(Path.Combine(outDir, Path.GetFileNameWithoutExtension(pboxz)), decryptor.TargetPath);
            Assert.Equal(File.ReadAllBytes(file), File.ReadAllBytes(Path.Combine(decryptor.TargetPath, "report.txt")));
            Assert.Equal(scan, File.ReadAllBytes(Path.Combine(decryptor.TargetPath, "scans", "inner", "page.bin")));
            // Only that one folder exists in outDir, so nothing was unpacked loose beside it.
            Assert.Equal(new[] { decryptor.TargetPath }, Directory.GetFileSystemEntries(outDir));
        }

        [Fact]
        public void ADecryptedFile_NextToItsOriginal_TakesAFreeName()
        {
            string file = Path.Combine(_dir, "letter.txt");
            File.WriteAllText(file, "original");
            string pboxz = encrypt(file);
            Assert.Equal(Path.Combine(_dir, "letter.pboxz"), pboxz);

            var decryptor = newEncryptor();
            // No result path is set, so the file is unpacked beside the archive, where letter.txt
            // still exists.
            Assert.Equal(SevenZWrapper.FinishStatus.OK, run(decryptor, () => decryptor.Decrypt(pboxz, Password)).Status);

            // The clash is resolved by numbering from (2), and the original file stays untouched.
            Assert.Equal(Path.Combine(_dir, "letter (2).txt"), decryptor.TargetPath);
            Assert.Equal("original", File.ReadAllText(decryptor.TargetPath));
            Assert.Equal("original", File.ReadAllText(file));
        }

        [Fact]
        public void AWrongPassword_IsReportedAsSuch()
        {
            string file = Path.Combine(_dir, "secret.txt");
            File.WriteAllText(file, "x");
            string pboxz = encrypt(file);
            // With the source removed, any file that appears later can only come from the failed
            // decryption.
            File.Delete(file);

            var decryptor = newEncryptor();
            var end = run(decryptor, () => decryptor.Decrypt(pboxz, "not it"));

            // ProgressPanel.CompleteProcess: a non-zero exit with Encrypted gives the wrong-password text.
            Assert.Equal(SevenZWrapper.FinishStatus.Encrypted, end.Status);
            Assert.NotEqual(0, end.ExitCode);
            var strings = new EncryptStringsKeeper(EncryptMode.Decrypt);
            // The wrong-password format string takes the target name, yet the formatted text holds
            // no name.
            Assert.Equal("Wrong password loaded", string.Format(strings.getByEnum(CommonStrings.cPasswordIncorrect), decryptor.TargetName));
            Assert.Equal("Wrong password loaded", end.getStatusText(decryptor.TargetPath, strings));
            Assert.False(File.Exists(file));
            // The failed decryption leaves nothing behind: only the archive remains in the folder.
            Assert.Equal(new[] { pboxz }, Directory.GetFileSystemEntries(_dir));
        }

        [Fact]
        public void ListItems_AreOnePerPath_OrderedByName_AndMustExist()
        {
            string a = Path.Combine(_dir, "a.txt"), b = Path.Combine(_dir, "B.txt");
            File.WriteAllText(a, "");
            File.WriteAllText(b, "");

            // A path with a "." segment names the same item, so paths are compared after
            // normalising.
            Assert.True(new FileItemInfo(a).isSame(new FileItemInfo(Path.Combine(_dir, ".", "a.txt"))));
            // Ordinal order would put 'B' (66) before 'a' (97). Since a.txt sorts first, the names
            // are compared without regard to case.
            Assert.True(new FileItemInfo(a).compareNameWith(new FileItemInfo(b)) < 0);
            Assert.True(new FileItemInfo(_dir).IsDirectory);
            Assert.Throws<FileNotFoundException>(() => new FileItemInfo(Path.Combine(_dir, "gone.txt")));
        }
    }
}
