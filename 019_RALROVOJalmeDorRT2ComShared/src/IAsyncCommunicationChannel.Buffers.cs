using RALROVO.Core.Persistence.Serialization;
using System;
using System.IO;
using System.Threading.Tasks;

namespace RALROVO.JalmeDor.RT2Com.Shared
{
    /// <summary>
    /// A channel the driver uses asynchronously. Connect and disconnect notifications reach the
    /// driver through the callbacks registered with RegisterDriverCallback.
    /// </summary>
    public interface IAsyncCommunicationChannel : ICommunicationChannel
    {
        void RegisterDriverCallback(IAsyncChannelEvents eventCallbacks);
        /// <summary>
        /// Communicates with the device driver.
        /// It is used by the driver when legacy data must be managed on specific provider.
        /// </summary>
        void IoControl(int requestCode, int value);
        Task<int> ReadAsync(byte[] buffer, int offset, int count);
        Task ReadBlockAsync(byte[] buffer, int offset, int count, TimeSpan timeout);

        Task WriteAsync(byte[] buffer, int offset, int count);
        Task ClearInputAsync();
        Task<bool> WaitForDataAsync(TimeSpan timeout);
        Task ExecuteRequestAsync(string context, byte[] buffer, int offset, int count, Stream resultStream);
        void Close(bool suspend);
    }
}
