using System;
namespace Rain.Live {
    public delegate void RainRtcErrorEventHandler(int code, string message);

    /// <summary>
    /// The program's media engine over one RTC provider. The provider's callback wrapper forwards
    /// the SDK callbacks here through the Do* methods, already normalised (uid as string, volumes
    /// 0..100, states as on/off); the derived engine makes the calls into the SDK bridge.
    /// Callbacks arrive on the SDK's thread, so a UI subscriber must marshal them itself.
    /// </summary>
    public abstract class RainRtcEngine : IDisposable {
        #region Calls into the SDK

        /// <summary>
        /// Starts joining; Joined is raised once the SDK reports the channel joined. False when the
        /// SDK refused the call or is gone.
        /// </summary>
        public abstract bool JoinChannel(string channel, string userId, string token);

        /// <summary>
        /// Starts leaving; IsJoined turns false once the SDK reports the channel left.
        /// </summary>
        public abstract bool LeaveChannel();

        /// <summary>
        /// Stops (true) or restores (false) sending the local microphone.
        /// </summary>
        public abstract bool MuteLocalAudio(bool mute);

        /// <summary>
        /// Releases the SDK objects; no callback reaches this engine afterwards.
        /// </summary>
        public abstract void Dispose();
        #endregion

        #region State and events

        public bool IsJoined { get; private set; }

        public bool LocalAudioMuted { get; private set; }

        /// <summary>
        /// The speakers of the last volume report, volumes 0..100.
        /// </summary>
        public RainRtcVolumeInfo[] Volumes { get; private set; } = new RainRtcVolumeInfo[0];

        public event EventHandler Joined;

        public event RainRtcErrorEventHandler Error;
        #endregion

        #region Forwarded callbacks

        internal void DoJoinChannelSuccess() {
            IsJoined = true;
            Joined?.Invoke(this, EventArgs.Empty);
        }

        internal void DoRejoinChannelSuccess() {
            IsJoined = true;
        }

        internal void DoLeaveChannel() {
            IsJoined = false;
        }

        internal void DoError(int code, string msg) {
            Error?.Invoke(code, msg);
        }

        internal void DoAudioVolumeIndication(RainRtcVolumeInfo[] speakers, uint speakerNumber, int totalVolume) {
            Volumes = speakers ?? new RainRtcVolumeInfo[0];
        }

        internal void DoMuteLocalAudio(bool muted) {
            LocalAudioMuted = muted;
        }

        // The callbacks below are forwarded by the wrappers, but no part of the program reads
        // them yet (warnings, device tests, video, remote users, device volumes, screen share).
        internal void DoWarning(int code, string msg) { }
        internal void DoTestMicVolume(int volume) { }
        internal void DoTestSpeakerVolume(int volume) { }
        internal void DoFirstVideoFrame(string uid, int streamType, int width, int height) { }
        internal void DoSendFirstLocalVideoFrame(int streamType) { }
        internal void DoSendFirstLocalAudioFrame() { }
        internal void DoUserJoined(string uid) { }
        internal void DoUserOffline(string uid, int reason) { }
        internal void DoUserMuteVideo(string uid, bool muted) { }
        internal void DoConnectionLost() { }
        internal void DoMuteLocalVideo(bool muted) { }
        internal void DoRemoteAudioStateChanged(string uid, bool on) { }
        internal void DoRemoteVideoStateChanged(string uid, bool on) { }
        internal void DoAudioDevicePlayoutVolumeChanged(uint volume, bool muted) { }
        internal void DoAudioDeviceCaptureVolumeChanged(uint volume, bool muted) { }
        #endregion
    }
}
