/*
 * Maps the library's own button, image and result enums onto WPF's MessageBox and back, appending
 * details to the text and picking an owner window when none is given. The call blocks until the
 * box closes, then runs onClosed and translates the answer.
 */
using System;
using System.Windows;

namespace ToolboxCommon.Controls
{
    /// <summary>A modal message over the tool's active window.</summary>
    public static partial class MsgBox
    {
        /// <summary>
        /// Shows <paramref name="text"/> with the given buttons and image and returns the answer.
        /// <paramref name="details"/>, when given, stands below the text; <paramref name="onClosed"/>
        /// runs once the message is closed.
        /// </summary>
        public static MsgBoxResult showModal(string text, string caption, MsgBoxButton buttons = MsgBoxButton.OK, MsgBoxImage image = MsgBoxImage.None,
            string details = null, Window owner = null, Action onClosed = null)
        {
            string message = string.IsNullOrEmpty(details) ? text : text + Environment.NewLine + Environment.NewLine + details;
            // Only YesNo gives two buttons; OK and cancel both show a single OK button.
            MessageBoxButton button = buttons == MsgBoxButton.YesNo ? MessageBoxButton.YesNo : MessageBoxButton.OK;
            MessageBoxImage icon = image switch
            {
                MsgBoxImage.Warning => MessageBoxImage.Warning,
                MsgBoxImage.Error => MessageBoxImage.Error,
                MsgBoxImage.Question => MessageBoxImage.Question,
                MsgBoxImage.Information => MessageBoxImage.Information,
                _ => MessageBoxImage.None,
            };
            // With no application or no open window the comparison is false and the box has no
            // owner; otherwise findActiveWindow may still return null.
            owner ??= Application.Current?.Windows.Count > 0 ? findActiveWindow() : null;

            MessageBoxResult answer = owner != null
                ? MessageBox.Show(owner, message, caption, button, icon)
                : MessageBox.Show(message, caption, button, icon);
            onClosed?.Invoke();

            return answer switch
            {
                MessageBoxResult.Yes => MsgBoxResult.Yes,
                MessageBoxResult.No => MsgBoxResult.No,
                MessageBoxResult.OK => buttons == MsgBoxButton.cancel ? MsgBoxResult.Cancel : MsgBoxResult.OK,
                MessageBoxResult.Cancel => MsgBoxResult.Cancel,
                _ => MsgBoxResult.None,
            };
        }

        /// <summary>
        /// Prefers the first window that is active, then a visible main window, else null.
        /// </summary>
        static Window findActiveWindow()
        {
            foreach (Window window in Application.Current.Windows)
            {
                if (window.IsActive)
                    return window;
            }
            return Application.Current.MainWindow?.IsVisible == true ? Application.Current.MainWindow : null;
        }
    }
}
