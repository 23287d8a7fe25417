/*
 * Describes a released build and the stable and beta builds reported by the server, with a check
 * for whether a pushed build is newer than a given version.
 */
using Newtonsoft.Json;
using System;

namespace Rain.Data
{
    public class ProductVersion
    {
        public string Version { set; get; }  // 版本号
        public string ChangeLog { set; get; }  // 更新日志
        public DateTime LaunchDate { set; get; }  // 发布日期
        public string DownloadURL { set; get; }  // 下载链接
        public string important_info { set; get; }  // 重要提示
        public string File_md5 { set; get; }  // 可执行文件的md5
        public string AutoUpdateURL { set; get; }  // 增量更新链接
        public ProductVersion()
        {
        }
        /// <summary>
        /// Returns to the empty state used by RainUserBase.Logout; LaunchDate becomes
        /// DateTime.MinValue since it cannot be null.
        /// </summary>
        public void Clear()
        {
            Version = null;
            ChangeLog = null;
            LaunchDate = DateTime.MinValue;
            DownloadURL = null;
            important_info = null;
            File_md5 = null;
            AutoUpdateURL = null;
        }
        /// <summary>
        /// 返回true，说明当前PPT推送的版本更高  否则返回false，说明当前版本并不旧。
        /// </summary>
        /// <param name="currentVersion"></param>
        /// <returns></returns>
        public bool ElderThan(string currentVersion)
        {
            // With no pushed version there is nothing to update to, so the comparison is skipped;
            // otherwise Utils.VersionCompare decides.
            if (string.IsNullOrEmpty(Version)) return false;
            return Utils.VersionCompare(Version,currentVersion);
        }
    }

    public class VersionRet:RainRet
    {
        // 稳定版
        public ProductVersion Stable { set; get; }
        // 测试版
        public ProductVersion Beta { set; get; }
        public VersionRet() : base() { }
    }
}
