namespace DirectConnect.Remoting {
    
    
    [global::System.ServiceModel.ServiceContractAttribute(Namespace="http://Talvavan.Pritebex.ServiceModel", ConfigurationName="Wcct.Remoting.ICommandProcessor")]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public interface ICommandProcessor {
        
        [System.ServiceModel.OperationContractAttribute(Action="http://Talvavan.Pritebex.ServiceModel/ICommandProcessor/Process", ReplyAction="http://Talvavan.Pritebex.ServiceModel/ICommandProcessor/ProcessResponse")]
        void Process(string[] arguments);
    }
}
