/*
 * Named constant in the image: SecondPass resolves its type by UID, and ThirdPass then decodes the
 * value with that type.
 */
using System.Diagnostics;

namespace RALROVO.SharkPLC.ImageParser
{
	[DebuggerDisplay("const, name = {Name}, type = {Type}, val = {Value}")]
	public class ConstSection : ProgramPartSection
	{
		private DataTypeSection m_Type;
		private Value m_Value;

		public DataTypeSection Type { get => m_Type; private set => m_Type = value; }
		public Value Value { get => m_Value; private set => m_Value = value; }

		/// <summary>
		/// The value follows the 4-byte type UID, plus 4 more bytes when padded. A TypeUidOffset of
		/// 12 gives 16, or 20 if padded.
		/// </summary>
		internal int ValueOffset => TypeUidOffset + 4 + (IsPadded ? 4 : 0);

		internal override void SecondPass()
		{
			base.SecondPass();
			this.Type = (DataTypeSection)this.Image.GetSectionForUID(this.ReferencedTypeUid.GetValueOrDefault());
		}

		internal override void ThirdPass()
		{
			Value value; this.Type.ParseData(Endianness, ImageSection, ValueOffset, out value);
			this.Value = value;
		}
	}
}
