using System;
using System.Runtime.InteropServices;

namespace ToolboxCommon.Interop
{
    /// <summary>The user32 calls of the clipboard format listener (Windows Vista and later).</summary>
    public static class ClipboardNative
    {
        /// <summary>Sent to a listening window each time the clipboard's content changes.</summary>
        public const int WM_CLIPBOARDUPDATE = 0x031D;

        [DllImport("user32.dll", SetLastError = true)]
        public static extern bool AddClipboardFormatListener(IntPtr hwnd);

        [DllImport("user32.dll", SetLastError = true)]
        public static extern bool RemoveClipboardFormatListener(IntPtr hwnd);

        [DllImport("user32.dll")]
        public static extern IntPtr GetClipboardOwner();

        [DllImport("user32.dll")]
        public static extern uint GetWindowThreadProcessId(IntPtr hwnd, out uint processId);
    }
}
