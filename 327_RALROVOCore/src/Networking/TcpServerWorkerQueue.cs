/*
 * Holds plain data for the TCP server layer and the older worker contracts it connects through.
 * SocketTimeoutItem pairs a socket with its expiry time. SslOptions gathers whether to use TLS,
 * which server certificate to present, and whether to validate and against which target host. In
 * the older path, an integration sink creates a TcpWorkerInitialization holding a driver and a
 * timeout, a worker receives each socket together with that sink, and the driver runs the exchange
 * through an IDataCommunicator that offers timed reads and writes.
 */
using System;
using System.IO;
using System.Net.Sockets;
using System.Security.Authentication;
using System.Threading;
using System.Threading.Tasks;

namespace RALROVO.Core.Networking
{
  public struct SocketTimeoutItem
  {
    public Socket Socket;
    public DateTime Expiration;
  }

  public struct SslOptions
  {
    public bool Ssl;
    public System.Security.Cryptography.X509Certificates.X509Certificate ServerCertificate;
    public bool ValidateCertificate;
    public string TargetHost;
  }
}

namespace RALROVO.Core.Networking.Tcp.Server
{
  [Obsolete("Prestat pouzivat a vyuzivat SocketStream.")]
  public struct TcpWorkerInitialization
  {
    public ITcpServerDriver Driver;
    public TimeSpan Timeout;
  }

  [Obsolete("Prestat pouzivat a vyuzivat SocketStream.")]
  public interface IDataCommunicator
  {
    bool IsSsl { get; }
    string RemoteEndPointDescription { get; }
    Task Read(Stream stream, int count, TimeSpan timeout);
    Task ReadExactCount(Stream stream, int count, TimeSpan timeout);
    Task Write(byte[] buffer, int offset, int count, TimeSpan timeout);
  }

  [Obsolete("Prestat pouzivat a vyuzivat SocketStream.")]
  public interface ITcpServerDriver
  {
    Task ExecuteCommunication(IDataCommunicator dataCommunicator);
  }

  [Obsolete("Prestat pouzivat a vyuzivat SocketStream.")]
  public interface ITcpSeverIntegrationSink
  {
    TcpWorkerInitialization CreateWorker();
  }

  [Obsolete("Prestat pouzivat a vyuzivat SocketStream.")]
  internal interface ITcpServerWorker<out T> where T : TcpConnection
  {
    void AddItem(Socket socket, ITcpSeverIntegrationSink integrationSink);
    int ClientCount { get; }
    void Stop();
  }
}
