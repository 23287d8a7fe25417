using System;
using System.ComponentModel;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Rain.Data.Lesson
{
    /// <summary>
    /// 效果。
    /// </summary>
    public class ShapeEffect
    {

        /// <summary>
        /// 索引号。
        /// </summary>
        public int Index { get; set; }

        /// <summary>
        /// 是不是段落效果。
        /// </summary>
        public bool ParagraphEffect { get; set; }

        /// <summary>
        /// 段落号。空者为不存在。
        /// </summary>
        [DefaultValue(null)]
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public int? ParagraphNumber { get; set; }

        /// <summary>
        /// 点击索引号。
        /// </summary>
        public int EffectClickIndex
        { get; set; }

        /// <summary>
        /// 效果类别。
        /// </summary>
        public int EffectCategory { get; set; }

        /// <summary>
        /// 效果类型。
        /// </summary>
        [DefaultValue(null)]
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string EffectType { get; set; }

        /// <summary>
        /// 文本范围起点。
        /// </summary>
        [DefaultValue(null)]
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public int? TextRangeStart { get; set; }

        /// <summary>
        /// 文本范围长度。
        /// </summary>
        [DefaultValue(null)]
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public int? TextRangeLength { get; set; }

        /// <summary>
        /// 所处段落。
        /// </summary>
        [DefaultValue(null)]
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public int? Paragraph { get; set; }

        /// <summary>
        /// 显示名称。
        /// </summary>
        [DefaultValue(null)]
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string DisplayName { get; set; }

        /// <summary>
        /// 持续时间。
        /// </summary>
        [DefaultValue(null)]
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public float? Duration { get; set; }

        /// <summary>
        /// 加速。
        /// </summary>
        [DefaultValue(null)]
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public float? Accelerate { get; set; }

        /// <summary>
        /// 弹回终点强度。
        /// </summary>
        [DefaultValue(null)]
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public float? BounceEndIntensity { get; set; }

        /// <summary>
        /// 减速量。
        /// </summary>
        [DefaultValue(null)]
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public float? Decelerate { get; set; }

        /// <summary>
        /// 自动倒放。
        /// </summary>
        [DefaultValue(null)]
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string AutoReverse { get; set; }

        /// <summary>
        /// 弹回终点。
        /// </summary>
        [DefaultValue(null)]
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string BounceEnd { get; set; }

        /// <summary>
        /// 触发器图形 ID。
        /// </summary>
        [DefaultValue(null)]
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public int? TriggerShapeId { get; set; }

        /// <summary>
        /// 触发器类型。
        /// </summary>
        [DefaultValue(null)]
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string TriggerType { get; set; }

        /// <summary>
        /// 触发器延时时间。
        /// </summary>
        [DefaultValue(null)]
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public float? TriggerDelayTime { get; set; }

        /// <summary>
        /// 速度。
        /// </summary>
        [DefaultValue(null)]
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public float? Speed { get; set; }

        /// <summary>
        /// 重复计数。
        /// </summary>
        [DefaultValue(null)]
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public int? RepeatCount { get; set; }

        /// <summary>
        /// 重复持续时间。
        /// </summary>
        [DefaultValue(null)]
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public float? RepeatDuration { get; set; }

        /// <summary>
        /// 重启动。
        /// </summary>
        [DefaultValue(null)]
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string Restart { get; set; }

        /// <summary>
        /// 倒回。
        /// </summary>
        [DefaultValue(null)]
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string RewindAtEnd { get; set; }

        /// <summary>
        /// 光滑开始。
        /// </summary>
        [DefaultValue(null)]
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string SmoothStart { get; set; }

        /// <summary>
        /// 光滑结束。
        /// </summary>
        [DefaultValue(null)]
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string SmoothEnd { get; set; }

        /// <summary>
        /// 触发器书签。
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string TriggerBookmark { get; set; }
        
        /// <summary>
        /// 方向。
        /// </summary>
        [DefaultValue(null)]
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string Direction { get; set; }
    }
}
