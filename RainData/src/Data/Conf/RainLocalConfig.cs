/*
 * Wraps a BoardConfig created in the constructor and passes Reset, SetProperties and Modify
 * through to it.
 */
namespace Rain.Data.Conf
{
    /// <summary>
    /// 本地设置的基类
    /// </summary>
    public class RainLocalConfig
    {
        /// <summary>
        /// 构造方法
        /// </summary>
        public RainLocalConfig()
        {
            // Created here because Reset, SetProperties and Modify use BoardConfig without a null
            // check.
            BoardConfig = new BoardConfig();
        }

        /// <summary>
        /// 重置为初始值
        /// </summary>
        public void Reset()
        {
            BoardConfig.Reset();
        }

        /// <summary>
        /// 从其他对象拷贝属性值
        /// </summary>
        /// <param name="value"></param>
        /// <param name="valueChanged">值被修改</param>
        /// <param name="stateChanged">状态被修改</param>
        public void SetProperties(RainLocalConfig value, out bool valueChanged, out bool stateChanged)
        {
            //根据返回值确定更新需要干什么
            valueChanged = false;
            // Both flags stay false when value is null; otherwise they mirror the flags
            // BoardConfig.SetProperties reports.
            stateChanged = false;

            if (value != null)
            {
                bool boardValueChanged = false;
                bool boardStateChanged = false;

                // A null value.BoardConfig is tolerated by BoardConfig.SetProperties and changes
                // nothing.
                BoardConfig.SetProperties(value.BoardConfig, out boardValueChanged, out boardStateChanged);
                if (boardValueChanged)
                    valueChanged = true;
                if (boardStateChanged)
                    stateChanged = true;
            }
        }

        /// <summary>
        /// 根据其他对象的属性值来修改本对象的属性
        /// </summary>
        /// <param name="value"></param>
        public void Modify(RainLocalConfig value)
        {
            if (value != null)
            {
                // Only the resolved display values are applied, through BoardConfig's
                // range-checking setters.
                this.BoardConfig.Modify(value.BoardConfig);
            }
        }

        /// <summary>
        /// 黑板上的设置
        /// </summary>
        public BoardConfig BoardConfig { get; private set; }
    }
}
