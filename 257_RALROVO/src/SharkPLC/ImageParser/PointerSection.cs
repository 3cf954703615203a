/*
 * Describes a pointer data type. After the base pass, the second parse pass resolves the section
 * the pointer refers to by UID. The third pass decodes the stored default value. Pointer values
 * are always carried as 64-bit unsigned numbers and printed as two 32-bit hex halves.
 */
using RALROVO.SharkPLC.Compiler.Utilities;
using RALROVO.Core.Platforms;

using System;
using System.Buffers;
using System.Diagnostics;
using System.Text;


namespace RALROVO.SharkPLC.ImageParser
{
    /// <summary>
    /// Represents the parsed information of an image's Pointer data type.
    /// </summary>
    [DebuggerDisplay("PTR, meta = {Metadata}, flag = {Flag}")]
    public class PointerSection : DataTypeSection
    {
        /// <summary>
        /// Backing store for Type. It stays null until SecondPass runs.
        /// </summary>
        private DataTypeSection m_Type;

        /// <summary>
        /// Gets a reference to the type definition pointed to
        /// by this instance.
        /// </summary>
        public DataTypeSection Type
        {
            get => m_Type;
            private set => m_Type = value;
        }

        internal override void SecondPass()
        {
            base.SecondPass();
            // A missing ReferencedTypeUid becomes 0 through GetValueOrDefault. The cast throws if
            // the section found is not a DataTypeSection.
            Type = (DataTypeSection)Image.GetSectionForUID(ReferencedTypeUid.GetValueOrDefault());
        }

        internal override void ThirdPass()
        {
            // This runs after SecondPass, so Type is already resolved when the default value is
            // parsed. With no stored default, DefaultValue is left as it was.
            if (IsDefaultValuePresent)
            {
                ParseData(Endianness, ImageSection, DefaultValueOffset, out Value defaultVal);
                DefaultValue = defaultVal;
            }
        }

        /// <summary>
        /// Always reads eight bytes as a UInt64, whatever the platform's pointer width.
        /// </summary>
        public override void DecodeData(Endianness kind, ReadOnlySpan<byte> data, int valueOffset, out Value value)
            => value = Value.Create((Value[])null, this, GenericBitConverter.ReadUInt64(kind, data), valueOffset);

        /// <summary>
        /// value.Data must be a boxed ulong, or unboxing throws InvalidCastException.
        /// </summary>
        public override void EncodeData(Endianness kind, Span<byte> data, Value value)
            => GenericBitConverter.WriteUInt64(kind, data, (ulong)value.Data);

        public override String FormatData(Value val)
        {
            // A nonzero value prints as high and low 32-bit halves in hex. For example,
            // 0x0000000100000020 gives "00000001:00000020". Zero prints "NULL", and Data that is
            // not a ulong prints "???".
            if (val.Data is ulong v)
                return v != 0UL ? String.Format("{0:X8}:{1:X8}", v >> 32, v & 0xFFFFFFFFUL) : "NULL";
            else
                return "???";
        }

        /// <summary>
        /// Goes through FormatData, so buffer output matches the string form exactly.
        /// </summary>
        public override void FormatDataToBuffer(StringBuilder buffer, Value value)
            => buffer.Append(FormatData(value));
    } // End class PointerSection
} // End namespace RALROVO.SharkPLC.ImageParser
