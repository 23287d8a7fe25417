/*
 * Exposes feature switches as static read-only properties. Most return fixed values, while the
 * rest are computed on each read from the registry, the file system or Config.CONFIG_INDEXES. The
 * helper-tool path and the custom-marker path are resolved lazily and cached in private fields
 * only once a value is found, so a failed lookup is retried on the next read. IsPotSupported and
 * IsCustom build on those paths and check that the file exists on every read.
 */
using System;
using System.IO;

namespace Rain.Conf
{
    public class FuncStatus
    {
        internal static DateTime FreeTrialStart_Board = new DateTime(2019, 7, 4, 0, 0, 0, DateTimeKind.Utc);
        internal const int TRIALPERIOD_POT = 0;

        public static bool CloseExeWithoutClient
        {
            get
            {
                return true;
            }
        }

        public static bool WriteServerConfigToFileOnDisk
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// True when the machine-wide manifest value is missing or empty, so the install is treated
        /// as per-user.
        /// </summary>
        public static bool DeployedForCurUser
        {
            get 
            {
                return string.IsNullOrEmpty(RegistryHelpers.GetManifest_HKLM());
            }
        }

        public static bool IsCloneClassesSupported
        {
            get
            {
                return false;
            }
        }

        public static bool IsPCLoginSupported
        {
            get
            {
                return true;
            }
        }

        internal static bool StylusTouchOptimized
        {
            get
            {
                return false;
            }
        }

        public static bool IsWhiteBoardSupported
        {
            get
            {
                return true;
            }
        }

        public static bool FreeTrialForBoard
        {
            get
            {
                return false;
            }
        }
        
        /// <summary>
        /// Cached only after an install folder is found; it stays null otherwise, so later reads
        /// search again.
        /// </summary>
        private static string _potExePath = null;
        public static string PotExePath
        {
            get
            {
                if (string.IsNullOrEmpty(_potExePath))
                {
                    string installPath = null;
                    try
                    {
                        // Tries the primary install path first and then the second one; if neither
                        // folder exists the path stays null. An exception during the lookup, such
                        // as a null install path reaching Path.Combine, also leaves it null.
                        installPath = Path.Combine(RegistryHelpers.GetInstallPath(), "RainClassroom", "Pot");
                        if (!Directory.Exists(installPath))
                        {
                            installPath = Path.Combine(RegistryHelpers.GetInstallPath2(), "RainClassroom", "Pot");
                            if (!Directory.Exists(installPath))
                            {
                                installPath = null;
                            }
                        }
                    }
                    catch { }
                    if (!string.IsNullOrEmpty(installPath))
                    {
                        _potExePath = Path.Combine(installPath, "UIPaint.exe");
                    }
                }
                return _potExePath;
            }
        }

        public static bool IsPotSupported
        {
            get
            {
                // File.Exists returns false for a null path, so an unresolved PotExePath reads as
                // unsupported.
                return File.Exists(PotExePath);
            }
        }

        /// <summary>
        /// Set on the first read that finds a non-empty install path; without one it stays null and
        /// is looked up again next time.
        /// </summary>
        private static string _customFilePath = null;
        public static string CustomFilePath
        {
            get
            {
                if (string.IsNullOrEmpty(_customFilePath))
                {
                    string installPath = RegistryHelpers.GetInstallPath();
                    if (!string.IsNullOrEmpty(installPath))
                    {
                        _customFilePath = Path.Combine(installPath, "custom");
                    }
                }
                return _customFilePath;
            }
        }

        public static bool IsCustom
        {
            get
            {
                // Checks for a file named custom in the install folder; a directory of that name
                // does not count.
                return File.Exists(CustomFilePath);
            }
        }

        public static bool SwitchRain
        {
            get
            {
                // True when more than one configuration index is active, judged from whatever
                // ResetConfigIndexes last assigned.
                return Config.CONFIG_INDEXES.Length > 1;
            }
        }

        public static bool IsPersonal
        {
            get
            {
                return true;
            }
        }

        public static DateTime? RainInstallDateTime
        {
            get
            {
                // Both install times come from the same helper and differ only in the registry
                // value name they read.
                return RegistryHelpers.GetInstallDateTime("DateTime");
            }
        }

        public static DateTime? LastInstallDateTime
        {
            get
            {
                return RegistryHelpers.GetInstallDateTime("LastDateTime");
            }
        }

        public static bool HDLive
        {
            get
            {
                return false;
            }
        }

        public static bool AutoBroadcast
        {
            get
            {
                return false;
            }
        }

        public static bool ShowVLiveForm
        {
            get
            {
                return true;
            }
        }

        public static bool ScreenRecording
        {
            get
            {
                return true;
            }
        }
        
        public static bool IsHuacanSupported
        {
            get { return false; }
        }

    }
}
