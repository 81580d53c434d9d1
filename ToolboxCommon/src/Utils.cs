using System;
using System.Drawing;
using System.Globalization;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace ToolboxCommon
{
    public static partial class Utils
    {
        static string _toolName;

        /// <summary>The running tool's name: the one given to EntryPointBase.Start, else the entry assembly's.</summary>
        public static string getCurrentToolName()
            => _toolName ?? Assembly.GetEntryAssembly()?.GetName().Name ?? "Toolbox";

        internal static void setCurrentToolName(string toolName) => _toolName = toolName;

        /// <summary>Runs the action on the application's UI thread, waiting for it; directly when there is no application or already on it.</summary>
        public static void execInDispatcher(Action action)
        {
            try
            {
                if (invokeInApplication(action))
                    return;
            }
            catch (System.IO.FileNotFoundException)
            {
                // No WPF here (Mono): there is no UI thread to go to.
            }
            action();
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        static bool invokeInApplication(Action action)
        {
            var dispatcher = Application.Current?.Dispatcher;
            if (dispatcher == null || dispatcher.CheckAccess())
                return false;
            dispatcher.Invoke(action);
            return true;
        }

        /// <summary>
        /// The part of the pasted text that still fits into a box holding <paramref name="current"/>
        /// with room for <paramref name="maxLength"/> characters. Null pastes nothing.
        /// </summary>
        public static string pasteSubstringOfText(string current, string pasted, int maxLength)
        {
            if (string.IsNullOrEmpty(pasted))
                return string.Empty;
            int room = Math.Max(0, maxLength - (current?.Length ?? 0));
            return pasted.Length > room ? pasted.Substring(0, room) : pasted;
        }

        /// <summary>The shell icon of a file, large (32 px) or small (16 px); null when it has none.</summary>
        public static ImageSource extractIcon(string path, bool large)
        {
            try
            {
                using (Icon icon = Icon.ExtractAssociatedIcon(path))
                {
                    if (icon == null)
                        return null;
                    int size = large ? 32 : 16;
                    var source = Imaging.CreateBitmapSourceFromHIcon(icon.Handle, Int32Rect.Empty, BitmapSizeOptions.FromWidthAndHeight(size, size));
                    source.Freeze();
                    return source;
                }
            }
            catch (Exception e)
            {
                Logging.PTLog("Failed to extract the icon of {0}: {1}", path, e.Message);
                return null;
            }
        }

        /// <summary>
        /// The text as it fits into maxWidth in the given TextBlock's font: a longer text keeps its
        /// start and end with an ellipsis in the middle.
        /// </summary>
        public static string trimPath(TextBlock textBlock, string text, double maxWidth)
        {
            if (string.IsNullOrEmpty(text) || double.IsNaN(maxWidth) || double.IsInfinity(maxWidth))
                return text;

            var typeface = new Typeface(textBlock.FontFamily, textBlock.FontStyle, textBlock.FontWeight, textBlock.FontStretch);
            double pixelsPerDip = VisualTreeHelper.GetDpi(textBlock).PixelsPerDip;
            double width(string s) => new FormattedText(s, CultureInfo.CurrentUICulture, textBlock.FlowDirection, typeface, textBlock.FontSize, System.Windows.Media.Brushes.Black, pixelsPerDip).WidthIncludingTrailingWhitespace;

            if (width(text) <= maxWidth)
                return text;
            for (int keep = text.Length - 1; keep > 1; keep--)
            {
                int head = (keep + 1) / 2;
                string candidate = text.Substring(0, head) + "…" + text.Substring(text.Length - (keep - head));
                if (width(candidate) <= maxWidth)
                    return candidate;
            }
            return "…";
        }
    }
}
