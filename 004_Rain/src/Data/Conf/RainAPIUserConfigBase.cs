using System;
using Newtonsoft.Json;
using Rain.Common;

namespace Rain.Data.Conf
{
    /// <summary>
    /// 自动出题平台API基类。
    /// </summary>
    public abstract class RainAPIUserConfigBase : IRainAPI
    {
        /// <summary>
        /// 用户编号。
        /// </summary>
        public abstract int UserID { get; }

        /// <summary>
        /// 通行证。
        /// </summary>
        public abstract string Auth { get; }

        /// <summary>
        /// 版本号。
        /// </summary>
        public virtual string Version
        {
            get
            {
                // This is fixed to "1.5" unless a subclass overrides it.
                return "1.5";
            }
        }

        /// <summary>
        /// 语言。
        /// </summary>
        public virtual string Language
        {
            get
            {
                // This is read fresh on each access, so it follows later culture changes.
                return ResourcesManager.CurrentUsedCultureName;
            }
        }

        /// <summary>
        /// 数据体。
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public RainUserConfig data
        {
            // Left out of the JSON when null.
            get;
            set;
        }

        /// <summary>
        /// 操作。
        /// </summary>
        public string op
        {
            // Always written, even when null.
            get;
            set;
        }
    }
}
