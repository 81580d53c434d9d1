using ConvertCommon.Properties;
using System;
using System.Runtime.ConstrainedExecution;
using System.Windows.Controls;
using System.Windows.Threading;
using ToolboxCommon;

namespace ConvertCommon
{
    /// <summary>
    /// Estimates time left from elapsed time and percent done, and keeps a one-shot-per-call tick
    /// counter in seconds.
    /// </summary>
    public class EstimateTime
    {
        /// <summary>
        /// Store the time to start conversion
        /// </summary>
        DateTime StartConvertingTime { get; set; }

        /// <summary>
        /// Time remaining until the conversion is complete
        /// </summary>
        TimeSpan RemainTime { get; set; }

        /// <summary>
        /// Timer that calculates remaining time every 1 second / don't decrease to prevent performance issue
        /// </summary>
        DispatcherTimer EstTimer;

        /// <summary>
        /// Timer tick
        /// </summary>
        int tick;

        /// <summary>
        /// Triggered when conversion is finished
        /// </summary>
        public Action OnFinishEvent { get; set; }


        /// <summary>
        /// EstimateTime constructor
        /// </summary>
        /// <param name="startConvertingTime"></param>
        public EstimateTime(DateTime startConvertingTime)
        {

            StartConvertingTime = startConvertingTime;

            EstTimer = new DispatcherTimer();
            EstTimer.Interval = TimeSpan.FromSeconds(1);
            EstTimer.Tick += (s, e) =>
            {
                // tick counts seconds since the last setEstimate, because each step adds exactly
                // the interval just used.
                var timeLeft = TimeSpan.FromSeconds(RemainTime.TotalSeconds - tick);
                // Above 12 s left the timer steps every 3 s; at 12 s or less it steps every
                // second. Example: 20 s left ticks at 3, 6, 9 and then 10.
                if (timeLeft.TotalSeconds <= 12)
                {
                    // Accurate timer
                    EstTimer.Interval = TimeSpan.FromSeconds(1);
                    tick += 1;
                }

                else
                {
                    // Minimal timer
                    EstTimer.Interval = TimeSpan.FromSeconds(3);
                    tick += 3;
                }
            };
        }

        /// <summary>
        /// For stopping the EstTimer.
        /// </summary>
        public void Stop()
        {
            EstTimer?.Stop();
        }

        /// <summary>
        /// Sets the estimated time remaining until the conversion is complete.
        /// </summary>
        /// <param name="progressValue"></param>
        public void setEstimate(int progressValue)
        {
            // Remaining time is elapsed × (100 − percent) / percent. Example: 30 s elapsed at 25 %
            // gives 30 × 75 / 25 = 90 s. At 100 % it is zero.
            RemainTime = TimeSpan.FromSeconds(
                (DateTime.Now - StartConvertingTime).TotalSeconds * (100 - progressValue) / progressValue
                );

            // Each new estimate restarts the tick count, so ticks measure seconds since this
            // estimate.
            tick = 0;
            EstTimer.Start();
        }

        /// <summary>
        /// Get the remaining time and print it correctly for time left in a convert item
        /// </summary>
        /// <returns></returns>
        public string getTimeLeft()
        {
            // Formats RemainTime as set by the last setEstimate call, less the seconds ticked
            // since then.
            return Utils.getTimeLeftString(RemainTime - TimeSpan.FromSeconds(tick));
        }

    }
}
