/*
 * Collects the string keys for status colours, logo and splash images, and base colours, so
 * callers name each resource through one member rather than a repeated literal.
 */
namespace TelbeRen.WpfUtilities.Constants
{
    public static class ResourceKey
    {
        public const string Critical = "CriticalRed";
        public const string Info = "InfoGreen";
        public const string Progress = "ProgressBlue";
        public const string Warning = "WarningOrange";

        public const string SplashImage = "SplashImage";
        public const string KeysightLogo = "KeysightLogo";
        public const string TelbeRenLogo = "TelbeRenLogo";

        public const string DefaultBlack = "DefaultBlack";
        public const string DefaultWhite = "DefaultWhite";

        public const string TelbeRenBlack = "TelbeRenBlack";
        /// <summary>
        /// Its value is DefaultLightGray rather than a match for the member name, and lookups
        /// through it use that key.
        /// </summary>
        public const string TelbeRenLightGray = "DefaultLightGray";
        public const string TelbeRenGray = "TelbeRenGray";
        public const string TelbeRenGreen = "TelbeRenGreen";
        public const string TelbeRenRed = "TelbeRenRed";
        public const string TelbeRenOrange = "TelbeRenOrange";
        public const string TelbeRenBlue = "TelbeRenBlue";
    }
}
