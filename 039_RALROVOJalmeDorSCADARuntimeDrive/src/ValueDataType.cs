/*
 * Value types an address can carry, saved and parsed by name.
 */
namespace RALROVO.JalmeDor.SCADA.Runtime.Drivers.Talnero
{
    public enum ValueDataType
    {
        SINT8,
        UINT8,
        SINT16,
        SINT32,
        UINT32,
        DOUBLE,
        STRING,
        UINT16
    }
}
