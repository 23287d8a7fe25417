using System;
using System.Reflection;
namespace Rain.Live.Agora {
    /// <summary>
    /// Wraps the SDK's speaker array of an audio volume report. The SDK's array is valid only
    /// during its callback, so with copy every entry is read at once.
    /// </summary>
    public class RainAgoraAudioVolumeInfos {
        private const string CLASSNAME = "Rain.Agora.AudioVolumeInfo[]";

        internal static Type ReflectedType {
            get {
                return RainLiveUtils.GetReflectedType(CLASSNAME);
            }
        }

        private readonly Array _sdk;
        private readonly RainAgoraAudioVolumeInfo[] _items;

        internal RainAgoraAudioVolumeInfos(object sdk, bool copy) {
            _sdk = sdk as Array;
            if (copy && _sdk != null) {
                _items = new RainAgoraAudioVolumeInfo[_sdk.Length];
                for (int i = 0; i < _items.Length; i++) _items[i] = Wrap(_sdk.GetValue(i));
            }
        }

        public int Count {
            get {
                return _sdk == null ? 0 : _sdk.Length;
            }
        }

        public RainAgoraAudioVolumeInfo this[int index] {
            get {
                return _items != null ? _items[index] : Wrap(_sdk.GetValue(index));
            }
        }

        private static RainAgoraAudioVolumeInfo Wrap(object item) {
            return item == null ? null : new RainAgoraAudioVolumeInfo(item);
        }
    }

    /// <summary>
    /// One speaker of the SDK's report: uid 0 is the local user, Volume is 0..255, Vad is 1 when
    /// the local user is speaking.
    /// </summary>
    public class RainAgoraAudioVolumeInfo {
        internal RainAgoraAudioVolumeInfo(object sdk) {
            UId = (uint)sdk.GetType().InvokeMember("UId", BindingFlags.GetProperty, null, sdk, null);
            Volume = (uint)sdk.GetType().InvokeMember("Volume", BindingFlags.GetProperty, null, sdk, null);
            Vad = (uint)sdk.GetType().InvokeMember("Vad", BindingFlags.GetProperty, null, sdk, null);
        }

        public uint UId { get; private set; }

        public uint Volume { get; private set; }

        public uint Vad { get; private set; }
    }
}
