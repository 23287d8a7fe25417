using System.Collections.Generic;
using RainClassroom.Lesson;

namespace RainClassroom
{
    /// <summary>
    /// The presentation part of an add-in message (showpresasync, presentationcreated,
    /// presentationupdated, lessonresumed), filled from the raw message. The lesson it is made for
    /// is not kept: nothing reads it.
    /// </summary>
    public class ActivePresRet
    {
        public string fullname { get; set; }

        public Presentation presentation { get; set; }

        public List<Rain.Data.Lesson.SlideInfoIgnored> slideinfos { get; set; }

        public ActivePresRet(RainLesson lesson)
        {
        }
    }
}
