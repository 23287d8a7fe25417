/*
 * Presentation kinds, normal or paper, with fixed integer values.
 */
namespace Rain.Data.Lesson
{
    public enum PresentationType : int
    {
        Normal = 0,
        Paper = 1,
    }
}
