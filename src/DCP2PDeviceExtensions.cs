/*
 * Treats a P2P device as connectable when it supports at least one configuration method or is a
 * network host; a null device throws ArgumentNullException.
 */
using System;
using Pritebex.DCWlan;

namespace DirectConnect
{
    public static class DCP2PDeviceExtensions
    {
        public static bool GetIsConnectable(this DCP2PDevice p2pDevice)
        {
            if (p2pDevice == null)
            {
                throw new ArgumentNullException("p2pDevice");
            }
            
            return p2pDevice.configMethodSupportDisplayPin || p2pDevice.configMethodSupportEnterPin || p2pDevice.configMethodSupportPBC || p2pDevice.configMethodSupportStaticPin || p2pDevice.isNetworkHost;
        }
    }
}
