using TelbeRen.ValiFrame.Logging;
using TelbeRen.WpfUtilities.Services;

namespace TelbeRen.WpfUtilities
{
    /// <summary>
    /// Provides the logging and VFLogger style progress bar. When used, it will output the message to VFLogger
    /// as well as update a progress bar with the percent complete based on the values passed in. The progress
    /// bar will text centered in it with updates to the message as well as visual indications of a 
    /// state in the logging system. The VFLogger extensions ILoggerProgressBar are an easy way to implement this
    /// on the C# controller, this class is designed for python integration to get the same behaviors as well
    /// </summary>
    public class VFLoggerProgressBar : ILoggerProgressBar, System.IDisposable
	{
		/// <summary>
		/// Null is accepted here; the progress methods check for it and log a debug warning instead
		/// of driving a bar, and the severity handler then only tracks the severity.
		/// </summary>
		readonly IProgressBar m_ProgressBarViewModel;
		/// <summary>
		/// Holds the highest severity seen since the last reset or completion, so the bar only
		/// changes state when things get worse.
		/// </summary>
		VFLogSeverityE m_WorstCaseSeverity;

        /// <summary>
        /// Constructor to create the VFLoggerProgressBar via python using the ViewModel as the progress bar 
        /// interface.
        /// </summary>
        /// <param name="progressBarViewModel"></param>
        public VFLoggerProgressBar(IProgressBar progressBarViewModel)
        {
			m_ProgressBarViewModel = progressBarViewModel;
			m_WorstCaseSeverity = VFLogSeverityE.Info;
			// The handler is attached to the shared logger instance until Dispose detaches it, so
			// this object stays reachable through that event until then.
			VFLogger.NewLogEntryInsert += VFLogger_NewLogEntryInsert;
        }

		/// <summary>
		/// Detaches from the logger's event, so this object and its view model can be collected.
		/// </summary>
		public void Dispose()
		{
			VFLogger.NewLogEntryInsert -= VFLogger_NewLogEntryInsert;
		}

		private void VFLogger_NewLogEntryInsert(object sender, VFLogEntryEventArgs e)
		{
			// Only a strictly higher severity reaches the view model, so repeated messages at the
			// current level send no further updates.
			if (e.LogEntry.Severity > m_WorstCaseSeverity)
			{
				m_WorstCaseSeverity = e.LogEntry.Severity;
				m_ProgressBarViewModel?.UpdateSeverity(m_WorstCaseSeverity);
			}
		}

		/// <summary>
		/// Resolved on each use rather than cached, so every call goes to whatever the current
		/// singleton instance is.
		/// </summary>
		VFLogger VFLogger => VFLogger.Instance;

		#region ILogger implementation

		/// <summary>
		/// Calls into the VFLogger severity and adjusts the progress bar "worst case" 
		/// severity for update to the progress bar state based on severity
		/// </summary>
		/// <param name="message">message to write</param>
		public void Critical(string message)
		{
			// The severity change reaches the bar only through the NewLogEntryInsert handler, not
			// through anything in this method.
			VFLogger.Critical(message);
		}

		/// <summary>
		/// Calls into the VFLogger severity and adjusts the progress bar "worst case" 
		/// severity for update to the progress bar state based on severity
		/// </summary>
		/// <param name="message">message to write</param>
        /// <param name="exception">exception associated with failure</param>
		public void Critical(string message, System.Exception exception)
		{
			VFLogger.Critical(message, exception);
		}

		/// <summary>
		/// Calls into the VFLogger severity and adjusts the progress bar "worst case" 
		/// severity for update to the progress bar state based on severity
		/// </summary>
        /// <param name="exception">exception associated with failure</param>
		public void Critical(System.Exception exception)
		{
			VFLogger.Critical(exception);
		}

		/// <summary>
		/// Calls into the VFLogger severity and adjusts the progress bar "worst case" 
		/// severity for update to the progress bar state based on severity
		/// </summary>
		/// <param name="message">message to write</param>
		public void DebugInfo(string message)
		{
			VFLogger.DebugInfo(message);
		}

		/// <summary>
		/// Calls into the VFLogger severity and adjusts the progress bar "worst case" 
		/// severity for update to the progress bar state based on severity
		/// </summary>
		/// <param name="message">message to write</param>
		public void DebugProgress(string message)
		{
			VFLogger.DebugProgress(message);
		}

		/// <summary>
		/// Calls into the VFLogger severity and adjusts the progress bar "worst case" 
		/// severity for update to the progress bar state based on severity
		/// </summary>
		/// <param name="message">message to write</param>
		public void DebugWarning(string message)
		{
			VFLogger.DebugWarning(message);
		}

		/// <summary>
		/// Calls into the VFLogger severity and adjusts the progress bar "worst case" 
		/// severity for update to the progress bar state based on severity
		/// </summary>
		/// <param name="message">message to write</param>
		public void Info(string message)
		{
			VFLogger.Info(message);
		}

		/// <summary>
		/// Calls into the VFLogger severity and adjusts the progress bar "worst case" 
		/// severity for update to the progress bar state based on severity
		/// </summary>
		/// <param name="message">message to write</param>
		public void Internal(string message)
		{
			VFLogger.Internal(message);
		}

		/// <summary>
		/// Calls into the VFLogger severity and adjusts the progress bar "worst case" 
		/// severity for update to the progress bar state based on severity
		/// </summary>
		/// <param name="message">message to write</param>
        /// <param name="exception">exception associated with failure</param>
		public void Internal(string message, System.Exception exception)
		{
			VFLogger.Internal(message, exception);
		}

		/// <summary>
		/// Calls into the VFLogger severity and adjusts the progress bar "worst case" 
		/// severity for update to the progress bar state based on severity
		/// </summary>
        /// <param name="exception">exception associated with failure</param>
        public void Internal(System.Exception exception)
		{
			VFLogger.Internal(exception);
		}

		/// <summary>
		/// Calls into the VFLogger severity and adjusts the progress bar "worst case" 
		/// severity for update to the progress bar state based on severity
		/// </summary>
		/// <param name="message">message to write</param>
		public void Progress(string message)
		{
			VFLogger.Progress(message);
		}

		/// <summary>
		/// Calls into the VFLogger severity and adjusts the progress bar "worst case" 
		/// severity for update to the progress bar state based on severity
		/// </summary>
		/// <param name="message">message to write</param>
		public void Tracing(string message)
		{
			VFLogger.Tracing(message);
		}

		/// <summary>
		/// Calls into the VFLogger severity and adjusts the progress bar "worst case" 
		/// severity for update to the progress bar state based on severity
		/// </summary>
		/// <param name="message">message to write</param>
		public void Warning(string message)
		{
			VFLogger.Warning(message);
		}

		/// <summary>
		/// Calls into the VFLogger severity and adjusts the progress bar "worst case" 
		/// severity for update to the progress bar state based on severity
		/// </summary>
		/// <param name="message">message to write</param>
        /// <param name="exception">exception associated with failure</param>
        public void Warning(string message, System.Exception exception)
		{
			VFLogger.Warning(message, exception);
		}

        #endregion

        #region ILoggerProgressBar implementation

        /// <summary>
		/// Calls into the VFLogger severity with a "progress" severity and updates the progress bar visualization
		/// the specifed increment percent
		/// </summary>
		/// <param name="message">message to write</param>
		/// <param name="increment">progress value passed to the progress bar</param>
		public void Progress(string message, double increment)
		{
			// The message is logged before the bar moves, so a severity raised by logging is
			// applied ahead of the progress update.
			VFLogger.Progress(message);
			if (m_ProgressBarViewModel != null)
			{
				m_ProgressBarViewModel.UpdateProgress(increment);
			}
			else
			{
				VFLogger.DebugWarning("Logging progress bar progress without a valid IProgress Implementation");
			}
		}

		/// <summary>
		/// Resets the presentation of the progress bar
		/// </summary>
		public void ResetProgress()
		{
			if (m_ProgressBarViewModel != null)
			{
				m_ProgressBarViewModel.ResetProgress();
			}
			else
			{
				VFLogger.DebugWarning("Logging progress bar progress without a valid IProgress Implementation");
			}

			// Reset after the view model call so the next Warning or Critical entry raises the
			// bar's state again from Info.
			m_WorstCaseSeverity = VFLogSeverityE.Info;
		}

        /// <summary>
        /// Marks the progress bar is complete with a message to be logged.
        /// </summary>
        public void CompleteProgress(string message)
        {
            // Logged before completing, so the entry is raised while the current worst severity is
            // still tracked; the overload below then resets it to Info.
            VFLogger.Progress(message);
            CompleteProgress();
        }

        /// <summary>
        /// Marks the progress bar is complete
        /// </summary>
        public void CompleteProgress()
		{
			if (m_ProgressBarViewModel != null)
			{
				m_ProgressBarViewModel.CompleteProgress();
			}
			else
			{
				VFLogger.DebugWarning("Logging progress bar progress without a valid IProgress Implementation");
			}

			// Same reset as ResetProgress, so a finished run does not carry its worst severity
			// into the next one.
			m_WorstCaseSeverity = VFLogSeverityE.Info;
		}

		#endregion
	}
}
