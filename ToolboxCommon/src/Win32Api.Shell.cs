/*
 * Shows the shell's folder picker and turns the chosen item into a file-system path.
 * browseForFolder fills a BROWSEINFO and passes a callback that preselects the start folder once
 * the dialog is ready. It then converts the returned item ID list with SHGetPathFromIDList and
 * frees that list whatever the conversion gives.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows;
using System.Windows.Interop;

namespace ToolboxCommon
{
    public static partial class Win32Api
    {
        /// <summary>
        /// Signature of the dialog's callback; the marshaller turns a delegate of this type into
        /// the function pointer stored in lpfn.
        /// </summary>
        delegate int BrowseCallbackProc(IntPtr hwnd, uint msg, IntPtr lParam, IntPtr lpData);

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        struct BROWSEINFO
        {
            public IntPtr hwndOwner;
            public IntPtr pidlRoot;
            public IntPtr pszDisplayName;
            public string lpszTitle;
            public uint ulFlags;
            public BrowseCallbackProc lpfn;
            public IntPtr lParam;
            public int iImage;
        }

        [DllImport("shell32.dll", CharSet = CharSet.Unicode)]
        static extern IntPtr SHBrowseForFolder(ref BROWSEINFO lpbi);

        [DllImport("shell32.dll", CharSet = CharSet.Unicode)]
        static extern bool SHGetPathFromIDList(IntPtr pidl, StringBuilder pszPath);

        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        static extern IntPtr SendMessage(IntPtr hWnd, uint msg, IntPtr wParam, string lParam);

        [DllImport("ole32.dll")]
        static extern void CoTaskMemFree(IntPtr pv);

        const uint BFFM_INITIALIZED = 1;
        /// <summary>
        /// WM_USER (0x400) plus 103 is the Unicode form of the select message, matching the UTF-16
        /// string that SendMessage marshals under CharSet.Unicode.
        /// </summary>
        const uint BFFM_SETSELECTIONW = 0x400 + 103;
        const uint BIF_NEWDIALOGSTYLE = 0x40;

        /// <summary>
        /// The shell's folder browser over <paramref name="owner"/>, opened at <paramref name="startFrom"/>;
        /// <paramref name="flags"/> are BIF_ flags (1: file-system folders only). Null when cancelled.
        /// </summary>
        public static string browseForFolder(string startFrom, string title, Window owner, uint flags = 0)
        {
            var info = new BROWSEINFO
            {
                hwndOwner = owner != null ? new WindowInteropHelper(owner).Handle : IntPtr.Zero,
                lpszTitle = title,
                ulFlags = flags | BIF_NEWDIALOGSTYLE,
                lpfn = (hwnd, msg, lParam, data) =>
                {
                    // The dialog calls back for several messages, and only the one it sends when
                    // ready moves the selection. A wParam of 1 tells it that lParam is a path
                    // string rather than an item ID list.
                    if (msg == BFFM_INITIALIZED && !string.IsNullOrEmpty(startFrom))
                        SendMessage(hwnd, BFFM_SETSELECTIONW, (IntPtr)1, startFrom);
                    return 0;
                },
            };
            IntPtr pidl = SHBrowseForFolder(ref info);
            if (pidl == IntPtr.Zero)
                return null;
            try
            {
                // The buffer is well over MAX_PATH (260). A virtual folder that has no path makes
                // the call return false, so the method returns null.
                var path = new StringBuilder(1024);
                return SHGetPathFromIDList(pidl, path) ? path.ToString() : null;
            }
            finally
            {
                // The caller owns the ID list once SHBrowseForFolder returns it, and freeing it in
                // finally covers a false result as well as an exception.
                CoTaskMemFree(pidl);
            }
        }
    }
}
