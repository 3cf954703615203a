/*
 * Converts between the 4-byte Saia float layout and IEEE single floats, and defines a serializable
 * element address that pairs an Sbus data type with its binary parsing parameters. Both float
 * routines first shift the given offset by the parameters' DataOffset. The address also supplies
 * the TPG kind and transition counts that SbusParser uses to size and fill time-program telegrams.
 */
using System;
using System.Text;
using RALROVO.JalmeDor.RT2Com.Shared;
using RALROVO.Core.Persistence.Serialization;
using System.Runtime.InteropServices;

namespace RALROVO.JalmeDor.RT2Com.Drivers.BasicPack.Sbus
{
	public static class IOBinaryParsingExtension
	{
		/// <summary>
		/// Shared 4-byte scratch buffer used by every ParseSaiaFloat call. Each call overwrites it
		/// and then reads it back with BitConverter.ToSingle.
		/// </summary>
		static private readonly Byte[] m_FloatBuffer = new Byte[4];
		public static Single ParseSaiaFloat(this IOBinaryParsingBaseParameters ibp, Byte[] buffer, Int32 offset)
		{
			offset += ibp.DataOffset;
			// Konstantni casti
			var m1 = buffer[offset];
			// Saia bytes 1 and 2 are the low mantissa bytes. They are stored swapped into
			// positions 1 and 0, which is the little-endian order that BitConverter.ToSingle
			// reads.
			m_FloatBuffer[1] = buffer[offset + 1];
			m_FloatBuffer[0] = buffer[offset + 2];

			// Variabilni exponent
			var m2 = buffer[offset + 3];

			// The low 7 bits of byte 3 are the exponent, and 62 is added to it. For example, m2 =
			// 0x41 gives exp 127, so byte 3 becomes 63 plus the sign bit, and the lowest exponent
			// bit (1) moves into bit 7 of byte 2.
			var exp = (Byte)(m2 & 0x7F);

			exp += 62;
			// [31] 0
			// [29] <- [25] -> [17] -> [9]
			m_FloatBuffer[3] = (Byte)((exp >> 1) | (m2 & 0x80));
			// [30] <- [22] < [14] -> [6]
			// [7] -> [23]
			m_FloatBuffer[2] = (Byte)((m1 & 0x7F) | ((exp & 1) << 7));

			return BitConverter.ToSingle(m_FloatBuffer, 0);
		}

		public static void PlaceSaiaFloat(this IOBinaryParsingBaseParameters ibp, Object value, Byte[] buffer, Int32 offset)
		{
			offset += ibp.DataOffset;
			// Any value convertible to double is accepted and narrowed to Single. Index 3 of the
			// result is then read as sign and top exponent bits, as on a little-endian machine.
			var floatBytes = BitConverter.GetBytes((Single)Convert.ToDouble(value));

			// Konstantni casti
			buffer[offset + 2] = floatBytes[0];
			buffer[offset + 1] = floatBytes[1];

			var m1 = floatBytes[2];
			var m2 = floatBytes[3]; // Zde je exponent a znamenko

			// Variabilni exponent
			var exp = (Byte)((m2 << 1) | (m1 >> 7));

			exp -= 62;

			exp |= (Byte)(m2 & 0x80);

			buffer[offset + 3] = exp;

			// The lowest exponent bit has already gone into exp, so only the top 7 mantissa bits
			// remain for byte 0.
			buffer[offset] = (Byte)(m1 & 0x7F);
      
		}

	}

	[SerializationGuid("D9440EFF-204D-6CA3-4FD7-BE871B3AADAE")]
	public struct SbusElementAddress : IRalrovoSerializable
	{
		public SbusDataType DataType;
		internal IOBinaryParsingBaseParameters m_BinaryparsingParams;
		/// <summary>
		/// Wraps the internal field, which SbusParser reads directly when placing write values.
		/// </summary>
		public IOBinaryParsingBaseParameters BinaryparsingParams { get => m_BinaryparsingParams; set => m_BinaryparsingParams = value; }

		public Boolean IsTpgElement()
		{
			return DataType == SbusDataType.TPG_TwoTransitionsPerDay || DataType == SbusDataType.TPG_FourTransitionsPerDay;
		}

		/// <summary>
		/// Number of TPG transition values: transitions per day times seven days, so 14 or 28, and
		/// 0 for non-TPG types. Each value takes 4 bytes in a telegram.
		/// </summary>
		public Int32 GetTpgElementsCount()
		{
			switch (DataType)
			{
				case SbusDataType.TPG_TwoTransitionsPerDay:
					return 2 * 7;
				case SbusDataType.TPG_FourTransitionsPerDay:
					return 4 * 7;
				default:
					return 0;
			}
		}

    public void ReadFrom(IReader reader)
    {
      // The type is read from attribute t with BasicDataType passed as the default, and the
      // parameters from object iobp. WriteTo uses the same names and default, so values
      // round-trip.
      DataType = reader.ReadValueAsAttribute<SbusDataType>("http://dev.jalmedor.eu/rt2com", "t", SbusDataType.BasicDataType);
      m_BinaryparsingParams = reader.ReadObject<IOBinaryParsingBaseParameters>("http://dev.jalmedor.eu/rt2com", "iobp");
    }

    public void WriteTo(IWriter writer)
    {
      writer.WriteValueAsAttribute<SbusDataType>("http://dev.jalmedor.eu/rt2com", "t", DataType, SbusDataType.BasicDataType);
      writer.WriteObject("http://dev.jalmedor.eu/rt2com", "iobp", m_BinaryparsingParams);
    }

    public string DefaultName
    {
      get
      {
        return "sbusElmAddr";
      }
    }

    public Guid TypeId
    {
      get
      {
        return SerializationGuidAttribute.GetTypeGuid(GetType());
      }
    }
  }
}
