using System;
using System.IO;

namespace EncryptFiles
{
	/// <summary>A file or folder in the list to encrypt.</summary>
	public class FileItemInfo
	{
		public string FullPath { get; }
		public bool IsDirectory { get; }
		public string Name => Path.GetFileName(FullPath);

		/// <summary>Throws FileNotFoundException when the path names nothing.</summary>
		public FileItemInfo(string path)
		{
			FullPath = Path.GetFullPath(path).TrimEnd('\\', '/');
			IsDirectory = Directory.Exists(FullPath);
			if (!IsDirectory && !File.Exists(FullPath))
				throw new FileNotFoundException(path, path);
		}

		public bool isSame(FileItemInfo other) => string.Equals(FullPath, other.FullPath, StringComparison.OrdinalIgnoreCase);

		/// <summary>The order of the names, case aside.</summary>
		public int compareNameWith(FileItemInfo other) => string.Compare(Name, other.Name, StringComparison.CurrentCultureIgnoreCase);

		public override string ToString() => FullPath;
	}
}
