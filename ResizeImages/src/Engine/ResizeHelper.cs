/*
 * Turns a list of dropped paths into the image files among them, recognised by extension.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace ResizeImages
{
	public static class ResizeHelper
	{
		static readonly string[] ImageExtensions = { ".jpg", ".jpeg", ".jpe", ".png", ".bmp", ".gif", ".tif", ".tiff" };

		/// <summary>
		/// The check ignores case through ToLowerInvariant. A path without an extension yields an
		/// empty string and is rejected.
		/// </summary>
		internal static bool isImageFile(string path) => ImageExtensions.Contains(Path.GetExtension(path).ToLowerInvariant());

		/// <summary>The image files among the dropped items, folders searched with all their subfolders.</summary>
		public static List<string> ExtractImagesFromFolderRecursively(List<string> items)
		{
			var files = new List<string>();
			foreach (string item in items)
			{
				try
				{
					// Each folder's files are sorted by name without regard to case. An item that
					// fails to list is logged and skipped, and the rest still go through.
					if (Directory.Exists(item))
						files.AddRange(Directory.EnumerateFiles(item, "*", SearchOption.AllDirectories).Where(isImageFile).OrderBy(f => f, StringComparer.OrdinalIgnoreCase));
					else if (File.Exists(item) && isImageFile(item))
						files.Add(item);
				}
				catch (Exception ex)
				{
					ToolboxCommon.Logging.PTLog("Failed to list {0}: {1}", item, ex.Message);
				}
			}
			// Removes repeats, such as a file dropped and also found in a dropped folder, keeping
			// the first one's place.
			return files.Distinct(StringComparer.OrdinalIgnoreCase).ToList();
		}
	}
}
