/*
 * Base for image sections that define a data type. It fixes where the optional header fields sit,
 * and FirstPass takes Size from the memory-size field. Byte-level parsing and generation are
 * routed to each concrete type's abstract DecodeData and EncodeData.
 */
using RALROVO.Core.Platforms;

using System;
using System.Text;

namespace RALROVO.SharkPLC.ImageParser
{
	/// <summary>
	/// Base class for an image section containing a type definition
	/// </summary>
	public abstract class DataTypeSection : ProgramPartSection, TypeModel.ITypeDefinition<DataTypeSection>
	{
		#region Format definition
		/// <summary>
		/// Offsets chain from the namespace UID: metadata, memory size and type UID each add 4
		/// bytes only when their flag is set. The default value follows the type UID unless a
		/// subclass moves it.
		/// </summary>
		internal sealed override int TypeUidOffset => MemsizeOffset + (IsMemsizePresent ? 4 : 0);
		internal sealed override int MemsizeOffset => MetadataOffset + (IsMetadataPresent ? 4 : 0);
		internal override int MetadataOffset => NamespaceUidOffset + (IsNamespaceUIDPresent ? 4 : 0);
		internal virtual int DefaultValueOffset => TypeUidOffset + (IsTypeUidPresent ? 4 : 0);
		internal bool IsDefaultValuePresent => (MagicToken & 0x00080000U) != 0;
		internal sealed override bool IsMemsizePresent => (MagicToken & 0x8U) != 0;
		#endregion
		#region Parsed fields
		private int m_Size;
		private Value m_DefaultValue;
		public int Size { get => m_Size; protected set => m_Size = value; }
		/// <summary>
		/// Takes bits 20 and 21 of the magic token, so the result is 0 to 3; a token of 0x00100000
		/// gives 1.
		/// </summary>
		public int Alignment => (int)((MagicToken >> 20) & 0x3);
		public Value DefaultValue { get => m_DefaultValue; protected set => m_DefaultValue = value; }
		#endregion

		#region Section-specific functions
		internal override void FirstPass(byte[] imageSection, Image image, ImageParserContext context)
		{
			base.FirstPass(imageSection, image, context);
			// GetValueOrDefault turns a missing memory-size field into a Size of 0.
			this.Size = Memsize.GetValueOrDefault();
		}
		#endregion

		TBaseImplementation TypeModel.ITypeDefinition.Unwrap<TBaseImplementation>()
			=> this as TBaseImplementation;

		public void ParseData(Endianness kind, byte[] data, int offset, out Value pdata)
			=> DecodeData(kind, data.AsSpan(offset), offset, out pdata);

		public void GenerateData(Endianness kind, Value pdata, out int offset, out byte[] data)
		{
			// The buffer is exactly Size bytes long, and the returned offset is the value's own.
			data = new byte[Size];
			EncodeData(kind, data, pdata);
			offset = pdata.Offset;
		}

		public abstract string FormatData(Value val);
		public abstract void FormatDataToBuffer(StringBuilder buffer, Value value);
		public abstract void DecodeData(Endianness kind, ReadOnlySpan<byte> buffer, Int32 valueOffset, out Value value);
		public abstract void EncodeData(Endianness kind, Span<byte> buffer, Value value);
	}
}
