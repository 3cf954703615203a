/*
 * Pairs a timestamp with a quality flag for a runtime value. It is built directly or from Unix
 * seconds, and serialised to XML elements named Time and Quality. LoadFromXML reads those back,
 * and also returns an optional Value element's text.
 */
using System;
using System.Xml;
using System.Globalization;


namespace RALROVO.JalmeDor.SCADA.Runtime.Shared.Data
{
	public struct RuntimeValueAttributes
	{
		public static readonly System.DateTime m_epoch_start = new DateTime(1970, 1, 1);

		public DateTime Time;
		public ValueQuality Quality;

		public RuntimeValueAttributes(DateTime time, ValueQuality quality)
		{
			Time = time;
			Quality = quality;
		}
		/// <summary>
		/// Counts seconds from 1970-01-01; for example, 86400 gives 1970-01-02 00:00:00. The Kind
		/// is Unspecified because the epoch is.
		/// </summary>
		public RuntimeValueAttributes(int seconds_from_1970, ValueQuality quality)
		{
			Time = m_epoch_start + TimeSpan.FromSeconds(seconds_from_1970);
			Quality = quality;
		}

		public static RuntimeValueAttributes NowAndGood
		{
			get
			{
				return new RuntimeValueAttributes(DateTime.UtcNow, ValueQuality.Good);
			}
		}
		public static RuntimeValueAttributes NowAndBad
		{
			get
			{
				return new RuntimeValueAttributes(DateTime.UtcNow, ValueQuality.Bad);
			}
		}

		public void SaveToXML(XmlWriter text_writer)
		{
			// Uses the same millisecond format that LoadFromXML parses, so times round-trip at
			// millisecond precision.
			text_writer.WriteElementString("Time", Time.ToString("yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture));
			text_writer.WriteElementString("Quality", Quality.ToString());
		}

		/// <summary>
		/// Mutates this struct in place, so it must be called on the variable itself, not on a
		/// copy. Elements that are empty or not recognised are skipped, and val stays null when
		/// there is no Value element.
		/// </summary>
		public void LoadFromXML(XmlReader node_reader, string enclosing_tag_name, out string val)
		{
			val = null;
			int start_depth = node_reader.Depth;
			while(Auxiliary.ReadAndMoveToContent(node_reader))
			{
				if (node_reader.NodeType == XmlNodeType.Element &&
					!node_reader.IsEmptyElement)
				{
					switch(node_reader.LocalName)
					{
						case "Time":
							Time = DateTime.ParseExact(node_reader.ReadString(), "yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture);
							break;
						case "Quality":
							Quality = (ValueQuality) Auxiliary.EnumParse(typeof(ValueQuality), node_reader.ReadString());
							break;
						case "Value":
							val = node_reader.ReadString();
							break;
					}
				}

				// Reading stops at the enclosing tag's end element at the starting depth;
				// otherwise it continues until the reader helper reports no more content.
				if (node_reader.Depth == start_depth &&
					node_reader.LocalName == enclosing_tag_name &&
					node_reader.NodeType == XmlNodeType.EndElement)
				{
					break;
				}
			}
		}
	}
}
