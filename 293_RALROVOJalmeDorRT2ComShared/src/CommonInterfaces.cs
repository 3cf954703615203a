using System;
using System.Collections.Generic;
using RALROVO.Core.License;
using RALROVO.Core.Persistence.Serialization;

namespace RALROVO.JalmeDor.RT2Com.Shared
{
  // Interface pro zarizeni.
  public interface IDevice
  {
    /// <summary>
    /// Read and write elements are exposed separately; a data point may appear in both.
    /// </summary>
    IEnumerable<ReadElement> ReadElements { get; }
    IEnumerable<WriteElement> WriteElements { get; }
  }

  /// <summary>
  /// Interface pro driver se zarizenimi, kterou muze pruzkum komunikacek zjistit a vyplnit.
  /// </summary>
  public interface IDriverWithDevices
  {
    IEnumerable<Object> Devices { get; }

    /// <summary>
    /// Takes object, so implementations must check and cast the device type themselves.
    /// </summary>
    void AddDevice(Object device);
  }


  /// <summary>
  /// Interface pro driver s komunikacnim kanalem, kterou muze pruzkum zarizeni zjistit a nastavit.
  /// </summary>
  public interface IDriverWithChannel
  {
    /// <summary>
    /// Settable so a discovery routine can assign the channel after the driver is built.
    /// </summary>
    IAsyncCommunicationChannel Channel { get; set; }
  }

  /// <summary>
  /// Polled by SimpleWatchdog once per the item's interval (2 s granularity); returning false causes
  /// GetWatchdogLog to be traced as an error.
  /// </summary>
  public interface IWatchdogItem
  {
    /// <summary>
    /// Verify the value loaded by the Watchdog
    /// </summary>
    /// <returns>False, when the internal state log is to be written out.</returns>
    bool CheckAndSetWatchdogState();

    /// <summary>
    /// Gets a text log of the internal state
    /// </summary>
    /// <returns></returns>
    string GetWatchdogLog();
  }
}
