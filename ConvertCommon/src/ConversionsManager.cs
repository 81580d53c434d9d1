using ConvertCommon.Properties;
using iTunesLib;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using ToolboxCommon;
using ToolboxCommon.Controls;

namespace ConvertCommon
{
    /// <summary>
    /// ConversionsManager keeps track of the conversion engines and reports their overall progress.
    /// </summary>
    public class ConversionsManager
    {
        /// <summary>
        /// List of grabbers
        /// </summary>
        static List<ConvertEngine> _grabbers = new List<ConvertEngine>();

        /// <summary>
        /// Creates new grabber object and returns it to the calling code.
        /// </summary>
        /// <param name="videoFile">The input video to convert</param>
        /// <param name="container"></param>
        /// <param name="isVideo"></param>
        /// <returns></returns>
        public ConvertEngine AddGrabber(string videoFile, int container, bool isVideo = true)
        {
            // Create the grabber object.
            var grabber = new ConvertEngine(videoFile, container, isVideo);
            if (grabber == null)
            {
                return null;
            }

            // Subscribe the conversion's progress event.
            grabber.ConversionProgress += (o, p, s) => calcTotalProgress();
            // Subscribe the state changed event. We will use this to recalculate overall progress for grid
            grabber.StateChanged += (o, s) => calcTotalProgress();

            // Add this grabber to the list.
            _grabbers.Add(grabber);

            // The engine is now in the static list, which every ConversionsManager instance
            // shares. Its progress and state events recompute the overall figure.
            return grabber;
        }

        /// <summary>
        /// Removes a grabber object from the list.
        /// </summary>
        /// <param name="grabber"></param>
        public void RemoveGrabber(ConvertEngine grabber)
        {
            // A running engine is cancelled before it leaves the list, so no conversion keeps
            // running without being tracked here.
            if (grabber.IsRunning)
            {
                grabber.Cancel();
            }
            // The event handlers attached in AddGrabber stay attached, so later events from this
            // engine still recompute the total over the remaining list.
            _grabbers.Remove(grabber);
        }

        /// <summary>
        /// Removes a list of grabbers after canceling all ongoing conversions. 
        /// </summary>
        /// <param name="grabbers"></param>
        public void RemoveGrabbers(List<ConvertEngine> grabbers)
        {
            foreach (ConvertEngine g in grabbers)
            {
                // Same cancel-then-remove order as RemoveGrabber, applied to each engine in turn.
                if (g.IsRunning)
                {
                    g.Cancel();
                }
                _grabbers.Remove(g);
            }
        }

        /// <summary>
        /// Handler for the grabber progress event. Calculates the overall
        /// progress and state and triggers the overall progress event.
        /// </summary>
        public void calcTotalProgress()
        {
            int activeConversions = 0;
            int progressSum = 0;

            OverallState state = OverallState.None;

            // Check all the running jobs. Calculate the average completion
            // percentage.
            foreach (var grabber in _grabbers)
            {
                // Only engines in the Converting state count toward the average. Engines in other
                // states can only change the reported state.
                if (grabber._state == ConvertEngine.ConversionState.Converting)
                {
                    if (grabber.Percent == 0)
                    {
                        state = OverallState.Analyzing;
                    }

                    activeConversions++;
                    progressSum += grabber.Percent;
                }
                else if (
                    grabber._state == ConvertEngine.ConversionState.Analyzing ||
                    grabber._state == ConvertEngine.ConversionState.Parsed)
                {
                    state = OverallState.Analyzing;
                }
                else if (grabber._state == ConvertEngine.ConversionState.Failed)
                {
                    // Failed and Analyzing overwrite each other, so the one set later in list
                    // order remains.
                    state = OverallState.Failed;
                }
            }

            // Converting wins over Analyzing and Failed whenever at least one engine is
            // converting. Otherwise the last engine in list order that is analyzing, parsed or
            // failed sets the state.
            if (activeConversions > 0)
            {
                state = OverallState.Converting;
            }

            // Calculate the progress percent value
            var progress = activeConversions > 0 ? (double)progressSum / (100 * activeConversions) : 0;
            // Example: two engines converting at 40 and 80 give 120 / (100 * 2) = 0.6. The value
            // sent is a fraction from 0 to 1, not a percent.
            OverallProgressChanged?.Invoke(this, progress, state);
        }

        /// <summary>
        /// Returns true if there are any active conversions.
        /// </summary>
        /// <returns></returns>
        public bool hasActiveConversion()
        {
            // Parsed, Analyzing and Converting count as active. Failed and any other state do not.
            foreach (var grabber in _grabbers)
            {
                var state = grabber._state;
                if (state == ConvertEngine.ConversionState.Parsed ||
                    state == ConvertEngine.ConversionState.Analyzing ||
                    state == ConvertEngine.ConversionState.Converting)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Cancels active conversions.
        /// </summary>
        public void cancelAll()
        {
            // Cancel is called on every engine that has not finished, and all engines stay in the
            // list; a finished one keeps its state.
            _grabbers.Where(g => g._state != ConvertEngine.ConversionState.Converted && g._state != ConvertEngine.ConversionState.AddedToiTunes).ToList().ForEach(g => g.Cancel());
        }

        // INTERFACE ///////////////////////////////////////////////////////////////

        public enum OverallState
        {
            None,
            Converting,
            Analyzing,
            Failed,
            // The names ConvertAudio uses.
            Started = Analyzing,
            Running = Converting,
            Error = Failed
        }

        /// <summary>
        /// progress is a fraction from 0 to 1, and state is the combined OverallState.
        /// </summary>
        public delegate void OverallProgressEventHandler(object sender, double progress, OverallState state);

        /// <summary>
        /// The overall progress of all conversions happens on this event
        /// </summary>
        public event OverallProgressEventHandler OverallProgressChanged;
    }
}
