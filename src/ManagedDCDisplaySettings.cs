/*
 * Plain data holders for display settings: flags for hardware video encoding, 5 GHz preference and
 * support, and channel setting, plus a video mode pairing a type with a resolution.
 */
namespace DirectConnect
{
    public class ManagedDCDisplaySettings
    {
        public bool IsVideoEncoderHwAccelEnabled { get; set; }
        public bool Is5GChannelPreferred { get; set; }
        public ManagedDCDisplayVideoMode VideoMode { get; set; }
        public bool IsSupport5GMode { get; set; }
        public bool IsChannelSettingEnabled { get; set; }
    }

    public class ManagedDCDisplayVideoMode
    {
        public ManagedDCDisplayVideoMode(int videoType, uint resolution)
        {
            VideoType = videoType;
            Resolution = resolution;
        }

        public int VideoType { get; set; }
        public uint Resolution { get; set; }
    }

}
