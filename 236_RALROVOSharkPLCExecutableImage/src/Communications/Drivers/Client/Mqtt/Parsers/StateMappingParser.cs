/*
 * Stores a parser that maps text keys to integer states, together with an output type, an
 * unknown-state flag, and prefix and suffix text. ReadContent and WriteContent must keep the same
 * field order: type, flags, entry count, all key lengths, all key UTF-8 bytes, all values, then
 * prefix and suffix.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using RALROVO.Core.Platforms;

namespace RALROVO.SharkPLC.ExecutableImage.Communications.Drivers.Client.Mqtt.Parsers
{
	public class StateMappingParser : IGenericParser
	{
		public override ParserType Type => ParserType.Mapping;

		public string[] Keys;

		public int[] Values;

		public string Prefix { get; set; }

		public string Suffix { get; set; }

		public bool HasUnknownState;

		public MappingType OutType;

		protected override void ReadContent(Endianness kind, BinaryReader br, ImagePartSimpleInfo partInfo)
		{
			// Read type
			OutType = (MappingType)GenericBitConverter.ReadUInt8(kind, br);
			byte Flags = GenericBitConverter.ReadUInt8(kind, br);
			// Only bit 0 of the flags byte is used; other bits are dropped on read and written as
			// zero.
			HasUnknownState = (Flags & 0x01) == 0x01;

			byte MapEntries = GenericBitConverter.ReadUInt8(kind, br);

			// These locals shadow the fields, so Keys and Values are replaced only after every
			// entry is read; OutType and HasUnknownState are already set if a later read throws.
			string[] Keys = MapEntries > 0 ? new string[MapEntries] : Array.Empty<string>();
			int[] Values = MapEntries > 0 ? new int[MapEntries] : Array.Empty<int>();

			if (MapEntries > 0)
			{
				ushort[] Lengths = new ushort[MapEntries];
				for (int i = 0; i < MapEntries; i++)
				{
					Lengths[i] = GenericBitConverter.ReadUInt16(kind, br);
				}

				for (int i = 0; i < MapEntries; i++)
				{
					byte[] KBytes = GenericBitConverter.ReadBytes(br, Lengths[i]);
					Keys[i] = Encoding.UTF8.GetString(KBytes);
				}

				for (int i = 0; i < MapEntries; i++)
				{
					Values[i] = GenericBitConverter.ReadInt32(kind, br);
				}
			}

			this.Keys = Keys;
			this.Values = Values;
			this.Prefix = ReadShortText(kind, br);
			this.Suffix = ReadShortText(kind, br);
		}

		protected override void WriteContent(Endianness kind, BinaryWriter bw, ImagePartSimpleInfo partInfo)
		{
			// Write type
			GenericBitConverter.WriteUInt8(kind, (byte)OutType, bw);
			byte Flags = (byte)(HasUnknownState ? 1 : 0);
			GenericBitConverter.WriteUInt8(kind, Flags, bw);

			string[] K = Keys ?? Array.Empty<string>();
			int[] V = Values ?? Array.Empty<int>();
			// The count is capped at 255 to fit one byte, and entries past the shorter array are
			// dropped; for example, 3 keys and 2 values write 2 entries.
			int MapEntries = Math.Min(255, Math.Min(K.Length, V.Length));

			GenericBitConverter.WriteUInt8(kind, (byte)MapEntries, bw);

			if (MapEntries > 0)
			{
				Memory<byte>[] KBytes = Keys.Select(k => Encoding.UTF8.GetBytes(k ?? string.Empty).AsMemory()).ToArray();

				for (int i = 0; i < MapEntries; i++)
				{
					// Keys over 65535 UTF-8 bytes are cut so their length fits a ushort, and the
					// cut may split a multi-byte character.
					if (KBytes[i].Length > 0xFFFF)
					{
						KBytes[i] = KBytes[i].Slice(0, 0xFFFF);
					}

					GenericBitConverter.WriteUInt16(kind, (ushort)KBytes[i].Length, bw);
				}

				for (int i = 0; i < MapEntries; i++)
				{
					GenericBitConverter.WriteBytes(KBytes[i], bw);
				}

				for (int i = 0; i < MapEntries; i++)
				{
					GenericBitConverter.WriteInt32(kind, Values[i], bw);
				}
			}

			WriteShortText(kind, Prefix, bw);
			WriteShortText(kind, Suffix, bw);
		}

	}
}
