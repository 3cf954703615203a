/*
 * Describes a KBUS terminal type by id, series and variant, formats it as a part-number string,
 * and matches two types at a chosen KbusTerminalCompare strictness. The terminal description
 * writes these fields into the image, and ToString returns the part number.
 */
using System;

namespace RALROVO.SharkPLC.ExecutableImage.Communications.Drivers.Client.Kbus
{
    public enum KbusSeries
    { 
        UnknownOrDontCare = 0,
        Series750 = 1,
        Series753 = 2
    }

    /// <summary>
    /// Class that represents a specific KBUS terminal
    /// </summary>
    public class KbusType
    {
        private ushort m_TypeId;
        /// <summary>
        /// Type identifier of the KBUS terminal
        /// </summary>
        public ushort TypeId
        {
            get { return m_TypeId; }
            set { m_TypeId = value; }
        }

        private KbusSeries m_Series;
        /// <summary>
        /// Series selector for the KBUS type
        /// </summary>
        public KbusSeries Series
        {
            get { return m_Series; }
            set { m_Series = value; }
        }

        /// <summary>
        /// Packs two numbers: the upper 16 bits and the lower 16 bits become the two three-digit
        /// groups of the part number when Variant is 9.
        /// </summary>
        private uint m_VariantExtended;
        /// <summary>
        /// Variant number for extended variants with 5 digits (when <see cref="KbusType.Variant"/> equals 9)
        /// </summary>
        public uint VariantExtended
        {
            get { return m_VariantExtended; }
            set { m_VariantExtended = value; }
        }
        
        private byte m_Variant;
        /// <summary>
        /// Variant number for KBUS terminal. For double terminals (753 series) this identifies the extemsions type
        /// </summary>
        public byte Variant
        {
            get { return m_Variant; }
            set { m_Variant = value; }
        }

        /// <summary>
        /// Gets a string in the form used by Oblerio to identify the KBUS modules.<br/>
        /// This could be "750-406" or "753-405/000-006" for example
        /// </summary>
        public string PartNumberString
        {
            get
            {
                string sResult = "";
                // A TypeId of zero leaves the result empty.
                if (TypeId != 0)
                {
                    // With the top bit set, the id is printed as a size and flags instead of a
                    // series number: bits 8 to 12 give the size in words, bit 0 adds " DI" and bit
                    // 1 adds " DO", so 0x8203 prints "2x DI DO (0x8203)".
                    if ((TypeId & 0x8000) == 0x8000)
                    {
                        int sizeInWords = (TypeId >> 8) & 0x1f;
                        sResult = string.Format("{0}x{1}{2} (0x{3:X2})", sizeInWords, (TypeId & 0x0001) == 0x0001 ? " DI" : "", (TypeId & 0x0002) == 0x0002 ? " DO" : "", TypeId);
                    }
                    else 
                    {
                        // Otherwise the series picks the prefix, so TypeId 406 in Series750 gives
                        // "750-406" and with an unknown series gives "75x-406".
                        switch (Series)
                        {
                            case KbusSeries.UnknownOrDontCare:
                                sResult = "75x-" + TypeId;
                                break;
                            case KbusSeries.Series750:
                                sResult = "750-" + TypeId;
                                break;
                            case KbusSeries.Series753:
                                sResult = "753-" + TypeId;
                                break;
                        }
                        if (Variant != 0)
                        {
                            // Variant 9 prints VariantExtended split into halves, so 0x5000C gives
                            // "/005-012"; any other nonzero variant, such as 6, gives "/000-006".
                            if (Variant == 9)
                            {
                                sResult += string.Format("/{0:D3}-{1:D3}", VariantExtended >> 16, VariantExtended & 0xffff);
                            }
                            else 
                            {
                                sResult += string.Format("/000-00{0}", Variant);
                            }
                        }
                    }
                }
                return sResult;
            }
        }

        /// <summary>
        /// Constructor. Initializes the type, variants to 0 and the series to <see cref="KbusSeries.UnknownOrDontCare"/>
        /// </summary>
        public KbusType()
        {
            TypeId = 0;
            Series = KbusSeries.UnknownOrDontCare;
            Variant = 0;
            VariantExtended = 0;
        }

        /// <summary>
        /// Compares this instance with source at the given strictness; the checks stack, with each
        /// level adding to the one before.
        /// </summary>
        public bool Compare(KbusType source, KbusTerminalCompare compareMethod)
        {
            switch (compareMethod)
            {
                case KbusTerminalCompare.OnlyType:
                    return TypeId == source.TypeId;
                case KbusTerminalCompare.TypeVariant:
                {
                    bool compareResult = (TypeId == source.TypeId) && (Variant == source.Variant);
                    // VariantExtended only counts when Variant is 9, the only case where it forms
                    // part of the part number.
                    if (compareResult && Variant == 9)
                    {
                        compareResult &= (VariantExtended == source.VariantExtended);
                    }
                    return compareResult;
                }
                case KbusTerminalCompare.TypeVariantSeries:
                {
                    // The series test is one-sided: an UnknownOrDontCare series on this instance
                    // matches any source series, but not the reverse.
                    bool compareResult = (TypeId == source.TypeId) && (Variant == source.Variant) && ((Series == source.Series) || (Series == KbusSeries.UnknownOrDontCare));
                    if (compareResult && Variant == 9)
                    {
                        compareResult &= (VariantExtended == source.VariantExtended);
                    }
                    return compareResult;
                }
                // Any other value, DoNotValidate included, yields false.
                default:
                    return false;
            }
        }

        /// <summary>
        /// Returns the part number, which is empty when TypeId is zero.
        /// </summary>
        public override string ToString()
        {
            return PartNumberString;
        }
    }
}
