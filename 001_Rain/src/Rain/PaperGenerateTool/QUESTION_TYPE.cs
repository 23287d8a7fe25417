using Newtonsoft.Json;
 
namespace Rain.PaperGenerateTool
{
    /// <summary>
    /// 题目类型
    /// </summary>
    public enum QUESTION_TYPE
    {
        /// <summary>
        /// 单选题
        /// </summary>
        SINGLE_CHOICE = 0,
        /// <summary>
        /// 多选题
        /// </summary>
        MULTI_CHOICE = 1,
        /// <summary>
        /// 填空题
        /// </summary>
        GAP_FILLING = 2,
        /// <summary>
        /// 主观题
        /// </summary>
        SUBJECTIVE_TOPIC = 3,
        /// <summary>
        /// 判断题
        /// </summary>
        JUDGEMENT = 4,
        /// <summary>
        /// 文本
        /// </summary>
        INFORMATION = 5,
        /// <summary>
        /// 分类（文本）
        /// </summary>
        TYPE_INFORMATION = 6,
        /// <summary>
        /// 试卷标题
        /// </summary>
        PAPER_TITLE = 7,
        /// <summary>
        /// 投票（单选）
        /// </summary>
        POLLING = 8,
        /// <summary>
        /// 投票（多选）
        /// </summary>
        POLLING_MULTI = 9
    }
}
