using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace ToolboxCommon
{
    public static partial class Utils
    {
        /// <summary>The folder the tool runs from, where its helper programs (7z.exe) lie.</summary>
        public static string getInstallLocation() => AppDomain.CurrentDomain.BaseDirectory;

        [DllImport("user32.dll")]
        static extern int GetSystemMetrics(int index);

        const int SM_SHUTTINGDOWN = 0x2000;

        /// <summary>True while Windows is shutting down or the user is logging off.</summary>
        public static bool inShutdownStarted() => GetSystemMetrics(SM_SHUTTINGDOWN) != 0;

        /// <summary>Runs the action on the UI thread once the time has passed.</summary>
        public static void performActionAfterTimeout(int milliseconds, Action action)
        {
            Task.Delay(milliseconds).ContinueWith(_ => execInDispatcher(action));
        }

        /// <summary>Opens Explorer on the folder holding the item, with the item selected.</summary>
        public static void showFileInExplorer(string path)
        {
            try
            {
                Process.Start("explorer.exe", "/select,\"" + path + "\"");
            }
            catch (Exception e)
            {
                Logging.PTLog("Failed to show {0} in Explorer: {1}", path, e.Message);
            }
        }

        /// <summary>
        /// The tool's icon with its progress: <paramref name="back"/> drawn at its size with a bar
        /// along the bottom filled to <paramref name="fraction"/> (0–1) in <paramref name="brush"/>
        /// (green when null), and <paramref name="text"/> in the middle when given.
        /// </summary>
        public static BitmapSource prepareProgressImage(FrameworkElement owner, ImageSource back, double fraction, int dpi = 96, Brush brush = null, string text = null)
        {
            double width = back?.Width > 0 ? back.Width : 32, height = back?.Height > 0 ? back.Height : 32;
            fraction = Math.Max(0, Math.Min(1, fraction));
            var visual = new DrawingVisual();
            using (DrawingContext dc = visual.RenderOpen())
            {
                if (back != null)
                    dc.DrawImage(back, new Rect(0, 0, width, height));
                double barHeight = Math.Max(2, height / 8);
                dc.DrawRectangle(new SolidColorBrush(Color.FromArgb(160, 0, 0, 0)), null, new Rect(0, height - barHeight, width, barHeight));
                dc.DrawRectangle(brush ?? Brushes.LimeGreen, null, new Rect(0, height - barHeight, width * fraction, barHeight));
                if (!string.IsNullOrEmpty(text))
                {
                    double pixelsPerDip = owner != null ? VisualTreeHelper.GetDpi(owner).PixelsPerDip : dpi / 96.0;
                    var formatted = new FormattedText(text, CultureInfo.CurrentUICulture, FlowDirection.LeftToRight, new Typeface("Segoe UI"), height / 3, Brushes.Black, pixelsPerDip);
                    dc.DrawText(formatted, new Point((width - formatted.Width) / 2, (height - formatted.Height) / 2));
                }
            }
            var bitmap = new RenderTargetBitmap((int)Math.Ceiling(width * dpi / 96.0), (int)Math.Ceiling(height * dpi / 96.0), dpi, dpi, PixelFormats.Pbgra32);
            bitmap.Render(visual);
            bitmap.Freeze();
            return bitmap;
        }
    }
}
