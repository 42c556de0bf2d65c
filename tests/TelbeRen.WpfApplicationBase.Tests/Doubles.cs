/*
 * Recording doubles for the view model tests: each one collects the calls it receives as strings
 * in a list, or answers with a preset result, so tests can compare the calls in order. The
 * assembly attribute turns off parallel runs, so tests that share VFLogger.Instance, the
 * registered user interaction and the program information never run at the same time.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Prism.Regions;
using TelbeRen.ValiFrame.Base.UserInteraction;
using TelbeRen.ValiFrame.Logging;
using TelbeRen.WpfUtilities.Services;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace TelbeRen.WpfApplicationBase.Tests
{
    /// <summary>
    /// Records navigation requests and answers them with the given result, as a region manager
    /// without WPF would.
    /// </summary>
    internal class RecordingRegionManager : IRegionManager
    {
        /// <summary>
        /// Each request is kept as the region name and source joined by a slash, such as
        /// "DynamicLaunchRegion/ConnectionMainView".
        /// </summary>
        public List<string> Requests { get; } = new List<string>();
        public bool Succeeds { get; set; } = true;

        public void RequestNavigate(string regionName, string source, Action<NavigationResult> navigationCallback)
        {
            Requests.Add(regionName + "/" + source);
            // The callback runs before RequestNavigate returns, so navigation counts as finished
            // at once; a failing result carries an Exception with the text "no view".
            navigationCallback(new NavigationResult(Succeeds, Succeeds ? null : new Exception("no view")));
        }
    }

    internal class RecordingProgressBar : IProgressBar
    {
        public List<string> Calls { get; } = new List<string>();

        /// <summary>
        /// The value is turned into text by concatenation, so a progress of 10 is recorded as
        /// "progress 10".
        /// </summary>
        public void UpdateProgress(double progressValue) => Calls.Add("progress " + progressValue);
        public void UpdateSeverity(VFLogSeverityE severity) => Calls.Add("severity " + severity);
        public void ResetProgress() => Calls.Add("reset");
        public void CompleteProgress() => Calls.Add("complete");
    }

    /// <summary>
    /// A UI thread that runs each Send at once, then the one action given to it next.
    /// </summary>
    internal class InterleavingContext : SynchronizationContext
    {
        public Action After { get; set; }

        /// <summary>
        /// Runs the work at once on the calling thread, then runs After at most once.
        /// </summary>
        public override void Send(SendOrPostCallback d, object state)
        {
            d(state);
            Action after = After;
            // After is cleared before it runs, so a Send made from within it does not run it
            // again.
            After = null;
            after?.Invoke();
        }
    }

    internal class RecordingUserInteraction : IUserInteraction
    {
        public List<string> Messages { get; } = new List<string>();

        /// <summary>
        /// Stored as the caption, a colon and the message, which the tests match with StartsWith
        /// and EndsWith.
        /// </summary>
        public void ShowMessage(string message, string caption) => Messages.Add(caption + ": " + message);
    }
}
