/*
 * Runs the NetDriver communication server. It owns the TCP listener, the channel registry, the
 * image cache, the port monitor and the server state machine, and drivers and frame handlers reach
 * them through this object. Start restores a cached image from disk and opens the listener. Stop
 * closes the listener first and then stops the engine and unloads the image. Client functions move
 * the state machine along the upload path: ValidStateForFunction decides which request is allowed
 * in which state, and the Sending/Uploading callbacks record progress. LoadImageFromBufferAndStart
 * builds the CommunicationEngine. ReadGroup and WriteGroup forward to that engine only while it is
 * monitoring.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

using RALROVO.SharkPLC.ExecutableImage;
using RALROVO.SharkPLC.NetDriver.Shared;

using ExecutableImageNamespace = RALROVO.SharkPLC.ExecutableImage;

using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using Task = System.Threading.Tasks.Task;

namespace RALROVO.SharkPLC.NetDriver.Engine
{
  /// <summary>
  /// This is the main class which manages the start-up and shut-down of the communication server. In
  /// addition, it manages the interaction between communcation channels and NetDriver Devices.
  /// </summary>
  public class ServerImplementation : INetDriverServer, IPortMonitorDriverAccess, INetServerSink
  {
    /// <summary>
    /// Filled from the "ServerConfiguration" section. Keys that are not present keep the defaults
    /// of a new ServerConfiguration.
    /// </summary>
    ServerConfiguration m_Configuration;

    TcpAsyncListener m_Listener;

    CommunicationChannels m_Channels;
    AvailableSectionCreators m_SectionCreators;
    ChannelFactories m_ChannelFactory;
    DriverFactories m_DriverFactory;
    IHttpClientFactory m_HttpClientFactory;
    ISerialPortMap m_SerialPortMap;

    ImageCache m_ImageCache;

    ILoggerFactory m_LoggerFactory;
    ILogger m_Logger;

    CommunicationEngine m_CommunicationEngine;
    private readonly PortMonitor m_PortMonitor;
    /// <summary>
    /// Volatile because IsRunning is read by other threads while Start and Stop change it.
    /// </summary>
    private volatile bool m_Running;

    /// <summary>
    /// The single source of server state. Every request path below reads or changes it.
    /// </summary>
    private readonly ServerStateMachine m_StateMachine;

    public bool IsRunning => m_Running;

    internal ServerStateMachine StateMachine => m_StateMachine;

    public ISerialPortMap SerialPortMap => m_SerialPortMap;

    public ILoggerFactory LoggerFactory => m_LoggerFactory;
    public IHttpClientFactory HttpClientFactory => m_HttpClientFactory;

    public IPortMonitorDriverAccess PortMonitorDriverAccess => this;
    public DateTime UtcNow => DateTime.UtcNow;

    [SuppressMessage("Reliability", "CA2000:Dispose objects before losing scope", Justification = "m_Listener is disposed at stop")]
    public ServerImplementation(IConfiguration configuration,
      ILoggerFactory loggerFactory,
      IHttpClientFactory httpClientFactory,
      ISerialPortMap serialPortMap,
      System.Collections.Generic.IEnumerable<ExecutableImageNamespace.ISectionCreator> sectionCreators,
      System.Collections.Generic.IEnumerable<INetChannelFactory> channelFactories,
      System.Collections.Generic.IEnumerable<INetDriverFactory> driverFactories)
    {
      // Registers the section creators through a static member of SharkExecutableImage, so the
      // registration applies to the whole process and not only to this instance.
      ExecutableImageNamespace.SharkExecutableImage.SectionFactory.RegisterCreators(sectionCreators);

      m_Configuration = new ServerConfiguration();
      configuration.GetSection("ServerConfiguration")?.Bind(m_Configuration);

      m_LoggerFactory = loggerFactory;
      m_Logger = loggerFactory?.CreateLogger<ServerImplementation>();

      m_Running = false;
      // A null PortMonitor section makes the queue use its default maximum of 1000.
      m_PortMonitor = new PortMonitor(m_Logger, m_Configuration?.PortMonitor);
      m_SerialPortMap = serialPortMap;
      m_StateMachine = new ServerStateMachine(m_Logger);

      m_SectionCreators = new AvailableSectionCreators(sectionCreators);
      m_ChannelFactory = new ChannelFactories(channelFactories);
      m_DriverFactory = new DriverFactories(driverFactories);
      m_HttpClientFactory = httpClientFactory;

      m_Channels = new CommunicationChannels(this, m_LoggerFactory);
      // The listener is given this object as its sink, so accepted sockets come back through
      // RegisterConnection.
      m_Listener = new TcpAsyncListener(this, m_Logger, m_Configuration.Port, m_Configuration.NoIPv6, m_Configuration.Timeout);

      m_ImageCache = new ImageCache(m_Logger, m_SectionCreators, m_Configuration.WorkingDirectory);
    }

    /// <summary>
    /// Hands each accepted socket to the channel registry.
    /// </summary>
    public void RegisterConnection(System.Net.Sockets.Socket socket)
    {
      m_Channels.RegisterConnection(socket);
    }

    public Task Start()
    {
      try
      {
        // The result is ignored and load errors are caught inside, so the server starts whether or
        // not a cached image was found.
        m_ImageCache.TryToLoadFromDisk();

        m_Running = true;
        m_Listener.Start();
        return Task.CompletedTask;
      }
      catch
      {
        // Resets the flag only when starting the listener throws, and then rethrows.
        m_Running = false;
        throw;
      }
    }

    public async Task Stop()
    {
      try
      {
        // Cleared first: the listener's accept loop runs while the server runs.
        m_Running = false;
        await Task.WhenAll(m_Listener.Stop());
        // Also clears the image cache, so a restart loads the image again from disk.
        await StopAndUnloadImage();
      }
      finally
      {
        m_Running = false;
      }
    }

    public void GetStatus(out Guid imageGuid, out uint imageUniqueId, out ServerState serverStatus)
    {
      // With no image loaded, the server reports Ready, an empty GUID and id 0, whatever the state
      // machine holds. For example, it still reports Ready after a StopError.
      if (m_ImageCache.Image != null)
      {
        serverStatus = m_StateMachine.GetState();
        imageGuid = m_ImageCache.Image.ImageGuid;
        imageUniqueId = m_ImageCache.Image.ImageUniqueId;
      }
      else
      {
        imageGuid = Guid.Empty;
        imageUniqueId = 0;
        serverStatus = ServerState.Ready;
      }
    }

    public void UploadingImage(int currentOffset, int imageSize)
    {
      m_StateMachine.SetState(ServerState.Uploading);

      // A zero size skips the log line so that no division by zero happens. Example: offset 512 of
      // 2048 logs 25%.
      if (imageSize != 0)
        m_Logger?.LogTrace($"Loaded: {100 * currentOffset / imageSize}% ({currentOffset}/{imageSize})");
    }

    public bool ValidStateForFunction(Function function, out ServerState state)
    {
      // Echo is allowed in every state. Any function not listed returns false.
      state = m_StateMachine.GetState();

      switch (function)
      {
        case Function.Echo:
          return true;

        case Function.SendOemKeyValuePairs:
          // A new OEM parameter upload may only begin from an idle or error state.
          return state == ServerState.Ready || state == ServerState.StopError || state == ServerState.UploadError;

        case Function.SendingOemKeyValuePairs:
          return state == ServerState.Uploading;

        case Function.SendSerialPortMap:
          return state == ServerState.Uploading || state == ServerState.SendingOemParameters ||
            state == ServerState.Ready || state == ServerState.StopError;

        case Function.SendingSerialPortMap:
          return state == ServerState.Uploading || state == ServerState.SendingOemParameters || state == ServerState.SendingSerialPortMap ||
            state == ServerState.Ready || state == ServerState.StopError;

        case Function.SendImage:
          return state == ServerState.Uploading || state == ServerState.SendingOemParameters || state == ServerState.SendingSerialPortMap ||
            state == ServerState.Ready || state == ServerState.StopError;

        case Function.SendOemCommissioningMode:
          // Commissioning mode can only change while an engine is running.
          return state == ServerState.Monitoring || state == ServerState.CommissioningMode;

        default:
          return false;
      }
    }

    public void SendingOemKeyValue()
    {
      m_StateMachine.SetState(ServerState.SendingOemParameters);
    }

    public void SendingSerialPortMapItem()
    {
      m_StateMachine.SetState(ServerState.SendingSerialPortMap);
    }

    /// <summary>
    /// A null image means the cached raw image is parsed again with the new OEM parameters. A
    /// failed load sets UploadError and clears the cache, so execution still reaches the port map
    /// but then returns the error frame.
    /// </summary>
    public ValueTask<CommunicationFrame> LoadImageFromBufferAndStart(byte[] image, System.Collections.Generic.Dictionary<string, object> oemParameters, System.Collections.Generic.List<SerialPortMapNode> portMap, bool commissioningMode, Memory<byte> buffer)
    {
      try
      {
        try
        {
          if (image != null)
            m_ImageCache.SetImage(image, oemParameters, saveToDisk: true);
          else
            m_ImageCache.ReloadWithParams(oemParameters);
        }
        catch (Exception ex)
        {
          m_StateMachine.SetState(ServerState.UploadError);
          m_Logger?.LogCritical($"Problem in image loading: {ex}");
        }

        if (m_SerialPortMap != null)
        {
          // The client's port map replaces the previous one before the engine is built, so the new
          // engine resolves serial names with the current nodes.
          m_SerialPortMap.ResetClientNodes();
          foreach (var item in portMap)
            m_SerialPortMap.AddClientNode(item);
        }

        if (m_ImageCache.Image != null)
        {
          m_CommunicationEngine = new CommunicationEngine(m_ImageCache.Image, commissioningMode, this, m_ChannelFactory, m_DriverFactory);

          if (m_CommunicationEngine != null)
          {
            // The mode decides the resulting state. ReadGroup and WriteGroup serve requests only
            // in Monitoring, so a commissioning engine gets RequestedAsyncOperationNotComplete
            // from them.
            if (commissioningMode)
              m_StateMachine.SetState(ServerState.CommissioningMode);
            else
              m_StateMachine.SetState(ServerState.Monitoring);

            return new ValueTask<CommunicationFrame>(CommunicationFrame.CreateOk(Function.SendImage, buffer));
          }
        }
      }
      catch (Exception ex)
      {
        // Any other exception, including a null portMap, also ends as UploadError with an error
        // frame.
        m_StateMachine.SetState(ServerState.UploadError);
        m_Logger?.LogCritical($"Problem in LoadImage: {ex}");
      }

      return new ValueTask<CommunicationFrame>(CommunicationFrame.CreateError(Function.SendImage, ErrorCode.UndefinedError, buffer));
    }

    /// <summary>
    /// Moves through Stopping to Ready, or to StopError if the engine throws while stopping. In
    /// both cases the finally block drops the engine and clears the image, so a failed stop still
    /// leaves nothing loaded.
    /// </summary>
    public async ValueTask<bool> StopAndUnloadImage()
    {
      try
      {
        m_StateMachine.SetState(ServerState.Stopping);
        // With no image loaded there is no engine to stop.
        if (m_CommunicationEngine != null)
          await m_CommunicationEngine.Stop();
        m_StateMachine.SetState(ServerState.Ready);
        return true;
      }
      catch (Exception ex)
      {
        m_StateMachine.SetState(ServerState.StopError);
        m_Logger?.LogCritical($"Error on stopping: {ex}");
        return false;
      }
      finally
      {
        m_CommunicationEngine = null;
        m_ImageCache.Clear();
      }
    }

    public ValueTask<CommunicationFrame> ReadGroup(uint channelId, uint deviceId, uint groupId, byte protocolVersion, Memory<byte> buffer)
    {
      try
      {
        // Checked on every call, because the state can change between requests.
        if (m_StateMachine.CheckState(ServerState.Monitoring))
        {
          return m_CommunicationEngine.ReadGroup(channelId, deviceId, groupId, protocolVersion, buffer);
        }
        else
        {
          return new ValueTask<CommunicationFrame>(CommunicationFrame.CreateError(Function.ReadGroup, ErrorCode.RequestedAsyncOperationNotComplete, buffer));
        }
      }
      catch (Exception ex)
      {
        m_Logger?.LogError(String.Format("Error in read group: {0}", ex));
        return new ValueTask<CommunicationFrame>(CommunicationFrame.CreateError(Function.ReadGroup, ErrorCode.DeviceFailure, buffer));
      }
    }

    public ValueTask<CommunicationFrame> WriteGroup(uint channelId, uint deviceId, uint groupId, byte protocolVersion, Memory<byte> buffer, int valueOffset)
    {
      try
      {
        if (m_StateMachine.CheckState(ServerState.Monitoring))
        {
          // valueOffset is passed through unchanged. It marks where the values to write begin in
          // buffer.
          return m_CommunicationEngine.WriteGroup(channelId, deviceId, groupId, protocolVersion, buffer, valueOffset);
        }
        else
        {
          return new ValueTask<CommunicationFrame>(CommunicationFrame.CreateError(Function.WriteGroup, ErrorCode.RequestedAsyncOperationNotComplete, buffer));
        }
      }
      catch (Exception ex)
      {
        m_Logger?.LogError(String.Format("Error in write group: {0}", ex));
        return new ValueTask<CommunicationFrame>(CommunicationFrame.CreateError(Function.WriteGroup, ErrorCode.DeviceFailure, buffer));
      }
    }

    /// <summary>
    /// Add more data to port-monitor Queue
    /// </summary>
    /// <param name="portMonitorItem">Definition of the port-monitor record</param>
    /// <param name="data">Data buffer read or written from the port</param>
    public void AddDataToPortMonitor(PortMonitorDefinitionItem portMonitorItem, in ReadOnlySpan<byte> data)
    {
      // Drivers call this from their I/O paths. The span is copied, so the caller may reuse its
      // buffer right away.
      m_PortMonitor.AddData(portMonitorItem, data);
    }

    public int FillDataFomPortMonitor(Span<byte> buffer)
    {
      // Takes queued records from the head into buffer and returns the number of bytes written. It
      // returns 0 when the queue is empty.
      return m_PortMonitor.FillDataFomPortMonitor(buffer);
    }

    /// <summary>
    /// Drivers reach the port monitor through PortMonitorDriverAccess, and that path lands on the
    /// same queue as the public method.
    /// </summary>
    void IPortMonitorDriverAccess.AddDataToPortMonitor(PortMonitorDefinitionItem portMonitorItem, in ReadOnlySpan<byte> data)
    {
      AddDataToPortMonitor(portMonitorItem, data);
    }
  }
}
