/*
 * Starts and stops the tray application. Run gets a command-line service and then works in a fixed
 * order: it sets up logging, kills leftover helper processes, registers the context, environment,
 * display, management and user services, fires the initialize event, builds the tray view, and
 * only then runs the command-line service on the startup arguments. Stop undoes this. It disposes
 * the context, kills the helper processes again, detaches the unhandled-exception hook, disposes
 * the logger, and finally disposes the command-line service. The logger and the command-line
 * service are kept in fields between the two calls.
 */
namespace DirectConnect
{
  using System;
  using System.Diagnostics;
  using System.Globalization;
  using System.IO;
  using System.Windows;

  using Pritebex.Remoting;
  using Pritebex.Toolkit;
  using Pritebex.Toolkit.Logging;

  using DirectConnect.Management;

  public class Bootstrapper
  {
    private ICommandLineService _commandLineService;
    private ILogger _logger;

    public void Run(string[] args)
    {

      // When CreateOrSend returns null, the application exits with code -1 before any logging or
      // service is set up.
      ICommandLineService commandLineService = CommandLineService.CreateOrSend(args);
      if (commandLineService == null)
      {
        Application.Current.Shutdown(-1);
        return;
      }

      // Logging is set up first so that every later step, including the process kill below, can
      // write to the log.
      this.RegisterLoggingService();

      // kill remote servers
      KillRemoteServers();

      // Registration must come before ConfigureAppServices, which resolves the IDCContext
      // registered here.
      this.RegisterAppServices();

      this.ConfigureAppServices();

      this.CreateMainView();

      // kick start ...
      _commandLineService = commandLineService;
      // The command-line service is stored only here, after the main view exists, and it is run
      // before it processes the startup arguments. Stop disposes it through this field.
      _commandLineService.Run();
      _commandLineService.ProcessCommandLine(args);
    }

    public void Stop()
    {
      Logging.Info("Application Exit\n\n");
      
      // clean DCContext
      var dcContext = ServiceLocator.GetInstance<IDCContext>() as IDisposable;
      // The context is disposed only when it implements IDisposable.
      if (dcContext != null)
      {
        dcContext.Dispose();
      }

      // Helper processes are killed at exit as well as at startup, after the context is disposed.
      KillRemoteServers();

      var loggingCore = _logger as IDisposable;
      if (loggingCore != null)
      {
        // The handler is removed before the logger is disposed, so a later unhandled exception
        // does not reach a disposed logger. The handler is attached only when a logger was
        // created, which is also the only case in which this block runs.
        AppDomain.CurrentDomain.UnhandledException -= this.OnAppDomainUnhandledException;
        loggingCore.Dispose();
      }

      var commandLineServiceCore = _commandLineService as IDisposable;
      if (commandLineServiceCore != null)
      {
        commandLineServiceCore.Dispose();
      }
    }

    private void RegisterLoggingService()
    {
      // A null result from CreateLogger means nothing is registered and no unhandled-exception
      // handler is attached.
      _logger = CreateLogger();
      if (_logger != null)
      {
        ServiceKit.Register(_logger);

        AppDomain.CurrentDomain.UnhandledException += this.OnAppDomainUnhandledException;
      }
    }

    private void OnAppDomainUnhandledException(object sender, UnhandledExceptionEventArgs e)
    {
      Logging.Error("Bootstrapper.OnCurrentAppDomainUnhandledException: {0}", e.ExceptionObject);
    }

    private void RegisterAppServices()
    {
      this.RegisterDCConext();

      // RegisterDCConext must run first because this line reads ForceDisplay from the
      // IDCEnviroment it registers; the setting defaults to true. When it is false, no
      // IDCDisplayContext is registered, only the wizard manager.
      bool forceDisplay = ServiceLocator.GetInstance<IDCEnviroment>().AppGet("ForceDisplay", true);
      if (forceDisplay)
      {
        this.RegisterDCDisplayContext();
      }
      else
      {
        this.RegisterNoDisplayConext();
      }

      // Runs after the display choice because it resolves the display context, which may not be
      // registered.
      this.RegisterDCManagement();

      this.RegisterUserServices();
    }

    private void ConfigureAppServices()
    {
      var dcContext = ServiceLocator.GetInstance<IDCContext>();
      // Fired once, after all the registrations above are complete.
      dcContext.FireEvent<DCInitializeEvent>();
    }

    private ILogger CreateLogger()
    {
      Pritebex.Trace.AthTrace.Init();

      // EnableLogging defaults to 0 and is read as LoggingType flags. An exact Disable, Trace or
      // File value picks a single logger; any other value falls to the default branch.
      int enableLogging = Settings.Get<int>("EnableLogging", 0);

      switch (enableLogging)
      {
        case (int)LoggingType.Disable:
          return null;
        case (int)LoggingType.Trace:
          return new TraceLogger();
        case (int)LoggingType.File:
          return CreateFileLogger();
        default:
          // all both
          var logger = new CompositeLogger();
          // Each flag bit that is present adds its logger, so a value holding both the Trace and
          // File bits yields both. A value with neither bit yields an empty composite, and a file
          // logger that fails to open is left out.
          if ((enableLogging & (int)LoggingType.Trace) == (int)LoggingType.Trace)
          {
            logger.AddLogger(new TraceLogger());
          }
          if ((enableLogging & (int)LoggingType.File) == (int)LoggingType.File)
          {
            var fileLogger = CreateFileLogger();
            if (fileLogger != null)
            {
              logger.AddLogger(fileLogger);
            }
          }
          return logger;
      }
    }

    /// <summary>
    /// Keeps one previous log. Any older backup is deleted, the current log is renamed to the
    /// backup path, and a new FileLogger then opens the current path. Failures go to Trace because
    /// no logger exists yet. A failed rotation still lets the new logger be created, while a failed
    /// creation returns null.
    /// </summary>
    private static ILogger CreateFileLogger()
    {
      // first check the log file
      string logFile = Settings.FileLoggerPath;
      string oldLogFile = Settings.FileLoggerOldPath;
      if (File.Exists(logFile))
      {
        try
        {
          if (File.Exists(oldLogFile))
          {
            File.Delete(oldLogFile);
          }

          File.Move(logFile, oldLogFile);
        }
        catch (Exception e)
        {
          var msg = string.Format(CultureInfo.CurrentCulture, "CreateLogger -> Unable to save the old log: {0}", e);
          Trace.WriteLine(msg);
        }
      }
      try
      {
        return new FileLogger(Settings.FileLoggerPath);
      }
      catch (Exception e)
      {
        var msg = string.Format(CultureInfo.CurrentCulture, "CreateLogger -> Unable to create logger: {0}", e);
        Trace.WriteLine(msg);
      }

      return null;
    }

    private void RegisterDCConext()
    {
      var dcContext = new DCManager();
      ServiceKit.Register<IDCContext>(dcContext);

      ServiceKit.Register<IDCEnviroment, DCEnviroment>();
    }

    private void RegisterDCDisplayContext()
    {
      ServiceKit.Register<IDisplayCapabilitiesAssessor, DisplayCapabilitiesAssessor>();
      
      var dcContext = new DCDisplayManager();
      ServiceKit.Register<IDCDisplayContext>(dcContext);

      var wizardManager = new DCDisplayWizardManager();
      ServiceKit.Register<IDCDisplayWizardManager>(wizardManager);
    }

    private void RegisterNoDisplayConext()
    {
        var wizardManager = new DCDisplayWizardManager();
        ServiceKit.Register<IDCDisplayWizardManager>(wizardManager);
    }

    private void RegisterDCManagement()
    {
      var dcContext = ServiceLocator.GetInstance<IDCContext>();
      // Requests IDCDisplayContext with a null argument. When ForceDisplay is false, this class
      // registers no IDCDisplayContext.
      var dcDispContext = ServiceLocator.GetInstance<IDCDisplayContext>(null);
      int managementPort = DCAppConfig.ManagementPort;
      var dcManagement = new DCManagement(managementPort, dcContext, dcDispContext);
      ServiceKit.Register<IDCManagamentContext>(dcManagement);
    }

    private void RegisterUserServices()
    {
      ServiceKit.Register<IWizardService, WizardService>();
      ServiceKit.Register<IOptionsService, OptionsService>();
      ServiceKit.Register<IExperienceTracker, ExperienceTracker>();
    }

    private void CreateMainView()
    {
      // The view model is registered as IMainClosable. The view is not stored here; it is only
      // bound to the view model through DataContext.
      var view = new TrayView();
      var viewModel = new TrayViewModel();

      view.DataContext = viewModel;
      ServiceKit.Register<IMainClosable>(viewModel);
    }

    private void KillRemoteServers()
    {
      string[] REMOTE_PROCESSES = {"DCWpaSupplicant", "DirectDisplayServer"};
      try
      {
        var processes = Process.GetProcesses();
        // Process names are compared case-insensitively against the two helper names, and every
        // matching process is killed.
        var remoteProcesses = Array.FindAll(processes, (p) => Array.FindIndex(REMOTE_PROCESSES, (s) => string.Compare(p.ProcessName, s, true) == 0) >= 0);
        foreach (var process in remoteProcesses) 
        {
          Logging.Info("The services process {0} found, kill it.", process.ProcessName);
          process.Kill();
        }
      }
      catch (Exception e)
      {
        // Any failure, whether in listing processes or in killing one, ends the loop and is only
        // logged, so startup and exit go on.
        Logging.Error("Unable to kill remote servers: {0}", e);
      }
    }
  }
}
