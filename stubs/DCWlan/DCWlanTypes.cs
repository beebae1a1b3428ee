// Stand-in for the Wi-Fi driver stack (Pritebex.DCWlan), which is hardware and host software and
// is not rebuilt: the data types that DirectConnect reads and writes.
namespace Pritebex.DCWlan
{
  using System;
  using System.ComponentModel;
  using System.Net;
  using System.Net.NetworkInformation;
  using Pritebex.DCWiFiDisplay;

  public enum DCAPWirelessBand
  {
    DC_AP_WIRELESS_BAND_16_2_4G,
  }

  public enum DCAuthMethod
  {
    OPEN,
  }

  public enum DCEncryptionMethod
  {
    NONE,
  }

  public enum DCProfileUserType
  {
    DC_USER_TYPE_CONNECT,
  }

  public enum DCRadioState
  {
    RadioOff = 0,
    RadioOn = 1,
    On = RadioOn,
  }

  public enum DCMode
  {
    DC_P2P_MODE_NONE,
    DC_P2P_MODE_P2P_CLIENT,
    DC_P2P_MODE_GO_PROPAGATION,
    DCP2PClient = DC_P2P_MODE_P2P_CLIENT,
    DCP2PGroupOwner = DC_P2P_MODE_GO_PROPAGATION,
  }

  public enum DCWPSMethod
  {
    WPS_PBC = 0,
    WPS_PIN_DISPLAY,
    WPS_PIN_KEYPAD,
  }

  public enum DCP2PDevicePasswordType
  {
    Pbc,
    PinRandom,
    LabelPin,
    LabelPda,
    Pda,
  }

  public enum DCDeviceType
  {
    DC_DeviceUnknown = 0,
    DC_MediaDevice = 1,
    DC_DeskTop = 2,
    DC_Notebook = 3,
    DC_Handheld = 4,
    DC_SmartPhone = 5,
    DC_GameConsole = 6,
    DC_Mp3Player = 7,
    DC_Camera = 8,
    DC_Printer = 9,
    DC_MFD = 10,
    DC_Display = 11,
    DC_InputDevice = 12,
    DC_Storage = 13,
    DC_NetworkInfrastructure = 14,
    DC_DirectDisplay = 15,
    DC_DeviceTypeInvalid = 16,
  }

  public enum DCEventType
  {
    DCEVENT_ADAPTER_ADDED,
    DCEVENT_ADAPTER_REMOVED,
    DeviceLeft,
    DeviceAuthenticated,
    ConnectedToNetwork,
    ConnectToNetworkFailed,
    DisconnectedFromNetwork,
    RadioStateChanged,
    ProfileChanged,
    ConnectStatusChanged,
    DeviceDiscovered,
    DeviceLost,
    P2PConnectRequest,
    P2PPbcStartReq,
    P2PPinPrdReq,
    P2PPinConfReq,
    P2PPinStartReq,
    P2PInviteReq,
    P2PInvitePersistedGroupRequest,
    P2PInviteResult,
    GroupStarted,
    GroupStartFailed,
    GroupNetworkEstablished,
    GroupRemoved,
    P2PConnectResult,
    P2PEnablingCompleted,
    ConnectionLost,
    RadioSwitchCompleted,
  }

  public class DCEventArgs : EventArgs
  {
    public DCEventArgs(DCEventType type, object eventObj)
    {
      this.type = type;
      this.eventObj = eventObj;
    }

    public DCEventType type { get; private set; }

    public object eventObj { get; private set; }
  }

  public struct DCIPRange
  {
    public byte from;
    public byte to;
  }

  public class DCP2PConfig
  {
    public bool enabled = true;
    public string devName = Environment.MachineName;
    public DCDeviceType type = DCDeviceType.DC_DeskTop;
    public int go_intent;
    public int listen_channel = 1;
    public int op_channel = 1;
    public int listen_class = 81;
    public int op_class = 81;
    public string ssidPostfix = string.Empty;
    public string manufacturer = string.Empty;
    public string model = string.Empty;
    public string modelNum = string.Empty;
    public string SerialNum = string.Empty;
    public DCWPSMethod wps_method;

    internal DCP2PConfig Copy()
    {
      return (DCP2PConfig)MemberwiseClone();
    }
  }

  public class DCDhcpConfig
  {
    public IPAddress subnet = IPAddress.Parse("192.168.137.0");
    public IPAddress gateway = IPAddress.Parse("192.168.137.1");
    public IPAddress mask = IPAddress.Parse("255.255.255.0");
    public DCIPRange range = new DCIPRange { from = 2, to = 254 };
    public uint leaseTime = 86400;
    public bool enabled = true;
    public bool autoIPAddress = true;

    internal DCDhcpConfig Copy()
    {
      return (DCDhcpConfig)MemberwiseClone();
    }
  }

  public class DCICSConfig
  {
    public bool enabled;
    public string wanInterfaceId;

    internal DCICSConfig Copy()
    {
      return (DCICSConfig)MemberwiseClone();
    }
  }

  public class DCHostProfile
  {
    public string profileName = "DirectConnect";
    public bool autoConnect;
    public DCAPWirelessBand hostapBand;
    public int hostChannel;
    public DCAuthMethod authentication;
    public DCEncryptionMethod encryption;
    public string ssid;
    public DCProfileUserType userType;
    public DCP2PConfig p2pSettings = new DCP2PConfig();
    public DCDhcpConfig dhcpSettings = new DCDhcpConfig();
    public DCICSConfig icsSettings = new DCICSConfig();

    internal DCHostProfile Copy()
    {
      var copy = (DCHostProfile)MemberwiseClone();
      copy.p2pSettings = p2pSettings.Copy();
      copy.dhcpSettings = dhcpSettings.Copy();
      copy.icsSettings = icsSettings.Copy();
      return copy;
    }
  }

  public struct P2PProfile
  {
    public string ssid;
    public bool goMode;
  }

  public class DCRadio
  {
    public DCRadioState state = DCRadioState.RadioOn;
  }

  public abstract class DCRawDevice
  {
    public PhysicalAddress Address { get; protected set; }
  }

  /// <summary>
  /// A peer found by discovery or named in a request.
  /// </summary>
  public class DCP2PDevice : DCRawDevice
  {
    public DCP2PDevice(PhysicalAddress address)
    {
      Address = address;
    }

    public PhysicalAddress p2pDeviceAddress { get { return Address; } }

    public string Description { get; set; }

    public DCDeviceType type { get; set; }

    public bool isNetworkHost { get; set; }

    public bool configMethodSupportPBC { get; set; }

    public bool configMethodSupportEnterPin { get; set; }

    public bool configMethodSupportDisplayPin { get; set; }

    public bool configMethodSupportStaticPin { get; set; }

    public DCWFDInfo DCWFDInfo { get; set; }

    public override string ToString()
    {
      return Description;
    }
  }

  /// <summary>
  /// A member of the group this PC is in.
  /// </summary>
  public class DCDevice : DCRawDevice, INotifyPropertyChanged
  {
    public DCDevice(DCP2PDevice p2pDevice, IPAddress ipAddress)
    {
      Address = p2pDevice.Address;
      this.p2pDevice = p2pDevice;
      this.ipAddress = ipAddress;
      StartTime = DateTime.Now.Ticks;
    }

    public event PropertyChangedEventHandler PropertyChanged;

    public PhysicalAddress macAddress { get { return Address; } }

    public string name { get { return p2pDevice.Description; } }

    public string friendlyName { get { return p2pDevice.Description; } }

    public DCDeviceType type { get { return p2pDevice.type; } }

    public IPAddress ipAddress { get; private set; }

    public IPAddress ip6Address { get { return IPAddress.IPv6None; } }

    public long StartTime { get; private set; }

    public DCP2PDevice p2pDevice { get; private set; }

    protected void RaisePropertyChanged(string name)
    {
      var handler = PropertyChanged;
      if (handler != null)
      {
        handler(this, new PropertyChangedEventArgs(name));
      }
    }
  }

  public class DCP2PConnectionRequest
  {
    public PhysicalAddress deviceAddr;
    public DCP2PDevicePasswordType connMethod;
  }
}
