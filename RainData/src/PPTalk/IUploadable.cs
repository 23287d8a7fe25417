/*
 * Contract for a slide-indexed item that has local and remote locations and can export itself to a
 * given path.
 */
using Rain.Data;
using Rain.Data.Lesson;
using Rain.Conf;

namespace Rain.PPTalk
{
    public interface IUploadable
    {
        string URL { get; set; }
        string LocalPath { get; set; }
        int SlideIndex { get; set; }

        bool Export(string path);
    }
}
