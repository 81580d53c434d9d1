using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace BreakTime
{
    // This class retains aspect ratio and is a replacement for standard Viewbox
    // Implementation concept is based on an external article and suffers from the same issue.
    // Only works if it is first element under Window or itself is Window
    public class DpiDecorator : Decorator
    {
        public DpiDecorator()
        {
            // Deferred to Loaded because PresentationSource exists only once the element is
            // connected to a window.
            Loaded += (s, e) => TransformLayout();
        }

        public void TransformLayout()
        {
            Matrix m = PresentationSource.FromVisual(this).CompositionTarget.TransformToDevice;
            // Inverts the device scale, so 1.5 becomes about 0.667 and content keeps its physical
            // pixel size. Freezing skips change tracking.
            var dpiTransform = new ScaleTransform(1 / m.M11, 1 / m.M22);
            if (dpiTransform.CanFreeze)
            {
                dpiTransform.Freeze();
            }
            this.LayoutTransform = dpiTransform;
        }
    }
}
