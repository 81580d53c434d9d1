/*
 * Draws a blue three-quarter arc and turns it once a second while the control is visible.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Shapes;

namespace ToolboxCommon
{
    /// <summary>A turning arc that shows work in progress while it is visible.</summary>
    public class ProgressRing : UserControl
    {
        /// <summary>
        /// The centre 10,10 is the middle of the 20 by 20 path, so the arc spins in place.
        /// </summary>
        readonly RotateTransform _rotation = new RotateTransform(0, 10, 10);

        public ProgressRing()
        {
            var arc = new Path
            {
                Width = 20,
                Height = 20,
                Stroke = new SolidColorBrush(Color.FromRgb(0, 120, 215)),
                StrokeThickness = 2.5,
                Data = Geometry.Parse("M 10,1.5 A 8.5,8.5 0 1 1 1.5,10"),
                RenderTransform = _rotation,
            };
            Content = arc;
            // Passing null removes the animation when the control is hidden. Each time it is shown
            // again, a new turn starts from 0.
            IsVisibleChanged += (s, e) => _rotation.BeginAnimation(RotateTransform.AngleProperty,
                IsVisible ? new DoubleAnimation(0, 360, TimeSpan.FromSeconds(1)) { RepeatBehavior = RepeatBehavior.Forever } : null);
        }
    }
}
