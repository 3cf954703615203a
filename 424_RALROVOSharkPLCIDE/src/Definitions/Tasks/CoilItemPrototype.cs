/*
 * Holds one Modbus coil item as plain settable data: line, address, function type, note, mapped
 * variable and warnings.
 */
namespace RALROVO.SharkPLC.IDE.Definitions.Tasks
{
    using RALROVO.SharkPLC.IDE.Definitions.ModbusServerModel;
    using RALROVO.SharkPLC.ExecutableImage.Communications.Drivers.Server.Modbus;
    using System.Collections.Generic;



    internal class CoilItemPrototype : IModbusItemPrototype
    {
        public int Line { get; set; }

        public ushort Address { get; set; }

        public ModbusVariableType Function { get; set; }

        public string Note { get; set; }

        public VariablePrototype MappedVariable { get; set; }

        /// <summary>
        /// The warnings list is get-only and starts empty, so callers add to it and cannot replace
        /// it.
        /// </summary>
        public List<string> Warnings { get; } = new List<string>();
    }
}
