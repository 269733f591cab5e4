using System;
using System.IO;
using Microsoft.Win32;

namespace IXVEVO.SupportFramework.Common.Utilities
{
    /// <summary>
    /// Debug messages of the framework, written only while its Debug setting in the registry is on.
    /// </summary>
    internal static class DebugLog
    {
        public static bool IsDebug
        {
            get
            {
                try
                {
                    RegistryKey key = Utilities.OpenKey("HP Support Framework");
                    return key != null && Convert.ToInt32(key.GetValue("Debug", 0)) != 0;
                }
                catch
                {
                    return false;
                }
            }
        }

        /// <summary>
        /// Appends one timestamped line to Debug.log in the framework's folder of the user's
        /// LocalApplicationData.
        /// </summary>
        public static void LogDebugMessage(string message)
        {
            string folder = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + "\\MellaDor\\HP Support Framework";
            Directory.CreateDirectory(folder);
            File.AppendAllText(folder + "\\Debug.log", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " " + message + Environment.NewLine);
        }
    }
}
