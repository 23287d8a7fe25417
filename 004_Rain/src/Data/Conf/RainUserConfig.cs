using System.Timers;
using Rain.Common;


using Newtonsoft.Json;
using Rain.Data;
using System.Windows;
using Rain.UI.Model;
using Rain.UI.Controls;
using Rain.UI.Buisness;
using System.Windows.Controls;
using Rain.Data.Lesson;
using System.Windows.Resources;
using RESTfulHelper;
using Rain.UI;

namespace Rain.Data.Conf
{
    /// <summary>
    /// 用户个性化应用配置。
    /// 用户配置微机助手客户端的偏好设置，如手势设定、设备设定、弹幕设定、课件管理设定、防晕眩文字类型等。
    /// </summary>
    public class RainUserConfig
    {
        /// <summary>
        /// 值是否修改。
        /// </summary>
        [JsonIgnore]
        public bool IsModified
        {
            get;
            set;
        }

        /// <summary>
        /// 弹幕配置。
        /// </summary>
        public DanmuConfig DanmukuConfig { get; private set; }

        /// <summary>
        /// 在课环节演示解答
        /// </summary>
        public bool problem_show_answer { get; set; }
        /// <summary>
        /// true为设置显示学生匿名头像
        /// </summary>
        public bool show_user_profile { get; set; }

        /// <summary>
        /// 比较是否相同。
        /// </summary>
        /// <param name="a">参数A。</param>
        /// <param name="b">参数B。</param>
        /// <returns>返回比较结果。</returns>
        public static bool Equals(RainUserConfig a, RainUserConfig b)
        {
            // Only DanmukuConfig.SpeedRatio is compared. Two configs that differ only in
            // problem_show_answer or show_user_profile compare equal.
            if (a == null && b == null)
            {
                return true;
            }
            if (a == null || b == null)
            {
                return false;
            }
            if (a == b)
            {
                return true;
            }

            bool ret = true;
            // Ratios are compared as exact doubles. Ratios set through SpeedIndex always land on
            // the same three constants.
            if (a.DanmukuConfig.SpeedRatio != b.DanmukuConfig.SpeedRatio)
            {
                ret = false;
            }
            return ret;
        }

        /// <summary>
        /// 构造函数。
        /// </summary>
        public RainUserConfig()
        {
            // DanmukuConfig has a private setter and is created only here, so Equals, Reset and
            // SetProperties can dereference it.
            this.DanmukuConfig = new DanmuConfig();
            this.problem_show_answer = true;
            this.show_user_profile = true;
            this.IsModified = false;
        }

        /// <summary>
        /// 重置。
        /// </summary>
        public void Reset()
        {
            this.DanmukuConfig.Reset();
            this.problem_show_answer = true;
            this.show_user_profile = true;
            this.IsModified = false;
        }

        /// <summary>
        /// 设置属性。
        /// </summary>
        /// <param name="value">配置对象。</param>
        public void SetProperties(RainUserConfig value)
        {
            if (value != null)
            {
                // IsModified is not touched here. The speed is copied by level, so the ratio snaps
                // to 0.065, 0.095 or 0.115.
                this.DanmukuConfig.SetProperties(value.DanmukuConfig);
                this.show_user_profile = value.show_user_profile;
                this.problem_show_answer = value.problem_show_answer;
            }
        }

    }
}
