/*
 * Lets the user mark a rectangle on an image for cropping. The selection is kept in _rect as
 * fractions of the control's size. refreshGrips turns those fractions into canvas positions for
 * the blue rectangle and eight SelectionGrip handles, and tryMoveGrip turns a dragged point back
 * into fractions. The grips call back into setMode and tryMoveGrip, while SelectedImage maps the
 * same fractions onto the bitmap's pixels, so the on-screen size never enters the crop.
 */
namespace RecognizeText
{
    using System;
    using System.Collections.Generic;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media;
    using System.Windows.Media.Imaging;
    using System.Windows.Shapes;

    /// <summary>
    /// Shows an image with a selection rectangle over it and a grip on each corner and side. The
    /// selection starts as the whole image; dragging a grip narrows it.
    /// </summary>
    internal class ImageSelector : Grid
    {
        /// <summary>
        /// None hides the rectangle and the grips; ResizeRect shows every grip; Resizing shows only
        /// the grip whose IsInDrag is set.
        /// </summary>
        internal enum Modes
        {
            None,
            ResizeRect,
            Resizing,
        }

        /// <summary>
        /// Smallest width and height, in on-screen device-independent units, that a drag may leave
        /// the selection.
        /// </summary>
        private const double MinSelection = 8;

        private readonly Image _image = new Image { Stretch = Stretch.Uniform };
        private readonly Rectangle _selection = new Rectangle { Stroke = Brushes.DodgerBlue, StrokeThickness = 1, Fill = new SolidColorBrush(Color.FromArgb(40, 30, 144, 255)) };
        private readonly List<SelectionGrip> _grips = new List<SelectionGrip>();
        // The selection in fractions of the image, so it keeps its place when the control is resized.
        private Rect _rect = new Rect(0, 0, 1, 1);
        private Modes _mode = Modes.None;

        internal double GripsSize { get; } = 10;
        internal Brush GripsBackground { get; } = Brushes.White;
        internal Brush GripsStroke { get; } = Brushes.DodgerBlue;
        internal Canvas Canvas { get; } = new Canvas { ClipToBounds = false };

        internal ImageSelector()
        {
            // Centered, the grid shrinks to the uniformly stretched image, so ActualWidth and
            // ActualHeight match the picture and fractions of them land on it.
            HorizontalAlignment = HorizontalAlignment.Center;
            VerticalAlignment = VerticalAlignment.Center;
            Children.Add(_image);
            Children.Add(Canvas);
            Canvas.Children.Add(_selection);
            // One grip per GripTypes value from TopLeft up to, but not including, MAX; the
            // switches below give each grip its place.
            for (var type = SelectionGrip.GripTypes.TopLeft; type < SelectionGrip.GripTypes.MAX; type++)
                _grips.Add(new SelectionGrip(this, type));
            // Sizes change with the window, so the fractions are laid out again on every resize.
            SizeChanged += (s, e) => refreshGrips();
            setMode(Modes.None);
        }

        internal BitmapSource Source
        {
            get => _image.Source as BitmapSource;
            set
            {
                _image.Source = value;
                // A new image always starts with the whole picture selected.
                _rect = new Rect(0, 0, 1, 1);
                setMode(value == null ? Modes.None : Modes.ResizeRect);
                refreshGrips();
            }
        }

        /// <summary>True when the selection is narrower than the whole image.</summary>
        internal bool HasSelection => Source != null && _rect != new Rect(0, 0, 1, 1);

        /// <summary>The selected part of the image in its own pixels.</summary>
        internal BitmapSource SelectedImage
        {
            get
            {
                BitmapSource source = Source;
                if (source == null)
                    return null;
                // Example: a 200-pixel-wide bitmap with _rect.X 0.25 and width 0.5 gives x 50 and
                // w 100. The Min keeps x plus w inside the bitmap after rounding, and the Max
                // stops a zero-sized crop.
                int x = (int)Math.Round(_rect.X * source.PixelWidth);
                int y = (int)Math.Round(_rect.Y * source.PixelHeight);
                int w = Math.Max(1, Math.Min(source.PixelWidth - x, (int)Math.Round(_rect.Width * source.PixelWidth)));
                int h = Math.Max(1, Math.Min(source.PixelHeight - y, (int)Math.Round(_rect.Height * source.PixelHeight)));
                return new CroppedBitmap(source, new Int32Rect(x, y, w, h));
            }
        }

        internal void setMode(Modes mode)
        {
            _mode = mode;
            _selection.Visibility = mode == Modes.None ? Visibility.Collapsed : Visibility.Visible;
            foreach (SelectionGrip grip in _grips)
                grip.IsVisible = mode == Modes.ResizeRect || (mode == Modes.Resizing && grip.IsInDrag);
        }

        /// <summary>Moves the edges the grip stands for to the point, keeping the selection inside the image.</summary>
        internal void tryMoveGrip(SelectionGrip grip, Point point)
        {
            // Before the first layout the size is zero and no fraction can be formed, so the drag
            // is ignored.
            double width = ActualWidth, height = ActualHeight;
            if (width <= 0 || height <= 0)
                return;
            double left = _rect.Left * width, top = _rect.Top * height, right = _rect.Right * width, bottom = _rect.Bottom * height;
            // The point is clamped to the control, so the selection cannot leave the image.
            double x = Math.Max(0, Math.Min(width, point.X));
            double y = Math.Max(0, Math.Min(height, point.Y));

            switch (grip.GripType)
            {
                case SelectionGrip.GripTypes.TopLeft: left = x; top = y; break;
                case SelectionGrip.GripTypes.Top: top = y; break;
                case SelectionGrip.GripTypes.TopRight: right = x; top = y; break;
                case SelectionGrip.GripTypes.Right: right = x; break;
                case SelectionGrip.GripTypes.BottomRight: right = x; bottom = y; break;
                case SelectionGrip.GripTypes.Bottom: bottom = y; break;
                case SelectionGrip.GripTypes.BottomLeft: left = x; bottom = y; break;
                case SelectionGrip.GripTypes.Left: left = x; break;
            }
            // This check also rejects crossed edges, since their difference is negative. Example:
            // in a 400-wide control with left at 100, dragging the Right grip to 105 leaves 5,
            // which is under MinSelection, so _rect keeps its old value.
            if (right - left < MinSelection || bottom - top < MinSelection)
                return;
            // Stored back as fractions: a left edge at 100 of 400 becomes 0.25.
            _rect = new Rect(left / width, top / height, (right - left) / width, (bottom - top) / height);
            refreshGrips();
        }

        /// <summary>Puts the rectangle and the grips where the selection is now.</summary>
        internal void refreshGrips()
        {
            double left = _rect.Left * ActualWidth, top = _rect.Top * ActualHeight;
            double right = _rect.Right * ActualWidth, bottom = _rect.Bottom * ActualHeight;
            Canvas.SetLeft(_selection, left);
            Canvas.SetTop(_selection, top);
            _selection.Width = right - left;
            _selection.Height = bottom - top;

            double midX = (left + right) / 2, midY = (top + bottom) / 2;
            foreach (SelectionGrip grip in _grips)
            {
                switch (grip.GripType)
                {
                    case SelectionGrip.GripTypes.TopLeft: grip.Center = new Point(left, top); break;
                    case SelectionGrip.GripTypes.Top: grip.Center = new Point(midX, top); break;
                    case SelectionGrip.GripTypes.TopRight: grip.Center = new Point(right, top); break;
                    case SelectionGrip.GripTypes.Right: grip.Center = new Point(right, midY); break;
                    case SelectionGrip.GripTypes.BottomRight: grip.Center = new Point(right, bottom); break;
                    case SelectionGrip.GripTypes.Bottom: grip.Center = new Point(midX, bottom); break;
                    case SelectionGrip.GripTypes.BottomLeft: grip.Center = new Point(left, bottom); break;
                    case SelectionGrip.GripTypes.Left: grip.Center = new Point(left, midY); break;
                }
            }
        }
    }
}
