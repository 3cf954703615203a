/*
 * Object types with their numeric codes. Standard types stay below 24, with 18 and 20 to 22
 * absent, and vendor-specific types fill 200 to 215. Functions.TryGetPropertyType treats the first
 * three members specially, mapping their PresentValue to Double. The trailing aliases share values
 * with AnalogIn and Device, so ToString may return either name for those values.
 */
namespace RALROVO.JalmeDor.SCADA.Runtime.Drivers.BACNet.Client
{
    /// <summary>
    /// BacnetObject define type of objects.
    /// </summary>
    public enum BacnetObject
    {
        AnalogIn = 0,// size 4
        AnalogOut = 1,// 4
        AnalogVal = 2,// 4
        BinaryIn = 3,
        BinaryOut = 4,
        BinaryVal = 5,
        Calendar = 6,
        Command = 7,
        Device = 8,
        EventEnrollment = 9,
        File = 10,
        Group = 11,
        Loop = 12,
        MultistateInput = 13,
        MultistateOutput = 14,
        NotificationClass = 15,
        Program = 16,
        Schedule = 17,
        MultistateValue = 19,
        Acumulator = 23,

        /// <summary>
        /// Bacnet Siemens
        /// </summary>
        SiemensHiearchy = 200,
        /// <summary>
        /// From here to 215 each member rises by one, so the vendor-specific block spans 16
        /// consecutive codes starting at 200.
        /// </summary>
        SiemensBlock = 201,
        SiemensInteger = 202,
        SiemensDuration = 203,
        SiemensDateTime = 204,
        SiemensTextGroup = 205,
        SiemensStringValue = 206,
        SiemensUserProfile = 207,
        SiemensDisciplineIO = 208,
        SiemensMappingTable = 209,
        SiemensModemSetting = 210,
        SiemensGroup = 211,
        SiemensFavourite = 212,
        SiemensPulseConverter = 213,
        SiemensAlarmCollection = 214,
        SiemensUnsigned = 215,
        // The names the BACnet driver (031) uses.
        BACNET_OBJECT_TYPE_ANALOG_INPUT = AnalogIn, BACNET_OBJECT_TYPE_DEVICE = Device
    }
}
