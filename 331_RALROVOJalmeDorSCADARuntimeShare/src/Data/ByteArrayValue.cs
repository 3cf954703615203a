/*
 * Carries an identifier together with a byte payload, and moves it to and from XML, a
 * BinaryReader/BinaryWriter, or a network stream. The binary layout is 16 bytes of Guid, then a
 * little-endian Int32 length, then that many bytes. Write produces this layout, and both Read and
 * ReadNonBlock consume it.
 */
using System;
using System.Xml;
using System.IO;
using System.Threading.Tasks;
using RALROVO.Core.Networking.Tcp.Server;
using RALROVO.AlvoTixProxy.Engine;
using RALROVO.Core.Platforms;

namespace RALROVO.JalmeDor.SCADA.Runtime.Shared.Data
{
	public struct ByteArrayValue
	{
		public System.Guid ArrayIdentification;
		public byte[] DataArray;

		/// <summary>
		/// Returns the default-initialised struct, so DataArray is null.
		/// </summary>
		public static ByteArrayValue Empty
		{
			get { return new ByteArrayValue(); }
		}

		public ByteArrayValue(Guid id, byte[] byte_array)
		{
			ArrayIdentification = id;
			DataArray = byte_array;
		}

		public static ByteArrayValue LoadFromXML(XmlNode node)
		{
			ByteArrayValue bv = new ByteArrayValue();

			// Child elements are matched by name and any others are ignored; if there is no Data
			// element, DataArray stays null.
			foreach(XmlNode child in node)
			{
				if (child.Name == "ID")
					bv.ArrayIdentification = new Guid(child.InnerText);

				if (child.Name == "Data")
					bv.DataArray = Convert.FromBase64String(child.InnerText);
			}

			return bv;
		}

		public void SaveToXML(XmlWriter writer)
		{
			writer.WriteElementString("ID", ArrayIdentification.ToString());

			// A null payload writes no Data element, which LoadFromXML turns back into a null
			// array.
			if (DataArray != null)
			{
				writer.WriteElementString("Data", Convert.ToBase64String(DataArray, 0, DataArray.Length));
			}
		}

		public static ByteArrayValue Read(BinaryReader reader)
		{
			ByteArrayValue val = new ByteArrayValue();

			val.ArrayIdentification = new Guid(reader.ReadBytes(16));

			int dataLength = reader.ReadInt32();
			// On a seekable stream the declared length is cut to what remains; for example, a
			// length of 100 with 40 bytes left reads 40 bytes. A negative length is not clamped
			// here.
			if (dataLength > 0 && reader.BaseStream.CanSeek)
			{
				long remaining = Math.Max(0L, reader.BaseStream.Length - reader.BaseStream.Position);
				dataLength = (int) Math.Min((long) dataLength, remaining);
			}
			val.DataArray = reader.ReadBytes(dataLength);

			return val;
		}
		
		public static async Task<ByteArrayValue> ReadNonBlock(IDataCommunicator dataCommunicator, MemoryStreamWithDifferentReadAndWritePosition stream)
		{
			// 20 bytes is the fixed header of 16 Guid bytes plus 4 length bytes; the payload is
			// awaited separately once its length is known.
			await Helpers.EnsureByteCount(dataCommunicator, stream, 20);

			ByteArrayValue val = new ByteArrayValue();
			val.ArrayIdentification = new Guid(GenericBitConverter.ReadBytes(stream, 16));

			int dataLength = GenericBitConverter.ReadInt32(Endianness.LittleEndian, stream);
			if (dataLength < 0)
			{
				throw new InvalidDataException("Byte array length must not be negative.");
			}
			await Helpers.EnsureByteCount(dataCommunicator, stream, dataLength);
			val.DataArray = GenericBitConverter.ReadBytes(stream, dataLength);

			return val;
		}

		public void Write(BinaryWriter writer)
		{
			writer.Write(ArrayIdentification.ToByteArray());
			// Null is written as length 0, so after a round trip through Read the payload comes
			// back as an empty array, not null.
			if (DataArray != null)
			{
				writer.Write(DataArray.Length);
				writer.Write(DataArray);
			}
			else
			{
				writer.Write(0);
			}
		}

	}
}
