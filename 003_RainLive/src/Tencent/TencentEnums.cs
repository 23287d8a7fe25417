namespace Rain.Live.Tencent {
    // The program's mirrors of the Tencent TRTC SDK enums that the callback casts the bridge's
    // raw ints to. The values are the SDK's; a code not listed still passes through the cast as
    // its number.

    public enum TRTCVideoStreamType {
        TRTCVideoStreamTypeBig = 0,
        TRTCVideoStreamTypeSmall = 1,
        TRTCVideoStreamTypeSub = 2,
    }

    public enum TRTCDeviceType {
        TRTCDeviceTypeUnknow = -1,
        TRTCDeviceTypeMic = 0,
        TRTCDeviceTypeSpeaker = 1,
        TRTCDeviceTypeCamera = 2,
    }

    public enum TRTCDeviceState {
        TRTCDeviceStateAdd = 0,
        TRTCDeviceStateRemove = 1,
        TRTCDeviceStateActive = 2,
    }

    public enum TXLiteAVError {
        ERR_NULL = 0,
        ERR_CAMERA_START_FAIL = -1301,
        ERR_MIC_START_FAIL = -1302,
        ERR_VIDEO_ENCODE_FAIL = -1303,
        ERR_AUDIO_ENCODE_FAIL = -1304,
        ERR_UNSUPPORTED_RESOLUTION = -1305,
        ERR_UNSUPPORTED_SAMPLERATE = -1306,
        ERR_SCREEN_CAPTURE_START_FAIL = -1308,
        ERR_SCREEN_CAPTURE_UNSURPORT = -1309,
        ERR_ROOM_ENTER_FAIL = -3301,
        ERR_ROOM_REQUEST_ENTER_ROOM_TIMEOUT = -3308,
        ERR_ENTER_ROOM_PARAM_NULL = -3316,
        ERR_SDK_APPID_INVALID = -3317,
        ERR_ROOM_ID_INVALID = -3318,
        ERR_USER_ID_INVALID = -3319,
        ERR_USER_SIG_INVALID = -3320,
    }

    public enum TXLiteAVWarning {
        WARNING_NET_BUSY = 1101,
        WARNING_HW_ENCODER_START_FAIL = 1103,
        WARNING_VIDEO_ENCODER_SW_TO_HW = 1107,
        WARNING_INSUFFICIENT_CAPTURE_FPS = 1108,
        WARNING_SW_ENCODER_START_FAIL = 1109,
        WARNING_CAMERA_DEVICE_EMPTY = 1111,
        WARNING_MICROPHONE_DEVICE_EMPTY = 1201,
        WARNING_SPEAKER_DEVICE_EMPTY = 1202,
        WARNING_VIDEO_FRAME_DECODE_FAIL = 2101,
        WARNING_AUDIO_FRAME_DECODE_FAIL = 2102,
        WARNING_VIDEO_PLAY_LAG = 2105,
        WARNING_HW_DECODER_START_FAIL = 2106,
        WARNING_VIDEO_DECODER_HW_TO_SW = 2108,
        WARNING_SW_DECODER_START_FAIL = 2109,
        WARNING_VIDEO_RENDER_FAIL = 2110,
        WARNING_ROOM_DISCONNECT = 5101,
    }
}
