using System;
using System.Globalization;
using Microsoft.Win32;

namespace Rain
{
    /// <summary>
    /// Reads and writes the program's registry values. The installer keeps the install folder and
    /// the install times under Software\RainClassroom, machine-wide (HKLM) or for the current user
    /// (HKCU).
    /// </summary>
    public static class RegistryHelpers
    {
        private const string RAIN_KEY = "Software\\RainClassroom";
        private const string ADDIN_KEY = "Software\\Microsoft\\Office\\PowerPoint\\Addins\\RainClassroom";

        private static string GetValue(RegistryKey root, string subKey, string name, RegistryValueKind kind)
        {
            using (RegistryKey key = root.OpenSubKey(subKey))
            {
                if (key == null)
                {
                    return null;
                }
                object value = key.GetValue(name);
                return value == null ? null : Convert.ToString(value, CultureInfo.InvariantCulture);
            }
        }

        public static string GetRegistryValue_HKLM(string subKey, string name, RegistryValueKind kind)
        {
            return GetValue(Registry.LocalMachine, subKey, name, kind);
        }

        public static string GetRegistryValue(string subKey, string name, RegistryValueKind kind)
        {
            return GetValue(Registry.CurrentUser, subKey, name, kind);
        }

        public static void SetRegistryValue(string subKey, string name, RegistryValueKind kind, string value)
        {
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(subKey))
            {
                key.SetValue(name, value, kind);
            }
        }

        /// <summary>
        /// The add-in's manifest registered for all users; empty when it was deployed for the
        /// current user only.
        /// </summary>
        public static string GetManifest_HKLM()
        {
            return GetRegistryValue_HKLM(ADDIN_KEY, "Manifest", RegistryValueKind.String);
        }

        /// <summary>
        /// The folder the program was installed into for all users; "" when it was not.
        /// </summary>
        public static string GetInstallPath()
        {
            return GetRegistryValue_HKLM(RAIN_KEY, "InstallPath", RegistryValueKind.String) ?? string.Empty;
        }

        /// <summary>
        /// The folder the program was installed into for the current user; "" when it was not.
        /// </summary>
        public static string GetInstallPath2()
        {
            return GetRegistryValue(RAIN_KEY, "InstallPath", RegistryValueKind.String) ?? string.Empty;
        }

        /// <summary>
        /// An install time written by the installer, machine-wide first; null when absent or
        /// unreadable.
        /// </summary>
        public static DateTime? GetInstallDateTime(string valueName)
        {
            string value = GetRegistryValue_HKLM(RAIN_KEY, valueName, RegistryValueKind.String);
            if (string.IsNullOrEmpty(value))
            {
                value = GetRegistryValue(RAIN_KEY, valueName, RegistryValueKind.String);
            }
            DateTime dt;
            if (!string.IsNullOrEmpty(value) && DateTime.TryParse(value, CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal, out dt))
            {
                return dt;
            }
            return null;
        }
    }
}
