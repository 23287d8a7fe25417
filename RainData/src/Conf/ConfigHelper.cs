/*
 * Decides which configuration indexes are active by reading a '|'-separated list from the registry
 * and turning it into Config.CONFIG_INDEXES. InitConfig first loads the raw string and keeps it in
 * CurConfigIndexesStr, taking the current-user copy over the machine-wide one only when its stored
 * timestamp is newer. ResetConfigIndexes then parses that shared string, so it must run after the
 * load. SetConfigIndexesReg writes a list back to the current-user hive with a fresh timestamp,
 * which makes it the preferred copy on the next load. GetValidConfigIndex picks a usable index
 * from a list through a fixed chain of fallbacks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Microsoft.Win32;
using Rain.Data;

namespace Rain.Conf
{
    public class ConfigHelper
    {
        /// <summary>
        /// Raw '|'-separated index list last read from or written to the registry. It is null until
        /// a value is found, and a load that finds nothing leaves it unchanged, so
        /// ResetConfigIndexes then parses the previous value again.
        /// </summary>
        public static string CurConfigIndexesStr = null;

        /// <summary>
        /// Failures are logged when a handler is given and then swallowed, so callers never see an
        /// exception and Config.CONFIG_INDEXES may keep its earlier value.
        /// </summary>
        public static void InitConfig(Definations.LogHandler log_handle = null)
        {
            try
            {
                // The return value is ignored; the result reaches ResetConfigIndexes only through
                // CurConfigIndexesStr.
                GetConfigIndexesReg(log_handle);
                if (log_handle != null)
                    log_handle("Got ConfigIndexes: " + ConfigHelper.CurConfigIndexesStr, Definations.LogLevel.INFO);
                ResetConfigIndexes(log_handle);
            }
            catch (Exception ex) 
            {
                if (log_handle != null)
                    log_handle("Init ConfigIndexes Failed. " + ex.ToString(), Definations.LogLevel.ERROR);
                return;
            }
        }

        /// <summary>
        /// Keeps only integers within MIN_CONFIG_INDEX..MAX_CONFIG_INDEX that are not THUNDER,
        /// CLOUD or GLOBAL. Example: "5|2|x||5" splits into 5, 2, x, 5 because the empty entry is
        /// dropped. The non-number x is skipped and the second 5 is a duplicate, so the result is
        /// {2, 5} if both pass the range and exclusion checks.
        /// </summary>
        public static void ResetConfigIndexes(Definations.LogHandler log_handle = null)
        {
            try
            {
                // Keyed by the index itself, so ContainsKey finds duplicates and Values comes out
                // in ascending order.
                SortedList<int, int> array_indexes = new SortedList<int, int>();
                if (!string.IsNullOrEmpty(CurConfigIndexesStr))
                {
                    string[] strIndexes = CurConfigIndexesStr.Split(new char[] { '|' }, StringSplitOptions.RemoveEmptyEntries);
                    if (strIndexes.Length > 0)
                    {
                        int indexItem = -1;
                        foreach (string index in strIndexes)
                        {
                            indexItem = -1;
                            if (int.TryParse(index, out indexItem))
                            {
                                if (indexItem >= Config.MIN_CONFIG_INDEX && indexItem <= Config.MAX_CONFIG_INDEX && !array_indexes.ContainsKey(indexItem)
                                && indexItem != Config.THUNDER && indexItem != Config.CLOUD && indexItem != Config.GLOBAL)
                                {
                                    array_indexes.Add(indexItem, indexItem);
                                }
                            }
                        }
                    }
                }

                // If nothing survives the filter, including when the string is null or empty, the
                // list falls back to the single RAIN index, so a successful reset never leaves
                // CONFIG_INDEXES empty.
                if (array_indexes.Count > 0)
                {
                    Config.CONFIG_INDEXES = array_indexes.Values.ToArray();
                }
                else
                {
                    Config.CONFIG_INDEXES = new int[] { Config.RAIN };
                }

                if (log_handle != null)
                    log_handle("Reset ConfigIndexes: " + Newtonsoft.Json.JsonConvert.SerializeObject(Config.CONFIG_INDEXES), Definations.LogLevel.INFO);
            }
            catch (Exception ex)
            {
                if (log_handle != null)
                    log_handle("Reset ConfigIndexes Failed. " + ex.ToString(), Definations.LogLevel.ERROR);
                return;
            }
        }

        /// <summary>
        /// Prefers the current-user value only when its ConfigIndexesDateTime is strictly later
        /// than the machine-wide one. Otherwise, or when the user value is empty or unreadable, it
        /// reads the machine-wide value. A non-empty result is also stored in CurConfigIndexesStr;
        /// null means neither hive gave a value.
        /// </summary>
        private static string GetConfigIndexesReg(Definations.LogHandler log_handle = null)
        {
            string strIndexes = null;

            try
            {
                string dateModifiedLM = null;
                DateTime dateLM;
                try
                {
                    dateModifiedLM = RegistryHelpers.GetRegistryValue_HKLM("Software\\RainClassroom", "ConfigIndexesDateTime", RegistryValueKind.String);
                    if (log_handle != null)
                        log_handle("Got ConfigIndexes modified DateTime from reg-LM: " + dateModifiedLM, Definations.LogLevel.DEBUG);
                }
                catch (Exception ex)
                {
                    dateModifiedLM = null;
                    if (log_handle != null)
                        log_handle("Get ConfigIndexes modified DateTime from reg-LM Failed. " + ex.ToString(), Definations.LogLevel.WARNING);
                }
                // A missing or unparseable machine timestamp becomes the Unix epoch, so any
                // parseable user timestamp after it wins the comparison below.
                if (string.IsNullOrEmpty(dateModifiedLM) || !DateTime.TryParse(dateModifiedLM, out dateLM))
                {
                    dateLM = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
                }

                string dateModifiedCU = null;
                try
                {
                    dateModifiedCU = RegistryHelpers.GetRegistryValue("Software\\RainClassroom", "ConfigIndexesDateTime", RegistryValueKind.String);
                    if (log_handle != null)
                        log_handle("Get ConfigIndexes modified DateTime from reg-CU: " + dateModifiedCU, Definations.LogLevel.DEBUG);
                }
                catch (Exception ex)
                {
                    dateModifiedCU = null;
                    if (log_handle != null)
                        log_handle("Get ConfigIndexes modified DateTime from reg-CU Failed. " + ex.ToString(), Definations.LogLevel.WARNING);
                }
                DateTime dateCU;
                // Equal timestamps keep the machine-wide value.
                if (!string.IsNullOrEmpty(dateModifiedCU) && DateTime.TryParse(dateModifiedCU, out dateCU)
                    && dateCU > dateLM)
                {
                    try
                    {
                        strIndexes = RegistryHelpers.GetRegistryValue("Software\\RainClassroom", "ConfigIndexes", RegistryValueKind.String);
                        if (log_handle != null)
                            log_handle("Get ConfigIndexes from reg-CU: " + strIndexes, Definations.LogLevel.DEBUG);

                        // An empty user value falls through to the machine-wide read instead of
                        // returning.
                        if (!string.IsNullOrEmpty(strIndexes))
                        {
                            ConfigHelper.CurConfigIndexesStr = strIndexes;
                            return strIndexes;
                        }
                    }
                    catch (Exception ex)
                    {
                        strIndexes = null;
                        if (log_handle != null)
                            log_handle("Get ConfigIndexes from reg-CU Failed. " + ex.ToString(), Definations.LogLevel.WARNING);
                    }
                }

                try
                {
                    strIndexes = RegistryHelpers.GetRegistryValue_HKLM("Software\\RainClassroom", "ConfigIndexes", RegistryValueKind.String);
                    if (log_handle != null)
                        log_handle("Get ConfigIndexes from reg-LM: " + strIndexes, Definations.LogLevel.DEBUG);

                    if (!string.IsNullOrEmpty(strIndexes))
                    {
                        ConfigHelper.CurConfigIndexesStr = strIndexes;
                        return strIndexes;
                    }
                }
                catch (Exception ex)
                {
                    strIndexes = null;
                    if (log_handle != null)
                        log_handle("Get ConfigIndexes from reg-LM Failed. " + ex.ToString(), Definations.LogLevel.ERROR);
                }
            }
            catch (Exception ex)
            {
                if (log_handle != null)
                    log_handle("GetConfigIndexesReg Failed. " + ex.ToString(), Definations.LogLevel.ERROR);
            }

            return strIndexes;
        }

        /// <summary>
        /// Writes the list to the current-user hive with DEFAULT_CONFIG_INDEX always first and not
        /// repeated. For example, [7, D, 3] with D as the default yields "D|7|3"; other duplicates
        /// are written as given. The UTC timestamp stored alongside makes GetConfigIndexesReg
        /// prefer this value for as long as the machine timestamp is older.
        /// </summary>
        private static void SetConfigIndexesReg(int[] configIndexes)
        {
            StringBuilder sb = new StringBuilder();
            try
            {
                sb.Append(Config.DEFAULT_CONFIG_INDEX);
                if (configIndexes != null && configIndexes.Length > 0)
                {
                    foreach (int indexItem in configIndexes)
                    {
                        if (indexItem != Config.DEFAULT_CONFIG_INDEX)
                        {
                            sb.Append("|");
                            sb.Append(indexItem);
                        }
                    }
                }
                // The shared string is updated before the registry writes, so it holds the new
                // list even if a write throws and the empty catch swallows the exception.
                ConfigHelper.CurConfigIndexesStr = sb.ToString();
                RegistryHelpers.SetRegistryValue("Software\\RainClassroom", "ConfigIndexes", RegistryValueKind.String, ConfigHelper.CurConfigIndexesStr);
                // The timestamp uses an ISO 8601 UTC form that DateTime.TryParse accepts when
                // GetConfigIndexesReg reads it back.
                RegistryHelpers.SetRegistryValue("Software\\RainClassroom", "ConfigIndexesDateTime", RegistryValueKind.String, DateTime.UtcNow.ToString("yyyy-MM-ddTHH:mm:ssZ"));
            }
            catch { }
        }

        /// <summary>
        /// Returns the requested index if the list has it, else DEFAULT_CONFIG_INDEX, else RAIN,
        /// else the first element. A null or empty list returns DEFAULT_CONFIG_INDEX without any
        /// check. Example: for the list {4, 9} and a request for 2, with neither the default nor
        /// RAIN in the list, the result is 4.
        /// </summary>
        public static int GetValidConfigIndex(IList<int> configIndexes, int configIndex)
        {
            if (configIndexes == null || configIndexes.Count <= 0)
                return Config.DEFAULT_CONFIG_INDEX;
            if (configIndexes.Contains(configIndex))
                return configIndex;
            if (configIndexes.Contains(Config.DEFAULT_CONFIG_INDEX))
                return Config.DEFAULT_CONFIG_INDEX;
            if (configIndexes.Contains(Config.RAIN))
                return Config.RAIN;
            return configIndexes[0];
        }
    }
}
