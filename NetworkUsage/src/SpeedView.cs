/*
 * Fills a speed view from one Measurement. It shows either both directions in their own texts, or
 * only the larger one with a direction symbol, and hides the unused panel.
 */
using System.Windows;
using System.Windows.Controls;

namespace NetworkUsage {
  /// <summary>
  /// A view of the current speed: either both directions, or the larger one with its sign.
  /// </summary>
  public interface ISpeedView {
    Panel OneValuePanel { get; }
    Panel TwoValuesPanel { get; }
    TextBlock OneValueSign { get; }
    TextBlock OneValueText { get; }
    TextBlock UploadValueText { get; }
    TextBlock DownloadValueText { get; }
  }

  internal static class SpeedViewManager {
    // Segoe MDL2 Assets: Upload and Download
    private const string UploadSign = "\uE898";
    private const string DownloadSign = "\uE896";

    internal static void updateView(ISpeedView view, Measurement m, bool bothValues) {
      view.TwoValuesPanel.Visibility = bothValues ? Visibility.Visible : Visibility.Collapsed;
      view.OneValuePanel.Visibility = bothValues ? Visibility.Collapsed : Visibility.Visible;
      if (bothValues) {
        view.UploadValueText.Text = "\u2191 " + speedToString(m.Upload);
        view.DownloadValueText.Text = "\u2193 " + speedToString(m.Download);
      } else {
        // When the speeds are equal, the download value and symbol are shown.
        bool up = m.Upload > m.Download;
        view.OneValueSign.Text = up ? UploadSign : DownloadSign;
        view.OneValueText.Text = speedToString(up ? m.Upload : m.Download);
      }
    }

    /// <summary>
    /// Appends a per-second unit to the amount formatted by Observer.amountToString.
    /// </summary>
    internal static string speedToString(ulong bytesPerSecond) {
      return Observer.amountToString(bytesPerSecond) + "/s";
    }
  }
}
