/*
 * Supplies the texts shown on the splash screen while the application starts. The constructor sets
 * the initial values from ProgramInformation, and two published events later replace the status
 * message and the title.
 */
using TelbeRen.FrameGeneratorWpfBase.ViewModels;
using TelbeRen.ValiFrame.Base;
using TelbeRen.ValiFrame.Logging;
using TelbeRen.WpfApplicationBase.Views;
using TelbeRen.WpfUtilities.Events;
using Prism.Events;
using Prism.Mvvm;
using System;

namespace TelbeRen.WpfApplicationBase.ViewModels
{
    public class SplashViewModel : FrameGeneratorViewModelBase
    {
        private string m_SplashMessage;
        private string m_Title;
        private string m_MainTitle;
        private string m_ProductPartnerLabel;
        private string m_Version;



        public string SplashMessage
        {
            get { return m_SplashMessage; }
            set { SetProperty(ref m_SplashMessage, value); }
        }

        public string Title
        {
            get { return m_Title; }
            set { SetProperty(ref m_Title, value); }
        }

        public string MainTitle
        {
            get { return m_MainTitle; }
            set { SetProperty(ref m_MainTitle, value); }
        }

        public string ProductPartnerLabel
        {
            get { return m_ProductPartnerLabel; }
            set { SetProperty(ref m_ProductPartnerLabel, value); }
        }

        public string Version
        {
            get { return m_Version; }
            set { SetProperty(ref m_Version, value); }
        }

        public SplashViewModel(IEventAggregator ea)
        {
            // With Prism's default options these handlers run on the publishing thread and simply
            // assign the properties.
            ea.GetEvent<UpdateSplashMessageEvent>().Subscribe(UpdateSplashMessage);
            ea.GetEvent<UpdateSplashTitle>().Subscribe(UpdateTitle);
            SplashMessage = "Initializing Frame Generator";
            // A null label becomes an empty string, so the bound text shows nothing instead of
            // null.
            this.ProductPartnerLabel = ProgramInformation.PartnerProgramLabel ?? "";
            // The leading space is part of the displayed main title; a label X yields " X Software
            // Platform".
            this.MainTitle = " " + ProgramInformation.ProgramLabel + " Software Platform";
            this.Version = string.Format("Version {0}", ProgramInformation.Version);
            // This is only the starting title; an UpdateSplashTitle event replaces it through
            // UpdateTitle.
            this.Title = ProgramInformation.StandardLabelLong ?? "";
        }

        private void UpdateTitle(string title)
        {
            this.Title = title;
        }

        private void UpdateSplashMessage(string message)
        {
            SplashMessage = message;
        }
    }
}
