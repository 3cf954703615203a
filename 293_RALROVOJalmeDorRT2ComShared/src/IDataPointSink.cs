namespace RALROVO.JalmeDor.RT2Com.Shared
{
  /// <summary>
  /// Interface for data points that can receive updates and write messages from the drivers.
  /// </summary>
  public interface IDataPointSink
  {
    /// <summary>
    /// Called when an update is made.
    /// </summary>
    /// <remarks>Dont block, because the entire Update call of the reader is blocked...</remarks>
    void Update(ReadElement readElement, bool commError);

    /// <summary>
    /// Called when data is written to the device.
    /// </summary>
    void WrittenToDevice();

    /// <summary>
    /// Returns TRUE, when the instance wants to receive the updates or write calls.
    /// </summary>
    bool CommunicationAllowed();
  }
}
