namespace Rain.Data.Lesson
{
    /// <summary>
    /// 课件类型。
    /// </summary>
    public enum PresentationType : int
    {
        /// <summary>
        /// 常规课件。
        /// </summary>
        Normal = 0,

        /// <summary>
        /// 命题机。
        /// </summary>
        Paper = 1
    }
}
