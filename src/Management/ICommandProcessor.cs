/*
 * WCF service contract with one operation that receives a string array of arguments.
 */
using System.ServiceModel;

namespace DirectConnect.Management
{
    [ServiceContract(Namespace = "http://Talvavan.Pritebex.ServiceModel")]
    public interface ICommandProcessor
    {
        [OperationContract]
        void Process(string[] arguments);
    }
}
