/*
 * Wraps a callback object whose type is looked up at runtime by name, so the library builds
 * without a compile-time reference to that assembly. The constructor creates the reflected object
 * and subscribes one private Do* method of this class to each of its events, matched by event
 * name. When the reflected object raises an event, the matching Do* method turns raw ints into
 * enums and raw structs into Rain* wrapper objects, then raises this class's public event of the
 * same name. Many Do* methods also forward to Engine when it is set, so Engine must be assigned
 * after construction for that forwarding to happen. Dispose reverses the setup: it drops Engine,
 * detaches the handlers from the reflected object and then calls that object's own Dispose.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Rain.Live.Tencent {
    public class RainTencentRtcCloudCallback : IDisposable {
        /// <summary>
        /// Full type name handed to RainLiveUtils.GetReflectedType. If that lookup returns null,
        /// the constructor throws NotSupportedException, so this string must match the type in the
        /// loaded assembly exactly.
        /// </summary>
        const string CLASSNAME = "Rain.Tencent.TencentRtcCloudCallback";

        #region Interface
        /// <summary>
        /// The reflected callback object. Its events carry the Do* handlers, and Dispose sets it
        /// back to null.
        /// </summary>
        object _instance;
        /// <summary>
        /// Calls RainLiveUtils.GetReflectedType again on every read and keeps nothing between
        /// reads. The constructor reads it three times: once for the null check, once to create the
        /// instance and once to fill CurReflectedType.
        /// </summary>
        internal static Type ReflectedType {
            get {
                return RainLiveUtils.GetReflectedType(CLASSNAME);
            }
        }

        /// <summary>
        /// Holds the Type captured at construction, so that adding handlers, removing handlers and
        /// calling Dispose all work against the same Type as the one _instance was created from.
        /// </summary>
        internal Type CurReflectedType {
            get;
            private set;
        }

        /// <summary>
        /// Order matters here. Engine is cleared first so no forwarding reaches the engine during
        /// teardown, and the handlers are removed before the reflected object is disposed so it no
        /// longer calls back into this object. The empty catch hides every failure. If the
        /// reflected Dispose throws, _instance stays non-null, and a later Dispose call runs the
        /// whole sequence again.
        /// </summary>
        public void Dispose() {
            try {
                Engine = null;
                if (_instance != null) {
                    ClearEvents();
                    // Invokes a public parameterless instance method named Dispose on the
                    // reflected object. If no such method exists, InvokeMember throws, and the
                    // catch below swallows it.
                    CurReflectedType.InvokeMember("Dispose",
                        System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.InvokeMethod | System.Reflection.BindingFlags.Instance,
                        null, _instance, new object[] { });
                    _instance = null;
                }
            } catch { }
        }
        /// <summary>
        /// Optional forwarding target. Each Do* method that forwards checks this for null first, so
        /// while it is null only the public events fire.
        /// </summary>
        internal RainTencentRtcCloud Engine {
            get;
            set;
        }

        /// <summary>
        /// Exposes the reflected object. ClearEventHandler reads it to reach the event fields,
        /// which belong to that object rather than to this wrapper.
        /// </summary>
        internal object Instance {
            get {
                return _instance;
            }
        }

        /// <summary>
        /// Throws NotSupportedException when either the assembly or the named type cannot be found.
        /// Activator.CreateInstance needs a public parameterless constructor on the reflected type
        /// and throws from here if there is none.
        /// </summary>
        public RainTencentRtcCloudCallback() {
            if (RainLiveUtils.ReflectedAssembly == null || ReflectedType == null) {
                throw new NotSupportedException("Tencent is not supported.");
            }
            _instance = Activator.CreateInstance(ReflectedType);
            CurReflectedType = ReflectedType;
            InitEvents();
        }
        #endregion

        #region Event
        /// <summary>
        /// Each line pairs an event name on the reflected type with a method name on this class.
        /// AddEventHandler swallows every failure, so a misspelled name or a signature mismatch
        /// leaves that one event unconnected without any error. A new event therefore needs an
        /// entry here, a matching entry in ClearEvents, a Do* method and a public event. The four
        /// calls that pass a fifth argument target generic Do* methods, which are closed over the
        /// given wrapper's reflected struct type so that their parameters match the event's
        /// delegate.
        /// </summary>
        void InitEvents() {
            if (_instance != null) {
                AddEventHandler(CurReflectedType, "OnAudioEffectFinished", _instance, this, "DoAudioEffectFinished");
                AddEventHandler(CurReflectedType, "OnCameraDidReady", _instance, this, "DoCameraDidReady");
                AddEventHandler(CurReflectedType, "OnConnectionLost", _instance, this, "DoConnectionLost");
                AddEventHandler(CurReflectedType, "OnConnectionRecovery", _instance, this, "DoConnectionRecovery");
                AddEventHandler(CurReflectedType, "OnConnectOtherRoom", _instance, this, "DoConnectOtherRoom");
                AddEventHandler(CurReflectedType, "OnDeviceChange", _instance, this, "DoDeviceChange");
                AddEventHandler(CurReflectedType, "OnDisconnectOtherRoom", _instance, this, "DoDisconnectOtherRoom");
                AddEventHandler(CurReflectedType, "OnEnterRoom", _instance, this, "DoEnterRoom");
                AddEventHandler(CurReflectedType, "OnError", _instance, this, "DoError");
                AddEventHandler(CurReflectedType, "OnExitRoom", _instance, this, "DoExitRoom");
                AddEventHandler(CurReflectedType, "OnFirstAudioFrame", _instance, this, "DoFirstAudioFrame");
                AddEventHandler(CurReflectedType, "OnFirstVideoFrame", _instance, this, "DoFirstVideoFrame");
                AddEventHandler(CurReflectedType, "OnMicDidReady", _instance, this, "DoMicDidReady");
                AddEventHandler(CurReflectedType, "OnMissCustomCmdMsg", _instance, this, "DoMissCustomCmdMsg");
                // Example: DoNetworkQuality<T> becomes DoNetworkQuality<X>, where X is
                // RainTencentRTCQualityInfo.ReflectedType. Its signature (X, X[], uint) can then
                // bind to the reflected event's delegate. If X is null, MakeGenericMethod throws
                // and this event stays unconnected.
                AddEventHandler(CurReflectedType, "OnNetworkQuality", _instance, this, "DoNetworkQuality", RainTencentRTCQualityInfo.ReflectedType);
                AddEventHandler(CurReflectedType, "OnPlayBGMBegin", _instance, this, "DoPlayBGMBegin");
                AddEventHandler(CurReflectedType, "OnPlayBGMComplete", _instance, this, "DoPlayBGMComplete");
                AddEventHandler(CurReflectedType, "OnPlayBGMProgress", _instance, this, "DoPlayBGMProgress");
                AddEventHandler(CurReflectedType, "OnRecvCustomCmdMsg", _instance, this, "DoRecvCustomCmdMsg");
                AddEventHandler(CurReflectedType, "OnRecvSEIMsg", _instance, this, "DoRecvSEIMsg");
                AddEventHandler(CurReflectedType, "OnRemoteUserEnterRoom", _instance, this, "DoRemoteUserEnterRoom");
                AddEventHandler(CurReflectedType, "OnRemoteUserLeaveRoom", _instance, this, "DoRemoteUserLeaveRoom");
                AddEventHandler(CurReflectedType, "OnScreenCaptureCovered", _instance, this, "DoScreenCaptureCovered");
                AddEventHandler(CurReflectedType, "OnScreenCapturePaused", _instance, this, "DoScreenCapturePaused");
                AddEventHandler(CurReflectedType, "OnScreenCaptureResumed", _instance, this, "DoScreenCaptureResumed");
                AddEventHandler(CurReflectedType, "OnScreenCaptureStarted", _instance, this, "DoScreenCaptureStarted");
                AddEventHandler(CurReflectedType, "OnScreenCaptureStoped", _instance, this, "DoScreenCaptureStoped");
                AddEventHandler(CurReflectedType, "OnSendFirstLocalAudioFrame", _instance, this, "DoSendFirstLocalAudioFrame");
                AddEventHandler(CurReflectedType, "OnSendFirstLocalVideoFrame", _instance, this, "DoSendFirstLocalVideoFrame");
                AddEventHandler(CurReflectedType, "OnSetMixTranscodingConfig", _instance, this, "DoSetMixTranscodingConfig");
                AddEventHandler(CurReflectedType, "OnSpeedTest", _instance, this, "DoSpeedTest", RainTencentRTCSpeedTestResult.ReflectedType);
                AddEventHandler(CurReflectedType, "OnStartPublishCDNStream", _instance, this, "DoStartPublishCDNStream");
                AddEventHandler(CurReflectedType, "OnStartPublishing", _instance, this, "DoStartPublishing");
                AddEventHandler(CurReflectedType, "OnStatistics", _instance, this, "DoStatistics", RainTencentRTCStatistics.ReflectedType);
                AddEventHandler(CurReflectedType, "OnStopPublishCDNStream", _instance, this, "DoStopPublishCDNStream");
                AddEventHandler(CurReflectedType, "OnStopPublishing", _instance, this, "DoStopPublishing");
                AddEventHandler(CurReflectedType, "OnSwitchRole", _instance, this, "DoSwitchRole");
                AddEventHandler(CurReflectedType, "OnTestMicVolume", _instance, this, "DoTestMicVolume");
                AddEventHandler(CurReflectedType, "OnTestSpeakerVolume", _instance, this, "DoTestSpeakerVolume");
                AddEventHandler(CurReflectedType, "OnTryToReconnect", _instance, this, "DoTryToReconnect");
                AddEventHandler(CurReflectedType, "OnUserAudioAvailable", _instance, this, "DoUserAudioAvailable");
                AddEventHandler(CurReflectedType, "OnUserSubStreamAvailable", _instance, this, "DoUserSubStreamAvailable");
                AddEventHandler(CurReflectedType, "OnUserVideoAvailable", _instance, this, "DoUserVideoAvailable");
                AddEventHandler(CurReflectedType, "OnUserVoiceVolume", _instance, this, "DoUserVoiceVolume", RainTencentRTCVolumeInfo.ReflectedType);
                AddEventHandler(CurReflectedType, "OnWarning", _instance, this, "DoWarning");
                AddEventHandler(CurReflectedType, "OnSwitchRoom", _instance, this, "DoSwitchRoom");
                AddEventHandler(CurReflectedType, "OnAudioDeviceCaptureVolumeChanged", _instance, this, "DoAudioDeviceCaptureVolumeChanged");
                AddEventHandler(CurReflectedType, "OnAudioDevicePlayoutVolumeChanged", _instance, this, "DoAudioDevicePlayoutVolumeChanged");
            }
        }

        /// <summary>
        /// Passes this rather than _instance; ClearEventHandler swaps in Instance before reading
        /// fields. The lookups run against CurReflectedType, so only the reflected object's events
        /// are emptied, and subscribers to this class's own public events stay attached. Every
        /// delegate in each field is removed, including any that code other than InitEvents added.
        /// When _instance is null, each field read throws inside ClearEventHandler and is ignored.
        /// </summary>
        internal void ClearEvents() {
            ClearEventHandler(CurReflectedType, "OnAudioEffectFinished", this);
            ClearEventHandler(CurReflectedType, "OnCameraDidReady", this);
            ClearEventHandler(CurReflectedType, "OnConnectionLost", this);
            ClearEventHandler(CurReflectedType, "OnConnectionRecovery", this);
            ClearEventHandler(CurReflectedType, "OnConnectOtherRoom", this);
            ClearEventHandler(CurReflectedType, "OnDeviceChange", this);
            ClearEventHandler(CurReflectedType, "OnDisconnectOtherRoom", this);
            ClearEventHandler(CurReflectedType, "OnEnterRoom", this);
            ClearEventHandler(CurReflectedType, "OnError", this);
            ClearEventHandler(CurReflectedType, "OnExitRoom", this);
            ClearEventHandler(CurReflectedType, "OnFirstAudioFrame", this);
            ClearEventHandler(CurReflectedType, "OnFirstVideoFrame", this);
            ClearEventHandler(CurReflectedType, "OnMicDidReady", this);
            ClearEventHandler(CurReflectedType, "OnMissCustomCmdMsg", this);
            ClearEventHandler(CurReflectedType, "OnNetworkQuality", this);
            ClearEventHandler(CurReflectedType, "OnPlayBGMBegin", this);
            ClearEventHandler(CurReflectedType, "OnPlayBGMComplete", this);
            ClearEventHandler(CurReflectedType, "OnPlayBGMProgress", this);
            ClearEventHandler(CurReflectedType, "OnRecvCustomCmdMsg", this);
            ClearEventHandler(CurReflectedType, "OnRecvSEIMsg", this);
            ClearEventHandler(CurReflectedType, "OnRemoteUserEnterRoom", this);
            ClearEventHandler(CurReflectedType, "OnRemoteUserLeaveRoom", this);
            ClearEventHandler(CurReflectedType, "OnScreenCaptureCovered", this);
            ClearEventHandler(CurReflectedType, "OnScreenCapturePaused", this);
            ClearEventHandler(CurReflectedType, "OnScreenCaptureResumed", this);
            ClearEventHandler(CurReflectedType, "OnScreenCaptureStarted", this);
            ClearEventHandler(CurReflectedType, "OnScreenCaptureStoped", this);
            ClearEventHandler(CurReflectedType, "OnSendFirstLocalAudioFrame", this);
            ClearEventHandler(CurReflectedType, "OnSendFirstLocalVideoFrame", this);
            ClearEventHandler(CurReflectedType, "OnSetMixTranscodingConfig", this);
            ClearEventHandler(CurReflectedType, "OnSpeedTest", this);
            ClearEventHandler(CurReflectedType, "OnStartPublishCDNStream", this);
            ClearEventHandler(CurReflectedType, "OnStartPublishing", this);
            ClearEventHandler(CurReflectedType, "OnStatistics", this);
            ClearEventHandler(CurReflectedType, "OnStopPublishCDNStream", this);
            ClearEventHandler(CurReflectedType, "OnStopPublishing", this);
            ClearEventHandler(CurReflectedType, "OnSwitchRole", this);
            ClearEventHandler(CurReflectedType, "OnTestMicVolume", this);
            ClearEventHandler(CurReflectedType, "OnTestSpeakerVolume", this);
            ClearEventHandler(CurReflectedType, "OnTryToReconnect", this);
            ClearEventHandler(CurReflectedType, "OnUserAudioAvailable", this);
            ClearEventHandler(CurReflectedType, "OnUserSubStreamAvailable", this);
            ClearEventHandler(CurReflectedType, "OnUserVideoAvailable", this);
            ClearEventHandler(CurReflectedType, "OnUserVoiceVolume", this);
            ClearEventHandler(CurReflectedType, "OnWarning", this);
            ClearEventHandler(CurReflectedType, "OnSwitchRoom", this);
            ClearEventHandler(CurReflectedType, "OnAudioDeviceCaptureVolumeChanged", this);
            ClearEventHandler(CurReflectedType, "OnAudioDevicePlayoutVolumeChanged", this);
        }
        /// <summary>
        /// Binds a delegate of the event's handler type to the named method on sourceInstance, then
        /// attaches it to targetInstance. If the event is unknown, GetEvent returns null and the
        /// next line throws. If no method fits the delegate signature, CreateDelegate throws. Both
        /// are swallowed.
        /// </summary>
        static void AddEventHandler(Type targetType, string targetEventName,
            object targetInstance, object sourceInstance, string sourceMethodName) {
            try {
                var ei = targetType.GetEvent(targetEventName);
                var del = Delegate.CreateDelegate(ei.EventHandlerType, sourceInstance, sourceMethodName);
                ei.AddEventHandler(targetInstance, del);
            } catch { }
        }
        /// <summary>
        /// Looks only for a non-public instance method. The name must be unique on this class,
        /// because GetMethod throws on an ambiguous match. MakeGenericMethod closes the open method
        /// over T, and the closed method must match the event's delegate type exactly, or
        /// CreateDelegate throws and the catch hides it.
        /// </summary>
        static void AddEventHandler(Type targetType, string targetEventName,
            object targetInstance, object sourceInstance, string sourceMethodName, Type T) {
            try {
                var ei = targetType.GetEvent(targetEventName);
                var mi = sourceInstance.GetType().GetMethod(sourceMethodName, System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
                mi = mi.MakeGenericMethod(T);
                var del = Delegate.CreateDelegate(ei.EventHandlerType, sourceInstance, mi);
                ei.AddEventHandler(targetInstance, del);
            } catch { }
        }
        /// <summary>
        /// Removes handlers by reading the field that shares the event's name and holds its current
        /// delegate chain, then removing each entry of the invocation list one by one through the
        /// event's remove accessor. This only works for events backed by a same-named field; an
        /// event with custom accessors has no such field and is left untouched.
        /// </summary>
        static void ClearEventHandler(Type targetType, string targetEventName,
            object targetInstance) {
            try {
                if (targetInstance is RainTencentRtcCloudCallback) targetInstance = (targetInstance as RainTencentRtcCloudCallback).Instance; // the fields are the bridge object's
                var ei = targetType.GetEvent(targetEventName);
                var fi = targetType.GetField(targetEventName, System.Reflection.BindingFlags.Public
                    | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static
                    | System.Reflection.BindingFlags.Instance);
                // With no backing field there is no invocation list to walk, so nothing is removed
                // for this event.
                if (fi == null) return;
                var fv = fi.GetValue(targetInstance);
                if (fv != null && fv is Delegate) {
                    var dels = (fv as Delegate).GetInvocationList();
                    if (dels != null && dels.Length > 0) {
                        foreach (Delegate del in dels) {
                            ei.RemoveEventHandler(targetInstance, del);
                        }
                    }
                }
            } catch { }
        }
        private void DoAudioEffectFinished(int effectId, int code) {
            OnAudioEffectFinished?.Invoke(effectId, code);
        }

        /// <summary>
        /// A ready camera also clears the engine's local video mute.
        /// </summary>
        private void DoCameraDidReady() {
            OnCameraDidReady?.Invoke();
            if (Engine != null) {
                Engine.DoMuteLocalVideo(false);
            }
        }

        private void DoConnectionLost() {
            OnConnectionLost?.Invoke();
            if (Engine != null) {
                Engine.DoConnectionLost();
            }
        }

        private void DoConnectionRecovery() {
            OnConnectionRecovery?.Invoke();
        }

        private void DoConnectOtherRoom(string userId, int errCode, string errMsg) {
            // The casts do not check the value. An int that matches no enum member passes through
            // as an unnamed enum value.
            OnConnectOtherRoom?.Invoke(userId, (TXLiteAVError)errCode, errMsg);
        }

        private void DoDeviceChange(string deviceId, int type, int state) {
            OnDeviceChange?.Invoke(deviceId, (TRTCDeviceType)type, (TRTCDeviceState)state);
        }

        private void DoDisconnectOtherRoom(int errCode, string errMsg) {
            OnDisconnectOtherRoom?.Invoke((TXLiteAVError)errCode, errMsg);
        }

        /// <summary>
        /// The raw result is passed on unchanged to subscribers. The engine call takes no arguments
        /// and runs whatever result arrived.
        /// </summary>
        private void DoEnterRoom(int result) {
            OnEnterRoom?.Invoke(result);
            if (Engine != null) {
                Engine.DoJoinChannelSuccess();
            }
        }

        /// <summary>
        /// arg is passed through as a raw pointer without being read here. The engine receives the
        /// int code, while subscribers receive the enum.
        /// </summary>
        private void DoError(int errCode, string errMsg, IntPtr arg) {
            OnError?.Invoke((TXLiteAVError)errCode, errMsg, arg);
            if (Engine != null) {
                Engine.DoError(errCode, errMsg);
            }
        }

        private void DoExitRoom(int reason) {
            OnExitRoom?.Invoke(reason);
            if (Engine != null) {
                Engine.DoLeaveChannel();
            }
        }

        /// <summary>
        /// The engine's local audio unmute runs only when userId is null or empty. For any other
        /// user id, only the public event fires.
        /// </summary>
        private void DoFirstAudioFrame(string userId) {
            OnFirstAudioFrame?.Invoke(userId);
            if (Engine != null && string.IsNullOrEmpty(userId)) {
                Engine.DoMuteLocalAudio(false);
            }
        }

        /// <summary>
        /// The local video unmute needs both an empty userId and the big stream type; a sub-stream
        /// frame with an empty id does not trigger it. DoFirstVideoFrame is forwarded for every
        /// call, with the raw int stream type.
        /// </summary>
        private void DoFirstVideoFrame(string userId, int streamType, int width, int height) {
            OnFirstVideoFrame?.Invoke(userId, (TRTCVideoStreamType)streamType, width, height);
            if (Engine != null) {
                if (string.IsNullOrEmpty(userId) && streamType == (int)TRTCVideoStreamType.TRTCVideoStreamTypeBig) {
                    Engine.DoMuteLocalVideo(false);
                }
                Engine.DoFirstVideoFrame(userId, streamType, width, height);
            }
        }

        private void DoMicDidReady() {
            OnMicDidReady?.Invoke();
            if (Engine != null) {
                Engine.DoMuteLocalAudio(false);
            }
        }

        private void DoMissCustomCmdMsg(string userId, int cmdId, int errCode, int missed) {
            OnMissCustomCmdMsg?.Invoke(userId, cmdId, errCode, missed);
        }

        /// <summary>
        /// Does no work unless someone has subscribed to OnNetworkQuality. The output array always
        /// has remoteQualityCount slots, and slots stay null where the source element is null or
        /// remoteQuality is null. remoteQuality must hold at least remoteQualityCount elements, or
        /// indexing throws. Example: count 3 with [a, null, c] gives [wrap(a), null, wrap(c)]. When
        /// T is a struct, every null check on T is true, so each element is wrapped.
        /// </summary>
        private void DoNetworkQuality<T>(T localQuality, T[] remoteQuality, uint remoteQualityCount) {
            if (OnNetworkQuality != null) {
                RainTencentRTCQualityInfo _localQuality = null;
                if (localQuality != null) {
                    _localQuality = new RainTencentRTCQualityInfo(localQuality);
                }
                RainTencentRTCQualityInfo[] _remoteQuality = new RainTencentRTCQualityInfo[remoteQualityCount];
                if (remoteQualityCount > 0 && remoteQuality != null) {
                    for (int i = 0; i < remoteQualityCount; i++) {
                        if (remoteQuality[i] != null) {
                            _remoteQuality[i] = new RainTencentRTCQualityInfo(remoteQuality[i]);
                        }
                    }
                }
                // Invoked directly rather than with ?., because the null check above already
                // guards it.
                OnNetworkQuality(_localQuality, _remoteQuality, remoteQualityCount);
            }
        }

        /// <summary>
        /// errCode is only cast, so subscribers receive it as a TXLiteAVError.
        /// </summary>
        private void DoPlayBGMBegin(int errCode) {
            OnPlayBGMBegin?.Invoke((TXLiteAVError)errCode);
        }

        private void DoPlayBGMComplete(int errCode) {
            OnPlayBGMComplete?.Invoke((TXLiteAVError)errCode);
        }

        private void DoPlayBGMProgress(uint progressMS, uint durationMS) {
            OnPlayBGMProgress?.Invoke(progressMS, durationMS);
        }

        /// <summary>
        /// The byte array and its size arrive as separate values and are passed on as given.
        /// Nothing here checks msgSize against msg.Length.
        /// </summary>
        private void DoRecvCustomCmdMsg(string userId, int cmdID, uint seq, byte[] msg, uint msgSize) {
            OnRecvCustomCmdMsg?.Invoke(userId, cmdID, seq, msg, msgSize);
        }

        private void DoRecvSEIMsg(string userId, byte[] message, uint msgSize) {
            OnRecvSEIMsg?.Invoke(userId, message, msgSize);
        }

        /// <summary>
        /// Forwarded to the engine as a user-joined notification, with the same userId.
        /// </summary>
        private void DoRemoteUserEnterRoom(string userId) {
            OnRemoteUserEnterRoom?.Invoke(userId);
            if (Engine != null) {
                Engine.DoUserJoined(userId);
            }
        }

        /// <summary>
        /// The reason code is forwarded unchanged to both the event and the engine.
        /// </summary>
        private void DoRemoteUserLeaveRoom(string userId, int reason) {
            OnRemoteUserLeaveRoom?.Invoke(userId, reason);
            if (Engine != null) {
                Engine.DoUserOffline(userId, reason);
            }
        }

        private void DoScreenCaptureCovered() {
            OnScreenCaptureCovered?.Invoke();
        }

        private void DoScreenCapturePaused(int reason) {
            OnScreenCapturePaused?.Invoke(reason);
        }

        private void DoScreenCaptureResumed(int reason) {
            OnScreenCaptureResumed?.Invoke(reason);
        }

        private void DoScreenCaptureStarted() {
            OnScreenCaptureStarted?.Invoke();
            if (Engine != null) {
                Engine.DoScreenCaptureStarted();
            }
        }

        /// <summary>
        /// The reason is forwarded unchanged, and no enum cast is applied.
        /// </summary>
        private void DoScreenCaptureStoped(int reason) {
            OnScreenCaptureStoped?.Invoke(reason);
            if (Engine != null) {
                Engine.DoScreenCaptureStoped(reason);
            }
        }

        private void DoSendFirstLocalAudioFrame() {
            OnSendFirstLocalAudioFrame?.Invoke();
            if (Engine != null) {
                Engine.DoSendFirstLocalAudioFrame();
            }
        }

        /// <summary>
        /// Subscribers receive the enum, while the engine receives the raw int.
        /// </summary>
        private void DoSendFirstLocalVideoFrame(int streamType) {
            OnSendFirstLocalVideoFrame?.Invoke((TRTCVideoStreamType)streamType);
            if (Engine != null) {
                Engine.DoSendFirstLocalVideoFrame(streamType);
            }
        }

        private void DoSetMixTranscodingConfig(int errCode, string errMsg) {
            OnSetMixTranscodingConfig?.Invoke(errCode, errMsg);
        }

        /// <summary>
        /// Only subscribers are notified; nothing goes to Engine. A null result is dropped
        /// entirely, so the progress counts for that call are lost too. For a struct T, the null
        /// check always passes.
        /// </summary>
        private void DoSpeedTest<T>(T currentResult, uint finishedCount, uint totalCount) {
            if (currentResult != null) {
                OnSpeedTest?.Invoke(new RainTencentRTCSpeedTestResult(currentResult), finishedCount, totalCount);
            }
        }

        private void DoStartPublishCDNStream(int errCode, string errMsg) {
            OnStartPublishCDNStream?.Invoke(errCode, errMsg);
        }

        private void DoStartPublishing(int errCode, string errMsg) {
            OnStartPublishing?.Invoke(errCode, errMsg);
        }

        /// <summary>
        /// Wraps the reflected statistics struct for subscribers only. A null value raises nothing.
        /// </summary>
        private void DoStatistics<T>(T statis) {
            if (statis != null) {
                OnStatistics?.Invoke(new RainTencentRTCStatistics(statis));
            }
        }

        private void DoStopPublishCDNStream(int errCode, string errMsg) {
            OnStopPublishCDNStream?.Invoke(errCode, errMsg);
        }

        private void DoStopPublishing(int errCode, string errMsg) {
            OnStopPublishing?.Invoke(errCode, errMsg);
        }

        /// <summary>
        /// errCode is cast to TXLiteAVError; the message passes through unchanged.
        /// </summary>
        private void DoSwitchRole(int errCode, string errMsg) {
            OnSwitchRole?.Invoke((TXLiteAVError)errCode, errMsg);
        }

        /// <summary>
        /// The uint volume is cast to int for the engine, unchecked by default. Example: 4294967295
        /// arrives as -1, while values up to int.MaxValue keep their value.
        /// </summary>
        private void DoTestMicVolume(uint volume) {
            OnTestMicVolume?.Invoke(volume);
            if (Engine != null) {
                Engine.DoTestMicVolume((int)volume);
            }
        }

        private void DoTestSpeakerVolume(uint volume) {
            OnTestSpeakerVolume?.Invoke(volume);
            if (Engine != null) {
                Engine.DoTestSpeakerVolume((int)volume);
            }
        }

        private void DoTryToReconnect() {
            OnTryToReconnect?.Invoke();
        }

        /// <summary>
        /// The availability flag goes to the engine unchanged as a remote audio state change.
        /// </summary>
        private void DoUserAudioAvailable(string userId, bool available) {
            OnUserAudioAvailable?.Invoke(userId, available);
            if (Engine != null) {
                Engine.DoRemoteAudioStateChanged(userId, available);
            }
        }

        private void DoUserSubStreamAvailable(string userId, bool available) {
            OnUserSubStreamAvailable?.Invoke(userId, available);
        }

        /// <summary>
        /// Two engine calls with opposite flags. Example: available=false sends
        /// DoRemoteVideoStateChanged(id, false), then DoUserMuteVideo(id, true).
        /// </summary>
        private void DoUserVideoAvailable(string userId, bool available) {
            OnUserVideoAvailable?.Invoke(userId, available);
            if (Engine != null) {
                Engine.DoRemoteVideoStateChanged(userId, available);
                Engine.DoUserMuteVideo(userId,!available);
            }
        }

        /// <summary>
        /// The wrapping runs if there is either a subscriber or an engine. Subscribers get every
        /// slot, including nulls, along with the original count. The engine gets only non-null
        /// entries whose Volume is above zero or whose UserId is empty, plus the count after
        /// filtering. Example: [("", 0), ("a", 0), ("b", 30)] gives subscribers all three and gives
        /// the engine [("", 0), ("b", 30)] with count 2. userVolumes must hold at least
        /// userVolumesCount elements.
        /// </summary>
        private void DoUserVoiceVolume<T>(T[] userVolumes, uint userVolumesCount, uint totalVolume) {
            if (OnUserVoiceVolume != null || Engine != null) {
                RainTencentRTCVolumeInfo[] _userVolumes = new RainTencentRTCVolumeInfo[userVolumesCount];
                if (userVolumesCount > 0 && userVolumes != null) {
                    for (int i = 0; i < userVolumesCount; i++) {
                        if (userVolumes[i] != null) {
                            _userVolumes[i] = new RainTencentRTCVolumeInfo(userVolumes[i]);
                        }
                    }
                }
                OnUserVoiceVolume?.Invoke(_userVolumes, userVolumesCount, totalVolume);
                if (Engine != null) {
                    List<RainRtcVolumeInfo> volumeList = new List<RainRtcVolumeInfo>();
                    if (_userVolumes.Length > 0) {
                        for (int i = 0; i < _userVolumes.Length; i++) {
                            if (_userVolumes[i] != null) {
                                // An entry with an empty UserId is kept even at zero volume, while
                                // named users at zero are dropped.
                                if (_userVolumes[i].Volume > 0 || string.IsNullOrEmpty(_userVolumes[i].UserId)) {
                                    volumeList.Add(new RainRtcVolumeInfo(_userVolumes[i].UserId, _userVolumes[i].Volume));
                                }
                            }
                        }
                    }
                    if (Engine != null) {
                        // totalVolume is cast from uint to int unchecked, so values above
                        // int.MaxValue become negative.
                        Engine.DoAudioVolumeIndication(volumeList.ToArray(), (uint)volumeList.Count, (int)totalVolume);
                    }
                }
            }
        }

        /// <summary>
        /// Subscribers receive the enum and the raw pointer, while the engine receives only the int
        /// code and the message.
        /// </summary>
        private void DoWarning(int warningCode, string warningMsg, IntPtr arg) {
            OnWarning?.Invoke((TXLiteAVWarning)warningCode, warningMsg, arg);
            if (Engine != null) {
                Engine.DoWarning(warningCode, warningMsg);
            }
        }

        /// <summary>
        /// Like DoSwitchRole, this reports to subscribers only and never reaches Engine.
        /// </summary>
        private void DoSwitchRoom(int errCode, string errMsg) {
            OnSwitchRoom?.Invoke((TXLiteAVError)errCode, errMsg);
        }

        /// <summary>
        /// Both the volume and the muted flag go unchanged to the event and to the engine.
        /// </summary>
        private void DoAudioDeviceCaptureVolumeChanged(uint volume, bool muted) {
            OnAudioDeviceCaptureVolumeChanged?.Invoke(volume, muted);
            if (Engine != null) {
                Engine.DoAudioDeviceCaptureVolumeChanged(volume, muted);
            }
        }

        private void DoAudioDevicePlayoutVolumeChanged(uint volume, bool muted) {
            OnAudioDevicePlayoutVolumeChanged?.Invoke(volume, muted);
            if (Engine != null) {
                Engine.DoAudioDevicePlayoutVolumeChanged(volume, muted);
            }
        }

        #endregion

        #region Event Handler
        /// <summary>
        /// Signatures of the public events below. Where the Do* handlers receive raw ints, these
        /// take the matching enum or wrapper types.
        /// </summary>
        public delegate void VoidEventHandler();
        public delegate void UserIdEventHandler(string userId);
        public delegate void EnterRoomEventHandler(int result);
        public delegate void WarningEventHandler(TXLiteAVWarning warningCode, string warningMsg, System.IntPtr arg);
        public delegate void ErrorEventHandler(TXLiteAVError errCode, string errMsg, System.IntPtr arg);
        public delegate void ReasonEventHandler(int reason);
        public delegate void ConnectOtherRoomEventHandler(string userId, TXLiteAVError errCode, string errMsg);
        public delegate void ErrorMsgEventHandler(TXLiteAVError errCode, string errMsg);
        public delegate void UserReasonEventHandler(string userId, int reason);
        public delegate void UserVoiceVolumeEventHandler(RainTencentRTCVolumeInfo[] userVolumes, uint userVolumesCount,
            uint totalVolume);
        public delegate void NetworkQualityEventHandler(RainTencentRTCQualityInfo localQuality,
            RainTencentRTCQualityInfo[] remoteQuality, uint remoteQualityCount);
        public delegate void StatisticsEventHandler(RainTencentRTCStatistics statis);
        public delegate void FirstVideoFrameEventHandler(string userId, TRTCVideoStreamType streamType, int width, int height);
        public delegate void UserAvailableEventHandler(string userId, bool available);
        public delegate void SpeedTestEventHandler(RainTencentRTCSpeedTestResult currentResult,
            uint finishedCount, uint totalCount);
        public delegate void RecvSEIMsgEventHandler(string userId, byte[] message, uint msgSize);
        public delegate void RecvCustomCmdMsgEventHandler(string userId, int cmdID, uint seq, byte[] msg, uint msgSize);
        public delegate void MissCustomCmdMsgEventHandler(string userId, int cmdId, int errCode, int missed);
        public delegate void SendFirstLocalVideoFrameEventHandler(TRTCVideoStreamType streamType);
        public delegate void IntErrorMsgEventHandler(int errCode, string errMsg);
        public delegate void PlayBGMProgressEventHandler(uint progressMS, uint durationMS);
        public delegate void ErrorCodeEventHandler(TXLiteAVError errCode);
        public delegate void AudioEffectFinishedEventHandler(int effectId, int code);
        public delegate void DeviceChangeEventHandler(string deviceId, TRTCDeviceType type, TRTCDeviceState state);
        public delegate void AudioDeviceVolumeChangedEventHandler(uint volume, bool muted);
        public delegate void VolumeEventHandler(uint volume);
        #endregion

        #region Events
        /// <summary>
        /// Public events named after the reflected events. Dispose never clears them, so their
        /// subscribers stay attached after the reflected object is gone; from then on nothing
        /// raises them through the Do* path.
        /// </summary>
        public event AudioEffectFinishedEventHandler OnAudioEffectFinished;
        public event VoidEventHandler OnCameraDidReady;
        public event VoidEventHandler OnConnectionLost;
        public event VoidEventHandler OnConnectionRecovery;
        public event ConnectOtherRoomEventHandler OnConnectOtherRoom;
        public event DeviceChangeEventHandler OnDeviceChange;
        public event ErrorMsgEventHandler OnDisconnectOtherRoom;
        public event EnterRoomEventHandler OnEnterRoom;
        public event ErrorEventHandler OnError;
        public event ReasonEventHandler OnExitRoom;
        public event UserIdEventHandler OnFirstAudioFrame;
        public event FirstVideoFrameEventHandler OnFirstVideoFrame;
        public event VoidEventHandler OnMicDidReady;
        public event MissCustomCmdMsgEventHandler OnMissCustomCmdMsg;
        public event NetworkQualityEventHandler OnNetworkQuality;
        public event ErrorCodeEventHandler OnPlayBGMBegin;
        public event ErrorCodeEventHandler OnPlayBGMComplete;
        public event PlayBGMProgressEventHandler OnPlayBGMProgress;
        public event RecvCustomCmdMsgEventHandler OnRecvCustomCmdMsg;
        public event RecvSEIMsgEventHandler OnRecvSEIMsg;
        public event UserIdEventHandler OnRemoteUserEnterRoom;
        public event UserReasonEventHandler OnRemoteUserLeaveRoom;
        public event VoidEventHandler OnScreenCaptureCovered;
        public event ReasonEventHandler OnScreenCapturePaused;
        public event ReasonEventHandler OnScreenCaptureResumed;
        public event VoidEventHandler OnScreenCaptureStarted;
        public event ReasonEventHandler OnScreenCaptureStoped;
        public event VoidEventHandler OnSendFirstLocalAudioFrame;
        public event SendFirstLocalVideoFrameEventHandler OnSendFirstLocalVideoFrame;
        public event IntErrorMsgEventHandler OnSetMixTranscodingConfig;
        public event SpeedTestEventHandler OnSpeedTest;
        public event IntErrorMsgEventHandler OnStartPublishCDNStream;
        public event IntErrorMsgEventHandler OnStartPublishing;
        public event StatisticsEventHandler OnStatistics;
        public event IntErrorMsgEventHandler OnStopPublishCDNStream;
        public event IntErrorMsgEventHandler OnStopPublishing;
        public event ErrorMsgEventHandler OnSwitchRole;
        public event VolumeEventHandler OnTestMicVolume;
        public event VolumeEventHandler OnTestSpeakerVolume;
        public event VoidEventHandler OnTryToReconnect;
        public event UserAvailableEventHandler OnUserAudioAvailable;
        public event UserAvailableEventHandler OnUserSubStreamAvailable;
        public event UserAvailableEventHandler OnUserVideoAvailable;
        /// <summary>
        /// Receives the full wrapped array with null slots left in place, unlike the filtered list
        /// sent to Engine.
        /// </summary>
        public event UserVoiceVolumeEventHandler OnUserVoiceVolume;
        public event WarningEventHandler OnWarning;
        public event ErrorMsgEventHandler OnSwitchRoom;
        public event AudioDeviceVolumeChangedEventHandler OnAudioDeviceCaptureVolumeChanged;
        public event AudioDeviceVolumeChangedEventHandler OnAudioDevicePlayoutVolumeChanged;
        #endregion
    }
}
