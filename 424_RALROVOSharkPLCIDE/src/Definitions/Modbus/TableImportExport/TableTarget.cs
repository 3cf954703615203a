/*
 * Two table targets: coils (0) and registers (1).
 */
namespace RALROVO.SharkPLC.IDE.Definitions.Modbus.TableImportExport
{
    public enum TableTarget
    {
        Coils = 0,
        Registers,
    }
}
