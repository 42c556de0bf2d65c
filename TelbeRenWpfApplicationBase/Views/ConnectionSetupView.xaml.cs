/*
 * Code-behind that, on the control's Loaded event, runs LoadedCommand of a
 * ConnectionSetupViewModel DataContext; any other or null DataContext is skipped.
 */
using Prism.Regions;
using System.Windows.Controls;
using TelbeRen.WpfApplicationBase.ViewModels;

namespace TelbeRen.WpfApplicationBase.Views
{
    /// <summary>
    /// Interaction logic for ConnectionSetupView.xaml
    /// </summary>
    public partial class ConnectionSetupView : UserControl
    {
        public ConnectionSetupView(IRegionManager regionManager)
        {
            this.InitializeComponent();
            Loaded += (sender, e) => (DataContext as ConnectionSetupViewModel)?.LoadedCommand.Execute();
        }
    }
}
