/*
 * Drives the static break scheduler with a fake clock and fake idle time, recording each event it
 * raises as a short string in _events. Each test starts on a Monday at 10:00 with twenty-minute
 * work, five-minute breaks, no idle rest and no work schedule. at moves the clock and clears the
 * list, so each assertion sees only what followed. Dispose stops tracking and removes the handlers
 * so that one test's handlers never see the next.
 */
using System;
using System.Collections.Generic;
using BreakTime;
using Xunit;

namespace Program.Tests
{
    // The scheduler runs on its own clock and idle time here; each test calls its one-second tick
    // and its work-hours check the way its timers do.
    public class BreakTimeTests : IDisposable
    {
        readonly List<string> _events = new List<string>();
        /// <summary>
        /// Each handler is kept in a field so that Dispose can remove that same delegate from the
        /// static event.
        /// </summary>
        readonly Action<int> _ticked;
        readonly Action _over, _idle, _back, _finished, _resumed, _breakFinished;
        readonly Action<DateTime?> _restart;
        readonly Action<DateTime> _moved;
        readonly BreakTimePrefs _prefs = new BreakTimePrefs();
        DateTime _now;

        public BreakTimeTests()
        {
            _prefs.WorkDuration = WorkDuration.WorkTwentyMins;
            _prefs.BreakDuration = BreakDuration.BreakFiveMins;
            _prefs.RestWorkIdle = false;
            _prefs.UseWorkSchedule = false;
            _prefs.IsTracking = true;
            _now = new DateTime(2026, 12, 14, 10, 0, 0, DateTimeKind.Local); // a Monday
            // The scheduler reads time in UTC, so the local times the tests set are converted
            // here, and ToLocalTime in the handlers turns them back.
            Scheduler.Clock = () => _now.ToUniversalTime();
            Scheduler.IdleTime = () => TimeSpan.Zero;

            Scheduler.OnTimerTicked += _ticked = s => _events.Add("tick " + s);
            Scheduler.OnWorkDurationOver += _over = () => _events.Add("due");
            Scheduler.OnUserIdleEqualToBreakDuration += _idle = () => _events.Add("idle");
            Scheduler.OnReActivateUser += _back = () => _events.Add("back");
            Scheduler.OnWorkHoursFinished += _finished = () => _events.Add("hours finished, resumes " + Scheduler.NextScheduleStart?.ToLocalTime().ToString("MM-dd HH:mm"));
            Scheduler.OnWorkHoursResumed += _resumed = () => _events.Add("hours resumed");
            Scheduler.OnBreakFinished += _breakFinished = () => _events.Add("break over");
            Scheduler.OnRestartWorkTimer += _restart = d => _events.Add("work until " + d.Value.ToLocalTime().ToString("HH:mm"));
            Scheduler.OnNextBreakTimeChanged += _moved = d => _events.Add("break moved to " + d.ToLocalTime().ToString("HH:mm"));
        }

        public void Dispose()
        {
            Scheduler.switchOffWorkTracking();
            Scheduler.OnTimerTicked -= _ticked;
            Scheduler.OnWorkDurationOver -= _over;
            Scheduler.OnUserIdleEqualToBreakDuration -= _idle;
            Scheduler.OnReActivateUser -= _back;
            Scheduler.OnWorkHoursFinished -= _finished;
            Scheduler.OnWorkHoursResumed -= _resumed;
            Scheduler.OnBreakFinished -= _breakFinished;
            Scheduler.OnRestartWorkTimer -= _restart;
            Scheduler.OnNextBreakTimeChanged -= _moved;
        }

        void at(int hour, int minute, int second = 0, int day = 14)
        {
            _now = new DateTime(2026, 12, day, hour, minute, second, DateTimeKind.Local);
            _events.Clear();
        }

        [Fact]
        public void TheBreakFallsDueAfterTheWorkDuration_RunsItsLength_ThenWorkStartsAgain()
        {
            Scheduler.startWorkTracking();
            // The first restart ends at 10:00 plus twenty minutes.
            Assert.Equal(new[] { "work until 10:20" }, _events);

            at(10, 19, 59);
            Scheduler.tick();
            Assert.Equal(new[] { "tick -1" }, _events);

            at(10, 20);
            Scheduler.tick();
            // Two ticks at 10:20 raise due only once.
            Scheduler.tick();
            Assert.Equal(new[] { "due" }, _events);

            Scheduler.beginBreak();
            Assert.True(Scheduler.ElapsedTime < 0);
            at(10, 24, 59);
            Scheduler.tick();
            Assert.Empty(_events);
            at(10, 25);
            Scheduler.tick();
            // The break runs five minutes from 10:20, and the next work period runs twenty more,
            // to 10:45.
            Assert.Equal(new[] { "break over", "work until 10:45" }, _events);
        }

        [Fact]
        public void SnoozeMovesTheBreak()
        {
            Scheduler.startWorkTracking();
            at(10, 20);
            Scheduler.tick();

            // Snoozing five minutes from 10:20 moves the break to 10:25: due stays absent at 10:24
            // and is raised at 10:25.
            Scheduler.snooze((int)SnoozeDuration.SnoozeFiveMins);
            Assert.Equal(new[] { "due", "break moved to 10:25" }, _events);
            at(10, 24);
            Scheduler.tick();
            Assert.DoesNotContain("due", _events);
            at(10, 25);
            Scheduler.tick();
            Assert.Equal(new[] { "due" }, _events);
        }

        [Fact]
        public void WorkHoursPauseTracking_AndItResumesAtTheirNextStart()
        {
            _prefs.UseWorkSchedule = true;
            _prefs.WorkDays = SelectedDaysInWeek.Weekdays;
            _prefs.WorkFrom = new TimeSpan(9, 0, 0);
            _prefs.WorkTo = new TimeSpan(18, 0, 0);
            at(17, 50);
            Scheduler.startWorkTracking();

            at(18, 0);
            Scheduler.tick();
            // 18:00 is WorkTo, so tracking stops and the next start is the following weekday at
            // 09:00.
            Assert.Equal(new[] { "hours finished, resumes 12-15 09:00" }, _events);
            Assert.Equal(new DateTime(2026, 12, 15, 9, 0, 0), Scheduler.NextScheduleStart.Value.ToLocalTime());

            at(8, 59, 0, 15);
            // Outside work hours only the work-hours check is called; at 08:59 it still waits.
            Scheduler.scheduleTick();
            Assert.Empty(_events);
            at(9, 0, 0, 15);
            Scheduler.scheduleTick();
            Assert.Equal(new[] { "hours resumed", "work until 09:20" }, _events);
        }

        [Fact]
        public void WorkHours_SkipDaysOff_AndStartingOutsideThemWaits()
        {
            _prefs.UseWorkSchedule = true;
            _prefs.WorkDays = SelectedDaysInWeek.Weekdays;
            var friday = new DateTime(2026, 12, 18, 18, 30, 0, DateTimeKind.Local);
            // Friday 18:30 is past WorkTo, so Saturday and Sunday are skipped to Monday; WorkFrom
            // is not set in this test, so 09:00 comes from the default.
            Assert.Equal(new DateTime(2026, 12, 21, 9, 0, 0), Scheduler.nextWorkHoursStart(friday, _prefs));

            _prefs.WorkDays = SelectedDaysInWeek.None;
            // With no work days there is no next start, so the result is null.
            Assert.Null(Scheduler.nextWorkHoursStart(friday, _prefs));

            _prefs.WorkDays = SelectedDaysInWeek.Weekdays;
            at(7, 0);
            Scheduler.startWorkTracking();
            // Starting at 07:00, before that day's hours, reports finished at once and waits for
            // 09:00 the same day.
            Assert.Equal(new[] { "hours finished, resumes 12-14 09:00" }, _events);
            Assert.True(Scheduler.IsOutsideSchedule);
        }

        [Fact]
        public void IdleAsLongAsABreak_CountsAsTheBreak_AndWorkRestartsWhenTheUserIsBack()
        {
            _prefs.RestWorkIdle = true;
            Scheduler.startWorkTracking();
            at(10, 10);
            Scheduler.IdleTime = () => TimeSpan.FromMinutes(5);
            Scheduler.tick();
            Scheduler.tick();
            Assert.Equal(new[] { "idle" }, _events);

            at(10, 30);
            Scheduler.IdleTime = () => TimeSpan.Zero;
            Scheduler.tick();
            Assert.Equal("back", _events[0]);
            // On return at 10:30, work runs twenty minutes from then, to 10:50.
            Assert.Equal(new DateTime(2026, 12, 14, 10, 50, 0), Scheduler.EndWorkTime.ToLocalTime());
        }
    }
}
