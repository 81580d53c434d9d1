using System;
using System.Globalization;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace ToolboxCommon
{
    public static partial class Utils
    {
        /// <summary>A countdown's time as the user reads it: m:ss, or h:mm:ss from an hour up.</summary>
        public static string formatTime(TimeSpan time)
        {
            if (time < TimeSpan.Zero)
                time = TimeSpan.Zero;
            return time.TotalHours >= 1
                ? string.Format(CultureInfo.InvariantCulture, "{0}:{1:00}:{2:00}", (int)time.TotalHours, time.Minutes, time.Seconds)
                : string.Format(CultureInfo.InvariantCulture, "{0}:{1:00}", (int)time.TotalMinutes, time.Seconds);
        }

        /// <summary>
        /// The time left of a countdown as a pie <paramref name="height"/> across: the whole disc at
        /// <paramref name="fraction"/> 0 (nothing elapsed), the part still left clockwise from the
        /// top after that, nothing at 1.
        /// </summary>
        public static StreamGeometry prepareCountdownShape(double fraction, int height)
        {
            fraction = Math.Max(0, Math.Min(1, fraction));
            double r = height / 2.0;
            Point onCircle(double turn) => new Point(r + r * Math.Sin(turn * 2 * Math.PI), r - r * Math.Cos(turn * 2 * Math.PI));

            var geometry = new StreamGeometry();
            using (StreamGeometryContext ctx = geometry.Open())
            {
                if (fraction <= 0)
                {
                    ctx.BeginFigure(onCircle(0), true, true);
                    ctx.ArcTo(onCircle(0.5), new Size(r, r), 0, false, SweepDirection.Clockwise, true, false);
                    ctx.ArcTo(onCircle(0), new Size(r, r), 0, false, SweepDirection.Clockwise, true, false);
                }
                else if (fraction < 1)
                {
                    ctx.BeginFigure(new Point(r, r), true, true);
                    ctx.LineTo(onCircle(fraction), true, false);
                    ctx.ArcTo(onCircle(1), new Size(r, r), 0, 1 - fraction > 0.5, SweepDirection.Clockwise, true, false);
                }
            }
            return geometry;
        }

        /// <summary>
        /// The tool's icon for the agent while a countdown runs: <paramref name="back"/> with the
        /// part left (<paramref name="fraction"/>, 0–1) as a pie in <paramref name="brush"/> and
        /// <paramref name="text"/> over it. The text is laid out for <paramref name="pixelsPerDip"/>,
        /// which the caller keeps from its window, so the icon is still drawn once the window is closed.
        /// </summary>
        public static BitmapSource prepareProgressImage(double pixelsPerDip, ImageSource back, double fraction, float dpi, Brush brush, string text)
        {
            double width = back?.Width > 0 ? back.Width : 32, height = back?.Height > 0 ? back.Height : 32;
            var visual = new DrawingVisual();
            using (DrawingContext dc = visual.RenderOpen())
            {
                if (back != null)
                    dc.DrawImage(back, new Rect(0, 0, width, height));
                if (fraction > 0 && fraction < 1)
                {
                    Geometry left = prepareCountdownShape(1 - fraction, (int)Math.Min(width, height));
                    dc.PushOpacity(0.6);
                    dc.DrawGeometry(brush, null, left);
                    dc.Pop();
                }
                if (!string.IsNullOrEmpty(text))
                {
                    var formatted = new FormattedText(text, CultureInfo.CurrentUICulture, FlowDirection.LeftToRight, new Typeface("Segoe UI"), height / 3, Brushes.Black,
                        pixelsPerDip > 0 ? pixelsPerDip : dpi / 96.0);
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
