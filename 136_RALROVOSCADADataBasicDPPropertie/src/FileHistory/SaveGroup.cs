/*
 * Collects a project's file history settings properties and, once per save period, records the
 * current value of each property they point to as a ValueRecord. KickSave_ReqFileHistoryEngineLock
 * is called over and over with the current time and returns null until the next save time is
 * reached. As the method names say, the caller must hold the engine's lock on this object.
 */
using RALROVO.Db.Server.Shared;
using RALROVO.SCADA.Data.BasicDPProperties.ValueProperties;
using RALROVO.SCADA.Shared;
using RALROVO.SCADA.Shared.Data;
using System;
using System.Collections.Generic;

namespace RALROVO.SCADA.Data.BasicDPProperties.FileHistory
{
	internal class SaveGroup
	{
		private TimeSpan m_SavePeriod;
		private DateTime m_NextSaveTime;
		private List<FileHistorySettingsValueProperty> m_ValuesToSave;

		public List<FileHistorySettingsValueProperty> ValuesToSave
		{
			get { return m_ValuesToSave; }
		}

		public SaveGroup(TimeSpan savePeriod)
		{
			m_SavePeriod = savePeriod;

			m_ValuesToSave = new List<FileHistorySettingsValueProperty>();

			// The first kick after construction therefore produces a batch at once.
			m_NextSaveTime = DateTime.UtcNow;
		}

		public void AddProperty_ReqFileHistoryEngineLock(FileHistorySettingsValueProperty valueProperty)
		{
			m_ValuesToSave.Add(valueProperty);
		}

		internal IEnumerable<ValueRecord> KickSave_ReqFileHistoryEngineLock(DateTime utcNow)
		{
			List<ValueRecord> records = null;

			if (utcNow >= m_NextSaveTime)
			{
				// When a round is due but no property gives a record, the result is an empty list,
				// not null.
				records = new List<ValueRecord>(100);
				// Advances by one period from the previous due time, not from utcNow. With a
				// 10-minute period due at 12:00, a kick at 12:00:00.3 saves and sets 12:10; after
				// a pause until 12:35, each following kick saves again until the due time passes
				// 12:35. A zero period makes every kick save.
				m_NextSaveTime = m_NextSaveTime.Add(m_SavePeriod);
				foreach (FileHistorySettingsValueProperty valueProperty in m_ValuesToSave)
				{
					ValueRecord record = CreateValueRecord(valueProperty, utcNow);
					if (record != null)
					{
						records.Add(record);
					}
				}
			}
			return records;
		}

		private ValueRecord CreateValueRecord(FileHistorySettingsValueProperty prop, DateTime utcNow)
		{
			ValueRecord record = null;
			try
			{
				FileHistorySettingsValue fileHistSettings = prop.GetTypedValue<FileHistorySettingsValue>();
				DPValueProperty settingsHistoryProperty = prop.ParentDataPoint.GetValueProperty(fileHistSettings.NameOfPropertyToStore);
				if (settingsHistoryProperty != null)
				{
					// A value is taken only when the target property's quality includes the Good
					// flag; double is tried before string, and any other type gives no record.
					if ((settingsHistoryProperty.GetAttributes().Quality & ValuePropertyQuality.Good) == ValuePropertyQuality.Good)
					{
						if (settingsHistoryProperty.CanGetType(typeof(double)))
						{
							record = new ValueRecord(utcNow, Convert.ToDouble(settingsHistoryProperty.GetValue()));
						}
						else if (settingsHistoryProperty.CanGetType(typeof(string)))
						{
							record = new ValueRecord(utcNow, Convert.ToString(settingsHistoryProperty.GetValue()));
						}
					}
				}
				if (record != null)
				{
					// GoodThrough equals the timestamp, Interval is the period in seconds, and the
					// settings' Id is the only key, which GetHistoryAsync later reads by.
					record.GoodThrough = record.UtcTimeStamp;
					record.Interval = m_SavePeriod.TotalSeconds;
					record.Keys = new KeyValuePair[] { new KeyValuePair(true, "Id", fileHistSettings.Id) };
				}
			}
			catch (Exception e)
			{
				// A failing property is traced and skipped, and the rest of the round goes on.
				record = null;
				ScadaServerTraceSource.Engine.TraceEvent(System.Diagnostics.TraceEventType.Error, 0,
					"CreateValueRecord problem: {0}", e);
			}
			return record;
		}
	}
}
