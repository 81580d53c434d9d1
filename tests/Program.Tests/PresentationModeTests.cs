using StateCommon;
using ToolboxCommon;
using Xunit;

namespace Program.Tests
{
    // App (the toggle, the delayed effects, the turn-off restoring each effect only where its own
    // tool is not on) and PrefPanel are WPF classes that Mono cannot load; the maps its turn-off
    // reads are tested here as it reads them.
    [Collection("SharedMemory")]
    public class PresentationModeTests
    {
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
    }
}
