/*
 * Drives the connection page shown through region navigation and shares command states with the
 * launch window through the singleton IApplicationCommands. While the page is shown, all seven
 * command states are disabled. On leaving it, Apply, Load, Save and Reset are enabled, while
 * Restart, Stop and Abort stay disabled. When the view loads, the dynamic connection view is
 * navigated into its region, and the page is enabled only if that navigation succeeds. Connect and
 * Disconnect publish events to other subscribers, and a ConnectionCompleteEvent locks the settings
 * until Disconnect unlocks them.
 */
using TelbeRen.FrameGeneratorWpfBase.ViewModels;
using TelbeRen.WpfUtilities.Constants;
using TelbeRen.WpfUtilities.Events;
using TelbeRen.WpfUtilities.Services;
using Prism.Commands;
using Prism.Events;
using Prism.Mvvm;
using Prism.Regions;
using System;
using System.Windows;

namespace TelbeRen.WpfApplicationBase.ViewModels
{
    public class ConnectionSetupViewModel : FrameGeneratorViewModelBase, IRegionMemberLifetime, INavigationAware
    {
        private readonly IEventAggregator _eventAggregator;
        private readonly IRegionManager _regionManager;
        private readonly IApplicationCommands _applicationCommands;

        private bool m_CanModifyConnectionSettings;

        private bool m_IsPageEnabled;

        private DelegateCommand m_LoadedCommand;

        /// <summary>
        /// KeepAlive keeps this instance in the region after navigating away, so
        /// CanModifyConnectionSettings and the event subscription survive a return to the page.
        /// </summary>
        public bool KeepAlive => true;

        public void OnNavigatedTo(NavigationContext navigationContext)
        {
            _applicationCommands.ApplyCommandState = CommandStateE.Disabled;
            _applicationCommands.RestartCommandState = CommandStateE.Disabled;
            _applicationCommands.StopCommandState = CommandStateE.Disabled;
            _applicationCommands.LoadCommandState = CommandStateE.Disabled;
            _applicationCommands.SaveCommandState = CommandStateE.Disabled;
            _applicationCommands.ResetCommandState = CommandStateE.Disabled;
            _applicationCommands.AbortCommandState = CommandStateE.Disabled;
        }

        /// <summary>
        /// Returning true makes the region reuse this existing instance for every navigation
        /// request to the view rather than create a new one.
        /// </summary>
        public bool IsNavigationTarget(NavigationContext navigationContext)
        {
            return true;
        }

        public void OnNavigatedFrom(NavigationContext navigationContext)
        {
            _applicationCommands.ApplyCommandState = CommandStateE.Enabled;
            _applicationCommands.RestartCommandState = CommandStateE.Disabled;
            _applicationCommands.StopCommandState = CommandStateE.Disabled;
            _applicationCommands.LoadCommandState = CommandStateE.Enabled;
            _applicationCommands.SaveCommandState = CommandStateE.Enabled;
            _applicationCommands.ResetCommandState = CommandStateE.Enabled;
            _applicationCommands.AbortCommandState = CommandStateE.Disabled;
        }

        public bool CanModifyConnectionSettings
        {
            get { return m_CanModifyConnectionSettings; }
            set { this.SetProperty(ref m_CanModifyConnectionSettings, value); }
        }

        public bool IsPageEnabled
        {
            get { return m_IsPageEnabled; }
            set { this.SetProperty(ref m_IsPageEnabled, value); }
        }

        public DelegateCommand LoadedCommand => m_LoadedCommand ?? (m_LoadedCommand = new DelegateCommand(ExecuteLoadedCommand));

        void ExecuteLoadedCommand()
        {
            // If no short standard label is set, no navigation happens and IsPageEnabled keeps its
            // default of false, leaving the page disabled.
            if (ValiFrame.Base.ProgramInformation.StandardLabelShort != null)
            {
                _regionManager.RequestNavigate(Constants.DynamicConnectionRegion, Constants.DynamicConnectionView, OnNavigationAttemptCompleted);
            }
        }

        private void OnNavigationAttemptCompleted(NavigationResult result)
        {
            // Result is a nullable bool, so both false and null count as failure here.
            if (result.Result == true)
            {
                IsPageEnabled = true;
            }
            else
            {
                Log.Critical("Could not complete application initialization. Please contact support!");
                // Writes the navigation error to the internal log.
                Log.Internal(result.Error);
                IsPageEnabled = false;
            }
        }

        private DelegateCommand m_ConnectCommand;

        /// <summary>
        /// Command for starting connection
        /// </summary>
        public DelegateCommand ConnectCommand => m_ConnectCommand ?? (m_ConnectCommand = new DelegateCommand(ExecuteConnectCommand));

        void ExecuteConnectCommand()
        {
            _eventAggregator.GetEvent<StartConnectionEvent>().Publish();
        }

        private DelegateCommand m_DisconnectCommand;

        /// <summary>
        /// Command for triggering disconnect
        /// </summary>
        public DelegateCommand DisconnectCommand => m_DisconnectCommand ?? (m_DisconnectCommand = new DelegateCommand(ExecuteDisconnectCommand));

        void ExecuteDisconnectCommand()
        {
            _eventAggregator.GetEvent<DisconnectConnectionEvent>().Publish();
            // Settings are unlocked as soon as the event is published, without waiting for any
            // reply from subscribers.
            CanModifyConnectionSettings = true;
        }

        public ConnectionSetupViewModel(IEventAggregator ea, IRegionManager rm, IApplicationCommands ac)
        {
            _eventAggregator = ea;
            _regionManager = rm;
            _applicationCommands = ac;

            // Settings start editable; only ConnectionCompleteEvent turns them off.
            CanModifyConnectionSettings = true;

            // The event's payload is ignored; any completed connection locks the settings.
            _eventAggregator.GetEvent<ConnectionCompleteEvent>().Subscribe((args) =>
            {
                // On connection complete turn off ability to modify connection settings
                CanModifyConnectionSettings = false;
            });
        }
    }
}
