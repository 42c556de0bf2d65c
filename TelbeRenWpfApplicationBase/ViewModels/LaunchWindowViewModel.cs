/*
 * Drives the launch window: it tracks connection status from published events, switches the
 * dynamic launch region between the connection view and the debug tool view, and opens the About
 * dialog. Connection and disconnection events set IsConnectionComplete and IsConnectionOffline.
 * LoadedCommand makes the connection view the first page. Navigation is requested from the
 * IsConnectionView and IsDebugToolView setters, both guarded by CanNavigate, which reads the
 * shared IApplicationCommands states. When navigation finishes, the callbacks turn the menu items
 * on for the debug tool view and off for the connection view.
 */
using TelbeRen.ValiFrame.Base;
using TelbeRen.WpfApplicationBase.Views;
using Prism.Commands;
using Prism.Events;
using Prism.Regions;
using System;
using Prism.Mvvm;
using TelbeRen.WpfUtilities.Events;
using TelbeRen.WpfUtilities.Services;
using TelbeRen.WpfUtilities.Constants;
using TelbeRen.FrameGeneratorWpfBase.ViewModels;
using System.Windows.Controls;
using System.Windows;
using System.Windows.Input;

namespace TelbeRen.WpfApplicationBase.ViewModels
{
    public class LaunchWindowViewModel : FrameGeneratorViewModelBase
    {
        private bool m_IsConnectionComplete;
        private bool m_IsConnectionOffline;
        /// <summary>
        /// Backs the string property IsConnected, starting as "CONNECT".
        /// </summary>
        private string m_ConnectionButtonContent = "CONNECT";
        private readonly IRegionManager _regionManager;
        private readonly IEventAggregator _eventAggregator;
        private string m_ApplicationTitle;
        private bool m_IsConnectionView;
        private bool m_IsDebugToolView;
        private bool m_AreMenuItemsEnabled;

        private DelegateCommand m_AboutCommand;

        private IApplicationCommands _applicationCommands;

        private DelegateCommand m_LoadedCommand;

        public string ApplicationTitle
        {
            get { return m_ApplicationTitle; }
            set { SetProperty(ref m_ApplicationTitle, value); }
        }

        /// <summary>
        /// Unlike the SetProperty-based properties, this setter and the two below raise
        /// PropertyChanged on every assignment, even when the value is unchanged.
        /// </summary>
        public string IsConnected
        {
            get { return m_ConnectionButtonContent; }
            set
            {
                m_ConnectionButtonContent = value;
                RaisePropertyChanged(nameof(IsConnected));
            }
        }

        public bool IsConnectionComplete
        {
            get { return m_IsConnectionComplete; }
            set
            {
                m_IsConnectionComplete = value;
                RaisePropertyChanged(nameof(IsConnectionComplete));
            }
        }

        public bool IsConnectionOffline
        {
            get { return m_IsConnectionOffline; }
            set
            {
                m_IsConnectionOffline = value;
                RaisePropertyChanged(nameof(IsConnectionOffline));
            }
        }

        public bool IsConnectionView
        {
            get { return m_IsConnectionView; }
            set
            {
                // When CanNavigate is false the assignment is dropped entirely: the field keeps
                // its old value, no change is raised and no navigation starts.
                if (CanNavigate())
                {
                    SetProperty(ref m_IsConnectionView, value);
                    // Only true triggers navigation; setting false just stores the flag and leaves
                    // the region showing what it already had.
                    if (value)
                    {
                        _regionManager.RequestNavigate(Constants.DynamicLaunchRegion, Constants.ConnectionMainView, NavigatedToConnectionViewCompleted);
                    }
                }
            }
        }

        public bool IsDebugToolView
        {
            get { return m_IsDebugToolView; }
            set
            {
                if (CanNavigate())
                {
                    SetProperty(ref m_IsDebugToolView, value);
                    if (value)
                    {
                        _regionManager.RequestNavigate(Constants.DynamicLaunchRegion, Constants.DebugToolMainView, NavigatedToDebugToolViewCompleted);
                    }
                }
            }
        }

        public LaunchWindowViewModel(IRegionManager rm, IEventAggregator ea, IApplicationCommands applicationCommands)
        {
            _regionManager = rm;
            _eventAggregator = ea;
            ApplicationTitle = ProgramInformation.Name;
            // Both subscriptions use Prism's default options, so the handlers run on the thread
            // that publishes the event.
            ea.GetEvent<ConnectionCompleteEvent>().Subscribe(OnConnectionSetupComplete);
            ea.GetEvent<DisconnectCompletedEvent>().Subscribe(OnDisconnect);
            // CanNavigate reads this field, so the navigation setters must not run before it is
            // assigned; LoadedCommand only fires later, when the view loads.
            _applicationCommands = applicationCommands;
            // Status starts as offline until a ConnectionCompleteEvent reports the actual mode.
            IsConnectionOffline = true;
        }

        public bool AreMenuItemsEnabled
        {
            get { return m_AreMenuItemsEnabled; }
            set { SetProperty(ref m_AreMenuItemsEnabled, value); }
        }

        public IApplicationCommands ApplicationCommands
        {
            get { return _applicationCommands; }
            set
            {
                // Replacing the instance changes which command states CanNavigate checks from then
                // on.
                SetProperty(ref _applicationCommands, value);
            }
        }

        public DelegateCommand AboutCommand
        {
            // Created on first access and reused, so every binding gets the same command object.
            get { return m_AboutCommand ?? (m_AboutCommand = new DelegateCommand(ShowAboutDialog)); }
        }

        public DelegateCommand LoadedCommand
        {
            get { return m_LoadedCommand ?? (m_LoadedCommand = new DelegateCommand(ExecuteLoadedCommand)); }
        }

        private void ExecuteLoadedCommand()
        {
            // Goes through the guarded setter, so the connection view opens on load only if no
            // tracked command state is Enabled.
            IsConnectionView = true;
        }

        private void OnConnectionSetupComplete(ConnectionCompleteEventArgs args)
        {
            IsConnectionComplete = true;
            IsConnectionOffline = args.ConnectedOffline;
            Log.Info("Connection to instruments successful!");
        }

        private void OnDisconnect()
        {
            IsConnectionComplete = false;
            // After a disconnect both flags are false, unlike the initial state, where
            // IsConnectionOffline is true.
            IsConnectionOffline = false;
            Log.Info("Disconnection from instruments successful!");
        }

        private void NavigatedToDebugToolViewCompleted(NavigationResult result)
        {
            // Result is a nullable bool, so a null result takes the failure branch; Error may be
            // null, hence the null-conditional access.
            if (result.Result == true)
            {
                AreMenuItemsEnabled = true;
            }
            else
            {
                this.Log.Critical("Connection Unsuccessful!", result.Error?.InnerException);
            }
        }

        private void NavigatedToConnectionViewCompleted(NavigationResult result)
        {
            if (result.Result == true)
            {
                AreMenuItemsEnabled = false;
            }
            else
            {
                this.Log.Critical("Could not load connection Setup!", result.Error?.InnerException);
            }
        }

        private bool CanNavigate()
        {
            // Returns false if any of apply, restart, stop, abort, save or load is Enabled;
            // ResetCommandState is not checked. For example, with only ApplyCommandState Enabled
            // the inner expression is true, so navigation is refused.
            return !(ApplicationCommands.ApplyCommandState == CommandStateE.Enabled ||
                ApplicationCommands.RestartCommandState == CommandStateE.Enabled ||
                ApplicationCommands.StopCommandState == CommandStateE.Enabled ||
                ApplicationCommands.AbortCommandState == CommandStateE.Enabled ||
                ApplicationCommands.SaveCommandState == CommandStateE.Enabled ||
                ApplicationCommands.LoadCommandState == CommandStateE.Enabled);
        }

        private void ShowAboutDialog()
        {
            // The main window owns the dialog, and ShowDialog blocks until the dialog closes,
            // keeping it modal over the application.
            AboutView aboutDialog = new AboutView
            {
                Owner = Application.Current.MainWindow
            };
            aboutDialog.ShowDialog();
        }
    }
}
