/*
 * Sends and receives UDP datagrams to a single remote endpoint taken from the first parameter
 * entry. Open creates the IPv4 socket on first use, binds it to LocalPort when that is nonzero and
 * resolves Host into the remote endpoint kept on the one shared SocketAwaitable. Each read and
 * write puts its buffer on that shared event-args object and clears it in finally, so operations
 * on one channel must not overlap. A failed operation closes and drops the socket so the next call
 * reopens it, with no driver callback and no delay. Init must run before any I/O, since it creates
 * the awaitable.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using RALROVO.Core.License;
using RALROVO.Core.Networking.Tcp.Server;
using RALROVO.Core.Persistence.Serialization;
using RALROVO.JalmeDor.RT2Com.Shared;

namespace RALROVO.JalmeDor.RT2Com.Channels.BasicTransport
{
  [SerializationGuid("A3B922DF-94A0-C19A-4059-B449D13DA41A")]
  public class UdpCommunicationChannel : IAsyncCommunicationChannel
  {
    private UdpConnectionParams[] m_Params;
    private IAsyncChannelEvents m_EventCallbacks;
    /// <summary>
    /// Created by Init and disposed by Destroy; the parameterless constructor leaves it null.
    /// </summary>
    private SocketAwaitable m_Awaitable;
    private Socket m_Socket;
    private bool m_Suspended;
    private static AutoLicenceCheck m_LicenceCheck = new AutoLicenceCheck();
    /// <summary>
    /// Completed task handed out by every CloseAsync call.
    /// </summary>
    private static Task m_CachedCompletedTask = Task.FromResult<int>(0);

    public UdpConnectionParams[] ConnectionParameters => this.m_Params;

    public UdpCommunicationChannel()
    {
    }

    public UdpCommunicationChannel(UdpConnectionParams[] connParamSet)
    {
      if (connParamSet == null)
        connParamSet = new UdpConnectionParams[0];
      this.m_Params = connParamSet;
      this.Init();
    }

    public void Init()
    {
      this.m_Awaitable = new SocketAwaitable();
      this.m_Suspended = false;
    }

    public object GetSpecificInfo(string key)
    {
      return (object) null;
    }

    private void CheckInvalidState()
    {
      if (this.m_Suspended)
        throw new InvalidOperationException("Channel is in suspended state.");
    }

    private void Open()
    {
      this.CheckInvalidState();
      try
      {
        if (this.m_Socket == null)
        {
          this.m_Socket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
          // With LocalPort 0 the socket is not bound here and the system assigns a local port when
          // it first sends.
          if (this.m_Params[0].LocalPort != 0)
            this.m_Socket.Bind((EndPoint) new IPEndPoint(IPAddress.Any, this.m_Params[0].LocalPort));
          this.m_Awaitable.m_EventArgs.SetBuffer((byte[]) null, 0, 0);
          // Resolution runs synchronously each time a socket is created. Only IPv4 results are
          // kept, matching the IPv4 socket, and the first one becomes the remote endpoint.
          IPAddress[] hostAddresses = Dns.GetHostAddresses(this.m_Params[0].Host).Where(a => a.AddressFamily == AddressFamily.InterNetwork).ToArray();
          if (hostAddresses.Length == 0)
            throw new ArgumentException("Unresolved host name.");
          this.m_Awaitable.m_EventArgs.RemoteEndPoint = (EndPoint) new IPEndPoint(hostAddresses[0], this.m_Params[0].Port);
        }
      }
      catch
      {
        // Closes a half-built socket, e.g. one already bound when the host does not resolve, so
        // the next call starts over.
        this.DisconnectAndCleanUp();
        throw;
      }
    }

    /// <summary>
    /// A null socket throws inside the try, and the swallowed exception leaves the same end state.
    /// </summary>
    public Task CloseAsync()
    {
      try
      {
        this.m_Socket.Close();
      }
      catch
      {
      }
      this.m_Socket = (Socket) null;
      return UdpCommunicationChannel.m_CachedCompletedTask;
    }

    public async Task<int> ReadAsync(byte[] buffer, int offset, int count)
    {
      try
      {
        this.Open();
        this.m_Awaitable.m_EventArgs.SetBuffer(buffer, offset, count);
        await this.m_Socket.ReceiveFromAsync(this.m_Awaitable, this.m_Params[0].ReadTimeout);
        int n = this.m_Awaitable.m_EventArgs.BytesTransferred;
        // An empty datagram counts as a failure and also drops the socket.
        if (n == 0)
          throw new SocketException(10053);
        return n;
      }
      catch
      {
        this.DisconnectAndCleanUp();
        throw;
      }
      finally
      {
        // Clearing the buffer detaches the caller's array from the shared event args on every exit
        // path.
        this.m_Awaitable.m_EventArgs.SetBuffer((byte[]) null, 0, 0);
      }
    }

    public async Task ReadBlockAsync(byte[] buffer, int offset, int count, TimeSpan timeout)
    {
      try
      {
        this.Open();
        int totalLen = 0;
        TimeSpan totalReadTime = TimeSpan.Zero;
        // Unlike the TCP channel, a zero-length receive and an exceeded total time throw the same
        // SocketException code. Example: count 64 and datagrams of 32 bytes, so two receives fill
        // the block, the second writing at offset + 32.
        do
        {
          this.m_Awaitable.m_EventArgs.SetBuffer(buffer, offset + totalLen, count - totalLen);
          DateTime readStart = DateTime.UtcNow;
          await this.m_Socket.ReceiveFromAsync(this.m_Awaitable, this.m_Params[0].ReadTimeout);
          TimeSpan timeSpan = totalReadTime;
          DateTime utcNow = DateTime.UtcNow;
          DateTime dateTime = readStart;
          TimeSpan readTime = utcNow - dateTime;
          totalReadTime = timeSpan + readTime;
          int len = this.m_Awaitable.m_EventArgs.BytesTransferred;
          if (len == 0 || timeout != TimeSpan.Zero && totalReadTime > timeout)
            throw new SocketException(10060);
          totalLen += len;
        }
        while (totalLen < count);
      }
      catch
      {
        this.DisconnectAndCleanUp();
        throw;
      }
      finally
      {
        this.m_Awaitable.m_EventArgs.SetBuffer((byte[]) null, 0, 0);
      }
    }

    public async Task WriteAsync(byte[] buffer, int offset, int count)
    {
      try
      {
        this.Open();
        this.m_Awaitable.m_EventArgs.SetBuffer(buffer, offset, count);
        int totalSent = 0;
        // Repeats the send until the reported bytes add up to count; a send that reports zero
        // throws.
        do
        {
          await this.m_Socket.SendToAsync(this.m_Awaitable);
          int len = this.m_Awaitable.m_EventArgs.BytesTransferred;
          if (len == 0)
            throw new SocketException(10053);
          totalSent += len;
        }
        while (totalSent < count);
      }
      catch
      {
        this.DisconnectAndCleanUp();
        throw;
      }
      finally
      {
        this.m_Awaitable.m_EventArgs.SetBuffer((byte[]) null, 0, 0);
      }
    }

    public Task ExecuteRequestAsync(
      string context,
      byte[] buffer,
      int offset,
      int count,
      Stream resultStream)
    {
      throw new NotSupportedException();
    }

    public Task<bool> WaitForDataAsync(TimeSpan timeout)
    {
      throw new NotSupportedException();
    }

    public async Task ClearInputAsync()
    {
      throw new NotSupportedException();
    }

    public void IoControl(int requestCode, int value)
    {
      throw new NotSupportedException();
    }

    /// <summary>
    /// Unlike the TCP channel there is no OnDisconnect call and no delay; the socket is closed and
    /// nulled so Open rebuilds it.
    /// </summary>
    private void DisconnectAndCleanUp()
    {
      try
      {
        if (this.m_Socket != null)
          this.m_Socket.Close();
      }
      catch
      {
      }
      this.m_Socket = (Socket) null;
    }

    public void ReadFrom(IReader reader)
    {
      // A missing list gives null parameters, which WriteTo then skips writing.
      System.Collections.Generic.IList<UdpConnectionParams> list = reader.ReadListOfObjects<UdpConnectionParams>("http://schemas.vendor.example/rt2com", "pars", "p");
      if (list != null)
      {
        this.m_Params = list.ToArray();
      }
      else
      {
          this.m_Params = (UdpConnectionParams[]) null;
      }
    }

    public void WriteTo(IWriter writer)
    {
      if (this.m_Params == null)
        return;
        writer.WriteListOfObjects<UdpConnectionParams>("http://schemas.vendor.example/rt2com", "pars", "p", (System.Collections.Generic.IEnumerable<UdpConnectionParams>) this.m_Params);
    }

    public string DefaultName => "udpComChan";

    public Guid TypeId => SerializationGuidAttribute.GetTypeGuid(this.GetType());

    public void RegisterDriverCallback(IAsyncChannelEvents eventCallbacks)
    {
      this.m_EventCallbacks = eventCallbacks;
    }

    /// <summary>
    /// Only sets the flag and leaves the socket open. The next operation then fails in
    /// CheckInvalidState, and its catch closes the socket. Close(false) clears the suspension,
    /// unlike the TCP channel.
    /// </summary>
    public void Close(bool suspend)
    {
      this.m_Suspended = suspend;
    }

    public void Destroy()
    {
      // Releases the shared awaitable; the channel can do no I/O afterwards unless Init creates a
      // new one.
      this.m_Awaitable.Dispose();
    }
  }
}
