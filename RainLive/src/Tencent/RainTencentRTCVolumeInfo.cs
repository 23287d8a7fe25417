using System;
using System.Reflection;
namespace Rain.Live.Tencent {
    /// <summary>
    /// Wraps one entry of the SDK's volume report (TRTCVolumeInfo), read at once because the SDK's
    /// data is valid only during its callback. UserId is empty for the local user; Volume is
    /// 0..100.
    /// </summary>
    public class RainTencentRTCVolumeInfo {
        private const string CLASSNAME = "Rain.Tencent.TRTCVolumeInfo";

        internal static Type ReflectedType {
            get {
                return RainLiveUtils.GetReflectedType(CLASSNAME);
            }
        }

        internal RainTencentRTCVolumeInfo(object sdk) {
            UserId = (string)sdk.GetType().InvokeMember("UserId", BindingFlags.GetProperty, null, sdk, null);
            Volume = (uint)sdk.GetType().InvokeMember("Volume", BindingFlags.GetProperty, null, sdk, null);
        }

        public string UserId { get; private set; }

        public uint Volume { get; private set; }
    }
}
