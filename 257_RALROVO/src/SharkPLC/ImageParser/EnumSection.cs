/*
 * Reads an enum type section and exposes it as a 32-bit signed integer type with named values.
 * SecondPass reads a count at NrEnumsOffset and then 8-byte entries, each a name offset and an
 * int32 value. Those entries fill both the ordered ValueNames list and a value-to-name table.
 * ThirdPass finds the optional default value just after that table, so it needs SecondPass to have
 * run first. Decoding, encoding and dispatch treat the value as a plain Sint32, and formatting
 * looks up the lowercased name.
 */
using System;
using System.Buffers;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using RALROVO.Core.Platforms;
using RALROVO.SharkPLC.ImageParser.TypeModel;

namespace RALROVO.SharkPLC.ImageParser
{
    /// <summary>
    ///  Proxies parsed Enum sections.
    /// </summary>
    [System.Diagnostics.DebuggerDisplay("ENU, name = {Name}, meta = {Metadata}, flag = {Flag}, init = {DefaultValue}")]
    public class EnumSection : DataTypeSection, IEnumType
    {

        #region IEnumType Members

        /// <summary>
        /// The underlying numeric type is the shared Sint32 primitive, which matches the int
        /// ClrType below.
        /// </summary>
        INumericType IEnumType.UnderlyingType => (INumericType)PrimitiveTypeSection.Sint32;

        #endregion

        #region IPrimitiveType Members

        Type IPrimitiveType.ClrType => typeof(int);

        #endregion

        /// <summary>
        /// Maps each enum value to its name for formatting; Dictionary.Add throws ArgumentException
        /// if one section lists the same value twice.
        /// </summary>
        private Dictionary<int, string> m_ValTable = new Dictionary<int, string>();

        public IList<ValueName> ValueNames
        {
            get { return m_Values; }
            private set { this.m_Values = value; }
        }

        public struct ValueName
        {
            public readonly string Name;
            public readonly int Val;
            internal ValueName(string name, int value)
            {
                this.Name = name;
                this.Val = value;
            }
        }
        internal override bool IsTypeUidPresent
        {
            get
            {
                return false;
            }
        }
        internal bool IsNrEnumsPresent
        {
            get
            {
                return (this.MagicToken & 0x10) > 0;
            }
        }
        internal int NrEnumsOffset
        {
            get
            {
                // The count field follows the memsize field, which takes 4 bytes only when it is
                // present.
                return MemsizeOffset + (IsMemsizePresent ? 4 : 0);
            }
        }

        IList<ValueName> m_Values;

        internal override void SecondPass()
        {
            base.SecondPass();

            // Example: a count of 3 puts the entries at NrEnumsOffset + 4, + 12 and + 20, each 8
            // bytes long.
            var size = GenericBitConverter.ReadInt32(this.Endianness, this.ImageSection, NrEnumsOffset);
            var offset = NrEnumsOffset + 4;

            var states = new List<ValueName>();
            for (int i = 0; i < size; i++)
            {
                // The name is stored as an offset that the image resolves through its name table.
                var name = Image.GetNameForOffset(GenericBitConverter.ReadUInt32(this.Endianness, this.ImageSection, offset));
                var val = GenericBitConverter.ReadInt32(this.Endianness, this.ImageSection, offset + 4);
                var cur = new ValueName(name, val);
                states.Add(cur);
                m_ValTable.Add(val, name);
                offset += 8;
            }

            this.ValueNames = states.AsReadOnly();
        }

        internal override void ThirdPass()
        {
            if (IsDefaultValuePresent)
            {
                // The default sits right after the value table, at NrEnumsOffset + 4 + Count * 8;
                // with 3 values that is NrEnumsOffset + 28.
                var initSint32 = GenericBitConverter.ReadInt32(this.Endianness, this.ImageSection, NrEnumsOffset + 4 + this.ValueNames.Count * 8);

                this.DefaultValue = Value.Create<int>(null, this, initSint32, 0);
            }
        }

        public override void DecodeData(Endianness kind, ReadOnlySpan<byte> buffer, int valueOffset, out Value value)
        {
            // Reads from the start of the buffer; valueOffset is only recorded in the Value.
            value = Value.Create(null, this, GenericBitConverter.ReadInt32(kind, buffer), valueOffset);
        }

        public override void EncodeData(Endianness kind, Span<byte> buffer, Value value)
        {
            GenericBitConverter.WriteInt32(kind, buffer, (int)value.Data);
        }

        public override string FormatData(Value val)
        {
            // The indexer throws KeyNotFoundException when the value has no name in the table.
            return m_ValTable[(int)val.Data].ToLowerInvariant();
        }

        public override void FormatDataToBuffer(StringBuilder buffer, Value value)
        {
            buffer.Append(m_ValTable[(int)value.Data].ToLowerInvariant());
        }

        public override object Clone()
        {
            EnumSection clone = (EnumSection)base.Clone();
            clone.m_ValTable = new Dictionary<int, string>();
            return clone;
        }

        #region IEnumType Members

        IEnumerable<EnumState> IEnumType.GetStateDescriptions()
        {
            // Values are widened to decimal and keep the table's order.
            return from state in this.m_Values
                   select new EnumState((decimal)state.Val, state.Name);
        }

        #endregion

        #region IPrimitiveType Members

        public TResult DispatchTo<TDispatcher, TResult>(ref TDispatcher dispatcher) where TDispatcher : struct, IPrimitiveTypeDispatcher<TResult>
        {
            // Dispatch goes through the Sint32 primitive, so dispatchers see the enum as a 32-bit
            // integer.
            return ((IPrimitiveType)PrimitiveTypeSection.Sint32).DispatchTo<TDispatcher, TResult>(ref dispatcher);
        }

        public void DispatchTo<TDispatcher>(ref TDispatcher dispatcher) where TDispatcher : struct, IPrimitiveTypeDispatcher
        {
            ((IPrimitiveType)PrimitiveTypeSection.Sint32).DispatchTo(ref dispatcher);
        }

        #endregion
    }
}
