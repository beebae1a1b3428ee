namespace DirectConnect
{
    /// <summary>
    /// WPS provission method
    /// </summary>
    public enum ManagedWPSMethod
    {
        /// <summary>
        /// Continue with PBC
        /// </summary>
        WPS_PBC = 0,
        /// <summary>
        /// Continue with display PIN
        /// </summary>
        WPS_PIN_DISPLAY,
        /// <summary>
        /// Need a PIN here
        /// </summary>
        WPS_PIN_KEYPAD
    }
}
