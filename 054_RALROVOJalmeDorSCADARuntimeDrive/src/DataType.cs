/*
 * Lists the value kinds an address can name, stored by member name.
 */
namespace RALROVO.JalmeDor.SCADA.Runtime.Drivers.Elink
{
    using System;

    public enum DataType
    {
        Char,
        Byte,
        Int,
        UShort,
        ULong,
        String
    }
}
