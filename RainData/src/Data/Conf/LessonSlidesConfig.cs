/*
 * Keeps two serialized slide settings, the page-turn delay SlideNavInterval and the export width
 * SlideWForExport. JSON-ignored boolean views read them by threshold and write fixed presets, and
 * Reset, SetProperties and the constructor all work through those views.
 */
using Newtonsoft.Json;

namespace Rain.Data.Conf
{
    /// <summary>
    /// 上课PPT相关设置
    /// </summary>
    public class LessonSlidesConfig
    {
        /// <summary>
        /// 是否相等
        /// </summary>
        public static bool Equals(LessonSlidesConfig a, LessonSlidesConfig b)
        {
            if (a == null && b == null)
                return true;
            if (a == null || b == null)
                return false;
            if (a == b)
                return true;

            // Compares the serialized numbers, not the boolean views.
            return a.SlideNavInterval == b.SlideNavInterval && a.SlideWForExport == b.SlideWForExport;
        }

        /// <summary>
        /// 构造函数
        /// </summary>
        public LessonSlidesConfig()
        {
            Reset();
        }

        /// <summary>
        /// 重置值为默认值
        /// </summary>
        public void Reset()
        {
            // Defaults: interval 2500 and export width 1280.
            DelayingSendingSlides = true;
            IsStandardResolution_Slides = false;
        }

        /// <summary>
        /// 根据另外一个对象设置该对象的属性
        /// </summary>
        public void SetProperties(LessonSlidesConfig value)
        {
            if (value != null)
            {
                // Copied through the boolean views, so only presets arrive: an interval of 1000 in
                // value becomes 2500 here, and a width of 800 becomes 1280.
                DelayingSendingSlides = value.DelayingSendingSlides;
                IsStandardResolution_Slides = value.IsStandardResolution_Slides;
            }
        }

        /// <summary>
        /// 翻PPT的延时
        /// </summary>
        public int SlideNavInterval { get; set; }

        /// <summary>
        /// 是否在课堂上静默传输PPT
        /// </summary>

        [JsonIgnore]
        public bool DelayingSendingSlides
        {
            // Any positive interval reads as true; setting true always writes 2500 and false
            // writes 0.
            get { return SlideNavInterval > 0; }
            set
            {
                if (value)
                    SlideNavInterval = 2500;
                else
                {
                    SlideNavInterval = 0;
                }
            }
        }

        /// <summary>
        /// Export width starts at 1280.
        /// </summary>
        private int _slideWForExport = 1280;
        /// <summary>
        /// PPT导出宽度
        /// </summary>
        public int SlideWForExport
        {
            get
            {
                return _slideWForExport;
            }
            set
            {
                // Widths below 320 are raised to 320 (e.g. 200 stores 320); there is no upper
                // bound.
                if (value < 320)
                    _slideWForExport = 320;
                else
                    _slideWForExport = value;
            }
        }

        /// <summary>
        /// 在课堂链接以标清PPT显示
        /// </summary>

        [JsonIgnore]
        public bool IsStandardResolution_Slides
        {
            // A width of 640 or less reads as standard; setting true writes 640 and false writes
            // 1280.
            get { return SlideWForExport <= 640; }
            set
            {
                if (value)
                    SlideWForExport = 640;
                else
                {
                    SlideWForExport = 1280;
                }
            }
        }

        /// <summary>
        /// 高清显示
        /// </summary>
        [JsonIgnore]
        public bool IsHighResolution_Slides
        {
            // Always the negation of IsStandardResolution_Slides, using the same 640 and 1280
            // presets.
            get { return SlideWForExport > 640; }
            set
            {
                if (value)
                {
                    SlideWForExport = 1280;
                }
                else
                    SlideWForExport = 640;
            }
        }
    }
}
