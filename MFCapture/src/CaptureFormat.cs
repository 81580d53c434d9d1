/*
 * Holds the frame layout that native setupFormat fills in through a ref parameter; the fields
 * before wpfFormat come from native code, and wpfFormat is derived from format by validateFormats.
 */
using System.Windows.Media;

namespace MFCapture
{
	public struct CaptureFormat
	{
		#region public
		public int width;			// width of frame
		public int height;			// height of frame
		public int stride;			// number of bytes per row. zero value signals invalid format!
		public int bytesPerPixel;	// bytes per pixel
		public int flipped;			// vertically flipped
		public WpfSupportedFormats format;	// WPF BMP format (matches EFrameFormat)
		#endregion

		// for setting up WPF bitmap
		public PixelFormat wpfFormat;

		public bool IsValid { get { return stride != 0; } }


		/// <summary>
		/// Only width, height and stride are cleared; the other fields keep earlier values until
		/// native code overwrites them.
		/// </summary>
		internal void reset()
		{
			width = height = stride = 0;
		}

		/// <summary>
		/// A format value outside the five cases leaves wpfFormat as it was.
		/// </summary>
		internal void validateFormats()
		{
			switch (format)
			{
				case WpfSupportedFormats.FMT_RGB555: wpfFormat = PixelFormats.Bgr555; break;
				case WpfSupportedFormats.FMT_RGB565: wpfFormat = PixelFormats.Bgr565; break;
				case WpfSupportedFormats.FMT_RGB24: wpfFormat = PixelFormats.Bgr24; break;
				case WpfSupportedFormats.FMT_RGB32: wpfFormat = PixelFormats.Bgr32; break;
				case WpfSupportedFormats.FMT_ARGB32: wpfFormat = PixelFormats.Bgra32; break;
			}
		}
	}
}
