/*
 * A detected UniPi module carrying its type code and its firmware version.
 */
using RALROVO.Core.Persistence.Xml;
using RALROVO.SharkPLC.IDE.Definitions.Tasks;

namespace RALROVO.SharkPLC.IDE.Defintions.Tasks.UniPi
{
  public class UniPiModule : DetectedModbusModule
  {
    public uint Type { get; set; }
    public ushort FwVersion { get; set; }

    /// <summary>
    /// Prints the high byte and the low byte in decimal, so 0x0105 becomes "1.5".
    /// </summary>
    public string FwVersionString => $"{FwVersion >> 8}.{FwVersion & 0xff}";
  }
}
