// Stand-in for the bridge's Tencent TRTC object (the real one drives the native TRTC SDK through
// its managed wrapper, which cannot be had here): the callback events RainLive binds by
// reflection, with raw ints, and the room calls the RainLive engine makes, which raise the
// callbacks the SDK would raise, on the calling thread.
using System;
using System.Diagnostics;

namespace Rain.Tencent
{
    public class TencentRtcCloudCallback : IDisposable
    {
        private string _roomId;
        private bool _localAudioMuted;
        private bool _disposed;

        /// <summary>
        /// The SDK reports the time taken to enter (ms, above 0) in OnEnterRoom.
        /// </summary>
        public void EnterRoom(uint sdkAppId, string userId, string userSig, string roomId)
        {
            if (_disposed) throw new ObjectDisposedException("TencentRtcCloudCallback");
            if (_roomId != null) return;
            var elapsed = Stopwatch.StartNew();
            _roomId = roomId;
            OnEnterRoom?.Invoke(Math.Max(1, (int)elapsed.ElapsedMilliseconds));
        }

        public void ExitRoom()
        {
            if (_disposed) throw new ObjectDisposedException("TencentRtcCloudCallback");
            if (_roomId == null) return;
            _roomId = null;
            OnExitRoom?.Invoke(0);
        }

        /// <summary>
        /// Stops or restores sending the microphone; the SDK reports no callback for it.
        /// </summary>
        public void MuteLocalAudio(bool mute)
        {
            if (_disposed) throw new ObjectDisposedException("TencentRtcCloudCallback");
            _localAudioMuted = mute;
        }

        /// <summary>
        /// Later calls fail. The subscribers stay attached; detaching them is the caller's job.
        /// </summary>
        public void Dispose()
        {
            _roomId = null;
            _disposed = true;
        }

        public event Action<int, int> OnAudioEffectFinished;
        public event Action OnCameraDidReady;
        public event Action OnConnectionLost;
        public event Action OnConnectionRecovery;
        public event Action<string, int, string> OnConnectOtherRoom;
        public event Action<string, int, int> OnDeviceChange;
        public event Action<int, string> OnDisconnectOtherRoom;
        public event Action<int> OnEnterRoom;
        public event Action<int, string, IntPtr> OnError;
        public event Action<int> OnExitRoom;
        public event Action<string> OnFirstAudioFrame;
        public event Action<string, int, int, int> OnFirstVideoFrame;
        public event Action OnMicDidReady;
        public event Action<string, int, int, int> OnMissCustomCmdMsg;
        public event Action<TRTCQualityInfo, TRTCQualityInfo[], uint> OnNetworkQuality;
        public event Action<int> OnPlayBGMBegin;
        public event Action<int> OnPlayBGMComplete;
        public event Action<uint, uint> OnPlayBGMProgress;
        public event Action<string, int, uint, byte[], uint> OnRecvCustomCmdMsg;
        public event Action<string, byte[], uint> OnRecvSEIMsg;
        public event Action<string> OnRemoteUserEnterRoom;
        public event Action<string, int> OnRemoteUserLeaveRoom;
        public event Action OnScreenCaptureCovered;
        public event Action<int> OnScreenCapturePaused;
        public event Action<int> OnScreenCaptureResumed;
        public event Action OnScreenCaptureStarted;
        public event Action<int> OnScreenCaptureStoped;
        public event Action OnSendFirstLocalAudioFrame;
        public event Action<int> OnSendFirstLocalVideoFrame;
        public event Action<int, string> OnSetMixTranscodingConfig;
        public event Action<TRTCSpeedTestResult, uint, uint> OnSpeedTest;
        public event Action<int, string> OnStartPublishCDNStream;
        public event Action<int, string> OnStartPublishing;
        public event Action<TRTCStatistics> OnStatistics;
        public event Action<int, string> OnStopPublishCDNStream;
        public event Action<int, string> OnStopPublishing;
        public event Action<int, string> OnSwitchRole;
        public event Action<uint> OnTestMicVolume;
        public event Action<uint> OnTestSpeakerVolume;
        public event Action OnTryToReconnect;
        public event Action<string, bool> OnUserAudioAvailable;
        public event Action<string, bool> OnUserSubStreamAvailable;
        public event Action<string, bool> OnUserVideoAvailable;
        public event Action<TRTCVolumeInfo[], uint, uint> OnUserVoiceVolume;
        public event Action<int, string, IntPtr> OnWarning;
        public event Action<int, string> OnSwitchRoom;
        public event Action<uint, bool> OnAudioDeviceCaptureVolumeChanged;
        public event Action<uint, bool> OnAudioDevicePlayoutVolumeChanged;
    }
}
