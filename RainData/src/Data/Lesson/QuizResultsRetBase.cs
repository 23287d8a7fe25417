/*
 * Carries a quiz result response and derives three JSON-ignored views of its Data buckets for
 * display: plain indices, label/count pairs and QuizShowData rows. Each label is the
 * String_RESULTS_QUIZ_SCORERANGE resource formatted with the bucket's from and to. The getters
 * build a new list on every read and need Data to be non-null, since they read Data.Count or
 * enumerate it directly.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Rain.Data.Lesson
{
    /// <summary>
    /// 来自服务器的quiz返回值
    /// </summary>
    public class QuizResultsRetBase : RainRet
    {       
        public string QuizID { get; set; }
        /// <summary>
        /// 测验是否全部完成
        /// </summary>
        public bool QuizFinished { get; set; }
        /// <summary>
        /// 测验题目数量
        /// </summary>
        public int Total { get; set; }
        /// <summary>
        /// 作答人数
        /// </summary>
        public int Member { get; set; }
        /// <summary>
        /// 全部都是投票题型
        /// </summary>
        public bool IsAllPoll { get; set; }
        /// <summary>
        /// 全部投票
        /// </summary>
        public bool AllPollAnswered { get; set; }
        /// <summary>
        /// 正确答案发布时间
        /// </summary>
        public string PublishTime { get; set; }
        /// <summary>
        /// 作答截止时间
        /// </summary>
        public string Deadline { get; set; }
        /// <summary>
        /// 测验发布的时间
        /// </summary>
        public string AnswerTime { get; set; }
        /// <summary>
        /// 离上一次请求的时间间隔
        /// </summary>
        public string DT { get; set; }
        /// <summary>
        /// 大题个数
        /// </summary>
        public int Limit { get; set; }
        /// <summary>
        /// 成绩
        /// </summary>
        public double score { get; set; }
        /// <summary>
        /// 统计
        /// </summary>
        public List<QuizRusultData> Data { get; set; }
        /// <summary>
        /// 区间列表
        /// </summary>
        [JsonIgnore]
        public List<int> IndexList
        {
            get
            {
                List<int> res = new List<int>();
                // Yields 0..Count-1 in bucket order, e.g. three buckets give [0, 1, 2]; an empty
                // Data gives an empty list.
                for (int i = 0; i < Data.Count; i++)
                {
                    res.Add(i);
                }
                return res;
            }
        }
        /// <summary>
        /// 区间值列表
        /// </summary>
        [JsonIgnore]
        public List<KeyValuePair<string, int>> ValueList
        {
            get
            {
                List<KeyValuePair<string, int>> res = new List<KeyValuePair<string, int>>();
                foreach (var item in Data)
                {
                    // The key is the formatted range label and the value is the bucket's count;
                    // the order follows Data.
                    KeyValuePair<string, int> pair = new KeyValuePair<string, int>(string.Format(RainData.Properties.Resources.String_RESULTS_QUIZ_SCORERANGE, item.from, item.to), item.count);
                    res.Add(pair);
                }
                return res;
            }
        }
        /// <summary>
        /// 绘制67分段图时成绩条的颜色
        /// </summary>
        [JsonIgnore]
        protected List<string> PieColors = new List<string> { "#0670A6", "#34BACF", "#E52C65", "#FF9051", "#FFF35F" };

        /// <summary>
        /// 本课堂uimain中提交测试界面上饼图的颜
        /// </summary>
        [JsonIgnore]
        protected List<string> color = new List<string> { "#9fe0f6", "#3fe3c3", "#9defbf", "#f4d4ad", "#f5f185" };

        /// <summary>
        /// 区间数据列表
        /// </summary>
        [JsonIgnore]
        public List<QuizShowData> QuizShowList
        {
            get
            {
                // One row per bucket in Data order, with the same label as ValueList.
                List<QuizShowData> res = new List<QuizShowData>();
                for (int i = 0; i < Data.Count; i++)
                {
                    var item = Data[i];
                    QuizShowData sd = new QuizShowData();
                    sd.Name = string.Format(RainData.Properties.Resources.String_RESULTS_QUIZ_SCORERANGE, item.from, item.to);
                    sd.Num = item.count;
                    // Index is the bucket's position in Data, matching the entry at the same place
                    // in IndexList.
                    sd.Index = i;
                    res.Add(sd);
                }
                return res;
            }
        }
    }
}
