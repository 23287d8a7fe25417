namespace Rain.Live.Tencent {
    // The program's mirrors of the Tencent TRTC SDK enums that the callback casts the bridge's
    // raw ints to. Only the members the code names are listed, with the SDK's values; any other
    // code still passes through the cast as its number.

    public enum TRTCVideoStreamType {
        TRTCVideoStreamTypeBig = 0,
    }

    public enum TRTCDeviceType { }

    public enum TRTCDeviceState { }

    public enum TXLiteAVError { }

    public enum TXLiteAVWarning { }
}
