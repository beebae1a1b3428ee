/*
 * Bit-flag modes; DCP2PDisplay sets both bits, 0x01 | 0x02 = 0x03.
 */
using System;

namespace DirectConnect
{
    [Flags]
    public enum ManagedDCMode
    {
        None = 0,
        DCP2P = 0x01,
        WFDP2PDisplay = 0x02,
        DCP2PDisplay = DCP2P | WFDP2PDisplay
    }
}
