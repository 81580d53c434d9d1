/*
 * One resize handle of an ImageSelector's selection rectangle. It is a small ellipse on the
 * owner's canvas with a cursor that matches its edge or corner. Pressing captures the mouse and
 * records the offset from the pointer to the grip centre. Moving then asks the owner to place the
 * grip at pointer plus offset. Releasing clears the drag, refreshes the grips, raises this ellipse
 * above the others and returns the owner to ResizeRect mode.
 */
namespace RecognizeText
{
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Windows.Shapes;

    internal class SelectionGrip
    {
        #region Private members

        private ImageSelector _owner;

        /// <summary>
        /// Null when no drag is in progress; during a drag it holds the centre-minus-pointer
        /// offset, stored as a Point.
        /// </summary>
        private Point? _dragStart = null;

        #endregion // Private members

        #region Properties

        internal GripTypes GripType { get; set; }

        internal Ellipse Control { get; } = new Ellipse();

        internal bool IsVisible
        {
            get { return Control.IsVisible; }
            set { Control.Visibility = value ? Visibility.Visible : Visibility.Collapsed; }
        }

        internal Point Center
        {
            get
            {
                // An ellipse at left 10 and top 20 with size 8 has its centre at (14, 24).
                return new Point(
                    Canvas.GetLeft(Control) + Control.Width / 2,
                    Canvas.GetTop(Control) + Control.Height / 2);
            }
            set
            {
                // The inverse of the getter: a centre of (14, 24) with size 8 puts the ellipse at
                // left 10 and top 20.
                Canvas.SetLeft(Control, value.X - Control.Width / 2);
                Canvas.SetTop(Control, value.Y - Control.Height / 2);
            }
        }

        internal bool IsInDrag { get { return _dragStart.HasValue; } }

        #endregion // Properties

        #region Constructors

        internal SelectionGrip(ImageSelector owner, GripTypes gripType)
        {
            _owner = owner;
            GripType = gripType;

            // MAX matches no case and keeps the default cursor.
            switch (gripType)
            {
                case GripTypes.TopLeft:
                case GripTypes.BottomRight:
                    Control.Cursor = Cursors.SizeNWSE;
                    break;
                case GripTypes.Top:
                case GripTypes.Bottom:
                    Control.Cursor = Cursors.SizeNS;
                    break;
                case GripTypes.TopRight:
                case GripTypes.BottomLeft:
                    Control.Cursor = Cursors.SizeNESW;
                    break;
                case GripTypes.Right:
                case GripTypes.Left:
                    Control.Cursor = Cursors.SizeWE;
                    break;
            }

            // The size and colours are read from the owner only once, here.
            Control.Width = Control.Height = _owner.GripsSize;
            Control.Fill = _owner.GripsBackground;
            Control.Stroke = _owner.GripsStroke;
            Control.StrokeThickness = 1;
            // The grip starts centred on the canvas origin.
            Center = new Point(0, 0);

            _owner.Canvas.Children.Add(Control);

            Control.MouseLeftButtonDown += onMouseLeftButtonDown;
            Control.MouseMove += onMouseMove;
            Control.MouseLeftButtonUp += onMouseLeftButtonUp;
        }

        #endregion // Constructors

        #region Event handlers

        private void onMouseMove(object sender, MouseEventArgs e)
        {
            if (!IsInDrag)
                return;

            // A grip at (100,50) pressed at (103,52) stores (-3,-2); dragging to (120,60) requests
            // (117,58), so the point where the grip was grabbed stays under the pointer.
            var endPoint = _dragStart.Value + (Vector)e.GetPosition(_owner);

            _owner.tryMoveGrip(this, endPoint);
        }

        private void onMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Subtracting two Points gives a Vector, which is cast to a Point to fit the field.
            _dragStart = (Point)(Center - e.GetPosition(_owner));

            // Capturing keeps move and release events coming even after the pointer leaves the
            // small ellipse.
            Control.CaptureMouse();

            _owner.setMode(ImageSelector.Modes.Resizing);
        }

        private void onMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            _dragStart = null;
            Control.ReleaseMouseCapture();
            _owner.refreshGrips();

            // Removing and re-adding puts the ellipse last among the canvas children, so it draws
            // on top and is hit first.
            _owner.Canvas.Children.Remove(Control);
            _owner.Canvas.Children.Add(Control);

            _owner.setMode(ImageSelector.Modes.ResizeRect);
        }

        #endregion // Event handlers

        #region GripTypes enum

        /// <summary>
        /// The grips run clockwise from TopLeft; MAX comes after the eight grips and so equals 8.
        /// </summary>
        internal enum GripTypes
        {
            TopLeft = 0,
            Top,
            TopRight,
            Right,
            BottomRight,
            Bottom,
            BottomLeft,
            Left,
            MAX
        }

        #endregion // GripTypes enum
    }
}
