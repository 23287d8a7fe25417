using System;
using System.Diagnostics;
using System.Globalization;
using System.Resources;

namespace Rain
{
    public static class ResourcesManager
    {
        public delegate string ReadLanguageConfigHandler();
        public delegate void WriteLanguageConfigHandler(string cultureName);

        internal const string LANGUAGE_CONFIGKEY = "LANGUAGE";

        public const string LANGUAGE_CONFIGVALUE_ZH_CN = "zh-CN";

        public const string LANGUAGE_CONFIGVALUE_EN_US = "en-US";

        public static event ReadLanguageConfigHandler OnReadLanguageConfig;
        public static event WriteLanguageConfigHandler OnWriteLanguageConfig;

        public static event EventHandler CultureChanged;

        public static CultureInfo CurrentResourcesCulture => RainData.Properties.Resources.Culture;
        public static string CurrentUsedCultureName
        {
            get
            {
                if (RainData.Properties.Resources.Culture != null)
                {
                    return RainData.Properties.Resources.Culture.Name;
                }
                return CultureInfo.CurrentCulture.Name;
            }
        }

        public static bool CultureLogged = false;

        public static CultureInfo DefaultCultureInfo = null;
        public static string ConfigCultureName = "";

        public static void Initialize(string configCultureName, ReadLanguageConfigHandler ReadLanguageConfig, WriteLanguageConfigHandler WriteLanguageConfig)
        {
            try
            {
                if (CultureInfo.CurrentUICulture != null && !string.IsNullOrEmpty(CultureInfo.CurrentUICulture.Name))
                {
                    DefaultCultureInfo = CultureInfo.CurrentUICulture;
                }
                else
                {
                    DefaultCultureInfo = CultureInfo.CurrentCulture;
                }
            }
            catch
            {
                DefaultCultureInfo = CultureInfo.CurrentCulture;
            }
            ConfigCultureName = configCultureName;
            if (ReadLanguageConfig != null)
            {
                OnReadLanguageConfig += ReadLanguageConfig;
            }
            if (WriteLanguageConfig != null)
            {
                OnWriteLanguageConfig += WriteLanguageConfig;
            }
        }

        public static void ChangeCulture(string cultureName)
        {
            try
            {
                cultureName = AdjustCultureName(cultureName);
                try
                {
                    if (OnReadLanguageConfig != null)
                    {
                        ConfigCultureName = OnReadLanguageConfig();
                    }
                }
                catch { }
                if (!string.Equals(ConfigCultureName, cultureName))
                {
                    try
                    {
                        if (OnWriteLanguageConfig != null)
                        {
                            OnWriteLanguageConfig(cultureName);
                        }
                    }
                    catch { }
                    ConfigCultureName = cultureName;
                }
            }
            catch { }
            ApplyCulture();
            LogCultureRequired(forced: true);
        }

        public static void ApplyCulture(int parentLCID = -1)
        {
            CultureInfo cultureInfo = null;
            try
            {
                if (string.IsNullOrEmpty(ConfigCultureName))
                {
                    if (parentLCID > 0)
                    {
                        cultureInfo = CultureInfo.GetCultureInfo(parentLCID);
                    }
                }
                else
                {
                    cultureInfo = CultureInfo.GetCultureInfo(ConfigCultureName);
                }
                if (cultureInfo != null)
                {
                    string name = AdjustCultureName(cultureInfo.Name);
                    if (!string.Equals(name, cultureInfo.Name, StringComparison.OrdinalIgnoreCase))
                    {
                        cultureInfo = CultureInfo.GetCultureInfo(name);
                    }
                }
            }
            catch
            {
                cultureInfo = null;
            }
            try
            {
                if (RainData.Properties.Resources.Culture != null && cultureInfo != null)
                {
                    if (!RainData.Properties.Resources.Culture.Equals(cultureInfo))
                    {
                        RainData.Properties.Resources.Culture = cultureInfo;
                        if (CultureChanged != null)
                        {
                            CultureChanged(null, null);
                        }
                    }
                }
                else if (RainData.Properties.Resources.Culture == null || cultureInfo == null)
                {
                    RainData.Properties.Resources.Culture = cultureInfo;
                    if (CultureChanged != null)
                    {
                        CultureChanged(null, null);
                    }
                }
            }
            catch (Exception ex)
            {
#if DEBUG
                Debug.WriteLine(ex.Message);
#endif
            }
        }

        public static void LogCultureRequired(bool forced = false)
        {
            if (!CultureLogged || forced)
            {
#if DEBUG
                Debug.WriteLine(string.Format("[AppResources.CurrentCulture] {0}", CurrentResourcesCulture.Name));
#endif
            }
        }

        public static string AdjustCultureName(string cultureName)
        {
            if (cultureName != null && (string.Equals(cultureName, LANGUAGE_CONFIGVALUE_ZH_CN, StringComparison.OrdinalIgnoreCase) || string.Equals(cultureName, "zh-CHS", StringComparison.OrdinalIgnoreCase)))
            {
                return LANGUAGE_CONFIGVALUE_ZH_CN;
            }
            return LANGUAGE_CONFIGVALUE_EN_US;
        }

        public static string GetString(string name)
        {
            return RainData.Properties.Resources.ResourceManager.GetString(name);
        }

        public static object GetObject(string name)
        {
            return RainData.Properties.Resources.ResourceManager.GetObject(name);
        }
    }

}
