using System;

namespace Rain.Data.Lesson
{
    /// <summary>
    /// 显示自动出题结果的数据结构。
    /// </summary>
    public struct QuizShowData
    {
        #region 字段。
        
        /// <summary>
        /// 名称。
        /// </summary>
        public string Name;

        /// <summary>
        /// 数值。
        /// </summary>
        public int Num;

        /// <summary>
        /// 索引。
        /// </summary>
        public int Index;
        #endregion
    }
}
