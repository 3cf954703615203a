using System.Threading.Tasks;

namespace RALROVO.JalmeDor.RT2Com.Shared
{
    /// <summary>
    /// Defines the interface that needs to be implemented when trying to communicate with
    /// devices over a stream. I.e. serial ports, sockets.
    /// This interface is located in RT2COMDriverFramework because it is supposed to be used by
    /// the driver which will use dynamically releods ApplicationProviders.
    /// </summary>
    public interface IAsyncChannelEvents
    {
        /// <summary>
        /// OnConnect returns a Task so connection setup can run asynchronously. OnDisconnect is
        /// synchronous.
        /// </summary>
        Task OnConnect();
        void OnDisconnect();
    }
}
