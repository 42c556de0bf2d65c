using System.Windows;

namespace TelbeRen.ValiFrame.UserInterface
{
    /// <summary>
    /// Tells the user where the crash package was saved.
    /// </summary>
    public partial class VFExceptionDialog : Window
    {
        public VFExceptionDialog(string zipPath)
        {
            InitializeComponent();
            ZipPathBox.Text = zipPath;
        }
    }
}
