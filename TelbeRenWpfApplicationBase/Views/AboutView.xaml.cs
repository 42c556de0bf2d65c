using System.Windows;
using TelbeRen.WpfApplicationBase.ViewModels;

namespace TelbeRen.WpfApplicationBase.Views
{
    /// <summary>
    /// Interaction logic for AboutView.xaml; it is created without the container, so it makes its
    /// own view model.
    /// </summary>
    public partial class AboutView : Window
    {
        public AboutView()
        {
            InitializeComponent();
            DataContext = new AboutViewModel();
        }
    }
}
