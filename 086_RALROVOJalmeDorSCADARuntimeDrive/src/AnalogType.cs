namespace RALROVO.JalmeDor.SCADA.Runtime.Drivers.Modbus
{
    /// <summary>
    /// Explicit values: renumbering changes which encoding any stored number maps to.
    /// </summary>
    public enum AnalogType
    {
        Word16 = 0,
        Word32 = 1,
        Word32_NoRotate = 2,
        Float32 = 3,
        Int48 = 4,
        Float32_Rotate = 5,
        Toshiba_Float16 = 6,
        // The Caldelio device tools' (190) names: a plain 16-bit register, a 32-bit value read as it comes.
        Unknown = Word16, Input = Word16, UNSIGNED_32_Direct = Word32_NoRotate
    }
}
