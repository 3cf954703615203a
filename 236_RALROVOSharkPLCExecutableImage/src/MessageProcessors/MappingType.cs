using System;

namespace RALROVO.SharkPLC.ExecutableImage.MessageProcessors
{
    /// <summary>
    /// Every value must fit in a byte, 0x00 to 0xFF. The members are not in numeric order: Real is
    /// 0x0D and sits among the integer types.
    /// </summary>
    public enum MappingType : byte
    {
        Sint = 0x00, /*  8 bits signed integer */
        Int = 0x01, /*  16 bits signed integer */
        Dint = 0x02, /*  32 bits signed integer */
        Lint = 0x03, /*  64 bits signed integer */
        Usint = 0x04, /*  8 bits unsigned integer */
        Uint = 0x05, /*  16 bits unsigned integer */
        Udint = 0x06, /*  32 bits unsigned integer */
        Ulint = 0x07, /*  64 bits unsigned integer */
        Bool = 0x08, /*  boolean */
        Real = 0x0D, /*  float */

        Byte = 0x09, /*  8 bits unsigned integer */
        Word = 0x0A, /*  16 bits unsigned integer */
        Dword = 0x0B, /*  32 bits unsigned integer */
        Lword = 0x0C, /*  64 bits unsigned integer */
        Lreal = 0x0E, /*  64 bits float number */
        Time = 0x0F,
        Date = 0x10,
        Tod = 0x11,
        DT = 0x12,
        LTime = 0x13,
        LDate = 0x14,
        LTod = 0x15,
        LDT = 0x16,
        /// <summary>
        /// String codes start at 0x80. 0xFF is reserved to mean no type is available.
        /// </summary>
        String = 0x80,
        StringAscii = 0x81,
        Timeprog = 0x8A,
        NotAvailable = 0xFF,

        // The names the text-parser net driver (290) uses.
        Int8 = Sint,
        Int16 = Int,
        Int32 = Dint,
        Int64 = Lint,
        UInt8 = Usint,
        UInt16 = Uint,
        UInt32 = Udint,
        UInt64 = Ulint,
        Boolean = Bool,
        Float32 = Real,
        Float64 = Lreal
    }
}
