namespace RainData
{
    /// <summary>
    /// 汇报状态。数字递增，0表示没有重大错误。
    /// </summary>
    public enum ReportType : short
    {
        /// <summary>
        /// 脚本端socket连接到C#端，现在要接上浏览器
        /// </summary>
        SocketConnected = 0,
        /// <summary>
        /// 浏览器已经连到C#端WebSocket
        /// </summary>
        WSConnected = 1,
        /// <summary>
        /// 成功完成东西
        /// </summary>
        Success = 1,
        /// <summary>
        /// 脚本启动时找不到PPT幻灯片文件
        /// </summary>
        NotFoundFile = 2,
        /// <summary>
        /// PPT或WPS已经打开了幻灯片文件的话，那么抢不到浏览器控制权
        /// </summary>
        StartExeFailed = 3,
        /// <summary>
        /// 激活后端WebSocket连接失败
        /// </summary>
        WSConnectError = 4,
        /// <summary>
        /// IPC通讯失败。连接失败超时、序列化失败、非法消息等等
        /// </summary>
        IPCError = 5,
        /// <summary>
        /// 已有RainSC占用相同的rainID
        /// </summary>
        ExistProcError = 6,
        /// <summary>
        /// 收到快手直播端的消息，要汇报消息Json
        /// </summary>
        KwaiLiveContext = 14,
        /// <summary>
        /// 快手连接端报错
        /// </summary>
        KwaiLiveError = 16,
        /// <summary>
        /// 找不到主人告诉我们的RainId，说明启动器那边的设置有问题
        /// </summary>
        NoRainId = 21,
    }
}
