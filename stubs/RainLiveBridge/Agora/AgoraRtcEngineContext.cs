// Stand-in for the bridge's Agora engine context: the real one drives the native Agora RTC SDK,
// which cannot be had here. It has what RainLive binds by reflection (constructor, properties, the
// raw-int callback events) and the calls the RainLive engine makes, which raise the callbacks the
// SDK would raise, on the calling thread.
using System;
using System.Diagnostics;

namespace Rain.Agora
{
    public class AgoraRtcEngineContext : IDisposable
    {
        private const int ERR_INVALID_ARGUMENT = -2;
        private const int ERR_NOT_INITIALIZED = -7;
        private const int ERR_JOIN_CHANNEL_REJECTED = -17;
        private const int LOCAL_AUDIO_STREAM_STATE_STOPPED = 0;
        private const int LOCAL_AUDIO_STREAM_STATE_RECORDING = 1;

        private static readonly Random _random = new Random();
        private string _channel;
        private bool _audioEnabled = true;
        private bool _disposed;

        public AgoraRtcEngineContext(string appId, IntPtr context, uint areaCode)
        {
            AppId = appId;
            Context = context;
            AreaCode = areaCode;
        }

        public string AppId { get; set; }

        public IntPtr Context { get; set; }

        public uint AreaCode { get; set; }

        /// <summary>
        /// uid 0 lets the SDK choose one, which it reports in OnJoinChannelSuccess.
        /// </summary>
        public int JoinChannel(string token, string channelId, string info, uint uid)
        {
            if (_disposed) return ERR_NOT_INITIALIZED;
            if (string.IsNullOrEmpty(channelId)) return ERR_INVALID_ARGUMENT;
            if (_channel != null) return ERR_JOIN_CHANNEL_REJECTED;
            var elapsed = Stopwatch.StartNew();
            _channel = channelId;
            if (uid == 0) uid = (uint)_random.Next(1, int.MaxValue);
            // Success is reported before JoinChannel returns, so elapsed is about 0; the Agora SDK
            // reports it later from its own thread, with the real time the join took.
            OnJoinChannelSuccess?.Invoke(channelId, uid, (int)elapsed.ElapsedMilliseconds);
            return 0;
        }

        public int LeaveChannel()
        {
            if (_disposed) return ERR_NOT_INITIALIZED;
            if (_channel == null) return 0;
            _channel = null;
            OnLeaveChannel?.Invoke(new RtcStats());
            return 0;
        }

        public int EnableLocalAudio(bool enabled)
        {
            if (_disposed) return ERR_NOT_INITIALIZED;
            if (_audioEnabled == enabled) return 0;
            _audioEnabled = enabled;
            OnLocalAudioStateChanged?.Invoke(enabled ? LOCAL_AUDIO_STREAM_STATE_RECORDING : LOCAL_AUDIO_STREAM_STATE_STOPPED, 0);
            return 0;
        }

        /// <summary>
        /// Like the SDK's release: later calls fail. The subscribers stay attached; detaching them
        /// is the caller's job.
        /// </summary>
        public void Dispose()
        {
            _channel = null;
            _disposed = true;
        }

        /// <summary>
        /// This stub raises only join success, leave and local audio state, each from a call above;
        /// the other events never fire here, while the SDK raises them as the session goes on.
        /// </summary>
        public event Action<string, uint, int> OnJoinChannelSuccess;
        public event Action<string, uint, int> OnRejoinChannelSuccess;
        public event Action<int, string> OnWarning;
        public event Action<int, string> OnError;
        public event Action<uint, int, ushort, ushort> OnAudioQuality;
        public event Action<AudioVolumeInfo[], uint, int> OnAudioVolumeIndication;
        public event Action<RtcStats> OnLeaveChannel;
        public event Action<RtcStats> OnRtcStats;
        public event Action<string, int, int> OnAudioDeviceStateChanged;
        public event Action<string, int, int> OnVideoDeviceStateChanged;
        public event Action<uint, int, int> OnNetworkQuality;
        public event Action<int, int, int> OnFirstLocalVideoFrame;
        public event Action<uint, int, int, int> OnFirstRemoteVideoFrame;
        public event Action<int> OnFirstLocalVideoFramePublished;
        public event Action<int> OnFirstLocalAudioFramePublished;
        public event Action<uint, int> OnUserJoined;
        public event Action<uint, int> OnUserOffline;
        public event Action<uint, bool> OnUserMuteVideo;
        public event Action<int, string, string> OnApiCallExecuted;
        public event Action<LocalVideoStats> OnLocalVideoStats;
        public event Action<RemoteVideoStats> OnRemoteVideoStats;
        public event Action OnConnectionLost;
        public event Action<int> OnLastmileQuality;
        public event Action<string, int, int> OnRtmpStreamingStateChanged;
        public event Action OnTranscodingUpdated;
        public event Action<int, int> OnLocalAudioStateChanged;
        public event Action<int, int> OnLocalVideoStateChanged;
        public event Action<uint, int, int, int> OnRemoteAudioStateChanged;
        public event Action<uint, int, int, int> OnRemoteVideoStateChanged;
        public event Action<uint> OnActiveSpeaker;
        public event Action<int, int, bool> OnAudioDeviceVolumeChanged;
    }
}
