using System;
using System.Threading.Tasks;

namespace RALROVO.JalmeDor.RT2Com.Shared
{
    /// <summary>
    /// Callback functions that channel uses to communicate with its ASYNC driver.
    /// </summary>
    public interface IAsyncChannelEvents
    {
        /// <summary>
        /// Signals establishing of the connection.
        /// </summary>
        /// <returns>Task that completes when the connection has been handled.</returns>
        Task OnConnect();

        /// <summary>
        /// Signals termination of the connection.
        /// </summary>
        void OnDisconnect();
    }

    /// <summary>
    /// Summary description for ICommunicationChannel.
    /// </summary>
    public interface ICommunicationChannel
    {
        /// <summary>
        /// Opens the communication channel.
        /// </summary>
        void Init();

        /// <summary>
        /// Closes the communication channel.
        /// </summary>
        /// <param name="force">Generally, it indicates whether to close the channel even when the driver has communication with the device. Used on exit of the Runtime.</param>
        void Close(bool force);

        /// <summary>
        /// Performs the destruction of the communication channel.
        /// </summary>
        void Destroy();
    }

    /// <summary>
    /// This is a channel whose reads and writes are awaitable, each addressed by device id and
    /// bounded by a timeout. The driver must register its callbacks before the channel reports
    /// connect or disconnect.
    /// </summary>
    public interface IAsyncCommunicationChannel : ICommunicationChannel
    {
        /// <summary>
        /// Connects and registers a driver callback interface for communicating with it and configures opened communication channel.
        /// </summary>
        /// <param name="driverCallbackInterface">A delegate driver callback interface for communicating with its driver.</param>
        void RegisterDriverCallback(IAsyncChannelEvents driverCallbackInterface);

        /// <summary>
        /// Writes data to device asynchronously
        /// </summary>
        /// <param name="deviceId">Addressed device</param>
        /// <param name="data">Data to write</param>
        /// <param name="timeout">Timeout</param>
        /// <returns>Task indicating the result of the async operation</returns>
        Task WriteAsync(string deviceId, byte[] data, TimeSpan timeout);

        /// <summary>
        /// Reads data from a device asynchronously
        /// </summary>
        /// <param name="deviceId">Addressed device</param>
        /// <param name="cmd">Command that needs to be sent to device.</param>
        /// <param name="length">No. of bytes expected in answer.</param>
        /// <param name="timeout">Timeout</param>
        /// <returns>Task with read result</returns>
        Task<ReadResult> ReadAsync(string deviceId, byte[] cmd, int length, TimeSpan timeout);
    }
}
