using System.Diagnostics;
using System.Globalization;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace ToolboxCommon
{
    public static partial class Utils
    {
        /// <summary>The tool's icon with a progress bar of the given fraction (0–1) drawn along its bottom.</summary>
        public static BitmapSource prepareProgressImage(Visual visual, ImageSource icon, double fraction, int dpi = 96, Brush barBrush = null, string text = null)
        {
            const int size = 32;
            var drawing = new DrawingVisual();
            using (DrawingContext dc = drawing.RenderOpen())
            {
                if (icon != null)
                    dc.DrawImage(icon, new Rect(0, 0, size, size));
                if (!double.IsNaN(fraction) && fraction > 0)
                {
                    dc.DrawRectangle(Brushes.Black, null, new Rect(0, size - 6, size, 6));
                    dc.DrawRectangle(barBrush ?? Brushes.White, null, new Rect(1, size - 5, (size - 2) * System.Math.Min(fraction, 1), 4));
                }
                if (!string.IsNullOrEmpty(text))
                    dc.DrawText(new FormattedText(text, CultureInfo.CurrentUICulture, FlowDirection.LeftToRight, new Typeface("Segoe UI"), 10, barBrush ?? Brushes.White, 1), new Point(1, 1));
            }
            var bitmap = new RenderTargetBitmap(size * dpi / 96, size * dpi / 96, dpi, dpi, PixelFormats.Pbgra32);
            bitmap.Render(drawing);
            bitmap.Freeze();
            return bitmap;
        }

        /// <summary>Opens Explorer with the file selected (or the folder itself).</summary>
        public static void showFileInExplorer(string path)
        {
            try
            {
                Process.Start("explorer.exe", System.IO.Directory.Exists(path) ? "\"" + path + "\"" : "/select,\"" + path + "\"");
            }
            catch (System.Exception e)
            {
                Logging.PTLog("Cannot show {0} in Explorer: {1}", path, e.Message);
            }
        }
    }
}
