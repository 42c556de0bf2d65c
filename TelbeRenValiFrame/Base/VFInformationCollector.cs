using System;
using System.IO;
using System.IO.Compression;
using TelbeRen.ValiFrame.Logging;

namespace TelbeRen.ValiFrame.Base
{
    /// <summary>
    /// Gathers what support needs after a crash: the exception and the log file, packed into one
    /// zip.
    /// </summary>
    public class VFInformationCollector
    {
        public void SaveInformationToFiles(string directory, Exception exception, string zipPath)
        {
            if (Directory.Exists(directory))
                Directory.Delete(directory, true);
            Directory.CreateDirectory(directory);

            File.WriteAllText(Path.Combine(directory, "Exception.txt"), exception?.ToString() ?? "");
            string logFile = VFLogger.Instance.Filename;
            if (logFile != null && File.Exists(logFile))
                File.Copy(logFile, Path.Combine(directory, Path.GetFileName(logFile)));

            if (File.Exists(zipPath))
                File.Delete(zipPath);
            ZipFile.CreateFromDirectory(directory, zipPath);
        }
    }
}
