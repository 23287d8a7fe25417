using System.Collections.Generic;
using Rain.Data;
using System.ComponentModel;
using Newtonsoft.Json;
using Rain.Problem;
using Rain.PPTalk;
using System.Windows.Interop;
using System.Windows;
using System.Windows.Media;
using RainCoder;

namespace Rain.Data.Lesson
{
    /// <summary>
    /// 幻灯片基类。
    /// </summary>
    public abstract class SlideBase
    {
        #region 属性。

        /// <summary>
        /// 幻灯片编号。
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public int? SlideID { get; set; }

        /// <summary>
        /// 父幻灯片编号。目前仅用工具PPT上课的时候赋值，上传课件时忽略不传。
        /// </summary>
        [JsonIgnore]
        public int? Pre_ID { get; set; }

        /// <summary>
        /// 幻灯片操作。
        /// </summary>
        [JsonIgnore]
        public string Opration { get; set; }

        /// <summary>
        /// 幻灯片签名。
        /// </summary>
        [JsonIgnore]
        public string SlideSignature { get; set; }

        /// <summary>
        /// 封面。
        /// </summary>
        [DefaultValue(null)]
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string Cover { get; set; }

        /// <summary>
        /// 缩略图。
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string Thumbnail { get; set; }

        /// <summary>
        /// 封面本地路径。
        /// </summary>
        [JsonIgnore]
        public string CoverLocalPath { get; set; }

        /// <summary>
        /// 点击数。
        /// </summary>
        [DefaultValue(null)]
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public int? ClickCount { get; set; }

        /// <summary>
        /// 效果数。
        /// </summary>
        [DefaultValue(null)]
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public int? EffectCount { get; set; }

        /// <summary>
        /// 题目。
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public RainProblem Problem;

        /// <summary>
        /// 是否分析过。
        /// </summary>
        [DefaultValue(false)]
        [JsonIgnore]
        public bool Parsed { get; set; }

        /// <summary>
        /// 图形导出了吗。
        /// </summary>
        [JsonIgnore]
        public bool ShapesExported
        {
            // This is false until the slide is parsed. After that it is false while any shape has
            // a local file but no URL yet. Shapes with neither, and an empty Shapes list, count as
            // exported.
            get
            {
                if (!Parsed)
                {
                    return false;
                }
                // Reading Shapes creates the list on demand, so this loop never sees null.
                foreach (ShapeBase shape in this.Shapes)
                {
                    if (!string.IsNullOrEmpty(shape.LocalPath) && string.IsNullOrEmpty(shape.URL))
                    {
                        return false;
                    }
                }
                return true;
            }
        }

        /// <summary>
        /// 图形集合。
        /// </summary>
        private IList<ShapeBase> _Shapes;
        /// <summary>
        /// 图形集合。
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public IList<ShapeBase> Shapes
        {
            // The list is get-only and created on first read, so it is never null. Callers add to
            // this list rather than replace it. Json.NET fills the existing list when
            // deserializing.
            get
            {
                if (this._Shapes == null)
                {
                    this._Shapes = new List<ShapeBase>();
                }
                return this._Shapes;
            }
        }

        /// <summary>
        /// 备注。
        /// </summary>
        [DefaultValue(null)]
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string Note { get; set; }
        
        /// <summary>
        /// 缩略图本地路径（暂时仅提供给A/V管理器界面使用）。
        /// </summary>
        [JsonIgnore]
        public virtual string ThumbnailLocalPath
        {
            get
            {
                return _thumbnail;
            }
            set
            {
                _thumbnail = value;
            }
        }
        /// <summary>
        /// 缩略图（暂时仅提供给A/V管理器界面使用）。
        /// </summary>
        protected string _thumbnail;
        
        /// <summary>
        /// 幻灯片索引（字符形式，暂时仅提供给A/V管理器界面使用）。
        /// </summary>
        [JsonIgnore]
        public virtual string IndexStr
        {
            get
            {
                // SlideIndex is zero-based and shown unchanged, so the first slide reads "0".
                return this.SlideIndex.ToString();
            }
        }

        /// <summary>
        /// 疑问量。
        /// </summary>
        [JsonIgnore]
        public virtual int Doubt_Count
        {
            get
            {
                return _doubtCount;
            }
            set
            {
                _doubtCount = value;
            }
        }
        /// <summary>
        /// 疑问量。
        /// </summary>
        protected int _doubtCount;

        /// <summary>
        /// 缩略图的 ImageSource （暂时仅提供给A/V管理器界面使用）。
        /// </summary>
        [JsonIgnore]
        public virtual System.Windows.Media.ImageSource ThumbnailImg
        {
            get
            {
                return _thumbnailImg;
            }
        }
        /// <summary>
        /// 缩略图的 ImageSource （暂时仅提供给A/V管理器界面使用）。
        /// </summary>
        protected System.Windows.Media.ImageSource _thumbnailImg;

        /// <summary>
        /// 幻灯片合并过程中忽略的属性。
        /// （有些属性 rain编辑后转为json对象，跟乘影助手获取的类型不统一，无法直接合并。）
        /// </summary>
        [JsonIgnore]
        public SlideInfoIgnored SlideInfo_Ignored;

        /// <summary>
        /// 幻灯片索引（从0开始）。
        /// </summary>
        [JsonIgnore]
        public int SlideIndex;

        #endregion

        #region 方法。

        /// <summary>
        /// 构造函数。
        /// </summary>
        public SlideBase(int index)
        {
            // SlideIndex is set before SlideInfo_Ignored is built. This way the helper's
            // SlideIndex reads the real index from the moment it exists.
            SlideIndex = index;
            // Doubt_Count is virtual, so a subclass override runs here before that subclass's
            // constructor body.
            Doubt_Count = 0;
            // Owner is this slide, so the helper's properties read and write through to this slide
            // and its Problem rather than its own fields.
            SlideInfo_Ignored = new SlideInfoIgnored() { Owner = this };
        }
        
        #endregion
    }
}
