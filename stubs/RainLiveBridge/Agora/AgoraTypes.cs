// Stand-in for the bridge's Agora report types (the real ones copy the native Agora SDK's
// structs, which cannot be had here): the types RainLive reaches through its wrappers'
// ReflectedType, with the members it reads.
namespace Rain.Agora
{
    /// <summary>
    /// One speaker of a volume report: uid 0 is the local user, Volume 0..255, Vad 1 when the local
    /// user speaks.
    /// </summary>
    public class AudioVolumeInfo
    {
        public uint UId { get; set; }

        public uint Volume { get; set; }

        public uint Vad { get; set; }
    }

    public class RtcStats
    {
    }

    public class LocalVideoStats
    {
    }

    public class RemoteVideoStats
    {
    }
}
