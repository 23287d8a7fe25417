/*
 * A label paired with an integer value for one result entry.
 */
namespace Rain.Lesson
{
    public struct ProblemRusultData
    {
        public string label;
        public int value;
    }
}
