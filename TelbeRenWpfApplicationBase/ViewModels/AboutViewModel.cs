/*
 * Backs the About view: the constructor fills the title, license summary, version and release date
 * from ProgramInformation and the feature manager, and three lazily created commands open the
 * changelog file, copy the license summary to the clipboard and open the web site in the default
 * browser. Each command catches its own exceptions and reports them through
 * Services.UserInteraction.ShowMessage, so a failed action shows a message instead of reaching the
 * dispatcher's unhandled-exception handler.
 */
using TelbeRen.ValiFrame.Base;
using TelbeRen.ValiFrame.Licensing;
using Prism.Commands;
using Prism.Events;
using Prism.Mvvm;
using System;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Windows;

namespace TelbeRen.WpfApplicationBase.ViewModels
{
    public class AboutViewModel : BindableBase
    {
        /// <summary>
        /// Backing fields for the properties that raise change notification through SetProperty.
        /// </summary>
        private string m_Title;
        private string m_LicenseSummary;

        private DelegateCommand m_ViewChangelogCommand;
        private DelegateCommand m_CopyToClipboardCommand;
        private DelegateCommand m_NavigateToTelbeRenWebsiteCommand;

        public string Title
        {
            get { return m_Title; }
            set { this.SetProperty(ref m_Title, value); }
        }

        /// <summary>
        /// ValiFrameVersion and ReleaseDate are plain auto-properties with no change notification,
        /// so a view sees the values set in the constructor.
        /// </summary>
        public string ValiFrameVersion { get; set; }
        public string ReleaseDate { get; set; }

        public ObservableCollection<string> LicenseInfo { get; set; }

        public string LicenseSummary
        {
            get { return m_LicenseSummary; }
            set { this.SetProperty(ref m_LicenseSummary, value); }
        }

        /// <summary>
        /// The command is created on first read and the same instance is returned afterwards.
        /// </summary>
        public DelegateCommand ViewChangelogCommand => m_ViewChangelogCommand ?? (m_ViewChangelogCommand = new DelegateCommand(ExecuteViewChangelogCommand));

        void ExecuteViewChangelogCommand()
        {
            // For a Standard of "X", this is the program files folder for "X" combined with
            // "X_changelog.txt".
            string changelogPath = Path.Combine(VFDirectories.ProgramFiles(ProgramInformation.Standard), ProgramInformation.Standard + "_changelog.txt");

            // A missing file gets its own message, so only failures of the launch itself reach the
            // catch block.
            if (File.Exists(changelogPath))
            {
                try
                {
                    // UseShellExecute lets the shell open the text file with its associated
                    // program instead of trying to run it as an executable.
                    Process.Start(new ProcessStartInfo(changelogPath) { UseShellExecute = true });
                }
                catch (Exception ex)
                {
                    Services.UserInteraction.ShowMessage("Error while trying to open changelog file '" + changelogPath + "'." + Environment.NewLine + Environment.NewLine + "Details: " + ex?.ToString(), "Changelog File Open Error");
                }
            }
            else
            {
                Services.UserInteraction.ShowMessage("Could not find changelog file '" + changelogPath + "'.", "Changelog File Open Error");
            }
        }

        public DelegateCommand CopyToClipboardCommand => m_CopyToClipboardCommand ?? (m_CopyToClipboardCommand = new DelegateCommand(ExecuteCopyToClipboardCommand));

        void ExecuteCopyToClipboardCommand()
        {
            // The timestamp is taken when the command runs, not when the view model was built.
            string summary = "License Information:" + Environment.NewLine + LicenseSummary + Environment.NewLine + Environment.NewLine
                + "Report created " + DateTime.Now.ToLongDateString() + " " + DateTime.Now.ToLongTimeString() + Environment.NewLine;
            try
            {
                // Clipboard.SetText can throw when another process holds the clipboard open, hence
                // the catch.
                Clipboard.SetText(summary, TextDataFormat.Text);
            }
            catch (Exception clipboardException)
            {
                Services.UserInteraction.ShowMessage("Cannot copy license information to clipboard. Details:" + clipboardException.Message, "Error");
            }
        }

        public DelegateCommand NavigateToTelbeRenWebsiteCommand => m_NavigateToTelbeRenWebsiteCommand ?? (m_NavigateToTelbeRenWebsiteCommand = new DelegateCommand(ExecuteNavigateToTelbeRenWebsiteCommand));

        void ExecuteNavigateToTelbeRenWebsiteCommand()
        {
            try
            {
                // UseShellExecute is needed for a URL to open in the default browser.
                Process.Start(new ProcessStartInfo("http://www.vendor.example") { UseShellExecute = true });
            }
            catch (Exception ex)
            {
                Services.UserInteraction.ShowMessage("Error while trying to open web browser to navigate to www.vendor.example!" + "\n\nDetails: " + ex?.ToString(), "Browser Open Error");
            }
        }

        public AboutViewModel()
        {
            UpdateVersionInfo();
            
            Title = "About " + ProgramInformation.Name;
        }

        private void UpdateVersionInfo()
        {
            VFFeatureManager manager = VFFeatureManager.Instance;
            // Each summary line from the feature manager becomes one line, so ["A", "B"] gives "A"
            // and "B" separated by Environment.NewLine.
            LicenseSummary = string.Join(Environment.NewLine, manager.GetSummary());
            SetValiFrameVersion();
        }

        public void SetValiFrameVersion()
        {
            ValiFrameVersion = "Version " + ProgramInformation.Version.VersionString;
            // Formats the date as a four-digit year, two-digit month and two-digit day joined by
            // hyphens.
            ReleaseDate = "Release Date " + ProgramInformation.ReleaseDate.ToString("yyyy-MM-dd");
        }
    }
}
