using System;

namespace RALROVO.Core.Platforms
{
    /// <summary>
    /// The Endianness of a system is how it will order bytes for values greater than 1 byte.
    /// [Wiki]<see href="http://en.wikipedia.org/wiki/Endianness"/>
    /// 
    /// BigEndian will first store the Most Significant Byte[MSB], then by decreasing order of significance,
    /// ending at the Least Significant Byte[LSB]
    /// 
    /// LittleEndian will first store the Least Significant Byte[LSB], then by increasing order of significance,
    /// ending at the Most Significant Byte[MSB].
    /// </summary>
    public enum Endianness
    {
        /// <summary>
        /// Sequence beginning with big or MSB end type.
        /// </summary>
        BigEndian,

        /// <summary>
        /// Sequence beginning with little or LSB end type.
        /// </summary>
        LittleEndian
    };
}
