/*
 * Serializable integer codes for device categories; some names share a code, so an enum value does
 * not map to a single name.
 */
using System;

namespace DirectConnect
{
    [Serializable]
    public enum ManagedDCDeviceType
    {
        DC_DeviceUnknown = 0,
        DC_MediaDevice = 1,
        DC_DeskTop = 2,
        DC_Notebook = 3,
        DC_Handheld = 4,
        DC_SmartPhone = 5,
        /// <summary>
        /// DC_Xbox and DC_GameConsole are both 6, so converting 6 back to text may yield either
        /// name.
        /// </summary>
        DC_Xbox = 6,
        DC_GameConsole = 6,
        DC_IPod = 7,
        DC_Mp3Player = 7,
        DC_Camera = 8,
        DC_Printer = 9,
        DC_MFD = 10,
        DC_Display = 11,
        DC_InputDevice = 12,
        DC_Storage = 13,
        DC_NetworkInfrastructure = 14,
        DC_DirectDisplay = 15,
        /// <summary>
        /// One past the last category code (15).
        /// </summary>
        DC_DeviceTypeInvalid = 16
    }
}
