/*
 * Measures and deletes disk clutter through a set of cleaner items. Each concrete cleaner first
 * measures in calculateInternal, recording a total Size, per-drive byte counts in StoredDisks and,
 * for folder cleaners, the files and subdirectories it found. It then deletes in cleanInternal,
 * which clean() runs on a worker thread and which ends in onCleanFinished. The recycle-bin cleaner
 * asks the Windows shell for bin sizes and empties every bin at once. The folder cleaners share
 * one scan-and-delete algorithm and differ only in their folder list, extra files, skip filter and
 * per-file veto. Both calculations and the folder clean are paced to last a random 2 to 3 seconds.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security;
using System.Security.AccessControl;
using System.Threading;
using System.IO;
using ToolboxCommon;

namespace CleanDriveCommon
{
    /// <summary>
    /// Base for every cleaner item. It holds the recorded file and directory lists, the
    /// cleaned-byte counter and the clean events, and it starts cleanInternal on its own thread
    /// through clean(). Size, StoredDisks and the lock objects used here come from CalculateBase.
    /// </summary>
    public abstract class CleanerBase : CalculateBase
    {
        #region Types
        /// <summary>
        /// Cleans Recycle Bin
        /// </summary>
        public class RecycleBinCleaner : CleanerBase
        {
            /// <summary>
            /// Managed mirror of the shell's recycle-bin query structure. Pack=4 fixes the field
            /// alignment used when it is marshaled to SHQueryRecycleBin, so reordering or retyping
            /// a field changes the layout the call reads.
            /// </summary>
            [StructLayout(LayoutKind.Sequential, Pack=4)]
            private struct SHQUERYRBINFO
            {
                /// <summary>
                /// Pointer-sized size field, which create() fills with the marshaled size of the
                /// whole struct; the shell call reads it as the structure size.
                /// </summary>
                internal IntPtr cbSize;
                internal long i64Size;
                internal long i64NumItems;

                /// <summary>
                /// Use this factory rather than a plain new, because a default struct leaves cbSize
                /// at zero.
                /// </summary>
                internal static SHQUERYRBINFO create()
                {
                    return new SHQUERYRBINFO() 
                    {
                        cbSize = new IntPtr(Marshal.SizeOf(typeof(SHQUERYRBINFO)))
                    };
                }
            }

            /// <summary>
            /// Returns an HRESULT, with 0 meaning success. A null root path asks for the totals
            /// across all drives, while a drive root such as "C:\" asks for that drive's bin only.
            /// </summary>
            [DllImport("Shell32.dll", CharSet = CharSet.Unicode)]
            static extern Int32 SHQueryRecycleBin(
              [MarshalAs(UnmanagedType.LPWStr)]
              string pszRootPath,
              ref SHQUERYRBINFO  pSHQueryRBInfo);

            #region Types

            [Flags]
            enum SHERB
            {
                SHERB_NOCONFIRMATION = 0x00000001,
                SHERB_NOPROGRESSUI = 0x00000002,
                SHERB_NOSOUND = 0x00000004,
                /// <summary>
                /// Combines the three flags, so the empty runs with no confirmation prompt, no
                /// progress window and no sound. This is the value cleanInternal passes.
                /// </summary>
                SHERB_ALL = (SHERB_NOCONFIRMATION | SHERB_NOPROGRESSUI | SHERB_NOSOUND)
            }
            #endregion Types

            /// <summary>
            /// Measures the recycle bin, then holds the calling thread until a random 2 to 3
            /// seconds have passed since the start before reporting completion. The query time
            /// therefore counts as part of the delay rather than being added to it.
            /// </summary>
            public override void calculateInternal()
            {
                StoredDisks = new Dictionary<string, double>();
                CleanedSize = 0;
                var delay = generateDelay();
                // The deadline is fixed before the query. For example, a 2400 ms delay and a 900
                // ms query leave 1500 ms to sleep below.
                DateTime minDate = DateTime.Now + delay;
                queryRecycleBin();
                var now             = DateTime.Now;
                var remainingTime = minDate - now;
                // A remainder of 100 ms or less is not slept. A query that outruns the deadline
                // gives a negative span, which this test also skips; Thread.Sleep rejects negative
                // spans other than -1 ms.
                if (remainingTime.TotalMilliseconds > 100)
                {
                    Thread.Sleep(remainingTime);
                }
                onCalculationFinished();
            }

            /// <summary>
            /// Empties the bin for one root or, with a null root, for all drives. Returns an
            /// HRESULT, with 0 meaning success.
            /// </summary>
            [DllImport("Shell32.dll", CharSet = CharSet.Unicode)]
            static extern int SHEmptyRecycleBin(IntPtr hwnd, [MarshalAs(UnmanagedType.LPWStr)] string pszRootPath, SHERB dwFlags);

            /// <summary>
            /// Fills the buffer with null-terminated drive roots followed by one extra null.
            /// Returns the number of characters written, not counting the final null; 0 means
            /// failure.
            /// </summary>
            [DllImport("kernel32.dll", CharSet = CharSet.Unicode)]
            static extern int GetLogicalDriveStrings(uint nBufferLength, [Out] char[] lpBuffer);

            /// <summary>
            /// Adds to Size and StoredDisks. When the drive list can be read, each drive is queried
            /// separately; otherwise one all-drives query is charged to the system drive. Any
            /// exception is logged, and whatever was added before it stays.
            /// </summary>
            private void queryRecycleBin()
            {
                try
                {
                    // 1024 characters is far more than the list needs: each root takes four
                    // characters, such as "C:\" plus its null, so even 26 drives use 104.
                    var buff = new char[1024];
                    var length = GetLogicalDriveStrings(1024, buff);
                    if (length > 0)
                    {
                        querySizeOfEveryDiskInRecycleBin(length, buff);                        
                    }
                    else
                    {
                        // Fallback used when the drive list cannot be read; it follows the same
                        // steps as queryTotalRecycleBinAmount.
                        var data = SHQUERYRBINFO.create();
                        var hr   = SHQueryRecycleBin(null, ref data);
                        if (hr == 0)
                        {
                            Size = data.i64Size;
                            // A bin whose items report zero bytes still counts as 1 byte, so the
                            // item is seen as having something to clean. StoredDisks below keeps
                            // the raw zero.
                            if (data.i64Size == 0 && data.i64NumItems > 0)
                            {
                                Size = 1;
                            }

                            // The whole total is recorded under the system drive's root in lower
                            // case, because the all-drives query gives no per-drive split. With no
                            // system drive info, only Size is set.
                            var diskInfo = Utils.retrieveSystemDiskInfo();
                            if (diskInfo != null)
                            {
                                var driveName  = diskInfo.RootDirectory.Name.ToLower();
                                StoredDisks[driveName] = data.i64Size;
                            }
                        }
                        else
                        {
                            Logging.PTLogExt("Query RecycleBin for all drives failure: {0}", Marshal.GetExceptionForHR(hr));
                        }
                    }
                }
                catch (Exception e)
                {
                    Logging.PTLog("Query RecycleBin failed: {0}", e.Message);
                }
            }

            /// <summary>
            /// Fallback used by querySizeOfEveryDiskInRecycleBin when the per-drive pass summed to
            /// zero. It assigns rather than adds, so Size becomes the all-drives total (or 1 when
            /// items exist with zero bytes), and the system drive's entry is overwritten.
            /// </summary>
            private void queryTotalRecycleBinAmount()
            {
                var data = SHQUERYRBINFO.create();
                var hr   = SHQueryRecycleBin(null, ref data);
                if (hr == 0)
                {
                    Size = data.i64Size;
                    if (data.i64Size == 0 && data.i64NumItems > 0)
                    {
                        Size = 1;
                    }

                    var diskInfo = Utils.retrieveSystemDiskInfo();
                    if (diskInfo != null)
                    {
                        var driveName  = diskInfo.RootDirectory.Name.ToLower();
                        StoredDisks[driveName] = data.i64Size;
                    }
                }
            }

            /// <summary>
            /// Walks the list from GetLogicalDriveStrings. For "C:\", null, "D:\", null, null the
            /// return value is 8. The first pass reads characters 0 to 2 and IndexOf finds the null
            /// at 3; the next pass starts at 4, and the pass after D: starts at 8, which ends the
            /// loop.
            /// </summary>
            private void querySizeOfEveryDiskInRecycleBin(int size, char[] buff)
            {
                var nextChar = 0;
                var curChar = 0;
                // The loop stops at the returned count or at an empty string, which is the double
                // null that closes the list.
                while (curChar < size && buff[curChar] != '\0')
                {
                    nextChar      = Array.IndexOf(buff, '\0', curChar);
                    var driveName = new string(buff, curChar, nextChar - curChar);

                    var data      = SHQUERYRBINFO.create();
                    var hr        = SHQueryRecycleBin(driveName, ref data);
                    if (hr == 0)
                    {
                        Size += data.i64Size;
                        // The same one-byte marker as in the all-drives query, added per drive, so
                        // two drives with zero-byte items add 2.
                        if (data.i64Size == 0 && data.i64NumItems > 0)
                        {
                            Size += 1;
                        }

                        // Drive keys are lower case, so "C:\" and "c:\" share one entry. The raw
                        // byte count is stored, not the marker.
                        if (!String.IsNullOrEmpty(driveName))
                        {
                            driveName = driveName.ToLower();
                            if (!StoredDisks.ContainsKey(driveName))
                            {
                                StoredDisks.Add(driveName.ToLower(), data.i64Size);
                            }
                            else
                            {
                                StoredDisks[driveName] += data.i64Size;
                            }
                        }
                    }
                    else
                    {
                        Logging.PTLogExt("Query RecycleBin for {0} failure: {1}", driveName, Marshal.GetExceptionForHR(hr));
                    }

                    // Moves past the terminating null to the start of the next drive root.
                    curChar = nextChar + 1;
                }

                // A zero total, whether every bin is empty or every query failed, triggers one
                // all-drives query as a second opinion.
                if (Size == 0)
                {
                    queryTotalRecycleBinAmount();
                }
            }

            /// <summary>
            /// Runs the empty synchronously on the caller's thread and does not set
            /// CleaningInProgress as clean() does; onCleanFinished still runs at the end.
            /// </summary>
            internal void forceClean()
            {
                cleanInternal();
            }
            /// <summary>
            /// A failed empty is only logged. The bin is queried again afterwards: CleanedSize is
            /// what the bin lost, and Size keeps the scanned amount, as the folder cleaners do.
            /// </summary>
            public override void cleanInternal()
            {
                // With a null root and no window handle, every drive's bin is emptied at once
                // without a prompt.
                int hr = SHEmptyRecycleBin(IntPtr.Zero, null, SHERB.SHERB_ALL);
                if (hr != 0)
                {
                    Logging.PTLog("Empty RecycleBin failure: {0}", Marshal.GetExceptionForHR(hr));
                }

                // Size is zeroed so the re-query, which adds per drive, measures only what
                // remains. For example, 500 bytes scanned and 120 left after a partial empty give
                // CleanedSize 380, and Size goes back to 500.
                var scannedSize = Size;
                Size = 0;
                StoredDisks = new Dictionary<string, double>();
                queryRecycleBin();
                // Math.Max keeps CleanedSize at 0 if the bin grew between the scan and the empty.
                CleanedSize = Math.Max(0, scannedSize - Size);
                Size = scannedSize;
                onCleanFinished(); //if cleaning failed => we show "Cleaned" as amount of bytes will be zero
            }

            public override CleanItemsType ItemType
            {
            	get { return CleanItemsType.RecycleBin; }
            }
        }

        /// <summary>
        /// Shared scan-and-delete for cleaners defined by a list of folders. calculateInternal
        /// records every file under those folders with its size, plus each folder's immediate
        /// subdirectories. cleanInternal deletes those files, then deletes those subdirectories
        /// recursively. Subclasses supply getFoldersList and may add files, skip files or veto
        /// deletions.
        /// </summary>
        public abstract class FoldersCleaner : CleanerBase
        {
            #region Fields
            /// <summary>
            /// Full paths excluded from the scan. Each calculateInternal rebuilds it empty, and
            /// getSkipFiles fills it.
            /// </summary>
            public List<string>     _skippedFiles;
            #endregion Fields

            #region Class methods
            /// <summary>
            /// Runs once, before the first FoldersCleaner subclass is used, and turns on the
            /// redirection trust mitigation for the process. Its result is ignored, so scanning and
            /// cleaning go ahead on a Windows that lacks the call.
            /// </summary>
            static FoldersCleaner()
            {
                ProcessMitigationPolicy.enableTrustMitigationPolicy();
            }

            #endregion Class methods

            #region Properties

            /// <summary>
            /// Folder roots to scan. Entries need not exist, since callers test Directory.Exists,
            /// and several subclasses return an empty array when a path lookup throws.
            /// </summary>
            public abstract string[] getFoldersList();

            /// <summary>
            /// True only when every listed folder's root equals the root of the system directory,
            /// compared in lower case. A folder whose root cannot be read gives false, and an empty
            /// list gives true.
            /// </summary>
            public override bool IsFolderListOnSystemDisk()
            {
                var defaultRoot = Path.GetPathRoot(Environment.SystemDirectory).ToLower();
                var folders = getFoldersList();
                foreach (var folder in folders)
                {
                    try
                    {
                        // GetDirectoryRoot works from the path text, so a folder that does not
                        // exist is still judged by its drive.
                        var directoryRoot = Directory.GetDirectoryRoot(folder).ToLower();
                        if (directoryRoot != defaultRoot)
                        {
                            return false;
                        }
                    }
                    catch
                    {
                        return false;
                    }

                }

                return true;
            }



            #endregion Properties

            #region Public Methods

            /// <summary>
            /// Builds the clean plan and the totals. For each existing folder it records the
            /// immediate subdirectories and every file beneath, then adds special files and removes
            /// skipped ones. It then sizes each file, adding the size to Size and to its drive's
            /// StoredDisks entry, and paces the pass to last about the random delay.
            /// </summary>
            public override void calculateInternal()
            {
                StoredDisks   = new Dictionary<string, double>();
                // The skip list and both recorded lists are replaced rather than appended to, so
                // each calculation starts from empty lists.
                _skippedFiles = new List<string>();
                var files     = new List<string>();
                _files        = new List<FileDetails>();
                _directories  = new List<FileDetails>();
                CleanedSize   = 0;
                try
                {
                    foreach (var item in getFoldersList())
                    {
                        try
                        {
                            // Both calls share this try. If listing the subdirectories throws, the
                            // folder's files are not enumerated either, and the next folder is
                            // tried.
                            if (Directory.Exists(item))
                            {
                                retrieveDirectories(item);
                                enumerateFilesInFolder(item, files);
                            }
                        }
                        catch
                        {
                        }
                    }

                    // Special files are added before the filter and skip files are gathered after,
                    // so a skipped path is removed whichever way it arrived.
                    addSpecialFiles(files);
                    getSkipFiles();

                    var delay     = generateDelay();
                    DateTime endFileTime = DateTime.Now + delay;
                    if (files.Count > 0)
                    {
                        // Spreads the delay evenly over the files: 2500 ms over 50 files sleeps 50
                        // ms after each one.
                        var fileTimeDelay = TimeSpan.FromMilliseconds(delay.TotalMilliseconds / files.Count);

                        // Except also drops duplicate paths, so a file reached twice is counted
                        // once.
                        files = files.Except(_skippedFiles).ToList();
                        foreach (var file in files)
                        {
                            try
                            {
                                // FileInfo.Length throws for a missing file. Listed paths that do
                                // not exist, such as absent dump files, therefore fall into the
                                // empty catch and are neither counted nor recorded.
                                var fileInfo = new FileInfo(file);
                                // The drive key is the lower-cased root of the file's full path,
                                // and a file whose root cannot be read falls into the same catch.
                                var diskName = Directory.GetDirectoryRoot(fileInfo.FullName);
                                var fileDet  = new FileDetails(fileInfo.DirectoryName, fileInfo.FullName, fileInfo.Length, false);
                                Size += fileDet.Size;
                                if (!String.IsNullOrEmpty(diskName))
                                {
                                    diskName = diskName.ToLower();
                                    if (!StoredDisks.ContainsKey(diskName))
                                    {
                                        StoredDisks.Add(diskName, fileDet.Size);
                                    }
                                    else
                                    {
                                        StoredDisks[diskName] += fileDet.Size;
                                    }
                                }
                                onCalculationProgress();
                                _files.Add(fileDet);
                                // Sleeping stops once the deadline passes, so a slow scan is not
                                // stretched further.
                                if (endFileTime > DateTime.Now)
                                {
                                    Thread.Sleep(fileTimeDelay);
                                }
                            }
                            catch
                            {
                            }
                        }

                        // Whatever time remains to the deadline is slept in one go, with the same
                        // 100 ms threshold as the recycle-bin calculation.
                        fileTimeDelay = endFileTime - DateTime.Now;
                        if (fileTimeDelay.TotalMilliseconds > 100)
                        {
                            Thread.Sleep(fileTimeDelay);
                        }
                    }
                    else
                    {
                        // With nothing found, the whole delay is slept, so an empty folder still
                        // takes 2 to 3 seconds.
                        Thread.Sleep(delay);
                    }
                    onCalculationFinished();
                }
                catch (Exception e)
                {
                    // Only an error outside the per-folder and per-file catches reaches here, and
                    // onCalculationFinished is then not called.
                    Logging.PTLog("An error has occurred when attempting to clean folder {0}", e);
                }
            }

            /// <summary>
            /// True when none of the listed folders exists; an empty list also gives true.
            /// </summary>
            public override bool IsFolderListEmpty()
            {
                foreach (var folder in getFoldersList())
                {
                    if (Directory.Exists(folder))
                        return false;
                }
                return true;
            }
            #endregion Public Methods

            #region Virtual Methods
            /// <summary>
            /// Hook for adding explicit file paths to the scan; the paths need not exist.
            /// </summary>
            public virtual void addSpecialFiles(List<String> files)
            {
            }
            /// <summary>
            /// Depth-first walk that adds every file path below the folder. The file listing and
            /// the subfolder listing fail independently, so an unreadable file list does not stop
            /// the descent, and an unreadable subfolder is simply left out.
            /// </summary>
            public void enumerateFilesInFolder(String folder, List<String> files)
            {
                
                try
                {
                    files.AddRange(Directory.GetFiles(folder));
                }
                catch { }
                try
                {
                    var dirs = Directory.GetDirectories(folder);
                    foreach (var dir in dirs)
                    {
                        enumerateFilesInFolder(dir, files);
                    }
                }
                catch { }
            }
            /// <summary>
            /// Records only the folder's immediate subdirectories, with size 0; these are the units
            /// cleanInternal later deletes whole. Does nothing when _directories is null and lets
            /// listing errors reach the caller.
            /// </summary>
            public void retrieveDirectories(String folder)
            {
                if (_directories != null)
                {
                    var dirs = Directory.GetDirectories(folder);
                    foreach (var dir in dirs)
                    {
                        _directories.Add(new FileDetails(null, dir, 0, true));
                    }
                }
            }
            /// <summary>
            /// For each listed folder, adds the files in that folder itself (not in its subfolders)
            /// whose names match the log pattern. Matching files deeper down are still scanned.
            /// </summary>
            public virtual void getSkipFiles()
            {
                if (_skippedFiles == null) 
                {
                    _skippedFiles = new List<string>();
                }
                foreach (var folder in getFoldersList())
                {
                    List<string> filterList = FilterParallelLogsFromDir(folder);
                    if (filterList != null)
                        _skippedFiles.AddRange(filterList);
                }
            }

            /// <summary>
            /// Returns null for a missing folder or a failed listing, and getSkipFiles ignores a
            /// null.
            /// </summary>
            private static List<string> FilterParallelLogsFromDir(string parent)
            {
                try
                {
                    if (Directory.Exists(parent))
                        return Directory.EnumerateFiles(parent, "Parallels*.log.*").ToList();
                }
                catch { }
                return null;
            }

            /// <summary>
            /// Deletes the files recorded by the last calculation, adding each deleted file's size
            /// to CleanedSize. It then recursively deletes the recorded subdirectories that hold no
            /// file that failed. A file created after the calculation is removed only if it sits
            /// inside a subdirectory deleted whole.
            /// </summary>
            public override void cleanInternal()
            {
                var delay     = generateDelay();
                DateTime endTime = DateTime.Now + delay;
                // Keyed by the lower-cased path so the parent-path removals below match regardless
                // of letter case; a duplicate path keeps its last entry.
                var dirsToDelete = new SortedDictionary<string, FileDetails>();
                if (_directories != null)
                {                    
                    foreach (var d in _directories)
	                {
                        // Every recorded subdirectory starts in the plan, and failures below take
                        // entries out.
                        dirsToDelete[d.Name.ToLower()] = d;
	                }
                }
                if (_files != null && _files.Count > 0)
                {
                    // The delay is split per file as in the calculation: 2500 ms over 500 files
                    // gives 5 ms per file.
                    var fileDelay = TimeSpan.FromMilliseconds(delay.TotalMilliseconds / _files.Count);
                    for(var i = 0; i < _files.Count; ++i)
                    {
                        var success = false;
                        try
                        {                            
                            // A file counts toward CleanedSize and raises a progress event only
                            // when it is both allowed and actually deleted.
                            if (canRemoveFile(_files[i].Name)){
                                File.Delete(_files[i].Name);
                            
                                CleanedSize += _files[i].Size;
                                success      = true;
                                onCleanProgress();
                            }                        
                        }
                        catch {}

                        // A file vetoed by canRemoveFile counts as a failure too. Every folder
                        // above it is then dropped from the recursive delete, so the recorded
                        // top-level subdirectory holding it stays, however deep the file sits.
                        if (!success)
                        {
                            // Walks up to the drive root, where GetDirectoryName returns null, and
                            // removing an absent key does nothing. For example, a failure on
                            // c:\temp\a\b\f.txt removes c:\temp\a\b, c:\temp\a, c:\temp and c:\
                            // from the plan.
                            var parentDir = Path.GetDirectoryName(_files[i].Name);
                            while (!String.IsNullOrEmpty(parentDir))
                            {
                                dirsToDelete.Remove(parentDir.ToLower());
                                parentDir = Path.GetDirectoryName(parentDir);
                            }
                        }

                        // The per-file pause is taken only when that share is below 10 ms and the
                        // deadline has not passed, so 50 files at 50 ms each run without pausing.
                        if (fileDelay.TotalMilliseconds < 10 && DateTime.Now < endTime)
                        {
                            Thread.Sleep(fileDelay);
                        }
                    }    
                }
                else
                {
                    Thread.Sleep(delay);
                }

                // Runs after every file has been tried, so a subdirectory is deleted only if none
                // of its recorded files failed. Each deletion error is ignored and the rest
                // continue.
                foreach (var dir in dirsToDelete.Values)
                {
                    try
                    {
                        // The delete is recursive, so files under the directory that were never
                        // recorded go too.
                        Directory.Delete(dir.Name, true);
                    }
                    catch { }
                }
                // The directory plan is used up, while _files is left as it is.
                _directories?.Clear();
                onCleanFinished();
            }

            /// <summary>
            /// Returning false keeps the file and the recorded top-level subdirectory that holds
            /// it.
            /// </summary>
            public virtual Boolean canRemoveFile(String file)
            {
                return true;
            }
            #endregion Virtual Methods
        }
        #region User and System temp cleaners

        /// <summary>
        /// User's temp folder description
        /// </summary>
        public class UserTempCleaner : FoldersCleaner
        {
            /// <summary>
            /// The current user's temp folder; the path returned ends with a separator.
            /// </summary>
            public override string[] getFoldersList()
            {
                return new[] { System.IO.Path.GetTempPath() };
            }

            /// <summary>
            /// Leaves _skippedFiles as the empty list made by calculateInternal, so nothing in the
            /// temp folder is spared by name.
            /// </summary>
            public override void getSkipFiles()
            {
                // For user's temp clean we don't need any filters  
            }

            public override CleanItemsType ItemType
            {
                get { return CleanItemsType.UserTemp; }
            }
        }



        /// <summary>
        /// Browser's caches folders
        /// </summary>
        public class BrowsersCacheCleaner : FoldersCleaner
        {
            /// <summary>
            /// Builds cache paths under the user profile. The per-profile entries depend on listing
            /// the profiles folder; if that listing fails they are left out and the two fixed
            /// entries remain.
            /// </summary>
            public override string[] getFoldersList()
            {
                try
                {
                    var userProfilePath = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);
                    
                    var list = new List<string>();
                    // Chrome:
                    list.Add(userProfilePath + @"\AppData\Local\Google\Chrome\User Data\Default\Cache");
                    // Firefox:
                    try
                    {

                        var profiles = Directory.GetDirectories(userProfilePath + @"\AppData\Local\Mozilla\Firefox\Profiles");
                        foreach (var profile in profiles)
                        {
                            list.Add(profile + @"\cache2\entries");
                        }
                    }
                    catch { }
                    

                    // IE
                    list.Add(Environment.GetFolderPath(Environment.SpecialFolder.InternetCache) + @"\IE");
                    

                    return list.ToArray();
                }
                catch (Exception)
                {
                	// Any failure in the path lookups gives an empty list, which IsFolderListEmpty
                	// reports as empty.
                	return new String[0];
                }
            }            

            public override CleanItemsType ItemType
            {
            	get { return CleanItemsType.BrowsersCaches; }
            }
        }

        /// <summary>
        /// Office caches folders (used Internet caches)
        /// </summary>
        public class OfficeCacheCleaner : FoldersCleaner
        {
            /// <summary>
            /// Three fixed subfolders of the InternetCache folder, scanned with the base cleaner's
            /// log filter.
            /// </summary>
            public override string[] getFoldersList()
            {
                var ieDir = Environment.GetFolderPath(Environment.SpecialFolder.InternetCache);

                return new[] { ieDir + @"\Content.MSO", ieDir + @"\Content.Outlook", ieDir + @"\Content.Word" };
            }



            public override CleanItemsType ItemType
            {
                get { return CleanItemsType.OfficeCaches; }
            }
        }

        /// <summary>
        /// Messengers' caches
        /// </summary>
        public class MessengerCacheCleaner : FoldersCleaner
        {
            public override string[] getFoldersList()
            {
                try
                {
                    var lst = new List<String>();
                    // Skype cache
                    try
                    {
                        // Searches the whole tree under that roaming folder for matching
                        // subdirectories. A failure there, such as the folder being absent, drops
                        // only these entries.
                        lst.AddRange(Directory.GetDirectories(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile) + @"\AppData\Roaming\Skype", "media_cache_v3.", SearchOption.AllDirectories));
                    }
                    catch { }

                    // Viber cache folder doesn't exist at all - except Viber's temp files
                    lst.Add(Environment.GetFolderPath(Environment.SpecialFolder.Personal) + @"\ViberDownloads");

                    return lst.ToArray();
                }
                catch (Exception)
                {
                	return new String[0];
                }
            }

            public override CleanItemsType ItemType
            {
                get { return CleanItemsType.MessengersCaches; }
            }
        }

        /// <summary>
        /// System's temp folders for Windows 
        /// </summary>
        public class SystemTempCleaner : FoldersCleaner
        {
            /// <summary>
            /// Six fixed folders under the Windows, common application data and local application
            /// data folders; any may be absent.
            /// </summary>
            public override string[] getFoldersList()
            {
                try
                {
                    return new[] 
                    {                                
                        Environment.GetFolderPath(Environment.SpecialFolder.Windows) + "\\Temp",
                        Environment.GetFolderPath(Environment.SpecialFolder.Windows) + "\\Minidump",
                        Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + "\\Microsoft\\Windows\\Explorer",
                        Environment.GetFolderPath(Environment.SpecialFolder.Windows) + "\\Downloaded Program Files",
                        Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + "\\Microsoft\\Windows\\WER\\ReportArchive",
                        Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + "\\Microsoft\\Windows\\WER\\ReportQueue"
                    };
                }
                catch (Exception)
                {
                    return new String[0];
                }
            }
            /// <summary>
            /// Adds three dump files directly in the Windows folder. Ones that do not exist are
            /// dropped during the calculation when their size cannot be read.
            /// </summary>
            public override void addSpecialFiles(List<string> files)
            {
                base.addSpecialFiles(files);
                addDumpFile("Minidump.dat", files);
                addDumpFile("Memorydump.dat", files);
                addDumpFile("Memory.DMP", files);
            }
            /// <summary>
            /// Only delegates to the shared calculation.
            /// </summary>
            public override void calculateInternal()
            {
                base.calculateInternal();

            }

            /// <summary>
            /// Builds "&lt;Windows&gt;\&lt;name&gt;" by plain concatenation.
            /// </summary>
            private void addDumpFile(string dmp, List<string> files)
            {
                var windows = Environment.GetFolderPath(Environment.SpecialFolder.Windows);
                files.Add(windows + "\\" + dmp);
            }

            public override CleanItemsType ItemType
            {
                get { return CleanItemsType.SystemTemp; }
            }
        }

        /// <summary>
        /// System's logs for Windows 
        /// </summary>
        public class SystemLogsCleaner : FoldersCleaner
        {
            /// <summary>
            /// Two fixed folders under the Windows folder.
            /// </summary>
            public override string[] getFoldersList()
            {
                try
                {
                    return new[] { Environment.GetFolderPath(Environment.SpecialFolder.Windows) + "\\Logs", Environment.GetFolderPath(Environment.SpecialFolder.Windows) + "\\Panther" };
                }
                catch (Exception)
                {
                    return new String[0];
                }
            }

            /// <summary>
            /// Vetoes the one file name compared below, in any letter case and at any depth. Under
            /// cleanInternal, the recorded subdirectory holding that file is then kept as well.
            /// </summary>
            public override bool canRemoveFile(string file)
            {
                var name = Path.GetFileName(file);
                // Only the file name is compared, so the folder it sits in does not matter. Every
                // other file falls through to the base, which allows it.
                if (name.Equals("parallels.log", StringComparison.InvariantCultureIgnoreCase))
                    return false;

                return base.canRemoveFile(file);
            }

            public override CleanItemsType ItemType
            {
                get { return CleanItemsType.SystemLogs; }
            }
        }
        #endregion

        public class ITunesTempFilesCleaner : FoldersCleaner
        {
            public override CleanItemsType ItemType
            {
                get { return CleanItemsType.iTunesTempFiles; }
            }

            /// <summary>
            /// Fixed folders under the music, roaming and local application data folders; any may
            /// be absent, which the base scan tolerates.
            /// </summary>
            public override string[] getFoldersList()
            {
                try
                {
                    return new[] 
                    {                                
                        Environment.GetFolderPath(Environment.SpecialFolder.MyMusic) + @"\iTunes\Album Artwork\Cache",
                        Environment.GetFolderPath(Environment.SpecialFolder.MyMusic) + @"\iTunes\Previous iTunes Libraries",
                        Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + @"\Apple Computer\iTunes\iPhone Updater Logs",
                        Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + @"\Apple Computer\iTunes\Cookies",
                        Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + @"\Apple Computer\Logs",
                        Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + @"\Apple Computer\iTunes\SubscriptionPlayCache",
                        Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + @"\Apple Computer\iTunes\fsCachedData"
                    };
                }
                catch (Exception)
                {
                    return new String[0];
                }
            }
        }

        
        public class MobileApplicationCleaner : FoldersCleaner
        {
            public override CleanItemsType ItemType
            {
                get { return CleanItemsType.MobileApplications; }
            }

            /// <summary>
            /// A single fixed folder under the music folder; each top-level subfolder inside it is
            /// deleted whole when none of its files fail.
            /// </summary>
            public override string[] getFoldersList()
            {
                try
                {
                    return new[] 
                    {                                
                        Environment.GetFolderPath(Environment.SpecialFolder.MyMusic) + @"\iTunes\iTunes Media\Mobile Applications"
                    };
                }
                catch (Exception)
                {
                    return new String[0];
                }
            }
        }
        
        public class iOSDeviceBackupsCleaner : FoldersCleaner
        {
            public override CleanItemsType ItemType
            {
                get { return CleanItemsType.iOSDeviceBackups; }
            }

            /// <summary>
            /// Each backup's top-level folder is recorded as a subdirectory, so a backup is removed
            /// whole when none of its files fail.
            /// </summary>
            public override string[] getFoldersList()
            {
                try
                {
                    return new[] 
                    {                                
                        Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + @"\Apple Computer\MobileSync\Backup"
                    };
                }
                catch (Exception)
                {
                    return new String[0];
                }
            }
        }

        public class OldiOSsoftwareUpdatesCleaner : FoldersCleaner
        {
            public override CleanItemsType ItemType
            {
                get { return CleanItemsType.OldiOSsoftwareUpdates; }
            }

            /// <summary>
            /// Three fixed update folders under roaming application data, each scanned the same
            /// way.
            /// </summary>
            public override string[] getFoldersList()
            {
                try
                {
                    return new[] 
                    {                                
                        Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + @"\Apple Computer\iTunes\iPhone Software Updates",
                        Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + @"\Apple Computer\iTunes\iPad Software Updates",
                        Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + @"\Apple Computer\iTunes\iPod Software Updates"
                    };
                }
                catch (Exception)
                {
                    return new String[0];
                }
            }
        }
        public class DownloadsFolderCleaner : FoldersCleaner
        {
            /// <summary>
            /// Path.Combine adds the separator, giving "&lt;profile&gt;\Downloads".
            /// </summary>
            public override string[] getFoldersList()
            {
                return new[] { System.IO.Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.UserProfile), "Downloads") };
            }

            /// <summary>
            /// As with the user-temp cleaner, there is no name filter, so every file in Downloads
            /// is scanned and deleted.
            /// </summary>
            public override void getSkipFiles()
            {
                // For Downloads Folder clean we don't need any filters  
            }

            public override CleanItemsType ItemType
            {
                get { return CleanItemsType.DownloadsFolder; }
            }
        }
        #endregion Types

        #region Fields
        /// <summary>
        /// Lower bound of the random delay in milliseconds; generateDelay adds up to 1000 ms to it.
        /// </summary>
        internal const Double MIN_DELAY = 2000;
        internal const Double MAX_DELAY = 3000;

        /// <summary>
        /// Files recorded by the last calculation, each with its path and size. cleanInternal
        /// deletes from this list.
        /// </summary>
        public List<FileDetails> _files;
        /// <summary>
        /// Immediate subdirectories of the scanned folders. FoldersCleaner.cleanInternal deletes
        /// them whole and then clears the list.
        /// </summary>
        public List<FileDetails> _directories;
        /// <summary>
        /// One generator shared by every cleaner instance.
        /// </summary>
        static Random _random = new Random();
        /// <summary>
        /// Backing field of CleanedSize; it is read and written only under _guard.
        /// </summary>
        long _cleanedSize;
        #endregion Fields

        #region Properties
        // Describes item in ToolBoxPd list on Main Window
        public abstract CleanItemsType ItemType { get; }

        /// <summary>
        /// Cleans the files and directories found by the calculation
        /// </summary>
        public abstract void cleanInternal();

        /// <summary>
        /// True while cleaning is in progress
        /// </summary>
        public bool CleaningInProgress { get; protected set; }
        public event Action CleanFinished;
        public event Action CleanProgress;

        /// <summary>
        /// True if the cleaner has files to clean
        /// </summary>
        public Boolean ContainsFiles
        {
            // Null lists count as empty; otherwise the result is true when either list has an
            // entry with a positive size.
            get
            {
                var hasFiles = false;
                var hasDir   = false;
                if (Files == null && Directories == null)
                {
                    return false;
                }
                if (Files != null)
                {
                    hasFiles = Files.Any(x => x.Size > 0);
                }
                if (Directories != null)
                {
                    hasDir = Directories.Any(x => x.Size > 0);
                }
                return hasFiles || hasDir;
            }
        }

        /// <summary>
        /// Guarded by _guard because cleanInternal updates it on the worker thread started by
        /// clean().
        /// </summary>
        public long CleanedSize
        {            
            get
            {
                lock (_guard)
                {
                    return _cleanedSize;
                }
            }
            protected set
            {
                lock (_guard)
                {
                    _cleanedSize = value;
                }
            }
        }
        /// <summary>
        /// Never negative: with Size 500 and CleanedSize 600 it returns 0.
        /// </summary>
        public long RemainedSize
        {
            get { return Math.Max(0, Size - CleanedSize); }
        }

        internal Boolean IsEnabled { get; set; }
        public List<FileDetails> Directories
        {
            get
            {
                return _directories;
            }
        }
        public List<FileDetails> Files
        {
            get
            {
                return _files;
            }
        }
        #endregion Properties

        #region Public methods
        /// <summary>
        /// Default for cleaners with no folder list; FoldersCleaner overrides it and
        /// IsFolderListOnSystemDisk.
        /// </summary>
        public virtual Boolean IsFolderListEmpty()
        {
            return false;
        }

        public virtual Boolean IsFolderListOnSystemDisk()
        {
            return false;
        }
        #endregion Public methods

        #region Protected methods

        /// <summary>
        /// What to do after cleaning finished (in fact finished, even if errors occured)
        /// </summary>
        protected virtual void onCleanFinished()
        {
            // finishWork runs first and the flag is cleared before the event is queued, so
            // handlers see CleaningInProgress as false.
            finishWork();

            CleaningInProgress = false;

            // The event is raised through Utils.execInDispatcher rather than directly on the
            // cleaning thread. Copying the delegate to a local first means a handler removed after
            // the null test cannot cause a null call.
            Utils.execInDispatcher(() => 
            {
                var h = CleanFinished; //avoid racing condition
                if (h != null) {
                    h();
                }
            });
        }

        /// <summary>
        /// FoldersCleaner.cleanInternal raises this once per deleted file, dispatched the same way
        /// as CleanFinished.
        /// </summary>
        protected virtual void onCleanProgress()
        {
            Utils.execInDispatcher(() => 
            {
                var h = CleanProgress; //avoid racing condition
                if (h != null) {
                    h();
                }
            });
        }

        /// <summary>
        /// Starts cleanInternal on a new thread and returns at once. The flag is set before the
        /// thread starts, so it reads true as soon as clean returns; the onCleanFinished call at
        /// the end of cleanInternal clears it.
        /// </summary>
        public virtual void clean() {
            lock (_workGuard) {
                try{
                    CleaningInProgress = true;
                    _workingThread = new Thread(o => {
                        cleanInternal();
                    });
                    _workingThread.Start();                    
                }
                catch{
                    // Clears the flag again if creating or starting the thread throws, since
                    // onCleanFinished would then never run.
                    CleaningInProgress = false;
                }
            }
            
        }

        /// <summary>
        /// The result lies in [2000, 3000) ms because NextDouble is in [0, 1); for example, 0.4
        /// gives 2400 ms.
        /// </summary>
        protected virtual TimeSpan generateDelay()
        {
            return TimeSpan.FromMilliseconds(_random.NextDouble() * 1000 + MIN_DELAY);
        }
        #endregion Protected methods
    }
}
