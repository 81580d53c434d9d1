using System.Windows.Media;

namespace ToolboxCommon
{
    /// <summary>The toolbox's colours and icons that code (not XAML) uses.</summary>
    public class Theme
    {
        public static Theme Current { get; } = new Theme();

        public object ButtonBlueNormalBackground { get; } = frozen(new SolidColorBrush(Color.FromRgb(0x1E, 0x88, 0xE5)));

        public object ButtonMonochromeBottomBorder { get; } = frozen(new SolidColorBrush(Color.FromRgb(0xB4, 0xB4, 0xB4)));

        /// <summary>The icon of the break notification (a pack URI of the running tool).</summary>
        public string TakeBreakNotifIcon { get; } = "pack://application:,,,/Images/appIcon.ico";

        static Brush frozen(Brush brush)
        {
            brush.Freeze();
            return brush;
        }
    }
}
