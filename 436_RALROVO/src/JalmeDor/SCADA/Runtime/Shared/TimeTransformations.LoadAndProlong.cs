using System;
using System.Collections;
using System.Xml;

namespace RALROVO.JalmeDor.SCADA.Runtime.Shared {

	public partial class TimeTransformations {
		public TimeTransformations (string name) {
			m_name = name;
			m_daylight_definitions = new Hashtable ();
			}

		/// <summary>
		/// Reads what SaveToXML(XmlWriter, bool) writes; the reader stands on the
		/// TimeTransformationDefinition element and is left on its end tag.
		/// </summary>
		public static TimeTransformations LoadFromXML (XmlReader reader) {
			TimeTransformations trans = new TimeTransformations (Auxiliary.StringFromXMLAttribute (reader, "Name"));
			while (Auxiliary.ReadAndMoveToContent (reader)) {
				if (reader.NodeType == XmlNodeType.Element && !reader.IsEmptyElement) {
					switch (reader.LocalName) {
						case "UTCOffset":
							trans.UTCOffset = new TimeSpan (XmlConvert.ToInt64 (reader.ReadString ()));
							break;
						case "DaylightOffset":
							trans.DaylightSavingTimeOffset = new TimeSpan (XmlConvert.ToInt64 (reader.ReadString ()));
							break;
						case "Daylights":
							LoadDaylights (trans, reader);
							break;
						}
					}
				if (reader.LocalName == "TimeTransformationDefinition" && reader.NodeType == XmlNodeType.EndElement)
					break;
				}
			return trans;
			}

		/// <summary>
		/// Gives transformations holding a daylight definition for every year from from_year to
		/// to_year: a year the table lacks is taken from this computer's time zone.
		/// </summary>
		public static TimeTransformations CheckAndProlongTransformation (TimeTransformations transformations, int from_year, int to_year, bool from_local_time_zone) {
			for (int year = from_year; year <= to_year && from_local_time_zone; year++) {
				if (!transformations.m_daylight_definitions.Contains (year))
					transformations.AddDaylightDefinition ((DaylightSavingDefinition) CreateDefaultTransformation (year, year).m_daylight_definitions[year]);
				}
			return transformations;
			}
		}
	}
