namespace Rain.Live.Agora {
    // The program's mirrors of the Agora SDK (v3) enums that the context casts the bridge's raw
    // ints to. Only the members the code names are listed, with the SDK's values; any other code
    // still passes through the cast as its number.

    /// <summary>
    /// The SDK marks "global" with 0xFFFFFFFF; Global is translated to and from that value by the
    /// context, so it has its own value here. The others are the SDK's region bits.
    /// </summary>
    public enum AreaCode : uint {
        Global = 0,
        CN = 0x00000001,
        NA = 0x00000002,
        EU = 0x00000004,
        AS = 0x00000008,
        JP = 0x00000010,
        IN = 0x00000020,
    }

    public enum MediaDeviceType {
        AUDIO_PLAYOUT_DEVICE = 0,
        AUDIO_RECORDING_DEVICE = 1,
    }

    public enum MediaDeviceStateType { }

    public enum UserOfflineReasonType { }

    public enum ErroeCodeType { }

    public enum WarnCodeType { }

    public enum RtmpStreamPublishState { }

    public enum RtmpStreamPublishError { }

    public enum LocalAudioStreamState { }

    public enum LocalAudioStreamError { }

    public enum LocalVideoStreamState { }

    public enum LocalVideoStreamError { }

    public enum RemoteAudioState { }

    public enum RemoteAudioStateReason { }

    public enum RemoteVideoState { }

    public enum RemoteVideoStateReason { }
}
