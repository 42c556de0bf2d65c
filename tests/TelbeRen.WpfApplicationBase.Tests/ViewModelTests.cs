/*
 * Tests the WpfApplicationBase view models with the recording doubles and a Prism EventAggregator.
 * Each test publishes events and executes commands, then checks the resulting properties,
 * navigation requests and command states. The constructor sets the program information first, and
 * the titles, version and file name checked below match its values.
 */
using System;
using System.Linq;
using System.Threading;
using Prism.Events;
using TelbeRen.ValiFrame.Base;
using TelbeRen.ValiFrame.Logging;
using TelbeRen.WpfApplicationBase.Temp;
using TelbeRen.WpfApplicationBase.ViewModels;
using TelbeRen.WpfUtilities;
using TelbeRen.WpfUtilities.Events;
using TelbeRen.WpfUtilities.Services;
using Xunit;

namespace TelbeRen.WpfApplicationBase.Tests
{
    public class ViewModelTests
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so this setup runs before every test.
        /// </summary>
        public ViewModelTests()
        {
            ProgramInformation.Setup(new ProductConfiguration
            {
                Name = "Example Generator", Standard = "EXAMPLE", StandardLabelShort = "EX", StandardLabelLong = "Example Standard",
                ProgramLabel = "Example", PartnerProgramLabel = "Partner", Version = "1.2.3", ReleaseDate = new DateTime(2026, 12, 13)
            });
        }

        [Fact]
        public void TheProgressBarTurnsOnlyWhenTheSeverityWorsensAndStartsOverOnCompletion()
        {
            RecordingProgressBar bar = new RecordingProgressBar();
            // Building the logger with a null bar must not throw.
            new VFLoggerProgressBar(null);
            VFLoggerProgressBar logger = new VFLoggerProgressBar(bar);
            logger.Warning("disk almost full");
            logger.Info("still going");
            logger.DebugWarning("detail");
            logger.Warning("disk fuller");
            logger.Critical("disk full");
            logger.Progress("step", 10);
            logger.CompleteProgress("done");
            logger.Warning("again");
            // Traced: the first Warning is reported; Info, DebugWarning and the second Warning are
            // not worse, so they are skipped; Critical is reported; Progress passes on its 10;
            // completion resets the worst severity, so the later Warning is reported again;
            // ResetProgress is never called.
            Assert.Equal(new[] { "severity Warning", "severity Critical", "progress 10", "complete", "severity Warning" }, bar.Calls);
        }

        [Fact]
        public void TheLaunchWindowNavigatesOnlyWhileNoCommandIsEnabledAndFollowsTheConnection()
        {
            EventAggregator events = new EventAggregator();
            RecordingRegionManager regions = new RecordingRegionManager();
            ApplicationCommands commands = new ApplicationCommands();
            LaunchWindowViewModel launch = new LaunchWindowViewModel(regions, events, commands);
            Assert.Equal("Example Generator", launch.ApplicationTitle);
            Assert.True(launch.IsConnectionOffline);

            // Loading navigates the launch region to the connection view.
            launch.LoadedCommand.Execute();
            Assert.Equal(new[] { "DynamicLaunchRegion/ConnectionMainView" }, regions.Requests);
            launch.IsDebugToolView = true;
            Assert.Equal("DynamicLaunchRegion/DebugToolMainView", regions.Requests.Last());
            Assert.True(launch.AreMenuItemsEnabled);

            // Once the apply command is enabled, a request for another view is ignored, leaving
            // the count at two.
            commands.ApplyCommandState = CommandStateE.Enabled;
            launch.IsConnectionView = true;
            Assert.Equal(2, regions.Requests.Count);

            // Publishing with false marks the connection complete and no longer offline; the
            // disconnect event then clears completion.
            events.GetEvent<ConnectionCompleteEvent>().Publish(new ConnectionCompleteEventArgs(false));
            Assert.True(launch.IsConnectionComplete);
            Assert.False(launch.IsConnectionOffline);
            events.GetEvent<DisconnectCompletedEvent>().Publish();
            Assert.False(launch.IsConnectionComplete);
        }

        [Fact]
        public void TheConnectionPageSetsTheCommandStatesAndRelaysConnectAndDisconnect()
        {
            EventAggregator events = new EventAggregator();
            RecordingRegionManager regions = new RecordingRegionManager();
            ApplicationCommands commands = new ApplicationCommands();
            ConnectionSetupViewModel page = new ConnectionSetupViewModel(events, regions, commands);

            page.LoadedCommand.Execute();
            Assert.Equal(new[] { "DynamicConnectionRegion/DynamicConnectionView" }, regions.Requests);
            Assert.True(page.IsPageEnabled);

            // Arriving on the page disables apply and reset; leaving it enables apply while stop
            // stays disabled.
            page.OnNavigatedTo(null);
            Assert.Equal(CommandStateE.Disabled, commands.ApplyCommandState);
            Assert.Equal(CommandStateE.Disabled, commands.ResetCommandState);
            page.OnNavigatedFrom(null);
            Assert.Equal(CommandStateE.Enabled, commands.ApplyCommandState);
            Assert.Equal(CommandStateE.Disabled, commands.StopCommandState);

            int starts = 0, disconnects = 0;
            events.GetEvent<StartConnectionEvent>().Subscribe(() => starts++);
            events.GetEvent<DisconnectConnectionEvent>().Subscribe(() => disconnects++);
            // Connect publishes StartConnectionEvent once, completion with true locks the
            // settings, and disconnect publishes DisconnectConnectionEvent once and unlocks them.
            page.ConnectCommand.Execute();
            events.GetEvent<ConnectionCompleteEvent>().Publish(new ConnectionCompleteEventArgs(true));
            Assert.False(page.CanModifyConnectionSettings);
            page.DisconnectCommand.Execute();
            Assert.True(page.CanModifyConnectionSettings);
            Assert.Equal(1, starts);
            Assert.Equal(1, disconnects);
        }

        [Fact]
        public void TheSplashShowsTheProgramAndFollowsItsEvents()
        {
            EventAggregator events = new EventAggregator();
            SplashViewModel splash = new SplashViewModel(events);
            Assert.Equal("Version 1.2.3", splash.Version);
            // MainTitle starts with a space before the program label.
            Assert.Equal(" Example Software Platform", splash.MainTitle);
            Assert.Equal("Example Standard", splash.Title);
            Assert.Equal("Partner", splash.ProductPartnerLabel);

            // These events replace the splash message and the standard title taken from the
            // configuration.
            events.GetEvent<UpdateSplashMessageEvent>().Publish("Connecting");
            events.GetEvent<UpdateSplashTitle>().Publish("Other Standard");
            Assert.Equal("Connecting", splash.SplashMessage);
            Assert.Equal("Other Standard", splash.Title);
        }

        [Fact]
        public void TheLogViewShowsEachNewEntryAndSelectsIt()
        {
            // Installed on this thread before the view model is built; each new entry reaches the
            // list through its Send, and After runs straight after that.
            InterleavingContext ui = new InterleavingContext();
            SynchronizationContext.SetSynchronizationContext(ui);
            // Entries logged on VFLogger.Instance appear in this view.
            LogViewModel log = new LogViewModel(new VFLoggerProgressBar(new RecordingProgressBar()));
            VFLogger.Instance.Info("first");
            VFLogger.Instance.Warning("second");
            Assert.Equal(new[] { "first", "second" }, log.DisplayedLogs.Select(e => e.Message));
            // The newest entry becomes the selected one.
            Assert.Equal(VFLogSeverityE.Warning, log.SelectedLog.Severity);
            log.ClearLogCommand.Execute();
            Assert.Empty(log.DisplayedLogs);

            // The user clears the view right after an entry is added.
            ui.After = () => log.ClearLogCommand.Execute();
            // The clear runs right after "third" is added, inside the same Send, and the list must
            // end empty with nothing added after it.
            VFLogger.Instance.Info("third");
            Assert.Empty(log.DisplayedLogs);
        }

        [Fact]
        public void TheAboutPageSaysWhenTheChangelogIsMissing()
        {
            RecordingUserInteraction user = new RecordingUserInteraction();
            // Registered through Services, so the about page's error message goes to this
            // recorder.
            Services.RegisterUserInteraction(user);
            AboutViewModel about = new AboutViewModel();
            Assert.Equal("About Example Generator", about.Title);
            Assert.Equal("Version 1.2.3", about.ValiFrameVersion);
            // The release date is shown as year, month and day joined by hyphens.
            Assert.Equal("Release Date 2026-12-13", about.ReleaseDate);
            Assert.Equal("No licensed features.", about.LicenseSummary);

            // With no changelog file found, exactly one error message appears, and its text ends
            // with a file name built from the standard EXAMPLE and "_changelog.txt".
            about.ViewChangelogCommand.Execute();
            Assert.Single(user.Messages);
            Assert.StartsWith("Changelog File Open Error: Could not find changelog file", user.Messages[0]);
            Assert.EndsWith("EXAMPLE_changelog.txt'.", user.Messages[0]);
        }
    }
}
