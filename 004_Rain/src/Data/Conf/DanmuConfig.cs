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
    /// 弹幕配置。
    /// </summary>
    public class DanmuConfig
    {
        /// <summary>
        /// 构造函数。
        /// </summary>
        public DanmuConfig()
        {
            // Starts at the middle level, ratio 0.095.
            this.Reset();
        }

        /// <summary>
        /// 速度-慢。
        /// </summary>
        public const int SPEEDSLOW = 1;

        /// <summary>
        /// 速度-中。
        /// </summary>
        public const int SPEEDMIDDLE = 2;

        /// <summary>
        /// 速度-快。
        /// </summary>
        public const int SPEEDFAST = 3;

        /// <summary>
        /// 弹幕速度比例。
        /// </summary>
        public double SpeedRatio { get; set; }


        /// <summary>
        /// 弹幕速度级数（供客户端读取和写入）。
        /// </summary>
        [JsonIgnore]
        public int SpeedIndex
        {
            get
            {
                // The thresholds sit between the stored ratios 0.065, 0.095 and 0.115, so each
                // level round-trips. Any other ratio snaps to the nearest band. For example, 0.09
                // reads middle, and 0.085 and 0.11 themselves read middle.
                if (SpeedRatio < 0.085)
                {
                    return SPEEDSLOW;
                }
                else if (SpeedRatio > 0.11)
                {
                    return SPEEDFAST;
                }
                return SPEEDMIDDLE;
            }
            set
            {
                switch (value)
                {
                    case SPEEDSLOW: this.SpeedRatio = 0.065; break;
                    case SPEEDFAST: this.SpeedRatio = 0.115; break;
                    // Any level other than 1 or 3, including 0 or out-of-range values, gives
                    // middle.
                    default: this.SpeedRatio = 0.095; break;
                }
            }
        }

        /// <summary>
        /// 重置。
        /// </summary>
        public void Reset()
        {
            this.SpeedIndex = SPEEDMIDDLE;
        }

        /// <summary>
        /// 设置属性。
        /// </summary>
        /// <param name="value">配置对象。</param>
        public void SetProperties(DanmuConfig value)
        {
            if (value != null)
            {
                // The level is copied, not the ratio, so a received ratio such as 0.1 becomes
                // 0.095.
                this.SpeedIndex = value.SpeedIndex;
            }
        }
    }
}
