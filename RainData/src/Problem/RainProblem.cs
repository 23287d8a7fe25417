/*
 * Defines the abstract base that problem types derive from: the type name constants, the fields
 * mapped to JSON, score handling, and the slide, tip and remark operations each derived type must
 * supply. The base itself only keeps state: a score rounded by its setter with a remembered
 * default, remark text and rich remark, send and timing flags, and whether the correct answer is
 * shown. Derived types provide the type strings, body text, problem slide and presentation
 * objects, and the shape work behind building, tips and remarks.
 */
using Newtonsoft.Json;
using Rain.PPTalk;
using Rain.Data.Lesson;
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace Rain.Problem
{
    public abstract class RainProblem
    {
        /// <summary>
        /// Backing field for Score; the constructor writes it directly, so the initial value skips
        /// the setter's rounding.
        /// </summary>
        protected float _score;

        protected RemarkRichBoardBase _remarkRich;
        protected string _remark;
        protected bool _hasRemark;
        public const string PROBLEMTYPE_MULTIPLE_CHOICE_SA = "MultipleChoice";                 //单选
        public const string PROBLEMTYPE_MULTIPLE_CHOICE_MA = "MultipleChoiceMA";                 //多选
        public const string PROBLEMTYPE_POLLING = "Polling";                //投票
        public const string PROBLEMTYPE_POLLING_ANONYMOUS = "AnonymousPolling";      //匿名投票
        public const string PROBLEMTYPE_SUBJECTIVE_QUESTION = "ShortAnswer";      //简答题
        public const string PROBLEMTYPE_Fill_BLANK = "FillBlank";      // 填空题

        #region JSON property

        [JsonIgnore]
        public abstract Nullable<bool> HasCountableAnswers { get; }

        [JsonIgnore]
        public abstract bool ShowSubmit { get; }

        [JsonProperty(PropertyName = "problemType")]
        public abstract int ProblemType { get; }

        [JsonProperty(PropertyName = "problemId", NullValueHandling = NullValueHandling.Ignore)]
        public string ProblemID { get; set; }

        [JsonIgnore]
        public abstract string Type { get; }

        [JsonIgnore]
        public abstract string TypeText { get; }

        /// <summary>
        /// Left out of the JSON when null, so a problem without a submit element writes no submit
        /// key.
        /// </summary>
        [JsonProperty(PropertyName = "submit", NullValueHandling = NullValueHandling.Ignore)]
        public SubmitBase Submit { get; set; }

        [JsonIgnore]
        public bool IsSend { set; get; }

        [JsonIgnore]
        public Nullable<DateTime> EndTime { set; get; }
        [JsonIgnore]
        public Nullable<DateTime> StartTime { set; get; }

        [JsonIgnore]
        public bool IsRainCourseware { set; get; }

        /// <summary>
        /// Unless overridden, returns the same string as Type.
        /// </summary>
        [JsonIgnore]
        public virtual string TypeTag
        {
            get
            {
                return Type;
            }
        }

        [JsonIgnore]
        [DefaultValue(0)]
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
        public int LibraryID { get; private set; }

        /// <summary>
        /// Include handling writes body even when it holds an empty string, the declared default.
        /// </summary>
        [DefaultValue("")]
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Include, PropertyName = "body")]
        public abstract string Body { get; }

        /// <summary>
        /// Score in hundredths truncated by the int cast, e.g. Score 1.5 gives 150; virtual so a
        /// derived type can replace it together with Score.
        /// </summary>
        public virtual int score
        {
            get
            {
                return (int)(Score * 100);
            }
        }

        public virtual float Score
        {
            get
            {
                return _score;
            }
            set
            {
                // Every assignment after construction goes through
                // Data.Utils.RoundWithDecimalPlaces with one decimal place.
                _score = (float)Data.Utils.RoundWithDecimalPlaces(value, 1);
            }
        }

        [JsonIgnore]
        public virtual string TipShapeText
        {
            get
            {
                // Formats Score into the localized tip text, then removes ".0" so a whole score
                // written as 3.0 reads 3.
                return String.Format(RainData.Properties.Resources.String_RAINPROBLEM_TIPSHAPE_GENERAL_TEXTFORMAT, Score).Replace(".0", "");
            }
        }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore, PropertyName="remarkRich")]
        public virtual RemarkRichBoardBase RemarkRich
        {
            get
            {
                return _remarkRich;
            }
            set
            {
                _remarkRich = value;
            }
        }

        [JsonIgnore]
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore, PropertyName = "remark")]
        public virtual string Remark
        {
            get
            {
                return _remark;
            }
            set
            {
                _remark = value;
            }
        }

        /// <summary>
        /// Serialized as a plain flag, independent of whether Remark or RemarkRich hold anything;
        /// the setter does not check them.
        /// </summary>
        [JsonProperty(PropertyName = "hasRemark")]
        public virtual bool HasRemark
        {
            get
            {
                return _hasRemark;
            }
            set
            {
                _hasRemark = value;
            }
        }

        [JsonIgnore]
        public virtual string Answer
        {
            // Empty unless a derived type overrides it.
            get { return string.Empty; }
        }

        public virtual List<string> answer
        {
            // Returns a new empty list on each read, so adding to the result changes nothing
            // stored.
            get { return new List<string>(); }
        }

        #endregion
        /// <summary>
        /// The score that ResetScore restores; the constructor sets it to the same value as the
        /// initial score.
        /// </summary>
        [JsonIgnore]
        public float DefaultScore = 1.0f;

        #region Shape相关
        [JsonIgnore]
        public virtual string DefaultBodyText
        {
            get
            {
                return RainData.Properties.Resources.String_RAINPROBLEM_BODY_GENERAL_TEXT;
            }
        }
        [JsonIgnore]
        public virtual string DefaultRemarkText
        {
            get
            {
                return RainData.Properties.Resources.String_RAINPROBLEM_BODY_REMARK_TEXT;
            }
        }
        [JsonIgnore]
        public virtual string SubmitText
        {
            get
            {
                return RainData.Properties.Resources.String_RAINPROBLEM_SUBMIT_GENERAL_TEXT;
            }
        }

        /// <summary>
        /// The list is passed by ref, so an implementation may replace the caller's list as well as
        /// add warnings to it.
        /// </summary>
        public abstract void BuildProblem(bool strict, ref List<string> warningMsg);

        public abstract void InitRainProblemData();

        public abstract void NewProblemSlide();

        public abstract void SetTypeMarker();

        [JsonIgnore]
        public abstract Object ProblemSlide
        { get; }

        [JsonIgnore]
        public abstract Object Pres
        { get; }

        [JsonIgnore]
        public object LessonSlide { set; get; }

        public abstract void AddTipShape(string tip);

        public abstract void SetTip(string tip);

        public abstract void ResetTipShape();

        public abstract void DeleteTipShape();

        public abstract void SetRemarkRich();

        public abstract bool ContainRemarkShape(string shapeId);

        public abstract ShapeBase GetRemarkShape(string shapeId);

        public abstract void AddRemark();

        public abstract void ScrolltoRemark();

        public abstract void ScrollBack();

        public abstract void HideRemarks();

        /// <summary>
        /// True from construction; ShowCorrectAnswer and HideCorrectAnswer only flip it, and
        /// derived overrides can read it to decide what to display.
        /// </summary>
        [JsonIgnore]
        protected bool CorrectAnswerShown = true;

        #endregion
        /// <summary>
        /// Stores score_ unrounded and keeps it as DefaultScore; with the defaults a problem starts
        /// at 1.0 with LibraryID 0, and nothing else in this class assigns LibraryID.
        /// </summary>
        public RainProblem(float score_ = 1.0f, int libraryID = 0)
        {
            LibraryID = libraryID;
            _score = score_;
            DefaultScore = score_;
        }

        public virtual void ShowCorrectAnswer()
        {
            CorrectAnswerShown = true;
        }

        public virtual void HideCorrectAnswer()
        {
            CorrectAnswerShown = false;
        }

        /// <summary>
        /// Assigns through the Score setter, so unlike the constructor the restored value is
        /// rounded.
        /// </summary>
        public void ResetScore()
        {
            Score = DefaultScore;
        }

        /// <summary>
        /// Exact, case-sensitive comparison with the localized default body text; any edit, even
        /// trailing whitespace, makes it false.
        /// </summary>
        public bool IsDefaultBodyText(string text)
        {
            return text == DefaultBodyText;
        }

        /// <summary>
        /// The same exact comparison, against the localized default remark text.
        /// </summary>
        public bool IsDefaultRemarkText(string text)
        {
            return text == DefaultRemarkText;
        }
    }
}
