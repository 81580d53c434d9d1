using System;
using System.ComponentModel;
using System.Windows;

namespace ToolboxCommon
{
    /// <summary>
    /// A tool's secondary window (a prompt, a toast, a floating bar). Until it calls
    /// <see cref="acceptClose"/>, a close by the user only hides it; <see cref="forceClose"/>
    /// always closes it. <see cref="onLoad"/> runs once it is loaded.
    /// </summary>
    public class AuxWindow : Window
    {
        bool _acceptClose;
        bool _forceClose;

        public AuxWindow()
        {
            Loaded += (s, e) => onLoad();
        }

        /// <summary>Lets a close by the user really close the window.</summary>
        public void acceptClose()
        {
            _acceptClose = true;
        }

        /// <summary>Closes the window whatever it accepts.</summary>
        public void forceClose()
        {
            _forceClose = true;
            Close();
        }

        /// <summary>Called when the window has been loaded.</summary>
        protected virtual void onLoad()
        {
        }

        protected override void OnClosing(CancelEventArgs e)
        {
            if (!_acceptClose && !_forceClose)
            {
                e.Cancel = true;
                Hide();
            }
            base.OnClosing(e);
        }
    }
}
