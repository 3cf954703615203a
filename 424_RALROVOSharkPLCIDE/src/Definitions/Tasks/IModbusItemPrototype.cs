/*
 * Describes a Modbus item by its line, 16-bit address, variable type, mapped variable and note.
 * Warnings has no setter, so callers add to the list rather than replace it.
 */
using RALROVO.SharkPLC.ExecutableImage.Communications.Drivers.Server.Modbus;


namespace RALROVO.SharkPLC.IDE.Definitions.Tasks
{
    internal interface IModbusItemPrototype
    {
        int Line { get; set; }

        ushort Address { get; set; }

        ModbusVariableType Function { get; set; }

        VariablePrototype MappedVariable { get; set; }

        string Note { get; set; }

        System.Collections.Generic.List<string> Warnings { get; }
    }
}
