/*
 * Tests for Config's per-variant host tables, ConfigHelper's parsing and choice of variant
 * indexes, FuncStatus's install-derived values and RainUserConfig's copy and reset. Config and
 * ConfigHelper are read through statics shared by every test in the process, so each test that
 * writes one (CONFIG_INDEX, SERVER_INDEX, CONFIG_INDEXES, CurConfigIndexesStr, the cached pot
 * path) saves it first and puts it back in a finally block. Values the code reads at run time are
 * supplied through HkcuValues, whose using block bounds the calls that must see them.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Newtonsoft.Json;
using Rain.Conf;
using Rain.Data;
using Rain.Data.Conf;
using Xunit;

namespace RainData.Tests
{
    /// <summary>Config's variant tables, ConfigHelper's variant list and FuncStatus's switches.</summary>
    public class ConfigTests
    {
        /// <summary>
        /// Walks every index from MIN_CONFIG_INDEX to MAX_CONFIG_INDEX inclusive, so a variant
        /// added at either end without a host, name or logo fails here.
        /// </summary>
        [Fact]
        public void EveryVariantResolvesItsHostsAndBranding()
        {
            // Saved before the loop so that a failing assertion part way through still leaves the
            // variant the other tests expect.
            int saved = Config.CONFIG_INDEX;
            try
            {
                for (int i = Config.MIN_CONFIG_INDEX; i <= Config.MAX_CONFIG_INDEX; i++)
                {
                    Config.CONFIG_INDEX = i;
                    Assert.StartsWith("https://", Config.SERVER_HOST);
                    Assert.StartsWith("wss://", Config.WS_HOST);
                    // Only the concatenation is checked, so this passes as long as any one of the
                    // three parts is non-empty.
                    Assert.NotEmpty(Config.QINIU_BUCKET_URL + Config.BUCKET + Config.PRODUCT_ID);
                    Assert.False(string.IsNullOrEmpty(Config.PRODUCT_NAME), "name of variant " + i);
                    Assert.NotNull(Config.PRODUCTSMALLLOGO);
                }
            }
            finally { Config.CONFIG_INDEX = saved; }
        }

        [Fact]
        public void HttpSchemeSwitchesTheHostTables()
        {
            // SignUtils and AppServer fall back to SERVER_INDEX = HTTP when TLS fails.
            int savedVariant = Config.CONFIG_INDEX, savedScheme = Config.SERVER_INDEX;
            try
            {
                // RAIN is a variant known to exist; with SERVER_INDEX set to HTTP both the server
                // and socket hosts must drop to the plain schemes.
                Config.CONFIG_INDEX = Config.RAIN;
                Config.SERVER_INDEX = Config.HTTP;
                Assert.StartsWith("http://", Config.SERVER_HOST);
                Assert.StartsWith("ws://", Config.WS_HOST);
            }
            finally { Config.CONFIG_INDEX = savedVariant; Config.SERVER_INDEX = savedScheme; }
        }

        /// <summary>
        /// Tracing the first row: "x" is not a number and is dropped, 1 is excluded, 99 is out of
        /// range, the second 4 is a duplicate, and the survivors 6 and 4 come out sorted as [4, 6].
        /// In the second row none of 1, 2, 3 or -1 survives.
        /// </summary>
        [Theory]
        [InlineData("6|x|1|4|4|99", new[] { 4, 6 })] // numbers only, in range, no THUNDER/CLOUD/GLOBAL, sorted, once
        [InlineData("1|2|3|-1", new[] { 0 })]        // nothing valid falls back to RAIN
        public void ResetConfigIndexesKeepsValidVariants(string stored, int[] expected)
        {
            // Both are saved because ResetConfigIndexes reads CurConfigIndexesStr and overwrites
            // CONFIG_INDEXES from it.
            string savedStr = ConfigHelper.CurConfigIndexesStr;
            int[] savedIndexes = Config.CONFIG_INDEXES;
            try
            {
                ConfigHelper.CurConfigIndexesStr = stored;
                ConfigHelper.ResetConfigIndexes();
                Assert.Equal(expected, Config.CONFIG_INDEXES);
            }
            finally { ConfigHelper.CurConfigIndexesStr = savedStr; Config.CONFIG_INDEXES = savedIndexes; }
        }

        /// <summary>
        /// GetValidConfigIndex returns the wanted index when the list holds it; otherwise 0 if the
        /// list holds 0 ({4,0}, 5 gives 0), otherwise the list's first entry ({4,6}, 5 gives 4),
        /// and 0 for an empty list.
        /// </summary>
        [Theory]
        [InlineData(new[] { 4, 6 }, 6, 6)]
        [InlineData(new[] { 4, 0 }, 5, 0)]
        [InlineData(new[] { 4, 6 }, 5, 4)]
        [InlineData(new int[0], 5, 0)]
        public void GetValidConfigIndexFallsBack(int[] list, int wanted, int expected)
        {
            Assert.Equal(expected, ConfigHelper.GetValidConfigIndex(list, wanted));
        }

        [Theory]
        [InlineData("2030-01-02T03:04:05Z", new[] { 0, 5, 14 })] // a current-user stamp later than the absent machine one wins
        [InlineData(null, new[] { 0 })]                           // no stamp: the current-user list is not trusted
        public void InitConfigTakesCurrentUserListWhenNewer(string stamp, int[] expected)
        {
            string savedStr = ConfigHelper.CurConfigIndexesStr;
            int[] savedIndexes = Config.CONFIG_INDEXES;
            var logged = new List<Definations.LogLevel>();
            try
            {
                // Cleared so that InitConfig must take the list from the supplied values rather
                // than from a string another test left behind.
                ConfigHelper.CurConfigIndexesStr = null;
                using (new HkcuValues("ConfigIndexes", "14|5|0", "ConfigIndexesDateTime", stamp))
                    ConfigHelper.InitConfig((msg, level) => logged.Add(level));
                Assert.Equal(expected, Config.CONFIG_INDEXES);
                // SwitchRain is tied to how many variants survived: on only for the three-entry
                // result, off when only [0] is left.
                Assert.Equal(expected.Length > 1, FuncStatus.SwitchRain);
                // The level is recorded alongside the list; at least one INFO entry must be logged
                // on each path.
                Assert.Contains(Definations.LogLevel.INFO, logged);
            }
            finally { ConfigHelper.CurConfigIndexesStr = savedStr; Config.CONFIG_INDEXES = savedIndexes; }
        }

        /// <summary>
        /// A parsable LastDateTime comes back as a value, while an unparsable DateTime gives null
        /// instead of an exception.
        /// </summary>
        [Fact]
        public void InstallValuesComeFromTheCurrentUserWhenTheMachineHasNone()
        {
            using (new HkcuValues("LastDateTime", "2024-05-06T07:08:09Z", "DateTime", "not a date"))
            {
                // Converted to UTC before comparing so the result does not depend on the test
                // machine's time zone.
                Assert.Equal(new DateTime(2024, 5, 6, 7, 8, 9, DateTimeKind.Utc), FuncStatus.LastInstallDateTime.Value.ToUniversalTime());
                Assert.Null(FuncStatus.RainInstallDateTime);
                Assert.True(FuncStatus.DeployedForCurUser); // no machine-wide manifest
            }
        }

        /// <summary>
        /// PotExePath tries the machine install folder, then the current user's.
        /// </summary>
        [Fact]
        public void PotIsFoundInTheCurrentUserInstallFolder()
        {
            // A unique temp folder is laid out as RainClassroom/Pot/UIPaint.exe beneath
            // InstallPath; an empty file is enough because only the path and IsPotSupported are
            // asserted.
            string dir = Path.Combine(Path.GetTempPath(), "rain-install-" + Guid.NewGuid().ToString("N"));
            string exe = Path.Combine(dir, "RainClassroom", "Pot", "UIPaint.exe");
            // PotExePath caches what it finds in this private static; it is set back to null in
            // the finally block so later tests do not get a path to a deleted folder.
            FieldInfo cache = typeof(FuncStatus).GetField("_potExePath", BindingFlags.NonPublic | BindingFlags.Static);
            Directory.CreateDirectory(Path.GetDirectoryName(exe));
            File.WriteAllText(exe, "");
            try
            {
                using (new HkcuValues("InstallPath", dir))
                {
                    Assert.Equal(exe, FuncStatus.PotExePath);
                    Assert.True(FuncStatus.IsPotSupported);
                }
            }
            finally
            {
                cache.SetValue(null, null);
                Directory.Delete(dir, true);
            }
        }

        [Fact]
        public void UserConfigFromServerAppliesToTheActiveUser()
        {
            // As AppServer's "updateuserconf": populate a fresh config, then copy it onto the user's.
            var received = new RainUserConfig();
            // The JSON mixes a nested object with snake_case keys; a SpeedRatio of 0.115 must map
            // to the SPEEDFAST speed index after the copy.
            JsonConvert.PopulateObject("{\"DanmakuConfig\":{\"SpeedRatio\":0.115,\"ShowAnim\":false},\"problem_show_answer\":false,\"show_emoji\":1}",
                received, new JsonSerializerSettings { DateFormatString = "s" });
            var active = new RainUserConfig();
            active.SetProperties(received);

            // SetProperties must copy every compared value, nested danmaku settings included, for
            // Equals to hold.
            Assert.True(RainUserConfig.Equals(active, received));
            Assert.Equal(DanmuConfig.SPEEDFAST, active.DanmakuConfig.SpeedIndex);
            Assert.False(active.DanmakuConfig.ShowAnim);
            // Reset must bring the config back to exactly what a new instance holds.
            active.Reset();
            Assert.True(RainUserConfig.Equals(active, new RainUserConfig()));
        }
    }
}
