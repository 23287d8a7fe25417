using System.ComponentModel;
using Newtonsoft.Json;

namespace Rain.Data.Lesson
{
    /// <summary>
    /// 动画顺序
    /// </summary>
    public class ShapeEffect
    {
        /// <summary>
        /// 动画顺序
        /// </summary>
        public int Index { get; set; }

        /// <summary>
        /// 是否是段落效果
        /// </summary>
        public bool ParagraphEffect { get; set; }

        /// <summary>
        /// 段落编号
        /// </summary>
        [DefaultValue(null)]
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public int? ParagraphNumber { get; set; }

        /// <summary>
        /// 点击序号
        /// </summary>
        public int EffectClickIndex { get; set; }

        /// <summary>
        /// 动画效果分类
        /// </summary>
        public int EffectCategory { get; set; }

        /// <summary>
        /// 动画效果类型
        /// </summary>
        [DefaultValue(null)]
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string EffectType { get; set; }

        /// <summary>
        /// 文本开始处
        /// </summary>
        [DefaultValue(null)]
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public int? TextRangeStart { get; set; }

        /// <summary>
        /// 文本范围
        /// </summary>
        [DefaultValue(null)]
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public int? TextRangeLength { get; set; }

        /// <summary>
        /// 段落序号
        /// </summary>
        [DefaultValue(null)]
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public int? Paragraph { get; set; }

        /// <summary>
        /// 显示的名称
        /// </summary>
        [DefaultValue(null)]
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string DisplayName { get; set; }

        /// <summary>
        /// 动画的持续时间
        /// </summary>
        [DefaultValue(null)]
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public float? Duration { get; set; }

        /// <summary>
        /// 动画的加速度
        /// </summary>
        [DefaultValue(null)]
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public float? Accelerate { get; set; }

        /// <summary>
        /// 动画的减速度
        /// </summary>
        [DefaultValue(null)]
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public float? BounceEndIntensity { get; set; }

        /// <summary>
        /// 动画的减速度
        /// </summary>
        [DefaultValue(null)]
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public float? Decelerate { get; set; }
        
        /// <summary>
        /// 动画的自动回放
        /// </summary>
        [DefaultValue(null)]
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string AutoReverse { get; set; }

        /// <summary>
        /// 进行动画的方式
        /// </summary>
        [DefaultValue(null)]
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string BounceEnd { get; set; }

        /// <summary>
        /// 触发动画的图形的id
        /// </summary>
        [DefaultValue(null)]
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public int? TriggerShapeId { get; set; }

        /// <summary>
        /// 动画的触发类型,withPrevious/afterPrevious
        /// </summary>
        [DefaultValue(null)]
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string TriggerType { get; set; }

        /// <summary>
        /// 动画出发的延迟时间
        /// </summary>
        [DefaultValue(null)]
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public float? TriggerDelayTime { get; set; }

        /// <summary>
        /// 动画速度
        /// </summary>
        [DefaultValue(null)]
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public float? Speed { get; set; }
        
        /// <summary>
        /// 重复次数
        /// </summary>
        [DefaultValue(null)]
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public int? RepeatCount { get; set; }

        /// <summary>
        /// 重复持续时间
        /// </summary>
        [DefaultValue(null)]
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public float? RepeatDuration { get; set; }

        /// <summary>
        /// 重新开始的方式
        /// </summary>
        [DefaultValue(null)]
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string Restart { get; set; }

        /// <summary>
        /// 全部重复后返回原位
        /// </summary>
        [DefaultValue(null)]
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string RewindAtEnd { get; set; }

        /// <summary>
        /// 平滑开始的方式
        /// </summary>
        [DefaultValue(null)]
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string SmoothStart { get; set; }

        /// <summary>
        /// 平滑结束的方式
        /// </summary>
        [DefaultValue(null)]
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string SmoothEnd { get; set; }

        /// <summary>
        /// 触发动画的段落id
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string TriggerBookmark { get; set; }

        /// <summary>
        /// 动画方向
        /// </summary>
        [DefaultValue(null)]
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string Direction { get; set; }
    }
}
