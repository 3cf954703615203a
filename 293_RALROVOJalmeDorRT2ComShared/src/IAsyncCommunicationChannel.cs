using System;
using System.IO;
using System.Threading.Tasks;
using RALROVO.Core.Persistence.Serialization;

namespace RALROVO.JalmeDor.RT2Com.Shared
{
  /// <summary>
  /// Interface pro asynchronní komunikační kanály.
  /// </summary>
  public interface IAsyncCommunicationChannel : ICommunicationChannel
  {
    #region Common structure for async or sync communication object

    /// <summary>
    /// Register a interface for communucation events.
    /// </summary>
    /// <param name="eventCallbacks"></param>
    void RegisterDriverCallback(IAsyncChannelEvents eventCallbacks);

    /// <summary>
    /// Do some custom IO control command.
    /// </summary>
    /// <param name="requestCode"></param>
    /// <param name="value"></param>
    void IoControl(int requestCode, int value);

        /// <summary>
        /// Takes data from the underlying communication stream and copies them to a user-defined buffer.
        /// </summary>
        /// <param name="buffer">An array of bytes where data are copied to.</param>
        /// <param name="offset">Offset in the user-supplied buffer where data should be placed.</param>
        /// <param name="count">Maximum number of bytes to consider.</param>
        /// <returns>The number of actually read data bytes.</returns>
    Task<int> ReadAsync(byte[] buffer, int offset, int count);

    /// <summary>
    /// Reads exactly count bytes from the channel and stores them in the buffer. In the case the method
    /// is unable to read the exact number of bytes in the timeout, it will throw an exception.
    /// </summary>
    /// <param name="buffer">An array of bytes where data are copied to.</param>
    /// <param name="offset">Offset in the user-supplied buffer where data should be placed.</param>
    /// <param name="count">Exact number of bytes to read.</param>
    /// <param name="timeout">The maximum time to try reading.</param>
    Task ReadBlockAsync(byte[] buffer, int offset, int count, TimeSpan timeout);

    /// <summary>
    /// Takes data from a user-defined buffer and writes them to the underlying communication stream.
    /// </summary>
    /// <param name="buffer">An array of bytes where data are copied from.</param>
    /// <param name="offset">Offset in the user-supplied buffer from where data should be takene.</param>
    /// <param name="count">Number of bytes to consider when writing.</param>
    Task WriteAsync(byte[] buffer, int offset, int count);

    /// <summary>
    /// Discards all bytes from the receive buffer.
    /// </summary>
    Task ClearInputAsync();

    /// <summary>
    /// Waits until data  are ready in the channel.
    /// </summary>
    Task<bool> WaitForDataAsync(TimeSpan timeout);
    #endregion

    /// <summary>
    /// Executes a request on the channel and writes the response to the result stream.
    /// </summary>
    Task ExecuteRequestAsync(
        string context,
        byte[] buffer,
        int offset,
        int count,
        Stream resultStream);

    /// <summary>
    /// Closes the channel.
    /// </summary>
    /// <param name="suspend">True, when the channel is to be suspended for time of the communication inactivity.</param>
    void Close(bool suspend);
  }
}
