/*
 * Plain data holder for a classroom with its course and bar code. Id and CourseId start at -1
 * until they are assigned.
 */
using Newtonsoft.Json;

namespace Rain.Lesson
{
    public class ClassroomRet
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public int CourseId { get; set; }
        public string CourseName { get; set; }
        public string BarCode { get; set; }
        public ClassroomRet()
        {
            Id = -1;
            CourseId = -1;
        }
    }
}
