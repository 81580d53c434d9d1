namespace CleanDriveCommon
{
    /// <summary>A file or folder a cleaner found: its full path, its folder and its size in bytes.</summary>
    public class FileDetails
    {
        public FileDetails(string parentDir, string fullName, long size, bool isDirectory)
        {
            Parent = parentDir?.ToLower();
            Name = fullName;
            NameLowCase = fullName?.ToLower();
            Size = size;
            IsDirectory = isDirectory;
        }

        /// <summary>Full path.</summary>
        public string Name { get; }

        public string NameLowCase { get; }

        /// <summary>The containing folder's full path in lower case; null for a top-level folder.</summary>
        public string Parent { get; }

        public long Size { get; set; }

        public bool IsDirectory { get; }
    }
}
