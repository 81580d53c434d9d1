using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Threading;
using ToolboxCommon;

namespace ArchiveCommon
{
    /// <summary>
    /// One archive job run by the 7-Zip program: pack files into an archive (Archive, Encrypt) or
    /// unpack one (Unarchive, Decrypt). The archive is first listed: one that 7-Zip cannot open
    /// is reported by <see cref="OnNotAnArchive"/>; a protected one with no password asks for it
    /// (<see cref="OnPasswordQuestion"/>) and waits; a wrong password is reported by
    /// <see cref="OnWrongPassword"/>. Progress and the end come as events, raised in order on the
    /// dispatcher of the thread that made the wrapper (the UI), else on the worker.
    /// </summary>
    public class SevenZWrapper
    {
        /// <summary>Arguments: the prefix, the target, then the files (archive into the target).</summary>
        public const string TARGET_ARG_PREFIX = "--target";
        /// <summary>Arguments: the prefix, then the archives (extract into a folder the user picks).</summary>
        public const string SELECT_TARGET_ARG_PREFIX = "--select-target";
        /// <summary>The extension of encrypted archives.</summary>
        public const string ENC_EXT = ".pboxz";

        public enum FinishStatus
        {
            OK,
            Cancelled,
            Failed,
            FinishedWithErrors,
            NotAnArchive,
            /// <summary>The password given does not open the archive.</summary>
            InvalidPass,
            /// <summary>The archive needs a password and none was given.</summary>
            FileProtected,
            /// <summary>Decryption failed on the password.</summary>
            Encrypted,
            Worklist,
            JobFreeze,
        }

        public enum OperationType
        {
            Archive,
            Unarchive,
            Encrypt,
            Decrypt,
        }

        public class ProgressEventArgs : EventArgs
        {
            /// <summary>Percent done, 0–100.</summary>
            public int progress;
        }

        public class FinishedEventArgs : EventArgs
        {
            public FinishStatus Status { get; }

            /// <summary>7-Zip's exit code: 0 done, 1 with warnings, 2 and up failed; 255 stopped by the user.</summary>
            public int ExitCode { get; }

            public FinishedEventArgs(FinishStatus status, int exitCode)
            {
                Status = status;
                ExitCode = exitCode;
            }

            /// <summary>The end of the job in the tool's words, {0} being the name of <paramref name="path"/>.</summary>
            public string getStatusText(string path, StringsKeeper strings)
            {
                string text;
                switch (Status)
                {
                    case FinishStatus.OK:
                        text = strings.getByEnum(CommonStrings.Completed);
                        break;
                    case FinishStatus.FinishedWithErrors:
                        text = strings.getByEnum(CommonStrings.FinishedWithErrors);
                        break;
                    case FinishStatus.Cancelled:
                        text = Properties.Strings.cancelled;
                        break;
                    case FinishStatus.NotAnArchive:
                        text = strings.getByEnum(CommonStrings.FailedToProcess);
                        break;
                    case FinishStatus.InvalidPass:
                    case FinishStatus.FileProtected:
                    case FinishStatus.Encrypted:
                        text = strings.getByEnum(CommonStrings.cPasswordIncorrect);
                        if (string.IsNullOrEmpty(text))
                            text = strings.getByEnum(CommonStrings.Failed);
                        break;
                    default:
                        text = strings.getByEnum(CommonStrings.Failed);
                        break;
                }
                return string.Format(text ?? string.Empty, Path.GetFileName(path ?? string.Empty));
            }
        }

        public event Action<SevenZWrapper, EventArgs> OnPasswordQuestion;
        public event Action<SevenZWrapper> OnWrongPassword;
        public event Action<SevenZWrapper> OnNotAnArchive;
        /// <summary>The archive opened; unpacking starts.</summary>
        public event Action OnValidationCompleted;
        /// <summary>A job stopped while it waited for a password was handed on with the password (<see cref="PassPassword"/>).</summary>
        public event Action<SevenZWrapper> OnSuccessfulCompletion;
        public event Action<ProgressEventArgs> ProgressChanged;
        public event Action<FinishedEventArgs> Finished;

        readonly string _exePath;
        readonly Dispatcher _dispatcher;
        readonly object _lock = new object();
        Process _process;
        string _password;
        string[] _sources;
        FinishStatus _status = FinishStatus.OK;
        bool _cancelled, _waitingForPassword, _cancelPending, _finished;

        public SevenZWrapper(string exePath)
        {
            _exePath = findProgram(exePath);
            _dispatcher = Dispatcher.FromThread(Thread.CurrentThread);
        }

        public OperationType Type { get; private set; }
        public string SourcePath { get; private set; }
        public string SourceName => Path.GetFileName(SourcePath ?? string.Empty);
        public string TargetPath { get; private set; }
        public string TargetName => Path.GetFileName(TargetPath ?? string.Empty);
        public bool IsRunning { get; private set; }

        public FinishStatus GetFinishStatus() => _status;

        /// <summary>Where the result goes: the archive to make, or the folder to unpack into.</summary>
        public void SetResultPath(string path) => TargetPath = path;

        #region Jobs
        /// <summary>Packs the files into the archive at the result path (zip, or 7z for a .7z name); with a password the content is encrypted.</summary>
        public void Archive(string[] files, string password = null)
        {
            Type = OperationType.Archive;
            startPacking(files, password, TargetPath ?? GenerateFullResultArchivePath(files));
        }

        /// <summary>Packs files and folders into a 7z archive with the .pboxz extension, names included, under the password.</summary>
        public void Encrypt(IEnumerable<string> files, string password)
        {
            Type = OperationType.Encrypt;
            string[] list = files.ToArray();
            startPacking(list, password, TargetPath ?? GenerateFullResultArchivePath(list, null, ENC_EXT));
        }

        /// <summary>Unpacks the archive into the result path (by default a new folder named after it, next to it).</summary>
        public void Unarchive(string archivePath, string password = null)
        {
            Type = OperationType.Unarchive;
            startUnpacking(archivePath, password, TargetPath ?? GenerateOutputPathForExtract(archivePath));
        }

        /// <summary>
        /// Unpacks a .pboxz into the folder at the result path (by default the archive's own
        /// folder); what it held is put there under free names, and the result path becomes the one
        /// item it held, or a folder named after the archive when it held several.
        /// </summary>
        public void Decrypt(string archivePath, string password)
        {
            Type = OperationType.Decrypt;
            startUnpacking(archivePath, password, TargetPath ?? Path.GetDirectoryName(Path.GetFullPath(archivePath)));
        }

        void startPacking(string[] files, string password, string target)
        {
            _sources = files;
            SourcePath = files.FirstOrDefault();
            TargetPath = target;
            _password = password;
            begin();
            var args = new StringBuilder("a -y -bsp1 -bb0");
            bool sevenZ = Type == OperationType.Encrypt || string.Equals(Path.GetExtension(target), ".7z", StringComparison.OrdinalIgnoreCase);
            args.Append(sevenZ ? " -t7z" : " -tzip");
            if (!string.IsNullOrEmpty(password))
                args.Append(" -p").Append(quote(password)).Append(sevenZ ? " -mhe=on" : " -mem=AES256");
            args.Append(" -- ").Append(quote(target));
            foreach (string file in files)
                args.Append(' ').Append(quote(Path.GetFullPath(file)));
            new Thread(() =>
            {
                int code = run(args.ToString(), true, out string output);
                FinishStatus status = statusOf(code, output);
                if ((status == FinishStatus.Cancelled || code >= 2) && File.Exists(target))
                    FileUtils.safeDelete(target);
                finish(status, code);
            }) { IsBackground = true, Name = "7z " + Type }.Start();
        }

        void startUnpacking(string archivePath, string password, string target)
        {
            SourcePath = archivePath;
            TargetPath = target;
            _password = password;
            begin();
            new Thread(() => unpack(archivePath)) { IsBackground = true, Name = "7z " + Type }.Start();
        }

        void unpack(string archivePath)
        {
            int code = run("l -slt -p" + quote(_password ?? string.Empty) + " -- " + quote(archivePath), false, out string listing);
            if (_cancelled)
            {
                finish(FinishStatus.Cancelled, 255);
                return;
            }
            if (Regex.IsMatch(listing, @"Can ?not open (the )?file as (\[\w+\] )?archive|Can't open as archive|Is not archive", RegexOptions.IgnoreCase))
            {
                _status = FinishStatus.NotAnArchive;
                raise(() => OnNotAnArchive?.Invoke(this));
                finish(FinishStatus.NotAnArchive, code);
                return;
            }
            bool protectedArchive = Regex.IsMatch(listing, "Cannot open encrypted archive|Can not open encrypted archive|Wrong password", RegexOptions.IgnoreCase)
                || (code == 0 && listing.Contains("Encrypted = +"));
            if (protectedArchive && string.IsNullOrEmpty(_password))
            {
                askForPassword();
                return;
            }
            if (code != 0)
            {
                failOnPassword(protectedArchive, code);
                return;
            }

            raise(() => OnValidationCompleted?.Invoke());
            string outDir = Type == OperationType.Decrypt ? Path.Combine(TargetPath, "." + Guid.NewGuid().ToString("N")) : TargetPath;
            code = run("x -y -bsp1 -bb0 -p" + quote(_password ?? string.Empty) + " -o" + quote(outDir) + " -- " + quote(archivePath), true, out string output);
            FinishStatus status = statusOf(code, output);
            if (status == FinishStatus.InvalidPass)
            {
                if (Type == OperationType.Decrypt)
                    FileUtils.safeDelete(outDir, true, true);
                failOnPassword(true, code);
                return;
            }
            if (Type == OperationType.Decrypt)
                placeDecrypted(outDir, status);
            finish(status, code);
        }

        /// <summary>Moves what a decryption unpacked into a hidden folder out next to the others, under free names.</summary>
        void placeDecrypted(string outDir, FinishStatus status)
        {
            try
            {
                if (status == FinishStatus.OK || status == FinishStatus.FinishedWithErrors)
                {
                    string[] items = Directory.GetFileSystemEntries(outDir);
                    if (items.Length == 1)
                    {
                        string dest = CheckFileOrFolderExistAndIterateIfNeeded(Path.Combine(TargetPath, Path.GetFileName(items[0])), true);
                        if (Directory.Exists(items[0]))
                            Directory.Move(items[0], dest);
                        else
                            File.Move(items[0], dest);
                        TargetPath = dest;
                    }
                    else
                    {
                        string dest = CheckFileOrFolderExistAndIterateIfNeeded(Path.Combine(TargetPath, Path.GetFileNameWithoutExtension(SourcePath)), true);
                        Directory.Move(outDir, dest);
                        TargetPath = dest;
                        return;
                    }
                }
                FileUtils.safeDelete(outDir, true, true);
            }
            catch (Exception e)
            {
                Logging.PTLog("Failed to place the decrypted items of {0}: {1}", SourcePath, e.Message);
            }
        }

        void askForPassword()
        {
            lock (_lock)
            {
                _status = FinishStatus.FileProtected;
                _waitingForPassword = true;
                IsRunning = false;
            }
            raise(() => OnPasswordQuestion?.Invoke(this, EventArgs.Empty));
        }

        void failOnPassword(bool passwordFault, int code)
        {
            if (!passwordFault)
            {
                finish(FinishStatus.Failed, code);
                return;
            }
            if (Type == OperationType.Decrypt)
            {
                finish(FinishStatus.Encrypted, code);
                return;
            }
            _status = FinishStatus.InvalidPass;
            raise(() => OnWrongPassword?.Invoke(this));
            finish(FinishStatus.InvalidPass, code);
        }

        FinishStatus statusOf(int code, string output)
        {
            if (_cancelled)
                return FinishStatus.Cancelled;
            if (code == 0)
                return FinishStatus.OK;
            if (Regex.IsMatch(output, "Wrong password", RegexOptions.IgnoreCase))
                return FinishStatus.InvalidPass;
            return code == 1 ? FinishStatus.FinishedWithErrors : FinishStatus.Failed;
        }
        #endregion

        #region Control
        /// <summary>Stops the job. One waiting for a password ends after the caller's turn on the UI, or is handed on by a <see cref="PassPassword"/> in that turn.</summary>
        public void Cancel()
        {
            Process process;
            lock (_lock)
            {
                _cancelled = true;
                process = _process;
                if (_waitingForPassword)
                {
                    _waitingForPassword = false;
                    _cancelPending = true;
                    WaitCallback end = _ => finish(_status == FinishStatus.OK ? FinishStatus.Cancelled : _status, 255);
                    if (_dispatcher != null)
                        _dispatcher.BeginInvoke(end, (object)null);
                    else
                        ThreadPool.QueueUserWorkItem(end);
                    return;
                }
            }
            try
            {
                if (process != null && !process.HasExited)
                    process.Kill();
            }
            catch (Exception e)
            {
                Logging.PTLog("Failed to stop 7-Zip: {0}", e.Message);
            }
        }

        /// <summary>The password the user gave to the question; the job then goes on in a new wrapper that carries it.</summary>
        public void PassPassword(string password)
        {
            lock (_lock)
            {
                _password = password;
                if (!_cancelPending || _finished)
                    return;
                _finished = true;
            }
            raise(() => OnSuccessfulCompletion?.Invoke(this));
        }

        /// <summary>Forgets a failed or missing password, before it is asked again.</summary>
        public void ResetPasswordState()
        {
            if (_status == FinishStatus.InvalidPass || _status == FinishStatus.FileProtected)
                _status = FinishStatus.OK;
        }

        /// <summary>Shows the result in Explorer.</summary>
        public void OpenResultPath()
        {
            if (Exists(TargetPath))
                Utils.showFileInExplorer(TargetPath);
        }
        #endregion

        #region Running 7-Zip
        void begin()
        {
            lock (_lock)
            {
                _status = FinishStatus.OK;
                _cancelled = _waitingForPassword = _cancelPending = _finished = false;
                IsRunning = true;
            }
        }

        void finish(FinishStatus status, int code)
        {
            lock (_lock)
            {
                if (_finished)
                    return;
                _finished = true;
                _status = status;
                IsRunning = false;
            }
            Logging.PTLog("7-Zip {0} of {1} ended: {2} ({3})", Type, SourceName, status, code);
            if (status == FinishStatus.OK)
                raise(() => ProgressChanged?.Invoke(new ProgressEventArgs { progress = 100 }));
            raise(() => Finished?.Invoke(new FinishedEventArgs(status, code)));
        }

        void raise(Action action)
        {
            if (_dispatcher != null)
                _dispatcher.BeginInvoke(action);
            else
                action();
        }

        /// <summary>Runs 7-Zip, with no input (so it never waits for a password), and gives its exit code and its output.</summary>
        int run(string arguments, bool reportProgress, out string output)
        {
            var info = new ProcessStartInfo(_exePath, arguments)
            {
                UseShellExecute = false,
                CreateNoWindow = true,
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                StandardOutputEncoding = Encoding.UTF8,
                StandardErrorEncoding = Encoding.UTF8,
            };
            var text = new StringBuilder();
            try
            {
                using (var process = new Process { StartInfo = info })
                {
                    lock (_lock)
                    {
                        if (_cancelled)
                        {
                            output = string.Empty;
                            return 255;
                        }
                        process.Start();
                        _process = process;
                    }
                    process.StandardInput.Close();
                    var errors = process.StandardError.ReadToEndAsync();
                    readOutput(process.StandardOutput, text, reportProgress);
                    process.WaitForExit();
                    text.Append(errors.Result);
                    lock (_lock)
                        _process = null;
                    output = text.ToString();
                    return process.ExitCode;
                }
            }
            catch (Exception e)
            {
                Logging.PTLog("Failed to run 7-Zip ({0}): {1}", _exePath, e.Message);
                output = text.Append(e.Message).ToString();
                return 2;
            }
        }

        /// <summary>Reads 7-Zip's output, where progress ("45% …") is rewritten in place with backspaces.</summary>
        void readOutput(StreamReader reader, StringBuilder text, bool reportProgress)
        {
            var piece = new StringBuilder();
            int last = -1, c;
            while ((c = reader.Read()) >= 0)
            {
                text.Append((char)c);
                if (c != '\b' && c != '\r' && c != '\n')
                {
                    piece.Append((char)c);
                    continue;
                }
                Match m = Regex.Match(piece.ToString(), @"^\s*(\d{1,3})%");
                piece.Clear();
                if (reportProgress && m.Success && int.TryParse(m.Groups[1].Value, out int percent) && percent != last && percent < 100)
                {
                    last = percent;
                    raise(() => ProgressChanged?.Invoke(new ProgressEventArgs { progress = percent }));
                }
            }
        }

        /// <summary>The 7-Zip program: the one given when it is there, else 7z (7za, 7zz) on the PATH.</summary>
        static string findProgram(string exePath)
        {
            if (!string.IsNullOrEmpty(exePath) && File.Exists(exePath))
                return exePath;
            foreach (string dir in (Environment.GetEnvironmentVariable("PATH") ?? "").Split(Path.PathSeparator))
                foreach (string name in new[] { "7z.exe", "7z", "7za", "7zz" })
                {
                    string candidate = Path.Combine(dir, name);
                    if (File.Exists(candidate))
                        return candidate;
                }
            return exePath;
        }

        /// <summary>One command-line argument, quoted the way Windows programs split them.</summary>
        static string quote(string arg)
        {
            var sb = new StringBuilder("\"");
            int slashes = 0;
            foreach (char ch in arg)
            {
                if (ch == '\\')
                {
                    slashes++;
                    continue;
                }
                sb.Append('\\', ch == '"' ? slashes * 2 + 1 : slashes);
                slashes = 0;
                sb.Append(ch);
            }
            sb.Append('\\', slashes * 2);
            return sb.Append('"').ToString();
        }
        #endregion

        #region Paths
        /// <summary>The arguments that name existing files or folders.</summary>
        public static string[] GetFilesFromArgs(IEnumerable<string> args) => args.Where(Exists).ToArray();

        public static bool Exists(string path) => !string.IsNullOrEmpty(path) && (File.Exists(path) || Directory.Exists(path));

        /// <summary>
        /// The path, moved into <paramref name="folder"/> when one is given; when it is taken and
        /// <paramref name="iterate"/> is set, the first free "name (2).ext", "name (3).ext" ….
        /// </summary>
        public static string CheckFileOrFolderExistAndIterateIfNeeded(string path, bool iterate, string folder = null)
        {
            if (!string.IsNullOrEmpty(folder))
                path = Path.Combine(folder, Path.GetFileName(path.TrimEnd('\\', '/')));
            if (!iterate || !Exists(path))
                return path;
            string dir = Path.GetDirectoryName(path) ?? string.Empty;
            bool isFolder = Directory.Exists(path);
            string name = isFolder ? Path.GetFileName(path) : Path.GetFileNameWithoutExtension(path);
            string ext = isFolder ? string.Empty : Path.GetExtension(path);
            string candidate = path;
            for (int i = 2; Exists(candidate); i++)
                candidate = Path.Combine(dir, $"{name} ({i}){ext}");
            return candidate;
        }

        /// <summary>
        /// A free archive path for the files: named after the one file or folder, or after the
        /// folder holding several; next to them, or in <paramref name="folder"/>.
        /// </summary>
        public static string GenerateFullResultArchivePath(string[] files, string folder = null, string extension = ".zip")
        {
            string first = Path.GetFullPath(files[0]).TrimEnd('\\', '/');
            string parent = Path.GetDirectoryName(first) ?? first;
            string name;
            if (files.Length == 1)
                name = Directory.Exists(first) ? Path.GetFileName(first) : Path.GetFileNameWithoutExtension(first);
            else
                name = Path.GetFileName(parent);
            if (string.IsNullOrEmpty(name))
                name = Properties.Strings.defaultArchiveName;
            return CheckFileOrFolderExistAndIterateIfNeeded(Path.Combine(folder ?? parent, name + extension), true);
        }

        /// <summary>A free folder named after the archive (without .tar of .tar.gz too), next to it or in <paramref name="folder"/>.</summary>
        public static string GenerateOutputPathForExtract(string archivePath, string folder = null)
        {
            string full = Path.GetFullPath(archivePath);
            string name = Path.GetFileNameWithoutExtension(full);
            if (string.Equals(Path.GetExtension(name), ".tar", StringComparison.OrdinalIgnoreCase))
                name = Path.GetFileNameWithoutExtension(name);
            return CheckFileOrFolderExistAndIterateIfNeeded(Path.Combine(folder ?? Path.GetDirectoryName(full), name), true);
        }
        #endregion
    }
}
