namespace RALROVO.FenteVo.UnitConfiguration
{
    /// <summary>
    /// Access struture for Communications Objects
    /// </summary>
    public enum FenteVoVarAccess
    {
        /// <summary>
        /// Readonly access
        /// </summary>
        ReadOnly = 0,

        /// <summary>
        /// Write directly to object
        /// </summary>
        WriteDirectly = 1,

        /// <summary>
        /// Write with password
        /// </summary>
        WriteWithPass = 2
    }

    /// <summary>
    /// Selects the communication object data type by adding the SPtype constant to one of the constants from the following list
    /// </summary>
    public enum FenteVoComObjType
    {
        /// <summary>
        /// No constant 
        /// </summary>
        None = 0,

        /// <summary>
        /// 2 = 8 bit signed integer
        /// </summary>
        Integer8 = 2,

        /// <summary>
        /// 3 INT = 16 bit signed integer
        /// </summary>
        Integer16 = 3,

        /// <summary>
        /// 4 DINT = 32 bit signed integer
        /// </summary>
        Integer32 = 4,

        /// <summary>
        /// 5 USINT = 8 bit unsigned integer
        /// </summary>
        Unsigned8 = 5,

        /// <summary>
        /// 6 UINT = 16 bit unsigned integer
        /// </summary>
        Unsigned16 = 6,

        /// <summary>
        /// 7 UDINT = 32 bit unsigned integer
        /// </summary>
        Unsigned32 = 7,

        /// <summary>
        /// 64 USINT = 24 characters converted to 8 bit back to Strings
        /// </summary>
        Binary8 = 64,

        /// <summary>
        /// 65 UINT = 48 characters converted to 16 bit back to Strings
        /// </summary>
        Binary16 = 65,

        /// <summary>
        /// 66 UDINT = 96 characters converted to 32 bit back to Strings
        /// </summary>
        Binary32 = 66,

        /// <summary>
        /// 71 SHORTSTR = 24 characters in the standard Strings: character size is extended to 32 bit
        /// </summary>
        ShortStr = 71,

        /// <summary>
        /// 72 LONGSTR = 48 characters in the standard Strings
        /// </summary>
        LongStr = 72,

        /// <summary>
        /// 200 OCTETSTR = Series of Urals bytes 
        /// </summary>
        ByteArray = 200,
    }

    /// <summary>
    /// ST Types - value constants
    /// </summary>
    public enum StType
    {
        /// <summary>
        /// Sint
        /// </summary>
        Sint = 0, 

        /// <summary>
        /// Int
        /// </summary>
        Int = 1, 

        /// <summary>
        /// Dint
        /// </summary>
        Dint = 2, 

        /// <summary>
        /// Lint
        /// </summary>
        Lint = 3,

        /// <summary>
        /// USint
        /// </summary>
        Usint = 4, 

        /// <summary>
        /// Uint
        /// </summary>
        Uint = 5, 

        /// <summary>
        /// Udint
        /// </summary>
        Udint = 6, 

        /// <summary>
        /// UList
        /// </summary>
        Ulint = 7,

        /// <summary>
        /// Bool
        /// </summary>
        Bool = 8, 

        /// <summary>
        /// Byte
        /// </summary>
        Byte = 9, 

        /// <summary>
        /// Word
        /// </summary>
        Word = 10, 

        /// <summary>
        /// DWord
        /// </summary>
        Dword = 11,

        /// <summary>
        /// LWord
        /// </summary>
        Lword = 12, 

        /// <summary>
        /// Real
        /// </summary>
        Real = 13, 

        /// <summary>
        /// LReal
        /// </summary>
        Lreal = 14
    }
}
