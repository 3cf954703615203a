/*
 * Type defined on top of another type: SecondPass resolves the base type by UID. Decoding,
 * encoding and formatting are all forwarded to that base type.
 */
using System.Diagnostics;

namespace RALROVO.SharkPLC.ImageParser
{
	[DebuggerDisplay("DER, name = {Name}, type = {Type}, meta = {Metadata}, flag = {Flag}, init = {DefaultValue}")]
	public class DerivedTypeSection : DataTypeSection, TypeModel.IDerivedTypeDefinition<DataTypeSection>
	{
		#region Parsed params
		private DataTypeSection m_Type;
		public DataTypeSection Type { get => m_Type; private set => m_Type = value; }

		DataTypeSection TypeModel.IDerivedTypeDefinition<DataTypeSection>.BaseType => Type;
		TypeModel.ITypeDefinition TypeModel.IDerivedTypeDefinition.BaseType => Type;
		#endregion
		#region Section-specific functions
		internal override void SecondPass()
		{
			base.SecondPass();
			this.Type = (DataTypeSection)this.Image.GetSectionForUID(this.ReferencedTypeUid.GetValueOrDefault());
		}

		internal override void ThirdPass()
		{
			// ParseData goes through DecodeData to the base type, so SecondPass must already have
			// set Type.
			if (IsDefaultValuePresent) {
				Value val;
				ParseData(Endianness, ImageSection, DefaultValueOffset, out val);
				DefaultValue = val;
			}
		}

		public override void EncodeData(RALROVO.Core.Platforms.Endianness kind, System.Span<byte> data, Value value)
		{
			// The byte layout is entirely the base type's.
			Type.EncodeData(kind, data, value);
		}

		public override void DecodeData(RALROVO.Core.Platforms.Endianness kind, System.ReadOnlySpan<byte> data, int valueOffset, out Value value)
		{
			Type.DecodeData(kind, data, valueOffset, out value);
		}

		public override string FormatData(Value val)
		{
			// Dispatches on the value's own type rather than on Type, unlike FormatDataToBuffer.
			return val.Type.FormatData(val);
		}

		public override void FormatDataToBuffer(System.Text.StringBuilder buffer, Value value)
		{
			Type.FormatDataToBuffer(buffer, value);
		}
		#endregion
	}
}
