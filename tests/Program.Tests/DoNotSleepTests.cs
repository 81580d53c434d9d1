using System;
using System.Collections;
using System.ComponentModel;
using System.Reflection;
using StateCommon;
using ToolboxCommon;
using Xunit;

namespace Program.Tests
{
    [Collection("SharedMemory")]
    public class DoNotSleepTests
    {
        // App.TurnOff reads SleepTimer's and PresentationMode's maps with DoNotSleep's own names;
        // App is a WPF Application that Mono cannot load, so the reads are made here as it makes them.
        [Fact]
        public void TurnOff_ReadsWhatSleepTimerAndPresentationModeWrite()
        {
            var sleepTimer = new SharedMemory(StateDefines.SLEEP_TIMER_MAP_ID);
            var presMode = new SharedMemory(StateDefines.PRES_MODE_MAP_ID);
            var presPrefs = new SharedMemory(StateDefines.PRES_MODE_PREF_MAP_ID);
            try
            {
                sleepTimer.SetData(RunningMode.Opened | RunningMode.CountDown);
                presMode.SetData(RunningMode.StateOn);
                presPrefs.SetData(new Hashtable { { "HideDesktop", false }, { "DoNotDisturb", false }, { "DoNotSleep", true } });

                Assert.True(SharedMemory.GetData<RunningMode>(StateDefines.SLEEP_TIMER_MAP_ID).HasFlag(RunningMode.RUNNING_MODE_CLOCK));
                Assert.True(SharedMemory.GetData<RunningMode>(StateDefines.PRES_MODE_MAP_ID).HasFlag(RunningMode.RUNNING_MODE_CLOCK));
                Assert.True(((bool?)SharedMemory.GetDataSingleFromHashTable<object>(StateDefines.PRES_MODE_PREF_MAP_ID, "DoNotSleep")).GetValueOrDefault());

                // The countdown ends: SleepTimer clears its bit and keeps its window open.
                sleepTimer.SetData(RunningMode.Opened);
                Assert.False(SharedMemory.GetData<RunningMode>(StateDefines.SLEEP_TIMER_MAP_ID).HasFlag(RunningMode.RUNNING_MODE_CLOCK));
            }
            finally
            {
                sleepTimer.Close();
                presMode.Close();
                presPrefs.Close();
            }
        }

        [Fact]
        public void TheToastsAndTheDurationChoices_HaveTheirTexts()
        {
            Assert.Equal("Do not sleep mode is active for 6 hours.", DoNotSleep.Properties.Strings.dontSleepActive6Hours);
            Assert.Equal("Do not sleep mode is inactive.", DoNotSleep.Properties.Strings.dontSleepInActive);
            Assert.Contains("{0}", StateCommon.Properties.Strings.warningSleepTimer);
            Assert.Equal("Sleep timer", ToolsIDs.getLocalizedToolNameById("SleepTimer"));

            // The preferences list shows each DurationOption by its Description key in StateCommon's strings.
            foreach (DurationOption option in Enum.GetValues(typeof(DurationOption)))
            {
                string key = typeof(DurationOption).GetField(option.ToString()).GetCustomAttribute<DescriptionAttribute>().Description;
                Assert.False(string.IsNullOrEmpty(StateCommon.Properties.Strings.ResourceManager.GetString(key)), key);
            }
        }
    }
}
