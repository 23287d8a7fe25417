using System.Linq;
using Rain.Common;

namespace Rain.Data.Lesson
{
    /// <summary>
    /// 自动出题结果数据。
    /// </summary>
    public struct QuizRusultData
    {
        #region 字段。

        /// <summary>
        /// 起始数值。
        /// </summary>
        public decimal from;

        /// <summary>
        /// 终止数值。
        /// </summary>
        public decimal to;

        /// <summary>
        /// 提交人数。
        /// </summary>
        public int count;

        #endregion
    }
}
