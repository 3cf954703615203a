using System;
using System.IO;
using System.Threading.Tasks;

namespace RALROVO.Core.Networking.Tcp.Server
{
    /// <summary>
    /// Komunikátor dat TCP spojení
    /// </summary>
    public interface IDataCommunicator
    {
        /// <summary>
        /// Přečte data do streamu
        /// </summary>
        Task Read(Stream stream, int count, TimeSpan timeout);
        /// <summary>
        /// Přečte přesně zadaný počet bajtů do streamu
        /// </summary>
        Task ReadExactCount(Stream stream, int count, TimeSpan timeout);
        /// <summary>
        /// Zapíše data
        /// </summary>
        Task Write(byte[] buffer, int offset, int count, TimeSpan timeout);
    }

    /// <summary>
    /// Driver TCP serveru
    /// </summary>
    public interface ITcpServerDriver
    {
        /// <summary>
        /// Provede komunikaci s klientem
        /// </summary>
        Task ExecuteCommunication(IDataCommunicator dataCommunicator);
    }

    /// <summary>
    /// Napojení TCP serveru na aplikaci
    /// </summary>
    public interface ITcpSeverIntegrationSink
    {
        /// <summary>
        /// Vytvoří workera pro nové spojení
        /// </summary>
        TcpWorkerInitialization CreateWorker();
    }

    /// <summary>
    /// Inicializace workera TCP serveru
    /// </summary>
    public struct TcpWorkerInitialization
    {
        /// <summary>
        /// Driver
        /// </summary>
        public ITcpServerDriver Driver;
        /// <summary>
        /// Timeout
        /// </summary>
        public TimeSpan Timeout;
    }
}
