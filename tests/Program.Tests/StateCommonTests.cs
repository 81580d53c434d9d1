/*
 * Tests the shared state layer behind the Do-Not tools: how launch arguments map to a RunningMode,
 * how a later launch changes that mode, how values pass through a named shared memory map, when a
 * Do-Not mode is due to turn off, and when a sleep timer's state counts as a conflict. The
 * SharedMemory collection stops these tests from running alongside others that open the same maps.
 * Those maps are found by id from any process, so their content is shared.
 */
using System;
using System.Collections;
using StateCommon;
using ToolboxCommon;
using Xunit;

namespace Program.Tests
{
    [Collection("SharedMemory")]
    public class StateCommonTests
    {
        [Fact]
        public void ALaunchsArguments_SetTheRunningMode()
        {
            // No arguments and --restore both start the tool with its mode on, while --prefs and
            // --about only open the window.
            Assert.Equal(RunningMode.StateOn, StateDefines.GetTypeFromArgs(new string[0]));
            Assert.Equal(RunningMode.StateOn, StateDefines.GetTypeFromArgs(new[] { "--restore" }));
            Assert.Equal(RunningMode.UserInterface, StateDefines.GetTypeFromArgs(new[] { "--prefs" }));
            Assert.Equal(RunningMode.UserInterface, StateDefines.GetTypeFromArgs(new[] { "--about" }));
            // The toast's button launching a tool that has ended turns the mode on, as the tool does.
            Assert.Equal(RunningMode.StateOn, StateDefines.GetTypeFromArgs(new[] { "--notification" }));
        }

        [Fact]
        public void ALaterLaunch_TogglesTheModeOrAddsTheWindow()
        {
            // A plain relaunch toggles the mode: StateOn becomes None, and a window-only mode is
            // turned on with its window kept.
            Assert.Equal(RunningMode.None, StateDefines.CalculateNewRunningMode(RunningMode.StateOn, new string[0]));
            Assert.Equal(RunningMode.StateOn | RunningMode.UserInterface, StateDefines.CalculateNewRunningMode(RunningMode.UserInterface, new string[0]));
            // With --prefs, a mode that is already on keeps running and gains the window instead
            // of being turned off.
            Assert.Equal(RunningMode.StateOn | RunningMode.UserInterface, StateDefines.CalculateNewRunningMode(RunningMode.StateOn, new[] { "--prefs" }));
        }

        [Fact]
        public void AValueWrittenToAMap_IsReadBackByItsId_UntilClosed()
        {
            const string id = "Local\\Toolbox.Tests.State";
            // The map is created under this id, and the static readers below open it again by the
            // same id.
            var map = new SharedMemory(id);
            map.SetData(RunningMode.StateOn);
            Assert.Equal(RunningMode.StateOn, SharedMemory.GetData<RunningMode>(id));
            map.SetData(RunningMode.UserInterface);
            Assert.Equal(RunningMode.UserInterface, SharedMemory.GetData<RunningMode>(id));

            // Storing a Hashtable replaces the RunningMode held before, and single keys are then
            // read out of that table.
            map.SetData(new Hashtable { { "DoNotSleep", true } });
            Assert.Equal(true, (bool?)SharedMemory.GetDataSingleFromHashTable<object>(id, "DoNotSleep"));
            // A key that is not in the table reads as null rather than throwing.
            Assert.Null(SharedMemory.GetDataSingleFromHashTable<object>(id, "HideDesktop"));

            map.Close();
            // Once Close has run, the map no longer answers: the mode reads back as None and the
            // key reads back as null.
            Assert.Equal(RunningMode.None, SharedMemory.GetData<RunningMode>(id));
            Assert.Null(SharedMemory.GetDataSingleFromHashTable<object>(id, "DoNotSleep"));
        }

        [Fact]
        public void TheTurnOffTime_FollowsTheDuration()
        {
            var from = new DateTime(2026, 3, 14, 15, 20, 0);
            // Fixed durations are added to the start time, so a start at 15:20 with one hour gives
            // 16:20.
            Assert.Equal(from.AddHours(1), StateController.GetTurnOffTime(DurationOption._1_Hour, from));
            Assert.Equal(from.AddHours(3), StateController.GetTurnOffTime(DurationOption._3_Hours, from));
            Assert.Equal(from.AddHours(6), StateController.GetTurnOffTime(DurationOption._6_Hours, from));
            // Until the end of the day gives the midnight that starts the next day, not a time on
            // the same date.
            Assert.Equal(new DateTime(2026, 3, 15), StateController.GetTurnOffTime(DurationOption.Until_the_end_of_the_day, from));
            // Permanent has no turn-off time.
            Assert.Null(StateController.GetTurnOffTime(DurationOption.Permanent, from));
        }

        [Fact]
        public void ADoNotMode_IsDueToTurnOffOnlyWhileOn()
        {
            var controller = new DoNotToolsController("DoNotSleep", DurationOption._3_Hours);
            // A new controller has no turn-off time until its mode is enabled.
            Assert.Null(controller.TurnOffTime);

            DateTime before = DateTime.Now;
            controller.enableDoNotMode();
            // The time is taken when the mode is enabled, so it must lie between the two clock
            // readings, each plus three hours.
            Assert.InRange(controller.TurnOffTime.Value, before.AddHours(3), DateTime.Now.AddHours(3));

            // Disabling clears the turn-off time as well as Enabled.
            controller.disableDoNotMode(true);
            Assert.Null(controller.TurnOffTime);
            Assert.False(controller.Enabled);
        }

        [Fact]
        public void ASleepTimerCountingDown_ConflictsWithKeepingAwake()
        {
            // Writes the sleep timer's state under the id that the conflict check reads, as if
            // that tool were running.
            var sleepTimer = new SharedMemory(StateDefines.SLEEP_TIMER_MAP_ID);
            try
            {
                // Opened alone is not a conflict; only Opened together with CountDown is.
                sleepTimer.SetData(RunningMode.Opened);
                Assert.Equal(ToolsConflicted.TOOLS_CONFLICT_NONE, StateController.OtherToolsInConflict(ToolsConflicted.TOOLS_CONFLICT_SLEEP_TIMER));
                sleepTimer.SetData(RunningMode.Opened | RunningMode.CountDown);
                Assert.Equal(ToolsConflicted.TOOLS_CONFLICT_SLEEP_TIMER, StateController.OtherToolsInConflict(ToolsConflicted.TOOLS_CONFLICT_SLEEP_TIMER));
                // The sleep timer flag is included in All_SleepTools, so asking about all of them
                // reports a conflict too.
                Assert.NotEqual(ToolsConflicted.None, StateController.OtherToolsInConflict(ToolsConflicted.All_SleepTools));
            }
            finally
            {
                // Closing in finally means a failed assertion cannot leave a countdown state
                // behind for the other tests.
                sleepTimer.Close();
            }
        }
    }
}
