/*
 * Maps M-Bus data field descriptions to structured-text types and encodes meter secondary
 * addresses as BCD. GetFieldCodeFromDifVif reads the field code from a hex DIF/VIF string.
 * GetStTypeFromDifVif turns that code and a signedness flag into an ElementaryType wide enough to
 * hold the value. TransformSecondaryAddressToBCD packs up to eight decimal digits into a uint.
 */
using System;
using RALROVO.SharkPLC.Compiler.STLib;

namespace RALROVO.SharkPLC.IDE.Definitions
{
    public static class MbusHelpers
    {
        /// <summary>
        /// Member values are the low nibble of the first DIF byte; 0x00, 0x08, 0x0D and 0x0F have
        /// no member.
        /// </summary>
        public enum MBusFieldCodes
        {
            MBUS_FC_INT8 = 0x01,     // 8 Bit Integer/ 2s complement/ 1s complement
            MBUS_FC_INT16 = 0x02,     // 16 Bit Integer/ 2s complement/ 1s complement
            MBUS_FC_INT24 = 0x03,     // 24 Bit Integer/ 2s complement/ 1s complement
            MBUS_FC_INT32 = 0x04,     // 32 Bit Integer/ 2s complement/ 1s complement
            MBUS_FC_REAL32 = 0x05,     // 32 Bit Real / IEEE 754
            MBUS_FC_INT48 = 0x06,     // 48 Bit Integer
            MBUS_FC_INT64 = 0x07,     // 64 Bit Integer
            MBUS_FC_BCD2 = 0x09,     // 2 digit BCD N2
            MBUS_FC_BCD4 = 0x0A,     // 4 digit BCD N4
            MBUS_FC_BCD6 = 0x0B,     // 6 digit BCD N6
            MBUS_FC_BCD8 = 0x0C,     // 8 digit BCD N8
            MBUS_FC_BCD12 = 0x0E      // 12 digit BCD N12
        };


        public static MBusFieldCodes GetFieldCodeFromDifVif(string difVif)
        {
            if (difVif == null || difVif.Length < 2)
                throw new ArgumentException("InvaliddifVif" );

			// Only the first two hex characters are parsed, so "0C13" gives 0x0C & 0x0F = BCD8;
			// non-hex text makes Convert.ToInt32 throw FormatException.
			return (MBusFieldCodes)(Convert.ToInt32(difVif.Substring(0, 2), 16 ) & 0x0F);
        }
        public static ElementaryType GetStTypeFromDifVif(MBusFieldCodes fieldCode, bool signed)
        {
            switch(fieldCode)
            {
                case MBusFieldCodes.MBUS_FC_INT8:
                case MBusFieldCodes.MBUS_FC_BCD2:
                    // Each width maps to the smallest type that holds it, so 24-bit integers and
                    // 6-digit BCD widen to 32 bits, and 48-bit integers and 12-digit BCD widen to
                    // 64 bits.
                    if (!signed)
                        return ElementaryType.Usint; //BCD2
                    else
                        return ElementaryType.Sint;

                case MBusFieldCodes.MBUS_FC_INT16:
                case MBusFieldCodes.MBUS_FC_BCD4:
                    if (!signed)
                        return ElementaryType.Uint;
                    else
                        return ElementaryType.Int;

                case MBusFieldCodes.MBUS_FC_INT24:
                case MBusFieldCodes.MBUS_FC_INT32:
                case MBusFieldCodes.MBUS_FC_BCD6:
                case MBusFieldCodes.MBUS_FC_BCD8:
                    if(!signed)
                        return ElementaryType.Udint;
                    else
                        return ElementaryType.Dint;

                case MBusFieldCodes.MBUS_FC_INT48:
                case MBusFieldCodes.MBUS_FC_INT64:
                case MBusFieldCodes.MBUS_FC_BCD12:

                    if (!signed)
                        return ElementaryType.Ulint;
                    else
                        return ElementaryType.Lint;

                case MBusFieldCodes.MBUS_FC_REAL32:
                    return ElementaryType.Real;
                // Codes with no member, such as 0x08 or 0x0D, fall through to Lreal.
                default:
                    return ElementaryType.Lreal;
                    
            };
        }

        public static uint TransformSecondaryAddressToBCD(uint binAddr)
        {
            uint retVal = 0;


            int nibbleCounter = 0;
            while(binAddr > 0 && nibbleCounter < 8)
            {
                ++nibbleCounter;
                // C# masks a uint shift count to its low five bits, so the counts 56, 60, 48, 52 …
                // 32, 36 act as 24, 28, 16, 20 … 0, 4. Bytes fill from the top down, with the
                // lower digit in each byte's low nibble.
                var shiftLeft = 64 - nibbleCounter * 4;
                shiftLeft = nibbleCounter % 2 == 0 ? shiftLeft+4 : shiftLeft - 4;

                // For 12345678 the digits 8 and 7 land in the top byte and 2 and 1 in the bottom
                // byte, giving 0x78563412; digits past the eighth are dropped, and 0 returns 0.
                retVal |= (binAddr % 10) << shiftLeft;
                binAddr /= 10;
            }

            return retVal;

        }
    }
}
