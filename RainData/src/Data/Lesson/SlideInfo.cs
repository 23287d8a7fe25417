namespace Rain.Data.Lesson
{
    /// <summary>
    /// 幻灯片信息
    /// </summary>
    public class SlideInfo
    {
        /// <summary>
        /// 幻灯片Id
        /// </summary>
        public string ID { get; set; }

        /// <summary>
        /// 幻灯片索引，页码，从0开始
        /// </summary>
        public int Index { get; set; }


        private int _doubtCount;
        /// <summary>
        /// 幻灯片疑问数量
        /// </summary>
        public int Doubt_Count
        {
            // A plain backing field with no validation, so negative counts are stored as given.
            get { return _doubtCount; }
            set { _doubtCount = value; }
        }
    }
}
