using System.ComponentModel;
using System.Windows;

namespace ToolboxCommon
{
    /// <summary>
    /// A small window beside a tool's main window (progress, tips). Until <see cref="acceptClose"/>
    /// is called, closing it only hides it.
    /// </summary>
    public class AuxWindow : Window
    {
        bool _closeAccepted;

        public AuxWindow()
        {
            ShowInTaskbar = false;
            ResizeMode = ResizeMode.NoResize;
            SizeToContent = SizeToContent.WidthAndHeight;
            WindowStartupLocation = WindowStartupLocation.CenterOwner;
            Loaded += (s, e) => onLoad();
        }

        /// <summary>Lets Close really close the window.</summary>
        public void acceptClose() => _closeAccepted = true;

        /// <summary>Closes the window whether or not closing was accepted.</summary>
        public void forceClose()
        {
            _closeAccepted = true;
            Close();
        }

        protected virtual void onLoad()
        {
        }

        protected override void OnClosing(CancelEventArgs e)
        {
            if (!_closeAccepted)
            {
                e.Cancel = true;
                Hide();
            }
            base.OnClosing(e);
        }
    }
}
