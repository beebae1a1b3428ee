using System.CodeDom.Compiler;
using System.Diagnostics;
using System.ServiceModel;
using System.ServiceModel.Channels;

namespace DirectConnect.Remoting
{
    [DebuggerStepThroughAttribute()]
    [GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public class CommandProcessorClient : ClientBase<ICommandProcessor>, ICommandProcessor
    {
        public CommandProcessorClient()
        {
        }

        public CommandProcessorClient(string endpointConfigurationName)
            : base(endpointConfigurationName)
        {
        }

        public CommandProcessorClient(string endpointConfigurationName, string remoteAddress)
            : base(endpointConfigurationName, remoteAddress)
        {
        }

        public CommandProcessorClient(string endpointConfigurationName, System.ServiceModel.EndpointAddress remoteAddress)
            : base(endpointConfigurationName, remoteAddress)
        {
        }

        public CommandProcessorClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress)
            : base(binding, remoteAddress)
        {
        }

        public void Process(string[] arguments)
        {
            base.Channel.Process(arguments);
        }
    }
}
