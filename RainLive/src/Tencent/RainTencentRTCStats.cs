using System;
namespace Rain.Live.Tencent {
    /// <summary>
    /// Wrappers of the SDK's quality, statistics and speed test reports (TRTCQualityInfo,
    /// TRTCStatistics, TRTCSpeedTestResult). The program reads no field of them, so they carry
    /// none.
    /// </summary>
    public class RainTencentRTCQualityInfo {
        private const string CLASSNAME = "Rain.Tencent.TRTCQualityInfo";

        internal static Type ReflectedType {
            get {
                return RainLiveUtils.GetReflectedType(CLASSNAME);
            }
        }

        internal RainTencentRTCQualityInfo(object sdk) {
        }
    }

    public class RainTencentRTCStatistics {
        private const string CLASSNAME = "Rain.Tencent.TRTCStatistics";

        internal static Type ReflectedType {
            get {
                return RainLiveUtils.GetReflectedType(CLASSNAME);
            }
        }

        internal RainTencentRTCStatistics(object sdk) {
        }
    }

    public class RainTencentRTCSpeedTestResult {
        private const string CLASSNAME = "Rain.Tencent.TRTCSpeedTestResult";

        internal static Type ReflectedType {
            get {
                return RainLiveUtils.GetReflectedType(CLASSNAME);
            }
        }

        internal RainTencentRTCSpeedTestResult(object sdk) {
        }
    }
}
