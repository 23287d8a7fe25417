namespace Rain.Lesson
{
    /// <summary>
    /// 选择题答题结果数据
    /// </summary>
    public struct ProblemRusultData
    {
        #region 字段。

        /// <summary>
        /// 选项标签
        /// </summary>
        public string label;

        /// <summary>
        /// 选择数
        /// </summary>
        public int value;
        #endregion
    }
}
