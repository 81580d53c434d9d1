/*
 * Checks what the sleep timer's countdown relies on: how the remaining time is formatted, which
 * exit flags a shutdown passes, and whether every duration and action offered in the panel has a
 * resource text. Each test calls static helpers directly, so no window or timer is ever created.
 */
using System;
using System.ComponentModel;
using System.Reflection;
using SleepTimer;
using ToolboxCommon;
using Xunit;

namespace Program.Tests
{
    // App (the countdown's ticks, the toasts at 60 and 30 s, the action at zero) and TimerPanel are
    // WPF classes that Mono cannot load; what they rest on is tested here.
    public class SleepTimerTests
    {
        [Fact]
        public void TheCountdownTime_ReadsAsMinutesAndSeconds_OrHoursFromAnHourUp()
        {
            // The enum value is used as a number of minutes, so FifteenMins becomes 15 minutes,
            // and under an hour it reads as minutes and seconds, 15:00.
            Assert.Equal("15:00", Utils.formatTime(TimeSpan.FromMinutes((int)SleepAfterDuration.FifteenMins)));
            // Six hours is an hour or more, so the hours field appears, unpadded, in front:
            // 6:00:00.
            Assert.Equal("6:00:00", Utils.formatTime(TimeSpan.FromMinutes((int)SleepAfterDuration.SixHours)));
        }

        [Fact]
        public void AShutdown_PowersOff_WaitingForProgramsUnlessForced()
        {
            // The force argument only swaps ForceIfHung for Force; ShutDown and PowerOff are set
            // in both cases.
            ExitWindows normal = ActionController.shutdownFlags(false);
            ExitWindows forced = ActionController.shutdownFlags(true);
            Assert.Equal(ExitWindows.ShutDown | ExitWindows.PowerOff | ExitWindows.ForceIfHung, normal);
            Assert.Equal(ExitWindows.ShutDown | ExitWindows.PowerOff | ExitWindows.Force, forced);
            Assert.Equal(0x80040001u, (uint)ActionController.PlannedReason);
        }

        [Fact]
        public void EveryChoiceOfThePanel_HasItsText()
        {
            var strings = SleepTimer.Properties.Strings.ResourceManager;
            foreach (Type type in new[] { typeof(SleepAfterDuration), typeof(TimerAction) })
            {
                foreach (FieldInfo field in type.GetFields(BindingFlags.Public | BindingFlags.Static))
                {
                    // Each enum member's Description is a resource key, and the assertion message
                    // names that key when its text is empty.
                    string key = field.GetCustomAttribute<DescriptionAttribute>().Description;
                    Assert.False(string.IsNullOrEmpty(strings.GetString(key)), key);
                }
            }
            // The warning text has one placeholder, which is filled here with the thirty-seconds
            // text.
            Assert.Equal("The computer will go to sleep in 30 seconds.",
                string.Format(SleepTimer.Properties.Strings.notifSleepActionWarning, SleepTimer.Properties.Strings.thirtySecs));
        }
    }
}
