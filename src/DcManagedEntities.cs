/*
 * Plain data types that mirror the native DC configuration, device and status types for exchange
 * over the command and event channel. The config types and the IP range are marked Serializable,
 * and ManagedDCIPRange also round-trips through text.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;

namespace DirectConnect
{
	[Serializable]
	public sealed class ManagedDCP2PConfig
	{
		public bool enabled;
		public string devName;
		public ManagedDCDeviceType type;
		public int go_intent;
		public int listen_channel;
		public int op_channel;
		public int listen_class;
		public int op_class;
		public string ssidPostfix;
		public string manufacturer;
		public string model;
		public string modelNum;
		public string SerialNum;
		public ManagedWPSMethod wps_method;
	}

	[Serializable]
	public class ManagedDCDhcpConfig
	{
		public string subnet;
		public string gateway;
		public string mask;
		public ManagedDCIPRange range;
		public uint leaseTime;
		public bool enabled;
		public bool autoIPAddress;
	}

	[Serializable]
	public struct ManagedDCIPRange
	{
		public byte from;
		public byte to;

		/// <summary>
		/// Accepts only the form that ToString writes, with whitespace allowed only after the
		/// comma: "(10, 200)" gives from 10 and to 200. Text that does not match throws
		/// ArgumentException, and a number above 255 matches the pattern but makes byte.Parse
		/// throw.
		/// </summary>
		public static ManagedDCIPRange Parse(string s)
		{
			var m = Regex.Match(s, @"^\((?<from>\d+),\s*(?<to>\d+)\)$");
			if (!m.Success)
			{
				throw new ArgumentException(@"Invalid format");
			}

			ManagedDCIPRange result = new ManagedDCIPRange
				{
					from = byte.Parse(m.Groups["from"].Value),
					to = byte.Parse(m.Groups["to"].Value)
				};
			return result;
		}

		#region Overrides of Object

		public override string ToString()
		{
			// The invariant culture keeps the output in the exact form Parse expects, whatever the
			// current locale.
			return string.Format(CultureInfo.InvariantCulture, "({0}, {1})", from, to);
		}

		#endregion
	}

	[Serializable]
	public class ManagedDCHostProfile
	{
		public ManagedDCDhcpConfig dhcpSettings;
		public ManagedDCP2PConfig p2pSettings;
	}

	public class ManagedDCDevice
	{
		public string FriendlyName { get; set; }
		public string IP6Address { get; set; }
		public string IPAddress { get; set; }
		public string MacAddress { get; set; }
		public string Name { get; set; }
		public long StartTime { get; set; }
		public ManagedDCDeviceType DeviceType { get; set; }
		public ManagedWFDInfo WFDInfo { get; set; }
	}

	public class ManagedDCP2PProfile
	{
		public ManagedDCP2PProfile()
		{
		}

		public ManagedDCP2PProfile(string ssid, string ipAddress, IEnumerable<ManagedDCDevice> devices)
		{
			Ssid = ssid;
			IPAddress = ipAddress;
			// ToArray takes a snapshot, so later changes to the source sequence don't reach Peers.
			// A null sequence leaves Peers null.
			Peers = devices != null ? devices.ToArray() : null;
		}

		public string Ssid { get; set; }
		public string IPAddress { get; set; }
		public ManagedDCDevice[] Peers { get; set; }
	}

	public class ManagedDCWFDDeviceInfo
	{
		public ManagedDCDisplayType DisplayType { get; set; }
		public bool IsCoupledSinkByWFDSink { get; set; }
		public bool IsCoupledSinkByWFDSource { get; set; }
		public bool SupportWSD { get; set; }
		public bool SupportHDCP { get; set; }
		public bool PreferP2P { get; set; }
	}

	public class ManagedWFDInfo
	{
		public ManagedDCDisplayState State { get; set; }
		public ManagedDCWFDDeviceInfo DeviceInfo { get; set; }
	}

	public class ManagedDCStatusChangedEventArgs : EventArgs
	{
		public ManagedDCState State { get; set; }
		public ManagedDCMode Mode { get; set; }
		public ManagedDCP2PProfile P2PProfile { get; set; }
	}
}
