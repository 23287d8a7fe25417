using System;
using Rain.PPTalk;
using Newtonsoft.Json;

namespace Rain.Data.Lesson
{
    /// <summary>
    /// This carries slide values left out of SlideBase's own JSON. With an Owner, properties read
    /// through to the owner slide and its Problem. Without one, they use the local fields, as after
    /// deserialization.
    /// </summary>
    public class SlideInfoIgnored
    {
        public SlideInfoIgnored()
        {
            Owner = null;
        }

        /// <summary>
        /// 拥有者。
        /// </summary>
        [JsonIgnore]
        public SlideBase Owner
        {
            get;
            set;
        }

        #region 忽略的 SlideBase 属性。

        /// <summary>
        /// 题目结果（SlideInfo的子类SlideProblem中专用字段）
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public int? ProblemID
        {
            // The Problem's value wins whenever Owner and Problem exist. The setter only writes
            // the local field, so an assigned value is seen only while there is no Problem.
            get
            {
                if (this.Owner != null && this.Owner.Problem != null)
                {
                    return this.Owner.Problem.ProblemID;
                }
                else
                {
                    return _problemID;
                }
            }
            set
            {
                _problemID = value;
            }
        }
        /// <summary>
        /// 题目结果（SlideInfo的子类SlideProblem中专用字段）
        /// </summary>
        private int? _problemID;
        
        /// <summary>
        /// 题目结果（SlideInfo的子类SlideProblem中专用字段）
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public bool? HasCountableAnswers
        {
            get
            {
                if (this.Owner != null && this.Owner.Problem != null)
                {
                    return this.Owner.Problem.HasCountableAnswers;
                }
                else
                {
                    return _hasCountableAnswers;
                }
            }
            set
            {
                _hasCountableAnswers = value;
            }
        }
        /// <summary>
        /// 题目结果（SlideInfo的子类SlideProblem中专用字段）
        /// </summary>
        private bool? _hasCountableAnswers;
        
        /// <summary>
        /// 是否已经答题
        /// （用于显示答案）
        /// </summary>
        public bool IsSend
        {
            get
            {
                if (this.Owner != null && this.Owner.Problem != null)
                {
                    return this.Owner.Problem.IsSend;
                }
                else
                {
                    return _isSend;
                }
            }
            // This writes both the Problem and the local field, so the value is kept even if the
            // Problem is later absent.
            set
            {
                if (this.Owner != null && this.Owner.Problem != null)
                {
                    this.Owner.Problem.IsSend = value;
                }
                _isSend = value;
            }
        }
        /// <summary>
        /// 题目结果（SlideInfo的子类SlideProblem中专用字段）
        /// </summary>
        private bool _isSend;
        
        /// <summary>
        /// 题目结果（SlideInfo的子类SlideProblem中专用字段）
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public DateTime? EndTime
        {
            get
            {
                if (this.Owner != null && this.Owner.Problem != null)
                {
                    return this.Owner.Problem.EndTime;
                }
                else
                {
                    return _endTime;
                }
            }
            // Like IsSend, this writes both places. The getter still prefers the Problem's value.
            set
            {
                if (this.Owner != null && this.Owner.Problem != null)
                {
                    this.Owner.Problem.EndTime = value;
                }
                _endTime = value;
            }
        }
        /// <summary>
        /// 题目结果（SlideInfo的子类SlideProblem中专用字段）
        /// </summary>
        private DateTime? _endTime;
        
        /// <summary>
        /// 题目结果（SlideInfo的子类SlideProblem中专用字段）
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public DateTime? StartTime
        {
            get
            {
                if (this.Owner != null && this.Owner.Problem != null)
                {
                    return this.Owner.Problem.StartTime;
                }
                else
                {
                    return _startTime;
                }
            }
            set
            {
                if (this.Owner != null && this.Owner.Problem != null)
                {
                    this.Owner.Problem.StartTime = value;
                }
                _startTime = value;
            }
        }
        /// <summary>
        /// 题目结果（SlideInfo的子类SlideProblem中专用字段）
        /// </summary>
        private DateTime? _startTime;

        /// <summary>
        /// 备注。
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public RemarkLocal RemarkRich
        {
            // With a Problem remark, each read refreshes the cached RemarkLocal from it, replacing
            // anything assigned through the setter. Without one, the last assigned value is
            // returned, possibly null.
            get
            {
                // 仅当存在Problem才获取实际数据

                if (this.Owner != null && this.Owner.Problem != null && this.Owner.Problem.RemarkRich != null)
                {
                    if (_remarkRich == null)
                    {
                        _remarkRich = new RemarkLocal();
                    }
                    _remarkRich.SetRemarkLocal(this.Owner.Problem.RemarkRich);
                }
                return _remarkRich;
            }
            set
            {
                _remarkRich = value;
            }
        }
        /// <summary>
        /// 备注。（SlideInfo的子类SlideProblem中专用字段）
        /// </summary>
        private RemarkLocal _remarkRich;

        /// <summary>
        /// 缩略图本地路径。
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore, PropertyName = "ThumbLP")]
        public string ThumbnailLocalPath
        {
            // The JSON key is fixed as "ThumbLP", so renaming this property does not change saved
            // data.
            get
            {
                if (Owner != null)
                {
                    return Owner.ThumbnailLocalPath;
                }
                return _thumbnailLocalPath;
            }
            set
            {
                if (Owner != null)
                {
                    Owner.ThumbnailLocalPath = value;
                }
                _thumbnailLocalPath = value;
            }
        }
        /// <summary>
        /// 缩略图本地路径。
        /// </summary>
        private string _thumbnailLocalPath = null;

        /// <summary>
        /// 题目所在幻灯片索引（即从前往后第几幻灯片）。
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public int? SlideIndex
        {
            get
            {
                if (Owner != null)
                {
                    return Owner.SlideIndex;
                }
                return _slideIndex;
            }
            // The owner's SlideIndex is a non-nullable int, so null becomes -1 there. With an
            // Owner the getter then returns -1 rather than null, while the local field keeps null.
            set
            {
                if (Owner != null)
                {
                    if (value.HasValue)
                    {
                        Owner.SlideIndex = value.Value;
                    }
                    else
                    {
                        Owner.SlideIndex = -1;
                    }
                }
                _slideIndex = value;
            }
        }
        /// <summary>
        /// 题目所在幻灯片索引（即从前往后第几幻灯片）。
        /// </summary>
        private int? _slideIndex = null;

        #endregion
    }
}
