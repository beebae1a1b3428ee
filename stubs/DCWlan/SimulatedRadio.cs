// Stand-in for the Wi-Fi driver stack (Pritebex.DCWlan), which is hardware and host software and
// is not rebuilt: a simulated radio with one WLAN adapter. Its peers are read from the text file
// that the environment variable DC_SIMULATED_PEERS names (see README.md). Every driver event is
// raised later, on the dispatcher of the thread that created the DCAdaptersManager.
namespace Pritebex.DCWlan
{
  using System;
  using System.Collections.Generic;
  using System.Collections.ObjectModel;
  using System.IO;
  using System.Linq;
  using System.Net;
  using System.Net.NetworkInformation;
  using System.Windows.Threading;
  using Pritebex.DCWiFiDisplay;

  public class DCAdaptersManager : IDisposable
  {
    public DCAdaptersManager()
    {
      var dispatcher = Dispatcher.CurrentDispatcher;
      var adapter = new DCAdapter { name = "Simulated Wi-Fi Direct adapter" };
      adapter.wlanInterface = new DCWlanVInterface(dispatcher);
      wlanAdapters = new ReadOnlyObservableCollection<DCAdapter>(new ObservableCollection<DCAdapter> { adapter });
    }

    public event EventHandler<DCEventArgs> BroadcastEvent;

    public ReadOnlyObservableCollection<DCAdapter> wlanAdapters { get; private set; }

    public void Dispose()
    {
      BroadcastEvent = null;
      foreach (var adapter in wlanAdapters)
      {
        adapter.wlanInterface.Dispose();
      }
    }
  }

  public class DCAdapter
  {
    public string name;
    public DCWlanVInterface wlanInterface;
  }

  public class DCWlanVInterface : IDisposable
  {
    private readonly Dispatcher _dispatcher;
    private DCHostProfile _profile;

    internal DCWlanVInterface(Dispatcher dispatcher)
    {
      _dispatcher = dispatcher;
      radios = new[] { new DCRadio() };
      radioHardware = DCRadioState.RadioOn;
      hostInterface = new DCHostVInterface(this);
    }

    public event EventHandler<DCEventArgs> ProcessEvent;

    public DCRadioState radioHardware { get; private set; }

    public IEnumerable<DCRadio> radios { get; private set; }

    public DCHostVInterface hostInterface { get; private set; }

    internal Dispatcher Dispatcher
    {
      get { return _dispatcher; }
    }

    internal DCP2PVInterface P2P { get; private set; }

    /// <summary>
    /// The stored profile is kept and handed out as copies, so only CreateProfile changes it.
    /// </summary>
    public DCHostProfile GetFirstHostProfile()
    {
      return _profile == null ? null : _profile.Copy();
    }

    public void CreateProfile(DCHostProfile profile)
    {
      _profile = profile.Copy();
    }

    public void DeleteProfile(string profileName)
    {
      if (_profile == null || _profile.profileName != profileName)
      {
        throw new InvalidOperationException("No profile named " + profileName);
      }

      _profile = null;
    }

    public DCP2PVInterface EnableP2PMode(bool enable, DCP2PConfig config)
    {
      P2P = enable ? new DCP2PVInterface(this, config) : null;
      return P2P;
    }

    public DCWFDInterface EnableDisplay(bool enable)
    {
      return enable ? new DCWFDInterface() : null;
    }

    public void Dispose()
    {
      hostInterface.DisconnectNetwork();
      ProcessEvent = null;
      P2P = null;
    }

    /// <summary>
    /// Raises the event later, never inside the call that causes it.
    /// </summary>
    internal void Raise(DCEventType type, object eventObj)
    {
      _dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>
      {
        var handler = ProcessEvent;
        if (handler != null)
        {
          handler(this, new DCEventArgs(type, eventObj));
        }
      }));
    }
  }

  public class DCHostVInterface
  {
    private readonly DCWlanVInterface _wlan;
    private readonly ObservableCollection<DCDevice> _neighbors = new ObservableCollection<DCDevice>();

    internal DCHostVInterface(DCWlanVInterface wlan)
    {
      _wlan = wlan;
      neighbors = new ReadOnlyObservableCollection<DCDevice>(_neighbors);
    }

    public DCMode p2pMode { get; private set; }

    public DCHostProfile p2pProfile { get; private set; }

    public ReadOnlyObservableCollection<DCDevice> neighbors { get; private set; }

    public string GetVirtualMacAddress()
    {
      return "02AA00000001";
    }

    /// <summary>
    /// Keeps the group of a member, so that the member can be reconnected later.
    /// </summary>
    public bool SaveDeviceNetworkInfo(DCDevice device)
    {
      return _neighbors.Contains(device) && _wlan.P2P.KeepReconnectable(device.Address);
    }

    public void DisconnectNetwork()
    {
      if (p2pMode == DCMode.DC_P2P_MODE_NONE)
      {
        return;
      }

      _neighbors.Clear();
      p2pMode = DCMode.DC_P2P_MODE_NONE;
      p2pProfile = null;
      _wlan.Raise(DCEventType.GroupRemoved, null);
    }

    public void StartWPSPushButtonMode()
    {
      _wlan.P2P.AdmitByWps(d => d.configMethodSupportPBC);
    }

    public void StartWPSPinMode(string pin)
    {
      _wlan.P2P.AdmitByWps(d => d.configMethodSupportEnterPin || d.configMethodSupportDisplayPin);
    }

    internal void StartGroup(string ssid, bool goMode)
    {
      p2pMode = goMode ? DCMode.DCP2PGroupOwner : DCMode.DCP2PClient;
      p2pProfile = new DCHostProfile { ssid = ssid };
    }

    internal void AddNeighbor(SimulatedPeer peer)
    {
      if (_neighbors.All(d => !d.Address.Equals(peer.Device.Address)))
      {
        _neighbors.Add(peer.IsDisplay ? new DCDisplayDevice(peer.Device, peer.IPAddress) : new DCDevice(peer.Device, peer.IPAddress));
      }
    }
  }

  public class DCP2PVInterface
  {
    private readonly DCWlanVInterface _wlan;
    private readonly ObservableCollection<DCP2PDevice> _peers = new ObservableCollection<DCP2PDevice>();
    private readonly Dictionary<PhysicalAddress, P2PProfile> _reconnectable = new Dictionary<PhysicalAddress, P2PProfile>();
    private readonly Random _random = new Random();
    private List<SimulatedPeer> _known = new List<SimulatedPeer>();
    private DCP2PConfig _config;
    private SimulatedPeer _lastRequester;
    private bool _listening;
    private P2PProfile _group;
    private int _operation;

    internal DCP2PVInterface(DCWlanVInterface wlan, DCP2PConfig config)
    {
      _wlan = wlan;
      _config = config;
      peers = new ReadOnlyObservableCollection<DCP2PDevice>(_peers);
    }

    public enum P2PConnectionResult
    {
      CommandExecuteOk = 0,
      Success = CommandExecuteOk,
      Failed,
    }

    public enum P2PInvitationResult
    {
      Success,
      DeviceNotFound,
      NoResultInTime,
      SendExceptionOccur,
      UnknownGroup,
    }

    public enum P2PServiceType
    {
      VendorSpecific,
    }

    public enum P2PDiscoveryType
    {
      Default,
    }

    public ReadOnlyObservableCollection<DCP2PDevice> peers { get; private set; }

    public void EnableHT40Mode(bool enable)
    {
    }

    public void EnableServiceDiscovery(P2PServiceType type, string query)
    {
    }

    public void FlushDeviceList()
    {
      _peers.Clear();
    }

    public void StartDiscovery()
    {
      StartDiscovery(0, P2PDiscoveryType.Default);
    }

    /// <summary>
    /// While the PC owns a group, peers that want to join it send their join requests.
    /// </summary>
    public void StartDiscovery(uint timeout, P2PDiscoveryType type)
    {
      var operation = LoadPeers();
      _listening = false;
      foreach (var peer in _known)
      {
        Later(operation, () =>
        {
          if (!_peers.Contains(peer.Device))
          {
            _peers.Add(peer.Device);
          }

          _wlan.Raise(DCEventType.DeviceDiscovered, peer.Device);
        });
      }

      if (_wlan.hostInterface.p2pMode == DCMode.DCP2PGroupOwner)
      {
        SendRequests(operation, true);
      }
    }

    /// <summary>
    /// Also ends a listen, and then a request that was not answered is forgotten.
    /// </summary>
    public void StopDiscovery()
    {
      _operation++;
      if (_listening)
      {
        _listening = false;
        _lastRequester = null;
      }
    }

    /// <summary>
    /// Peers send their connect and persisted-group requests; join requests wait for a group.
    /// </summary>
    public void StartListen(uint timeout)
    {
      SendRequests(LoadPeers(), false);
      _listening = true;
    }

    public DCP2PDevice GetPeerInfo(PhysicalAddress deviceAddress)
    {
      var peer = Find(deviceAddress);
      return peer == null ? null : peer.Device;
    }

    public void ConnectPeer(DCP2PDevice device, bool persistent)
    {
      Connect(device, persistent, null);
    }

    public void JoinPeerGroup(DCP2PDevice device, bool persistent)
    {
      Connect(device, persistent, false);
    }

    public string ConnectPeerUsingRandomPin(DCP2PDevice device, bool persistent)
    {
      Connect(device, persistent, null);
      return NewPin();
    }

    public string JoinPeerGroupUsingRandomPin(DCP2PDevice device, bool persistent)
    {
      Connect(device, persistent, false);
      return NewPin();
    }

    public void ConnectPeerUsingPeerPin(DCP2PDevice device, string pin, bool persistent)
    {
      Connect(device, persistent, null);
    }

    public void AcceptReconnect(DCP2PDevice device)
    {
      Connect(device, true, null);
    }

    public void CancelConnecting()
    {
      _operation++;
    }

    public void InvitePeer(DCP2PDevice device)
    {
      var peer = Require(device);
      var operation = _operation;
      Later(operation, () =>
      {
        if (peer.Answer == PeerAnswer.Accept)
        {
          Admit(peer);
        }
        else if (peer.Answer == PeerAnswer.Refuse)
        {
          _wlan.Raise(DCEventType.P2PInviteResult, P2PInvitationResult.NoResultInTime);
        }
      });
    }

    public string IsReconnectable(DCP2PDevice device)
    {
      P2PProfile profile;
      return device != null && _reconnectable.TryGetValue(device.Address, out profile) ? profile.ssid : null;
    }

    public P2PProfile Reconnect(DCP2PDevice device)
    {
      P2PProfile profile;
      if (!_reconnectable.TryGetValue(device.Address, out profile))
      {
        return new P2PProfile();
      }

      var peer = Require(device);
      Later(_operation, () =>
      {
        if (peer.Answer == PeerAnswer.Accept)
        {
          FormGroup(peer, profile.goMode, true);
        }
        else if (peer.Answer == PeerAnswer.Refuse)
        {
          _wlan.Raise(DCEventType.P2PInviteResult, P2PInvitationResult.DeviceNotFound);
        }
      });
      return profile;
    }

    public bool RemoveReconnectable(DCRawDevice device)
    {
      return _reconnectable.Remove(device.Address);
    }

    /// <summary>
    /// Starts the saved group as its owner; the peer then joins it.
    /// </summary>
    public bool StartPersistedGroup(P2PProfile profile)
    {
      var address = _reconnectable.FirstOrDefault(r => r.Value.ssid == profile.ssid).Key;
      var peer = address == null ? null : Find(address);
      if (peer == null)
      {
        return false;
      }

      Later(_operation, () => FormGroup(peer, true, true));
      return true;
    }

    public bool P2PConfigUpdate(DCP2PConfig config)
    {
      _config = config;
      return true;
    }

    internal bool KeepReconnectable(PhysicalAddress address)
    {
      _reconnectable[address] = _group;
      return true;
    }

    /// <summary>
    /// While hosting, WPS brings in the peer whose request waits, or else the first peer; only a
    /// peer that is not yet in the group and has the WPS method.
    /// </summary>
    internal void AdmitByWps(Func<DCP2PDevice, bool> hasMethod)
    {
      var host = _wlan.hostInterface;
      var outside = _known.Where(p => hasMethod(p.Device) && host.neighbors.All(d => !d.Address.Equals(p.Device.Address))).ToList();
      var peer = outside.Contains(_lastRequester) ? _lastRequester : outside.FirstOrDefault();
      _lastRequester = null;
      if (peer != null)
      {
        Later(_operation, () =>
        {
          if (peer.Answer == PeerAnswer.Accept)
          {
            Admit(peer);
          }
        });
      }
    }

    private void Connect(DCP2PDevice device, bool persistent, bool? goMode)
    {
      var peer = Require(device);
      if (peer == _lastRequester)
      {
        _lastRequester = null;
      }

      Later(++_operation, () =>
      {
        if (peer.Answer == PeerAnswer.Accept)
        {
          FormGroup(peer, goMode ?? (!peer.Device.isNetworkHost && _config.go_intent >= peer.Intent), persistent);
        }
        else if (peer.Answer == PeerAnswer.Refuse)
        {
          _wlan.Raise(DCEventType.P2PConnectResult, P2PConnectionResult.Failed);
        }
      });
    }

    private void FormGroup(SimulatedPeer peer, bool goMode, bool persistent)
    {
      var ssid = "DIRECT-" + peer.Device.Address.ToString().Substring(8) + "-" + Environment.MachineName;
      var host = _wlan.hostInterface;
      host.StartGroup(ssid, goMode);
      host.AddNeighbor(peer);
      _group = new P2PProfile { ssid = ssid, goMode = goMode };
      if (persistent)
      {
        KeepReconnectable(peer.Device.Address);
      }

      _wlan.Raise(DCEventType.GroupStarted, _group);
      if (goMode)
      {
        _wlan.Raise(DCEventType.DeviceAuthenticated, peer.Device.Address.ToString());
      }
    }

    private void Admit(SimulatedPeer peer)
    {
      _wlan.hostInterface.AddNeighbor(peer);
      _wlan.Raise(DCEventType.DeviceAuthenticated, peer.Device.Address.ToString());
    }

    private void SendRequests(int operation, bool join)
    {
      foreach (var peer in _known.Where(p => p.Request != null && p.IsJoin == join))
      {
        Later(operation, () =>
        {
          _lastRequester = peer;
          _wlan.Raise(peer.Request.Item1, new DCP2PConnectionRequest { deviceAddr = peer.Device.Address, connMethod = peer.Request.Item2 });
        });
      }
    }

    private string NewPin()
    {
      return _random.Next(0, 100000000).ToString("D8");
    }

    private SimulatedPeer Find(PhysicalAddress address)
    {
      return _known.FirstOrDefault(p => p.Device.Address.Equals(address));
    }

    private SimulatedPeer Require(DCP2PDevice device)
    {
      var peer = Find(device.Address);
      if (peer == null)
      {
        throw new InvalidOperationException("Unknown peer " + device.Address);
      }

      return peer;
    }

    /// <summary>
    /// Reads the peers file again; peers already known keep their device objects.
    /// </summary>
    private int LoadPeers()
    {
      var path = Environment.GetEnvironmentVariable(SimulatedPeer.PeersFileVariable);
      var lines = string.IsNullOrEmpty(path) || !File.Exists(path) ? new string[0] : File.ReadAllLines(path);
      _known = lines
        .Where(l => l.Trim().Length > 0 && !l.TrimStart().StartsWith("#"))
        .Select(l => SimulatedPeer.Parse(l, Find))
        .ToList();
      return ++_operation;
    }

    /// <summary>
    /// Runs the step later on the dispatcher, unless the operation was stopped or cancelled.
    /// </summary>
    private void Later(int operation, Action step)
    {
      _wlan.Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>
      {
        if (operation == _operation)
        {
          step();
        }
      }));
    }
  }

  internal enum PeerAnswer
  {
    Accept,
    Refuse,
    Silent,
  }

  /// <summary>
  /// One line of the peers file:
  /// name;MAC;device type;WPS methods;GO intent;hosts a group;display;IP address;answer;request
  /// </summary>
  internal class SimulatedPeer
  {
    public const string PeersFileVariable = "DC_SIMULATED_PEERS";

    private static readonly Dictionary<string, Tuple<DCEventType, DCP2PDevicePasswordType>> Requests = new Dictionary<string, Tuple<DCEventType, DCP2PDevicePasswordType>>
    {
      { "pbc", Tuple.Create(DCEventType.P2PConnectRequest, DCP2PDevicePasswordType.Pbc) },
      { "pin", Tuple.Create(DCEventType.P2PConnectRequest, DCP2PDevicePasswordType.PinRandom) },
      { "join-pbc", Tuple.Create(DCEventType.P2PPbcStartReq, DCP2PDevicePasswordType.Pbc) },
      { "join-pin", Tuple.Create(DCEventType.P2PPinPrdReq, DCP2PDevicePasswordType.LabelPin) },
      { "persisted", Tuple.Create(DCEventType.P2PInvitePersistedGroupRequest, DCP2PDevicePasswordType.Pbc) },
    };

    public DCP2PDevice Device { get; private set; }

    public int Intent { get; private set; }

    public bool IsDisplay { get; private set; }

    public IPAddress IPAddress { get; private set; }

    public PeerAnswer Answer { get; private set; }

    public Tuple<DCEventType, DCP2PDevicePasswordType> Request { get; private set; }

    public bool IsJoin
    {
      get { return Request.Item1 == DCEventType.P2PPbcStartReq || Request.Item1 == DCEventType.P2PPinPrdReq; }
    }

    public static SimulatedPeer Parse(string line, Func<PhysicalAddress, SimulatedPeer> known)
    {
      var f = line.Split(';').Select(s => s.Trim()).ToArray();
      if (f.Length < 10)
      {
        throw new FormatException("A peer line needs at least 10 fields: " + line);
      }

      var address = PhysicalAddress.Parse(f[1].ToUpperInvariant());
      var previous = known(address);
      var wps = f[3].ToLowerInvariant().Split('+');
      var device = previous != null ? previous.Device : new DCP2PDevice(address);
      device.Description = f[0];
      device.type = (DCDeviceType)Enum.Parse(typeof(DCDeviceType), f[2]);
      device.configMethodSupportPBC = wps.Contains("pbc");
      device.configMethodSupportDisplayPin = wps.Contains("display");
      device.configMethodSupportEnterPin = wps.Contains("keypad");
      device.isNetworkHost = IsYes(f[5]);
      var isDisplay = IsYes(f[6]);
      device.DCWFDInfo = isDisplay ? new DCWFDInfo() : null;
      Tuple<DCEventType, DCP2PDevicePasswordType> request;
      Requests.TryGetValue(f[9].ToLowerInvariant(), out request);
      return new SimulatedPeer
      {
        Device = device,
        Intent = int.Parse(f[4]),
        IsDisplay = isDisplay,
        IPAddress = IPAddress.Parse(f[7]),
        Answer = (PeerAnswer)Enum.Parse(typeof(PeerAnswer), f[8], true),
        Request = request,
      };
    }

    private static bool IsYes(string value)
    {
      return string.Equals(value, "yes", StringComparison.OrdinalIgnoreCase);
    }
  }
}
