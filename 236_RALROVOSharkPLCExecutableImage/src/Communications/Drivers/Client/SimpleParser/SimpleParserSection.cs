/*
 * Describes the simple parser client driver section: a CRC choice, a text or binary mode and a
 * list of request/response command definitions, stored in the image ahead of the common
 * client-driver content. WriteContent turns each command's text into bytes. In text mode it
 * expands backslash escapes for r, n and t into control characters; in binary mode it decodes
 * escapes, including x hex, into a byte array. ReadContent walks the same layout back. The custom
 * data version decides whether a mode byte exists; at version 1 or below, every command is written
 * as text.
 */
using System.IO;
using System;
using System.Collections.Generic;
using RALROVO.Core.Platforms;
using RALROVO.SharkPLC.ExecutableImage;

namespace RALROVO.SharkPLC.ExecutableImage.Communications.Drivers.Client.SimpleParser
{
		/// <summary>
		/// One request/response step. Order is written as a single byte, so only 0 to 255 survive.
		/// LengthOffset is neither written nor read back.
		/// </summary>
		public class SimpleParserCommandDefinition
		{
				public SimpleParserCommandType Type;
				public int Order;
				public string Command;
				public string ExpectedResponse;
				public int LengthOffset;
		}

		public class SimpleParserSection : ClientDriverSection
		{
				/// <summary>
				/// Commands are written in list order; the Order field is stored alongside each one
				/// but does not reorder them.
				/// </summary>
				private List<SimpleParserCommandDefinition> m_Commands = new List<SimpleParserCommandDefinition>();

				private SimpleParserCrc m_CrcAlgorithm;
				private SimpleParserMode m_Mode;

				public SimpleParserCrc CrcAlgorithm {
						get
						{
								return m_CrcAlgorithm;
						}
						set
						{
								m_CrcAlgorithm = value;
						}
				}

				public List<SimpleParserCommandDefinition> Commands {
						get
						{
								return m_Commands;
						}
				}

				public SimpleParserMode Mode
				{
						get
						{
								return m_Mode;
						}
						set
						{
								m_Mode = value;
						}
				}

				/// <summary>
				/// Passes the base constructor this driver's fixed section identifier.
				/// </summary>
				public SimpleParserSection(SharkExecutableImage image, FqNameAndOffset commErrorVariableFqName, FqNameAndOffset prioRefreshVariableFqName, ulong sectionCustomDataLikeVersion) : base(image, commErrorVariableFqName, prioRefreshVariableFqName, sectionCustomDataLikeVersion, 1146310738u)
				{
				}

				/// <summary>
				/// Turns the two-character escapes backslash-n, backslash-r and backslash-t into a
				/// real newline, carriage return and tab; null becomes an empty string. For
				/// example, AT followed by a literal backslash-r and backslash-n becomes AT
				/// followed by CR and LF.
				/// </summary>
				private string ProcessString(string value)
				{
						return (value != null ? value : "").Replace("\\n", "\n").Replace("\\r", "\r").Replace("\\t", "\t");
				}

				private bool IsHex(char c)
				{
						return c >= '0' && c <= '9' || c >= 'a' && c <= 'f' || c >= 'A' && c <= 'F';
				}

				private string ConvertBinaryArrayToString(byte[] buffer)
				{
						throw new NotImplementedException();
				}

				/// <summary>
				/// Decodes escape text into at most 256 bytes. Backslash followed by r, n or t maps
				/// to the matching control byte, and backslash-x reads every hex digit that
				/// follows. Any other escaped character, or a trailing lone backslash, yields
				/// nothing. Plain characters are cast to a byte, keeping only the low eight bits of
				/// the UTF-16 code. Null gives an empty array.
				/// </summary>
				private byte[] ProcessStringBinary(string value)
				{
						if (value == null)
						{
								return new byte[0];
						}
						int j = 0;
						byte[] r = new byte[256];
						for (int i = 0; i < value.Length && j < 256; i++)
						{
								if (value[i] == '\\')
								{
										i++;
										if (i >= value.Length)
										{
												break;
										}
										switch (value[i])
										{
												case 'r':
														r[j++] = (byte)'\r';
														break;
												case 'n':
														r[j++] = (byte)'\n';
														break;
												case 't':
														r[j++] = (byte)'\t';
														break;
												case 'x':
														i++;
														string ts = "";
														// Estamos en el principio del caracter
														for (; i < value.Length; i++)
														{
																if (IsHex(value[i]))
																{
																		ts += value[i].ToString();
																}
																else
																{
																		break;
																}
														}
														// Steps back onto the last consumed character, so
														// the outer loop's i++ lands on the first non-hex
														// one.
														i--;
														if (int.TryParse(ts, System.Globalization.NumberStyles.AllowHexSpecifier, System.Globalization.CultureInfo.InvariantCulture, out int tsInt))
														{
																// The parsed value is cut to its low byte:
																// backslash-x1F2 reads the digits 1F2 and stores
																// 0xF2. A backslash-x with no digits fails the parse
																// and stores nothing.
																r[j++] = (byte)tsInt;
														}
														break;
												default:
														break;
										}
								}
								else
								{
										r[j++] = (byte)value[i];
								}
						}
						// Trims the buffer to the bytes actually produced.
						Array.Resize(ref r, j);
						return r;
				}

				protected override void WriteContent(BinaryWriter bw, UidMapper uidMapper)
				{
						// Layout: a CRC byte, then a mode byte from custom version 2, then a
						// 16-bit command count. Each command follows with its type and order bytes
						// and its two payloads, and the base content comes last.
						GenericBitConverter.WriteUInt8(Image.Endianness, (byte)m_CrcAlgorithm, bw);
						if (m_SectionCustomDataLikeVersion > 1)
						{
								GenericBitConverter.WriteUInt8(Image.Endianness, (byte)m_Mode, bw);
						}
						if (m_Commands != null)
						{
								ushort commandsCount = (ushort)m_Commands.Count;
								GenericBitConverter.WriteUInt16(Image.Endianness, commandsCount, bw);
								for (int i = 0; i < commandsCount; i++)
								{
										GenericBitConverter.WriteUInt8(Image.Endianness, (byte)m_Commands[i].Type, bw);
										GenericBitConverter.WriteUInt8(Image.Endianness, (byte)m_Commands[i].Order, bw);
										if (m_SectionCustomDataLikeVersion > 1)
										{
												// In binary mode each payload is a length byte
												// followed by the decoded bytes; in text mode it is
												// a terminated string after escape expansion.
												if (m_Mode == SimpleParserMode.Binary)
												{
														byte[] binCommand = ProcessStringBinary(m_Commands[i].Command);
														GenericBitConverter.WriteUInt8(Image.Endianness, (byte)binCommand.Length, bw);
														GenericBitConverter.WriteBytes(binCommand, bw);
														byte[] binResponse = ProcessStringBinary(m_Commands[i].ExpectedResponse);
														GenericBitConverter.WriteUInt8(Image.Endianness, (byte)binResponse.Length, bw);
														GenericBitConverter.WriteBytes(binResponse, bw);
												}
												else
												{
														string command = ProcessString(m_Commands[i].Command);
														GenericBitConverter.WriteTerminatedString(Image.Endianness, command, false, bw);
														string response = ProcessString(m_Commands[i].ExpectedResponse);
														GenericBitConverter.WriteTerminatedString(Image.Endianness, response, false, bw);
												}
										}
										else
										{
												string command = ProcessString(m_Commands[i].Command);
												GenericBitConverter.WriteTerminatedString(Image.Endianness, command, false, bw);
												string response = ProcessString(m_Commands[i].ExpectedResponse);
												GenericBitConverter.WriteTerminatedString(Image.Endianness, response, false, bw);
										}
								}
						}
						else
						{
								GenericBitConverter.WriteUInt16(Image.Endianness, 0, bw);
						}
						base.WriteContent(bw, uidMapper);
				}

				/// <summary>
				/// From custom version 2 the mode byte is read after the CRC byte, matching
				/// WriteContent; no LengthOffset byte is stored.
				/// </summary>
				public override void ReadContent(BinaryReader br, uint sectionLength, bool strippedImage = false)
				{
						m_CrcAlgorithm = (SimpleParserCrc)GenericBitConverter.ReadUInt8(Image.Endianness, br);
						// Fields must be read in the order they were written; the mode is read
						// before any command because it selects how each payload is decoded.
						if (m_SectionCustomDataLikeVersion > 1)
						{
								m_Mode = (SimpleParserMode)GenericBitConverter.ReadUInt8(Image.Endianness, br);
						}
						ushort commandsCount = GenericBitConverter.ReadUInt16(Image.Endianness, br);
						if (m_Commands != null)
						{
								// Clearing first means a read replaces the list rather than
								// appending to it.
								m_Commands.Clear();
								for (int i = 0; i < commandsCount; i++)
								{
										SimpleParserCommandDefinition command = new SimpleParserCommandDefinition();
										command.Type = (SimpleParserCommandType)GenericBitConverter.ReadUInt8(Image.Endianness, br);
										command.Order = GenericBitConverter.ReadUInt8(Image.Endianness, br);
										if (m_SectionCustomDataLikeVersion > 1)
										{
												command.LengthOffset = 0;
												if (m_Mode == SimpleParserMode.Binary)
												{
														int commandLen = GenericBitConverter.ReadUInt8(Image.Endianness, br);
														command.Command = ConvertBinaryArrayToString(GenericBitConverter.ReadBytes(br, commandLen));
														commandLen = GenericBitConverter.ReadUInt8(Image.Endianness, br);
														command.ExpectedResponse = ConvertBinaryArrayToString(GenericBitConverter.ReadBytes(br, commandLen));
												}
												else
												{
														// Text payloads come back with real control
														// characters, because the escape expansion done in
														// WriteContent is not reversed.
														command.Command = GenericBitConverter.ReadTerminatedString(Image.Endianness, false, br);
														command.ExpectedResponse = GenericBitConverter.ReadTerminatedString(Image.Endianness, false, br);
												}
										}
										else
										{
												command.Command = GenericBitConverter.ReadTerminatedString(Image.Endianness, false, br);
												command.ExpectedResponse = GenericBitConverter.ReadTerminatedString(Image.Endianness, false, br);
										}
										m_Commands.Add(command);
								}
						}

						base.ReadContent(br, sectionLength, strippedImage);
				}

				public override DeviceAddress CreateDeviceAddress()
				{
						throw new System.NotImplementedException();
				}

				public override GroupAddress CreateGroupAddress(VariableGroup group)
				{
						throw new System.NotImplementedException();
				}

				public override VariableAddress CreateVariableAddress(VariableGroup group)
				{
						throw new System.NotImplementedException();
				}
		}
}
