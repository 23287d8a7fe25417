namespace Rain.Data.Conf
{
    /// <summary>
    /// 服务器返回的用户偏好设置
    /// </summary>
    public class RainUserConfigRet: RainRet
    {
        /// <summary>
        /// 偏好设置
        /// </summary>
        public RainUserConfig data { get; set; }
    }
}
