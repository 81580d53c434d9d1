/*
 * Wraps a PasswordBox in a DockPanel with a red "!" mark docked to its right. It passes the inner
 * box's PasswordChanged on as a parameterless event, and showErrorMark flags a bad entry.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace ToolboxCommon
{
    /// <summary>A password box with an error mark beside it.</summary>
    public class AdvancedPasswordBox : UserControl
    {
        /// <summary>
        /// Hidden, not Collapsed, so the mark keeps its space and the box's width does not jump
        /// when it shows.
        /// </summary>
        readonly TextBlock _errorMark = new TextBlock { Text = "!", Foreground = Brushes.Red, FontWeight = FontWeights.Bold, Margin = new Thickness(6, 0, 0, 0), VerticalAlignment = VerticalAlignment.Center, Visibility = Visibility.Hidden };

        /// <summary>The inner box, for focus.</summary>
        public PasswordBox txtPasswordbox { get; } = new PasswordBox { MinWidth = 200, Padding = new Thickness(2) };

        /// <summary>The typed password changed.</summary>
        public event Action PasswordChanged;

        public string Password
        {
            get => txtPasswordbox.Password;
            // Null is stored as an empty string.
            set => txtPasswordbox.Password = value ?? string.Empty;
        }

        public AdvancedPasswordBox()
        {
            var panel = new DockPanel { Margin = new Thickness(0, 4, 0, 4) };
            // The mark goes in first so the box, as the DockPanel's last child, fills the rest of
            // the width.
            DockPanel.SetDock(_errorMark, Dock.Right);
            panel.Children.Add(_errorMark);
            panel.Children.Add(txtPasswordbox);
            Content = panel;
            txtPasswordbox.PasswordChanged += (s, e) => PasswordChanged?.Invoke();
        }

        public void showErrorMark(bool show)
        {
            _errorMark.Visibility = show ? Visibility.Visible : Visibility.Hidden;
            // Clearing the mark sets the border to the system's dark control brush.
            txtPasswordbox.BorderBrush = show ? Brushes.Red : SystemColors.ControlDarkBrush;
        }
    }
}
