/*
 * Backs the Internet Sharing options page by reading and writing the ics enabled flag and
 * wanInterfaceId in the options cache. Turning sharing on scans network interfaces on a
 * thread-pool thread, then posts the list and a preselected interface back to the captured
 * synchronization context. Turning it off clears both. Choosing an interface stores its Id in the
 * cache. Unload must be called to detach from the cache's reset event.
 */
namespace DirectConnect.Options.Pages
{
  using System;
  using System.Collections.Generic;
  using System.Net.NetworkInformation;
  using System.Net.Sockets;
  using System.Threading;

  using Pritebex.Toolkit;
  using Pritebex.Toolkit.Logging;

  [OptionRegistration("InternetSharing", typeof(InternetSharingOptionView), OrderIndex=3)]
  public class InternetSharingOptionViewModel : ObservableObject, IUnloadable
  {
    private readonly IOptionsCache _optionsCache;
    private IList<NetworkInterface> _sharableNetworkInterfaces;
    private NetworkInterface _selectedNetworkInterface;

    public InternetSharingOptionViewModel(IOptionsCache optionsCache)
    {
      if (optionsCache == null) throw new ArgumentNullException("optionsCache");

      _optionsCache = optionsCache;
      _optionsCache.OptionsReseted += this.OptionsCache_OptionsReseted;

      UpdateSharableNetworkInterfaces();
    }

    private void OptionsCache_OptionsReseted(object sender, EventArgs e)
    {
      this.RaisePropertyChanged();
    }

    public void Unload()
    {
      _optionsCache.OptionsReseted -= this.OptionsCache_OptionsReseted;
    }

    public bool IsICSConfigurable
    {
      get
      {
        // Read from application settings, not from the options cache; defaults to false.
        return Settings.Get<bool>("OptionsEnableICSConfiguration", false);
      }
    }

    public IList<NetworkInterface> SharableNetworkInterfaces
    {
      get
      {
        return _sharableNetworkInterfaces;
      }
      private set
      {
        if (_sharableNetworkInterfaces != value)
        {
          _sharableNetworkInterfaces = value;
          RaisePropertyChanged("SharableNetworkInterfaces");
        }
      }
    }

    public NetworkInterface SelectedNetworkInterface
    {
      get
      {
        return _selectedNetworkInterface;
      }
      set
      {
        if (_selectedNetworkInterface != value)
        {
          _selectedNetworkInterface = value;
          RaisePropertyChanged("SelectedNetworkInterface");
          // Because the Id is stored here, clearing the selection also writes null to
          // wanInterfaceId.
          ICSInterfaceId = (_selectedNetworkInterface != null) ? _selectedNetworkInterface.Id : null;
        }
      }
    }

    private void UpdateSharableNetworkInterfaces()
    {
      if (IsICSEnabled)
      {
        // Captured on the calling thread so the worker can post its results back to it.
        var sc = SynchronizationContext.Current;

        ThreadPool.QueueUserWorkItem((s) =>
        {
          List<NetworkInterface> nis = new List<NetworkInterface>();
          NetworkInterface sni = null;

          foreach (NetworkInterface ni in NetworkInterface.GetAllNetworkInterfaces())
          {
            // Loopback and tunnel interfaces, and adapters whose description starts with the given
            // prefix, are not offered.
            if (ni.NetworkInterfaceType != NetworkInterfaceType.Loopback
              && ni.NetworkInterfaceType != NetworkInterfaceType.Tunnel
              && !ni.Description.StartsWith("Microsoft Virtual WiFi Miniport Adapter"))
            {
              // check whether the configured one is
              if (ICSInterfaceId == ni.Id)
              {
                // A match with the stored Id wins even if an earlier interface was already picked
                // as the default.
                sni = ni;
              }
              
              // While nothing is selected, a UdpClient is created for the host's own name on port
              // 80, and its local endpoint gives the local address used for that host. The
              // interface owning that unicast address becomes the default. This is repeated for
              // each interface until one is selected.
              if (sni == null)
              {
                // try to find a default one
                string hostName = System.Net.Dns.GetHostName();
                UdpClient socket = new UdpClient(hostName, 80);
                var ipAddress = ((System.Net.IPEndPoint)socket.Client.LocalEndPoint).Address;
                socket.Close();

                IPInterfaceProperties ipProperties = ni.GetIPProperties();
                foreach (UnicastIPAddressInformation addr in ipProperties.UnicastAddresses)
                {
                  if (addr.Address.Equals(ipAddress))
                  {
                    sni = ni;
                  }
                }
              }

              nis.Add(ni);
            }
          }

          // Both properties are set on the captured context, and the list is set before the
          // selection. A result that arrives after sharing was turned off is dropped.
          sc.Post((state) =>
          {
            if (!IsICSEnabled)
            {
              return;
            }

            SharableNetworkInterfaces = nis;
            SelectedNetworkInterface = sni;
          }, null);
        });
      }
      else
      {
        // Clearing the selection first also clears the stored interface Id through the
        // SelectedNetworkInterface setter.
        SelectedNetworkInterface = null;
        SharableNetworkInterfaces = null;
      }
    }

    public bool IsICSEnabled
    {
      get
      {
        return _optionsCache.GetOption("ics", "enabled", false);
      }
      set
      {
        var curValue = _optionsCache.GetOption("ics", "enabled", false);
        // Writes and rescans only when the value changes.
        if (curValue != value)
        {
          _optionsCache.SetOption("ics", "enabled", value);

          RaisePropertyChanged("IsICSEnabled");

          UpdateSharableNetworkInterfaces();
        }
      }
    }

    public string ICSInterfaceId
    {
      get
      {
        return _optionsCache.GetOption<string>("ics", "wanInterfaceId", null);
      }
      private set
      {
        var curValue = _optionsCache.GetOption<string>("ics", "wanInterfaceId", null);
        if (curValue != value)
        {
          _optionsCache.SetOption("ics", "wanInterfaceId", value);
            
          RaisePropertyChanged("ICSInterfaceId");
        }
      }
    }
  }
}
