/*
 * Stores the danmaku speed as a serialized SpeedRatio, exposes it as one of three levels through
 * the JSON-ignored SpeedIndex, and keeps an animation flag; the constructor applies the defaults
 * through Reset.
 */
using Newtonsoft.Json;

namespace Rain.Data.Conf
{
    /// <summary>
    /// 弹幕相关的偏好设置
    /// </summary>
    public class DanmuConfig
    {

        /// <summary>
        /// 三种速度
        /// </summary>
        public const int SPEEDSLOW = 1,
                         SPEEDMIDDLE = 2,
                         SPEEDFAST = 3;

        /// <summary>
        /// 是否是相同的值
        /// </summary>
        public static bool Equals(DanmuConfig a, DanmuConfig b)
        {
            // Two nulls or the same instance are equal; otherwise the raw SpeedRatio is compared,
            // so 0.09 and 0.095 differ though both read as middle speed.
            if (a == null && b == null)
                return true;
            if (a == null || b == null)
                return false;
            if (a == b)
                return true;
            return a.SpeedRatio == b.SpeedRatio && a.ShowAnim == b.ShowAnim;
        }

        /// <summary>
        /// 构造函数
        /// </summary>
        public DanmuConfig()
        {
            Reset();
        }

        /// <summary>
        /// 重置为默认值
        /// </summary>
        public void Reset()
        {
            // Defaults: ratio 0.095 and animation on.
            SpeedIndex = SPEEDMIDDLE;
            ShowAnim = true;
        }

        /// <summary>
        /// 根据拷贝另外一个对象的属性值来配置本对象的属性
        /// </summary>
        /// <param name="value"></param>
        public void SetProperties(DanmuConfig value)
        {
            if (value != null)
            {
                // Copying goes through SpeedIndex, so a non-preset ratio such as 0.1 arrives here
                // as 0.095.
                SpeedIndex = value.SpeedIndex;
                ShowAnim = value.ShowAnim;
            }
        }

        /// <summary>
        /// 速度比例
        /// </summary>
        public double SpeedRatio { get; set; }

        /// <summary>
        /// 弹幕速度
        /// </summary>

        [JsonIgnore]
        public int SpeedIndex
        {
            get
            {
                // Reading sorts any ratio into a level: below 0.085 is slow, above 0.11 is fast,
                // and the rest is middle; e.g. 0.1 reads as 2.
                if (SpeedRatio < 0.085)
                    return SPEEDSLOW;
                if (SpeedRatio > 0.11)
                    return SPEEDFAST;
                return SPEEDMIDDLE;
            }

            set
            {
                // Writing snaps to the level's preset ratio; any value other than 1 or 3,
                // including 0, selects middle 0.095.
                switch (value)
                {
                    case SPEEDSLOW:
                        SpeedRatio = 0.065;
                        break;
                    case SPEEDFAST:
                        SpeedRatio = 0.115;
                        break;
                    default:
                        SpeedRatio = 0.095;
                        break;
                }
            }
        }

        /// <summary>
        /// 是否显示动画
        /// </summary>
        public bool ShowAnim { get; set; }
    }
}
