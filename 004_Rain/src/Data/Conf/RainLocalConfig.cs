using Rain.Data;
using Rain.UI.Model;
using Rain.UI.Conf;
using Rain.Common;
using Rain.PPTalk;
using System.Collections.Concurrent;
using System.Windows.Controls;
using System.Windows;
using Newtonsoft.Json;
using Rain.UI.Buisness;

namespace Rain.Data.Conf
{
    /// <summary>
    /// 本地配置。
    /// </summary>
    public class RainLocalConfig
    {
        /// <summary>
        /// 构造函数。
        /// </summary>
        public RainLocalConfig()
        {
            // BoardConfig has a private setter and is created only here, so Reset, SetProperties
            // and Modify never see null.
            this.BoardConfig = new BoardConfig();
        }

        /// <summary>
        /// 重置。
        /// </summary>
        public void Reset()
        {
            this.BoardConfig.Reset();
        }

        /// <summary>
        /// 板配置。
        /// </summary>
        public BoardConfig BoardConfig { get; private set; }


        /// <summary>
        /// 设置属性。
        /// </summary>
        /// <param name="value">配置对象。</param>
        /// <param name="valueChanged">值是否变化。</param>
        /// <param name="stateChanged">状态是否变化。</param>
        public void SetProperties(RainLocalConfig value, out bool valueChanged, out bool stateChanged)
        {
            valueChanged = false;
            stateChanged = false;
            if (value != null)
            {
                bool blnVC = false;
                bool blnSC = false;
                // A null value.BoardConfig leaves both flags false.
                this.BoardConfig.SetProperties(value.BoardConfig, out blnVC, out blnSC);
                if (blnVC)
                {
                    valueChanged = true;
                }
                if (blnSC)
                {
                    stateChanged = true;
                }
            }
        }


        /// <summary>
        /// 修改设置。
        /// 注意：DataTemplate中Source为null时default用后者数据进行显示;
        /// Source不为null时，默认用前者显示。
        /// </summary>
        /// <param name="value">配置对象。</param>
        public void Modify(RainLocalConfig value)
        {
            if (value != null)
            {
                // Goes through BoardConfig.Modify, so the Display setter rules apply.
                this.BoardConfig.Modify(value.BoardConfig);
            }
        }
    }
}
