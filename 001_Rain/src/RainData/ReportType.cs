using System;

namespace RainData
{
    /// <summary>
    /// 执行指令的返回状态
    /// </summary>
    public enum ReportType : Int16
    {
        /// <summary>
        /// 打开成功
        /// </summary>
        SocketConnected = 0,
        /// <summary>
        /// Websocket/HTTP连接成功
        /// </summary>
        WSConnected = 1,

        /// <summary>
        /// 成功
        /// </summary>
        Success = 1,
        /// <summary>
        /// 没有找到应用程序
        /// </summary>
        NotFoundFile = 2,
        /// <summary>
        /// 启动exe失败
        /// </summary>
        StartExeFailed = 3,
        /// <summary>
        /// WebSocket连接失败
        /// </summary>
        WSConnectError = 4,
        /// <summary>
        /// 进程间通信错误
        /// </summary>
        IPCError = 5,
        /// <summary>
        /// 存在的进程错误
        /// </summary>
        ExistProcError = 6,
        /// <summary>
        /// 快手直播上下文信息
        /// </summary>
        KwaiLiveContext = 14,
        /// <summary>
        /// 快手直播上下文错误
        /// </summary>
        KwaiLiveError = 16,
    }

}
