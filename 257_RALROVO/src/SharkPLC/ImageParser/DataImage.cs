/*
 * Reads a stream of variable data records and keeps one decoded value per variable section. Values
 * can be found by section, or by UID through the owning Image. Parse fills Values and the lookup
 * map together via AddValue, and Format prints the map as name=value lines.
 */
using RALROVO.Core.Platforms;

using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace RALROVO.SharkPLC.ImageParser
{
	/// <summary>
	/// Wrapper class for Data binary image
	/// </summary>
	public class DataImage
	{
		/// <summary>
		/// Three uint fields make up the 12-byte header: variable UID, data length and repeat
		/// count.
		/// </summary>
		private const int HEADER_LENGTH = sizeof(uint) + sizeof(uint) + sizeof(uint);

		public Image Image { get; set; }

		public IList<Value> Values { get; private set; }

		private DataImage(Image image)
		{
			Image = image;
			Values = new List<Value>();
		}

		internal void AddValue(VariableSection section, Value val)
		{
			Values.Add(val);
			// Dictionary.Add throws on a second value for the same section, and Parse wraps that
			// in ApplicationException.
			m_Uid2ValMap.Add(section, val);
		}

		private Dictionary<VariableSection, Value> m_Uid2ValMap = new Dictionary<VariableSection, Value>();

		public bool ContainsValueForVar(VariableSection var) { return m_Uid2ValMap.ContainsKey(var); }
		public Value GetValueForVar(VariableSection var) { return m_Uid2ValMap[var]; }
		/// <summary>
		/// Returns the default Value, rather than throwing, when the section has no entry.
		/// </summary>
		public Value TryGetValueForVar(VariableSection var) { m_Uid2ValMap.TryGetValue(var, out var ret); return ret; }

		public bool ContainsValueForVar(UInt32 varuid)
		{
			var @var = (VariableSection)Image.GetSectionForUID(varuid);
			return m_Uid2ValMap.ContainsKey(@var);
		}
		public Value GetValueForVar(UInt32 varuid)
		{
			var @var = (VariableSection)Image.GetSectionForUID(varuid);
			return m_Uid2ValMap[@var];
		}
		public Value TryGetValueForVar(UInt32 varuid)
		{
			var @var = (VariableSection)Image.GetSectionForUID(varuid);
			return TryGetValueForVar(@var);
		}

		/// <summary>
		/// Parses data image header and data itself using standard format
		/// </summary>
		/// <param name="image">Image to use in the retrieval of variables</param>
		/// <param name="data">Input data stream</param>
		/// <returns>Loaded data</returns>
		/// <exception cref="ApplicationException">An error occured while reading data, details are included in InnerException</exception>
		public static DataImage Parse(Image image, BinaryReader data)
		{
			try {
				var ret = new DataImage(image);
				var header = new byte[HEADER_LENGTH];
				// The loop stops once fewer than 12 header bytes are read. Header fields are
				// decoded with BitConverter in the machine's byte order, while the block is parsed
				// as little-endian.
				while (data.Read(header, 0, HEADER_LENGTH) >= HEADER_LENGTH) {
					uint varuid = BitConverter.ToUInt32(header, 0);
					uint datasect = BitConverter.ToUInt32(header, 4);
					uint repeatcnt = BitConverter.ToUInt32(header, 8);

					var var = (VariableSection)image.GetSectionForUID(varuid);
					var block = data.ReadBytes((int)datasect);

					// The block is consumed either way, so the stream stays aligned on the next
					// header even when the block is not decoded.
					if (datasect >= var.Type.Size) {
						// Don't parse names and empty values
						var.Type.ParseData(Endianness.Little, block, 0, out var parsed);
						ret.AddValue(var, parsed);
					}
					// Skip repeats
					for (int i = 1; i < (long)repeatcnt; i++) {
						// Repeated blocks are read and discarded; a repeat count of 0 or 1 reads
						// none.
						data.ReadBytes((int)datasect);
					}
				}
				return ret;
			} catch (Exception ex) {
				throw new ApplicationException("An exception occured during parsing of data", ex);
			}
		}

		public string Format()
		{
			var builder = new StringBuilder();
			foreach (var key in m_Uid2ValMap.Keys) {
				builder.Append(key.Name);
				builder.Append('=');
				builder.AppendLine(m_Uid2ValMap[key].Format());
			}
			return builder.ToString();
		}
	}
}
