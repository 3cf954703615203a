/*
 * Converts between UTC and a zone's local time using a fixed base offset, a fixed daylight-saving
 * offset and per-year DST transition instants held in a table keyed by year. Definitions come from
 * the machine's current time zone for a range of years, or from XML read by LoadDaylights.
 * SaveToXML writes the same layout back, with times as tick counts. Every conversion looks up the
 * definition for the input's year; when none exists, it returns the input unchanged and sets
 * success to false.
 */
using System;
using System.IO;
using System.Text;
using System.Xml;
using System.Collections;

namespace RALROVO.JalmeDor.SCADA.Runtime.Shared {

	/// <summary>
	/// Holds the description of transformation between local time and UTC plus description of daylight saving time.
	/// </summary>
	/// <remarks>The class may hold defitions for several years.</remarks>
	public partial class TimeTransformations {
		public const int MIN_YEAR = 2006;
		public const int MAX_YEAR = 2025;

		private string m_name;
		private TimeSpan m_utc_offset;
		private TimeSpan m_daylight_saving_time_offset;
		/// <summary>
		/// Maps an int year to its DaylightSavingDefinition; AddDaylightDefinition keeps at most
		/// one entry per year.
		/// </summary>
		private Hashtable m_daylight_definitions;

		public string Name {
			get { return m_name; }
			set { m_name = value; }
			}
		
		public TimeSpan UTCOffset {
			get { return m_utc_offset; }
			set { m_utc_offset = value; }
			}
		
		public TimeSpan DaylightSavingTimeOffset {
			get { return m_daylight_saving_time_offset; }
			set { m_daylight_saving_time_offset = value; }
			}

		/// <summary>
		/// Builds a new list on every call, sorted by year through
		/// DaylightSavingDefinition.CompareTo; changing the list does not touch the table.
		/// </summary>
		public ArrayList SortedDefinitions {
			get { 
				ArrayList list = new ArrayList (m_daylight_definitions.Values);
				list.Sort ();
				return list;
				}
			}
		// ***** Static methods
		public static TimeTransformations CreateDefaultTransformation (int from_year, int to_year) {
			TimeTransformations transf = new TimeTransformations ("PCTimeZone");
			TimeZone current = TimeZone.CurrentTimeZone;

			for (int year = from_year; year <= to_year; year++) {
				System.Globalization.DaylightTime daylightChanges = current.GetDaylightChanges (year);

				// The base offset is read at the instant DST ends in that year, and the daylight
				// delta comes from the same year.
				transf.UTCOffset = current.GetUtcOffset (daylightChanges.End);
				transf.DaylightSavingTimeOffset = daylightChanges.Delta;
				// Local transition times are converted to UTC through the machine's current zone.
				transf.AddDaylightDefinition (new DaylightSavingDefinition (year, 
					daylightChanges.Start.ToUniversalTime (),
					daylightChanges.End.ToUniversalTime ()));
				}
			return transf;
			}

		/// <summary>
		/// Reads DaylightDefinition elements until the closing Daylights tag or the end of input.
		/// Each definition collects Year, UTCDaylightTime and UTCStandardTime. A value that fails
		/// to parse is ignored and keeps its default, and unknown child elements are passed over.
		/// </summary>
		private static void LoadDaylights (TimeTransformations trans, XmlReader def_node_reader) {
			while (Auxiliary.ReadAndMoveToContent (def_node_reader)) {
				// Self-closing elements carry no children and are skipped.
				if (def_node_reader.NodeType == XmlNodeType.Element && !def_node_reader.IsEmptyElement) {
					if (def_node_reader.LocalName == "DaylightDefinition") {

                        // Reset for each definition, so values never carry over from the previous
                        // element.
                        int year = 0;
                        DateTime utcStart = DateTime.MinValue, utcEnd = DateTime.MinValue;

                        while (Auxiliary.ReadAndMoveToContent(def_node_reader)) {
                            switch (def_node_reader.NodeType) {
                                case XmlNodeType.Element:
                                    if (!def_node_reader.IsEmptyElement) {
                                        switch (def_node_reader.LocalName) {
                                            case "Year":
                                                // ReadString gathers the element text; a malformed
                                                // number throws, and the catch keeps the earlier
                                                // value.
                                                try { year = XmlConvert.ToInt32(def_node_reader.ReadString()); }
                                                catch { }
                                                break;

                                            case "UTCDaylightTime":
                                                // The Int64 is a tick count, as
                                                // DaylightSavingDefinition.SaveToXML writes it; the
                                                // rebuilt DateTime has unspecified Kind.
                                                try { utcStart = new DateTime(XmlConvert.ToInt64(def_node_reader.ReadString())); }
                                                catch { }
                                                break;

                                            case "UTCStandardTime":
                                                try { utcEnd = new DateTime(XmlConvert.ToInt64(def_node_reader.ReadString())); }
                                                catch { }
                                                break;
                                        }
                                    }
                                    break;
                            }
                            // The closing DaylightDefinition tag ends this definition and returns
                            // control to the outer loop.
                            if (def_node_reader.LocalName == "DaylightDefinition" &&
                                def_node_reader.NodeType == XmlNodeType.EndElement) {
                                break;
                            }
                        } // while of next definition of year

                        // Zero and MinValue mark a missing or unreadable part, so a definition
                        // lacking any of the three is dropped. A repeated year keeps the first
                        // definition.
                        if (year != 0 && utcStart != DateTime.MinValue && utcEnd != DateTime.MinValue)
                            trans.AddDaylightDefinition(new DaylightSavingDefinition(year, utcStart, utcEnd));
				        }
                    }
                // Stops at the closing Daylights tag, leaving the reader positioned on it.
                if (def_node_reader.LocalName == "Daylights" &&
                    def_node_reader.NodeType == XmlNodeType.EndElement )
                    return;
				} // while of daylights
            }

		/// <summary>
		/// Opens the file read-only and disposes the stream whether parsing finishes or throws.
		/// </summary>
		public static TimeTransformations LoadFromXML (string file) {
			using (FileStream file_stream = new FileStream (file, FileMode.Open, FileAccess.Read)) {
				return LoadFromXML (file_stream);
				}
			}

		public static TimeTransformations LoadFromXML (Stream stream) {
			
            XmlReader match_def_xml_reader = null;

			try	{
                XmlTextReader text_reader = new XmlTextReader(stream);
                // A null resolver stops the reader from fetching external DTDs or entities
                // referenced by the document.
                text_reader.XmlResolver = null;
                match_def_xml_reader = text_reader;
				// Skips leading non-content nodes such as whitespace and comments, so parsing
				// starts at the root element.
				match_def_xml_reader.MoveToContent ();
				return LoadFromXML (match_def_xml_reader);
				}
			finally	{
				if (match_def_xml_reader != null)
					match_def_xml_reader.Close ();
				}
			}
				

		// ***** Auxiliary methods
		private bool AddDaylightDefinition (DaylightSavingDefinition definition) {
			// The first definition for a year wins; a duplicate returns false and leaves the table
			// unchanged.
			if (m_daylight_definitions.Contains (definition.Year) == false) {
				m_daylight_definitions.Add (definition.Year, definition); 
				return true;
				}
			return false;
			}

		/// <summary>
		/// Provides information whether in the utc_time the daylight time is used
		/// </summary>
		public bool IsDaylightTime (DateTime utc_time, out bool success) {
			// The Hashtable indexer yields null for an absent year, which gives success false and
			// a false result.
			DaylightSavingDefinition existing = m_daylight_definitions[utc_time.Year] as DaylightSavingDefinition;
			if (existing != null) {
				success = true;
				return IsDaylightTime (existing, utc_time);
				}
			else {
				success = false;
				return false;
				}
			}

		/// <summary>
		/// Equal transitions mean no DST that year. When the daylight transition comes first (for
		/// example March, then October), DST is the closed span between the two transitions. When
		/// it comes later (standard in April, daylight in October), DST is everything outside the
		/// span from standard to daylight, so 1 January counts as DST. Both ends are inclusive.
		/// </summary>
		private bool IsDaylightTime (DaylightSavingDefinition def, DateTime utc_time) {
			if (def.UTCTimeDaylightTransition == def.UTCTimeStandardTransition)
				return false;
			else if (def.UTCTimeDaylightTransition < def.UTCTimeStandardTransition)
				return utc_time >= def.UTCTimeDaylightTransition && utc_time <= def.UTCTimeStandardTransition;
			else
				return !(utc_time >= def.UTCTimeStandardTransition && utc_time <= def.UTCTimeDaylightTransition);
			}

		/// <summary>
		/// Provides conversion between UTC time for an GMT zone and local time.
		/// </summary>
		public DateTime GetLocalTime (DateTime utc_time, out bool success) {
			bool isDST;
			return GetLocalTime (utc_time, out isDST, out success);
			}

		/// <summary>
		/// Provides conversion between UTC time for an GMT zone and local time
		/// and simultaniously informs whether the time represented by utc_time
		/// is in the daylight saving time or not.
		/// </summary>
		public DateTime GetLocalTime (DateTime utc_time, out bool isDaylightSavingTime, out bool success) {
			// The year comes from the UTC input, which can differ from the local year around New
			// Year.
			DaylightSavingDefinition existing = m_daylight_definitions[utc_time.Year] as DaylightSavingDefinition;
			isDaylightSavingTime = false;
			if (existing != null) {
				// Example: with a base offset of +1 h and a DST offset of +1 h, a July UTC time of
				// 10:00 inside the DST span gives 12:00 local, with isDaylightSavingTime true.
				DateTime result = utc_time + m_utc_offset;
				if (IsDaylightTime (existing, utc_time))	{
					isDaylightSavingTime = true;
					result = result + m_daylight_saving_time_offset;
					}
				success = true;
				return result;
				}
			else {
				success = false;
				return utc_time;
				}
			}

		/// <summary>
		/// The year is read from the local time. The base offset is removed first, and the DST test
		/// runs on that intermediate value. For example, local 12:00 in July with offsets of +1 h
		/// and +1 h gives 11:00, which lies in DST, so 10:00 UTC is returned.
		/// </summary>
		public DateTime GetUtcTime (DateTime local_time, out bool success) {
			DaylightSavingDefinition existing = m_daylight_definitions[local_time.Year] as DaylightSavingDefinition;
			if (existing != null) {
				DateTime result = local_time - m_utc_offset;
				if (IsDaylightTime (existing, result))
					result = result - m_daylight_saving_time_offset;
				success = true;
				return result;
				}
			else {
				success = false;
				return local_time;
				}
			}

		/// <summary>
		/// Writes an indented UTF-8 document with readable comments; the finally block closes the
		/// file even if writing throws.
		/// </summary>
		public void SaveToXML (string file_name) {
			XmlTextWriter stream = null;

			try	{
				stream = new XmlTextWriter (file_name, Encoding.UTF8);
				stream.Formatting = Formatting.Indented;
				stream.WriteStartDocument ();
				
				SaveToXML (stream, true);

				stream.WriteEndDocument ();
				}
			finally {
				if (stream != null)
					stream.Close ();
				}
			}

		public void SaveToXML (XmlWriter writer, bool comments) {
			// The root element sits in a fixed namespace and carries a Version attribute and the
			// zone name. Both offsets follow as tick counts, then the Daylights list.
			writer.WriteStartElement ("TimeTransformationDefinition", @"http://schemas.example/xml/timezonedefinition");
			writer.WriteAttributeString ("Version", "1.0");
			writer.WriteAttributeString ("Name", m_name);
			if (comments) writer.WriteComment (string.Format ("Offset from the UTC time - {0}", m_utc_offset.ToString ()));
			writer.WriteElementString ("UTCOffset", XmlConvert.ToString (m_utc_offset.Ticks));
			if (comments) writer.WriteComment (string.Format ("Offset of the daylight saving time - {0}", m_daylight_saving_time_offset.ToString ()));
			writer.WriteElementString ("DaylightOffset", XmlConvert.ToString (m_daylight_saving_time_offset.Ticks));
			
			writer.WriteStartElement ("Daylights");
			// Definitions are written in ascending year order through SortedDefinitions.
			foreach (DaylightSavingDefinition definition in SortedDefinitions)
				definition.SaveToXML (writer, comments);
			writer.WriteEndElement ();

			writer.WriteEndElement ();
			}

		public override string ToString () {
			return m_name;
			}
		}
	}
