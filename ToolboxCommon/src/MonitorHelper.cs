/*
 * Lists the displays attached to the desktop by letting Windows enumerate them and asking, for
 * each monitor handle it reports, for its bounds, work area and primary flag.
 * RetrieveActiveDisplayMonitors collects the results in the order the callback fires, and a
 * monitor whose info cannot be read is left out.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace ToolboxCommon
{
    /// <summary>The displays attached to the desktop, in physical pixels.</summary>
    public static class MonitorHelper
    {
        public class DisplayMonitor
        {
            public IntPtr handle;
            public int xPos;
            public int yPos;
            public int width;
            public int height;
            /// <summary>The work area: the monitor without the taskbar.</summary>
            public Win32Api.RECT workArea;
            public bool isPrimary;
        }

        /// <summary>
        /// Sequential layout keeps the field order of the native structure, and cbSize must hold
        /// its marshalled size before GetMonitorInfo will fill it.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        struct MONITORINFO
        {
            public int cbSize;
            public Win32Api.RECT rcMonitor;
            public Win32Api.RECT rcWork;
            public uint dwFlags;
        }

        /// <summary>
        /// The bit in dwFlags that marks the primary monitor.
        /// </summary>
        const uint MONITORINFOF_PRIMARY = 1;

        delegate bool MonitorEnumProc(IntPtr monitor, IntPtr hdc, IntPtr rect, IntPtr data);

        [DllImport("user32.dll")]
        static extern bool EnumDisplayMonitors(IntPtr hdc, IntPtr lprcClip, MonitorEnumProc lpfnEnum, IntPtr dwData);

        [DllImport("user32.dll")]
        static extern bool GetMonitorInfo(IntPtr hMonitor, ref MONITORINFO lpmi);

        /// <summary>Every active display monitor.</summary>
        public static IEnumerable<DisplayMonitor> RetrieveActiveDisplayMonitors()
        {
            var monitors = new List<DisplayMonitor>();
            // The callback runs inside EnumDisplayMonitors, once per monitor, and appends to the
            // list captured from this method. Width and height come from the bounds, e.g. left
            // 1920 and right 3840 give a width of 1920.
            MonitorEnumProc callback = (IntPtr monitor, IntPtr hdc, IntPtr rect, IntPtr data) =>
            {
                var info = new MONITORINFO { cbSize = Marshal.SizeOf(typeof(MONITORINFO)) };
                if (GetMonitorInfo(monitor, ref info))
                {
                    monitors.Add(new DisplayMonitor
                    {
                        handle = monitor,
                        xPos = info.rcMonitor.left,
                        yPos = info.rcMonitor.top,
                        width = info.rcMonitor.right - info.rcMonitor.left,
                        height = info.rcMonitor.bottom - info.rcMonitor.top,
                        workArea = info.rcWork,
                        isPrimary = (info.dwFlags & MONITORINFOF_PRIMARY) != 0,
                    });
                }
                // Returning true keeps the enumeration going, so a failed lookup on one monitor
                // does not stop the rest.
                return true;
            };
            // A null device context and a null clip rectangle ask for every display monitor on the
            // desktop.
            EnumDisplayMonitors(IntPtr.Zero, IntPtr.Zero, callback, IntPtr.Zero);
            // The delegate is marshalled to a native function pointer, so it is kept reachable
            // until the enumeration has returned and the collector cannot reclaim it mid-call.
            GC.KeepAlive(callback);
            return monitors;
        }
    }
}
