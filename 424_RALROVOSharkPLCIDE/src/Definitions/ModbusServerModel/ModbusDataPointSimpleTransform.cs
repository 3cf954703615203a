/*
 * Six scale choices, implicitly numbered 0 to 5, so reordering them changes their values.
 */
namespace RALROVO.SharkPLC.IDE.Definitions.ModbusServerModel
{
    public enum ModbusDataPointSimpleTransform
    {
        Multiple100,
        Multiple10,
		Identity,
        None,
        Divide10,
        Divide100,
    }
}
