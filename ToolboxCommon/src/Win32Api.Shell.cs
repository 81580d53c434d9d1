using System;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows;
using System.Windows.Interop;

namespace ToolboxCommon
{
    public static partial class Win32Api
    {
        const uint BIF_RETURNONLYFSDIRS = 0x0001;
        const uint BIF_NEWDIALOGSTYLE = 0x0040;
        const uint BFFM_INITIALIZED = 1;
        const uint BFFM_SETSELECTIONW = 0x400 + 103;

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

        /// <summary>The shell's folder dialog, opened at <paramref name="initialPath"/>; null when cancelled.</summary>
        public static string browseForFolder(string initialPath, string title, Window owner, uint flags = 0)
        {
            var display = Marshal.AllocCoTaskMem(260 * 2);
            try
            {
                var info = new BROWSEINFO
                {
                    hwndOwner = owner == null ? IntPtr.Zero : new WindowInteropHelper(owner).Handle,
                    pszDisplayName = display,
                    lpszTitle = title,
                    ulFlags = BIF_RETURNONLYFSDIRS | BIF_NEWDIALOGSTYLE | flags,
                    lpfn = (hwnd, msg, lParam, data) =>
                    {
                        if (msg == BFFM_INITIALIZED && !string.IsNullOrEmpty(initialPath))
                            SendMessage(hwnd, BFFM_SETSELECTIONW, (IntPtr)1, initialPath);
                        return 0;
                    },
                };
                IntPtr pidl = SHBrowseForFolder(ref info);
                if (pidl == IntPtr.Zero)
                    return null;
                try
                {
                    var path = new StringBuilder(260);
                    return SHGetPathFromIDList(pidl, path) ? path.ToString() : null;
                }
                finally
                {
                    Marshal.FreeCoTaskMem(pidl);
                }
            }
            finally
            {
                Marshal.FreeCoTaskMem(display);
            }
        }
    }
}
