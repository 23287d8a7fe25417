using System;
using Newtonsoft.Json;

namespace Rain.Data.Conf
{
    /// <summary>
    /// 用于从服务器下载或上传用户偏好设置的API数据结构
    /// </summary>
    public abstract class RainAPIUserConfigBase : IRainAPI
    {
        /// <summary>
        /// 用户的ID
        /// </summary>
        public abstract long UserID { get; }
        /// <summary>
        /// 用户的token
        /// </summary>
        public abstract string Auth { get; }

        /// <summary>
        /// 程序的版本
        /// </summary>
        public virtual string Version { get { return "5.1"; } }

        /// <summary>
        /// 当前使用的语言
        /// </summary>
        public virtual string Language { get { return ResourcesManager.CurrentUsedCultureName; } }

        /// <summary>
        /// 用户偏好设置数据
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public RainUserConfig data { get; set; }

        /// <summary>
        /// 操作
        /// </summary>
        public string op { get; set; }
    }
}
