/*
 * Appends each exception, with its local timestamp, to IisConfigurationTool.log in the temp
 * folder; AppendAllText creates the file when it is absent.
 */
using System;
using System.IO;

namespace IisConfigurationTool.Logic
{
    public class IisConfigLog
    {
        public static void AppendException(Exception ex)
        {
            File.AppendAllText(Path.Combine(Path.GetTempPath(), "IisConfigurationTool.log"), $"{DateTime.Now:yyyy-MM-dd HH:mm:ss} {ex}{Environment.NewLine}");
        }
    }
}
