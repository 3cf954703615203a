/*
 * Keeps an in-memory log of actions on alarm items (raised, re-raised, acknowledged, canceled,
 * reset), each stamped with the project time when it comes from the repository event handlers.
 * Every new entry first records its time on the alarm item, then trims the log to the configured
 * length, appends the record, updates a separate active-alarm list, and rewrites the whole log to
 * the XML file when a file name is set. Loading reads that XML back, finds each event's alarm by
 * variable GUID through the alarms controller and replays it through the same add path with its
 * saved time, so each replayed event also rewrites the file. The log can be shown in a ListView,
 * and helpers give a per-alarm state color and per-kind action times.
 */
namespace RALROVO.AlvoTix.Touchscreen
{
    using RALROVO.AlvoTix.AlarmsRepository.Runtime;
	using System;
	using System.Collections;
	using System.IO;
	using System.Xml;
	using System.Drawing;
	using System.Windows.Forms;

	/// <summary>
	/// Summary description for AlarmHistoryManipulation.
	/// </summary>
	public class AlarmsHistoryManipulation
	{
		/// <summary>
		/// One action on one alarm item at a given time; its fields are set only in the
		/// constructor.
		/// </summary>
		public class AlarmHistoryRecord
		{
			public enum AlarmActionKind
			{
				Raised,
				ReRaised,
				Acknowledged,
				Canceled,
				Reset,
				/// <summary>
				/// Returned by StringToAlarmActionKind for an unrecognized code;
				/// AlarmActionKindToString turns it into an empty string.
				/// </summary>
				None
			}//enum AlarmActionKind

			AlarmItem m_alarm_item;
			AlarmActionKind m_alarm_action_kind;
			DateTime m_time;

			public AlarmItem AlrItem
			{
				get
				{
					return m_alarm_item;
				}
			}
			public AlarmActionKind AlarmKind
			{
				get
				{
					return m_alarm_action_kind;
				}
			}
			public DateTime Time
			{
				get
				{
					return m_time;
				}
			}
			public AlarmHistoryRecord(AlarmItem item, AlarmActionKind kind, DateTime time)
			{
				m_alarm_item = item;
				m_alarm_action_kind = kind;
				m_time = time;
			}
		}//class AlarmHistoryRecord

		/// <summary>
		/// Maximum number of records kept in m_alarm_history; zero or a negative value disables
		/// trimming.
		/// </summary>
		private int m_history_length;
		/// <summary>
		/// An empty string turns off the save that follows each added record.
		/// </summary>
		private string m_alarm_history_file;

		AlarmsController m_alarms_controller;
		VisualsManipulation m_visuals_manipulation;

		/// <summary>
		/// AlarmHistoryRecord entries in the order they were added, oldest first; trimming removes
		/// from the front.
		/// </summary>
		private ArrayList m_alarm_history;
		/// <summary>
		/// Holds a record for each Raised or Acknowledged action, so an alarm that was raised and
		/// then acknowledged has two entries until it is reset.
		/// </summary>
		private ArrayList m_active_alarms;

		/// <summary>
		/// Constructor of AlarmsHistoryManipulation
		/// </summary>
		/// <param name="alarms_controller"></param>
		/// <param name="visuals_manipulation"> provides project time</param>
		public AlarmsHistoryManipulation(AlarmsController alarms_controller, VisualsManipulation visuals_manipulation, int history_length, string alarm_history_file)
		{
			m_alarms_controller = alarms_controller;
			m_visuals_manipulation = visuals_manipulation;
			m_history_length = history_length;
			m_alarm_history_file = alarm_history_file;

			m_alarm_history = new ArrayList();
			m_active_alarms = new ArrayList();
		}

		/// <summary>
		/// Fills ListView with alarms history
		/// </summary>
		/// <param name="alarm_history_view"></param>
		public void FillAlarmsHistory(ListView alarm_history_view)
		{
			// Clearing first makes repeated calls rebuild the view instead of appending
			// duplicates.
			alarm_history_view.Items.Clear();

			foreach (AlarmHistoryRecord item in m_alarm_history)
			{
				ListViewItem lvi = new ListViewItem(item.Time.ToString("yyyy/MM/dd HH:mm:ss"));
				lvi.SubItems.Add(AlarmActionKindToString(item.AlarmKind));
				lvi.SubItems.Add((item.AlrItem.UserDescription != "") ?
					item.AlrItem.UserDescription : item.AlrItem.Variable.Name);
				// The Tag keeps the AlarmItem so code handling the view's selection can reach the
				// alarm itself.
				lvi.Tag = item.AlrItem;
				alarm_history_view.Items.Add(lvi);
			}//foreach
		}//FillAlarmsHistory

		/// <summary>
		/// Adds alarm history to internal array
		/// </summary>
		/// <param name="alr_item"></param>
		/// <param name="kind"></param>
		private void AddAlarmToHistory(AlarmItem alr_item, AlarmHistoryRecord.AlarmActionKind kind)
		{
            // Live events are stamped with the project time from the visuals manipulation, not
            // with the system clock.
            AddAlarmToHistory(alr_item, kind, m_visuals_manipulation.ProjectTime);
		}//AddAlarmToHistory

        /// <summary>
        /// Special method for LoadAlarmsHistory (use time saved in file)
        /// </summary>
        /// <param name="alr_item">alarm item</param>
        /// <param name="kind"></param>
        /// <param name="time">replaces m_visuals_manipulation.ProjectTime for time specified</param>
        private void AddAlarmToHistory(AlarmItem alr_item, AlarmHistoryRecord.AlarmActionKind kind, DateTime time)
        {
			if (alr_item != null)
			{
				// Stores the time on the item so GetAlarmActionTime can return the latest time of
				// each kind; None leaves the item unchanged.
				switch (kind)
				{
					case AlarmHistoryRecord.AlarmActionKind.Raised:
						alr_item.TimeRaised = time;
						break;
					case AlarmHistoryRecord.AlarmActionKind.ReRaised:
						alr_item.TimeReRaised = time;
						break;
					case AlarmHistoryRecord.AlarmActionKind.Acknowledged:
						alr_item.TimeAcknowledged = time;
						break;
					case AlarmHistoryRecord.AlarmActionKind.Canceled:
						alr_item.TimeCanceled = time;
						break;
					case AlarmHistoryRecord.AlarmActionKind.Reset:
						alr_item.TimeReset = time;
						break;
				}//switch
			}//if (alr_item != null)

			//Correct history length
			if (m_history_length > 0 && m_alarm_history.Count >= m_history_length)
			{
				// Leaves room for exactly one new record: with length 100 and 100 records it
				// removes 1, and if the length was lowered to 100 while 150 are held it removes
				// 51, leaving 99 before the Add.
				m_alarm_history.RemoveRange(0, m_alarm_history.Count - (m_history_length - 1));
			}//if (m_alarm_history.Count >= m_history_length)

			m_alarm_history.Add(new AlarmHistoryRecord(alr_item, kind, time));
			CheckActiveAlarms(alr_item, kind, time);

			//File save
			if (m_alarm_history_file != "")
				SaveAlarmsHistory(m_alarm_history_file);
		}//AddAlarmToHistory(AlarmItem alr_item, AlarmHistoryRecord.AlarmActionKind kind, DateTime time)

		/// <summary>
		/// Only Raised, Acknowledged and Reset change the list; ReRaised and Canceled are ignored
		/// here.
		/// </summary>
		private void CheckActiveAlarms(AlarmItem alarm_item, AlarmHistoryRecord.AlarmActionKind kind, DateTime time)
		{
            //Adding new active alarm
            if (kind == AlarmHistoryRecord.AlarmActionKind.Raised || kind == AlarmHistoryRecord.AlarmActionKind.Acknowledged)
				m_active_alarms.Add(new AlarmHistoryRecord(alarm_item, kind, time));

			//Removing reset alarm
			if (kind == AlarmHistoryRecord.AlarmActionKind.Reset)
			{
				// Matches are collected first because removing from an ArrayList while enumerating
				// it with foreach throws InvalidOperationException.
				ArrayList items_to_remove = new ArrayList();
				foreach (AlarmHistoryRecord alarm in m_active_alarms)
				{
					// Matches by reference, so only records holding this same AlarmItem instance
					// are removed.
					if (alarm.AlrItem == alarm_item)
						items_to_remove.Add(alarm);
				}//foreach (AlarmHistoryRecord alarm in m_active_alarms)
                foreach (AlarmHistoryRecord alarm in items_to_remove)
					m_active_alarms.Remove(alarm);
			}//if (kind == AlarmHistoryRecord.AlarmActionKind.Reset)
		}//CheckActiveAlarms

		/// <summary>
		/// Picks the color from bits of the variable's Int64 value, testing 256 first, then 512,
		/// then 1024; for example 768 (256 + 512) gives red. A null item, a zero value or none of
		/// these bits gives black.
		/// </summary>
		public Color GetAlarmStateColor(AlarmItem alarm_item)
		{
			if (alarm_item != null)
			{
				Int64 val = alarm_item.Variable.GetInt64Value();
				if (val != 0)
				{
					if ((val & 256L) > 0)
						return Color.Red;
					if ((val & 512L) > 0)
						return Color.Pink;
					if ((val & 1024L) > 0)
						return Color.Blue;
				}//if
			}//if
			return Color.Black;
		}//GetAlarmStateColor

		public DateTime GetAlarmActionTime(AlarmItem alarm_item, AlarmHistoryRecord.AlarmActionKind alarm_action_kind)
		{
			if (alarm_item != null)
			{
				switch (alarm_action_kind)
				{
					case AlarmHistoryRecord.AlarmActionKind.Raised:
						return alarm_item.TimeRaised;
					case AlarmHistoryRecord.AlarmActionKind.ReRaised:
						return alarm_item.TimeReRaised;
					case AlarmHistoryRecord.AlarmActionKind.Acknowledged:
						return alarm_item.TimeAcknowledged;
					case AlarmHistoryRecord.AlarmActionKind.Canceled:
						return alarm_item.TimeCanceled;
					case AlarmHistoryRecord.AlarmActionKind.Reset:
						return alarm_item.TimeReset;
				}//switch
			}//if (alarm_item != null)
			// MinValue stands for "no such action recorded"; GetAlarmActionTimeString turns it
			// into an empty string.
			return DateTime.MinValue;
		}//GetAlarmActionTime
        public string GetAlarmActionTimeString(AlarmItem alarm_item, AlarmHistoryRecord.AlarmActionKind alarm_action_kind)
        {
            DateTime time = GetAlarmActionTime(alarm_item, alarm_action_kind);
            if (time != DateTime.MinValue)
                return time.ToString("yyyy/MM/dd HH:mm:ss");
            else
                return "";
        }

		/// <summary>
		/// These codes appear both in the ListView column and in the Kind attribute of the XML
		/// file; StringToAlarmActionKind is the reverse mapping.
		/// </summary>
		private string AlarmActionKindToString(AlarmHistoryRecord.AlarmActionKind kind)
		{
			switch (kind)
			{
				case AlarmHistoryRecord.AlarmActionKind.Raised:
					return "ALR";
				case AlarmHistoryRecord.AlarmActionKind.ReRaised:
					return "RALR";
				case AlarmHistoryRecord.AlarmActionKind.Acknowledged:
					return "ACK";
				case AlarmHistoryRecord.AlarmActionKind.Canceled:
					return "RTN";
				case AlarmHistoryRecord.AlarmActionKind.Reset:
					return "RST";
				default:
					return "";
			}//switch (kind)
		}//AlarmActionKindToString

		/// <summary>
		/// Unknown codes give None, and such events are still added to the history on load.
		/// </summary>
		private AlarmHistoryRecord.AlarmActionKind StringToAlarmActionKind(string kind)
		{
			switch (kind)
			{
				case "ALR":
					return AlarmHistoryRecord.AlarmActionKind.Raised;
				case "RALR":
					return AlarmHistoryRecord.AlarmActionKind.ReRaised;
				case "ACK":
					return AlarmHistoryRecord.AlarmActionKind.Acknowledged;
				case "RTN":
					return AlarmHistoryRecord.AlarmActionKind.Canceled;
				case "RST":
					return AlarmHistoryRecord.AlarmActionKind.Reset;
				default:
					return AlarmHistoryRecord.AlarmActionKind.None;
			}//switch (kind)
		}//StringToAlarmActionKind

		/// <summary>
		/// Saves alarms history to XML file
		/// </summary>
		/// <param name="file_name"></param>
		public void SaveAlarmsHistory(string file_name)
		{
			// Any failure while writing is swallowed, so adding a record never throws because of
			// the file.
			try
			{
				XmlTextWriter tw = new XmlTextWriter(file_name, System.Text.Encoding.UTF8);
				tw.Formatting = Formatting.Indented;

				//Prolog
				tw.WriteStartDocument();
				tw.WriteStartElement("TouchscreenAlarmHistory");

				foreach (AlarmHistoryRecord item in m_alarm_history)
				{
					tw.WriteStartElement("AlarmEvent");
					// XmlConvert output is read back by XmlConvert.ToDateTime in
					// LoadAlarmsHistory.
					tw.WriteAttributeString("Time", XmlConvert.ToString(item.Time));
					tw.WriteAttributeString("Kind", AlarmActionKindToString(item.AlarmKind));
					tw.WriteAttributeString("Description",
						(item.AlrItem.UserDescription != "") ?
						item.AlrItem.UserDescription : item.AlrItem.Variable.Name);
					// The GUID is what loading uses to find the alarm again; Description is
					// written for readers but is not used on load.
					tw.WriteAttributeString("VariableGUID", XmlConvert.ToString(item.AlrItem.Variable.GUID));
					tw.WriteEndElement();
				}//foreach
				tw.WriteEndElement();
				tw.WriteEndDocument();
				tw.Close();
			}//try
			catch {}
		}//SaveAlarmsHistory

		public void LoadAlarmsHistory()
		{
			LoadAlarmsHistory(m_alarm_history_file);
		}
		/// <summary>
		/// Loads alarms history from XML file
		/// </summary>
		/// <param name="file_name"></param>
		public void LoadAlarmsHistory(string file_name)
		{
			// Without a controller or without the file this does nothing; when it runs, records
			// are appended to any history already held instead of replacing it.
			if (m_alarms_controller != null && File.Exists(file_name))
			{
				XmlDocument doc = new XmlDocument();
				// A null resolver stops the document from fetching external resources such as DTDs
				// while it loads.
				doc.XmlResolver = null;
				try
				{
					doc.Load(file_name);
					XmlNode alarm_history = doc.DocumentElement;
					AlarmItem alarm;

					foreach (XmlNode alarm_event in alarm_history.ChildNodes)
					{
						// Elements that lack any of the four attributes are skipped, even though
						// Description is never read.
						if (alarm_event.LocalName == "AlarmEvent" &&
							alarm_event.Attributes["Time"] != null &&
							alarm_event.Attributes["Kind"] != null &&
							alarm_event.Attributes["Description"] != null &&
							alarm_event.Attributes["VariableGUID"] != null)
						{
							alarm = m_alarms_controller.GetAlarmItem(XmlConvert.ToGuid(alarm_event.Attributes["VariableGUID"].Value));
							// Events whose GUID no longer maps to an alarm are dropped. A
							// malformed GUID or time throws into the catch, which ends the load
							// but keeps the events already added.
							if (alarm != null)
								AddAlarmToHistory(alarm, StringToAlarmActionKind(alarm_event.Attributes["Kind"].Value), XmlConvert.ToDateTime(alarm_event.Attributes["Time"].Value));
						}//if
					}//foreach
				}//try
				catch {}
			}//if
		}//LoadAlarmsHistory

		#region Event handling from AlarmsRepository

		/// <summary>
		/// Listening for AlarmsRepository events
		/// </summary>
		internal void AlarmRaised(AlarmItem item)
		{
            // Each handler records its kind with the current project time through the shared add
            // path.
            AddAlarmToHistory(item, AlarmHistoryRecord.AlarmActionKind.Raised);
		}
		internal void AlarmReRaised(AlarmItem item)
		{
            AddAlarmToHistory(item, AlarmHistoryRecord.AlarmActionKind.ReRaised);
		}
		internal void AlarmAcknowledged(AlarmItem item)
		{
            AddAlarmToHistory(item, AlarmHistoryRecord.AlarmActionKind.Acknowledged);
		}
		internal void AlarmReset(AlarmItem item)
		{
            AddAlarmToHistory(item, AlarmHistoryRecord.AlarmActionKind.Reset);
		}
		internal void AlarmCanceled(AlarmItem item)
		{
            AddAlarmToHistory(item, AlarmHistoryRecord.AlarmActionKind.Canceled);
		}
		#endregion
	}//class AlarmsHistoryManipulation
}//namespace
