using System;
using TelbeRen.ValiFrame.Logging;

namespace TelbeRen.WpfUtilities.Services
{
    /// <summary>
    /// This is the progress bar view model interface use to manage progress of downloads, 
    /// operations, processing
    /// </summary>
    public interface IProgressBar
    {

        /// <summary>
        /// Updates the progress of the progress bar.
        /// </summary>
        /// <param name="progressValue">Progress Value as a percent from 0-100%</param>
        void UpdateProgress(double progressValue);

        /// <summary>
        /// Updates the worst case message severity of logging messages with the progress bar
        /// </summary>
        /// <param name="severity">type of severity</param>
        void UpdateSeverity(VFLogSeverityE severity);

        /// <summary>
        /// Resets the progress bar to ZERO/INDETERMINATE progress, no message
        /// </summary>
        void ResetProgress();

        /// <summary>
        /// Marks the progress bar as completed with visual indication to the user
        /// </summary>
        void CompleteProgress();
    }
}
