namespace Rain.Lesson
{
    /// <summary>
    /// 填空题答题数据
    /// </summary>
    public struct BlankResultData
    {
        #region 字段。

        /// <summary>
        /// 答案文本
        /// </summary>
        public string answer;

        /// <summary>
        /// 提交人数（参与答题）
        /// </summary>
        public int count;

        /// <summary>
        /// 答对人数
        /// </summary>
        public int answered_count;
        #endregion
    }
}
