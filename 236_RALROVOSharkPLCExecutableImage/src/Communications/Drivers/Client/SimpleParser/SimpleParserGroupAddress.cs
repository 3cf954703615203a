/*
 * Group address for the simple parser driver, made of a command index, a listen-only flag and a
 * list of key strings. Write and Read share one layout: a one-byte index, a bool, a one-byte key
 * count, then each key as a terminated string. The two methods must change together.
 */
using System.IO;
using RALROVO.Core.Platforms;
using RALROVO.SharkPLC.ExecutableImage;

namespace RALROVO.SharkPLC.ExecutableImage.Communications.Drivers.Client.SimpleParser
{
		public class SimpleParserGroupAddress : GroupAddress
		{
				private byte m_KeysCount;
				private byte m_CommandIndex;
				private bool m_ListenOnly;
				private string[] m_KeyValues = new string[0];

				public SimpleParserGroupAddress(VariableGroup group, byte keysCount, byte commandIndex, bool listenOnly, string[] keyValues) : base(group)
				{
						m_KeysCount = keysCount;
						m_CommandIndex = commandIndex;
						m_ListenOnly = listenOnly;
						m_KeyValues = keyValues;
				}

				public override void Write(BinaryWriter bw, ImagePartSimpleInfo partInfo)
				{
						GenericBitConverter.WriteUInt8(Image.Endianness, m_CommandIndex, bw);
						GenericBitConverter.WriteBool(Image.Endianness, m_ListenOnly, bw);
						if (m_KeyValues != null)
						{
								GenericBitConverter.WriteUInt8(Image.Endianness, m_KeysCount, bw);
								// The loop runs to m_KeysCount, not to the array length, so
								// m_KeysCount must not exceed m_KeyValues.Length. Null entries go
								// out as empty strings.
								for (int i = 0; i < m_KeysCount; i++)
								{
										if (m_KeyValues[i] != null)
										{
												GenericBitConverter.WriteTerminatedString(Image.Endianness, m_KeyValues[i], false, bw);
										}
										else
										{
												GenericBitConverter.WriteTerminatedString(Image.Endianness, "", false, bw);
										}
								}
						}
						else
						{
								GenericBitConverter.WriteUInt8(Image.Endianness, 0, bw);
						}
				}

				public override void Read(BinaryReader br, ImagePartSimpleInfo partInfo)
				{
						m_CommandIndex = GenericBitConverter.ReadUInt8(Image.Endianness, br);
						m_ListenOnly = GenericBitConverter.ReadBool(Image.Endianness, br);
						m_KeysCount = GenericBitConverter.ReadUInt8(Image.Endianness, br);
						// The array is rebuilt to the stored count, replacing whatever keys the
						// constructor supplied.
						m_KeyValues = new string[m_KeysCount];
						for (int i = 0; i < m_KeysCount; i++)
						{
								m_KeyValues[i] = GenericBitConverter.ReadTerminatedString(Image.Endianness, false, br);
						}
				}
		}
}
