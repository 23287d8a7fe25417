using System;
namespace Rain.Live.Agora {
    /// <summary>
    /// Wrappers of the SDK's statistics reports (RtcStats, LocalVideoStats, RemoteVideoStats). The
    /// program reads no field of them; the SDK object is kept in Instance for reflected calls.
    /// </summary>
    public class RainAgoraRtcStats {
        private const string CLASSNAME = "Rain.Agora.RtcStats";

        internal static Type ReflectedType {
            get {
                return RainLiveUtils.GetReflectedType(CLASSNAME);
            }
        }

        internal object Instance { get; private set; }

        internal RainAgoraRtcStats(object sdk) {
            Instance = sdk;
        }
    }

    public class RainAgoraLocalVideoStats {
        private const string CLASSNAME = "Rain.Agora.LocalVideoStats";

        internal static Type ReflectedType {
            get {
                return RainLiveUtils.GetReflectedType(CLASSNAME);
            }
        }

        internal object Instance { get; private set; }

        internal RainAgoraLocalVideoStats(object sdk) {
            Instance = sdk;
        }
    }

    public class RainAgoraRemoteVideoStats {
        private const string CLASSNAME = "Rain.Agora.RemoteVideoStats";

        internal static Type ReflectedType {
            get {
                return RainLiveUtils.GetReflectedType(CLASSNAME);
            }
        }

        internal object Instance { get; private set; }

        internal RainAgoraRemoteVideoStats(object sdk) {
            Instance = sdk;
        }
    }
}
