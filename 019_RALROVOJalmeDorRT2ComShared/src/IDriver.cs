using RALROVO.Core.Persistence.Serialization;
using System.Collections.Generic;

namespace RALROVO.JalmeDor.RT2Com.Shared
{
    public interface IWatchdogItem
    {
        /// <summary>
        /// Checks the state of the watchdog item ON or OFF.
        /// It also reset the watchdog periode at the same time.
        /// </summary>
        /// <returns>true if ON, otherwise false</returns>
        bool CheckAndSetWatchdogState();
        string GetWatchdogLog();
    }

    /// <summary>
    /// Devices are typed as object, so AddDevice accepts anything and implementations decide what
    /// they can hold.
    /// </summary>
    public interface IDriverWithDevices
    {
        IEnumerable<object> Devices { get; }
        void AddDevice(object device);
    }

    /// <summary>
    /// The channel is settable, so a driver can receive its channel after construction.
    /// </summary>
    public interface IDriverWithChannel
    {
        IAsyncCommunicationChannel Channel { get; set; }
    }
}
