using System;

namespace RALROVO.JalmeDor.SCADA.Runtime.Drivers.BACNet.Client
{
    /// <summary>
    /// for poll packets
    /// </summary>
    public delegate bool BacnetPoll(TimeSpan timeOut);

    /// <summary>
    /// method for debugging in bacnet client
    /// bacnetClient.OnWriteToLog = delegate(BacnetClient client, string message) {};
    /// </summary>
    public delegate void BacnetWriteToLog(BacnetClient client, string message);

    /// <summary>
    /// enumerate callback
    /// </summary>
    public delegate void BacnetEnumerateCallback(BacnetClient bacnetClient,
        BacnetDevice device, int objectId, string deviceName, string path, object arg);


    /// <summary>
    /// change of value notification callback
    /// </summary>
    /// <returns> true - notification was handled , false - not</returns>
    public delegate bool BacnetCOVNotify(BacnetClient client,
        int processIdentifier, int deviceId, int objectId,
        bool acknowledgeRequired, int timeRemaining, ObjectProperties value);
}
