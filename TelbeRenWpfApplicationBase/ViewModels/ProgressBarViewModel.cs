/*
 * Feeds a progress bar whose value and colors follow the progress of work and the log severity.
 * Callers report increments, resets, completion and severity through public methods. These go
 * through Progress<T> reporters, which post RefreshGui and UpdateColor onto the synchronization
 * context captured at construction, so the bound properties change on that thread. Progress
 * accumulates in m_CurrentProgress and is held at 95 until CompleteProgress shows 100.
 */
using TelbeRen.ValiFrame.Logging;
using TelbeRen.WpfUtilities.Constants;
using TelbeRen.WpfUtilities.Services;
using Prism.Mvvm;
using System;
using System.Windows.Media;

namespace TelbeRen.WpfApplicationBase.ViewModels
{
    public class ProgressBarViewModel : BindableBase, IProgressBar
    {
        private IProgress<double> m_ProgressReporter;
        private IProgress<VFLogSeverityE> m_SeverityReporter;
        /// <summary>
        /// Running total of the reported increments, in percent; ProgressBarValue only changes once
        /// a report is delivered.
        /// </summary>
        private double m_CurrentProgress;
        private double m_ProgressBarValue;
        private Brush m_ProgressBarPrimaryColor;
        private Brush m_ProgressBarSecondaryColor;
        public double ProgressBarValue
        {
            get
            {
                return m_ProgressBarValue;
            }
            set
            {
                SetProperty(ref m_ProgressBarValue, value);
            }
        }

        public Brush ProgressBarPrimaryColor
        {
            get
            {
                return m_ProgressBarPrimaryColor;
            }
            set
            {
                SetProperty(ref m_ProgressBarPrimaryColor, value);
            }
        }

        public Brush ProgressBarSecondaryColor
        {
            get
            {
                return m_ProgressBarSecondaryColor;
            }
            set
            {
                SetProperty(ref m_ProgressBarSecondaryColor, value);
            }
        }

        public ProgressBarViewModel()
        {
            // Progress<T> captures the current synchronization context here, so a view model built
            // on the UI thread updates the bar on the UI thread even when reports come from worker
            // threads.
            m_ProgressReporter = new Progress<double>(RefreshGui);
            m_SeverityReporter = new Progress<VFLogSeverityE>(UpdateColor);
            // Called directly rather than reported, so the Info colors are in place before any
            // asynchronous report arrives.
            UpdateColor(VFLogSeverityE.Info);
        }

        private void RefreshGui(double progressValue)
        {
            ProgressBarValue = progressValue;
        }

        private void UpdateColor(VFLogSeverityE severity)
        {
            // Warning and Critical each get their own brushes; every other severity, Info
            // included, falls back to the blue and Info pair.
            switch (severity)
            {
                case VFLogSeverityE.Warning:
                    ProgressBarPrimaryColor = (Brush)System.Windows.Application.Current.Resources[ResourceKey.TelbeRenOrange];
                    ProgressBarSecondaryColor = (Brush)System.Windows.Application.Current.Resources[ResourceKey.Warning];
                    break;
                case VFLogSeverityE.Critical:
                    ProgressBarPrimaryColor = (Brush)System.Windows.Application.Current.Resources[ResourceKey.TelbeRenRed];
                    ProgressBarSecondaryColor = (Brush)System.Windows.Application.Current.Resources[ResourceKey.Critical];
                    break;
                default:
                    ProgressBarPrimaryColor = (Brush)System.Windows.Application.Current.Resources[ResourceKey.TelbeRenBlue];
                    ProgressBarSecondaryColor = (Brush)System.Windows.Application.Current.Resources[ResourceKey.Info];
                    break;
            }
        }

        public void UpdateProgress(double progressIncrementInPercentage)
        {
            m_CurrentProgress += progressIncrementInPercentage;
            // Caps the running total so the bar never looks finished before CompleteProgress. For
            // example, at 90 an increment of 10 gives 100, which is held at 95. Only the upper
            // bound is capped.
            if (m_CurrentProgress > 95)
            {
                m_CurrentProgress = 95;
            }

            m_ProgressReporter?.Report(m_CurrentProgress);
        }

        public void ResetProgress()
        {
            m_CurrentProgress = 0.0;
            m_ProgressReporter.Report(m_CurrentProgress);
            m_SeverityReporter?.Report(VFLogSeverityE.Info);
        }

        public void CompleteProgress()
        {
            // The counter is zeroed while the bar shows 100, so after completion the next
            // UpdateProgress(5) starts over and shows 5.
            m_CurrentProgress = 0.0;
            m_ProgressReporter.Report(100);
        }

        public void UpdateSeverity(VFLogSeverityE severity)
        {
            m_SeverityReporter?.Report(severity);
        }
    }
}
