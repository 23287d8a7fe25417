using System;
using Rain.Common;

namespace Rain.Data
{
    /// <summary>
    /// API接口。
    /// </summary>
    public interface IRainAPI
    {
        /// <summary>
        /// 用户编号。
        /// </summary>
        int UserID { get; }

        /// <summary>
        /// 通行证。
        /// </summary>
        string Auth { get; }

        /// <summary>
        /// 版本号。
        /// </summary>
        string Version { get; }

        /// <summary>
        /// 语言。
        /// </summary>
        string Language { get; }
    }
}
