using System.IO;
using PresentationMode;
using StateCommon;
using ToolboxCommon;
using Xunit;

namespace Program.Tests
{
    // App (the toggle, the delayed effects, the turn-off restoring each effect only where its own
    // tool is not on) and PrefPanel are WPF classes that Mono cannot load; the running mode it
    // keeps and publishes, the maps it reads and its preferences are tested here.
    [Collection("SharedMemory")]
    public class PresentationModeTests
    {
        [Fact]
        public void AToggleAfterAWindowLaunch_TurnsTheModeOn_AndTheNextOneOff()
        {
            RunningMode mode = StateDefines.GetTypeFromArgs(new[] { "--prefs" });
            Assert.False(mode.HasFlag(RunningMode.StateOn));

            mode = StateDefines.CalculateNewRunningMode(mode, new string[0]);
            Assert.True(mode.HasFlag(RunningMode.StateOn));

            // Wnd_Closed clears the window; tryShutdown keeps the process while StateOn is set.
            mode &= ~RunningMode.UserInterface;
            Assert.Equal(RunningMode.StateOn, mode);

            mode = StateDefines.CalculateNewRunningMode(mode, new string[0]);
            Assert.Equal(RunningMode.None, mode);
        }

        [Fact]
        public void KeepingAwake_IsLeftOnWhileDoNotSleepIsOn()
        {
            var doNotSleep = new SharedMemory(StateDefines.DO_NOT_SLEEP_MAP_ID);
            try
            {
                doNotSleep.SetData(RunningMode.RUNNING_MODE_CLOCK);
                Assert.True(SharedMemory.GetData<RunningMode>(StateDefines.DO_NOT_SLEEP_MAP_ID).HasFlag(RunningMode.StateOn));
                doNotSleep.SetData(RunningMode.RUNNING_MODE_PREFERENCES);
                Assert.False(SharedMemory.GetData<RunningMode>(StateDefines.DO_NOT_SLEEP_MAP_ID).HasFlag(RunningMode.StateOn));
            }
            finally
            {
                doNotSleep.Close();
            }
            Assert.False(SharedMemory.GetData<RunningMode>(StateDefines.SLEEP_TIMER_MAP_ID).HasFlag(RunningMode.StateOn));
        }

        [Fact]
        public void ThePreferences_TurnEveryEffectOnPermanently_UntilChosenOtherwise()
        {
            File.Delete(Path.Combine(ToolPreferences.PreferencesFolder, "PresentationMode.xml"));
            var prefs = new PresentationModePrefs();
            Assert.True(prefs.HideDesktop && prefs.DoNotDisturb && prefs.DoNotSleep);
            Assert.Equal(DurationOption.Permanent, prefs.PresentationDuration);

            prefs.PresentationDuration = DurationOption.Until_the_end_of_the_day;
            prefs.DoNotDisturb = false;
            prefs.save(PresentationModePrefs.PresentationDurationProp);
            prefs.save(PresentationModePrefs.DoNotDisturbProp);

            var stored = new PresentationModePrefs();
            Assert.Equal(DurationOption.Until_the_end_of_the_day, stored.PresentationDuration);
            Assert.False(stored.DoNotDisturb);
            File.Delete(Path.Combine(ToolPreferences.PreferencesFolder, "PresentationMode.xml"));
        }
    }
}
