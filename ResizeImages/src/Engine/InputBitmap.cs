using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;

namespace ResizeImages
{
	/// <summary>
	/// One image the user added: its size on disk and in pixels, read from the file's header, and
	/// the size its output is estimated to have with the current settings.
	/// </summary>
	public class InputBitmap
	{
		public string Path { get; }

		/// <summary>False when the file could not be read as an image.</summary>
		public bool IsValid { get; }

		public int Width { get; }
		public int Height { get; }

		/// <summary>The file's format; null when invalid.</summary>
		public ImageFormat Format { get; }

		/// <summary>Bytes on disk.</summary>
		public long Size { get; }

		/// <summary>Estimated bytes of the output; the file's own size until a worker estimates it.</summary>
		public long NewSize { get; internal set; }

		internal InputBitmap(string path)
		{
			Path = path;
			try
			{
				Size = NewSize = new FileInfo(path).Length;
				using (var stream = File.OpenRead(path))
				using (var image = Image.FromStream(stream, false, false))
				{
					Width = image.Width;
					Height = image.Height;
					Format = new ImageFormat(image.RawFormat.Guid);
				}
				IsValid = true;
			}
			catch (Exception ex)
			{
				ToolboxCommon.Logging.PTLog("Not an image: {0}: {1}", path, ex.Message);
			}
		}
	}

	/// <summary>Every image added since the list was last cleared, valid or not.</summary>
	public static class InputBitmaps
	{
		static readonly Dictionary<string, InputBitmap> _items = new Dictionary<string, InputBitmap>(StringComparer.OrdinalIgnoreCase);

		public static int Count
		{
			get { lock (_items) return _items.Count; }
		}

		public static int InvalidCount
		{
			get { lock (_items) return _items.Values.Count(b => !b.IsValid); }
		}

		internal static IList<InputBitmap> Valid
		{
			get { lock (_items) return _items.Values.Where(b => b.IsValid).ToList(); }
		}

		/// <summary>Reads the image once; a path added again gives the same item.</summary>
		internal static InputBitmap add(string path)
		{
			lock (_items)
			{
				if (_items.TryGetValue(path, out var existing))
					return existing;
			}
			var bitmap = new InputBitmap(path);
			lock (_items)
				_items[path] = bitmap;
			return bitmap;
		}

		internal static InputBitmap get(string path)
		{
			lock (_items)
				return path != null && _items.TryGetValue(path, out var bitmap) ? bitmap : null;
		}

		internal static void remove(string path)
		{
			lock (_items)
				_items.Remove(path);
		}

		internal static void clear()
		{
			lock (_items)
				_items.Clear();
		}
	}
}
