using System;
using System.Reflection;
namespace Rain.Live.Tencent {
    /// <summary>
    /// The app engine over the Tencent bridge. It takes over a RainTencentRtcCloudCallback: the
    /// callback forwards the SDK callbacks here, and the room calls go to the callback's bridge
    /// object by reflection. Disposing the engine disposes the callback.
    /// </summary>
    public class RainTencentRtcCloud : RainRtcEngine {
        private readonly RainTencentRtcCloudCallback _callback;
        private readonly uint _sdkAppId;

        public RainTencentRtcCloud(RainTencentRtcCloudCallback callback, uint sdkAppId) {
            _callback = callback;
            _sdkAppId = sdkAppId;
            _callback.Engine = this;
        }

        /// <summary>
        /// channel is the room id, token the user signature. The SDK answers with its enter-room
        /// callback, which raises Joined.
        /// </summary>
        public override bool JoinChannel(string channel, string userId, string token) {
            return Invoke("EnterRoom", _sdkAppId, userId, token, channel);
        }

        public override bool LeaveChannel() {
            return Invoke("ExitRoom");
        }

        /// <summary>
        /// The SDK reports no callback for the local mute, so the state is kept here once the
        /// call is made.
        /// </summary>
        public override bool MuteLocalAudio(bool mute) {
            if (!Invoke("MuteLocalAudio", mute)) return false;
            DoMuteLocalAudio(mute);
            return true;
        }

        public override void Dispose() {
            _callback.Dispose();
        }

        // Screen sharing is not used by the program yet.
        internal void DoScreenCaptureStarted() { }
        internal void DoScreenCaptureStoped(int reason) { }

        /// <summary>
        /// The SDK's room calls return nothing; false means the call could not be made, for
        /// example after Dispose.
        /// </summary>
        private bool Invoke(string method, params object[] args) {
            try {
                _callback.CurReflectedType.InvokeMember(method, BindingFlags.InvokeMethod | BindingFlags.Public | BindingFlags.Instance, null, _callback.Instance, args);
                return true;
            } catch {
                return false;
            }
        }
    }
}
