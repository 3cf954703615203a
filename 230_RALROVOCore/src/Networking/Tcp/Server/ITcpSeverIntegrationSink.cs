/*
 * Factory contract returning a new TcpWorkerInitialization from CreateWorker.
 */
namespace RALROVO.Core.Networking.Tcp.Server
{
    public interface ITcpSeverIntegrationSink
    {
        TcpWorkerInitialization CreateWorker();
    }
}
