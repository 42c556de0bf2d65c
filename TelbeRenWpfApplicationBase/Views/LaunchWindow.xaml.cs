using TelbeRen.WpfApplicationBase.ViewModels;
using TelbeRen.WpfUtilities;
using TelbeRen.WpfUtilities.Services;
using Prism.Events;
using Prism.Regions;
using System.Windows;
using System.Windows.Controls;

namespace TelbeRen.WpfApplicationBase.Views
{
    /// <summary>
    /// Interaction logic for LaunchWindow.xaml
    /// </summary>
    public partial class LaunchWindow : Window
    {
        /// <summary>
        /// The region manager is injected but not used; navigation controls are bound in XAML, and
        /// loading runs the view model's LoadedCommand.
        /// </summary>
        public LaunchWindow(IRegionManager regionManager)
        {
            this.InitializeComponent();
            Loaded += (sender, e) => (DataContext as LaunchWindowViewModel)?.LoadedCommand.Execute();
        }
    }
}
