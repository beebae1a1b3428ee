/*
 * Supported CEA resolutions, each with an explicitly assigned code.
 */
namespace DirectConnect
{
    /// <summary>
    /// The codes skip 2, 4, 8, 9, 13 and 14. A loop from 0 to 16, or array indexing by value, will
    /// meet undefined values, so check each one with Enum.IsDefined.
    /// </summary>
    public enum ManagedDDCeaResolution
    {
        /// <summary>640x480p60</summary>
        xy640x480p60 = 0,
        /// <summary>720x480p60</summary>
        xy720x480p60 = 1,
        /// <summary>720x576p50</summary>
        xy720x576p50 = 3,
        /// <summary>1280x720p30</summary>
        xy1280x720p30 = 5,
        /// <summary>1280x720p60</summary>
        xy1280x720p60 = 6,
        /// <summary>1920x1080p30</summary>
        xy1920x1080p30 = 7,
        /// <summary>1280x720p25</summary>
        xy1280x720p25 = 10,
        /// <summary>1280x720p50</summary>
        xy1280x720p50 = 11,
        /// <summary>1920x1080p25</summary>
        xy1920x1080p25 = 12,
        /// <summary>1280x720p24</summary>
        xy1280x720p24 = 15,
        /// <summary>1920x1080p24</summary>
        xy1920x1080p24 = 16,
    }
}
