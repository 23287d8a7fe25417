/*
 * An enum of file kinds whose only member, download, is 0.
 */
namespace Rain.Video
{
    public enum FileType
    {
        FILE_TYPE_DOWNLOAD = 0
    }
}
