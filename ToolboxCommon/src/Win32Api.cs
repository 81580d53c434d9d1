/*
 * Declares CloseClipboard, which releases a clipboard this thread opened.
 */
using System.Runtime.InteropServices;

namespace ToolboxCommon
{
    public static partial class Win32Api
    {
        [DllImport("user32.dll", SetLastError = true)]
        public static extern bool CloseClipboard();
    }
}
