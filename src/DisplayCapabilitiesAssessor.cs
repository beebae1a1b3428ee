/*
 * Builds the display device info and display configuration from application settings, falling back
 * to hard-coded defaults. GetWFDDeviceInfo rereads every setting on each call and caches the
 * result for GetDisplayConfiguration. The TCP port, however, is chosen once per instance and then
 * reused. DCDisplayConfiguration wraps that info and builds a new source configuration from
 * settings on each SourceConfiguration access.
 */
using System;
using System.IO;
using Pritebex.DCWiFiDisplay;
using DirectConnect;
using Pritebex.Toolkit;

namespace DirectConnect
{
    public sealed class DisplayCapabilitiesAssessor : IDisplayCapabilitiesAssessor
    {
        #region Fields

        /// <summary>
        /// The most recently built info, null until GetWFDDeviceInfo first runs.
        /// </summary>
        private DCDisplayWFDDeviceInfo _displayWFDDeviceInfo;
        /// <summary>
        /// -1 means no port has been chosen yet, and 0 means no port could be found.
        /// </summary>
        private int _rtspPortNumber = -1;

        #endregion Fields

        #region Methods

        public DCDisplayWFDDeviceInfo GetWFDDeviceInfo()
        {
            DCDisplayWFDDeviceInfo displayWFDDeviceInfo = new DCDisplayWFDDeviceInfo();
            displayWFDDeviceInfo.Type = Settings.Get<int>("DDType", 0);
            displayWFDDeviceInfo.CoupledSinkByWFDSink = Settings.Get<bool>("DDCoupledSinkByWFDSink", true);
            displayWFDDeviceInfo.CoupledSinkByWFDSource = Settings.Get<bool>("DDCoupledSinkByWFDSource", false);
            displayWFDDeviceInfo.SessionAvailable = Settings.Get<bool>("DDSessionAvailable", true);
            displayWFDDeviceInfo.SupportWSD = Settings.Get<bool>("DDSupportWSD", true);
            displayWFDDeviceInfo.PreferP2P = Settings.Get<bool>("DDPreferP2P", true);
            displayWFDDeviceInfo.SupportHDCP = Settings.Get<bool>("DDSupportHDCP", false);
            displayWFDDeviceInfo.SupportSync = Settings.Get<bool>("DDSupportSync", false);
            displayWFDDeviceInfo.TcpPortNumber = GetRtspPortNumber();
            displayWFDDeviceInfo.MaxAverageThroughput = Settings.Get<int>("DDMaxAverageThroughput", 450);

            _displayWFDDeviceInfo = displayWFDDeviceInfo;
            return displayWFDDeviceInfo;
        }

        /// <summary>
        /// Keeps the configured port, default 554, if it is free, and otherwise picks a random
        /// available port. If that pick fails, the port becomes 0 and the error is logged; since 0
        /// is not negative, GetRtspPortNumber never retries.
        /// </summary>
        private void GetValidRtspPortNumber()
        {
            _rtspPortNumber = Settings.Get<int>("DDRTSPPortNumber", 554);
            if (!NetHelper.GetIsTcpPortAvailable(_rtspPortNumber))
            {
                try
                {
                    _rtspPortNumber = NetHelper.GetRandomAvailableTcpPort();
                    Logging.Info("GetRtspPortNumber: New tcp port {0} is selected", _rtspPortNumber);
                }
                catch (Exception e)
                {
                    _rtspPortNumber = 0;
                    Logging.Error("GetRtspPortNumber: Can't get valid TCP port for RTSP. " + e.Message);
                }
            }
        }

        /// <summary>
        /// Example: if the first call finds the configured port busy and the random pick returns
        /// 50000, 50000 is stored. Later calls return 50000 without checking its availability
        /// again.
        /// </summary>
        private int GetRtspPortNumber()
        {
            if (_rtspPortNumber < 0)
            {
                GetValidRtspPortNumber();
            }

            return _rtspPortNumber;
        }

        public IDCDisplayConfiguration GetDisplayConfiguration()
        {
            // Builds the info only on first use, so later settings changes are not seen here until
            // GetWFDDeviceInfo runs again.
            var wfdDeviceInfo = _displayWFDDeviceInfo != null ? _displayWFDDeviceInfo : GetWFDDeviceInfo();
            return new DCDisplayConfiguration(wfdDeviceInfo);
        }

        #endregion Methods
    }

    public class DCDisplayConfiguration : IDCDisplayConfiguration
    {
        #region Constructors

        public DCDisplayConfiguration(DCDisplayWFDDeviceInfo displayWFDDeviceInfo)
        {
            DisplayWFDDeviceInfo = displayWFDDeviceInfo;
        }

        #endregion Constructors

        #region Properties

        public DisplaySourceConfiguration SourceConfiguration
        {
            get
            {
                // Rereads the settings on each access. The integer settings are cast straight to
                // the enum types, and the server files path is a folder under the app folder with
                // a trailing backslash.
                var sourceConfiguration = new DisplaySourceConfiguration
                {
                    ServiceConfigurationPath = Path.Combine(Settings.AppFolder, @"DDServerFiles\"),
                    SessionMgmtType = (DDSessionMgmtType)Settings.Get<int>("DirectDisplaySessionMgrType", 0),
                    TransportType = (DDTransportType)Settings.Get<int>("DirectDisplayTransportType", 0),
                    VideoEncoderType = (DDVideoEncoderType)Settings.Get<int>("DirectDisplayVideoEncoderType", 1),
                    AudioEncoderType = (DDAudioEncoderType)Settings.Get<int>("DirectDisplayAudioEncoderType", 0),
                     VideoEncoderHwAccelEnable = Settings.Get<bool>("DirectDisplayVideoEncoderHwAccelEnable", true),
                     UibcEnable = Settings.Get<bool>("DirectDisplayUibcEnable", false)
                };

                return sourceConfiguration;
            }
        }

        public DCDisplayWFDDeviceInfo DisplayWFDDeviceInfo { get; private set; }

        #endregion Properties
    }
}
