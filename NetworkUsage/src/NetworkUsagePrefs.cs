using System.Windows;
using ToolboxCommon;

namespace NetworkUsage {
  [ToolName("NetworkUsage")]
  internal class NetworkUsagePrefs: ToolPreferences {
    public static readonly DependencyProperty FloatingPositionProp = DependencyProperty.Register("FloatingPosition", typeof(Point?), typeof(NetworkUsagePrefs), new PropertyMetadata(null));

    /// <summary>
    /// Where the floating window was when it last closed; null before the first close.
    /// </summary>
    public Point? FloatingPosition {
      get { return (Point?)GetValue(FloatingPositionProp); }
      set { SetValue(FloatingPositionProp, value); }
    }

    internal void saveFloatingPosition(Point pt) {
      FloatingPosition = pt;
    }

    internal Point? getFloatingPosition() {
      return FloatingPosition;
    }
  }
}
