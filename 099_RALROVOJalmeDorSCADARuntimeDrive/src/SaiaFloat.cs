/*
 * Converts 32-bit floats between the SAIA four-byte layout and IEEE single precision. In the SAIA
 * layout the fourth byte holds the sign bit and a 7-bit exponent equal to the IEEE exponent minus
 * 62. The first byte holds the top 7 mantissa bits, and the second and third bytes hold the middle
 * and low mantissa bytes. For example, 1.0f, with IEEE exponent 127, maps to 00 00 00 41 and back.
 * Both directions reuse static four-byte scratch buffers on every call rather than allocating new
 * ones.
 */
using System;

namespace RALROVO.JalmeDor.SCADA.Runtime.Drivers.SBus
{
	internal static class SaiaFloat
	{

		#region SAIA to C# functions

    static byte[] m_FloatConversionBuffer = new byte[4];

		public static float ToIEEFloat(byte[] saiaBuffer, int startIndex)
		{
			byte exp_sign = saiaBuffer[startIndex];
			m_FloatConversionBuffer[1] = saiaBuffer[startIndex + 1];
			m_FloatConversionBuffer[0] = saiaBuffer[startIndex + 2];
			byte mant = saiaBuffer[startIndex + 3];

			// The exponent is rebuilt as those 7 bits plus 62, and its low bit lands in bit 7 of
			// the third IEEE byte.
			byte exp = (byte)(mant & 0x7f);
			exp += 62;
			m_FloatConversionBuffer[3] = (byte)((((mant & 0x80)) | (exp >> 1)));
			m_FloatConversionBuffer[2] = (byte)((((exp << 7) | (exp_sign & 0x7f))));

			if (BitConverter.IsLittleEndian)
				return BitConverter.ToSingle(m_FloatConversionBuffer, 0);
			else
			{
				//u bigendian systemu je cislo ulozen v poradi 3,2,1,0, tak to da nejak dohromady
				m_TmpBuffer[0] = m_FloatConversionBuffer[3];
				m_TmpBuffer[1] = m_FloatConversionBuffer[2];
				m_TmpBuffer[2] = m_FloatConversionBuffer[1];
				m_TmpBuffer[3] = m_FloatConversionBuffer[0];
				return BitConverter.ToSingle(m_TmpBuffer, 0);
			}
		}
		#endregion //SAIA to C# functions


		#region C# to SAIA functions

    static byte[] m_TmpBuffer = new byte[4];

		public static void FromIEEFloat(float value, byte[] buffer, int index)
		{
			byte[] c = BitConverter.GetBytes(value);
			// Puts the GetBytes output into little-endian order before the fields are split.
			if (BitConverter.IsLittleEndian)
			{
				m_TmpBuffer[0] = c[0];
				m_TmpBuffer[1] = c[1];
				m_TmpBuffer[2] = c[2];
				m_TmpBuffer[3] = c[3];
			}
			else
			{
				//u bigendian systemu je cislo ulozen v poradi 3,2,1,0, tak to da nejak dohromady
				m_TmpBuffer[0] = c[3];
				m_TmpBuffer[1] = c[2];
				m_TmpBuffer[2] = c[1];
				m_TmpBuffer[3] = c[0];
			}

			buffer[index + 2] = m_TmpBuffer[0];
			buffer[index + 1] = m_TmpBuffer[1];

			byte exp_lo = m_TmpBuffer[2];
			byte exp_hi = m_TmpBuffer[3];

			byte exp = (byte)((exp_hi << 1) | (exp_lo >> 7));
			exp -= 62;

			exp |= (byte)(exp_hi & 0x80);
			buffer[index + 3] = exp;
			buffer[index] = (byte)(exp_lo & 127);

		}

		#endregion //C# to SAIA functions

	}
}
