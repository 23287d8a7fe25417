// Stand-in for the bridge's Tencent report types (the real ones copy the native TRTC SDK's
// structs, which cannot be had here): the types RainLive reaches through its wrappers'
// ReflectedType, with the members it reads.
namespace Rain.Tencent
{
    /// <summary>
    /// One speaker of a volume report: UserId empty for the local user, Volume 0..100.
    /// </summary>
    public class TRTCVolumeInfo
    {
        public string UserId { get; set; }

        public uint Volume { get; set; }
    }

    public class TRTCQualityInfo
    {
    }

    public class TRTCStatistics
    {
    }

    public class TRTCSpeedTestResult
    {
    }
}
