/*
 * Carries the descriptive fields of a course video, together with a static cache keyed by string
 * and a shared placeholder for videos still loading. The static constructor calls ApplyResources,
 * which builds that placeholder from localized resource strings, so it exists before any other
 * static member is used.
 */
using System.Collections.Generic;

namespace Rain.Video
{
    public class MOOCVideo
    {
        public string Title { get; set; }
        public string URL { get; set; }
        public string Course { get; set; }
        public string Chapter { get; set; }
        public string Lecturer { get; set; }
        public string College { get; set; }
        public string Cover { get; set; }
        public string ID { get; set; }

        #region File type
        /// <summary>
        /// Stored as an int cast from FileType; new objects default to FILE_TYPE_DOWNLOAD unless
        /// the full constructor sets another value.
        /// </summary>
        public int file_type = (int)FileType.FILE_TYPE_DOWNLOAD;
        #endregion

        #region Table
        /// <summary>
        /// 缓存下来的概要视频信息；对占位视频对象等不建立读取缓存
        /// </summary>
        public static Dictionary<string, MOOCVideo> MOOCVideoTable = new Dictionary<string, MOOCVideo>();
        #endregion

        #region Preset Video

        /// <summary>
        /// 正在读取中的数据占位视频对象
        /// </summary>
        public static MOOCVideo LoadingMOOCVideo = null;
        /// <summary>
        /// Replaces LoadingMOOCVideo with a new object on each call, so code holding the old
        /// reference keeps the old text. The placeholder shows loading text in title, course,
        /// chapter, lecturer and college, and leaves URL, ID and Cover null.
        /// </summary>
        internal static void ApplyResources()
        {
            LoadingMOOCVideo = new MOOCVideo(null,
                RainData.Properties.Resources.String_VIDEO_MOOC_PREVIEW_TITLETEXT_LOADING,
                RainData.Properties.Resources.String_VIDEO_MOOC_PREVIEW_GENERALTEXT_LOADING,
                RainData.Properties.Resources.String_VIDEO_MOOC_PREVIEW_GENERALTEXT_LOADING,
                RainData.Properties.Resources.String_VIDEO_MOOC_PREVIEW_GENERALTEXT_LOADING,
                RainData.Properties.Resources.String_VIDEO_MOOC_PREVIEW_GENERALTEXT_LOADING,
                (int)FileType.FILE_TYPE_DOWNLOAD,
                null);
        }
        #endregion

        #region Constructors

        /// <summary>
        /// Leaves every property null and file_type at its default.
        /// </summary>
        public MOOCVideo()
        {
        }

        static MOOCVideo()
        {
            MOOCVideo.ApplyResources();
        }

        /// <summary>
        /// The parameter order differs from the property order: url comes first, then title, and
        /// Cover is not set here.
        /// </summary>
        public MOOCVideo(string url, string title, string course, string chapter,
                         string lecturer, string college, int filetype, string id)
        {
            URL = url;
            Title = title;
            Course = course;
            Chapter = chapter;
            Lecturer = lecturer;
            College = college;
            file_type = filetype;
            ID = id;
        }
        #endregion
    }
}
