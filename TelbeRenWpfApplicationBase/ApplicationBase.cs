using TelbeRen.ValiFrame.Base;
using TelbeRen.ValiFrame.Logging;
using TelbeRen.WpfApplicationBase.Temp;
using TelbeRen.WpfApplicationBase.ViewModels;
using TelbeRen.WpfApplicationBase.Views;
using TelbeRen.WpfUtilities;
using TelbeRen.WpfUtilities.Events;
using TelbeRen.WpfUtilities.Services;
using Prism.Events;
using Prism.Ioc;
using Prism.Modularity;
using Prism.Unity;
using System;
using System.Windows;
using System.Windows.Threading;

namespace TelbeRen.WpfApplicationBase
{
    /// <summary>
    /// Abstract base every generator application derives from; it wires program information,
    /// logging, crash handling and the launch window into Prism startup.
    /// </summary>
    public abstract class ApplicationBase : PrismApplication
    {
        private Window m_LaunchWindow;

        /// <summary>
        /// Supplied by each derived application; its result is handed to ProgramInformation.Setup
        /// before anything else reads program information.
        /// </summary>
        protected abstract ProductConfiguration GetJsonInformation();

        /// <summary>
        /// Hides Application.Current so callers get the derived type; the cast throws if the
        /// running application is not an ApplicationBase.
        /// </summary>
        public static new ApplicationBase Current
        {
            get
            {
                return (ApplicationBase)Application.Current;
            }
        }

        private System.Threading.AutoResetEvent WaitForCreation { get; set; }

        protected override void OnStartup(System.Windows.StartupEventArgs e)
        {
            // Program type and information are set before base.OnStartup, because Prism then
            // builds the container and shell, and those read ProgramInformation.
            ProgramInformation.ProgramType = ProgramTypeE.KE;

            ProgramInformation.Setup(GetJsonInformation());

            // Subscribed before base.OnStartup so exceptions thrown while the shell is created
            // already produce the crash package.
            this.DispatcherUnhandledException += ApplicationBase_DispatcherUnhandledException;

            // The progress bar's brushes are looked up in the application's resources.
            Resources.MergedDictionaries.Add(new ResourceDictionary { Source = new Uri("/TelbeRen.WpfApplicationBase;component/Resources/Brushes.xaml", UriKind.Relative) });

            base.OnStartup(e);
        }

        protected override void OnInitialized()
        {
            base.OnInitialized();

            // Runs after base.OnInitialized, so lines logged while the shell is created go out
            // before Filename is assigned.
            InitLogFileWriter();
        }

        protected override Window CreateShell()
        {
            // Culture is made invariant on the UI thread before any view is resolved, so numbers
            // and dates parse the same on every machine.
            VFCulture.SetCultureInvariantOnCurrentThread();

            // The splash is up while the launch window is created; the close queued by ShowSplash
            // runs once start-up is done.
            ShowSplash();

            // The instance is kept so the splash close handler can activate it later.
            m_LaunchWindow = Container.Resolve<LaunchWindow>();
         
            return m_LaunchWindow;
        }

        protected override void RegisterRequiredTypes(IContainerRegistry containerRegistry)
        {
            base.RegisterRequiredTypes(containerRegistry);

            // Register types
            containerRegistry.RegisterSingleton<ProgressBarViewModel>();
            // ProgressBarViewModel and IProgressBar are registered as separate singletons of one
            // type; the container hands out the same instance for both.
            containerRegistry.RegisterSingleton<IProgressBar, ProgressBarViewModel>();
            containerRegistry.RegisterSingleton<ILoggerProgressBar, VFLoggerProgressBar>();
            // One instance, so the launch window and the connection page share the command states.
            containerRegistry.RegisterSingleton<IApplicationCommands, ApplicationCommands>();
            containerRegistry.RegisterForNavigation<ConnectionSetupView>(WpfUtilities.Constants.Constants.ConnectionMainView);
            Services.RegisterUserInteraction(new ValiFrame.UserInterface.VisualUserInteraction());
        }

        protected override void ConfigureModuleCatalog(IModuleCatalog moduleCatalog)
        {
        }

        /// <summary>
        /// Shows a splash window on its own STA thread and blocks the caller until it is on screen.
        /// </summary>
        private void ShowSplash()
        {
            // kill any open splashes
            Dispatcher.CurrentDispatcher.BeginInvoke(new Action(() =>
            {
                Container.Resolve<IEventAggregator>().GetEvent<CloseSplashEvent>().Publish();
            }));

            // Created before the thread starts so the thread's Set always has a target.
            WaitForCreation = new System.Threading.AutoResetEvent(false);

            System.Threading.Thread splashThread = new System.Threading.Thread(new System.Threading.ThreadStart(() =>
            {
                // start up splash view in a dedicated thread.

                Dispatcher.CurrentDispatcher.BeginInvoke(new Action(() =>
                {
                    Splash splash = Container.Resolve<Splash>();

                    // subscribe to tell the splash to close
                    Container.Resolve<IEventAggregator>().GetEvent<CloseSplashEvent>().Subscribe(() =>
                    {
                            // close.  note this has to happen on the splash UI thread
                            splash.Dispatcher.BeginInvoke(new Action(splash.Close));

                            // perform a "warmup" call to force the main window to load while the splash is up.
                            m_LaunchWindow.Activate();
                    }, ThreadOption.PublisherThread, true);

                    // show the splash
                    splash.Show();

                    // Set runs only after Show, so WaitOne below returns once the splash is
                    // visible.
                    WaitForCreation.Set();
                }));

                // this causes the thread to persist until the splash completes and windows closes
                Dispatcher.Run();
            }))
            {
                // Background thread, so a splash dispatcher still running never keeps the process
                // alive after the main window closes.
                Name = "Splash Thread",
                IsBackground = true
            };

            // WPF windows require an STA thread; without this, creating the splash throws.
            splashThread.SetApartmentState(System.Threading.ApartmentState.STA);

            splashThread.Start();

            // States that the thread has been set up and started; just wait to ensure the thread has finished.
            WaitForCreation.WaitOne();
        }

        private string CreateLogFilename()
        {
            // Spaces become underscores; e.g. "Frame Gen" at 2021-03-04 05:06:07 gives
            // "Frame_Gen_2021_03_04_05_06_07_Logfile.txt".
            string name = ProgramInformation.Name.Replace(" ", "_");
            DateTime now = DateTime.Now;

            // Every part is zero-padded, so files in one folder sort by name in time order, to the
            // second.
            return name + "_" + now.ToString("yyyy") + "_" + now.ToString("MM") + "_" + now.ToString("dd") + "_" + now.ToString("HH") + "_" + now.ToString("mm") + "_" + now.ToString("ss") + "_Logfile.txt";
        }

        private void InitLogFileWriter()
        {
            String filename = CreateLogFilename();

            try
            {
                // A failure to set the log file is caught and logged as critical rather than
                // stopping startup.
                VFLogger.Instance.Filename = String.Format(@"{0}\" + filename, VFDirectories.Temp);
            }
            catch (Exception ex)
            {
                VFLogger.Instance.Critical("Could not create log file " + String.Format(@"{0}\" + filename, VFDirectories.Temp) + "! Reason: " + ex.Message);
            }
        }

        /// <summary>
        /// Saves exception details into a zip on the desktop, then shows the dialog that points the
        /// user to it.
        /// </summary>
        private void ApplicationBase_DispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
        {

            VFInformationCollector collector = new VFInformationCollector();
            string desktop = System.Environment.GetFolderPath(System.Environment.SpecialFolder.DesktopDirectory);
            // Fixed file name, so each crash overwrites the previous package.
            string zipPath = System.IO.Path.Combine(desktop, "TelbeRen_ErrorLog_Please_send_to_support@vendor.example.zip");
            string directory = VFDirectories.Exception;
            collector.SaveInformationToFiles(directory, e.Exception, zipPath);

            ValiFrame.UserInterface.VFExceptionDialog dialog = new ValiFrame.UserInterface.VFExceptionDialog(zipPath);
            dialog.ShowDialog();
        }
    }
}
