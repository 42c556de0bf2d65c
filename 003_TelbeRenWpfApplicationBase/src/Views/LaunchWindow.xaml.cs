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
        /// The region manager is injected but not used; navigation controls are named in XAML with
        /// no handlers attached here.
        /// </summary>
        public LaunchWindow(IRegionManager regionManager)
        {
            this.InitializeComponent();
        }
    }
}
