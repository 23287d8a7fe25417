namespace Rain.PPTalk
{
    /// <summary>
    /// 可上传接口。
    /// </summary>
    public interface IUploadable
    {
        #region 属性。

        /// <summary>
        /// URL 地址。
        /// </summary>
        string URL { get; set; }

        /// <summary>
        /// 本地文件路径。
        /// </summary>
        string LocalPath { get; set; }

        /// <summary>
        /// 它所在的幻灯片的索引，从0开始计数。
        /// </summary>
        int SlideIndex { get; set; }

        /// <summary>
        /// 导出到指定目录下。
        /// </summary>
        /// <param name="path">导出路径。</param>
        /// <returns>返回是否成功，true为成功，否则失败。</returns>
        bool Export(string path);
        #endregion
    }
}
