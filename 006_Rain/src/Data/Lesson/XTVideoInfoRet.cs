namespace Rain.Data.Lesson
{
}
