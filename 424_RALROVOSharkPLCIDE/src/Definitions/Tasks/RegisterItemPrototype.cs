/*
 * Holds one Modbus register item as settable data, like the coil item but with an optional simple
 * transform.
 */
namespace RALROVO.SharkPLC.IDE.Definitions.Tasks
{
    using RALROVO.SharkPLC.IDE.Definitions.ModbusServerModel;
    using RALROVO.SharkPLC.ExecutableImage.Communications.Drivers.Server.Modbus;
    using System.Collections.Generic;



    internal class RegisterItemPrototype : IModbusItemPrototype
    {
        public int Line { get; set; }

        public ushort Address { get; set; }

        /// <summary>
        /// Null means no simple transform is set for this register.
        /// </summary>
        public ModbusDataPointSimpleTransform? SimpleTransform { get; set; }

        public ModbusVariableType Function { get; set; }

        public string Note { get; set; }

        public VariablePrototype MappedVariable { get; set; }

        public List<string> Warnings { get; } = new List<string>();
    }
}
