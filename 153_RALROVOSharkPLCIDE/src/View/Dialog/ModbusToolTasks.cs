/*
 * Defines enums for the Modbus tools: CSV delimiter choices, Modbus element kinds and the columns
 * of a device import.
 */
namespace RALROVO.SharkPLC.IDE.View.Dialog
{
    public enum CsvDelimiter
    {
        Comma,     // ","
        Semicolon, // ";"
        Tabulator  // "\t"
    }
}

namespace RALROVO.SharkPLC.IDE.Definitions.Tasks.Modbus
{
    enum ModbusElement
    {
        InputRegister,      // '3'
        HoldingRegister,    // '4'
        Coil,               // '0'
        DiscreteInput       // '1'
    }

    /// <summary>
    /// Declaration order sets the integer values, from StationNumber at 0 to Y2 at 13.
    /// </summary>
    enum ImportDeviceColumn
    {
        StationNumber,
        Name,
        Element,
        Count,
        Function,
        StType,
        ByteOrder,
        Writable,
        K,
        Q,
        X1,
        Y1,
        X2,
        Y2
    }
}
