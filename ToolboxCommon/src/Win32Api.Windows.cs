using System;
using System.Runtime.InteropServices;
using System.Windows;

namespace ToolboxCommon
{
    /// <summary>Window placement, styles, hooks and DWM calls of user32/dwmapi.</summary>
    public static partial class Win32Api
    {
        [StructLayout(LayoutKind.Sequential)]
        public struct POINT
        {
            public int x;
            public int y;

            public Point toWpfPoint() => new Point(x, y);
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct RECT
        {
            public int left;
            public int top;
            public int right;
            public int bottom;

            public Rect toWpfRect() => new Rect(left, top, right - left, bottom - top);
        }

        public static readonly IntPtr HWND_TOPMOST = new IntPtr(-1);

        public const int SW_SHOW = 5;
        public const int HC_ACTION = 0;
        public const int WM_KEYDOWN = 0x0100;
        public const uint VK_ESCAPE = 0x1B;
        public const int WH_KEYBOARD_LL = 13;
        public const int WH_MOUSE_LL = 14;
        public const uint WS_EX_TOOLWINDOW = (uint)WindowStyles.WS_EX_TOOLWINDOW;
        public const uint WS_EX_TRANSPARENT = 0x00000020;
        public const uint WS_POPUP = 0x80000000;

        public enum SWL_Index
        {
            GWL_EXSTYLE = -20,
            GWL_STYLE = -16,
        }

        [Flags]
        public enum WindowStyles : uint
        {
            WS_SYSMENU = 0x00080000,
            WS_EX_TOPMOST = 0x00000008,
            WS_EX_TOOLWINDOW = 0x00000080,
            WS_EX_LAYERED = 0x00080000,
            WS_EX_NOACTIVATE = 0x08000000,
        }

        [Flags]
        public enum SetWindowPosFlags : uint
        {
            SWP_NOSIZE = 0x0001,
            SWP_NOMOVE = 0x0002,
            SWP_NOACTIVATE = 0x0010,
            SWP_SHOWWINDOW = 0x0040,
        }

        public enum DwmWindowAttribute
        {
            DWMWA_NCRENDERING_ENABLED = 1,
            DWMWA_NCRENDERING_POLICY = 2,
        }

        [DllImport("user32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool GetCursorPos(out POINT lpPoint);

        [DllImport("user32.dll", SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool SetWindowPos(IntPtr hWnd, IntPtr hWndInsertAfter, int x, int y, int cx, int cy, SetWindowPosFlags uFlags);

        [DllImport("user32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool ShowWindow(IntPtr hWnd, int nCmdShow);

        [DllImport("user32.dll", SetLastError = true)]
        public static extern IntPtr GetWindowLong(IntPtr hWnd, SWL_Index nIndex);

        [DllImport("user32.dll", SetLastError = true)]
        public static extern IntPtr SetWindowLong(IntPtr hWnd, SWL_Index nIndex, IntPtr dwNewLong);

        [DllImport("dwmapi.dll")]
        public static extern int DwmSetWindowAttribute(IntPtr hwnd, DwmWindowAttribute attr, ref int attrValue, int attrSize);

        [DllImport("dwmapi.dll")]
        public static extern int DwmExtendFrameIntoClientArea(IntPtr hWnd, ref RECT pMarInset);
    }
}
