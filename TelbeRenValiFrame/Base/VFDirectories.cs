using System;
using System.Globalization;
using System.IO;
using System.Threading;

namespace TelbeRen.ValiFrame.Base
{
    /// <summary>
    /// The folders the programs keep their files in.
    /// </summary>
    public static class VFDirectories
    {
        public static string Temp => Path.Combine(Path.GetTempPath(), "TelbeRen");

        public static string Exception => Path.Combine(Temp, "Exception");

        public static string ProgramFiles(string standard)
        {
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles), "TelbeRen", standard);
        }
    }

    public static class VFCulture
    {
        public static void SetCultureInvariantOnCurrentThread()
        {
            Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;
            Thread.CurrentThread.CurrentUICulture = CultureInfo.InvariantCulture;
        }
    }

    public enum AccessRightE
    {
        Normal,
        Expert
    }

    /// <summary>
    /// The instruments of a system, with the drivers that control them, as a connection manager
    /// sets them up.
    /// </summary>
    public class VFConnectionSetup
    {
    }
}
