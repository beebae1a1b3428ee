/*
 * Connects the DC context to a command and event channel. The extension methods convert native
 * P2P, DHCP and host profile configs to and from serializable managed copies. DCManagement
 * registers the command handlers and pushes status and host-profile events out. Its constructor
 * subscribes to DC status changes, display device changes and wizard host-profile saves, and
 * Dispose removes those subscriptions. Each status change resends the status and swaps the watched
 * connected-device collection, and any change to that collection or to a tracked device's
 * properties sends a fresh status event.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Net.NetworkInformation;

using Pritebex.DCWlan;
using Pritebex.Remoting;
using Pritebex.Toolkit;
using Pritebex.Toolkit.Controls;

using DirectConnect.Management;

namespace DirectConnect
{
	public static class DCP2PConfigExtensions
	{
		/// <summary>
		/// Copies each field one to one. The type and wps_method enums are cast by numeric value,
		/// so each managed enum must keep the same underlying values as its native counterpart.
		/// </summary>
		public static ManagedDCP2PConfig ToManagedDCP2PConfig(this DCP2PConfig p2pConfig)
		{
			if (p2pConfig == null)
				throw new ArgumentNullException("p2pConfig");

			return new ManagedDCP2PConfig
			{
				devName = p2pConfig.devName,
				enabled = p2pConfig.enabled,
				go_intent = p2pConfig.go_intent,
				listen_channel = p2pConfig.listen_channel,
				listen_class = p2pConfig.listen_class,
				manufacturer = p2pConfig.manufacturer,
				model = p2pConfig.model,
				modelNum = p2pConfig.modelNum,
				op_channel = p2pConfig.op_channel,
				op_class = p2pConfig.op_class,
				SerialNum = p2pConfig.SerialNum,
				ssidPostfix = p2pConfig.ssidPostfix,
				type = (ManagedDCDeviceType)p2pConfig.type,
				wps_method = (ManagedWPSMethod)p2pConfig.wps_method
			};
		}

		/// <summary>
		/// Overwrites every field of the existing native config in place from the managed copy,
		/// reversing ToManagedDCP2PConfig. The enum casts again rely on matching numeric values.
		/// </summary>
		public static void Update(this DCP2PConfig p2pConfig, ManagedDCP2PConfig managedP2PConfig)
		{
			if (p2pConfig == null)
				throw new ArgumentNullException("p2pConfig");

			if (managedP2PConfig == null)
				throw new ArgumentNullException("managedP2PConfig");
			
			p2pConfig.devName = managedP2PConfig.devName;
			p2pConfig.enabled = managedP2PConfig.enabled;
			p2pConfig.wps_method = (DCWPSMethod)managedP2PConfig.wps_method;
			p2pConfig.go_intent = managedP2PConfig.go_intent;
			p2pConfig.listen_channel = managedP2PConfig.listen_channel;
			p2pConfig.listen_class = managedP2PConfig.listen_class;
			p2pConfig.manufacturer = managedP2PConfig.manufacturer;
			p2pConfig.model = managedP2PConfig.model;
			p2pConfig.modelNum = managedP2PConfig.modelNum;
			p2pConfig.op_channel = managedP2PConfig.op_channel;
			p2pConfig.op_class = managedP2PConfig.op_class;
			p2pConfig.SerialNum = managedP2PConfig.SerialNum;
			p2pConfig.ssidPostfix = managedP2PConfig.ssidPostfix;
			p2pConfig.type = (DCDeviceType)managedP2PConfig.type;
		}
	}

	public static class DCDhcpConfigExtensions
	{
		public static ManagedDCDhcpConfig ToManagedDCDhcpConfig(this DCDhcpConfig dhcpConfig)
		{
			if (dhcpConfig == null)
				throw new ArgumentNullException("dhcpConfig");

			// Addresses become strings through ToString, and the two range bytes are copied into a
			// ManagedDCIPRange. A null gateway, mask or subnet would throw here.
			return new ManagedDCDhcpConfig
			{
				autoIPAddress = dhcpConfig.autoIPAddress,
				enabled = dhcpConfig.enabled,
				gateway = dhcpConfig.gateway.ToString(),
				leaseTime = dhcpConfig.leaseTime,
				mask = dhcpConfig.mask.ToString(),
				range = new ManagedDCIPRange { from = dhcpConfig.range.from, to = dhcpConfig.range.to },
				subnet = dhcpConfig.subnet.ToString()
			};
		}

		/// <summary>
		/// Parses the string addresses back with IPAddress.Parse, which throws on null or malformed
		/// text. Fields assigned before a failing parse stay overwritten: with a bad mask,
		/// autoIPAddress, enabled, gateway and leaseTime have already been updated.
		/// </summary>
		public static void Update(this DCDhcpConfig dhcpConfig, ManagedDCDhcpConfig managedDhcpConfig)
		{
			if (dhcpConfig == null)
				throw new ArgumentNullException("dhcpConfig");

			if (managedDhcpConfig == null)
				throw new ArgumentNullException("managedDhcpConfig");
			
			dhcpConfig.autoIPAddress = managedDhcpConfig.autoIPAddress;
			dhcpConfig.enabled = managedDhcpConfig.enabled;
			dhcpConfig.gateway = System.Net.IPAddress.Parse(managedDhcpConfig.gateway);
			dhcpConfig.leaseTime = managedDhcpConfig.leaseTime;
			dhcpConfig.mask = System.Net.IPAddress.Parse(managedDhcpConfig.mask);
			dhcpConfig.range = new DCIPRange { from = managedDhcpConfig.range.from, to = managedDhcpConfig.range.to };
			dhcpConfig.subnet = System.Net.IPAddress.Parse(managedDhcpConfig.subnet);
		}
	}

	public static class DCHostProfileExtensions
	{
		public static ManagedDCHostProfile ToManagedDCHostProfile(this DCHostProfile hostProfile)
		{
			if (hostProfile == null)
				throw new ArgumentNullException("hostProfile");

			// Converts both sub-configs through their extension methods, which throw
			// ArgumentNullException if either one is null.
			return new ManagedDCHostProfile
			{
				p2pSettings = hostProfile.p2pSettings.ToManagedDCP2PConfig(),
				dhcpSettings = hostProfile.dhcpSettings.ToManagedDCDhcpConfig()
			};
		}

		public static void Update(this DCHostProfile hostProfile, ManagedDCHostProfile managedHostProfile)
		{
			if (hostProfile == null)
				throw new ArgumentNullException("hostProfile");

			if (managedHostProfile == null)
				throw new ArgumentNullException("managedHostProfile");
			
			// Updates the existing nested objects in place rather than replacing them. A null
			// p2pSettings or dhcpSettings on either side throws from the nested Update.
			hostProfile.p2pSettings.Update(managedHostProfile.p2pSettings);
			hostProfile.dhcpSettings.Update(managedHostProfile.dhcpSettings);
		}
	}

	/// <summary>
	/// Serves the management endpoint on the given port and acts as its own context, so every
	/// handler reaches the DC context, the display context and SendEvent through this instance.
	/// </summary>
	public sealed class DCManagement : ManagementBase<IDCManagamentContext>, IDCManagamentContext
	{
		public const int DC_IPC_CONTROL_PORT = 7395;
		public const string DC_SOURCE = "DirectConnect";
		
		private readonly IDCContext _dc;
		private readonly IDCDisplayContext _ddc;
		/// <summary>
		/// Maps a MAC address to the object whose PropertyChanged is hooked. That object is either
		/// the device's display proxy or the DCDevice itself, and keying by MAC allows at most one
		/// hook per address.
		/// </summary>
		private readonly Dictionary<PhysicalAddress, INotifyPropertyChanged> _trackedDevices = new Dictionary<PhysicalAddress, INotifyPropertyChanged>();
		/// <summary>
		/// Holds at most one open properties window per device. Each entry removes itself when its
		/// window closes.
		/// </summary>
		private readonly Dictionary<DCDevice, System.Windows.Window> _propertiesWindows = new Dictionary<DCDevice, System.Windows.Window>();
		/// <summary>
		/// The collection currently watched for adds and removals. Change it only through
		/// ConnectedDevices so the hooks move with it.
		/// </summary>
		private ReadOnlyObservableCollection<DCDevice> _connectedDevices;
		
		public DCManagement(int port, IDCContext dc, IDCDisplayContext ddc)
			: base(port)
		{
			if (dc == null)
				throw new ArgumentNullException("dc");

			_dc = dc;
			_dc.StatusChanged += OnDCContextStatusChanged;
			_ddc = ddc;
			// ddc may be null. In that case display proxies are never consulted, and devices are
			// tracked directly.
			if (_ddc != null)
					_ddc.DevicesChanged += DisplayContext_DevicesChanged;

			_dc.SubscribeWizardEvent<DCWizardHostProfileSavedEvent>(OnWizardHostProfileSaved);
			Initialize();
		}

		#region Overrides of ManagementBase

		/// <summary>
		/// Returns this, so handlers receive the management object itself as their
		/// IDCManagamentContext.
		/// </summary>
		protected override IDCManagamentContext Context
		{
			get
			{
				return this;
			}
		}

		protected override void ConfigureEventTransmitter()
		{
			// Every outgoing event passes through InitializeMarkupEvent before it is sent.
			EventTransmitter.AddDataFilter(InitializeMarkupEvent);
		}

		/// <summary>
		/// Stamps DC_SOURCE as the event source and returns true for every event.
		/// </summary>
		private static bool InitializeMarkupEvent(IMarkupEvent markupEvent, IDCManagamentContext context)
		{
			markupEvent.Source = DC_SOURCE;
			return true;
		}
		
		protected override void ConfigureCommandProcessor()
		{
			// Handlers registered by type work only through the context passed to Process. The
			// popup-properties handler is registered as a method because it uses this instance's
			// connected devices and window dictionary.
			CommandProcessor.AddCommandHandler<DCGetStatusCommandHandler>();
			CommandProcessor.AddCommandHandler<DCGetHostProfileCommandHandler>();
			CommandProcessor.AddCommandHandler<DCUpdateHostProfileCommandHandler>();
			CommandProcessor.AddCommandHandler<DCStartDiscoveryCommandHandler>();
			CommandProcessor.AddCommandHandler<DCStopDiscoveryCommandHandler>();
			CommandProcessor.AddCommandHandler<DCStartListenCommandHandler>();
			CommandProcessor.AddCommandHandler<DCStopListenCommandHandler>();
			CommandProcessor.AddCommandHandler<DCDisconnectCommandHandler>();
			
			CommandProcessor.AddCommandHandler<DCScanDevicesUICommandHandler>();
			CommandProcessor.AddCommandHandler(OnPopupDevicePropertiesUI);
			CommandProcessor.AddCommandHandler<DCExitApplicationCommandHandler>();

			CommandProcessor.AddCommandHandler<DCStartDisplayDeviceCommandHandler>();
			CommandProcessor.AddCommandHandler<DCStopDisplayDeviceCommandHandler>();
			CommandProcessor.AddCommandHandler<DCPlayDisplayDeviceCommandHandler>();
			CommandProcessor.AddCommandHandler<DCPauseDisplayDeviceCommandHandler>();
		}

		protected override void Dispose(bool disposing)
		{
			// Unhooks the same three sources the constructor subscribed to, then clears
			// ConnectedDevices, which also closes any open properties windows.
			if (disposing)
			{
				_dc.StatusChanged -= OnDCContextStatusChanged;
				if (_ddc != null)
					_ddc.DevicesChanged -= DisplayContext_DevicesChanged;
				_dc.UnsubscribeWizardEvent<DCWizardHostProfileSavedEvent>(OnWizardHostProfileSaved);
				// Untracks every device and unhooks the device collection.
				ConnectedDevices = null;
			}
			base.Dispose(disposing);
		}


		#endregion
		#region IDCManagamentContext members

		public IDCContext DCContext
		{
			get
			{
				return _dc;
			}
		}

		public IDCDisplayContext DCDisplayContext
		{
			get
			{
				return _ddc;
			}
		}

		public IWizardService WizardService
		{
			get
			{
				// Resolved from the service locator on every access instead of being cached.
				return Pritebex.Toolkit.ServiceLocator.GetInstance<IWizardService>();
			}
		}

		public void SendEvent(IMarkupEvent markupEvent)
		{
			// Filters run inside SendData, so Source is already set when the event goes out. The
			// log line is written only after SendData returns.
			EventTransmitter.SendData(markupEvent, this);
			Logging.Info("DCManagement -> Send event {0}", markupEvent.GetType().Name);
		}
		#endregion
		#region Proerties
		private ReadOnlyObservableCollection<DCDevice> ConnectedDevices
		{
			get
			{
				return _connectedDevices;
			}
			// Assigning the same reference does nothing. Otherwise the old collection's tracking,
			// windows and CollectionChanged handler are torn down, and then every device in the
			// new collection is tracked and its changes watched. Assigning null only tears down.
			set
			{
				if(!ReferenceEquals(_connectedDevices, value))
				{
					if (_connectedDevices != null)
					{
						UntrackAllDevices();
						TryCloseAllDevicePropertiesWindows();
						((INotifyCollectionChanged)_connectedDevices).CollectionChanged -= OnConnectedDevicesCollectionChanged;
					}

					_connectedDevices = value;
					if (_connectedDevices != null)
					{
						// track current devices
						foreach (DCDevice device in _connectedDevices)
						{
							TrackDevice(device);
						}

						// track device collection changes
						((INotifyCollectionChanged)_connectedDevices).CollectionChanged += OnConnectedDevicesCollectionChanged;	
					}
				}
			}
		}

		private void OnConnectedDevicesCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			// Add, Remove and Replace share one path: old items are untracked and lose their
			// window, and new items are tracked. Reset drops every tracked entry, including
			// display devices added from DevicesChanged, and closes every window. Move changes no
			// tracking. Every action ends with a status event.
			switch(e.Action)
			{
				case NotifyCollectionChangedAction.Add:
				case NotifyCollectionChangedAction.Remove:
				case NotifyCollectionChangedAction.Replace:
					if (e.OldItems != null)
					{
						foreach (DCDevice device in e.OldItems)
						{
							UntrackDevice(device);
							TryCloseDevicePropertiesWindow(device);
						}
					}
					if (e.NewItems != null)
					{
						foreach (DCDevice device in e.NewItems)
						{
							TrackDevice(device);						
						}
					}
					break;
				case NotifyCollectionChangedAction.Reset:
					UntrackAllDevices();
					TryCloseAllDevicePropertiesWindows();
					break;	
			}
			
			SyncStatus();
		}

		private void TrackDevice(DCDevice device)
		{
			// Removes any existing entry for this MAC first, so tracking the same device again
			// replaces its hook.
			UntrackDevice(device.macAddress);
			
			// When the display context has a proxy for the device, the proxy is watched instead of
			// the device and is keyed by the proxy's MacAddress.
			if (_ddc != null)
			{
				var displayProxy = _ddc.GetDisplayProxy(device);
				if (displayProxy != null)
				{
					displayProxy.PropertyChanged += OnConnectedDevicePropertyChanged;
					_trackedDevices.Add(displayProxy.MacAddress, displayProxy);
					return;
				}	
			}
			
			device.PropertyChanged += OnConnectedDevicePropertyChanged;
			_trackedDevices.Add(device.macAddress, device);
		}

		/// <summary>
		/// Adds a hook only when a display proxy exists. With no display context or no proxy, the
		/// address just ends up untracked.
		/// </summary>
		private void TrackDisplayDevice(PhysicalAddress address)
		{
			UntrackDevice(address);
			
			if (_ddc != null)
			{
				var displayProxy = _ddc.GetDisplayProxy(address);
				if (displayProxy != null)
				{
					displayProxy.PropertyChanged += OnConnectedDevicePropertyChanged;
					_trackedDevices.Add(displayProxy.MacAddress, displayProxy);
				}	
			}
		}
		
		private bool UntrackDevice(DCDevice device)
		{
			return UntrackDevice(device.macAddress);
		}

		/// <summary>
		/// Unhooks and removes the entry for the address, and returns false when nothing was
		/// tracked under it.
		/// </summary>
		private bool UntrackDevice(PhysicalAddress address)
		{
			INotifyPropertyChanged device = null;
			if (_trackedDevices.TryGetValue(address, out device))
			{
				device.PropertyChanged -= OnConnectedDevicePropertyChanged;
				return _trackedDevices.Remove(address);
			}
			
			return false;
		}

		private void UntrackAllDevices()
		{
			// Unhooks every entry before clearing, so no leftover handler keeps calling
			// SyncStatus.
			foreach(var deviceEntry in _trackedDevices)
			{
				deviceEntry.Value.PropertyChanged -= OnConnectedDevicePropertyChanged;
			}
			
			_trackedDevices.Clear();
		}
		
		
		/// <summary>
		/// Any property change on any tracked device or proxy resends the full status, whichever
		/// property changed.
		/// </summary>
		private void OnConnectedDevicePropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			SyncStatus();
		}
		#endregion
		#region Implementation
		/// <summary>
		/// Returns true for every saved event after pushing the new profile.
		/// </summary>
		private bool OnWizardHostProfileSaved(object sender, object args)
		{
			SyncHostProfile();
			return true;
		}

		private void SyncHostProfile()
		{
			Pritebex.DCWlan.DCHostProfile hostProfile = _dc.GetHostProfile();
			DCUpdateHostProfileEvent evt = new DCUpdateHostProfileEvent();
			// A null host profile is sent as a null Parameter rather than skipped.
			evt.Parameter = (hostProfile != null ? hostProfile.ToManagedDCHostProfile() : null);

			SendEvent(evt);	
		}
		
		private void OnDCContextStatusChanged(object sender, DCStatusChangedEventArgs e)
		{
			DCUpdateStatusEvent evt = new DCUpdateStatusEvent();
			// Sends the status built from the event args first. It then rebinds ConnectedDevices
			// to the current P2P connected context's devices, or to null when there is no such
			// context; rebinding the same collection does nothing.
			evt.Parameter = _dc.BuildManagedDCStatusChangedEventArgs(e);

			SendEvent(evt);

			DCP2PConnectedContext p2pConnectedContext = _dc.GetP2PConnectedContext();
			ConnectedDevices = p2pConnectedContext != null ? p2pConnectedContext.Devices : null;
		}

		private void DisplayContext_DevicesChanged(object sender, DCDisplayContextDeviceChangedEventArgs e)
		{
			// Keeps the proxy hooks in step with the display context, and other actions are
			// ignored. A removal only untracks: it sends no status and closes no window.
			switch(e.Action)
			{
				case DCDisplayContextDeviceChangedAction.Add:
					TrackDisplayDevice(e.DeviceMacAddress);
					break;
				case DCDisplayContextDeviceChangedAction.Remove:
					UntrackDevice(e.DeviceMacAddress);
					break;
			}
		}

		private void SyncStatus()
		{
			// Unlike OnDCContextStatusChanged, builds the status from the DC context's current
			// state rather than from event args.
			var eventArgs = _dc.GetManagedDCStatusChangedEventArgs();
			DCUpdateStatusEvent evt = new DCUpdateStatusEvent();
			evt.Parameter = eventArgs;

			SendEvent(evt);
		}

		[MarkupCommandHandler(typeof(DCPopupDevicePropertiesUICommand))]
		private void OnPopupDevicePropertiesUI(IMarkupCommand data, IDCManagamentContext context)
		{
			DCPopupDevicePropertiesUICommand cmd = (DCPopupDevicePropertiesUICommand)data;
			ManagedDCDevice device = cmd.Parameter;

		    if (device == null || string.IsNullOrEmpty(device.MacAddress)) 
				return;
		        
			var devices = ConnectedDevices;
			if (devices == null || devices.Count == 0)
				return;

			if (HackPopupDeviceProperties(device))
				return;

			PhysicalAddress mac = PhysicalAddress.Parse(device.MacAddress);
			DCDevice connectedDevice = devices.FirstOrDefault(d => d.macAddress.Equals(mac));
			if (connectedDevice != null)
			{
				ShowDevicePropertiesWindow(connectedDevice);
			}
		}
		
		private void ShowDevicePropertiesWindow(DCDevice device)
		{
			System.Windows.Window window = null;
			// Reuses the device's existing window. A new window gets a view model over the device
			// and a Closed handler that detaches itself and removes the entry, so closing by the
			// user or by TryClose keeps the dictionary accurate.
			if(!_propertiesWindows.TryGetValue(device, out window))
			{
				window = new DCDevicePropertiesWindow();
				window.DataContext = new DCDevicePropertiesWindowModel(device);
				
				EventHandler closed = null;
				closed = (s, e) =>
				{
					window.Closed -= closed;
					_propertiesWindows.Remove(device);
				};
				window.Closed += closed;
				
				_propertiesWindows.Add(device, window);
			}
			
			window.Show();
			window.ForceActivate();
		}

		private void TryCloseDevicePropertiesWindow(DCDevice device)
		{
			System.Windows.Window window = null;
			if (_propertiesWindows.TryGetValue(device, out window))
				window.Close();
		}

		private void TryCloseAllDevicePropertiesWindows()
		{
			// Each Close runs the Closed handler, which removes the entry from _propertiesWindows.
			// Looping over a ToArray snapshot keeps that removal from breaking the iteration.
			var windowInfos = _propertiesWindows.ToArray();
			foreach (var windowInfo in windowInfos)
				windowInfo.Value.Close();
		}

		private bool HackPopupDeviceProperties(ManagedDCDevice device)
		{
			// Hands the request by MAC to the first open TrayView among the application's windows.
			// Returns false when there is no current application.
			var app = System.Windows.Application.Current;
			if (app != null)
			{
				TrayView trayView = app.Windows.Cast<System.Windows.Window>().FirstOrDefault(w => w is TrayView) as TrayView;
				return trayView.PopupDeviceProperties(device.MacAddress);
			}

			return false;
		}
		#endregion
	}
}
