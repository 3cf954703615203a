/*
 * Byte-backed list of three measurement ranges: two resistance ranges and one voltage range.
 */
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.ApplicationModel.Definitions;

namespace RALROVO.SharkPLC.IDE.Definitions.Hw
{
    public enum UPLCInternalBusHwType: byte
    {
        Resistance1600,         
        Resistance5000,
        Voltage10
    }
}
