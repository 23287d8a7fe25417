using System.Collections.Generic;
using Newtonsoft.Json;
using RainClassroom.Lesson;

namespace RainClassroom
{
    /// <summary>
    /// The presentation part of an add-in message (showpresasync, presentationcreated,
    /// presentationupdated, lessonresumed), filled from the raw message for the given lesson.
    /// </summary>
    public class ActivePresRet
    {
        [JsonIgnore]
        public RainLesson Lesson { get; private set; }

        public string fullname { get; set; }

        public Presentation presentation { get; set; }

        public List<Rain.Data.Lesson.SlideInfoIgnored> slideinfos { get; set; }

        public ActivePresRet(RainLesson lesson)
        {
            Lesson = lesson;
        }
    }
}
