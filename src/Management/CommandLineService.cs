/*
 * Enforces one running instance and turns later launches into commands for it. CreateOrSend first
 * applies any "set" command, then, if the application is enabled, tries to take a per-session
 * mutex and a machine-wide mutex. On success it returns a service that the caller runs to host a
 * command processor on a named pipe. Otherwise the launch's arguments are sent over that pipe to
 * the running instance and null is returned. Dispose closes the host and releases both mutexes.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Security.AccessControl;
using System.Security.Principal;
using System.ServiceModel;
using System.ServiceModel.Description;
using System.Threading;
using DirectConnect.Remoting;

namespace DirectConnect.Management
{
    public sealed class CommandLineService : ICommandLineService, IDisposable
    {
        static readonly Uri BASE_ADDRESS = new Uri("net.pipe://localhost/talvavan/renvotix/service/7A10F9C8-DC31-41FC-BA3F-5254BF8E48C6");
        static readonly Uri CP_ADDRESS = new Uri("net.pipe://localhost/talvavan/renvotix/service/7A10F9C8-DC31-41FC-BA3F-5254BF8E48C6" + "/cp");

        const string USER_UID = "{7A10F9C8-DC31-41FC-BA3F-5254BF8E48C6}";
        const string GLOBAL_UID = @"Global\{A1060BA6-D902-4742-83FB-4BB2285212C4}";

        /// <summary>
        /// The administrator setting overrides the user setting whenever it is set, so an
        /// administrator Enable of 0 disables the application even if the user enabled it. Null
        /// means this process should not keep running: a set command was fully handled, another
        /// instance holds the mutexes, or the application is disabled.
        /// </summary>
        public static ICommandLineService CreateOrSend(string[] args)
        {
            string[] nargs;
            if (PreprocessCommandLine(args, out nargs))
            {
                return null;
            }

            var appEnabled = DCAppConfig.IsAdminEnabled ?? DCAppConfig.IsUserEnabled;
            if (appEnabled)
            {
                var singleton = CreateSingletonInstance();
                if (singleton != null)
                {
                    return new CommandLineService(singleton);
                }
            }

            // A "set disable" forwards "exit"; otherwise a second instance forwards its own
            // arguments, such as "exit", to the running one.
            nargs = nargs ?? args;
            if (nargs.Length > 0)
            {
                Send(nargs);
            }

            return null;
        }

        /// <summary>
        /// Preprocess the command line. A "set" command changes the setting and may produce
        /// new arguments to send to the running instance.
        /// </summary>
        /// <param name="args">the original command line.</param>
        /// <param name="nargs">the command line to handle.</param>
        /// <returns>true to quit immediately.</returns>
        static bool PreprocessCommandLine(string[] args, out string[] nargs)
        {
            var ret = false;
            nargs = null;
            // Only two or more arguments are inspected, and the verb is case-insensitive: "SET
            // disable" is handled, a lone "set" is not.
            if (args.Length > 1)
            {
                var cmd = args[0].ToLower();
                switch (cmd)
                {
                    case "set":
                        ret = ProcessSetCommand(args.Skip(1).ToArray(), out nargs);
                        break;
                    default:
                        break;
                }
            }
            return ret;
        }

        /// <summary>
        /// Returns both mutexes owned by the calling thread, or null if either cannot be obtained.
        /// </summary>
        static SingletonId CreateSingletonInstance()
        {
            Mutex currentAppId = null;
            Mutex globalAppId = null;

            try
            {
                bool value = false;

                // Created with initial ownership; the name has no Global\ prefix, so it only
                // excludes other instances in the same session.
                currentAppId = new Mutex(true, USER_UID, out value);
                if (value == false)
                {
                    // Another instance is running. No need to create singleton.
                    return null;
                }
            }
            catch (UnauthorizedAccessException e)
            {
                string message = String.Format(CultureInfo.CurrentCulture, "CreateSingletonInstance -> Create current application id failed: {0}", e);
                Trace.WriteLine(message);
            }

            if (currentAppId == null)
            {
                return null;
            }

            globalAppId = null;

            try
            {
                // Opened with Synchronize rights only and waited on for up to 60000 ms, so an
                // instance in another session waits up to a minute for the holder to exit; on
                // timeout the handle is closed and no singleton is made.
                globalAppId = Mutex.OpenExisting(GLOBAL_UID, MutexRights.Synchronize);
                var ret = globalAppId.WaitOne(/*milliseconds*/60000);
                if (!ret)
                {
                    globalAppId.Close();
                    globalAppId = null;
                }
            }
            catch (WaitHandleCannotBeOpenedException)
            {
                Trace.WriteLine("CreateSingletonInstance -> The global application id doesn't exist");
                // A missing global mutex is created here, already owned by this process.
                globalAppId = CreateGlobalAppId();
            }
            catch (Exception e)
            {
                string message = String.Format(CultureInfo.CurrentCulture, "CreateSingletonInstance -> Create global application id failed: {0}", e);
                Trace.WriteLine(message);
            }

            if (globalAppId == null)
            {
                // No singleton is made, so the per-session mutex owned above is let go.
                currentAppId.ReleaseMutex();
                currentAppId.Close();
                return null;
            }

            return new SingletonId(globalAppId, currentAppId);
        }

        /// <summary>
        /// Grants Everyone modify, read-permissions, take-ownership and synchronize rights so
        /// processes of other users and sessions can open it. If another process created it between
        /// the open attempt and this call, the handle is closed and null is returned.
        /// </summary>
        static Mutex CreateGlobalAppId()
        {
            bool value = false;

            MutexSecurity mutexSecurity = new MutexSecurity();

            MutexAccessRule accessRule = new MutexAccessRule(new SecurityIdentifier(WellKnownSidType.WorldSid, null),
                MutexRights.Modify | MutexRights.ReadPermissions | MutexRights.TakeOwnership | MutexRights.Synchronize,
                AccessControlType.Allow);

            mutexSecurity.AddAccessRule(accessRule);

            Mutex globalAppId = new Mutex(true, GLOBAL_UID, out value, mutexSecurity);
            if (value)
            {
                return globalAppId;
            }
            else
            {
                globalAppId.Close();
            }
            return null;
        }

        /// <summary>
        /// Process the setting command.
        /// </summary>
        /// <param name="args">Command-line arguments.</param>
        /// <param name="nargs">The new command-line arguments to pass to the running process.</param>
        /// <returns>If false, the process could be running. Otherwise, it should be quit immediately.</returns>
        static bool ProcessSetCommand(string[] args, out string[] nargs)
        {
            // Only the exact lower-case words "enable" and "disable" change the setting and let
            // startup continue. Anything else, such as "Enable", leaves ret true, so the process
            // quits after printing the current state. "disable" also produces an "exit" command
            // for a running instance.
            var ret = true;

            nargs = null;
            var firstArg = args.FirstOrDefault();
            switch (firstArg)
            {
                case "enable":
                    DCAppConfig.IsUserEnabled = true;
                    ret = false;
                    break;
                case "disable":
                    DCAppConfig.IsUserEnabled = false;
                    nargs = new string[] { "exit" };
                    ret = false;
                    break;
            }

            // Output feedback.
            Console.WriteLine("Enable or disable application by command line: {0}.", DCAppConfig.IsUserEnabled ? "enabled" : "disalbed");

            return ret;
        }

        CommandLineService(SingletonId singleton)
        {
            _singleton = singleton;
        }

        SingletonId _singleton;

        ServiceHost _commandProcessorHost;

        /// <summary>
        /// Passing an object to ServiceHost requires the single-instance mode that CommandProcessor
        /// declares; the endpoint listens at CP_ADDRESS. Calling Run twice throws.
        /// </summary>
        public void Run()
        {
            if (_commandProcessorHost != null)
            {
                throw new InvalidOperationException("The command line service has been run already.");
            }

            ICommandProcessor commandProcessor = this.CreateCommmandProcessor();
            _commandProcessorHost = new ServiceHost(commandProcessor, BASE_ADDRESS);

            // Command processor - named pipe
            NetNamedPipeBinding comandProcessorBinding = new NetNamedPipeBinding(NetNamedPipeSecurityMode.None);
            _commandProcessorHost.AddServiceEndpoint(typeof(ICommandProcessor), comandProcessorBinding, CP_ADDRESS);

            ServiceMetadataBehavior smd = new ServiceMetadataBehavior();
            smd.HttpGetEnabled = false;
            _commandProcessorHost.Description.Behaviors.Add(smd);

            _commandProcessorHost.Open();
        }

        public void ProcessCommandLine(string[] arguements)
        {
            if (_commandProcessorHost == null)
            {
                throw new InvalidOperationException("The command line service is not running.");
            }

            // Runs arguments in-process through the same hosted instance that serves remote
            // senders; Run must have been called first.
            var cp = (ICommandProcessor)_commandProcessorHost.SingletonInstance;
            cp.Process(arguements);
        }

        ICommandProcessor CreateCommmandProcessor()
        {
            return new CommandProcessor();
        }

        /// <summary>
        /// The host is closed before the mutexes are released, so a new instance that acquires them
        /// can open its host on the same fixed pipe address.
        /// </summary>
        public void Dispose()
        {
            if (_commandProcessorHost != null)
            {
                _commandProcessorHost.Close();
                _commandProcessorHost = null;
            }
            if (_singleton != null)
            {
                _singleton.Dispose();
                _singleton = null;
            }
        }

        /// <summary>
        /// Best effort: any failure, such as no instance listening, aborts the channel and is
        /// swallowed.
        /// </summary>
        static void Send(string[] args)
        {
            NetNamedPipeBinding epBinding = new NetNamedPipeBinding(NetNamedPipeSecurityMode.None);
            EndpointAddress epAddress = new EndpointAddress(CP_ADDRESS);
            var client = new CommandProcessorClient(epBinding, epAddress);

            try
            {
                client.Process(args);
                client.Close();
            }
            catch
            {
                client.Abort();
            }
        }
    }
}
