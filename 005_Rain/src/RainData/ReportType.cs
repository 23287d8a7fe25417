namespace RainData
{
    /// <summary>
    /// Backed by short, so each value must fit in -32768 to 32767.
    /// </summary>
    public enum ReportType : short
    {
        /// <summary>
        /// Socket连接成功
        /// </summary>
        SocketConnected = 0,
        /// <summary>
        /// Success and WSConnected are both 1, so a switch cannot list both, and ToString may give
        /// either name.
        /// </summary>
        Success         = 1,
        WSConnected     = 1,

        /// <summary>
        /// 未发现URL文件
        /// </summary>
        NotFoundFile    = 2,

        /// <summary>
        /// 启动exe程序失败
        /// </summary>
        StartExeFailed  = 3,

        /// <summary>
        /// WebSocket连接开启时异常
        /// </summary>
        WSConnectError  = 4,

        /// <summary>
        /// 与Context进行IPC交互时异常
        /// </summary>
        IPCError        = 5,

        /// <summary>
        /// 客户端发送启动信:通知插件有 其他会议在运行
        /// </summary>
        ExistProcError  = 6,

        /// <summary>
        /// 扩展直播平台弹幕直播数据信息
        /// </summary>
        KwaiLiveContext = 14,

        /// <summary>
        /// 扩展直播平台异常信息
        /// </summary>
        KwaiLiveError   = 16
    }
}
