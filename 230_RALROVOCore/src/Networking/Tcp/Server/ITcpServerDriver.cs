/*
 * Contract for a driver that runs a communication through the given IDataCommunicator, returning a
 * Task.
 */
using System.Threading.Tasks;
using RALROVO.Core.Persistence.Serialization;
using Microsoft.Extensions.Logging;

namespace RALROVO.Core.Networking.Tcp.Server
{
    public interface ITcpServerDriver
    {
        Task ExecuteCommunication(IDataCommunicator dataCommunicator);
    }

}
