using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using ToolboxCommon;
using Color = System.Windows.Media.Color;

namespace MeasureColor
{
    /// <summary>
    /// Copies a small block of the screen into a bitmap that an Image can show, and gives the
    /// colour of the block's centre pixel.
    /// </summary>
    class ScreenCapturer
    {
        readonly int _width;
        readonly int _height;
        readonly WriteableBitmap _image;
        readonly Bitmap _buffer;

        public ScreenCapturer(int w, int h)
        {
            _width = w;
            _height = h;
            _image = new WriteableBitmap(w, h, 96, 96, PixelFormats.Bgr32, null);
            _buffer = new Bitmap(w, h, System.Drawing.Imaging.PixelFormat.Format32bppRgb);
        }

        public ImageSource ImageSource => _image;

        public Color CenterColor { get; private set; }

        /// <summary>Reads the block whose top-left corner is at (x, y) in screen pixels.</summary>
        public void copyScreen(int x, int y)
        {
            try
            {
                using (Graphics g = Graphics.FromImage(_buffer))
                    g.CopyFromScreen(x, y, 0, 0, new System.Drawing.Size(_width, _height));

                BitmapData data = _buffer.LockBits(new Rectangle(0, 0, _width, _height), ImageLockMode.ReadOnly, _buffer.PixelFormat);
                try
                {
                    _image.WritePixels(new Int32Rect(0, 0, _width, _height), data.Scan0, data.Stride * _height, data.Stride);
                }
                finally
                {
                    _buffer.UnlockBits(data);
                }
                System.Drawing.Color c = _buffer.GetPixel(_width / 2, _height / 2);
                CenterColor = Color.FromRgb(c.R, c.G, c.B);
            }
            catch (Exception e)
            {
                Logging.PTLog("Failed to copy the screen at {0},{1}: {2}", x, y, e.Message);
            }
        }
    }
}
