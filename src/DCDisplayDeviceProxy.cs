/*
 * Wraps a display device from the library behind IDCDisplayDeviceProxy and adds start and stop
 * helpers that retry. The proxy forwards address, name and type reads to the device and derives a
 * simpler State. It guards each session and stream call with a check of the device's current
 * state, and turns library status codes into true or false plus a log line. Change notices arrive
 * two ways: through the device's PropertyChanged, mapped to the proxy's property names, and
 * through the event callback handed to the library in StartSession. The extension class runs these
 * calls repeatedly through DispatcherHelper, with a repeat count derived from a timeout.
 */
namespace DirectConnect
{
  using System;
  using System.ComponentModel;
  using System.Net;
  using System.Net.NetworkInformation;
  using System.Windows.Forms;

  using Pritebex.DCWiFiDisplay;
  using Pritebex.Toolkit;

  using DCEventArgs = Pritebex.DCWiFiDisplay.DDEventArgs;
  using DCStatus = Pritebex.DCWiFiDisplay.DDStatus;

  public sealed class DCDisplayDeviceProxy : ObservableObject, IDCDisplayDeviceProxy
  {
    private readonly DCDisplayDevice _device;
    private IDCDisplayConfiguration _configuration;
    /// <summary>
    /// Optional second display. Only its IPAddress is used, as the second destination in
    /// PerformConfiguration.
    /// </summary>
    private IDCDisplayDeviceProxy _secondaryDevice;
    /// <summary>
    /// Last State seen by OnDisplayDeviceEvent. It starts at the enum default and is used only to
    /// suppress repeated State notices.
    /// </summary>
    private DCDisplayDeviceState _deviceState;

    public DCDisplayDeviceProxy(DCDisplayDevice device, IDCDisplayConfiguration configuration)
    {
      if (device == null) throw new ArgumentNullException("device");
      if (configuration == null) throw new ArgumentNullException("configuration");

      _device = device;
      // Subscribed here and removed in Dispose, which must be called to detach from the device.
      _device.PropertyChanged += this.OnDevicePropertyChanged;

      _configuration = configuration;
    }

    public IDCDisplayDeviceProxy SecondaryDevice
    {
      get
      {
        return _secondaryDevice;
      }
      set
      {
        _secondaryDevice = value;
      }
    }

    public DCDisplayDevice Target
    {
      get
      {
        return _device;
      }
    }

    public IPAddress IPAddress
    {
      get
      {
        return _device.ipAddress;
      }
    }

    public IPAddress IP6Address
    {
      get
      {
        return _device.ip6Address;
      }
    }

    public PhysicalAddress MacAddress
    {
      get
      {
        return _device.macAddress;
      }
    }

    public Pritebex.DCWlan.DCDeviceType DeviceType
    {
      get
      {
        return _device.type;
      }
    }

    public string DeviceName
    {
      get
      {
        return _device.name;
      }
    }

    public string FriendlyName
    {
      get
      {
        return _device.friendlyName;
      }
    }

    public PhysicalAddress P2PMacAddress
    {
      get
      {
        // A device without P2P data reports PhysicalAddress.None instead of null.
        if (_device.p2pDevice == null)
        {
          return PhysicalAddress.None;
        }

        return _device.p2pDevice.p2pDeviceAddress;
      }
    }

    public long StartTime
    {
      get
      {
        return _device.StartTime;
      }
    }

    public DCWFDDeviceInfo WFDDeviceInfo
    {
      get
      {
        // Returns null when either the P2P device or its WFD info is missing.
        if (_device.p2pDevice == null || _device.p2pDevice.DCWFDInfo == null)
        {
          return null;
        }

        return _device.p2pDevice.DCWFDInfo.DCWFDDeviceInfoSub;
      }
    }

    public DCDisplayDeviceState State
    {
      get
      {
        var state = (DCDisplayDeviceState)_device.CurrentState;
        if (_device.CurrentState == DDState.eDDStateIdle && (_device.ipAddress.Equals(IPAddress.None) || _device.ipAddress.Equals(IPAddress.Any)))
        {
          state = DCDisplayDeviceState.NotInited;
        }
        else if (_device.CurrentState == DDState.eDDStateIdle)
        {
          state = DCDisplayDeviceState.Ready;
        }

        Logging.Info("DCDisplayDeviceProxy -> State: {0}", state);
        return state;
      }
    }

    public bool StartSession()
    {
      // Being in a session or streaming already counts as success, so StartSession can be called
      // repeatedly.
      if (_device.CurrentState == DDState.eDDStateSessionStarted || _device.CurrentState == DDState.eDDStateStreamSatred)
      {
        Logging.Warn("DCDisplayDeviceProxy.StartSession: session has been started already.");
        return true;
      }

      // perform configuration
      DCDisplayConfig config = this.PerformConfiguration();

      // call library API to start session
      var hr = _device.StartSession(config, this.OnDisplayDeviceEvent);
      // Only eDDStsOk counts as success; any other status is logged and reported as false.
      if (hr != DCStatus.eDDStsOk)
      {
        Logging.Warn("DCDisplayDeviceProxy.StartSession: unable to start session {0}.", hr);
        return false;
      }

      Logging.Info("DCDisplayDeviceProxy.StartSession: okay.");
      return true;
    }

    // stop display session
    public bool StopSession()
    {
      // stop session
      if (_device.CurrentState == DDState.eDDStateSessionStarted
        || _device.CurrentState == DDState.eDDStateStreamSatred
        || _device.CurrentState == DDState.eDDStateBeLeezed
        || _device.CurrentState == DDState.eDDStateBeLeezedStare)
      {
        // A stop is tried from session-started, streaming and both eDDStateBeLeezed states. From
        // any other state the method logs and returns false, whereas StartSession treats its no-op
        // case as success.
        var hr = _device.StopSession();
        if (hr != DCStatus.eDDStsOk)
        {
          Logging.Warn("DCDisplayDeviceProxy.StopSession: unable to stop session {0}.", hr);
          return false;
        }

        Logging.Info("DCDisplayDeviceProxy.StopSession: Stop session okay.");
        return true;
      }
      else
      {
        Logging.Warn("DCDisplayDeviceProxy.StopSession: Session is not started.");
      }

      return false;
    }

    public bool StartStream()
    {
      // A stream needs an open session. If the device is already streaming, the method returns
      // true; if the session has started, it calls the library; in any other state it returns
      // false without a call.
      if (_device.CurrentState == DDState.eDDStateStreamSatred)
      {
        Logging.Warn("DCDisplayDeviceProxy.StartStream: Stream is stared already so ignore it.");
        return true;
      }

      if (_device.CurrentState == DDState.eDDStateSessionStarted)
      {
        var hr = _device.StartStream();
        if (hr != DCStatus.eDDStsOk)
        {
          Logging.Warn("DCDisplayDeviceProxy.StartStream: unable to start stream : {0}.", hr);
          return false;
        }

        Logging.Info("DCDisplayDeviceProxy.StartStream: okay.");
        return true;
      }
      else
      {
        Logging.Warn("DCDisplayDeviceProxy.StartStream: Unable to start stream.");
      }

      return false;
    }

    public bool StopStream()
    {
      // A stream stop is tried only while streaming or in eDDStateBeLeezed; otherwise the method
      // returns false.
      if (_device.CurrentState == DDState.eDDStateStreamSatred
        || _device.CurrentState == DDState.eDDStateBeLeezed)
      {
        var hr = _device.StopStream();
        if (hr != DCStatus.eDDStsOk)
        {
          Logging.Warn("DCDisplayDeviceProxy.StopStream: unable to stop stream.");
          return false;
        }

        Logging.Info("DCDisplayDeviceProxy.StopStream: okay.");
        return true;
      }
      else
      {
        Logging.Info("DCDisplayDeviceProxy.StopStream: Stream is not stared so ignore it.");
      }

      return false;
    }

    public bool OpenFilterGraphView()
    {
      var hr = _device.OpenFilterGraphView();
      if (hr != DCStatus.eDDStsOk)
      {
        Logging.Warn("DCDisplayDeviceProxy: unable to open filter graph view.");
        return false;
      }

      return true;
    }

    public bool CloseFilterGraphView()
    {
      var hr = _device.CloseFilterGraphView();
      if (hr != DCStatus.eDDStsOk)
      {
        Logging.Warn("DCDisplayDeviceProxy: unable to close filter graph view.");
        return false;
      }

      return true;
    }

    public bool ResetCaptureRect()
    {
      // Reapplies the rectangle computed by GetCaptureRect, so the capture follows the current
      // screen layout.
      var hr = _device.SetCaptureRect(GetCaptureRect());
      if (hr != DCStatus.eDDStsOk)
      {
        Logging.Warn("DCDisplayDeviceProxy: unable to reset the capture rect.");
        return false;
      }

      return true;
    }

    public void Dispose()
    {
      // Detaches from the device before the session stop, so state changes caused by the stop are
      // not forwarded through OnDevicePropertyChanged.
      _device.PropertyChanged -= this.OnDevicePropertyChanged;
      _configuration = null;

      this.RemoveAllPropertyChangedEventHandlers();

      StopSession();
    }

    private void OnDevicePropertyChanged(object sender, PropertyChangedEventArgs e)
    {
      // Translates the library's field names into the proxy's property names; other device
      // properties raise nothing.
      if (e.PropertyName == "CurrentState")
      {
        this.RaisePropertyChanged("State");
      }
      else if (e.PropertyName == "ipAddress")
      {
        this.RaisePropertyChanged("IPAddress");
      }
      else if (e.PropertyName == "macAddress")
      {
        this.RaisePropertyChanged("MacAddress");
      }
      else if (e.PropertyName == "type")
      {
        this.RaisePropertyChanged("DeviceType");
      }
    }

    private void OnDisplayDeviceEvent(DCEventArgs e)
    {
      // Raises State only when the derived state differs from the cached one, so repeated library
      // events with no state change stay silent.
      if (_deviceState != this.State)
      {
        _deviceState = this.State;
        this.RaisePropertyChanged("State");
      }
    }

    private DCDisplayConfig PerformConfiguration()
    {
      // Gathers the session settings: the source settings and TCP port from the configuration, the
      // capture rectangle, the device address as destination, the secondary device address or
      // IPAddress.None, and a source address the context picks for that destination.
      var sourceConfig = _configuration.SourceConfiguration;
      var portNumber = (uint)_configuration.DisplayWFDDeviceInfo.TcpPortNumber;
      var captureRect = GetCaptureRect();
      var destIPAddress = _device.ipAddress;
      var secondDstIPAddress = _secondaryDevice != null ? _secondaryDevice.IPAddress : IPAddress.None;

      var dcContext = ServiceLocator.GetInstance<IDCContext>();
      var sourceIPAddress = dcContext.GetSourceIPAddress(destIPAddress);

      // collect configurations
      var config = new DCDisplayConfig(sourceConfig.ServiceConfigurationPath,
        destIPAddress,
        sourceIPAddress,
        secondDstIPAddress,
        portNumber,
        sourceConfig.SessionMgmtType,
        sourceConfig.VideoEncoderType,
        sourceConfig.VideoEncoderHwAccelEnable,
        sourceConfig.UibcEnable,
        sourceConfig.AudioEncoderType,
        sourceConfig.TransportType,
        captureRect);

      Logging.Info("DirectDisplay Configuration Information:");
      Logging.Info("cfgPath: {0}", sourceConfig.ServiceConfigurationPath);
      Logging.Info("port Number: {0}", portNumber);
      Logging.Info("Dest IP: {0}", destIPAddress);
      Logging.Info("Source IP: {0}", sourceIPAddress);
      Logging.Info("Second IP: {0}", secondDstIPAddress);
      Logging.Info("Session Type: {0}", sourceConfig.SessionMgmtType);
      Logging.Info("Video Encode: {0}", sourceConfig.VideoEncoderType);
      Logging.Info("Audio Encode: {0}", sourceConfig.AudioEncoderType);
      Logging.Info("Transp Type: {0}", sourceConfig.TransportType);
      // Logged in the order left, right, top, bottom, which matches the LRUB label.
      Logging.Info("Rect, LRUB: {0}/{1}/{2}/{3}", captureRect.Left, captureRect.Right, captureRect.Top, captureRect.Bottom);

      return config;
    }

    private static DCDisplayCapRect GetCaptureRect()
    {
      // A primary screen must exist, or the result is null; the first non-primary screen then
      // replaces it. With one monitor the primary's bounds are captured, and with two the
      // secondary's.
      Screen[] screens = Screen.AllScreens;
      Screen captureScreen = null;
      foreach (Screen s in screens)
      {
        if (s.Primary)
        {
          captureScreen = s;
          break;
        }
      }
      if (captureScreen == null) return null;     // no captured
      foreach (Screen s in screens)
      {
        if (s != null && !s.Primary)
        {
          captureScreen = s;
          break;
        }
      }

      return new DCDisplayCapRect()
      {
        Left = captureScreen.Bounds.Left,
        Top = captureScreen.Bounds.Top,
        Right = captureScreen.Bounds.Right,
        Bottom = captureScreen.Bounds.Bottom
      };
    }
  }

  public static class DCDisplayDeviceProxyExtensions
  {
    /// <summary>
    /// Interval handed to DispatcherHelper. Timeouts are divided by it to get a repeat count.
    /// </summary>
    private const int REPEAT_INTERVAL = 500;

    public static void StartAsync(this IDCDisplayDeviceProxy device, int timeout, Action exitAction)
    {
      // Integer division: a timeout of 3000 gives 6 repeats, and any timeout under 500 gives 0.
      int timeWaited = timeout / REPEAT_INTERVAL;
      DispatcherHelper.Repeat(REPEAT_INTERVAL, () => TryStartDisplayDevice(device), timeWaited, exitAction);
    }

    private static bool TryStartDisplayDevice(IDCDisplayDeviceProxy device)
    {
      // Returns true when StartSession fails from Ready, or when a session or stream is running by
      // the second check. It returns false otherwise, for example while the device is still
      // NotInited or the library has not yet left Ready.
      if (device.State == DCDisplayDeviceState.Ready)
      {
        var state = device.StartSession();
        if (!state)
        {
          return true;
        }
      }

      if (device.State == DCDisplayDeviceState.SessionStarted || device.State == DCDisplayDeviceState.StreamStared)
      {
        return true;    // no exception, but session already started.
      }

      return false;
    }

    public static void StopAndWait(this IDCDisplayDeviceProxy device, int timeout)
    {
      int timeWaited = timeout / REPEAT_INTERVAL;
      DispatcherHelper.RepeatAndWait(REPEAT_INTERVAL, () => TryStopDisplayDevice(device), timeWaited);
    }

    public static void StopAndWait(this IDCDisplayDeviceProxy device)
    {
      // A timeout of 0 gives a repeat count of 0/500 = 0.
      const int DEFAULT_TIMEOUT = 0;
      device.StopAndWait(DEFAULT_TIMEOUT);
    }

    public static DispatcherRepeatOperation StopAsync(this IDCDisplayDeviceProxy device, int timeout)
    {
      return device.StopAsync(timeout, null);
    }

    public static DispatcherRepeatOperation StopAsync(this IDCDisplayDeviceProxy device, int timeout, Action exitAction)
    {
      int timeWaited = timeout / REPEAT_INTERVAL;
      // ForceStopDisplayDevice is the exit callback handed to DispatcherHelper, and it wraps the
      // caller's action.
      return DispatcherHelper.Repeat(REPEAT_INTERVAL, () => TryStopDisplayDevice(device), timeWaited, () => ForceStopDisplayDevice(device, exitAction));
    }

    private static bool TryStopDisplayDevice(IDCDisplayDeviceProxy device)
    {
      // Steps down one level per call: streaming stops the stream, session-started stops the
      // session, and Ready or NotInited means done. A failed stop also returns true.
      if (device.State == DCDisplayDeviceState.StreamStared)
      {
        var state = device.StopStream();
        if (!state)
        {
          return true;
        }
      }

      if (device.State == DCDisplayDeviceState.SessionStarted)
      {
        var state = device.StopSession();
        if (!state)
        {
          return true;
        }
      }

      if (device.State == DCDisplayDeviceState.Ready || device.State == DCDisplayDeviceState.NotInited)
      {
        return true;
      }

      return false;
    }

    private static void ForceStopDisplayDevice(IDCDisplayDeviceProxy device, Action exitAction)
    {
      // Any state other than Ready or NotInited gets a direct StopSession, whose result is
      // ignored, and exitAction then runs if it was given.
      if (device.State != DCDisplayDeviceState.Ready && device.State != DCDisplayDeviceState.NotInited)
      {
        device.StopSession();
      }

      if (exitAction != null)
      {
        exitAction();
      }
    }
  }
}
