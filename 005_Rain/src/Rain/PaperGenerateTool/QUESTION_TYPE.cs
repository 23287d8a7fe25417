namespace Rain.PaperGenerateTool
{
    /// <summary>
    /// Every value is set explicitly, so reordering members never renumbers them; a new kind needs
    /// an unused number, such as 10.
    /// </summary>
    public enum QUESTION_TYPE
    {
        /// <summary>
        /// 单选
        /// </summary>
        SINGLE_CHOICE   = 0,

        /// <summary>
        /// 多选
        /// </summary>
        MULTI_CHOICE    = 1,

        /// <summary>
        /// 填空题
        /// </summary>
        GAP_FILLING     = 2,

        /// <summary>
        /// 主观题
        /// </summary>
        SUBJECTIVE_TOPIC= 3,

        /// <summary>
        /// 判断题
        /// </summary>
        JUDGEMENT       = 4,

        /// <summary>
        /// 题型说明
        /// <para>将文本内容当做一道题型填入到试卷中。</para>
        /// </summary>
        INFORMATION     = 5,

        /// <summary>
        /// 题型分割说明
        /// <para>单独一道题，用于区分上述大的题型。</para>
        /// </summary>
        TYPE_INFORMATION= 6,

        /// <summary>
        /// 标题文本
        /// </summary>
        PAPER_TITLE     = 7,

        /// <summary>
        /// 投票问题
        /// </summary>
        POLLING         = 8,

        /// <summary>
        /// 多项投票
        /// </summary>
        POLLING_MULTI     = 9
    }
}
