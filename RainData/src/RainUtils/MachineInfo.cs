using System;
using Microsoft.Win32;

namespace RainUtils
{
    /// <summary>
    /// The operating system this program runs on, as sent to the server.
    /// </summary>
    public static class MachineInfo
    {
        public static string GetOSVersion()
        {
            return Environment.OSVersion.Version.ToString();
        }

        /// <summary>
        /// The Windows product name, or the runtime's description of the system where the registry
        /// has none.
        /// </summary>
        public static string GetOSCaption()
        {
            try
            {
                using (RegistryKey key = Registry.LocalMachine.OpenSubKey("SOFTWARE\\Microsoft\\Windows NT\\CurrentVersion"))
                {
                    string name = key == null ? null : key.GetValue("ProductName") as string;
                    if (!string.IsNullOrEmpty(name))
                    {
                        return name;
                    }
                }
            }
            catch { }
            return Environment.OSVersion.VersionString;
        }
    }
}
