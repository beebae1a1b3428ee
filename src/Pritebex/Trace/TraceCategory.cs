/*
 * Numbers the trace error codes for the application and its DHCP service, and defines separate log
 * categories. The codes fall into ranges: UI codes start at 1, service codes at 301 and DHCP codes
 * at 601.
 */
namespace Pritebex.Trace
{
    public enum AthErr
    {
        //
        // DirectConnect
        //
        DCUIStart = 1,
        DCUIStop,
        UIExcGetUIVersion,
        UIExcGetDCWlanVersion,
        UIExcGetDriverVersion,
        UIExcCreateAdapterManager,
        UIExcGetAdapters,
        UIExcCreateWlanInterface,
        UIExcSetACMControl,
        UIExcGetAdapterName,
        UIExcGetConnectionStatus,
        UIExcGetSSID,
        UIExcGetRadioState,
        UIExcGetHWRadioState,
        UIExcSetSWRadionState,
        UIExcGetBSSID,
        UIExcGetBand,
        UIExcGetSignal,
        UIExcRefreshSharedFolders,
        /// <summary>
        /// Explicit offsets skip values. UIExcRefreshSharedFolders is 19, so UIExcGetProfile is 21,
        /// followed by 23, 25, 27, 29 and 31 for UIExcApplyProfile; UIExcDeleteProfile is 33 and
        /// UIExcRenameProfile is 34.
        /// </summary>
        UIExcGetProfile = UIExcRefreshSharedFolders + 2,
        UIExcGetProfileArray = UIExcGetProfile + 2,
        UIExcGetActiveProfile = UIExcGetProfileArray + 2,
        UIExcCreateProfile = UIExcGetActiveProfile + 2,
        UIExcGetFirstHostProfile = UIExcCreateProfile + 2,
        UIExcApplyProfile = UIExcGetFirstHostProfile + 2,
        UIExcDeleteProfile = UIExcApplyProfile + 2,
        UIExcRenameProfile = UIExcDeleteProfile + 1,
        UIExcEditProfile = UIExcRenameProfile + 2,
        /// <summary>
        /// UIExcEditProfile is 36 and UIExcScanNetwork is 38; from here on each member steps by
        /// one, up to UIExcCancelWPSProcess at 59.
        /// </summary>
        UIExcScanNetwork = UIExcEditProfile + 2,
        UIExcGetNetworkList = UIExcScanNetwork + 1,
        UIExcGetDeviceList = UIExcGetNetworkList + 1,
        UIExcStartWPSPinMode = UIExcGetDeviceList + 1,
        UIExcStartWPSPushButtonMode = UIExcStartWPSPinMode + 1,
        UIExcDisconnect = UIExcStartWPSPushButtonMode + 1,
        UIExcSetprofilePos = UIExcDisconnect + 1,
        UIExcStartSoftAP = UIExcSetprofilePos + 1,
        UIExcStopSoftAP = UIExcStartSoftAP + 1,
        UIExcEnableDHCP = UIExcStopSoftAP + 1,
        UIExcGetDHCPState = UIExcEnableDHCP + 1,
        UIExcGetNumOfDevices = UIExcGetDHCPState + 1,
        UIExcResolveDeviceType = UIExcGetNumOfDevices + 1,
        UIExcStartHttp = UIExcResolveDeviceType + 1,
        UIExcStopHttp = UIExcStartHttp + 1,
        UIExcCheckHttpState = UIExcStopHttp + 1,
        UIExcGetICSState = UIExcCheckHttpState + 1,
        UIExcEnableICS = UIExcGetICSState + 1,
        UIExcStartDiagnose = UIExcEnableICS + 1,
        UIExcLaunchDcAdmin = UIExcStartDiagnose + 1,
        UIExcShellExecCmd = UIExcLaunchDcAdmin + 1,
        UIExcCancelWPSProcess = UIExcShellExecCmd + 1,
        /// <summary>
        /// Jumps by eleven to 70, so UIExcFileSyncSync and UIExcFileSyncCancel take 71 and 72.
        /// </summary>
        UIExcFileSyncDetectChanges = UIExcCancelWPSProcess + 11,
        UIExcFileSyncSync,
        UIExcFileSyncCancel,

        //
        // DCDHCP
        //
        SrvWarning = 301,
        SrvServiceStart,
        /// <summary>
        /// The explicit form and the implicit one both give 303, since SrvServiceStart is 302.
        /// </summary>
        SrvServiceStop = SrvServiceStart + 1,
        /// <summary>
        /// Follows SrvServiceStop.
        /// </summary>
        SrvExcTimerhandler = SrvServiceStart + 2,
        SrvExcGetDHCPObject,
        SrvExcRegDHCPObject,
        SrvExcSetStaticIPAddress,
        SrvExcCheckDHCPState,
        SrvErrSubnetNotSet,
        SrvExcStartDHCPCOMServer,
        SrvExcGetHttpObj,
        SrvExcRegHttpObject,
        SrvExcSaveHttpSettingToXML,
        SrvExcCreateCassiniServer,
        SrvExcStartHttpWebServer,
        SrvExcStopHttpWebServer,
        /// <summary>
        /// Restarts at 601, after SrvExcStopHttpWebServer at 316.
        /// </summary>
        DHCPInitializing = 601,
        DHCPFailedToCreateConfigureFile,
        DHCPStart,
        DHCPStop,
    }

    public enum LogCategory
    {
        None = 0,
        /// <summary>
        /// Each category is a single distinct bit, and all lie above 604, the largest AthErr value.
        /// </summary>
        AutoRecover = 0x2000,
        Repairable = 0x4000,
        Fatal = 0x8000,
    }
}
