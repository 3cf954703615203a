/*
 * Detection settings and a module parser for UniPi devices on Modbus.
 */
using RALROVO.SharkPLC.IDE.Definitions.Tasks;

namespace RALROVO.SharkPLC.IDE.Defintions.Tasks.UniPi
{
  public class DetectUniPiModulesResult : DetectModbusModulesResult
  {

    public const string UniPiTechnologyManufacturer = "UniPiTechnology";

    /// <summary>
    /// The defaults scan addresses 1 through 15 and read a 7-unit info block starting at register
    /// 1000.
    /// </summary>
    public DetectUniPiModulesResult()
    {
      StartAddress = 1;
      EndAddress = 15;
      InfoBlockStartRegister = 1000;
      InfoBlockSize = 7;
    }

    /// <summary>
    /// Both fields are read big-endian. Bytes 6 and 7 give the type, and bytes 0 and 1 give the
    /// firmware version; bytes 0x01, 0x05 give version 0x0105.
    /// </summary>
    public override DetectedModbusModule DetectedModuleFactory( byte modbusAddress, byte[] infoBlockContent )
    {
      return new UniPiModule
             {
               Address = modbusAddress,
               Type = ( uint ) ( infoBlockContent[6] << 8 ) | infoBlockContent[7],
               FwVersion = ( ushort ) ( infoBlockContent[0] << 8 | infoBlockContent[1] )
             };
    }
  }
}
