/*
 * View model of the General options page. It is bound to GeneralOptionView and registered under
 * "General" with OrderIndex 0, which sorts it first. Each editable property reads and writes
 * through the IOptionsCache it is given: p2p keys go_intent, listen_channel and op_channel, and
 * dhcp keys enabled, autoIPAddress, subnet, gateway and mask. Each setter compares with the
 * cache's current value first, so an unchanged value stages nothing and raises no notification.
 * When the cache resets, the page raises a change notification so bindings re-read.
 */
using System;
using Pritebex.Toolkit;
using Pritebex.DCWlan;
using System.Net;

namespace DirectConnect.Options.Pages
{
    [OptionRegistrationAttribute("General", typeof(GeneralOptionView), OrderIndex = 0)]
    public class GeneralOptionViewModel : ObservableObject, IUnloadable
    {
        public GeneralOptionViewModel(IOptionsCache optionsCache)
            : base()
        {
            // The cache is required. The reset handler attached below keeps this model reachable
            // from the cache until Unload removes it.
            if (optionsCache == null)
            {
                throw new ArgumentNullException("optionsCache");
            }

            this._optionsCache = optionsCache;
            this._optionsCache.OptionsReseted += this.OptionsCache_OptionsReseted;
        }

        private void OptionsCache_OptionsReseted(object sender, EventArgs e)
        {
            // Raised with no property name, after the cache has swapped its profile.
            this.RaisePropertyChanged();
        }

        private readonly IOptionsCache _optionsCache;

        /// <summary>
        /// Channel lists offered by the page; the properties return these same array instances each
        /// time.
        /// </summary>
        int[] _socailChannels = new int[] { 0, 1, 6, 11 };
        int[] _supportChannels = new int[] { 0, 1, 2, 3, 4, 5, 6, 7, 8, 9, 10, 11, 149, 153, 157, 161 };

        public int GoIntent
        {
            get
            {
                // Returns 0 when the cache has no valid profile.
                return this._optionsCache.GetOption<int>("p2p", "go_intent", 0);
            }
            set
            {
                // The current value includes any staged edit. For example, with profile 7 and
                // staged 3, setting 7 differs from 3 and reaches SetOption, which then removes the
                // staged entry.
                int oldValue = this._optionsCache.GetOption<int>("p2p", "go_intent", 0);
                if (oldValue != value)
                {
                    this._optionsCache.SetOption<int>("p2p", "go_intent", value);
                    // Raised even when SetOption returns false for lack of a valid profile; the
                    // binding then reads the fallback again.
                    this.RaisePropertyChanged("GoIntent");
                }
            }
        }
        public int[] SocailChannels
        {
            get
            {
                return _socailChannels;
            }
        }

        public int ListenChannel
        {
            get
            {
                return this._optionsCache.GetOption<int>("p2p", "listen_channel", 0);
            }
            set
            {
                int oldValue = this._optionsCache.GetOption<int>("p2p", "listen_channel", 0);
                if (oldValue != value)
                {
                    this._optionsCache.SetOption<int>("p2p", "listen_channel", value);
                    this.RaisePropertyChanged("ListenChannel");
                }
            }
        }
        public int[] SupportChannels
        {
            get
            {
                return _supportChannels;
            }
        }

        public int OperationChannel
        {
            get
            {
                return this._optionsCache.GetOption<int>("p2p", "op_channel", 0);
            }
            set
            {
                int oldValue = this._optionsCache.GetOption<int>("p2p", "op_channel", 0);
                if (oldValue != value)
                {
                    this._optionsCache.SetOption<int>("p2p", "op_channel", value);
                    this.RaisePropertyChanged("OperationChannel");
                }
            }
        }

        public bool DhcpEnable
        {
            get
            {
                // Falls back to true, not false, when no valid profile is loaded.
                return this._optionsCache.GetOption<bool>("dhcp", "enabled", /* default value */ true);
            }
            set
            {
                bool oldValue = this._optionsCache.GetOption<bool>("dhcp", "enabled", true);
                if (oldValue != value)
                {
                    this._optionsCache.SetOption<bool>("dhcp", "enabled", value);
                    this.RaisePropertyChanged("DhcpEnable");
                }
            }
        }

        public bool DhcpAutomaticSubnet
        {
            get
            {
                return this._optionsCache.GetOption<bool>("dhcp", "autoIPAddress", true);
            }
            set
            {
                bool oldValue = this._optionsCache.GetOption<bool>("dhcp", "autoIPAddress", true);
                if (oldValue != value)
                {
                    this._optionsCache.SetOption<bool>("dhcp", "autoIPAddress", value);
                    this.RaisePropertyChanged("DhcpAutomaticSubnet");
                }
            }
        }

        public IPAddress DhcpSubnet
        {
            get
            {
                // IPAddress.None is the fallback when there is no valid profile.
                return this._optionsCache.GetOption<IPAddress>("dhcp", "subnet", IPAddress.None);
            }
            set
            {
                IPAddress oldValue = this._optionsCache.GetOption<IPAddress>("dhcp", "subnet", IPAddress.None);
                // IPAddress.Equals compares address values, so assigning a new but equal address
                // stages nothing.
                if (!oldValue.Equals(value))
                {
                    this._optionsCache.SetOption<IPAddress>("dhcp", "subnet", value);
                    this.RaisePropertyChanged("DhcpSubnet");
                }
            }
        }

        public IPAddress DhcpGateway
        {
            get
            {
                return this._optionsCache.GetOption<IPAddress>("dhcp", "gateway", IPAddress.None);
            }
            set
            {
                IPAddress oldValue = this._optionsCache.GetOption<IPAddress>("dhcp", "gateway", IPAddress.None);
                if (!oldValue.Equals(value))
                {
                    this._optionsCache.SetOption<IPAddress>("dhcp", "gateway", value);
                    this.RaisePropertyChanged("DhcpGateway");
                }
            }
        }

        public IPAddress DhcpMask
        {
            get
            {
                return this._optionsCache.GetOption<IPAddress>("dhcp", "mask", IPAddress.None);
            }
            set
            {
                IPAddress oldValue = this._optionsCache.GetOption<IPAddress>("dhcp", "mask", IPAddress.None);
                if (!oldValue.Equals(value))
                {
                    this._optionsCache.SetOption<IPAddress>("dhcp", "mask", value);
                    this.RaisePropertyChanged("DhcpMask");
                }
            }
        }

        #region IUnloadable Members

        public void Unload()
        {
            // Counterpart of the subscription made in the constructor.
            this._optionsCache.OptionsReseted -= this.OptionsCache_OptionsReseted;
        }

        #endregion
    }
}
