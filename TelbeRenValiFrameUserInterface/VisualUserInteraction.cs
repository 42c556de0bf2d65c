using System.Windows;
using TelbeRen.ValiFrame.Base.UserInteraction;

namespace TelbeRen.ValiFrame.UserInterface
{
    /// <summary>
    /// Shows messages to the user in a message box.
    /// </summary>
    public class VisualUserInteraction : IUserInteraction
    {
        public void ShowMessage(string message, string caption)
        {
            MessageBox.Show(message, caption);
        }
    }
}
