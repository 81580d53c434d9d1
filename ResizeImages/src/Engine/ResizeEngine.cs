using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;

namespace ResizeImages
{
	/// <summary>What one resize asks for.</summary>
	public class ResizeSettings
	{
		public ResizeImageFormat Format;
		public bool KeepProportions;
		/// <summary>Target pixels; 0 keeps the side (or, with proportions kept, follows the other).</summary>
		public int Width;
		public int Height;
		/// <summary>Target file size in KB (1 KB = 1000 bytes), used in FileSize mode.</summary>
		public int SizeInKb;
		public bool KeepMetadata;
		public ResizingMode Mode;

		/// <summary>True when the output would be the input itself.</summary>
		internal bool IsIdentity => Format == ResizeImageFormat.Original && Width <= 0 && Height <= 0 && (Mode == ResizingMode.ImageSize || SizeInKb <= 0);
	}

	/// <summary>
	/// The image engine of ResizeImages (System.Drawing): the images added, their totals, and the
	/// resizing/re-encoding each worker runs.
	/// </summary>
	public static class ResizeEngine
	{
		const long JpegQuality = 90;

		static readonly HashSet<string> _inUI = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

		#region images in the list

		public static bool ImageAlreadyInUI(string path)
		{
			lock (_inUI)
				return _inUI.Contains(path);
		}

		public static void MarkImageInUI(string path)
		{
			lock (_inUI)
				_inUI.Add(path);
		}

		public static void RemoveInputBitmap(string path)
		{
			InputBitmaps.remove(path);
			lock (_inUI)
				_inUI.Remove(path);
		}

		public static void RemoveAllInputBitmaps()
		{
			InputBitmaps.clear();
			lock (_inUI)
				_inUI.Clear();
		}

		public static InputBitmap GetInputBitmap(string path) => InputBitmaps.get(path);

		/// <summary>The number of readable images.</summary>
		public static int BitmapCount() => InputBitmaps.Valid.Count;

		/// <summary>KB on disk of the readable images.</summary>
		public static long GetTotalBitmapsSize() => InputBitmaps.Valid.Sum(b => b.Size) / 1000;

		/// <summary>KB the outputs are estimated to take.</summary>
		public static long GetTotalNewBitmapSize() => InputBitmaps.Valid.Sum(b => b.NewSize) / 1000;

		public static void LoadWidthAndHeightFromImage(InputBitmap bitmap, out int width, out int height)
		{
			width = bitmap != null && bitmap.IsValid ? bitmap.Width : -1;
			height = bitmap != null && bitmap.IsValid ? bitmap.Height : -1;
		}

		/// <summary>
		/// The side passed as 0 that keeps the image's proportions with the other; 0 when the
		/// image is unknown.
		/// </summary>
		public static int CalculateAspectRatioWidthHeight(string path, int width, int height)
		{
			var bitmap = InputBitmaps.get(path) ?? new InputBitmap(path);
			if (!bitmap.IsValid || bitmap.Width == 0 || bitmap.Height == 0)
				return 0;
			return height == 0
				? (int)Math.Round((double)width * bitmap.Height / bitmap.Width)
				: (int)Math.Round((double)height * bitmap.Width / bitmap.Height);
		}

		public static ResizeImageFormat getImageFormatFromFilename(string path)
		{
			switch (Path.GetExtension(path ?? string.Empty).ToLowerInvariant())
			{
				case ".png": return ResizeImageFormat.PNG;
				case ".jpg":
				case ".jpeg":
				case ".jpe": return ResizeImageFormat.JPEG;
				case ".tif":
				case ".tiff": return ResizeImageFormat.TIFF;
				default: return ResizeImageFormat.Original;
			}
		}

		#endregion

		#region output folder

		/// <summary>Where each run's outputs go, one new "Converted images" folder per run.</summary>
		public static string ConvertBaseFolder { get; set; } = Path.Combine(Path.GetTempPath(), "ResizeImages");

		static string _currentFolder;
		static bool _newFolderNeeded = true;

		/// <summary>The folder of the current (or last) run.</summary>
		public static string GetConvertedImagesFolder()
		{
			lock (_inUI)
			{
				if (_currentFolder == null)
					_currentFolder = newFolder();
				return _currentFolder;
			}
		}

		/// <summary>The next run writes to a new folder; the running one keeps its own.</summary>
		public static void ResetCurrentConvertFolder()
		{
			lock (_inUI)
				_newFolderNeeded = true;
		}

		/// <summary>The folder a starting run writes to.</summary>
		internal static string beginConversion()
		{
			lock (_inUI)
			{
				if (_newFolderNeeded || _currentFolder == null || !Directory.Exists(_currentFolder))
					_currentFolder = newFolder();
				_newFolderNeeded = false;
				return _currentFolder;
			}
		}

		static string newFolder()
		{
			string folder = ToolboxCommon.FileUtils.createNonDuplicatedFilename(ConvertBaseFolder, Properties.Strings.convertedImgs);
			Directory.CreateDirectory(folder);
			return folder;
		}

		#endregion

		#region resizing

		/// <summary>The bytes the image would take with these settings.</summary>
		internal static long estimateSize(InputBitmap bitmap, ResizeSettings settings)
			=> settings.IsIdentity ? bitmap.Size : process(bitmap, settings).Length;

		/// <summary>Writes the image's output into <paramref name="folder"/> under a free name; returns its path.</summary>
		internal static string resizeToFolder(InputBitmap bitmap, ResizeSettings settings, string folder)
		{
			var format = outputFormat(bitmap, settings.Format);
			string ext = settings.Format == ResizeImageFormat.Original && format.Guid == bitmap.Format.Guid ? Path.GetExtension(bitmap.Path) : extensionOf(format);
			string target = ToolboxCommon.FileUtils.createNonDuplicatedFilename(folder, Path.GetFileNameWithoutExtension(bitmap.Path) + ext);
			if (settings.IsIdentity && settings.KeepMetadata)
				File.Copy(bitmap.Path, target);
			else
				File.WriteAllBytes(target, process(bitmap, settings));
			return target;
		}

		/// <summary>The output's pixel size in ImageSize mode.</summary>
		internal static Size targetSize(InputBitmap bitmap, ResizeSettings settings)
		{
			int w = bitmap.Width, h = bitmap.Height;
			if (settings.Mode == ResizingMode.FileSize)
				return new Size(w, h);
			if (settings.Width > 0 && settings.Height > 0)
			{
				if (!settings.KeepProportions)
					return new Size(settings.Width, settings.Height);
				double scale = Math.Min((double)settings.Width / w, (double)settings.Height / h);
				return new Size(Math.Max(1, (int)Math.Round(w * scale)), Math.Max(1, (int)Math.Round(h * scale)));
			}
			if (settings.Width > 0)
				return new Size(settings.Width, settings.KeepProportions ? Math.Max(1, (int)Math.Round((double)h * settings.Width / w)) : h);
			if (settings.Height > 0)
				return new Size(settings.KeepProportions ? Math.Max(1, (int)Math.Round((double)w * settings.Height / h)) : w, settings.Height);
			return new Size(w, h);
		}

		internal static byte[] process(InputBitmap bitmap, ResizeSettings settings)
		{
			using (var source = Image.FromStream(new MemoryStream(File.ReadAllBytes(bitmap.Path))))
			{
				var format = outputFormat(bitmap, settings.Format);
				if (settings.Mode == ResizingMode.FileSize && settings.SizeInKb > 0)
					return fitFileSize(source, format, settings.SizeInKb * 1000L, settings.KeepMetadata);
				return encode(source, targetSize(bitmap, settings), format, JpegQuality, settings.KeepMetadata);
			}
		}

		/// <summary>
		/// The largest output within <paramref name="maxBytes"/>: the best JPEG quality that fits,
		/// then smaller pixel sizes until it fits (the smallest tried if none does).
		/// </summary>
		static byte[] fitFileSize(Image source, ImageFormat format, long maxBytes, bool keepMetadata)
		{
			bool jpeg = format.Guid == ImageFormat.Jpeg.Guid;
			double scale = 1;
			byte[] data = null;
			for (int attempt = 0; attempt < 12; attempt++)
			{
				var size = new Size(Math.Max(1, (int)Math.Round(source.Width * scale)), Math.Max(1, (int)Math.Round(source.Height * scale)));
				if (jpeg)
				{
					byte[] best = null;
					for (long lo = 10, hi = 95; lo <= hi;)
					{
						long q = (lo + hi) / 2;
						var tried = encode(source, size, format, q, keepMetadata);
						if (tried.Length <= maxBytes) { best = tried; lo = q + 1; }
						else { hi = q - 1; data = tried; }
					}
					if (best != null)
						return best;
				}
				else
				{
					data = encode(source, size, format, JpegQuality, keepMetadata);
					if (data.Length <= maxBytes)
						return data;
				}
				if (size.Width == 1 && size.Height == 1)
					break;
				scale *= Math.Min(0.9, Math.Sqrt((double)maxBytes / data.Length) * 0.95);
			}
			return data;
		}

		static byte[] encode(Image source, Size size, ImageFormat format, long jpegQuality, bool keepMetadata)
		{
			bool jpeg = format.Guid == ImageFormat.Jpeg.Guid;
			using (var target = new Bitmap(size.Width, size.Height, jpeg ? PixelFormat.Format24bppRgb : PixelFormat.Format32bppArgb))
			{
				if (source.HorizontalResolution > 0 && source.VerticalResolution > 0)
					target.SetResolution(source.HorizontalResolution, source.VerticalResolution);
				using (var g = Graphics.FromImage(target))
				using (var attributes = new ImageAttributes())
				{
					if (jpeg)
						g.Clear(Color.White);
					g.InterpolationMode = InterpolationMode.HighQualityBicubic;
					g.PixelOffsetMode = PixelOffsetMode.HighQuality;
					g.CompositingQuality = CompositingQuality.HighQuality;
					g.SmoothingMode = SmoothingMode.HighQuality;
					attributes.SetWrapMode(WrapMode.TileFlipXY);
					g.DrawImage(source, new Rectangle(0, 0, size.Width, size.Height), 0, 0, source.Width, source.Height, GraphicsUnit.Pixel, attributes);
				}
				if (keepMetadata)
				{
					foreach (var item in source.PropertyItems)
					{
						try { target.SetPropertyItem(item); }
						catch (Exception) { }
					}
				}

				var codec = ImageCodecInfo.GetImageEncoders().First(c => c.FormatID == format.Guid);
				using (var stream = new MemoryStream())
				using (var parameters = new EncoderParameters(1))
				{
					parameters.Param[0] = new EncoderParameter(Encoder.Quality, jpegQuality);
					target.Save(stream, codec, jpeg ? parameters : null);
					return stream.ToArray();
				}
			}
		}

		/// <summary>The format written: the chosen one, or the file's own (PNG where there is no encoder for it).</summary>
		static ImageFormat outputFormat(InputBitmap bitmap, ResizeImageFormat format)
		{
			switch (format)
			{
				case ResizeImageFormat.PNG: return ImageFormat.Png;
				case ResizeImageFormat.JPEG: return ImageFormat.Jpeg;
				case ResizeImageFormat.TIFF: return ImageFormat.Tiff;
			}
			var own = bitmap.Format;
			return own != null && ImageCodecInfo.GetImageEncoders().Any(c => c.FormatID == own.Guid) ? own : ImageFormat.Png;
		}

		static string extensionOf(ImageFormat format)
		{
			if (format.Guid == ImageFormat.Jpeg.Guid) return ".jpg";
			if (format.Guid == ImageFormat.Tiff.Guid) return ".tif";
			return ".png";
		}

		#endregion
	}
}
