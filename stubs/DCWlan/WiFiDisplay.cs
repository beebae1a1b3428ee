// Stand-in for the Miracast source (Pritebex.DCWiFiDisplay), which is host software and is not
// rebuilt: the display interface's information elements, and a display device whose session and
// stream states are kept in memory.
namespace Pritebex.DCWiFiDisplay
{
  using System;
  using System.Net;
  using System.Net.NetworkInformation;
  using Pritebex.DCWlan;

  public enum DCDisplayType
  {
    Source = 0,
    PrimarySink = 1,
    SecondarySink = 2,
    SourceAndSink = 3,
    DCDISPLAY_UNKNOWN = 0xFFFF,
  }

  public enum NativeResolutionRefreshRateIndexes
  {
  }

  public enum DDAudioEncoderType
  {
  }

  public enum DDSessionMgmtType
  {
  }

  public enum DDTransportType
  {
  }

  public enum DDVideoEncoderType
  {
  }

  public enum DDState
  {
    eDDStateIdle = 0,
    eDDStateSessionStarted = 2,
    eDDStateStreamSatred = 3,
    eDDStateBeLeezed = 6,
    eDDStateBeLeezedStare = 7,
  }

  public enum DDStatus
  {
    eDDStsOk = 0,
    eDDStsWrongState = 1,
  }

  public class DDEventArgs : EventArgs
  {
  }

  public delegate void DDEventCallback(DDEventArgs e);

  public class DCDisplayCapRect
  {
    public int Left { get; set; }

    public int Top { get; set; }

    public int Right { get; set; }

    public int Bottom { get; set; }
  }

  public class DCDisplayConfig
  {
    public DCDisplayConfig(string serviceConfigurationPath, IPAddress destIPAddress, IPAddress sourceIPAddress, IPAddress secondDestIPAddress, uint portNumber, DDSessionMgmtType sessionMgmtType, DDVideoEncoderType videoEncoderType, bool videoEncoderHwAccelEnable, bool uibcEnable, DDAudioEncoderType audioEncoderType, DDTransportType transportType, DCDisplayCapRect captureRect)
    {
    }
  }

  /// <summary>
  /// A connected display peer: Idle, session started, stream started.
  /// </summary>
  public class DCDisplayDevice : DCDevice
  {
    private DDEventCallback _callback;

    public DCDisplayDevice(DCP2PDevice p2pDevice, IPAddress ipAddress)
      : base(p2pDevice, ipAddress)
    {
    }

    public DDState CurrentState { get; private set; }

    public DDStatus StartSession(DCDisplayConfig config, DDEventCallback callback)
    {
      _callback = callback;
      return Move(DDState.eDDStateIdle, DDState.eDDStateSessionStarted);
    }

    public DDStatus StartStream()
    {
      return Move(DDState.eDDStateSessionStarted, DDState.eDDStateStreamSatred);
    }

    public DDStatus StopStream()
    {
      return Move(DDState.eDDStateStreamSatred, DDState.eDDStateSessionStarted);
    }

    public DDStatus StopSession()
    {
      return CurrentState == DDState.eDDStateIdle ? DDStatus.eDDStsWrongState : Move(CurrentState, DDState.eDDStateIdle);
    }

    public DDStatus OpenFilterGraphView()
    {
      return DDStatus.eDDStsOk;
    }

    public DDStatus CloseFilterGraphView()
    {
      return DDStatus.eDDStsOk;
    }

    public DDStatus SetCaptureRect(DCDisplayCapRect rect)
    {
      return DDStatus.eDDStsOk;
    }

    private DDStatus Move(DDState from, DDState to)
    {
      if (CurrentState != from)
      {
        return DDStatus.eDDStsWrongState;
      }

      CurrentState = to;
      RaisePropertyChanged("CurrentState");
      if (_callback != null)
      {
        _callback(new DDEventArgs());
      }

      return DDStatus.eDDStsOk;
    }
  }

  public class DCWFDInterface
  {
    public DCWFDInterface()
    {
      displayIEs = new DCWFDInfo();
    }

    public DCWFDInfo displayIEs { get; private set; }

    public void UpdateDisplayIEs()
    {
    }
  }

  /// <summary>
  /// The Wi-Fi Display information elements of this PC or of a peer.
  /// </summary>
  public class DCWFDInfo
  {
    public DCWFDDeviceInfo DCWFDDeviceInfoSub = new DCWFDDeviceInfo();
    public DCWFDLocalIPAddress DCWFDLocalIPAddressSub = new DCWFDLocalIPAddress();
    public DCWFDExtendedCapability DCWFDExtendedCapabilitySub = new DCWFDExtendedCapability();
    public DCWFDContentProtection DCWFDContentProtectionSub = new DCWFDContentProtection();
    public DCWFDVideoFormats DCWFDVideoFormatsSub = new DCWFDVideoFormats();
    public DCWFDAudioFormats DCWFDAudioFormatsSub = new DCWFDAudioFormats();
    public DCWFD3DVideoFormats DCWFD3DVideoFormatsSub = new DCWFD3DVideoFormats();
    public DCWFDCoupledSinkInfo DCWFDCoupledSinkInfoSub = new DCWFDCoupledSinkInfo();
    public DCWFDAssociatedBSSID DCWFDAssociatedBSSIDSub = new DCWFDAssociatedBSSID();
  }

  public class DCWFDDeviceInfo
  {
    public DCDisplayType type = DCDisplayType.PrimarySink;
    public bool coupledSinkByWFDSink;
    public bool coupledSinkByWFDSource;
    public bool sessionAvailable = true;
    public bool supportWSD;
    public bool preferP2P;
    public bool supportHDCP;
    public bool supportSync;
    public int tcpPortNumber = 7236;
    public int maxAverageThroughput;
  }

  public class DCWFDDeviceInfoDescriptor
  {
    public PhysicalAddress deviceAddress;
    public PhysicalAddress associatedBSSID;
    public PhysicalAddress coupledSinkAddress;
    public DCWFDDeviceInfo deviceInfo = new DCWFDDeviceInfo();
    public DCWFDCoupledSinkInfo coupledSinkInfo = new DCWFDCoupledSinkInfo();
  }

  public class DCWFDLocalIPAddress
  {
    public IPAddress ipAddress;
  }

  public class DCWFDExtendedCapability
  {
    public bool extendedCapabilityUIBCSupported;
    public bool extendedCapabilityI2CReadWriteSupported;
    public bool extendedCapabilityPreferredDisplayModeSupported;
  }

  public class DCWFDContentProtection
  {
    public bool contentProtectionHDCP20Supported;
  }

  public class DCWFDCoupledSinkInfo
  {
    public bool coupled;
    public bool teardownCoupling;
    public PhysicalAddress coupledDeviceAddress;
  }

  public class DCWFDAssociatedBSSID
  {
    public PhysicalAddress associatedBSSID;
  }

  /// <summary>
  /// The H.264 profile, level and frame-rate fields that 2D and 3D video formats share.
  /// </summary>
  public class DCWFDVideoCodec
  {
    public bool profileCBP;
    public bool profileCHP;
    public bool LevelsH264L3_1;
    public bool LevelsH264L3_2;
    public bool LevelsH264L4;
    public bool LevelsH264L4_1;
    public bool LevelsH264L4_2;
    public int latencyField;
    public int minSliceSizeField;
    public int sliceEncodingParAllowedNumberSlicesPerPictureMinus1;
    public int sliceEncodingParRatioOfMaxMinSliceSize;
    public bool videoFrameRateControlSupported;
    public int videoFrameRateControlAllowedTimeInterval;
    public NativeResolutionRefreshRateIndexes nativeResolutionRefreshRateIndex;
    public bool videoFrameRateControlChangeSupported;
  }

  public class DCWFDVideoFormats : DCWFDVideoCodec
  {
    public bool CEAResolutionRefreshRate640x480P60;
    public bool CEAResolutionRefreshRate720x480P60;
    public bool CEAResolutionRefreshRate720x480I60;
    public bool CEAResolutionRefreshRate720x576P50;
    public bool CEAResolutionRefreshRate720x576I50;
    public bool CEAResolutionRefreshRate1280x720P30;
    public bool CEAResolutionRefreshRate1280x720P60;
    public bool CEAResolutionRefreshRate1920x1080P30;
    public bool CEAResolutionRefreshRate1920x1080P60;
    public bool CEAResolutionRefreshRate1920x1080I60;
    public bool CEAResolutionRefreshRate1280x720P25;
    public bool CEAResolutionRefreshRate1280x720P50;
    public bool CEAResolutionRefreshRate1920x1080P25;
    public bool CEAResolutionRefreshRate1920x1080P50;
    public bool CEAResolutionRefreshRate1920x1080I50;
    public bool CEAResolutionRefreshRate1280x720P24;
    public bool CEAResolutionRefreshRate1920x1080P24;
    public bool VESAResolutionRefreshRate800x600P30;
    public bool VESAResolutionRefreshRate800x600P60;
    public bool VESAResolutionRefreshRate1024x768P30;
    public bool VESAResolutionRefreshRate1024x768P60;
    public bool VESAResolutionRefreshRate1152x864P30;
    public bool VESAResolutionRefreshRate1152x864P60;
    public bool VESAResolutionRefreshRate1280x768P30;
    public bool VESAResolutionRefreshRate1280x768P60;
    public bool VESAResolutionRefreshRate1280x800P30;
    public bool VESAResolutionRefreshRate1280x800P60;
    public bool VESAResolutionRefreshRate1360x768P30;
    public bool VESAResolutionRefreshRate1360x768P60;
    public bool VESAResolutionRefreshRate1366x768P30;
    public bool VESAResolutionRefreshRate1366x768P60;
    public bool VESAResolutionRefreshRate1280x1024P30;
    public bool VESAResolutionRefreshRate1280x1024P60;
    public bool VESAResolutionRefreshRate1400x1050P30;
    public bool VESAResolutionRefreshRate1400x1050P60;
    public bool VESAResolutionRefreshRate1440x900P30;
    public bool VESAResolutionRefreshRate1440x900P60;
    public bool VESAResolutionRefreshRate1600x900P30;
    public bool VESAResolutionRefreshRate1600x900P60;
    public bool VESAResolutionRefreshRate1600x1200P30;
    public bool VESAResolutionRefreshRate1600x1200P60;
    public bool VESAResolutionRefreshRate1680x1024P30;
    public bool VESAResolutionRefreshRate1680x1024P60;
    public bool VESAResolutionRefreshRate1680x1050P30;
    public bool VESAResolutionRefreshRate1680x1050P60;
    public bool VESAResolutionRefreshRate1920x1200P30;
    public bool VESAResolutionRefreshRate1920x1200P60;
    public bool HHResolutionRefreshRate800x480P30;
    public bool HHResolutionRefreshRate800x480P60;
    public bool HHResolutionRefreshRate854x480P30;
    public bool HHResolutionRefreshRate854x480P60;
    public bool HHResolutionRefreshRate864x480P30;
    public bool HHResolutionRefreshRate864x480P60;
    public bool HHResolutionRefreshRate640x360P30;
    public bool HHResolutionRefreshRate640x360P60;
    public bool HHResolutionRefreshRate960x540P30;
    public bool HHResolutionRefreshRate960x540P60;
    public bool HHResolutionRefreshRate848x480P30;
    public bool HHResolutionRefreshRate848x480P60;
  }

  public class DCWFD3DVideoFormats : DCWFDVideoCodec
  {
    public bool D3Cap1920x540p540p24TopBottom;
    public bool D3Cap1280x360p360p60TopBottom;
    public bool D3Cap1280x360p360p50TopBottom;
    public bool D3Cap1920x1080p24x2FrameSeq;
    public bool D3Cap1280x720p60x2FrameSeq;
    public bool D3Cap1280x720p30x2FrameSeq;
    public bool D3Cap1280x720p50x2FrameSeq;
    public bool D3Cap1280x720p25x2FrameSeq;
    public bool D3Cap1920x1080p45p1080p24FrameParking;
    public bool D3Cap1280x720p30p720p60FrameParking;
    public bool D3Cap1280x720p30p720p30FrameParking;
    public bool D3Cap1280x720p30p720p50FrameParking;
    public bool D3Cap1280x720p30p720p25FrameParking;
    public bool D3Cap960p960x1080i60SideBySide;
    public bool D3Cap960p960x1080i50SideBySide;
  }

  public class DCWFDAudioFormats
  {
    public bool LPCMModesSupport2ChannelLPCMAudio;
    public bool LPCMModesSupportOtherAudioFormat;
    public int LPCMDecoderLatency;
    public bool ACCModesSupport2Channel;
    public bool ACCModesSupport4Channel;
    public bool ACCModesSupport6Channel;
    public bool ACCModesSupport8Channel;
    public int ACCDecoderLatency;
    public bool AC3ModesSupport2Channel;
    public bool AC3ModesSupport4Channel;
    public bool AC3ModesSupport6Channel;
    public int AC3DecoderLatency;
  }
}
