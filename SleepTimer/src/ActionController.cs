/*
 * Wraps the Win32 power calls behind the sleep timer. ChangeSleepMode sets or clears the
 * keep-awake request, and Sleep suspends the computer. Shutdown first enables the shutdown
 * privilege on the process token, then asks for a power-off. Failures are logged with the last
 * Win32 error and never thrown. Duration is only held for the caller.
 */
using System;
using System.Runtime.InteropServices;
using ToolboxCommon;

namespace SleepTimer
{
    /// <summary>
    /// What the countdown ends with: the computer put to sleep or shut down (ExitWindowsEx with the
    /// shutdown privilege, as a planned application shutdown). While the countdown runs the
    /// computer is kept from sleeping on its own, so the action comes on time.
    /// </summary>
    public class ActionController
    {
        /// <summary>Planned, by an application, for maintenance.</summary>
        public const ShutdownReason PlannedReason = ShutdownReason.MajorApplication | ShutdownReason.MinorMaintenance | ShutdownReason.FlagPlanned;

        public TimeSpan Duration { get; }

        public ActionController(TimeSpan duration)
        {
            Duration = duration;
        }

        public void ChangeSleepMode(bool keepAwake)
        {
            // ES_CONTINUOUS with ES_SYSTEM_REQUIRED holds the request until the next call;
            // ES_CONTINUOUS alone drops it, so idle sleep can return.
            SetThreadExecutionState(keepAwake ? ES_CONTINUOUS | ES_SYSTEM_REQUIRED : ES_CONTINUOUS);
        }

        public void Sleep()
        {
            // The false first argument asks for sleep, not hibernation.
            if (!SetSuspendState(false, false, false))
                Logging.PTLog("Sleep failed: {0}", Marshal.GetLastWin32Error());
        }

        /// <summary>Shuts down and powers off; forced, programs are not waited for.</summary>
        public void Shutdown(bool force)
        {
            // ExitWindowsEx refuses to shut down unless this privilege is enabled; if enabling
            // fails, the call below fails and the failure is logged.
            enableShutdownPrivilege();
            if (!ExitWindowsEx(shutdownFlags(force), PlannedReason))
                Logging.PTLog("Shutdown failed: {0}", Marshal.GetLastWin32Error());
        }

        public static ExitWindows shutdownFlags(bool force)
        {
            // Example: force true gives ShutDown, PowerOff and Force; false gives ForceIfHung, so
            // only programs that stop responding are closed.
            return ExitWindows.ShutDown | ExitWindows.PowerOff | (force ? ExitWindows.Force : ExitWindows.ForceIfHung);
        }

        static void enableShutdownPrivilege()
        {
            // If the token cannot be opened, nothing is enabled and no handle needs closing.
            if (!OpenProcessToken(System.Diagnostics.Process.GetCurrentProcess().Handle, TOKEN_ADJUST_PRIVILEGES | TOKEN_QUERY, out IntPtr token))
                return;
            var privileges = new TOKEN_PRIVILEGES { PrivilegeCount = 1, Attributes = SE_PRIVILEGE_ENABLED };
            // The single entry is applied only when the privilege name resolves to a LUID; the
            // token is closed either way.
            if (LookupPrivilegeValue(null, "SeShutdownPrivilege", out privileges.Luid))
                AdjustTokenPrivileges(token, false, ref privileges, 0, IntPtr.Zero, IntPtr.Zero);
            CloseHandle(token);
        }

        const uint ES_SYSTEM_REQUIRED = 0x00000001;
        const uint ES_CONTINUOUS = 0x80000000;
        const uint TOKEN_ADJUST_PRIVILEGES = 0x0020;
        const uint TOKEN_QUERY = 0x0008;
        const uint SE_PRIVILEGE_ENABLED = 0x00000002;

        /// <summary>
        /// Pack = 4 puts the 64-bit Luid straight after the count, with no padding, as the native
        /// struct lays it out.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 4)]
        struct TOKEN_PRIVILEGES
        {
            public uint PrivilegeCount;
            public long Luid;
            public uint Attributes;
        }

        [DllImport("kernel32.dll")]
        static extern uint SetThreadExecutionState(uint esFlags);

        [DllImport("powrprof.dll", SetLastError = true)]
        static extern bool SetSuspendState(bool hibernate, bool forceCritical, bool disableWakeEvent);

        [DllImport("user32.dll", SetLastError = true)]
        static extern bool ExitWindowsEx(ExitWindows flags, ShutdownReason reason);

        [DllImport("advapi32.dll", SetLastError = true)]
        static extern bool OpenProcessToken(IntPtr process, uint access, out IntPtr token);

        [DllImport("advapi32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        static extern bool LookupPrivilegeValue(string system, string name, out long luid);

        [DllImport("advapi32.dll", SetLastError = true)]
        static extern bool AdjustTokenPrivileges(IntPtr token, bool disableAll, ref TOKEN_PRIVILEGES state, uint length, IntPtr previous, IntPtr returnLength);

        [DllImport("kernel32.dll")]
        static extern bool CloseHandle(IntPtr handle);
    }
}
