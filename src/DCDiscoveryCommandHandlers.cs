/*
 * Handles the start and stop commands for discovery and for listening, received through the
 * management context. Each handler checks the matching state on the DCContext and fires its P2P
 * event only when that check passes; otherwise it does nothing. The command data is not read. Both
 * stop commands fire the same stop event.
 */
namespace DirectConnect
{
  using Pritebex.Remoting;

  [MarkupCommandHandler(typeof(DCStartDiscoveryCommand))]
  public sealed class DCStartDiscoveryCommandHandler : IDataHandler<IMarkupCommand, IDCManagamentContext>
  {
    /// <summary>
    /// Passed as the event argument when a scan starts; the listen handler uses its own constant
    /// with the same value.
    /// </summary>
    public const uint DEFAULT_DISCOVERY_TIME = 300;

    public void Process(IMarkupCommand data, IDCManagamentContext context)
    {
      var dcContext = context.DCContext;
      if (dcContext.GetCanStartScanning())
      {
        dcContext.FireEvent<DCP2PScanEvent>(DEFAULT_DISCOVERY_TIME);
      }
    }
  }

  [MarkupCommandHandler(typeof(DCStopDiscoveryCommand))]
  public sealed class DCStopDiscoveryCommandHandler : IDataHandler<IMarkupCommand, IDCManagamentContext>
  {
    public void Process(IMarkupCommand data, IDCManagamentContext context)
    {
      var dcContext = context.DCContext;
      if (dcContext.GetIsScanning())
      {
        dcContext.FireEvent<DCP2PStopScanListenEvent>();
      }
    }
  }

  [MarkupCommandHandler(typeof(DCStartListenCommand))]
  public sealed class DCStartListenCommandHandler : IDataHandler<IMarkupCommand, IDCManagamentContext>
  {
    public const uint DEFAULT_LISTEN_TIME = 300;

    public void Process(IMarkupCommand data, IDCManagamentContext context)
    {
      var dcContext = context.DCContext;
      if (dcContext.GetCanStartListen())
      {
        dcContext.FireEvent<DCP2PListenEvent>(DEFAULT_LISTEN_TIME);
      }
    }
  }

  [MarkupCommandHandler(typeof(DCStopListenCommand))]
  public sealed class DCStopListenCommandHandler : IDataHandler<IMarkupCommand, IDCManagamentContext>
  {
    public void Process(IMarkupCommand data, IDCManagamentContext context)
    {
      var dcContext = context.DCContext;
      if (dcContext.GetIsListening())
      {
        dcContext.FireEvent<DCP2PStopScanListenEvent>();
      }
    }
  }
}
