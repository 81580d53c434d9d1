/*
 * Each day owns one bit, so values combine into day sets.
 */
using System;

namespace BreakTime
{
    [Flags]
    public enum SelectedDaysInWeek
    {
        None = 0,
        DaySun = 1,
        DayMon = 2,
        DayTues = 4,
        DayWed = 8,
        DayThu = 16,
        DayFri = 32,
        DaySat = 64,
        /// <summary>
        /// Sums to 62, the Monday through Friday bits.
        /// </summary>
        Weekdays = DayMon | DayTues | DayWed | DayThu | DayFri
    }
}
