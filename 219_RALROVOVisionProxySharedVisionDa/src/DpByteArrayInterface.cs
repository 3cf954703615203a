/*
 * Byte array data point interface holding an identification number, a length and the bytes
 * themselves. The bytes are stored in an element as uppercase hex text, two digits per byte.
 * Length is serialized separately and is not checked against the array.
 */
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;
using System.Text;
using RALROVO.Core.Persistence.Serialization;

namespace RALROVO.Vision.Proxy.Shared.VisionDataModel
{
	[SerializationGuid("E1E2531F-5EDD-4041-BEFF-D90D67BDB83C")]
	public class DpByteArrayInterface : DpInterface
	{
		private uint m_Identification;
		private uint m_Length;
		private byte[] m_Value;
		public uint Identification
		{
			get
			{
				return m_Identification;
			}
			set
			{
				m_Identification = value;
			}
		}
		public uint Length
		{
			get
			{
				return m_Length;
			}
			set
			{
				m_Length = value;
			}
		}
		public byte[] Value
		{
			get
			{
				return m_Value;
			}
			set
			{
				m_Value = value;
			}
		}

		public override void ReadFrom(IReader reader)
		{
			base.ReadFrom(reader);
			m_Identification = reader.ReadValueAsAttribute("http://dev.vendor.example/vision-proxy", "identification", 0u);
			m_Length = reader.ReadValueAsAttribute("http://dev.vendor.example/vision-proxy", "length", 0u);
			string toConvert = reader.ReadValueAsElement("http://dev.vendor.example/vision-proxy", "array", "");
			m_Value = HexStringToByteArray(toConvert);
		}
		public override void WriteTo(IWriter writer)
		{
			base.WriteTo(writer);
			writer.WriteValueAsAttribute("http://dev.vendor.example/vision-proxy", "identification", m_Identification);
			writer.WriteValueAsAttribute("http://dev.vendor.example/vision-proxy", "length", m_Length);
			writer.WriteValueAsElement("http://dev.vendor.example/vision-proxy", "array", ByteArrayToHexString(m_Value));
		}

		/// <summary>
		/// Appends each byte using the format "X2" by default, so {0x0A, 0xFF} becomes "0AFF".
		/// toEncode must not be null, so Value has to be set before WriteTo.
		/// </summary>
		private string ByteArrayToHexString(byte[] toEncode, int minHexDigitsPerChar = 2)
		{
			StringBuilder stringBuilder = new StringBuilder();
			string format = string.Format("X{0}", minHexDigitsPerChar);
			for (int i = 0; i < toEncode.Length; i++)
			{
				stringBuilder.Append(toEncode[i].ToString(format));
			}
			return stringBuilder.ToString();
		}

		/// <summary>
		/// Parses two characters per byte, so "0AFF" yields {0x0A, 0xFF}. An odd trailing character
		/// is ignored and an empty string yields an empty array. A non-hex pair makes byte.Parse
		/// throw FormatException.
		/// </summary>
		private byte[] HexStringToByteArray(string hex)
		{
			byte[] bytes = new byte[hex.Length / 2];
			for (int i = 0; i < hex.Length / 2; i++)
			{
				bytes[i] = byte.Parse(hex.Substring(i * 2, 2), System.Globalization.NumberStyles.HexNumber);
			}
			return bytes;
		}
	}
}
