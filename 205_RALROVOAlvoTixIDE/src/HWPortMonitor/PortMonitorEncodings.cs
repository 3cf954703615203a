using System.Text;
using RALROVO.JalmeDor.SCADA.Runtime.Shared.Channels;

namespace RALROVO.AlvoTix.IDE.HWPortMonitor
{
	/// <summary>
	/// The port monitor's encodings: the raw bytes of a transfer shown as text or as numbers;
	/// formatted data and comments are text already and are shown as they are.
	/// </summary>
	public abstract class PortMonitorEncodingBase : IPortMonitorEncoding
	{
		protected abstract string Name { get; }
		public abstract string ID { get; }
		protected abstract string EncodeBytes(byte[] data, int offset, int length);

		public override string ToString() { return Name; }

		public string EncodeRawData(TransmittedDataDescription data)
		{
			return EncodeBytes(data.RawData, data.RawDataOffset, data.RawDataLength);
		}

		public string EncodeFormattedData(TransmittedDataDescription data) { return data.FormattedData; }
		public string EncodeComment(TransmittedDataDescription data) { return data.Comment; }
	}

	/// <summary>Bytes as text in a .NET encoding.</summary>
	public abstract class PortMonitorTextEncoding : PortMonitorEncodingBase
	{
		protected abstract Encoding TextEncoding { get; }
		protected override string EncodeBytes(byte[] data, int offset, int length)
		{
			return TextEncoding.GetString(data, offset, length);
		}
	}

	public class PortMonitorASCIIEncoding : PortMonitorTextEncoding
	{
		protected override string Name { get { return "ASCII"; } }
		public override string ID { get { return "ASCII"; } }
		protected override Encoding TextEncoding { get { return Encoding.Default; } }
	}

	/// <summary>ASCII of the low 7 bits (the parity bit of 7-bit lines cleared).</summary>
	public class PortMonitorASCIID7Encoding : PortMonitorEncodingBase
	{
		protected override string Name { get { return "ASCII (7 bits)"; } }
		public override string ID { get { return "ASCII_D7"; } }
		protected override string EncodeBytes(byte[] data, int offset, int length)
		{
			StringBuilder sb = new StringBuilder(length);
			for (int i = offset; i < offset + length; i++)
				sb.Append((char)(data[i] & 0x7F));
			return sb.ToString();
		}
	}

	public class PortMonitorUnicodeEncoding : PortMonitorTextEncoding
	{
		protected override string Name { get { return "Unicode"; } }
		public override string ID { get { return "UNICODE"; } }
		protected override Encoding TextEncoding { get { return Encoding.Unicode; } }
	}

	public class PortMonitorUTF8Encoding : PortMonitorTextEncoding
	{
		protected override string Name { get { return "UTF-8"; } }
		public override string ID { get { return "UTF8"; } }
		protected override Encoding TextEncoding { get { return Encoding.UTF8; } }
	}

	/// <summary>Each byte as two hex digits, space separated.</summary>
	public class PortMonitorHEXEncoding : PortMonitorEncodingBase
	{
		protected override string Name { get { return "HEX"; } }
		public override string ID { get { return "HEX"; } }
		protected override string EncodeBytes(byte[] data, int offset, int length)
		{
			StringBuilder sb = new StringBuilder(length * 3);
			for (int i = offset; i < offset + length; i++)
				sb.Append(data[i].ToString("X2")).Append(' ');
			return sb.ToString();
		}
	}

	/// <summary>Each byte as a decimal number, space separated.</summary>
	public class PortMonitorDECEncoding : PortMonitorEncodingBase
	{
		protected override string Name { get { return "DEC"; } }
		public override string ID { get { return "DEC"; } }
		protected override string EncodeBytes(byte[] data, int offset, int length)
		{
			StringBuilder sb = new StringBuilder(length * 4);
			for (int i = offset; i < offset + length; i++)
				sb.Append(data[i].ToString()).Append(' ');
			return sb.ToString();
		}
	}
}
