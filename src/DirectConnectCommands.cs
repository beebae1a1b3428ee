/*
 * Names the remote markup commands and events the management side exchanges. MarkupCommand and
 * MarkupEvent attributes bind each string name to a class and its parameter type.
 * MarkupCommandHandler binds two handlers to their command types. One answers a host profile
 * request with an UPDATE_HOST_PROFILE event. The other closes the application when the sender's
 * authorization matches the current Windows user.
 */
using Pritebex.DCWlan;
using Pritebex.Remoting;
using Pritebex.Toolkit;

namespace DirectConnect
{
    /// <summary>
    /// The type argument of MarkupCommandBase gives each command's parameter type, for example
    /// ManagedDCHostProfile for UPDATE_HOST_PROFILE.
    /// </summary>
    [MarkupCommand("GET_HOST_PROFILE")]
    public sealed class DCGetHostProfileCommand : MarkupCommandBase<Nil>
    {
    }

    [MarkupCommand("GET_STATUS")]
    public sealed class DCGetStatusCommand : MarkupCommandBase<Nil>
    {
    }

    [MarkupCommand("UPDATE_HOST_PROFILE")]
    public sealed class DCUpdateHostProfileCommand : MarkupCommandBase<ManagedDCHostProfile>
    {
    }

    [MarkupCommand("START_DISCOVERY")]
    public sealed class DCStartDiscoveryCommand : MarkupCommandBase<Nil>
    {
    }

    [MarkupCommand("STOP_DISCOVERY")]
    public sealed class DCStopDiscoveryCommand : MarkupCommandBase<Nil>
    {
    }

    [MarkupCommand("START_LISTEN")]
    public sealed class DCStartListenCommand : MarkupCommandBase<Nil>
    {
    }

    [MarkupCommand("STOP_LISTEN")]
    public sealed class DCStopListenCommand : MarkupCommandBase<Nil>
    {
    }

    [MarkupCommand("DISCONNECT")]
    public sealed class DCDisconnectCommand : MarkupCommandBase<Nil>
    {
    }

    [MarkupCommand("SCAN_DEVICES_UI")]
    public sealed class DCScanDevicesUICommand : MarkupCommandBase<Nil>
    {
    }

    [MarkupCommand("POPUP_DEVICE_PROPERTIES_UI")]
    public sealed class DCPopupDevicePropertiesUICommand : MarkupCommandBase<ManagedDCDevice>
    {
    }

    [MarkupCommand("EXIT")]
    public sealed class DCExitApplicationCommand : MarkupCommandBase<Nil>
    {
    }

    [MarkupCommand("GET_WFD_HISTORY_DEVICES")]
    public sealed class DCWFDGetHistoryDevicesCommand : MarkupCommandBase<Nil>
    {
    }

    [MarkupCommand("CONNECT_HISTORY_DEVICE")]
    public sealed class DCWFDConnectHistoryDeviceCommand : MarkupCommandBase<ManagedDCHistoryDevice>
    {
    }

    [MarkupCommand("REMOVE_HISTORY_DEVICE")]
    public sealed class DCWFDRemoveHistoryDeviceCommand : MarkupCommandBase<ManagedDCHistoryDevice>
    {
    }

    [MarkupCommand("PLAY_DISPLAY_DEVICE")]
    public sealed class DCPlayDisplayDeviceCommand : MarkupCommandBase<ManagedDCDevice>
    {
    }

    [MarkupCommand("PAUSE_DISPLAY_DEVICE")]
    public sealed class DCPauseDisplayDeviceCommand : MarkupCommandBase<ManagedDCDevice>
    {
    }

    [MarkupCommand("START_DISPLAY_DEVICE")]
    public sealed class DCStartDisplayDeviceCommand : MarkupCommandBase<ManagedDCDevice>
    {
    }

    [MarkupCommand("STOP_DISPLAY_DEVICE")]
    public sealed class DCStopDisplayDeviceCommand : MarkupCommandBase<ManagedDCDevice>
    {
    }

    [MarkupCommand("GET_DISPLAY_SETTINGS")]
    public sealed class DCGetDisplaySettingsCommand : MarkupCommandBase<Nil>
    {
    }

    [MarkupCommand("UPDATE_DISPLAY_SETTINGS")]
    public sealed class DCUpdateDisplaySettingsCommand : MarkupCommandBase<ManagedDCDisplaySettings>
    {
    }

    /// <summary>
    /// UPDATE_HOST_PROFILE and UPDATE_DISPLAY_SETTINGS appear as both command and event names,
    /// under different attributes.
    /// </summary>
    [MarkupEvent("UPDATE_STATUS")]
    public sealed class DCUpdateStatusEvent : MarkupEventBase<ManagedDCStatusChangedEventArgs>
    {
    }

    [MarkupEvent("UPDATE_HOST_PROFILE")]
    public sealed class DCUpdateHostProfileEvent : MarkupEventBase<ManagedDCHostProfile>
    {
    }

    [MarkupEvent("UPDATE_WFD_HISTORY_DEVICES")]
    public sealed class DCWFDUpdateHistoryDevicesEvent : MarkupEventBase<ManagedDCHistoryDevice[]>
    {
    }

    [MarkupEvent("UPDATE_DISPLAY_SETTINGS")]
    public sealed class DCUpdateDisplaySettingsEvent : MarkupEventBase<ManagedDCDisplaySettings>
    {
    }

    [MarkupCommandHandler(typeof(DCGetHostProfileCommand))]
    public sealed class DCGetHostProfileCommandHandler : IDataHandler<IMarkupCommand, IDCManagamentContext>
    {
        public void Process(IMarkupCommand data, IDCManagamentContext context)
        {
            IDCContext dcContext = context.DCContext;
            // When the DC context returns no profile, no event is sent, so the requester gets no
            // reply.
            DCHostProfile profile = dcContext.GetHostProfile();
            if(profile != null)
            {
                DCUpdateHostProfileEvent args = new DCUpdateHostProfileEvent();
                // Referrer carries the command's Uin, tying this reply to the request it answers.
                args.Referrer = data.Uin;
                args.Parameter = profile.ToManagedDCHostProfile();
                
                context.SendEvent(args);
            }
        }
    }

    [MarkupCommandHandler(typeof(DCExitApplicationCommand))]
    public sealed class DCExitApplicationCommandHandler : IDataHandler<IMarkupCommand, IDCManagamentContext>
    {
        public void Process(IMarkupCommand data, IDCManagamentContext context)
        {
            System.Security.Principal.WindowsIdentity currentIdentity = System.Security.Principal.WindowsIdentity.GetCurrent();
            // On a mismatch the command is ignored without a reply.
            if (currentIdentity != null && currentIdentity.Name == data.Authorization)
            {
                // The closer is resolved through ServiceLocator at call time rather than held by
                // the handler.
                IMainClosable mainClosable = ServiceLocator.GetInstance<IMainClosable>();
                mainClosable.TryCloseApplication();
            }
        }
    }

}
