/*
 * VESA resolutions; the first three are implicit and the rest have explicit values.
 */
namespace DirectConnect
{
    /// <summary>
    /// xy800x600p30, xy800x600p60 and xy1024x768p30 take 0, 1 and 2 implicitly. From xy1152x864p30
    /// = 4, the values step by 2 up to xy1680x1050p30 = 26, leaving 3, 5, …, 25 undefined. A member
    /// appended without a value would get 27.
    /// </summary>
    public enum ManagedDDVesaResolution
    {
        /// <summary>800x600p30</summary>
        xy800x600p30 = 0,
        /// <summary>800x600p60</summary>
        xy800x600p60,
        /// <summary>1024x768p30</summary>
        xy1024x768p30,
        /// <summary>1152x864p30</summary>
        xy1152x864p30 = 4,
        /// <summary>1280x768p30</summary>
        xy1280x768p30 = 6,
        /// <summary>1280x800p30</summary>
        xy1280x800p30 = 8,
        /// <summary>1360x768p30</summary>
        xy1360x768p30 = 10,
        /// <summary>1366x768p30</summary>
        xy1366x768p30 = 12,
        /// <summary>1280x1024p30</summary>
        xy1280x1024p30 = 14,
        /// <summary>1400x1050p30</summary>
        xy1400x1050p30 = 16,
        /// <summary>1440x900p30</summary>
        xy1440x900p30 = 18,
        /// <summary>1600x900p30</summary>
        xy1600x900p30 = 20,
        /// <summary>1600x1200p30</summary>
        xy1600x1200p30 = 22,
        /// <summary>1680x1024p30</summary>
        xy1680x1024p30 = 24,
        /// <summary>1680x1050p30</summary>
        xy1680x1050p30 = 26,
    }
}
