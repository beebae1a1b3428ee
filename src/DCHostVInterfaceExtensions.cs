/*
 * Finds the IPv4 address of the host virtual interface by matching its virtual MAC string against
 * the physical addresses of the OS network interfaces, and returns the first IPv4 unicast address
 * that has a mask. IPAddress.None is returned whenever the MAC is empty, no interface matches, or
 * no such address exists.
 */
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using Pritebex.DCWlan;

namespace DirectConnect
{
    public static class DCHostVInterfaceExtensions
    {
        public static IPAddress GetIPAddress(this DCHostVInterface hostVInterface)
        {
            if (hostVInterface == null)
            {
                throw new System.ArgumentNullException("hostVInterface");
            }

            string p2pMacAddress = hostVInterface.GetVirtualMacAddress();
            if (string.IsNullOrEmpty(p2pMacAddress))
            {
                return IPAddress.None;
            }

            NetworkInterface[] interfaces = NetworkInterface.GetAllNetworkInterfaces();
            // Exact string comparison with PhysicalAddress.ToString(), which yields uppercase hex
            // with no separators, so the virtual MAC string must be in that form to match.
            var networkInterface = interfaces.FirstOrDefault(n => n.GetPhysicalAddress().ToString() == p2pMacAddress);
            if (networkInterface == null)
            {
                return IPAddress.None;
            }

            UnicastIPAddressInformationCollection addresses = networkInterface.GetIPProperties().UnicastAddresses;
            foreach (UnicastIPAddressInformation a in addresses)
            {
                if (a.Address.AddressFamily == AddressFamily.InterNetwork && a.IPv4Mask != null && a.Address != null)
                {
                    return a.Address;
                }
            }
            return IPAddress.None;
        }
    }
}
