/*
 * Stores one BACnet client variable: the base VariableAddress fields, then the mapped size and
 * signedness, followed by the BACnet object id, property id, write priority, strict-typing flag,
 * value type tag and array index. Write and Read handle these in one fixed order after the base
 * class, 19 bytes beyond the base fields.
 */
using System;
using System.Collections.Generic;
using System.IO;
using RALROVO.Core.Persistence;
using RALROVO.Core.Platforms;
using RALROVO.SharkPLC.ExecutableImage.Communications.Drivers.Server.Bacnet;

namespace RALROVO.SharkPLC.ExecutableImage.Communications.Drivers.Client.Bacnet
{
	public class BacnetVariableAddress : VariableAddress
	{
		private uint m_MappedSize;
		private bool m_IsSigned;

		// BACnet object id
		private uint m_ObjectId;
		// BACnet property id
		private uint m_PropertyId;
		// BACnet write priority
		private byte m_Priority;
		// BACnet variable type
		private BacnetTag m_ValueType;
		/// <summary>
		/// Defaults to true; it is stored as one byte, and any non-zero byte reads back as true.
		/// </summary>
		private bool m_StrictTyping = true;
		/// <summary>
		/// The default is -1; it is written as a signed 32-bit value, so negative values survive
		/// the round trip.
		/// </summary>
		private int m_ArrayIndex = -1;

		public uint ObjectId
		{
			get { return m_ObjectId; }
			set { m_ObjectId = value;}
		}

		public uint PropertyId
		{
			get { return m_PropertyId; }
			set { m_PropertyId = value; }
		}

		public byte Priority
		{
			get { return m_Priority; }
			set { m_Priority = value; }
		}

		public BacnetTag ValueType
		{
			get { return m_ValueType; }
			set { m_ValueType = value; }
		}

		public bool StrictTyping
		{
			get { return m_StrictTyping; }
			set { m_StrictTyping = value; }
		}

		public int ArrayIndex
		{
			get { return m_ArrayIndex; }
			set { m_ArrayIndex = value; }
		}

		/// <summary>
		/// BacnetSection's factory passes an empty name, no user variables, size 0 and unsigned;
		/// Read then overwrites these values.
		/// </summary>
		public BacnetVariableAddress(VariableGroup group, FqNameAndOffset variableAndOffset, IEnumerable<string> userMappedVariables, UInt32 mappedSize, bool isSigned)
			: base(group, variableAndOffset, userMappedVariables)
		{
			m_MappedSize = mappedSize;
			m_IsSigned = isSigned;
		}

		public override void Write(BinaryWriter bw, UidMapper uidMapper, ImagePartSimpleInfo partInfo)
		{
			base.Write(bw, uidMapper, partInfo);

			GenericBitConverter.WriteUInt32(Image.Endianness, m_MappedSize, bw);
			GenericBitConverter.WriteUInt8(Image.Endianness, (byte)(m_IsSigned ? 1 : 0), bw);

			GenericBitConverter.WriteUInt32(Image.Endianness, m_ObjectId, bw);
			GenericBitConverter.WriteUInt32(Image.Endianness, m_PropertyId, bw);
			GenericBitConverter.WriteUInt8(Image.Endianness, m_Priority, bw);
			GenericBitConverter.WriteUInt8(Image.Endianness, (byte)(m_StrictTyping ? 1 : 0), bw);
			// The value type tag is stored in 16 bits.
			GenericBitConverter.WriteUInt16(Image.Endianness, (ushort)m_ValueType, bw);
			GenericBitConverter.WriteInt32(Image.Endianness, (int)m_ArrayIndex, bw);
		}

		public override void Read(BinaryReader br, ImagePartSimpleInfo partInfo)
		{
			base.Read(br, partInfo);

			m_MappedSize = GenericBitConverter.ReadUInt32(Image.Endianness, br);
			m_IsSigned = GenericBitConverter.ReadUInt8(Image.Endianness, br) != 0 ? true : false;

			m_ObjectId = GenericBitConverter.ReadUInt32(Image.Endianness, br);
			m_PropertyId = GenericBitConverter.ReadUInt32(Image.Endianness, br);
			m_Priority = GenericBitConverter.ReadUInt8(Image.Endianness, br);
			m_StrictTyping = GenericBitConverter.ReadUInt8(Image.Endianness, br) != 0;
			m_ValueType = (BacnetTag)GenericBitConverter.ReadUInt16(Image.Endianness, br);
			m_ArrayIndex =  GenericBitConverter.ReadInt32(Image.Endianness, br);
		}
	}
}
