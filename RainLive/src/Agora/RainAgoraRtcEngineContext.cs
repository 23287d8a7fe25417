/*
 * Wraps an engine context object whose type is found by name at runtime, and relays the events
 * that object raises. The public constructor creates the instance, converts the area code to its
 * raw UInt32 form and then subscribes private Do* methods to the instance's events by reflection.
 * Each Do* method first raises this class's matching public event with typed enum values, then,
 * when an Engine is attached, forwards a converted form of the data to it (string user ids,
 * volumes rescaled to 0–100, mute flags derived from state codes). Dispose detaches the Engine,
 * clears this class's subscribers and disposes the wrapped object.
 */
using System;
using System.Collections.Generic;
namespace Rain.Live.Agora {
    public class RainAgoraRtcEngineContext : IDisposable {
        #region Reflected

        private const string CLASSNAME = "Rain.Agora.AgoraRtcEngineContext";

        internal static Type ReflectedType {
            get {
                return RainLiveUtils.GetReflectedType(CLASSNAME);
            }
        }

        /// <summary>
        /// Holds the type the instance was created from; all reflective property calls and event
        /// subscriptions go through it.
        /// </summary>
        internal Type CurReflectedType { get; private set; }

        public void Dispose() {
            try {
                // Clearing Engine before anything else means any callback that still arrives after
                // Dispose only raises local events and no longer reaches the engine.
                Engine = null;
                if (_instance != null) {
                    ClearEvents();
                    // Runs only while an instance exists and sets it to null afterwards, so
                    // repeated Dispose calls do nothing. Any exception here is swallowed.
                    CurReflectedType.InvokeMember("Dispose", System.Reflection.BindingFlags.InvokeMethod | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance, null, _instance, new object[] { });
                    _instance = null;
                }
            } catch { }
        }

        private object _instance;
        #endregion

        /// <summary>
        /// Optional receiver for forwarded callbacks; every Do* method checks it for null, so with
        /// no Engine only the public events fire.
        /// </summary>
        internal RainAgoraRtcEngine Engine { get; set; }

        internal object Instance { get { return _instance; } }

        /// <summary>
        /// Leaves _instance null, so every public property on an object built here throws
        /// ObjectDisposedException and InitEvents is never run.
        /// </summary>
        private RainAgoraRtcEngineContext() {
            if (RainLiveUtils.ReflectedAssembly == null || ReflectedType == null) throw new NotSupportedException("Agora is not supported.");
            CurReflectedType = ReflectedType;
        }

        public RainAgoraRtcEngineContext(string appId, IntPtr context, AreaCode areaCode) {
            if (RainLiveUtils.ReflectedAssembly == null || ReflectedType == null) throw new NotSupportedException("Agora is not supported.");
            // Global is stored as UInt32.MaxValue, and every other area code is passed as its own
            // numeric value; the AreaCode property reverses this mapping.
            UInt32 ac = UInt32.MaxValue;
            if (areaCode != AreaCode.Global) ac = (UInt32)areaCode;
            _instance = Activator.CreateInstance(ReflectedType, new object[] { appId, context, ac });
            CurReflectedType = ReflectedType;
            // Must run after _instance is set, because InitEvents does nothing while _instance is
            // null.
            InitEvents();
        }

        /// <summary>
        /// Subscribes one private Do* method to each named event on the wrapped instance. A
        /// subscription that fails, for example because the event is absent or its delegate
        /// signature does not match, is skipped silently and that event is then never relayed.
        /// </summary>
        private void InitEvents() {
            if (_instance != null) {
                AddEventHandler(CurReflectedType, "OnJoinChannelSuccess", _instance, this, "DoJoinChannelSuccess");
                AddEventHandler(CurReflectedType, "OnRejoinChannelSuccess", _instance, this, "DoRejoinChannelSuccess");
                AddEventHandler(CurReflectedType, "OnWarning", _instance, this, "DoWarning");
                AddEventHandler(CurReflectedType, "OnError", _instance, this, "DoError");
                AddEventHandler(CurReflectedType, "OnAudioQuality", _instance, this, "DoAudioQuality");
                // Events whose payload type exists only in the runtime-loaded assembly use the
                // overload taking a type, which closes the generic Do* method over that payload
                // type.
                AddEventHandler(CurReflectedType, "OnAudioVolumeIndication", _instance, this, "DoAudioVolumeIndication", RainAgoraAudioVolumeInfos.ReflectedType);
                AddEventHandler(CurReflectedType, "OnLeaveChannel", _instance, this, "DoLeaveChannel", RainAgoraRtcStats.ReflectedType);
                AddEventHandler(CurReflectedType, "OnRtcStats", _instance, this, "DoRtcStats", RainAgoraRtcStats.ReflectedType);
                AddEventHandler(CurReflectedType, "OnAudioDeviceStateChanged", _instance, this, "DoAudioDeviceStateChanged");
                AddEventHandler(CurReflectedType, "OnVideoDeviceStateChanged", _instance, this, "DoVideoDeviceStateChanged");
                AddEventHandler(CurReflectedType, "OnNetworkQuality", _instance, this, "DoNetworkQuality");
                AddEventHandler(CurReflectedType, "OnFirstLocalVideoFrame", _instance, this, "DoFirstLocalVideoFrame");
                AddEventHandler(CurReflectedType, "OnFirstRemoteVideoFrame", _instance, this, "DoFirstRemoteVideoFrame");
                AddEventHandler(CurReflectedType, "OnFirstLocalVideoFramePublished", _instance, this, "DoFirstLocalVideoFramePublished");
                AddEventHandler(CurReflectedType, "OnFirstLocalAudioFramePublished", _instance, this, "DoFirstLocalAudioFramePublished");
                AddEventHandler(CurReflectedType, "OnUserJoined", _instance, this, "DoUserJoined");
                AddEventHandler(CurReflectedType, "OnUserOffline", _instance, this, "DoUserOffline");
                AddEventHandler(CurReflectedType, "OnUserMuteVideo", _instance, this, "DoUserMuteVideo");
                AddEventHandler(CurReflectedType, "OnApiCallExecuted", _instance, this, "DoApiCallExecuted");
                AddEventHandler(CurReflectedType, "OnLocalVideoStats", _instance, this, "DoLocalVideoStats", RainAgoraLocalVideoStats.ReflectedType);
                AddEventHandler(CurReflectedType, "OnRemoteVideoStats", _instance, this, "DoRemoteVideoStats", RainAgoraRemoteVideoStats.ReflectedType);
                AddEventHandler(CurReflectedType, "OnConnectionLost", _instance, this, "DoConnectionLost");
                AddEventHandler(CurReflectedType, "OnLastmileQuality", _instance, this, "DoLastmileQuality");
                AddEventHandler(CurReflectedType, "OnRtmpStreamingStateChanged", _instance, this, "DoRtmpStreamingStateChanged");
                AddEventHandler(CurReflectedType, "OnTranscodingUpdated", _instance, this, "DoTranscodingUpdated");
                AddEventHandler(CurReflectedType, "OnLocalAudioStateChanged", _instance, this, "DoLocalAudioStateChanged");
                AddEventHandler(CurReflectedType, "OnLocalVideoStateChanged", _instance, this, "DoLocalVideoStateChanged");
                AddEventHandler(CurReflectedType, "OnRemoteAudioStateChanged", _instance, this, "DoRemoteAudioStateChanged");
                AddEventHandler(CurReflectedType, "OnRemoteVideoStateChanged", _instance, this, "DoRemoteVideoStateChanged");
                AddEventHandler(CurReflectedType, "OnActiveSpeaker", _instance, this, "DoActiveSpeaker");
                AddEventHandler(CurReflectedType, "OnAudioDeviceVolumeChanged", _instance, this, "DoAudioDeviceVolumeChanged");
            }
        }

        /// <summary>
        /// Reads the delegate behind each of this class's own public events and removes every
        /// subscriber from it. This uses this class's type, so the subscriptions made on the
        /// wrapped instance in InitEvents are not touched here.
        /// </summary>
        internal void ClearEvents() {
            Type RType = this.GetType();
            ClearEventHandler(RType, "OnJoinChannelSuccess", this);
            ClearEventHandler(RType, "OnRejoinChannelSuccess", this);
            ClearEventHandler(RType, "OnWarning", this);
            ClearEventHandler(RType, "OnError", this);
            ClearEventHandler(RType, "OnAudioQuality", this);
            ClearEventHandler(RType, "OnAudioVolumeIndication", this);
            ClearEventHandler(RType, "OnLeaveChannel", this);
            ClearEventHandler(RType, "OnRtcStats", this);
            ClearEventHandler(RType, "OnAudioDeviceStateChanged", this);
            ClearEventHandler(RType, "OnVideoDeviceStateChanged", this);
            ClearEventHandler(RType, "OnNetworkQuality", this);
            ClearEventHandler(RType, "OnFirstLocalVideoFrame", this);
            ClearEventHandler(RType, "OnFirstRemoteVideoFrame", this);
            ClearEventHandler(RType, "OnFirstLocalVideoFramePublished", this);
            ClearEventHandler(RType, "OnFirstLocalAudioFramePublished", this);
            ClearEventHandler(RType, "OnUserJoined", this);
            ClearEventHandler(RType, "OnUserOffline", this);
            ClearEventHandler(RType, "OnUserMuteVideo", this);
            ClearEventHandler(RType, "OnApiCallExecuted", this);
            ClearEventHandler(RType, "OnLocalVideoStats", this);
            ClearEventHandler(RType, "OnRemoteVideoStats", this);
            ClearEventHandler(RType, "OnConnectionLost", this);
            ClearEventHandler(RType, "OnLastmileQuality", this);
            ClearEventHandler(RType, "OnRtmpStreamingStateChanged", this);
            ClearEventHandler(RType, "OnTranscodingUpdated", this);
            ClearEventHandler(RType, "OnLocalAudioStateChanged", this);
            ClearEventHandler(RType, "OnLocalVideoStateChanged", this);
            ClearEventHandler(RType, "OnRemoteAudioStateChanged", this);
            ClearEventHandler(RType, "OnRemoteVideoStateChanged", this);
            ClearEventHandler(RType, "OnActiveSpeaker", this);
            ClearEventHandler(RType, "OnAudioDeviceVolumeChanged", this);
        }

        private static void AddEventHandler(Type targetType, string targetEventName, object targetInstance, object sourceInstance, string sourceMethodName) {
            try {
                var evInfo = targetType.GetEvent(targetEventName);
                // Binding by method name finds the private Do* method whose parameters match the
                // event's delegate type; if none matches, CreateDelegate throws and the catch
                // skips this event.
                var del = Delegate.CreateDelegate(evInfo.EventHandlerType, sourceInstance, sourceMethodName);
                evInfo.AddEventHandler(targetInstance, del);
            } catch { }
        }

        /// <summary>
        /// Used when the event's delegate has a parameter whose type cannot be named at compile
        /// time: the handler is generic and gets closed over T before binding.
        /// </summary>
        private static void AddEventHandler(Type targetType, string targetEventName, object targetInstance, object sourceInstance, string sourceMethodName, Type T) {
            try {
                var evInfo = targetType.GetEvent(targetEventName);
                // Only non-public instance methods are searched, which matches the private generic
                // Do* handlers; a missing method makes MakeGenericMethod throw, and the catch
                // swallows it.
                var handlerMethod = sourceInstance.GetType().GetMethod(sourceMethodName, System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
                handlerMethod = handlerMethod.MakeGenericMethod(new Type[] { T });
                var del = Delegate.CreateDelegate(evInfo.EventHandlerType, sourceInstance, handlerMethod);
                evInfo.AddEventHandler(targetInstance, del);
            } catch { }
        }

        /// <summary>
        /// Removes each delegate in the event's invocation list one by one through the event's
        /// remove accessor. If the event has no field of the same name, nothing happens.
        /// </summary>
        private static void ClearEventHandler(Type targetType, string targetEventName, object targetInstance) {
            try {
                var evInfo = targetType.GetEvent(targetEventName);
                // Reads the delegate kept for the event under the event's own name; the flags
                // cover static, instance, public and private fields.
                var evField = targetType.GetField(targetEventName, System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
                if (evField == null) return;
                var handlers = evField.GetValue(targetInstance);
                // A null value means the event has no subscribers, so there is nothing to remove.
                if (handlers != null && handlers is Delegate) {
                    var del = (handlers as Delegate).GetInvocationList();
                    if (del != null && del.Length > 0) {
                        foreach (var item in del) {
                            evInfo.RemoveEventHandler(targetInstance, item);
                        }
                    }
                }
            } catch { }
        }

        #region Public properties

        public string AppId {
            get {
                if (_instance == null) throw new ObjectDisposedException("RainAgoraRtcEngineContext", "Object is disposed.");
                return (string)CurReflectedType.InvokeMember("AppId", System.Reflection.BindingFlags.GetProperty, null, _instance, null);
            }
            set {
                if (_instance == null) throw new ObjectDisposedException("RainAgoraRtcEngineContext", "Object is disposed.");
                CurReflectedType.InvokeMember("AppId", System.Reflection.BindingFlags.SetProperty, null, _instance, new object[] { value });
            }
        }

        public IntPtr Context {
            get {
                if (_instance == null) throw new ObjectDisposedException("RainAgoraRtcEngineContext", "Object is disposed.");
                return (IntPtr)CurReflectedType.InvokeMember("Context", System.Reflection.BindingFlags.GetProperty, null, _instance, null);
            }
            set {
                if (_instance == null) throw new ObjectDisposedException("RainAgoraRtcEngineContext", "Object is disposed.");
                CurReflectedType.InvokeMember("Context", System.Reflection.BindingFlags.SetProperty, null, _instance, new object[] { value });
            }
        }

        public AreaCode AreaCode {
            get {
                if (_instance == null) throw new ObjectDisposedException("RainAgoraRtcEngineContext", "Object is disposed.");
                // Converts back from the stored raw value: UInt32.MaxValue becomes Global and
                // anything else is cast to AreaCode. For example, a stored UInt32.MaxValue reads
                // back as AreaCode.Global.
                var val = (UInt32)CurReflectedType.InvokeMember("AreaCode", System.Reflection.BindingFlags.GetProperty, null, _instance, null);
                var ac = AreaCode.Global;
                if (val != UInt32.MaxValue) ac = (AreaCode)val;
                return ac;
            }
            set {
                if (_instance == null) throw new ObjectDisposedException("RainAgoraRtcEngineContext", "Object is disposed.");
                // Same mapping as the constructor, so a value written here reads back unchanged
                // through the getter.
                UInt32 ac = UInt32.MaxValue;
                if (value != AreaCode.Global) ac = (UInt32)value;
                CurReflectedType.InvokeMember("AreaCode", System.Reflection.BindingFlags.SetProperty, null, _instance, new object[] { ac });
            }
        }
        #endregion Public properties

        #region Public events

        public delegate void JoinChannelSuccessEventHandler(string channel, uint uid, int elapsed);
        /// <summary>
        /// Raises the public event with the full arguments, but the engine is only told that the
        /// join succeeded, with no arguments.
        /// </summary>
        private void DoJoinChannelSuccess(string channel, uint uid, int elapsed) {
            if (OnJoinChannelSuccess != null) OnJoinChannelSuccess.Invoke(channel, uid, elapsed);
            if (Engine != null) Engine.DoJoinChannelSuccess();
        }
        public event JoinChannelSuccessEventHandler OnJoinChannelSuccess;

        /// <summary>
        /// Shares the join delegate type, so subscribers get the same channel, uid and elapsed
        /// arguments on a rejoin.
        /// </summary>
        public event JoinChannelSuccessEventHandler OnRejoinChannelSuccess;
        private void DoRejoinChannelSuccess(string channel, uint uid, int elapsed) {
            if (OnRejoinChannelSuccess != null) OnRejoinChannelSuccess.Invoke(channel, uid, elapsed);
            if (Engine != null) Engine.DoRejoinChannelSuccess();
        }

        public delegate void WarnHandler(WarnCodeType warn, string msg);
        /// <summary>
        /// The raw code is cast to WarnCodeType for public subscribers, while the engine receives
        /// the raw int unchanged.
        /// </summary>
        private void DoWarning(int warn, string msg) {
            if (OnWarning != null) OnWarning.Invoke((WarnCodeType)warn, msg);
            if (Engine != null) Engine.DoWarning(warn, msg);
        }
        public event WarnHandler OnWarning;

        public delegate void ErrorHandler(ErroeCodeType err, string msg);
        /// <summary>
        /// As with warnings, the engine gets the raw int code, not the cast ErroeCodeType.
        /// </summary>
        private void DoError(int err, string msg) {
            if (OnError != null) OnError.Invoke((ErroeCodeType)err, msg);
            if (Engine != null) Engine.DoError(err, msg);
        }
        public event ErrorHandler OnError;

        public delegate void AudioQualityEventHandler(uint uid, int quality, ushort delay, ushort lost);
        private void DoAudioQuality(uint uid, int quality, ushort delay, ushort lost) {
            if (OnAudioQuality != null) OnAudioQuality.Invoke(uid, quality, delay, lost);
        }
        public event AudioQualityEventHandler OnAudioQuality;

        public delegate void AudioVolumeIndicationEventHandler(RainAgoraAudioVolumeInfos speakers, uint speakerNumber, int totalVolume);
        /// <summary>
        /// Generic so the handler matches the event's runtime payload type. The payload is wrapped
        /// once and that wrapper goes to both the public event and the engine. For the engine, each
        /// entry's volume is rescaled from 0–255 to 0–100, and entries with a uid of 0 are sent
        /// with a null user id.
        /// </summary>
        private void DoAudioVolumeIndication<T>(T speakers, uint speakerNumber, int totalVolume) {
            RainAgoraAudioVolumeInfos s = new RainAgoraAudioVolumeInfos(speakers, true);
            if (OnAudioVolumeIndication != null) OnAudioVolumeIndication.Invoke(s, speakerNumber, totalVolume);
            if (Engine != null) {
                // Stays null unless an entry with uid 0 is found; with more than one such entry,
                // the last one wins. Mic and speaker test volumes are reported only when it has a
                // value.
                uint? tempVolume = null;
                List<RainRtcVolumeInfo> list = new List<RainRtcVolumeInfo>();
                if (s != null && s.Count > 0) {
                    uint tvolume = 0;
                    for (int i = 0; i < s.Count; i++) {
                        if (s[i] != null) {
                            if (s[i].UId == 0) {//Local
                                // A uid-0 entry with Vad equal to 0 is reported as volume 0
                                // whatever its Volume field holds.
                                if (s[i].Vad == 0) {
                                    list.Add(new RainRtcVolumeInfo(null, 0));
                                    tempVolume = 0;
                                } else {
                                    // Rescales 0–255 to 0–100 and truncates. For example, a Volume
                                    // of 200 gives 20000 / 255 = 78.43, sent as 78, and 255 gives
                                    // 100.
                                    tvolume = (uint)(s[i].Volume * 100 / (float)255.0);
                                    list.Add(new RainRtcVolumeInfo(null, tvolume));
                                    tempVolume = tvolume;
                                }
                            } else {
                                // Remote entries use the same scaling but keep their uid,
                                // converted to a string, as the id.
                                tvolume = (uint)(s[i].Volume * 100 / (float)255.0);
                                list.Add(new RainRtcVolumeInfo(s[i].UId.ToString(), tvolume));
                            }
                        }
                    }
                }
                // The count passed is the number of entries actually added, which can be smaller
                // than s.Count when some entries are null; totalVolume is rescaled the same way as
                // each entry.
                Engine.DoAudioVolumeIndication(list.ToArray(), (uint)list.Count, (int)(totalVolume * 100 / (float)255.0));
                if (tempVolume.HasValue) {
                    // The same uid-0 volume feeds both tests when both flags are set on the
                    // engine.
                    if (Engine._TestingMic) Engine.DoTestMicVolume((int)tempVolume.Value);
                    if (Engine._TestingSpeaker) Engine.DoTestSpeakerVolume((int)tempVolume.Value);
                }
            }
        }
        public event AudioVolumeIndicationEventHandler OnAudioVolumeIndication;

        public delegate void RtcStatsEventHandler(RainAgoraRtcStats stat);
        /// <summary>
        /// Both the public event and the engine notification are skipped when stat is null;
        /// otherwise the payload is wrapped for subscribers and the engine is told with no
        /// arguments.
        /// </summary>
        private void DoLeaveChannel<T>(T stat) {
            if (OnLeaveChannel != null && stat != null) {
                OnLeaveChannel(new RainAgoraRtcStats(stat));
            }
            if (Engine != null && stat != null) Engine.DoLeaveChannel();
        }
        public event RtcStatsEventHandler OnLeaveChannel;

        /// <summary>
        /// Only raises the public event; the engine is not notified of periodic stats.
        /// </summary>
        private void DoRtcStats<T>(T stat) {
            if (OnRtcStats != null && stat != null) OnRtcStats(new RainAgoraRtcStats(stat));
        }
        public event RtcStatsEventHandler OnRtcStats;

        public delegate void DeviceStateEventHandler(string deviceId, MediaDeviceType deviceType, MediaDeviceStateType deviceState);
        /// <summary>
        /// The int codes are cast to the device enums without range checks; neither device-state
        /// callback reaches the engine.
        /// </summary>
        private void DoAudioDeviceStateChanged(string deviceId, int deviceType, int deviceState) {
            if (OnAudioDeviceStateChanged != null) OnAudioDeviceStateChanged.Invoke(deviceId, (MediaDeviceType)deviceType, (MediaDeviceStateType)deviceState);
        }
        public event DeviceStateEventHandler OnAudioDeviceStateChanged;
        private void DoVideoDeviceStateChanged(string deviceId, int deviceType, int deviceState) {
            if (OnVideoDeviceStateChanged != null) OnVideoDeviceStateChanged.Invoke(deviceId, (MediaDeviceType)deviceType, (MediaDeviceStateType)deviceState);
        }
        public event DeviceStateEventHandler OnVideoDeviceStateChanged;

        public delegate void NetworkQualityEventHandler(uint uid, int txQuality, int rxQuality);
        private void DoNetworkQuality(uint uid, int txQuality, int rxQuality) {
            if (OnNetworkQuality != null) OnNetworkQuality.Invoke(uid, txQuality, rxQuality);
        }
        public event NetworkQualityEventHandler OnNetworkQuality;

        public delegate void LocalVideoFrameEventHandler(int width, int height, int elapsed);
        private void DoFirstLocalVideoFrame(int width, int height, int elapsed) {
            if (OnFirstLocalVideoFrame != null) OnFirstLocalVideoFrame.Invoke(width, height, elapsed);
            // The local frame is forwarded with a null user id, which the engine receives as the
            // local user.
            if (Engine != null) Engine.DoFirstVideoFrame(null, 0, width, height);
        }
        public event LocalVideoFrameEventHandler OnFirstLocalVideoFrame;

        public delegate void RemoteVideoFrameEventHandler(uint uid, int width, int height, int elapsed);
        private void DoFirstRemoteVideoFrame(uint uid, int width, int height, int elapsed) {
            if (OnFirstRemoteVideoFrame != null) OnFirstRemoteVideoFrame.Invoke(uid, width, height, elapsed);
            // The uint uid becomes a decimal string, so uid 1234 reaches the engine as "1234"; the
            // elapsed value is not forwarded.
            if (Engine != null) Engine.DoFirstVideoFrame(uid.ToString(), 0, width, height);
        }
        public event RemoteVideoFrameEventHandler OnFirstRemoteVideoFrame;

        public delegate void LocalFramePublishedEventHandler(int elapsed);
        private void DoFirstLocalVideoFramePublished(int elapsed) {
            if (OnFirstLocalVideoFramePublished != null) OnFirstLocalVideoFramePublished.Invoke(elapsed);
            // Only the engine call is made with a fixed 0; the elapsed value goes to public
            // subscribers alone.
            if (Engine != null) Engine.DoSendFirstLocalVideoFrame(0);
        }
        public event LocalFramePublishedEventHandler OnFirstLocalVideoFramePublished;
        private void DoFirstLocalAudioFramePublished(int elapsed) {
            if (OnFirstLocalAudioFramePublished != null) OnFirstLocalAudioFramePublished.Invoke(elapsed);
            if (Engine != null) Engine.DoSendFirstLocalAudioFrame();
        }
        public event LocalFramePublishedEventHandler OnFirstLocalAudioFramePublished;

        public delegate void UserJoinedEventHandler(uint uid, int elapsed);
        private void DoUserJoined(uint uid, int elapsed) {
            if (OnUserJoined != null) OnUserJoined.Invoke(uid, elapsed);
            // The engine gets the uid as a string and nothing else; elapsed is dropped.
            if (Engine != null) Engine.DoUserJoined(uid.ToString());
        }
        public event UserJoinedEventHandler OnUserJoined;

        public delegate void UserOfflineEventHandler(uint uid, UserOfflineReasonType reason);
        private void DoUserOffline(uint uid, int reason) {
            if (OnUserOffline != null) OnUserOffline.Invoke(uid, (UserOfflineReasonType)reason);
            // Public subscribers see the reason as UserOfflineReasonType, while the engine gets
            // the raw int.
            if (Engine != null) Engine.DoUserOffline(uid.ToString(), reason);
        }
        public event UserOfflineEventHandler OnUserOffline;

        public delegate void UserMuteEventHandler(uint uid, bool muted);
        private void DoUserMuteVideo(uint uid, bool muted) {
            if (OnUserMuteVideo != null) OnUserMuteVideo.Invoke(uid, muted);
            if (Engine != null) Engine.DoUserMuteVideo(uid.ToString(), muted);
        }
        public event UserMuteEventHandler OnUserMuteVideo;

        public delegate void ApiCallExecutedEventHandler(ErroeCodeType err, string api, string result);
        private void DoApiCallExecuted(int err, string api, string result) {
            if (OnApiCallExecuted != null) OnApiCallExecuted.Invoke((ErroeCodeType)err, api, result);
        }
        public event ApiCallExecutedEventHandler OnApiCallExecuted;

        public delegate void LocalVideoStatsEventHandler(RainAgoraLocalVideoStats stats);
        /// <summary>
        /// Generic over the runtime stats type, like the other stats handlers; a null payload
        /// raises nothing, and the engine is never notified.
        /// </summary>
        private void DoLocalVideoStats<T>(T stats) {
            if (OnLocalVideoStats != null && stats != null) OnLocalVideoStats(new RainAgoraLocalVideoStats(stats));
        }
        public event LocalVideoStatsEventHandler OnLocalVideoStats;

        public delegate void RemoteVideoStatsEventHandler(RainAgoraRemoteVideoStats stats);
        private void DoRemoteVideoStats<T>(T stats) {
            if (OnRemoteVideoStats != null && stats != null) OnRemoteVideoStats(new RainAgoraRemoteVideoStats(stats));
        }
        public event RemoteVideoStatsEventHandler OnRemoteVideoStats;

        public delegate void VoidEventHandler();
        private void DoConnectionLost() {
            if (OnConnectionLost != null) OnConnectionLost.Invoke();
            // Raises the public event first, then tells the engine; neither call takes arguments.
            if (Engine != null) Engine.DoConnectionLost();
        }
        public event VoidEventHandler OnConnectionLost;

        public delegate void LastmileQualityEventHandler(int quality);
        private void DoLastmileQuality(int quality) {
            if (OnLastmileQuality != null) OnLastmileQuality.Invoke(quality);
        }
        public event LastmileQualityEventHandler OnLastmileQuality;

        public delegate void RtmpStreamingStateChangedEventHandler(string url, RtmpStreamPublishState state, RtmpStreamPublishError errCode);
        /// <summary>
        /// Raw state and error codes are cast to their enums only for public subscribers; this
        /// callback never reaches the engine.
        /// </summary>
        private void DoRtmpStreamingStateChanged(string url, int state, int errCode) {
            if (OnRtmpStreamingStateChanged != null) OnRtmpStreamingStateChanged.Invoke(url, (RtmpStreamPublishState)state, (RtmpStreamPublishError)errCode);
        }
        public event RtmpStreamingStateChangedEventHandler OnRtmpStreamingStateChanged;

        /// <summary>
        /// Only the public event is raised; the engine is not told about transcoding updates.
        /// </summary>
        private void DoTranscodingUpdated() {
            if (OnTranscodingUpdated != null) OnTranscodingUpdated.Invoke();
        }
        public event VoidEventHandler OnTranscodingUpdated;

        public delegate void LocalAudioStateChangedEventHandler(LocalAudioStreamState state, LocalAudioStreamError error);
        private void DoLocalAudioStateChanged(int state, int error) {
            if (OnLocalAudioStateChanged != null) OnLocalAudioStateChanged.Invoke((LocalAudioStreamState)state, (LocalAudioStreamError)error);
            if (Engine != null) {
                // Mutes the engine's local audio for states 0 and 3 and unmutes it for 1 and 2.
                // Any other state leaves the engine's mute flag unchanged, while public
                // subscribers still see it.
                switch (state) {
                    case 1:
                    case 2:
                        Engine.DoMuteLocalAudio(false);
                        break;
                    case 0:
                    case 3:
                        Engine.DoMuteLocalAudio(true);
                        break;
                }
            }
        }
        public event LocalAudioStateChangedEventHandler OnLocalAudioStateChanged;

        public delegate void LocalVideoStateChangedEventHandler(LocalVideoStreamState state, LocalVideoStreamError error);
        private void DoLocalVideoStateChanged(int state, int error) {
            if (OnLocalVideoStateChanged != null) OnLocalVideoStateChanged.Invoke((LocalVideoStreamState)state, (LocalVideoStreamError)error);
            if (Engine != null) {
                // Same mapping as local audio: 0 and 3 mute, 1 and 2 unmute, and any other state
                // is not forwarded.
                switch (state) {
                    case 1:
                    case 2:
                        Engine.DoMuteLocalVideo(false);
                        break;
                    case 0:
                    case 3:
                        Engine.DoMuteLocalVideo(true);
                        break;
                }
            }
        }
        public event LocalVideoStateChangedEventHandler OnLocalVideoStateChanged;

        public delegate void RemoteAudioStateChangedEventHandler(uint uid, RemoteAudioState state, RemoteAudioStateReason reason, int elapsed);
        private void DoRemoteAudioStateChanged(uint uid, int state, int reason, int elapsed) {
            if (OnRemoteAudioStateChanged != null) OnRemoteAudioStateChanged.Invoke(uid, (RemoteAudioState)state, (RemoteAudioStateReason)reason, elapsed);
            if (Engine != null) {
                // State 0 reports the remote user's audio as off, 1 and 2 as on, and other states
                // are not forwarded. The reason and elapsed values are not sent to the engine.
                switch (state) {
                    case 0:
                        Engine.DoRemoteAudioStateChanged(uid.ToString(), false);
                        break;
                    case 1:
                    case 2:
                        Engine.DoRemoteAudioStateChanged(uid.ToString(), true);
                        break;
                }
            }
        }
        public event RemoteAudioStateChangedEventHandler OnRemoteAudioStateChanged;

        public delegate void RemoteVideoStateChangedEventHandler(uint uid, RemoteVideoState state, RemoteVideoStateReason reason, int elapsed);
        private void DoRemoteVideoStateChanged(uint uid, int state, int reason, int elapsed) {
            if (OnRemoteVideoStateChanged != null) OnRemoteVideoStateChanged.Invoke(uid, (RemoteVideoState)state, (RemoteVideoStateReason)reason, elapsed);
            if (Engine != null) {
                // Same mapping as remote audio: 0 is off, 1 and 2 are on, and other states are not
                // forwarded to the engine.
                switch (state) {
                    case 0:
                        Engine.DoRemoteVideoStateChanged(uid.ToString(), false);
                        break;
                    case 1:
                    case 2:
                        Engine.DoRemoteVideoStateChanged(uid.ToString(), true);
                        break;
                }
            }
        }
        public event RemoteVideoStateChangedEventHandler OnRemoteVideoStateChanged;

        public delegate void UIdEventHandler(uint uid);
        /// <summary>
        /// Relays the active speaker uid only to public subscribers; the engine is not notified.
        /// </summary>
        private void DoActiveSpeaker(uint uid) {
            if (OnActiveSpeaker != null) OnActiveSpeaker.Invoke(uid);
        }
        public event UIdEventHandler OnActiveSpeaker;

        public delegate void AudioDeviceVolumeChangedEventHandler(MediaDeviceType deviceType, int volume, bool muted);
        private void DoAudioDeviceVolumeChanged(int deviceType, int volume, bool muted) {
            // Public subscribers receive the raw volume before any clamping.
            if (OnAudioDeviceVolumeChanged != null) OnAudioDeviceVolumeChanged.Invoke((MediaDeviceType)deviceType, volume, muted);
            if (Engine != null) {
                // Clamps to 0–255 before scaling, so the result lies in 0–100. For example, 300
                // becomes 255 and then 100, and -5 becomes 0.
                if (volume < 0) volume = 0;
                if (volume > 255) volume = 255;
                // For example, 128 gives 12800 / 255 = 50.19, truncated to 50.
                uint vol = (uint)(volume * 100 / (float)255);
                // Only playout and recording devices are forwarded to the engine; other device
                // types are ignored there.
                switch ((MediaDeviceType)deviceType) {
                    case MediaDeviceType.AUDIO_PLAYOUT_DEVICE:
                        Engine.DoAudioDevicePlayoutVolumeChanged(vol, muted);
                        break;
                    case MediaDeviceType.AUDIO_RECORDING_DEVICE:
                        Engine.DoAudioDeviceCaptureVolumeChanged(vol, muted);
                        break;
                }
            }
        }
        public event AudioDeviceVolumeChangedEventHandler OnAudioDeviceVolumeChanged; 
        #endregion

    }
}
