using System;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows.Threading;
using Microsoft.Win32;
using ToolboxCommon;

namespace StateCommon
{
    /// <summary>
    /// A "do not" mode: "DoNotSleep" keeps the computer and its display awake, "DoNotDisturb"
    /// holds toast notifications off. While on, the mode is turned off after its
    /// <see cref="DurationOption"/> through <see cref="OnTurnOffTimerTicked"/>, and when the mode
    /// belongs to the running tool it comes back at login (<see cref="ToolScheduler"/>).
    /// </summary>
    public class DoNotToolsController
    {
        public const string DoNotSleep = "DoNotSleep";
        public const string DoNotDisturb = "DoNotDisturb";

        const string NotificationsSettingsKey = "Software\\Microsoft\\Windows\\CurrentVersion\\Notifications\\Settings";
        const string ToastsEnabledValue = "NOC_GLOBAL_SETTING_TOASTS_ENABLED";

        public event StateController.TurnOffTimerTicked OnTurnOffTimerTicked;

        readonly string _toolName;
        DurationOption _duration;
        DispatcherTimer _timer;

        public DoNotToolsController(string toolName, DurationOption duration)
        {
            _toolName = toolName;
            _duration = duration;
        }

        public bool Enabled { get; private set; }

        /// <summary>When the mode is due to turn off, if it is on for a time.</summary>
        public DateTime? TurnOffTime { get; private set; }

        public void enableDoNotMode()
        {
            apply(true);
            Enabled = true;
            if (ownsTool)
                ToolScheduler.scheduleAtLogin(true);
            schedule();
        }

        /// <summary>Ends the mode; with <paramref name="removeLoginTask"/> its tool no longer comes back at login.</summary>
        public void disableDoNotMode(bool removeLoginTask)
        {
            apply(false);
            Enabled = false;
            _timer = StateController.restartTimer(_timer, TurnOffTime = null, null);
            if (removeLoginTask)
                deleteTaskScheduleAtLogin();
        }

        public void deleteTaskScheduleAtLogin()
        {
            if (ownsTool)
                ToolScheduler.scheduleAtLogin(false);
        }

        /// <summary>Counts the duration again from now with the tool's current preference, while the mode is on.</summary>
        public void scheduleTurningOffIfNeeded()
        {
            _duration = StateController.currentDuration(_duration);
            if (Enabled)
                schedule();
        }

        void schedule()
        {
            _timer = StateController.restartTimer(_timer, TurnOffTime = StateController.GetTurnOffTime(_duration, DateTime.Now), () => OnTurnOffTimerTicked?.Invoke());
        }

        /// <summary>The mode is the running tool's own (PresentationMode also drives DoNotSleep's and DoNotDisturb's).</summary>
        bool ownsTool => string.Equals(Assembly.GetEntryAssembly()?.GetName().Name, _toolName, StringComparison.OrdinalIgnoreCase);

        void apply(bool on)
        {
            try
            {
                if (_toolName == DoNotSleep)
                {
                    // Held by this (the UI) thread until it is cleared or the tool ends.
                    SetThreadExecutionState(on ? ES_CONTINUOUS | ES_SYSTEM_REQUIRED | ES_DISPLAY_REQUIRED : ES_CONTINUOUS);
                }
                else if (_toolName == DoNotDisturb)
                {
                    using (RegistryKey key = Registry.CurrentUser.CreateSubKey(NotificationsSettingsKey))
                    {
                        if (on)
                            key.SetValue(ToastsEnabledValue, 0, RegistryValueKind.DWord);
                        else
                            key.DeleteValue(ToastsEnabledValue, false);
                    }
                }
            }
            catch (Exception e)
            {
                Logging.PTLog("Failed to turn {0} {1}: {2}", _toolName, on ? "on" : "off", e.Message);
            }
        }

        const uint ES_SYSTEM_REQUIRED = 0x00000001;
        const uint ES_DISPLAY_REQUIRED = 0x00000002;
        const uint ES_CONTINUOUS = 0x80000000;

        [DllImport("kernel32.dll", SetLastError = true)]
        static extern uint SetThreadExecutionState(uint esFlags);
    }
}
