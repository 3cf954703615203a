/*
 * Maps each StType and FenteVoComObjType to its byte width and signedness, the facts
 * ConfigurationTable.GetFenteVoValueFromStTypeValue needs to convert a value. That method checks
 * the source array length against GetStTypeLength and sizes its output buffer with
 * GetFenteVoTypeLength. It sign-extends into the wider target only when IsSignedStType and
 * IsFenteVoTypeSigned both return true. Each method throws ArgumentException for a value it does
 * not list.
 */
using System;

namespace RALROVO.FenteVo.UnitConfiguration
{
    /// <summary>
    /// Provides auxilliary methods for data types 
    /// </summary>
    public class DataTypesAux
    {
        /// <summary>
        /// Gets byte length of stType
        /// </summary>
        /// <param name="stType">Object type</param>
        /// <returns>Byte length</returns>
        public static int GetStTypeLength(StType stType)
        {
            // The width must equal the length of the raw value array, or the caller rejects the
            // value before any conversion.
            switch (stType)
            {
                case StType.Sint:
                case StType.Usint:
                case StType.Bool:
                case StType.Byte:
                    return 1;
                case StType.Int:
                case StType.Uint:
                case StType.Word:
                    return 2;
                case StType.Dint:
                case StType.Udint:
                case StType.Dword:
                case StType.Real:
                    return 4;
                case StType.Lint:
                case StType.Ulint:
                case StType.Lword:
                case StType.Lreal:
                    return 8;            
                // Every StType member has a case above, so this default only catches integers cast
                // to StType outside the enum.
                default:
                    throw new ArgumentException(string.Format(@"Unsupported StType {0}", stType));
            }
        }

        /// <summary>
        /// Checks, whether StType is signed
        /// </summary>
        /// <param name="stType">Communication object type</param>
        /// <returns>True if signed</returns>
        public static bool IsSignedStType(StType stType)
        {
            switch (stType)
            {
                case StType.Sint:
                case StType.Int:
                case StType.Dint:
                case StType.Lint:
                    return true;
                case StType.Usint:
                case StType.Uint:
                case StType.Udint:
                case StType.Ulint:
                case StType.Bool:
                case StType.Byte:
                case StType.Word:
                case StType.Dword:
                case StType.Lword:
                    return false;
                // The caller turns Real and Lreal into an 8-byte long first, and no FenteVo width
                // exceeds 4, so the sign-extension branch never runs for them.
                case StType.Real:
                case StType.Lreal:
                    return true;
                default:
                    throw new ArgumentException(string.Format(@"Unsupported stType {0}", stType));
            }
        }

        /// <summary>
        /// Gets byte length of fenteVoType
        /// </summary>
        /// <param name="fenteVoType">Object type</param>
        /// <returns>Byte length</returns>
        public static int GetFenteVoTypeLength(FenteVoComObjType fenteVoType)
        {
            // None, ShortStr, LongStr and ByteArray reach the default and throw, so only numeric
            // and binary objects can be converted.
            switch (fenteVoType)
            {                    
                case FenteVoComObjType.Integer8:
                case FenteVoComObjType.Unsigned8:
                case FenteVoComObjType.Binary8:
                    return 1;
                case FenteVoComObjType.Integer16:
                case FenteVoComObjType.Unsigned16:
                case FenteVoComObjType.Binary16:
                    return 2;
                // Four bytes is the widest target, so the caller's BlockCopy keeps only the low
                // bytes of an 8-byte source such as Lint.
                case FenteVoComObjType.Integer32:
                case FenteVoComObjType.Unsigned32:
                case FenteVoComObjType.Binary32:
                    return 4;
                default:
                    throw new ArgumentException(string.Format(@"Unsupported FenteVoComObjType {0}", fenteVoType));
            }
        }

        /// <summary>
        /// Checks, whether fenteVoType ts signed
        /// </summary>
        /// <param name="fenteVoType">Communication object type</param>
        /// <returns>True, if signed</returns>
        public static bool IsFenteVoTypeSigned(FenteVoComObjType fenteVoType)
        {
            // Example: Sint 0xFE (-2) into Integer16 has both sides signed and width 2 > 1; the
            // top bit of byte 0 is set, so byte 1 becomes 0xFF, giving -2.
            switch (fenteVoType)
            {
                case FenteVoComObjType.Integer8:
                case FenteVoComObjType.Integer16:
                case FenteVoComObjType.Integer32:
                    return true;

                case FenteVoComObjType.Unsigned8:
                case FenteVoComObjType.Unsigned16:
                case FenteVoComObjType.Unsigned32:
                // Binary types count as unsigned, so their extra bytes stay zero and are never
                // sign-extended.
                case FenteVoComObjType.Binary8:
                case FenteVoComObjType.Binary16:
                case FenteVoComObjType.Binary32:
                    return false;
                default:
                    throw new ArgumentException(string.Format(@"Unsupported fenteVoType {0}", fenteVoType));
            }
        }
    }
}
