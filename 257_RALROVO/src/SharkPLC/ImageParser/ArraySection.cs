/*
 * Describes an array type read from an image section and converts byte data to array values and
 * back. SecondPass reads the count and the low index and resolves the element type by UID. It must
 * therefore run before ThirdPass, which decodes the optional default value with that type and
 * count. Decoding and encoding step through the elements at multiples of the element type's Size.
 */
using System;
using System.Text;

using System.Diagnostics;

namespace RALROVO.SharkPLC.ImageParser
{
	[DebuggerDisplay("ARR, low = {LowIndex}, cnt = {Count}, type = {Type}, meta = {Metadata}, flag = {Flag}")]
	public class ArraySection : DataTypeSection, TypeModel.IArrayTypeDefinition<DataTypeSection>
	{
		#region Format definition
		/// <summary>
		/// Each optional field takes 4 bytes only when its flag is set. The low index (0x20)
		/// follows the type UID and the count (0x40) follows the low index. The default value
		/// always starts 4 bytes after CountOffset.
		/// </summary>
		internal int LowIndexOffset => TypeUidOffset + (IsTypeUidPresent ? 4 : 0);
		internal int CountOffset => LowIndexOffset + (IsLowIndexPresent ? 4 : 0);
		internal override int DefaultValueOffset => CountOffset + 4;
		internal bool IsLowIndexPresent => (MagicToken & 0x20U) != 0;
		internal bool IsCountPresent => (MagicToken & 0x40U) != 0;
		#endregion
		#region Parsed
		private DataTypeSection m_Type;
		private int m_Count;
		private int m_LowIndex;
		public DataTypeSection Type { get => m_Type; private set => m_Type = value; }
		public int Count { get => m_Count; private set => m_Count = value; }
		public int LowIndex { get => m_LowIndex; private set => m_LowIndex = value; }
		DataTypeSection TypeModel.IArrayTypeDefinition<DataTypeSection>.ElementType => Type;
		int TypeModel.IArrayTypeDefinition.ElementCount => Count;
		TypeModel.ITypeDefinition TypeModel.IArrayTypeDefinition.ElementType => Type;
		#endregion

		#region Section-specific functions
		internal override void SecondPass()
		{
			base.SecondPass();

			this.Count = GetSint32OrDefault(IsCountPresent, CountOffset);
			this.LowIndex = GetSint32OrDefault(IsLowIndexPresent, LowIndexOffset);
			this.Type = (DataTypeSection)this.Image.GetSectionForUID(this.ReferencedTypeUid.GetValueOrDefault());
		}

		internal override void ThirdPass()
		{
			if (IsDefaultValuePresent) {
				Value val;
				ParseData(Endianness, ImageSection, DefaultValueOffset, out val);
				DefaultValue = val;
			}
		}

		public override void DecodeData(RALROVO.Core.Platforms.Endianness kind, ReadOnlySpan<byte> data, int offset, out Value value)
		{
			DataTypeSection etype = Type;
			int esize = etype.Size;
			int ecount = Count;
			// Rejects a negative count or size, and rejects a last element whose start, (count -
			// 1) * size computed in long, exceeds data.Length. For example, 4 elements of 2 bytes
			// give a start of 6, which must not exceed the span length.
			if (ecount < 0 || esize < 0 || (ecount > 0 && (long)(ecount - 1) * esize > data.Length)) {
				throw new ArgumentOutOfRangeException(nameof(data), "Array element count does not fit the available data");
			}
			var parsedTypes = new Value[ecount];
			int subOffset = 0;
			for (int i = 0; i < ecount; i++) {
				// Element i is read from byte i * size of the slice, and its absolute offset is
				// offset + i * size. EncodeData later relies on these absolute offsets.
				etype.DecodeData(kind, data.Slice(subOffset), offset + subOffset, out parsedTypes[i]);
				subOffset += esize;
			}
			value = Value.Create(parsedTypes, this, null, offset);
		}

		public override void EncodeData(RALROVO.Core.Platforms.Endianness kind, Span<byte> data, Value value)
		{
			var pos = value.Offset;
			for (int i = 0; i < Count; i++) {
				var item = value.SubData[i];
				// Sub-value offsets are absolute, so subtracting the array's own offset gives each
				// element's position in data. An array at 100 with an element at 104 writes that
				// element at data[4].
				var rel = item.Offset - pos;
				item.Type.EncodeData(kind, data.Slice(rel), item);
			}
		}

		/// <summary>
		/// The element at the index (counted from the first element, 0-based): its type, its offset
		/// in the array's data, its level below the array's value (one) and its index among the
		/// array value's sub-values. An index past the end gives an offset at or past Size.
		/// </summary>
		public void GetArrayElementIndicies(int index, out DataTypeSection elementType, out int elementOffset, out int depth, out int valueIndex)
		{
			elementType = Type;
			// For example, index 3 with a 4-byte element type gives offset 12.
			elementOffset = index * Type.Size;
			depth = 1;
			valueIndex = index;
		}

		public override string FormatData(Value val)
		{
			var builder = new StringBuilder();
			FormatDataToBuffer(builder, val);
			return builder.ToString();
		}

		public override void FormatDataToBuffer(StringBuilder buffer, Value value)
		{
			// Produces "[a,b,c]", with each element formatted by the element type; a count of zero
			// gives "[]".
			buffer.Append('[');
			for (int i = 0; i < Count; i++) {
				if (i != 0) {
					buffer.Append(',');
				}
				this.Type.FormatDataToBuffer(buffer, value.SubData[i]);
			}
			buffer.Append(']');
		}
		#endregion
	}
}
