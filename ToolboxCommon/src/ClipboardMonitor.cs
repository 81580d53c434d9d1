using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;
using ToolboxCommon.Interop;

namespace ToolboxCommon
{
    /// <summary>
    /// Tells when another program puts text on the clipboard. Between <see cref="start"/> and
    /// <see cref="stop"/> the HwndSource of the application's main window is registered as a
    /// clipboard format listener; the tool's own copies are not reported.
    /// </summary>
    public class ClipboardMonitor
    {
        HwndSource _source;

        /// <summary>Raised on the UI thread with the clipboard's new text.</summary>
        public event Action<string> ClipboardChanged;

        /// <summary>Starts listening; the main window must already have its HwndSource.</summary>
        public void start()
        {
            var window = Application.Current?.MainWindow;
            if (_source != null || window == null)
                return;
            _source = PresentationSource.FromVisual(window) as HwndSource;
            if (_source == null)
                return;
            _source.AddHook(wndProc);
            if (!ClipboardNative.AddClipboardFormatListener(_source.Handle))
                Logging.PTLog("The clipboard listener could not be added: {0}", Marshal.GetLastWin32Error());
        }

        public void stop()
        {
            if (_source == null)
                return;
            ClipboardNative.RemoveClipboardFormatListener(_source.Handle);
            _source.RemoveHook(wndProc);
            _source = null;
        }

        IntPtr wndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            if (msg == ClipboardNative.WM_CLIPBOARDUPDATE && !isOwnChange())
            {
                string text = readText();
                if (!string.IsNullOrEmpty(text))
                    ClipboardChanged?.Invoke(text);
            }
            return IntPtr.Zero;
        }

        static bool isOwnChange()
        {
            IntPtr owner = ClipboardNative.GetClipboardOwner();
            if (owner == IntPtr.Zero)
                return false;
            ClipboardNative.GetWindowThreadProcessId(owner, out uint processId);
            return processId == (uint)Process.GetCurrentProcess().Id;
        }

        static string readText()
        {
            try
            {
                return Clipboard.ContainsText() ? Clipboard.GetText() : null;
            }
            catch (Exception e)
            {
                // Another program may hold the clipboard open for a moment.
                Logging.PTLog("The clipboard could not be read: {0}", e.Message);
                return null;
            }
        }
    }
}
