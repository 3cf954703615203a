/*
 * Kinds of Modbus variable an imported row can have. Unknown is 0.
 */
namespace RALROVO.SharkPLC.IDE.Definitions.Modbus.TableImportExport
{
    internal enum ImportedModbusVariableType
    {
        Unknown = 0,
        Coil,
        DiscreteInput,
        InputRegister,
        HoldingRegister,
    }
}
