using System;
namespace Rain.Live.Tencent {
    /// <summary>
    /// Wrappers of the SDK's quality, statistics and speed test reports (TRTCQualityInfo,
    /// TRTCStatistics, TRTCSpeedTestResult). The program reads no field of them; the SDK object is
    /// kept in Instance for reflected calls.
    /// </summary>
    public class RainTencentRTCQualityInfo {
        private const string CLASSNAME = "Rain.Tencent.TRTCQualityInfo";

        internal static Type ReflectedType {
            get {
                return RainLiveUtils.GetReflectedType(CLASSNAME);
            }
        }

        internal object Instance { get; private set; }

        internal RainTencentRTCQualityInfo(object sdk) {
            Instance = sdk;
        }
    }

    public class RainTencentRTCStatistics {
        private const string CLASSNAME = "Rain.Tencent.TRTCStatistics";

        internal static Type ReflectedType {
            get {
                return RainLiveUtils.GetReflectedType(CLASSNAME);
            }
        }

        internal object Instance { get; private set; }

        internal RainTencentRTCStatistics(object sdk) {
            Instance = sdk;
        }
    }

    public class RainTencentRTCSpeedTestResult {
        private const string CLASSNAME = "Rain.Tencent.TRTCSpeedTestResult";

        internal static Type ReflectedType {
            get {
                return RainLiveUtils.GetReflectedType(CLASSNAME);
            }
        }

        internal object Instance { get; private set; }

        internal RainTencentRTCSpeedTestResult(object sdk) {
            Instance = sdk;
        }
    }
}
