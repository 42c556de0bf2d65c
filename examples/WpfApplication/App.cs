// Example: the shortest application on the application base. It reads its product description
// from product.json and registers the two views the base navigates to by name. WPF runs on
// Windows only.
using System;
using System.IO;
using System.Text.Json;
using System.Windows.Controls;
using Prism.Ioc;
using TelbeRen.ValiFrame.Base;
using TelbeRen.WpfApplicationBase;
using TelbeRen.WpfUtilities.Constants;

namespace WpfApplication
{
    public class App : ApplicationBase
    {
        [STAThread]
        public static void Main()
        {
            new App().Run();
        }

        protected override ProductConfiguration GetJsonInformation()
        {
            return JsonSerializer.Deserialize<ProductConfiguration>(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "product.json")));
        }

        protected override void RegisterTypes(IContainerRegistry containerRegistry)
        {
            containerRegistry.RegisterForNavigation<ConnectionSettingsView>(Constants.DynamicConnectionView);
            containerRegistry.RegisterForNavigation<DebugToolView>(Constants.DebugToolMainView);
        }
    }

    public class ConnectionSettingsView : TextBlock
    {
        public ConnectionSettingsView()
        {
            Text = "No instruments to set up.";
        }
    }

    public class DebugToolView : TextBlock
    {
        public DebugToolView()
        {
            Text = "No debug tools.";
        }
    }
}
