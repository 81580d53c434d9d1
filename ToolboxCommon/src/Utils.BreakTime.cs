using System;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace ToolboxCommon
{
    public static partial class Utils
    {
        /// <summary>The visual's DPI as a scale (1 = 96 dpi), or as dots per inch.</summary>
        public static double getDpi(Visual visual, bool asScale)
        {
            double scale = VisualTreeHelper.GetDpi(visual).DpiScaleX;
            return asScale ? scale : scale * 96;
        }

        /// <summary>The icon's frame closest to the size, the larger one first.</summary>
        public static ImageSource loadIconFrame(IconBitmapDecoder decoder, double size)
        {
            return decoder.Frames.OrderBy(f => Math.Abs(f.PixelWidth - size)).ThenByDescending(f => f.PixelWidth).FirstOrDefault();
        }

        /// <summary>The icon with a ring over it filled in the brush as far as the progress (0..1).</summary>
        public static ImageSource prepareProgressImage(Visual visual, ImageSource icon, double progress, int dpi, Brush brush)
        {
            double size = icon.Width;
            var visualIcon = new DrawingVisual();
            using (DrawingContext dc = visualIcon.RenderOpen())
            {
                dc.DrawImage(icon, new Rect(0, 0, size, size));
                progress = Math.Max(0, Math.Min(1, progress));
                var pen = new Pen(brush, size / 10);
                double r = size / 2 - pen.Thickness / 2;
                var center = new Point(size / 2, size / 2);
                if (progress >= 1)
                    dc.DrawEllipse(null, pen, center, r, r);
                else if (progress > 0)
                {
                    double angle = 2 * Math.PI * progress - Math.PI / 2;
                    var figure = new PathFigure { StartPoint = new Point(center.X, center.Y - r) };
                    figure.Segments.Add(new ArcSegment(new Point(center.X + r * Math.Cos(angle), center.Y + r * Math.Sin(angle)), new Size(r, r), 0, progress > 0.5, SweepDirection.Clockwise, true));
                    dc.DrawGeometry(null, pen, new PathGeometry(new[] { figure }));
                }
            }
            int pixels = (int)Math.Ceiling(size * dpi / 96);
            var bitmap = new RenderTargetBitmap(pixels, pixels, dpi, dpi, PixelFormats.Pbgra32);
            bitmap.Render(visualIcon);
            bitmap.Freeze();
            return bitmap;
        }
    }
}
