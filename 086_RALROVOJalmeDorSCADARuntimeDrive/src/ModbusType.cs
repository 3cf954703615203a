/*
 * Internal to its assembly; selects the TCP or serial Modbus transport.
 */
namespace RALROVO.JalmeDor.SCADA.Runtime.Drivers.Modbus
{
    enum ModbusType
    {
        TCP,
        Serial
    }
}
