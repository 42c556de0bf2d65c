/*
 * Mirrors log entries from the shared VFLogger into an observable list for display and selects
 * each new entry as it arrives. Additions and clears are marshalled onto the synchronization
 * context captured when the view model is built. Two commands let the user open the log file in
 * its associated program or empty the displayed list.
 */
using TelbeRen.ValiFrame.Logging;
using Prism.Commands;
using Prism.Mvvm;
using System;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using TelbeRen.WpfUtilities.Constants;
using Prism.Regions;
using Prism.Ioc;
using TelbeRen.ValiFrame.Base.UserInteraction;
using TelbeRen.ValiFrame.Base;
using Prism.Modularity;

namespace TelbeRen.WpfApplicationBase.ViewModels
{
    public class LogViewModel : BindableBase
    {
        private readonly ILoggerProgressBar _logger;
        private ObservableCollection<VFLogEntry> m_DisplayedLogs;
        /// <summary>
        /// Captured from the constructing thread, so the view model must be created on the UI
        /// thread; otherwise Current is null and the later Send calls fail.
        /// </summary>
        private SynchronizationContext uiContext;
        private VFLogEntry m_SelectedLog;

        public ObservableCollection<VFLogEntry> DisplayedLogs
        {
            get { return m_DisplayedLogs; }
            set { SetProperty(ref m_DisplayedLogs, value); }
        }

        public VFLogEntry SelectedLog
        {
            get { return m_SelectedLog; }
            set { SetProperty(ref m_SelectedLog, value); }
        }
        public LogViewModel(ILoggerProgressBar logger)
        {
            this._logger = logger;
            DisplayedLogs = new ObservableCollection<VFLogEntry>();
            uiContext = SynchronizationContext.Current;
            // The handler is attached to the singleton logger, so entries logged from any thread
            // after this point reach this list.
            VFLogger.Instance.NewLogEntryInsert += Logger_NewLogEntryInsert;
        }

        private void Logger_NewLogEntryInsert(object sender, VFLogEntryEventArgs e)
        {
            // The add and the selection run together on the UI thread, so a clear from the view
            // cannot come between them.
            uiContext.Send(x => { DisplayedLogs.Add(e.LogEntry); SelectedLog = DisplayedLogs.Last(); }, null);
        }

        private DelegateCommand m_ShowLogFileCommand;

        public DelegateCommand ShowLogFileCommand
        {
            get
            {
                return m_ShowLogFileCommand ?? (m_ShowLogFileCommand = new DelegateCommand(ExecuteShowLogFileCommand));
            }
        }

        void ExecuteShowLogFileCommand()
        {
            // A missing file is reported to the user instead of attempting to start a process.
            if (File.Exists(VFLogger.Instance.Filename))
            {
                try
                {
                    // UseShellExecute opens the file with the program the shell associates with
                    // its type rather than trying to run the file itself.
                    Process.Start(new ProcessStartInfo(VFLogger.Instance.Filename) { UseShellExecute = true });
                }
                catch (Exception e)
                {
                    // The message contains the full exception text, including its stack trace.
                    Services.UserInteraction.ShowMessage("Error while trying to open log file!\n\nDetails: " + e, "Log file Open Error");
                }
            }
            else
            {
                Services.UserInteraction.ShowMessage("No log file available!", "Log file Open Error");
            }
        }

        private DelegateCommand m_ClearLogCommand;
        public DelegateCommand ClearLogCommand
        {
            get
            {
                return m_ClearLogCommand ?? (m_ClearLogCommand = new DelegateCommand(ExecuteClearLogCommand));
            }
        }

        private void ExecuteClearLogCommand()
        {
            // Only the displayed list is cleared; the log file and the logger are left as they
            // are. Send runs the clear synchronously on the UI context.
            uiContext.Send(x => DisplayedLogs.Clear(), null);
        }
    }
}
