namespace Rain.PPTalk
{
    /// <summary>
    /// A slide item that can be exported to a file and uploaded.
    /// </summary>
    public interface IUploadable
    {
        string URL { get; set; }
        string LocalPath { get; set; }
        int SlideIndex { get; set; }

        bool Export(string path);
    }
}
