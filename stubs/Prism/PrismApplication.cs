// STAND-IN for the Prism library, which no registry here serves: a small replacement for the
// members that the WPF parts call (events, commands, view models, container, regions, the
// application start), doing their work; the container is Unity's.
using System.Windows;
using Prism.Events;
using Prism.Ioc;
using Prism.Modularity;
using Prism.Regions;

namespace Prism.Unity
{
    /// <summary>
    /// An application built on the container: at start it registers Prism's services and the
    /// application's types, creates the shell, gives it its view model and shows it.
    /// </summary>
    public abstract class PrismApplication : Application
    {
        public IContainerProvider Container { get; private set; }

        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);

            UnityContainerExtension container = new UnityContainerExtension();
            Container = container;
            RegisterRequiredTypes(container);
            RegisterTypes(container);
            ConfigureModuleCatalog(Container.Resolve<IModuleCatalog>());

            Window shell = CreateShell();
            if (shell != null)
            {
                ViewModelLocator.AutoWireViewModel(shell, Container);
                MainWindow = shell;
            }
            OnInitialized();
        }

        protected virtual void RegisterRequiredTypes(IContainerRegistry containerRegistry)
        {
            containerRegistry.RegisterSingleton<IEventAggregator, EventAggregator>();
            containerRegistry.RegisterSingleton<IRegionManager, RegionManager>();
            containerRegistry.RegisterSingleton<IModuleCatalog, ModuleCatalog>();
        }

        protected abstract void RegisterTypes(IContainerRegistry containerRegistry);

        protected virtual void ConfigureModuleCatalog(IModuleCatalog moduleCatalog)
        {
        }

        protected abstract Window CreateShell();

        protected virtual void OnInitialized()
        {
            MainWindow?.Show();
        }
    }
}
