/*
 * Places the pick window next to the mouse pointer on the monitor nearest to it and keeps it
 * inside that monitor. Monitor bounds and DPI scale come from user32 and Shcore once per monitor
 * handle and are cached in a static list. The window is then moved with SetWindowPos in device
 * pixels.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;
using ToolboxCommon;

namespace MeasureColor
{
    public static class CursorHelper
    {
        /// <summary>
        /// Gap in device pixels between the pointer and the preview, and between the preview and
        /// the monitor edges.
        /// </summary>
        internal const int CURSOR_SHIFT = 14;
        const int MONITOR_DEFAULTTONEAREST = 2;

        // ensures wnd cursor adjacent to mouse cursor and within display area
        internal static void setCursor(PickWindow wnd, Win32Api.POINT win32pt)
        {
            Monitor monitor = getMonitorForPoint(win32pt);
            if (monitor == null)
                return;

            //cursor size in device units 
            double ch = monitor.dpi.DpiScaleX * wnd.PreviewControl.ActualWidth;
            double cv = monitor.dpi.DpiScaleY * wnd.PreviewControl.ActualHeight;

            // window margins in device units
            double mh = monitor.dpi.DpiScaleX * (wnd.ActualWidth - wnd.PreviewControl.ActualWidth) / 2; //horizontal
            // The window is larger than PreviewControl by these margins on each side, so
            // subtracting them in SetWindowPos puts the preview itself, not the window edge, at
            // (x, y).
            double mv = monitor.dpi.DpiScaleY * (wnd.ActualHeight - wnd.PreviewControl.ActualHeight) / 2; //vertical

            // cursor pos in device units
            Point pt = win32pt.toWpfPoint();
            // The pointer is clamped into the monitor first, so a point matched to the nearest
            // monitor from off-screen still gives a position inside that monitor.
            pt.X = Math.Max(pt.X, monitor.rect.Left);
            pt.X = Math.Min(pt.X, monitor.rect.Right);
            pt.Y = Math.Max(pt.Y, monitor.rect.Top);
            pt.Y = Math.Min(pt.Y, monitor.rect.Bottom);

            // default position above and to the right of the cursor 
            double x = pt.X + CURSOR_SHIFT;
            double y = pt.Y - CURSOR_SHIFT - cv;

            // reposition if needed
            if (pt.Y < monitor.rect.Top + CURSOR_SHIFT + cv)
                y = pt.Y + CURSOR_SHIFT;

            // At 150% scale with a 100×40 preview, ch = 150 and cv = 60. A pointer at (500, 30) on
            // a monitor whose top is 0 would put y at −44; since 30 < 0 + 14 + 60, y flips below
            // to 44. On a monitor spanning 0 to 1920, x is then kept between 14 and 1920 − 14 −
            // 150 = 1756.
            x = Math.Max(x, monitor.rect.Left + CURSOR_SHIFT);
            x = Math.Min(x, monitor.rect.Right - CURSOR_SHIFT - ch);

            // move wnd
            Win32Api.SetWindowPos(wnd.Handle, Win32Api.HWND_TOPMOST, (int)(x - mh), (int)(y - mv), 0, 0, Win32Api.SetWindowPosFlags.SWP_NOSIZE);
        }

        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        public static extern bool GetMonitorInfo(IntPtr hmonitor, [In, Out] MONITORINFOEX info);
        [DllImport("user32.dll")]
        public static extern IntPtr MonitorFromPoint(Win32Api.POINT pt, Int32 flags);

        // lookup monitor once, then utilize the same datastructure
        private static List<Monitor> _monitors = new List<Monitor>();

        internal class Monitor
        {
            internal IntPtr handle;
            internal Rect rect;
            internal DpiScale dpi;
        }

        private static Monitor getMonitorForPoint(Win32Api.POINT pt)
        {
            // Nearest-monitor defaulting normally returns a handle even for points off every
            // screen. A zero handle gives null, and setCursor then leaves the window where it is.
            IntPtr handle = MonitorFromPoint(pt, MONITOR_DEFAULTTONEAREST);
            if (handle == IntPtr.Zero)
                return null;
            Monitor monitor = _monitors.FirstOrDefault(x => x.handle == handle);
            // If GetMonitorInfo fails, nothing is cached and null is returned, so the lookup runs
            // again on the next call.
            if (monitor == null)
            {
                MONITORINFOEX info = new MONITORINFOEX();
                if (GetMonitorInfo(handle, info))
                {
                    monitor = new Monitor()
                    {
                        handle = handle,
                        rect = info.rcMonitor.toWpfRect(),
                    };

                    GetDpiForMonitor(handle, 0, out int dpiX, out int dpiY);
                    // Effective DPI divided by 96 is the scale factor, for example 144 / 96 = 1.5.
                    monitor.dpi = new DpiScale(dpiX / 96.0, dpiY / 96.0);
                    _monitors.Add(monitor);
                }
            }
            return monitor;
        }

        [DllImport("Shcore.dll", SetLastError = true)]
        static extern uint GetDpiForMonitor(IntPtr hmonitor, int dpiType, out int dpiX, out int dpiY);

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode, Pack = 4)]
        public class MONITORINFOEX
        {
            /// <summary>
            /// GetMonitorInfo reads cbSize to tell which structure it was given, and this size
            /// selects the extended form that includes szDevice.
            /// </summary>
            public int cbSize = Marshal.SizeOf(typeof(MONITORINFOEX));
            public Win32Api.RECT rcMonitor;
            public Win32Api.RECT rcWork;
            public int dwFlags;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)]
            public char[] szDevice = new char[32];
        }
    }
}
