/*
 * Fills the display information-element sub-elements of a DCWFDInterface and pushes them with
 * UpdateDisplayIEs. Configure is the entry point: it takes the device-info fields from the
 * caller's DCDisplayWFDDeviceInfo and reads every other sub-element from Settings through the
 * helper methods. UpdateDisplayIEs is called only after all helpers have run. When a setting is
 * absent, booleans fall back to false and most integers to 0, so an unconfigured machine gets
 * every Settings-driven flag cleared. GetDisplaySettingDescriptor stands apart: it fills a
 * descriptor from its own key family and Configure does not call it.
 */
using System;
using Pritebex.DCWiFiDisplay;
using System.Net.NetworkInformation;
using System.Net;

namespace DirectConnect
{
    public static class DCWFDInterfaceExtensions
    {

        /// <summary>
        /// Extension method whose displayIEs value is read once. Each helper assigns fields on the
        /// sub-element object it is given and returns nothing.
        /// </summary>
        public static void Configure(this DCWFDInterface _wfdInf, DCDisplayWFDDeviceInfo wfdInfo)
        {
            var ifs = _wfdInf.displayIEs;
            ConfigureDCWFDSettingDeviceInfo(ifs.DCWFDDeviceInfoSub, wfdInfo);
            // An unparsable DDLocalIPAddress throws here, so the later helpers and
            // UpdateDisplayIEs do not run.
            ConfigureDCWFDLocalIPAddress(ifs.DCWFDLocalIPAddressSub);
            ConfigureDCWFDExtendedCapability(ifs.DCWFDExtendedCapabilitySub);
            ConfigureDCWFDContentProtection(ifs.DCWFDContentProtectionSub);
            ConfigureDCWFDVideoFormats(ifs.DCWFDVideoFormatsSub);
            ConfigureDCWFDAudioFormats(ifs.DCWFDAudioFormatsSub);
            ConfigureDCWFD3DVideoFormats(ifs.DCWFD3DVideoFormatsSub);
            ConfigureDCWFDCoupledSinkInfo(ifs.DCWFDCoupledSinkInfoSub);
            // Like the IP address, an unparsable DDAssociatedBSSID throws and skips the final
            // update.
            ConfigureDCWFDAssociatedBSSID(ifs.DCWFDAssociatedBSSIDSub);

            // This runs last so it sees every sub-element already set. The helpers are public and
            // can be called on their own, but only this method calls UpdateDisplayIEs.
            _wfdInf.UpdateDisplayIEs();
        }

        /// <summary>
        /// Copies all ten device-info fields from the caller's structure, with no Settings lookup.
        /// Type goes through a cast to DCDisplayType.
        /// </summary>
        public static void ConfigureDCWFDSettingDeviceInfo(DCWFDDeviceInfo ddInfo, DCDisplayWFDDeviceInfo wfdInfo)
        {

            ddInfo.type = (DCDisplayType)wfdInfo.Type;
            ddInfo.coupledSinkByWFDSink = wfdInfo.CoupledSinkByWFDSink;
            ddInfo.coupledSinkByWFDSource = wfdInfo.CoupledSinkByWFDSource;
            ddInfo.sessionAvailable = wfdInfo.SessionAvailable;
            ddInfo.supportWSD = wfdInfo.SupportWSD;
            ddInfo.preferP2P = wfdInfo.PreferP2P;
            ddInfo.supportHDCP = wfdInfo.SupportHDCP;
            ddInfo.supportSync = wfdInfo.SupportSync;
            // The port and throughput values are copied as given, with no range check.
            ddInfo.tcpPortNumber = wfdInfo.TcpPortNumber;
            ddInfo.maxAverageThroughput = wfdInfo.MaxAverageThroughput;

            return;
        }


        public static void ConfigureDCWFDAssociatedBSSID(DCWFDAssociatedBSSID bssid)
        {
            // The default is in the hyphen-separated form PhysicalAddress.Parse accepts. A stored
            // value in a form it rejects throws FormatException, which is not caught here.
            string mac = Settings.Get<string>("DDAssociatedBSSID", "00-00-00-00-00-00");
            bssid.associatedBSSID = PhysicalAddress.Parse(mac);

        }

        public static void ConfigureDCWFDCoupledSinkInfo(DCWFDCoupledSinkInfo ddInfo)
        {

                // Both coupling flags are false unless their settings say otherwise.
                ddInfo.coupled = Settings.Get<bool>("DDCoupled", false);
                ddInfo.teardownCoupling = Settings.Get<bool>("DDTeardownCoupling", false);

                String mac = Settings.Get<string>("DDCoupledDeviceAddress", "");
                // The field is preset to PhysicalAddress.None so that an empty setting, or one
                // that fails to parse, leaves None. The empty catch swallows any exception from
                // the parse.
                ddInfo.coupledDeviceAddress = PhysicalAddress.None;
                if (mac != "")
                {
                    try
                    {
                        // A value that parses replaces None. On failure the assignment never
                        // happens, so None stays.
                        ddInfo.coupledDeviceAddress = PhysicalAddress.Parse(mac);

                        ddInfo.coupledDeviceAddress.ToString();

                    }
                    catch { }
                }
        }

        /// <summary>
        /// Each CEA, VESA and HH resolution/refresh flag reads its own bool setting that defaults
        /// to false, so a machine with none of these settings leaves every resolution flag false.
        /// </summary>
        public static void ConfigureDCWFDVideoFormats(DCWFDVideoFormats ddInfo)
        {

            // video IDs
            // "certified" part one
            ddInfo.CEAResolutionRefreshRate640x480P60        = Settings.Get<bool>("DDCEAResolutionRefreshRate640x480P60", false);
            ddInfo.CEAResolutionRefreshRate720x480P60 	     = Settings.Get<bool>("DDCEAResolutionRefreshRate720x480P60", false);
            ddInfo.CEAResolutionRefreshRate720x480I60 	     = Settings.Get<bool>("DDCEAResolutionRefreshRate720x480I60", false);
            ddInfo.CEAResolutionRefreshRate720x576P50 	     = Settings.Get<bool>("DdCEAResolutionRefreshRate720x576P50", false);
            ddInfo.CEAResolutionRefreshRate720x576I50 	     = Settings.Get<bool>("DdCEAResolutionRefreshRate720x576I50", false);
            ddInfo.CEAResolutionRefreshRate1280x720P30 	     = Settings.Get<bool>("DdCEAResolutionRefreshRate1280x720P30", false);
            ddInfo.CEAResolutionRefreshRate1280x720P60 	     = Settings.Get<bool>("DdCEAResolutionRefreshRate1280x720P60", false);
            ddInfo.CEAResolutionRefreshRate1920x1080P30 	 = Settings.Get<bool>("DDCEAResolutionRefreshRate1920x1080P30", false);
            ddInfo.CEAResolutionRefreshRate1920x1080P60 	 = Settings.Get<bool>("DDCEAResolutionRefreshRate1920x1080P60", false);
            ddInfo.CEAResolutionRefreshRate1920x1080I60 	 = Settings.Get<bool>("DDCEAResolutionRefreshRate1920x1080I60", false);
            ddInfo.CEAResolutionRefreshRate1280x720P25 	     = Settings.Get<bool>("DDCEAResolutionRefreshRate1280x720P25", false);
            ddInfo.CEAResolutionRefreshRate1280x720P50 	     = Settings.Get<bool>("DDCEAResolutionRefreshRate1280x720P50", false);
            ddInfo.CEAResolutionRefreshRate1920x1080P25 	 = Settings.Get<bool>("DDCEAResolutionRefreshRate1920x1080P25", false);
            ddInfo.CEAResolutionRefreshRate1920x1080P50 	 = Settings.Get<bool>("DDCEAResolutionRefreshRate1920x1080P50", false);
            ddInfo.CEAResolutionRefreshRate1920x1080I50 	 = Settings.Get<bool>("DDCEAResolutionRefreshRate1920x1080I50", false);
            ddInfo.CEAResolutionRefreshRate1280x720P24 	     = Settings.Get<bool>("DDCEAResolutionRefreshRate1280x720P24", false);
            ddInfo.CEAResolutionRefreshRate1920x1080P24 	 = Settings.Get<bool>("DDCEAResolutionRefreshRate1920x1080P24", false);
            // The 30 and 60 variants of each VESA resolution are separate settings, so enabling
            // one does not enable the other.
            ddInfo.VESAResolutionRefreshRate800x600P30       = Settings.Get<bool>("DDVESAResolutionRefreshRate800x600P30",   false);
            ddInfo.VESAResolutionRefreshRate800x600P60       = Settings.Get<bool>("DDVESAResolutionRefreshRate800x600P60",   false);
            ddInfo.VESAResolutionRefreshRate1024x768P30 	 = Settings.Get<bool>("DDVESAResolutionRefreshRate1024x768P30",  false);
            ddInfo.VESAResolutionRefreshRate1024x768P60 	 = Settings.Get<bool>("DDVESAResolutionRefreshRate1024x768P60",  false);
            ddInfo.VESAResolutionRefreshRate1152x864P30 	 = Settings.Get<bool>("DDVESAResolutionRefreshRate1152x864P30",  false);
            ddInfo.VESAResolutionRefreshRate1152x864P60 	 = Settings.Get<bool>("DDVESAResolutionRefreshRate1152x864P60",  false);
            ddInfo.VESAResolutionRefreshRate1280x768P30      = Settings.Get<bool>("DDVESAResolutionRefreshRate1280x768P30",  false);
            ddInfo.VESAResolutionRefreshRate1280x768P60      = Settings.Get<bool>("DDVESAResolutionRefreshRate1280x768P60",  false);
            ddInfo.VESAResolutionRefreshRate1280x800P30      = Settings.Get<bool>("DDVESAResolutionRefreshRate1280x800P30",  false);
            ddInfo.VESAResolutionRefreshRate1280x800P60      = Settings.Get<bool>("DDVESAResolutionRefreshRate1280x800P60",  false);
            ddInfo.VESAResolutionRefreshRate1360x768P30      = Settings.Get<bool>("DDVESAResolutionRefreshRate1360x768P30",  false);
            ddInfo.VESAResolutionRefreshRate1360x768P60      = Settings.Get<bool>("DDVESAResolutionRefreshRate1360x768P60",  false);
            ddInfo.VESAResolutionRefreshRate1366x768P30      = Settings.Get<bool>("DDVESAResolutionRefreshRate1366x768P30",  false);
            ddInfo.VESAResolutionRefreshRate1366x768P60      = Settings.Get<bool>("DDVESAResolutionRefreshRate1366x768P60",  false);
            ddInfo.VESAResolutionRefreshRate1280x1024P30     = Settings.Get<bool>("DDVESAResolutionRefreshRate1280x1024P30", false);
            ddInfo.VESAResolutionRefreshRate1280x1024P60     = Settings.Get<bool>("DDVESAResolutionRefreshRate1280x1024P60", false);
            ddInfo.VESAResolutionRefreshRate1400x1050P30     = Settings.Get<bool>("DDVESAResolutionRefreshRate1400x1050P30", false);
            ddInfo.VESAResolutionRefreshRate1400x1050P60     = Settings.Get<bool>("DDVESAResolutionRefreshRate1400x1050P60", false);
            ddInfo.VESAResolutionRefreshRate1440x900P30      = Settings.Get<bool>("DDVESAResolutionRefreshRate1440x900P30",  false);
            ddInfo.VESAResolutionRefreshRate1440x900P60      = Settings.Get<bool>("DDVESAResolutionRefreshRate1440x900P60",  false);
            ddInfo.VESAResolutionRefreshRate1600x900P30      = Settings.Get<bool>("DDVESAResolutionRefreshRate1600x900P30",  false);
            ddInfo.VESAResolutionRefreshRate1600x900P60      = Settings.Get<bool>("DDVESAResolutionRefreshRate1600x900P60",  false);
            ddInfo.VESAResolutionRefreshRate1600x1200P30     = Settings.Get<bool>("DDVESAResolutionRefreshRate1600x1200P30", false);
            ddInfo.VESAResolutionRefreshRate1600x1200P60     = Settings.Get<bool>("DDVESAResolutionRefreshRate1600x1200P60", false);
            ddInfo.VESAResolutionRefreshRate1680x1024P30     = Settings.Get<bool>("DDVESAResolutionRefreshRate1680x1024P30", false);
            ddInfo.VESAResolutionRefreshRate1680x1024P60     = Settings.Get<bool>("DDVESAResolutionRefreshRate1680x1024P60", false);
            ddInfo.VESAResolutionRefreshRate1680x1050P30     = Settings.Get<bool>("DDVESAResolutionRefreshRate1680x1050P30", false);
            ddInfo.VESAResolutionRefreshRate1680x1050P60     = Settings.Get<bool>("DDVESAResolutionRefreshRate1680x1050P60", false);
            ddInfo.VESAResolutionRefreshRate1920x1200P30     = Settings.Get<bool>("DDVESAResolutionRefreshRate1920x1200P30", false);
            ddInfo.VESAResolutionRefreshRate1920x1200P60     = Settings.Get<bool>("DDVESAResolutionRefreshRate1920x1200P60", false);
            // The HH flags follow the same scheme, with one independent setting per resolution and
            // rate pair.
            ddInfo.HHResolutionRefreshRate800x480P30         = Settings.Get<bool>("DDHHResolutionRefreshRate800x480P30", false);
            ddInfo.HHResolutionRefreshRate800x480P60         = Settings.Get<bool>("DDHHResolutionRefreshRate800x480P60", false);
            ddInfo.HHResolutionRefreshRate854x480P30         = Settings.Get<bool>("DDHHResolutionRefreshRate854x480P30", false);
            ddInfo.HHResolutionRefreshRate854x480P60         = Settings.Get<bool>("DDHHResolutionRefreshRate854x480P60", false);
            ddInfo.HHResolutionRefreshRate864x480P30         = Settings.Get<bool>("DDHHResolutionRefreshRate864x480P30", false);
            ddInfo.HHResolutionRefreshRate864x480P60         = Settings.Get<bool>("DDHHResolutionRefreshRate864x480P60", false);
            ddInfo.HHResolutionRefreshRate640x360P30         = Settings.Get<bool>("DDHHResolutionRefreshRate640x360P30", false);
            ddInfo.HHResolutionRefreshRate640x360P60         = Settings.Get<bool>("DDHHResolutionRefreshRate640x360P60", false);
            ddInfo.HHResolutionRefreshRate960x540P30    	 = Settings.Get<bool>("DDHHResolutionRefreshRate960x540P30", false);
            ddInfo.HHResolutionRefreshRate960x540P60    	 = Settings.Get<bool>("DDHHResolutionRefreshRate960x540P60", false);
            ddInfo.HHResolutionRefreshRate848x480P30    	 = Settings.Get<bool>("DDHHResolutionRefreshRate848x480P30", false);
            ddInfo.HHResolutionRefreshRate848x480P60    	 = Settings.Get<bool>("DDHHResolutionRefreshRate848x480P60", false);

            // "native"
            ddInfo.nativeResolutionRefreshRateIndex = (NativeResolutionRefreshRateIndexes)Settings.Get<int>("DDNativeResolutionRefreshRateIndex", 0);


            // Each H264 profile and level flag is false unless its own setting is on, and several
            // levels can be set together.
            ddInfo.profileCBP  		= Settings.Get<bool>("DDprofileCBP", false);
            ddInfo.profileCHP  		= Settings.Get<bool>("DDprofileCHP", false);
            ddInfo.LevelsH264L3_1 	= Settings.Get<bool>("DDLevelsH264L3_1", false);
            ddInfo.LevelsH264L3_2 	= Settings.Get<bool>("DDLevelsH264L3_2", false);
            ddInfo.LevelsH264L4   	= Settings.Get<bool>("DDLevelsH264L4", false);
            ddInfo.LevelsH264L4_1 	= Settings.Get<bool>("DDLevelsH264L4_1", false);
            ddInfo.LevelsH264L4_2 	= Settings.Get<bool>("DDLevelsH264L4_2", false);

            // in milliseconds
            ddInfo.latencyField	                                            = Settings.Get<int>("DDLatencyField", 0);
            // in KB
            ddInfo.minSliceSizeField                                        = Settings.Get<int>("DDMinSliceSizeField", 0);
            // in "block" corresponding to the size of the smallest allowed slice within the picture
            ddInfo.sliceEncodingParAllowedNumberSlicesPerPictureMinus1      = Settings.Get<int>("DDSliceEncodingParAllowedNumberSlicesPerPictureMinus1", 0);

            // The ratio and time interval are plain ints that default to 0. The interval is read
            // even when the frame-rate control flag is false, so it is stored regardless of that
            // flag.
            ddInfo.sliceEncodingParRatioOfMaxMinSliceSize                   = Settings.Get<int>("DDSliceEncodingParRatioOfMaxMinSliceSize", 0);
            ddInfo.videoFrameRateControlSupported                           = Settings.Get<bool>("DDvideoFrameRateControlSupported", false);
            ddInfo.videoFrameRateControlAllowedTimeInterval                 = Settings.Get<int>("DDVideoFrameRateControlAllowedTimeInterval", 0);
            ddInfo.videoFrameRateControlChangeSupported                     = Settings.Get<bool>("DDVideoFrameRateControlChangeSupported", false);

            return;
        }

        /// <summary>
        /// 3D counterpart of ConfigureDCWFDVideoFormats. The fifteen 3D capability flags each
        /// default to false.
        /// </summary>
        public static void ConfigureDCWFD3DVideoFormats(DCWFD3DVideoFormats ddInfo)
        {

            // video IDs
            // 3D: "certified" part one
            ddInfo.D3Cap1920x540p540p24TopBottom    		  = Settings.Get<bool>("DDD3Cap1920x540p540p24TopBottom", false);
            ddInfo.D3Cap1280x360p360p60TopBottom    		  = Settings.Get<bool>("DDD3Cap1280x360p360p60TopBottom", false);
            ddInfo.D3Cap1280x360p360p50TopBottom    		  = Settings.Get<bool>("DDD3Cap1280x360p360p50TopBottom", false);
            // The TopBottom, FrameSeq, FrameParking and SideBySide variants are separate flags,
            // each with its own setting.
            ddInfo.D3Cap1920x1080p24x2FrameSeq              	 = Settings.Get<bool>("DDD3Cap1920x1080p24x2FrameSeq", false);
            ddInfo.D3Cap1280x720p60x2FrameSeq               	 = Settings.Get<bool>("DDD3Cap1280x720p60x2FrameSeq", false);
            ddInfo.D3Cap1280x720p30x2FrameSeq               	 = Settings.Get<bool>("DDD3Cap1280x720p30x2FrameSeq", false);
            ddInfo.D3Cap1280x720p50x2FrameSeq               	 = Settings.Get<bool>("DDD3Cap1280x720p50x2FrameSeq", false);
            ddInfo.D3Cap1280x720p25x2FrameSeq               	 = Settings.Get<bool>("DDD3Cap1280x720p25x2FrameSeq", false);
            ddInfo.D3Cap1920x1080p45p1080p24FrameParking         = Settings.Get<bool>("DDD3Cap1920x1080p45p1080p24FrameParking", false);
            ddInfo.D3Cap1280x720p30p720p60FrameParking    	     = Settings.Get<bool>("DDD3Cap1280x720p30p720p60FrameParking", false);
            ddInfo.D3Cap1280x720p30p720p30FrameParking    	     = Settings.Get<bool>("DDD3Cap1280x720p30p720p30FrameParking", false);
            ddInfo.D3Cap1280x720p30p720p50FrameParking    	     = Settings.Get<bool>("DDD3Cap1280x720p30p720p50FrameParking", false);
            ddInfo.D3Cap1280x720p30p720p25FrameParking    	     = Settings.Get<bool>("DDD3Cap1280x720p30p720p25FrameParking", false);
            ddInfo.D3Cap960p960x1080i60SideBySide    		      = Settings.Get<bool>("DDD3Cap960p960x1080i60SideBySide", false);
            ddInfo.D3Cap960p960x1080i50SideBySide            	 = Settings.Get<bool>("DDD3Cap960p960x1080i50SideBySide", false);


            // "native"
            ddInfo.nativeResolutionRefreshRateIndex 			   = (NativeResolutionRefreshRateIndexes)Settings.Get<int>("DDNativeResolutionRefreshRateIndex", 0);

            // The native index, profile, level, latency and slice keys used here are the same
            // strings read in ConfigureDCWFDVideoFormats, so one setting gives both the 2D and 3D
            // sub-elements the same value.
            ddInfo.profileCBP  				  	  	= Settings.Get<bool>("DDprofileCBP", false);
            ddInfo.profileCHP  				  	  	= Settings.Get<bool>("DDprofileCHP", false);
            ddInfo.LevelsH264L3_1 				  		= Settings.Get<bool>("DDLevelsH264L3_1", false);
            ddInfo.LevelsH264L3_2 				  		= Settings.Get<bool>("DDLevelsH264L3_2", false);
            ddInfo.LevelsH264L4   				  		= Settings.Get<bool>("DDLevelsH264L4", false);
            ddInfo.LevelsH264L4_1 				  		= Settings.Get<bool>("DDLevelsH264L4_1", false);
            ddInfo.LevelsH264L4_2 				  		= Settings.Get<bool>("DDLevelsH264L4_2", false);

            // in milliseconds
            ddInfo.latencyField	                                    = Settings.Get<int>("DDLatencyField", 0);
            // in KB
            ddInfo.minSliceSizeField                                = Settings.Get<int>("DDMinSliceSizeField", 0);
            // in "block" corresponding to the size of the smallest allowed slice within the picture
            ddInfo.sliceEncodingParAllowedNumberSlicesPerPictureMinus1  = Settings.Get<int>("DDSliceEncodingParAllowedNumberSlicesPerPictureMinus1", 0);

            ddInfo.sliceEncodingParRatioOfMaxMinSliceSize               = Settings.Get<int>("DDSliceEncodingParRatioOfMaxMinSliceSize", 0);
            ddInfo.videoFrameRateControlSupported                       = Settings.Get<bool>("DDVideoFrameRateControlSupported", false);
            ddInfo.videoFrameRateControlAllowedTimeInterval             = Settings.Get<int>("DDVideoFrameRateControlAllowedTimeInterval", 0);
            ddInfo.videoFrameRateControlChangeSupported                 = Settings.Get<bool>("DDVideoFrameRateControlChangeSupported", false);

            return;
        }


        /// <summary>
        /// Fills three codec groups: LPCM with two mode flags, ACC with four channel-count flags
        /// and AC3 with three. Each group is followed by an int decoder latency.
        /// </summary>
        public static void ConfigureDCWFDAudioFormats(DCWFDAudioFormats ddInfo)
        {

            // audio IDs
            ddInfo.LPCMModesSupport2ChannelLPCMAudio 		= Settings.Get<bool>("DDLPCMModesSupport2ChannelLPCMAudio", false);
            ddInfo.LPCMModesSupportOtherAudioFormat 		= Settings.Get<bool>("DDLPCMModesSupportOtherAudioFormat", false);
            // The latency is read whether or not either LPCM mode flag is set, and it is 0 when
            // absent.
            ddInfo.LPCMDecoderLatency 						= Settings.Get<int>("DDLPCMDecoderLatency", 0);

            ddInfo.ACCModesSupport2Channel 					= Settings.Get<bool>("DDACCModesSupport2Channel", false);
            ddInfo.ACCModesSupport4Channel 					= Settings.Get<bool>("DDACCModesSupport4Channel", false);
            ddInfo.ACCModesSupport6Channel 					= Settings.Get<bool>("DDACCModesSupport6Channel", false);
            ddInfo.ACCModesSupport8Channel 					= Settings.Get<bool>("DDACCModesSupport8Channel", false);
            ddInfo.ACCDecoderLatency		 				= Settings.Get<int>("DDACCDecoderLatency", 0);

            // The AC3 group has no 8-channel flag, unlike the ACC group above.
            ddInfo.AC3ModesSupport2Channel 					= Settings.Get<bool>("DDAC3ModesSupport2Channel", false);
            ddInfo.AC3ModesSupport4Channel 					= Settings.Get<bool>("DDAC3ModesSupport4Channel", false);
            ddInfo.AC3ModesSupport6Channel 					= Settings.Get<bool>("DDAC3ModesSupport6Channel", false);
            ddInfo.AC3DecoderLatency						= Settings.Get<int>("DDAC3DecoderLatency", 0);
        }



        /// <summary>
        /// Only the HDCP20 flag is set on this sub-element, and it is false by default.
        /// </summary>
        public static void ConfigureDCWFDContentProtection(DCWFDContentProtection ddInfo)
        {
            ddInfo.contentProtectionHDCP20Supported 		= Settings.Get<bool>("DDContentProtectionHDCP20Supported", false);
        }

        /// <summary>
        /// Three extended-capability flags, each false when its setting is absent.
        /// </summary>
        public static void ConfigureDCWFDExtendedCapability(DCWFDExtendedCapability ddInfo)
        {
            ddInfo.extendedCapabilityUIBCSupported 				= Settings.Get<bool>("DDExtendedCapabilityUIBCSupported", false);
            ddInfo.extendedCapabilityI2CReadWriteSupported 		= Settings.Get<bool>("DDExtendedCapabilityI2CReadWriteSupported", false);
            ddInfo.extendedCapabilityPreferredDisplayModeSupported  = Settings.Get<bool>("DDExtendedCapabilityPreferredDisplayModeSupported", false);
        }

        public static void ConfigureDCWFDLocalIPAddress(DCWFDLocalIPAddress ddInfo)
        {
            // IPAddress.Parse throws FormatException on a value it cannot read, and nothing here
            // catches it.
            String _ip = Settings.Get<string>("DDLocalIPAddress", "0.0.0.0");
            ddInfo.ipAddress = IPAddress.Parse(_ip);
        }

        /// <summary>
        /// Fills the descriptor in place and returns nothing. It writes through ddInfo.deviceInfo
        /// and ddInfo.coupledSinkInfo, so both must already exist on the descriptor. It reads its
        /// own DDDecs and DDDec keys, separate from those Configure uses, and does not call
        /// UpdateDisplayIEs.
        /// </summary>
        public static void GetDisplaySettingDescriptor(DCWFDDeviceInfoDescriptor ddInfo)
        {
            // The three address parses here have no catch, unlike ConfigureDCWFDCoupledSinkInfo. A
            // bad value throws FormatException out of this method and leaves the fields set before
            // it already changed.
            string mac = Settings.Get<string>("DDDecsDeviceAddress", "00-00-00-00-00-00");
            ddInfo.deviceAddress = PhysicalAddress.Parse(mac);
            mac = Settings.Get<string>("DDDecsAssociatedBSSID", "00-00-00-00-00-00");
            ddInfo.associatedBSSID = PhysicalAddress.Parse(mac);
            // The int setting is cast to DCDisplayType without a range check.
            ddInfo.deviceInfo.type = (DCDisplayType)Settings.Get<int>("DDDecstype", 1); // default to primary sink
            ddInfo.deviceInfo.coupledSinkByWFDSink = Settings.Get<bool>("DDDecscoupledSinkByWFDSink", false);
            ddInfo.deviceInfo.coupledSinkByWFDSource = Settings.Get<bool>("DDDecscoupledSinkByWFDSource", false);
            ddInfo.deviceInfo.sessionAvailable = Settings.Get<bool>("DDDecssessionAvailable", false);
            ddInfo.deviceInfo.supportWSD = Settings.Get<bool>("DDDecssupportWSD", false);
            ddInfo.deviceInfo.preferP2P = Settings.Get<bool>("DDDecspreferP2P", false);
            ddInfo.deviceInfo.supportHDCP = Settings.Get<bool>("DDDecssupportHDCP", false);
            ddInfo.deviceInfo.supportSync = Settings.Get<bool>("DDDecssupportSync", false);
            // Unlike most defaults in this file, port and throughput default to non-zero numbers
            // when absent.
            ddInfo.deviceInfo.tcpPortNumber = Settings.Get<int>("DDDecstcpPortNumber", 5566);
            ddInfo.deviceInfo.maxAverageThroughput = Settings.Get<int>("DDDecsmaxAverageThroughput", 111);

            ddInfo.coupledSinkInfo.coupled = Settings.Get<bool>("DDDecCoupled", false);
            ddInfo.coupledSinkInfo.teardownCoupling = Settings.Get<bool>("DDDecTeardownCoupling", false);
            mac = Settings.Get<string>("DDDecsCoupledSinkAddress", "00-00-00-00-00-00");
            ddInfo.coupledSinkAddress = PhysicalAddress.Parse(mac);

        }

    }
}
