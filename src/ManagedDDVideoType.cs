using System;

namespace DirectConnect
{
    /// <summary>
    /// Video Type
    /// </summary>
    public enum ManagedDDVideoType
    {
        /// <summary>CEA resolution</summary>
        Cea,
        /// <summary>VESA resolution</summary>
        Vesa,
        /// <summary>Handheld resolution</summary>
        Handheld,
    }
}
