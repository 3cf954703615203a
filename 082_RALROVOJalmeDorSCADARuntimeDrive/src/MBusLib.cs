/*
 * Enumerations the M-Bus driver uses to classify telegram metadata, data field codings,
 * variable-length encodings, value information field kinds and function fields.
 */
namespace RALROVO.JalmeDor.SCADA.Runtime.Drivers.MBus
{
    #region enums
    public enum MetaDataInfo
    {
        EndOfUserData = 0x0F,
        NextTelegramFollow = 0x1F,
        /// <summary>
        /// Overflow and Unknown are negative, so they cannot collide with the non-negative codes
        /// above or with Success.
        /// </summary>
        Overflow = -1,
        Unknown = -2,
        Success = 0,
        /// <summary>
        /// Ok has the same value, 0, as Success, so the two names compare equal.
        /// </summary>
        Ok = Success
    }

    public enum DataField
    {
        NoData = 0x00,
        Int8 = 0x01,
        Int16 = 0x02,
        Int24 = 0x03,
        Int32 = 0x04,
        Real32 = 0x05,
        Int48 = 0x06,
        Int64 = 0x07,
        SelectionForReadout = 0x08,
        BCD2 = 0x09,
        BCD4 = 0x0A,
        BCD6 = 0x0B,
        BCD8 = 0x0C,
        VariableLength = 0x0D,
        BCD12 = 0x0E,
        SpecialFunction = 0x0F,
    }
    public enum VariableLengthEncoding
    {
        ASCII = 0, // 00
        PBCD = 1, // 01
        NBCD = 2, // 10
        Binary = 3, // 11
        /// <summary>
        /// NotSupported and NotUsed, at 4 and 5, lie outside the two-bit range of the codes above.
        /// </summary>
        NotSupported = 4, // No other types are currently suported
        NotUsed = 5
    }
    public enum VIF_Type
    {
        Primary = 0,
        SecondaryFB = 1,
        SecondaryFD = 2,
        Any = 3,
        PlainText = 4,
        ManufacturerSpecific = 5,
        Unknown = 6
    }
    public enum FunctionField
    {
        InstantaneousValue = 0x00,
        MinimumValue = 0x01,
        MaximumValue = 0x02,
        ValueDuringErrorState = 0x03
    }
    #endregion
}
