/*
 * Holds per-slide values stored beside the slide data for serialization and mirrors them onto the
 * owning slide once one is attached. With Owner null each property reads and writes only its own
 * backing field. With an Owner, getters read from the owner or its Problem, and most setters write
 * through to them as well as to the field. Properties marked to ignore nulls are left out of the
 * JSON when unset.
 */
using RainData.Properties;
using Newtonsoft.Json;
using Rain.PPTalk;
using Rain.Data.Lesson;
using RainUtils;
using System;
using System.IO.Compression;

namespace Rain.Lesson
{
    // 存储slidexml中不大可能存储或者用到对应键值对的数据模型
    public class SlideInfoIgnored
    {
        private string _problemID;
        private bool? _hasCountableAnswers;
        private bool _isSend;
        private DateTime? _endTime;
        private DateTime? _startTime;
        private RemarkLocal _remarkRich;
        private string _thumbnailLocalPath;
        private string _coverLocalPath;
        private int?  _slideIndex;// 字段 为了向前兼容 所用的字段
        /// <summary>
        /// 是否是题目id
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string ProblemID
        {
            // The owner's Problem takes precedence, and the setter only updates the local field,
            // so a value set while a Problem exists stays hidden until the Problem or Owner is
            // gone.
            get
            {
                if (Owner != null && Owner.Problem != null) return Owner.Problem.ProblemID;
                return _problemID;
            }
            set
            {
                _problemID = value;
            }
        }

        /// <summary>
        /// 是否是客观题
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public bool? HasCountableAnswers
        {
            get
            {
                // Same precedence as ProblemID: the setter never reaches the Problem.
                if (Owner != null && Owner.Problem != null) return Owner.Problem.HasCountableAnswers;
                return _hasCountableAnswers;
            }
            set
            {
                _hasCountableAnswers = value;
            }
        }
        public bool IsSend
        {
            get
            {
                if (Owner != null && Owner.Problem != null) return Owner.Problem.IsSend;
                return _isSend;
            }
            set
            {
                // The field is kept in step with the Problem, so reads after Owner is cleared
                // still return the last value written.
                if (Owner != null && Owner.Problem != null) Owner.Problem.IsSend = value;
                _isSend = value;
            }
        }
        /// <summary>
        /// 答题结束时间
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public DateTime? EndTime
        {
            get
            {
                if (Owner != null && Owner.Problem != null) return Owner.Problem.EndTime;
                return _endTime;
            }
            set
            {
                // As with IsSend, both the Problem and the local field are updated, and StartTime
                // below follows the same pattern.
                if (Owner != null && Owner.Problem != null) Owner.Problem.EndTime = value;
                _endTime = value;
            }
        }
        /// <summary>
        /// 答题开始时间
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public DateTime? StartTime
        {
            get
            {
                if (Owner != null && Owner.Problem != null) return Owner.Problem.StartTime;
                return _startTime;
            }
            set
            {
                if (Owner != null && Owner.Problem != null) Owner.Problem.StartTime = value;
                _startTime = value;
            }
        }
        /// <summary>
        /// thumbnail
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore,PropertyName = "ThumbLP")]
        public string ThumbnailLocalPath
        {
            get
            {
                // ThumbnailLocalPath and CoverLocalPath both map to the owner's CoverLocalPath, so
                // with an Owner set, writing either one changes what both return; only their local
                // fields stay separate.
                if (Owner != null) return Owner.CoverLocalPath;
                return _thumbnailLocalPath;
            }
            set
            {
                if (Owner != null) Owner.CoverLocalPath = value;
                _thumbnailLocalPath = value;
            }
        }
        /// <summary>
        /// 封面 缩略图
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore, PropertyName = "CoverLP")]
        public string CoverLocalPath
        {
            get
            {
                if (Owner != null) return Owner.CoverLocalPath;
                return _coverLocalPath;
            }
            set
            {
                if (Owner != null) Owner.CoverLocalPath = value;

                _coverLocalPath = value;
            }
        }
        /// <summary>
        /// 为了 向前和向后 兼容 课件的格式 slideIndex 字段用这个字段
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public int?  SlideIndex
        {
            get
            {
                // The owner stores a plain int, so a null written here becomes -1 on the owner,
                // and reading back through the Owner then gives -1, not null.
                if (Owner != null) return Owner.SlideIndex;
                return _slideIndex;
            }
            set
            {
                if (Owner != null)
                {
                    if (value != null)
                    {
                        Owner.SlideIndex = (int)value;
                    }
                    else
                    {
                        Owner.SlideIndex = -1;
                    }
                }
                _slideIndex = value;
            }
        }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public RemarkLocal RemarkRich
        {
            get
            {
                // When the Problem has a rich remark, the local copy is created on first use and
                // refreshed from it on every read; otherwise the last stored value is returned,
                // which may be null.
                if (Owner != null
                    && Owner.Problem != null
                    && Owner.Problem.RemarkRich != null)
                {
                    if (_remarkRich == null) _remarkRich = new RemarkLocal();
                    _remarkRich.SetRemarkLocal(Owner.Problem.RemarkRich);
                }
                return _remarkRich;
            }
            set
            {
                _remarkRich = value;
            }
        }

        /// <summary>
        /// Kept out of JSON; every mirrored property above depends on whether it is set.
        /// </summary>
        [JsonIgnore]
        public SlideBase Owner { set; get; }

        public SlideInfoIgnored()
        {
            // Starts detached, so a freshly deserialized object uses only its own fields until an
            // owner is attached.
            Owner = null;
        }
    }
}
