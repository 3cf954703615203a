/*
 * Describes Modbus modules found by a scan and builds one from each module's raw info block. The
 * result class sets the scan window: the info block starts at register 0 and has size 6, and
 * addresses 1 to 5 are probed. For each responding address the factory decodes the first four
 * bytes as two big-endian 16-bit fields, type and firmware version.
 */
using System.Globalization;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Drivers.SscpParser;
using RALROVO.SharkPLC.IDE.Definitions.Tasks.Caldelio;

namespace RALROVO.SharkPLC.IDE.Definitions.Tasks.Caldelio;

public class CaldelioModule : DetectedModbusModule
{
    public uint Type { get; set; }

    public ushort FwVersion { get; set; }

    public bool DownloadConfiguration { get; set; }

    /// <summary>
    /// Firmware version is stored in hundredths and formatted with a dot separator and no trailing
    /// zeros. For example, 123 gives "1.23", 120 gives "1.2" and 200 gives "2".
    /// </summary>
    public string FwVersionString => (FwVersion / 100.0).ToString("0.##", CultureInfo.InvariantCulture);
}

public class DetectCaldelioModulesResult : DetectModbusModulesResult
{
    public DetectCaldelioModulesResult()
    {
        InfoBlockStartRegister = 0;
        InfoBlockSize = 6;
        StartAddress = 1;
        EndAddress = 5;
    }

    public override DetectedModbusModule DetectedModuleFactory(byte modbusAddress, byte[] infoBlockContent)
    {
        // Bytes 0x01, 0x02 give Type 0x0102 (258). DownloadConfiguration is left at false.
        return new CaldelioModule() {
            Address = modbusAddress,
            Type = ((uint)infoBlockContent[0] << 8) | infoBlockContent[1],
            FwVersion = (ushort)((infoBlockContent[2] << 8) | infoBlockContent[3])
        };
    }
}
