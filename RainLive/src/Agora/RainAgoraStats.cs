/*
 * Gives three bridge report types a typed wrapper each. A wrapper finds its bridge type by full
 * name through RainLiveUtils and is built from a report object, and it keeps nothing from that
 * object. The three classes are alike apart from the type name they look up.
 */
using System;
namespace Rain.Live.Agora {
    /// <summary>
    /// Wrappers of the SDK's statistics reports (RtcStats, LocalVideoStats, RemoteVideoStats). The
    /// program reads no field of them, so they carry none.
    /// </summary>
    public class RainAgoraRtcStats {
        private const string CLASSNAME = "Rain.Agora.RtcStats";

        internal static Type ReflectedType {
            get {
                // The lookup runs on every read, since only the bridge assembly is cached. The
                // result is null when the bridge or this type name is missing.
                return RainLiveUtils.GetReflectedType(CLASSNAME);
            }
        }

        /// <summary>
        /// The sdk argument is ignored, so even a null report yields a wrapper.
        /// </summary>
        internal RainAgoraRtcStats(object sdk) {
        }
    }

    public class RainAgoraLocalVideoStats {
        private const string CLASSNAME = "Rain.Agora.LocalVideoStats";

        internal static Type ReflectedType {
            get {
                return RainLiveUtils.GetReflectedType(CLASSNAME);
            }
        }

        internal RainAgoraLocalVideoStats(object sdk) {
        }
    }

    public class RainAgoraRemoteVideoStats {
        private const string CLASSNAME = "Rain.Agora.RemoteVideoStats";

        internal static Type ReflectedType {
            get {
                return RainLiveUtils.GetReflectedType(CLASSNAME);
            }
        }

        internal RainAgoraRemoteVideoStats(object sdk) {
        }
    }
}
