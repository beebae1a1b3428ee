/*
 * Service implementation that receives forwarded command lines over the named pipe and acts on
 * them. Its only recognized verb resolves the application's close interface from the service
 * locator and asks it to close.
 */
using System;
using System.Linq;
using Pritebex.Toolkit;
using DirectConnect.Remoting;

namespace DirectConnect.Management
{
    [System.ServiceModel.ServiceBehavior(InstanceContextMode = System.ServiceModel.InstanceContextMode.Single)]
    public sealed class CommandProcessor : ICommandProcessor
    {
#pragma warning disable 3001
        public void Process(string[] arguments)
        {
#pragma warning restore 3001
            // Process the command line by simple rules:
            if (arguments.Length > 0)
            {
                // Matching is case-insensitive, so "exit" or "EXIT" works; empty input and any
                // other verb are ignored.
                var firstArg = arguments[0].ToUpper();
                switch (firstArg)
                {
                    case "EXIT":
                        this.OnExitAction(arguments.Skip(1).ToArray());
                        break;
                }
            }
        }

        void OnExitAction(string[] uriStrings)
        {
            var application = ServiceLocator.GetInstance<IMainClosable>();
            application.TryCloseApplication();
        }
    }
}
