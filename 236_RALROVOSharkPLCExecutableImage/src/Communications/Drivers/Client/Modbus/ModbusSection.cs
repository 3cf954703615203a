namespace RALROVO.SharkPLC.ExecutableImage.Communications.Drivers.Client.Modbus
{
  /// <summary>
  /// Ties Modbus drivers to the client driver base with no extra data of their own.
  /// </summary>
  public abstract class ModbusSection : ClientDriverSection
  {
    protected ModbusSection(SharkExecutableImage image, FqNameAndOffset commErrorVariable, FqNameAndOffset prioRefreshVariable, ulong sectionCustomDataLikeVersion, uint sectionMarker):
        base(image, commErrorVariable, prioRefreshVariable, sectionCustomDataLikeVersion, sectionMarker)
    {
    }
  }
}
