/*
 * Value tag codes, most written as multiples of 0x10. Functions.ConvertBacnetTypeToNative maps
 * each to a .NET type; OctetString, BitString and the two tag markers fall through to string.
 */
using System;

namespace RALROVO.JalmeDor.SCADA.Runtime.Drivers.BACNet.Client
{
    /// <summary>
    /// Bacnet Value Type
    /// </summary>
    public enum BacnetValueType
    {
        Null = 0x00,
        BooleanApl = 0x10,
        BooleanContext = 0x29,
        UINT = 0x20,
        SINT = 0x30,
        Real = 0x40,
        Double = 0x55,
        OctetString = 0x60,
        CharString = 0x70,
        BitString = 0x80,
        Enumerated = 0x90,
        Date = 0xA0,
        Time = 0xB0,
        ObjId = 0xC0,
        OpeningTag = 0xE,
        ClosingTag = 0xF,
        // The names the BACnet driver (031) uses.
        BACNET_APPLICATION_TAG_NULL = Null, BACNET_APPLICATION_TAG_REAL = Real, BACNET_APPLICATION_TAG_DATE = Date, BACNET_APPLICATION_TAG_TIME = Time

    }
}
