/*
 * A window that takes its splash view model through the constructor and binds to it as its data
 * context.
 */
using System.Windows;
using TelbeRen.WpfApplicationBase.ViewModels;

namespace TelbeRen.WpfApplicationBase.Views
{
    /// <summary>
    /// Interaction logic for Splash.xaml
    /// </summary>
    public partial class Splash : Window
    {
        public Splash(SplashViewModel viewModel)
        {
            InitializeComponent();
            DataContext = viewModel;
        }
    }
}
