/*
 * SlideBase holds a slide's serialized data, such as ID, cover, thumbnail, shapes, problem and
 * note, plus local state that is kept out of JSON. Its constructor creates a SlideInfoIgnored
 * whose Owner points back at the slide. SlideInfoIgnored reads each value from the owner, or from
 * the owner's Problem, when that exists. It falls back to its own backing fields when Owner or
 * Problem is null, as it is for an instance built with its parameterless constructor. Most of its
 * setters write through to the owner or problem and also keep the value locally, so the fallback
 * stays current.
 */
using System;
using System.Collections.Generic;
using System.Windows.Media;
using Newtonsoft.Json;
using Rain.PPTalk;
using Rain.Problem;
using System.Windows;
using System.ComponentModel;
using Newtonsoft.Json.Linq;

namespace Rain.Data.Lesson
{
    public abstract class SlideBase
    {
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public int? SlideID { get; set; }

        [JsonIgnore]
        public int? Pre_ID { get; set; }

        [JsonIgnore]
        public string Opration { get; set; }

        [JsonIgnore]
        public string SlideSignature { get; set; }

        [DefaultValue(null), JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string Cover { get; set; }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string Thumbnail { get; set; }

        [JsonIgnore]
        public string CoverLocalPath { get; set; }

        [DefaultValue(null), JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public int? ClickCount { get; set; }

        [DefaultValue(null), JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public int? EffectCount { get; set; }

        [DefaultValue(false), JsonIgnore]
        public bool Parsed { get; set; }

        /// <summary>
        /// This is false until Parsed is set. After that, it is false if any shape has a local file
        /// but no URL yet. An empty Shapes list gives true.
        /// </summary>
        [JsonIgnore]
        public bool ShapesExported
        {
            get
            {
                if (Parsed == false)
                {
                    return false;
                }

                foreach (var shape in Shapes)
                {
                    if (!String.IsNullOrEmpty(shape.LocalPath) && String.IsNullOrEmpty(shape.URL))
                    {
                        return false;
                    }
                }

                return true;
            }
        }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public RainProblem Problem;

        /// <summary>
        /// Created lazily on first read and never replaced, so callers always get a list and add
        /// shapes to that same instance.
        /// </summary>
        private IList<ShapeBase> _Shapes;
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public IList<ShapeBase> Shapes
        {
            get
            {
                if (_Shapes == null)
                {
                    _Shapes = new List<ShapeBase>();
                }
                return _Shapes;
            }
        }

        [DefaultValue(null), JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string Note { get; set; }

        /// <summary>
        /// Backing field that subclasses may use when they override ThumbnailLocalPath.
        /// SlideInfoIgnored reads and writes the thumbnail path through this virtual property.
        /// </summary>
        protected string _thumbnail;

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

        [JsonIgnore]
        public int SlideIndex;

        [JsonIgnore]
        public virtual string IndexStr
        {
            get
            {
                return SlideIndex.ToString();
            }
        }

        /// <summary>
        /// Backing field for Doubt_Count. The constructor sets it to 0 through the virtual setter.
        /// </summary>
        protected int _doubtCount;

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

        [JsonIgnore]
        public SlideInfoIgnored SlideInfo_Ignored;

        /// <summary>
        /// ThumbnailImg has no setter, so only subclasses can supply the image through this field
        /// or an override.
        /// </summary>
        protected ImageSource _thumbnailImg;
        [JsonIgnore]
        public virtual ImageSource ThumbnailImg
        {
            get
            {
                return _thumbnailImg;
            }
        }

        /// <summary>
        /// SlideInfo_Ignored is built last with Owner set to this, so its delegating getters return
        /// this slide's index and paths from the start.
        /// </summary>
        public SlideBase(int index)
        {
            SlideIndex = index;
            Doubt_Count = 0;
            SlideInfo_Ignored = new SlideInfoIgnored() { Owner = this };
        }
    }

    /// <summary>
    /// SlideInfoIgnored is a companion object whose JSON names ThumbLP and CoverLP differ from the
    /// owner's. Owner itself is kept out of JSON.
    /// </summary>
    public class SlideInfoIgnored
    {
        private int? _problemID;
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public int? ProblemID
        {
            get
            {
                // This parses the problem's ProblemID string, for example "12" gives 12. A value
                // that is not numeric gives null, and the stored _problemID is then ignored while
                // a Problem is attached.
                int problemID;
                if (Owner != null && Owner.Problem != null)
                {
                    return int.TryParse(Owner.Problem.ProblemID, out problemID) ? problemID : (int?)null;
                }

                return _problemID;
            }
            // Unlike IsSend and the time properties, this setter only stores the value locally. A
            // value set while a Problem is attached is hidden until the Problem is removed.
            // HasCountableAnswers behaves the same way.
            set
            {
                _problemID = value;
            }
        }

        private bool? _hasCountableAnswers;
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public bool? HasCountableAnswers
        {
            get
            {
                if (Owner != null && Owner.Problem != null)
                {
                    return Owner.Problem.HasCountableAnswers;
                }

                return _hasCountableAnswers;
            }
            set
            {
                _hasCountableAnswers = value;
            }
        }

        private bool _isSend;
        public bool IsSend
        {
            get
            {
                if (Owner != null && Owner.Problem != null)
                {
                    return Owner.Problem.IsSend;
                }

                return _isSend;
            }
            set
            {
                // Writes to the problem and to the local field, so the value survives if the
                // Problem is later detached.
                if (Owner != null && Owner.Problem != null)
                {
                    Owner.Problem.IsSend = value;
                }

                _isSend = value;
            }
        }

        private DateTime? _endTime;
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public DateTime? EndTime
        {
            get
            {
                if (Owner != null && Owner.Problem != null)
                {
                    return Owner.Problem.EndTime;
                }

                return _endTime;
            }

            set
            {
                if (Owner != null && Owner.Problem != null)
                {
                    Owner.Problem.EndTime = value;
                }

                _endTime = value;
            }
        }

        private DateTime? _startTime;
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public DateTime? StartTime
        {
            get
            {
                if (Owner != null && Owner.Problem != null)
                {
                    return Owner.Problem.StartTime;
                }

                return _startTime;
            }

            set
            {
                if (Owner != null && Owner.Problem != null)
                {
                    Owner.Problem.StartTime = value;
                }

                _startTime = value;
            }
        }

        private RemarkLocal _remarkRich;
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public RemarkLocal RemarkRich 
        {
            get
            {
                // While the problem has a RemarkRich, every read creates _remarkRich if needed and
                // refreshes it from the problem. Otherwise the stored value is returned, which may
                // be null.
                if (Owner != null && Owner.Problem != null && Owner.Problem.RemarkRich != null)
                {
                    if (_remarkRich == null)
                    {
                        _remarkRich = new RemarkLocal();
                    }

                    _remarkRich.SetRemarkLocal(Owner.Problem.RemarkRich);
                }

                return _remarkRich;
            }

            set
            {
                _remarkRich = value;
            }
        }

        private string _thumbnailLocalPath;
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore, PropertyName = "ThumbLP")]
        public string ThumbnailLocalPath
        {
            get
            {
                // This goes through the owner's virtual ThumbnailLocalPath, so a subclass override
                // decides the result while an owner is set.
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

        private string _coverLocalPath;
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore, PropertyName = "CoverLP")]
        public string CoverLocalPath
        {
            get
            {
                if (Owner != null)
                {
                    return Owner.CoverLocalPath;
                }

                return _coverLocalPath;
            }
            set
            {
                if (Owner != null)
                {
                    Owner.CoverLocalPath = value;
                }

                _coverLocalPath = value;
            }
        }

        private int? _slideIndex;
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
            set
            {
                // The owner's index is a plain int, so a null value becomes -1 there. Reading back
                // with an owner then gives -1, not null, even though _slideIndex holds null.
                if (Owner != null)
                {
                    if (value != null)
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

        [JsonIgnore]
        public SlideBase Owner { get; set; }

        /// <summary>
        /// Owner starts as null, so every property uses its backing field until SlideBase's
        /// constructor, or a caller, assigns an owner.
        /// </summary>
        public SlideInfoIgnored()
        {
            Owner = null;
        }
    }
}
