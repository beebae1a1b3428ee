/*
 * Contract to run a service and pass it raw command-line arguments.
 */
namespace DirectConnect.Management
{
    public interface ICommandLineService
    {
        void Run();

        void ProcessCommandLine(string[] arguements);
    }
}
