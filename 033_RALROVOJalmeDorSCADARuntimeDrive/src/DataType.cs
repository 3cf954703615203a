/*
 * Value widths used to encode and decode telegram fields.
 */
namespace RALROVO.JalmeDor.SCADA.Runtime.Drivers.BKPrecision
{   
    public enum DataType
    {
        BOOL = 0,
        BYTE = 1,
        SHORT = 2,
        INT = 3
    };
}
