namespace Rain.Live {
    /// <summary>
    /// One speaker's level as the app engine keeps it, whatever the provider: UserId is the
    /// provider's user id as a string (null or empty for the local user), Volume is 0..100.
    /// </summary>
    public class RainRtcVolumeInfo {
        public RainRtcVolumeInfo(string userId, uint volume) {
            UserId = userId;
            Volume = volume;
        }

        public string UserId { get; private set; }

        public uint Volume { get; private set; }
    }
}
