using System;
using System.Reflection;
namespace Rain.Live.Agora {
    /// <summary>
    /// The app engine over the Agora bridge. It takes over a RainAgoraRtcEngineContext: the context
    /// forwards the SDK callbacks here, and the calls go to the context's bridge object by
    /// reflection. Disposing the engine disposes the context.
    /// </summary>
    public class RainAgoraRtcEngine : RainRtcEngine {
        // Read by the context's volume handler to feed the device test meters; no device test is
        // started in the program, so they stay false.
        internal bool _TestingMic;
        internal bool _TestingSpeaker;

        private readonly RainAgoraRtcEngineContext _context;

        public RainAgoraRtcEngine(RainAgoraRtcEngineContext context) {
            _context = context;
            _context.Engine = this;
        }

        /// <summary>
        /// userId is the decimal Agora uid; null or empty lets the SDK choose one.
        /// </summary>
        public override bool JoinChannel(string channel, string userId, string token) {
            uint uid = 0;
            if (!string.IsNullOrEmpty(userId) && !uint.TryParse(userId, out uid)) return false;
            return Invoke("JoinChannel", token, channel, "", uid) == 0;
        }

        public override bool LeaveChannel() {
            return Invoke("LeaveChannel") == 0;
        }

        /// <summary>
        /// The SDK answers with a local audio state change, which sets LocalAudioMuted.
        /// </summary>
        public override bool MuteLocalAudio(bool mute) {
            return Invoke("EnableLocalAudio", !mute) == 0;
        }

        public override void Dispose() {
            _context.Dispose();
        }

        /// <summary>
        /// Returns the SDK's result code (0 is success), or -1 when the call cannot be made, for
        /// example after Dispose.
        /// </summary>
        private int Invoke(string method, params object[] args) {
            try {
                return (int)_context.CurReflectedType.InvokeMember(method, BindingFlags.InvokeMethod | BindingFlags.Public | BindingFlags.Instance, null, _context.Instance, args);
            } catch {
                return -1;
            }
        }
    }
}
