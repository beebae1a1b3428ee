/*
 * Handheld resolutions with implicit values from 0 to 11, listed in p30/p60 pairs per size.
 */
namespace DirectConnect
{
    /// <summary>
    /// Each p30 member gets an even value and its p60 twin the next odd one. For example,
    /// xy960x540p30 is 8 and xy960x540p60 is 9. Inserting a member shifts all later values and
    /// breaks that pairing.
    /// </summary>
    public enum ManagedDDHandheldResolution
    {
        /// <summary>800x480p30</summary>
        xy800x480p30 = 0,
        /// <summary>800x480p60</summary>
        xy800x480p60,
        /// <summary>854x480p30</summary>
        xy854x480p30,
        /// <summary>854x480p60</summary>
        xy854x480p60,
        /// <summary>864x480p30</summary>
        xy864x480p30,
        /// <summary>864x480p60</summary>
        xy864x480p60,
        /// <summary>640x360p30</summary>
        xy640x360p30,
        /// <summary>640x360p60</summary>
        xy640x360p60,
        /// <summary>960x540p30</summary>
        xy960x540p30,
        /// <summary>960x540p60</summary>
        xy960x540p60,
        /// <summary>848x480p30</summary>
        xy848x480p30,
        /// <summary>848x480p60</summary>
        xy848x480p60,
    }
}
