/*
 * Variable address for the simple parser driver. It holds how a received value is parsed (as
 * binary or by format string), the built-in type the value maps to and the keys that select it.
 * Write appends, after the base fields, the type byte, the parser type byte, a parser-specific
 * block and the key list, and Read consumes them in the same order. The Binary parameters and the
 * byte-order table come from setters, not the constructor, so they must be assigned before a
 * binary address is written or read.
 */
using System;
using System.Collections.Generic;
using System.IO;
using RALROVO.Core.Platforms;
using RALROVO.SharkPLC.ExecutableImage;

namespace RALROVO.SharkPLC.ExecutableImage.Communications.Drivers.Client.SimpleParser
{
	public class SimpleParserVariableAddress : VariableAddress
	{
		private string[] m_KeyValues = new string[0];

		private string m_FormatString = "";
		private VariableParserType m_ParserType;
		private byte m_KeysCount;
		private byte m_BuiltinTypeUid;
		private ushort m_MaxOffset;
		private byte[] m_MultiByteOrder;
		private IOBinaryParsingBaseParameters m_Binary;

		public IOBinaryParsingBaseParameters Binary
		{
				get { return m_Binary; }
				set { m_Binary = value; }
		}

		public string FormatString
		{
			get { return m_FormatString; }
			set { m_FormatString = value; }
		}

		public ushort MaxOffset
		{
			get { return m_MaxOffset; }
			set { m_MaxOffset = value; }
		}

	    public byte[] MultiByteOrder
	    {
	        get { return m_MultiByteOrder; }
	        set { m_MultiByteOrder = value; }
	    }


    /// <summary>
    /// Initializes a new instance of the SimpleParserVariableAddress class.
    /// </summary>
    public SimpleParserVariableAddress(VariableGroup group, FqNameAndOffset variableAndOffset, IEnumerable<string> userMappedVariables, byte builtInTypeUid, VariableParserType parserType, byte keysCount, string[] keyValues) : base(group, variableAndOffset, userMappedVariables)
		{
			m_ParserType = parserType;
			m_KeysCount = keysCount;
			m_KeyValues = keyValues;
	        m_BuiltinTypeUid = builtInTypeUid;
            m_MaxOffset = 0;
	    }

		public override void Write(BinaryWriter bw, UidMapper uidMapper, ImagePartSimpleInfo partInfo)
		{
			base.Write(bw, uidMapper, partInfo);

		    GenericBitConverter.WriteUInt8(Image.Endianness, m_BuiltinTypeUid, bw);
            GenericBitConverter.WriteUInt8(Image.Endianness, (byte)m_ParserType, bw);
			// Only Binary and String add a block; any other parser type writes nothing here, and
			// Read skips it the same way.
			switch (m_ParserType)
			{
					case VariableParserType.Binary:
							// m_Binary must be non-null here, and for built-in binary types
							// m_MultiByteOrder must be too.
							m_Binary.Write(Image.Endianness, bw);
							GenericBitConverter.WriteUInt16(Image.Endianness, m_MaxOffset, bw);
							// For built-in binary types the byte-order table is written without a
							// count, so the reader has to know its length from the type (the deploy's
							// table has 8 entries, as Read takes it).
							if (m_Binary.Type == IOBinaryParsingBaseParameters.VariableType.BuiltIn)
							{
									for (int i = 0; i < m_MultiByteOrder.Length; i++)
									{
											GenericBitConverter.WriteUInt8(Image.Endianness, m_MultiByteOrder[i], bw);
									}
							}
							break;
					case VariableParserType.String:
							// A null format string is written as empty, so the field is always
							// present for String parsers.
							if (m_FormatString != null)
							{
									GenericBitConverter.WriteTerminatedString(Image.Endianness, m_FormatString, false, bw);
							}
							else
							{
									GenericBitConverter.WriteTerminatedString(Image.Endianness, "", false, bw);
							}
							break;
			}

			// The key list uses the same layout as SimpleParserGroupAddress: a count byte, then
			// m_KeysCount terminated strings, with null keys written as empty. m_KeysCount must
			// not exceed the array length.
			if (m_KeyValues != null)
			{
				GenericBitConverter.WriteUInt8(Image.Endianness, m_KeysCount, bw);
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
				base.Read(br, partInfo);

				m_BuiltinTypeUid = GenericBitConverter.ReadUInt8(Image.Endianness, br);
				m_ParserType = (Client.SimpleParser.VariableParserType)GenericBitConverter.ReadUInt8(Image.Endianness, br);
				switch (m_ParserType)
				{
						case VariableParserType.Binary:
								// Reads into the existing m_Binary instance, so it must be
								// assigned before Read is called.
								m_Binary.Read(Image.Endianness, br);
								m_MaxOffset = GenericBitConverter.ReadUInt16(Image.Endianness, br);
								if (m_Binary.Type == IOBinaryParsingBaseParameters.VariableType.BuiltIn)
								{
										m_MultiByteOrder = GenericBitConverter.ReadBytes(br, 8);
								}
								break;
						case VariableParserType.String:
								m_FormatString = GenericBitConverter.ReadTerminatedString(Image.Endianness, false, br);
								break;
				}

				m_KeysCount = GenericBitConverter.ReadUInt8(Image.Endianness, br);
				// The key array is replaced by one sized to the stored count.
				m_KeyValues = new string[m_KeysCount];
				for (int i = 0; i < m_KeysCount; i++)
				{
						m_KeyValues[i] = GenericBitConverter.ReadTerminatedString(Image.Endianness, false, br);
				}
		}

		public override string ToString()
		{
				// Gives the parser type name, then " / ", then the format string.
				return m_ParserType.ToString() + " / " + m_FormatString;
		}
	}
}
