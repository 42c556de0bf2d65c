/*
 * Gathers the string names of display regions and views, plus one resource file name, so callers
 * share a single spelling of each.
 */
namespace TelbeRen.WpfUtilities.Constants
{
    public static class Constants
    {
        public const string DynamicLaunchRegion = "DynamicLaunchRegion";
        public const string ConnectionMainView = "ConnectionMainView";
        public const string DynamicConnectionRegion = "DynamicConnectionRegion";
        public const string DynamicConnectionView = "DynamicConnectionView";
        public const string StandardMainViewRegion = "StandardMainViewRegion";
        public const string StandardMainView = "StandardMainView";
        public const string TabControlPropertyRegion = "TabControlPropertyRegion";
        public const string MainWindowResourcesFile = "Resources.MainWindowResources";
        /// <summary>
        /// Unlike the const members, this is a writable static field, so its value is read at run
        /// time.
        /// </summary>
        public static string DebugToolMainView = "DebugToolMainView";
    }
}
