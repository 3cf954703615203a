/*
 * Stores a BACnet object id, property id and value tag for a server variable. It writes them as
 * two 32-bit values and a 16-bit tag and reads them back in the same order.
 */
using System;
using System.IO;
using RALROVO.Core.Platforms;

namespace RALROVO.SharkPLC.ExecutableImage.Communications.Drivers.Server.Bacnet
{
		/// <summary>
		/// This class represents a BACnetServer IO Variable Address, which defines which
		/// property of a BACnet object is mapped to the variable
		/// </summary>
		public class BacnetServerVariableAddress : ServerVariableAddress
		{
				private uint m_ObjectId;
				private uint m_PropertyId;
				private BacnetTag m_ValueType;

				public uint ObjectId
				{
						get { return m_ObjectId; }
						set { m_ObjectId = value; }
				}

				public uint PropertyId
				{
						get { return m_PropertyId; }
						set { m_PropertyId = value; }
				}

				public BacnetTag ValueType
				{
						get { return m_ValueType; }
						set { m_ValueType = value; }
				}

				public BacnetServerVariableAddress(SharkExecutableImage image, uint objectId, uint propertyId, BacnetTag valueType) : base(image)
				{
						this.m_ObjectId = objectId;
						this.m_PropertyId = propertyId;
						this.m_ValueType = valueType;
				}

				/// <summary>
				/// Blank form, used when an address is created before being filled by Read.
				/// </summary>
				public BacnetServerVariableAddress(SharkExecutableImage image) : this(image, 0, 0, BacnetTag.Null)
				{
				}

				public override void Write(BinaryWriter bw, UidMapper uidMapper, ImagePartSimpleInfo partInfo)
				{
						GenericBitConverter.WriteUInt32(Image.Endianness, m_ObjectId, bw);
						GenericBitConverter.WriteUInt32(Image.Endianness, m_PropertyId, bw);
						GenericBitConverter.WriteUInt16(Image.Endianness, (ushort)m_ValueType, bw);
				}

				public override void Read(BinaryReader br, ImagePartSimpleInfo partInfo)
				{
						m_ObjectId = GenericBitConverter.ReadUInt32(Image.Endianness, br);
						m_PropertyId = GenericBitConverter.ReadUInt32(Image.Endianness, br);
						m_ValueType = (BacnetTag)GenericBitConverter.ReadUInt16(Image.Endianness, br);
				}

				public override bool Equals(object obj)
				{
						BacnetServerVariableAddress v = obj as BacnetServerVariableAddress;
						if (v != null)
						{
								// Equality ignores the value tag, so two addresses for the same
								// object and property match even when their tags differ.
								return m_ObjectId == v.ObjectId && m_PropertyId == v.PropertyId;
						}
						return false;
				}

				public override string ToString()
				{
						// The object id splits as in BACnet: the top 10 bits are the object type
						// and the low 22 bits the instance. For example, 0x00400005 with property
						// 7 prints "1/5 - 7".
						return $"{(m_ObjectId >> 22)}/{(m_ObjectId & 0x3FFFFF)} - {m_PropertyId}";
				}
		}
}
