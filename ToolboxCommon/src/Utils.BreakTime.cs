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
    }
}
