using Pritebex.DCWiFiDisplay;

namespace DirectConnect
{
    /// <summary>
    /// Plain settings holder for the display source session. The fields are public and carry no
    /// validation.
    /// </summary>
    public class DisplaySourceConfiguration
    {
        /// <summary>
        /// Gets or sets configuration file relative path. 
        /// </summary>
        public string ServiceConfigurationPath;

        /// <summary>
        /// Gets or sets session management type.
        /// </summary>
        public DDSessionMgmtType SessionMgmtType;

        /// <summary>
        /// Gets or sets network transport type.
        /// </summary>
        public DDTransportType TransportType;

        /// <summary>
        /// Gets or sets video encoder type.
        /// </summary>
        public DDVideoEncoderType VideoEncoderType;

        /// <summary>
        /// Gets or sets audio encoder type.
        /// </summary>
        public DDAudioEncoderType AudioEncoderType;

        /// <summary>
        /// Gets or sets flag to enable video encoder hardware acceleration.
        /// </summary>
        public bool VideoEncoderHwAccelEnable;

        /// <summary>
        /// Gets or sets flag to enable UIBC.
        /// </summary>
        public bool UibcEnable;
    }
}
