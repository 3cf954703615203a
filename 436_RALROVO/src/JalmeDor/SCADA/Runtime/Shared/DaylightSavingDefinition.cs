/*
 * Holds one year's two DST transition instants in UTC and writes them as a DaylightDefinition XML
 * element. Both times are stored as tick counts, each optionally preceded by a readable XML
 * comment. Comparison is by year only, so a list of definitions sorts chronologically.
 */
using System;
using System.Xml;

namespace RALROVO.JalmeDor.SCADA.Runtime.Shared {

	/// <summary>
	/// Description of transitions between daylight saving time and local time is held for one year.
	/// </summary>
	/// <remarks>The yearly values differ e.g. for the timezone CET/Prague.</remarks>
	public class DaylightSavingDefinition : IComparable {
		private int m_year;
		private DateTime m_utc_time_daylight_transition;
		private DateTime m_utc_time_standard_transition;

		public int Year {
			get { return m_year; }
			set { m_year = value; }
			}
		
		public DateTime UTCTimeDaylightTransition {
			get { return m_utc_time_daylight_transition; }
			set { m_utc_time_daylight_transition = value; }
			}

		public DateTime UTCTimeStandardTransition {
			get { return m_utc_time_standard_transition; }
			set { m_utc_time_standard_transition = value; }
			}

		public DaylightSavingDefinition (int year, DateTime daylight_transition_in_utc, DateTime standard_transition_in_utc) {
			Year = year;
			UTCTimeDaylightTransition = daylight_transition_in_utc;
			UTCTimeStandardTransition = standard_transition_in_utc;
			}

		internal void SaveToXML (XmlWriter writer, bool comments) {
			writer.WriteStartElement ("DaylightDefinition");
			
			writer.WriteElementString ("Year", XmlConvert.ToString (Year));
			// The comment uses the current culture's date format and is for readers only;
			// LoadDaylights skips it.
			if (comments) writer.WriteComment (string.Format ("Daylight time in UTC - {0}", UTCTimeDaylightTransition));
			// Ticks keep the value exact and culture-independent; LoadDaylights rebuilds the
			// DateTime from this Int64.
			writer.WriteElementString ("UTCDaylightTime", XmlConvert.ToString (UTCTimeDaylightTransition.Ticks));
			if (comments) writer.WriteComment (string.Format ("Standard time in UTC - {0}", UTCTimeStandardTransition));
			writer.WriteElementString ("UTCStandardTime", XmlConvert.ToString (UTCTimeStandardTransition.Ticks));

			writer.WriteEndElement ();
			}

		#region IComparable Members
		/// <summary>
		/// Orders by Year only, so equal years compare as 0. Any object that is not a
		/// DaylightSavingDefinition makes the cast throw.
		/// </summary>
		public int CompareTo(object obj) {
			return this.Year.CompareTo (((DaylightSavingDefinition) obj).Year);
			}
		#endregion
		}
	}
