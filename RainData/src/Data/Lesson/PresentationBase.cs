/*
 * Holds a presentation that belongs to a lesson and is serialised to JSON with presentationId,
 * title, width and height. LessonId reads the owning lesson's Id on each access. The
 * upload-tracking members DataCompleted, CoverRemain, ErrCount, FinalUpdated and TempDir are
 * marked JsonIgnore, so they are never written.
 */
using Newtonsoft.Json;
using Rain.Data;
using static Rain.Data.Definations;
namespace Rain.Data.Lesson
{
    public class PresentationBase
    {
        [JsonIgnore]
        private RainLessonBase lesson;

        public PresentationBase(RainLessonBase lesson)
        {
            this.lesson = lesson;
        }

        /// <summary>
        /// NullValueHandling.Ignore leaves presentationId out of the JSON while it is null.
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore, PropertyName = "presentationId")]
        public string PresentationId { get; set; }

        /// <summary>
        /// JsonIgnore takes precedence over the JsonProperty name, so lessonId is not written. A
        /// null lesson makes this getter throw.
        /// </summary>
        [JsonIgnore]
        [JsonProperty(PropertyName = "lessonId")]
        public string LessonId { get => lesson.Id; }
        [JsonProperty(PropertyName = "title")]
        public string Title { get; set; }

        [JsonProperty(PropertyName = "width")]
        public float Width { get; set; } = 0;

        [JsonProperty(PropertyName = "height")]
        public float Height { get; set; } = 0;

        [JsonIgnore]
        [JsonProperty(PropertyName = "dataCompleted")]
        public bool DataCompleted { get; set; }  //所有图片是否已经上传成功
        [JsonIgnore]
        public int CoverRemain { get; set; } = 0;
        [JsonIgnore]
        public int ErrCount { get; set; } = 0;
        [JsonIgnore]
        public bool FinalUpdated { get; set; }  //最后是否有ppt图片没上传就离开了
        [JsonIgnore]
        public string TempDir { get; set; }    
    }
}
