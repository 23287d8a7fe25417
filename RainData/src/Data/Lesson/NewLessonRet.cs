/*
 * Reply for a new lesson: the base reply fields plus data, whose lessonId and lessonToken JSON
 * names map to ID and Token. The constructor starts code at 0 and data as an empty LessonRet.
 */
namespace Rain.Data.Lesson
{
    public class NewLessonRet : RainRet_V3
    {
        public LessonRet data { get; set; }

        public NewLessonRet() : base() { code = 0; data = new LessonRet(); }
    }
    public class LessonRet
    {
        [Newtonsoft.Json.JsonProperty(PropertyName = "lessonId")]
        public string ID { get; set; }
        [Newtonsoft.Json.JsonProperty(PropertyName = "lessonToken")]
        public string Token { get; set; }

        public LessonRet() { ID = null; Token = null;}
    }
}
