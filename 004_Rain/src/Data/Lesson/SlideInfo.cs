using System;
using Newtonsoft.Json;
using Rain.Data.Lesson;

namespace Rain.Data.Lesson
{
    /// <summary>
    /// This holds a plain ID, index and doubt count for one slide. It has no owner, so all three
    /// are just stored values.
    /// </summary>
    public class SlideInfo
    {
        /// <summary>
        /// 编号。
        /// </summary>
        public int ID
        {
            get;
            set;
        }

        /// <summary>
        /// 索引。
        /// </summary>
        public int Index
        {
            get;
            set;
        }

        /// <summary>
        /// 疑问量。
        /// </summary>
        public int Doubt_Count
        {
            get
            {
                return _doubtCount;
            }
            set
            {
                _doubtCount = value;
            }
        }
        /// <summary>
        /// 疑问量。
        /// </summary>
        private int _doubtCount;
    }
}
