/*
 * Defines log severities, the entry record and a single process-wide logger behind the logging
 * interface. Each severity method funnels into one Write, which folds any exception into the
 * message text and stamps the entry with local time. Write then appends the entry to the log file
 * once a file name has been set, and finally raises the event for subscribers. File appends and
 * changes of file name take the same lock, so they never run at the same time.
 */
using System;
using System.IO;

namespace TelbeRen.ValiFrame.Logging
{
    /// <summary>
    /// Severity of a log entry. Info, Warning and Critical rise in this order; every other
    /// severity lies below Warning, so only warnings and criticals count as trouble.
    /// </summary>
    public enum VFLogSeverityE
    {
        /// <summary>
        /// Members take the values 0 upward in declaration order, so any comparison such as
        /// severity &gt;= Warning depends on this order; inserting a member shifts every later
        /// value.
        /// </summary>
        Tracing,
        Internal,
        DebugProgress,
        DebugInfo,
        DebugWarning,
        Progress,
        Info,
        Warning,
        Critical
    }

    public class VFLogEntry
    {
        public VFLogEntry(VFLogSeverityE severity, string message)
        {
            Time = DateTime.Now;
            Severity = severity;
            Message = message;
        }

        public DateTime Time { get; }
        public VFLogSeverityE Severity { get; }
        public string Message { get; }

        public override string ToString()
        {
            // Gives the time to the millisecond, the severity's member name and the message,
            // separated by tabs. A message that carries an exception spans several lines in the
            // file.
            return Time.ToString("yyyy-MM-dd HH:mm:ss.fff") + "\t" + Severity + "\t" + Message;
        }
    }

    public class VFLogEntryEventArgs : EventArgs
    {
        public VFLogEntryEventArgs(VFLogEntry logEntry)
        {
            LogEntry = logEntry;
        }

        public VFLogEntry LogEntry { get; }
    }

    /// <summary>
    /// The logging calls that instruments and views make.
    /// </summary>
    public interface ILogger
    {
        void Critical(string message);
        void Critical(string message, Exception exception);
        void Critical(Exception exception);
        void DebugInfo(string message);
        void DebugProgress(string message);
        void DebugWarning(string message);
        void Info(string message);
        void Internal(string message);
        void Internal(string message, Exception exception);
        void Internal(Exception exception);
        void Progress(string message);
        void Tracing(string message);
        void Warning(string message);
        void Warning(string message, Exception exception);
    }

    /// <summary>
    /// A logger that also drives a progress bar.
    /// </summary>
    public interface ILoggerProgressBar : ILogger
    {
        void Progress(string message, double increment);
        void ResetProgress();
        void CompleteProgress(string message);
        void CompleteProgress();
    }

    /// <summary>
    /// The one logger of a program. Every entry raises NewLogEntryInsert and, once Filename is
    /// set, is appended to that file.
    /// </summary>
    public class VFLogger : ILogger
    {
        private static readonly VFLogger s_Instance = new VFLogger();
        private readonly object m_FileLock = new object();
        private string m_Filename;

        private VFLogger()
        {
        }

        public static VFLogger Instance => s_Instance;

        public event EventHandler<VFLogEntryEventArgs> NewLogEntryInsert;

        /// <summary>
        /// Setting the name creates the file's folder and the file; it throws when either cannot
        /// be created.
        /// </summary>
        public string Filename
        {
            get { return m_Filename; }
            set
            {
                // GetFullPath resolves a relative name against the current directory, so a bare
                // file name still yields a folder. A null or empty value throws here, before
                // m_Filename changes.
                string directory = Path.GetDirectoryName(Path.GetFullPath(value));
                Directory.CreateDirectory(directory);
                lock (m_FileLock)
                {
                    // Appending nothing creates a missing file and keeps any existing content, so
                    // the file is proven writable before it is adopted.
                    File.AppendAllText(value, "");
                    m_Filename = value;
                }
            }
        }

        public void Critical(string message) => Write(VFLogSeverityE.Critical, message);
        public void Critical(string message, Exception exception) => Write(VFLogSeverityE.Critical, message, exception);
        public void Critical(Exception exception) => Write(VFLogSeverityE.Critical, null, exception);
        public void DebugInfo(string message) => Write(VFLogSeverityE.DebugInfo, message);
        public void DebugProgress(string message) => Write(VFLogSeverityE.DebugProgress, message);
        public void DebugWarning(string message) => Write(VFLogSeverityE.DebugWarning, message);
        public void Info(string message) => Write(VFLogSeverityE.Info, message);
        public void Internal(string message) => Write(VFLogSeverityE.Internal, message);
        public void Internal(string message, Exception exception) => Write(VFLogSeverityE.Internal, message, exception);
        public void Internal(Exception exception) => Write(VFLogSeverityE.Internal, null, exception);
        public void Progress(string message) => Write(VFLogSeverityE.Progress, message);
        public void Tracing(string message) => Write(VFLogSeverityE.Tracing, message);
        public void Warning(string message) => Write(VFLogSeverityE.Warning, message);
        public void Warning(string message, Exception exception) => Write(VFLogSeverityE.Warning, message, exception);

        private void Write(VFLogSeverityE severity, string message, Exception exception = null)
        {
            if (exception != null)
                message = message == null ? exception.ToString() : message + Environment.NewLine + exception;

            // An entry with neither message nor exception is stored with an empty message, so the
            // file and subscribers never see null.
            VFLogEntry entry = new VFLogEntry(severity, message ?? "");
            lock (m_FileLock)
            {
                if (m_Filename != null)
                    File.AppendAllText(m_Filename, entry + Environment.NewLine);
            }
            // Raised after the append and outside the lock, so slow handlers do not delay other
            // threads' writes. A handler that throws passes its exception to the caller of the
            // logging method, after the entry is already in the file.
            NewLogEntryInsert?.Invoke(this, new VFLogEntryEventArgs(entry));
        }
    }
}
