/*
 * Periodically turns the current values of data point properties into time-stamped records for
 * storage, and defines serializable casts that change a record's value type in place.
 * SaveItemParameters binds a settings property to the property it names. SaveGroup holds such
 * bindings under one save period. When FillValueQueue is called at or after the due time, it
 * builds a ValueRecord for each binding and enqueues it into a queue owned by the caller, under
 * that queue's lock. SimpleTypeCast picks a conversion from a static table whenever
 * DestinationType is set, and ModifyRecord applies that conversion.
 */
using System;
using System.Collections.Generic;
using RALROVO.Core.Persistence.Serialization;
using RALROVO.Db.Server.Shared;
using RALROVO.SCADA.Shared.Data;
using RALROVO.SCADA.Data.BasicDPProperties.ValueProperties;
using RALROVO.SCADA.Data.BasicDPProperties;
using RALROVO.SCADA.Data.BasicDPProperties.TorsaRix;
using Microsoft.Extensions.Logging;

namespace RALROVO.SCADA.Data.BasicDPProperties.TorsaRix
{
	#region -- struct SaveItemParameters -----------------------------------------
	/// <summary>
	/// Structure containing variable saving parameters.
	/// </summary>
	internal struct SaveItemParameters
	{
		/// <summary>
		/// Value property describing how to save certain value property
		/// </summary>
		public TorsaRixSettingsValueProperty TorsaRixSettingsValueProperty;

		/// <summary>
		/// Value of settings property.
		/// </summary>
		public TorsaRixSettingsValue TorsaRixSettings;

		/// <summary>
		/// Property that sould be saved.
		/// </summary>
		public DPValueProperty PropertyToSave;

		/// <summary>
		/// Construct structure.
		/// </summary>
		/// <param name="torsaRixSettingsValueProperty">Set TorsaRixSettingsValueProperty</param>
		public SaveItemParameters(TorsaRixSettingsValueProperty torsaRixSettingsValueProperty)
		{
			TorsaRixSettingsValueProperty = torsaRixSettingsValueProperty;
			// Settings and the target property are read once here, so the struct holds a snapshot
			// taken when the property was added.
			TorsaRixSettings = torsaRixSettingsValueProperty.GetTypedValue<TorsaRixSettingsValue>();
			if (!string.IsNullOrEmpty(TorsaRixSettings.NameOfPropertyToStore))
				PropertyToSave = torsaRixSettingsValueProperty.ParentDataPoint.ValueProperties[TorsaRixSettings.NameOfPropertyToStore];
			else
				PropertyToSave = null;
		}
	}
	#endregion

	#region -- class SaveGroup ---------------------------------------------------

	/// <summary>
	/// Keeps one group of properties that can be saved within one project.
	/// </summary>
	internal class SaveGroup : System.Collections.IEnumerable
	{
		private static ILogger m_Logger = RALROVO.SCADA.Shared.ScadaServerTraceSource.LoggerFactory?.CreateLogger<SaveGroup>();

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="savePeriod">Save period UTC time.</param>
		public SaveGroup(TimeSpan savePeriod)
		{
			m_SavePeriod = savePeriod;
			m_VariablesToSave = new List<SaveItemParameters>();
			// Starting at the current time makes the first FillValueQueue call save at once.
			m_NextSaveTime = DateTime.UtcNow;
		}

		/// <summary>
		/// Adds property to save time.
		/// </summary>
		/// <param name="valueProperty"></param>
		public void AddProperty(TorsaRixSettingsValueProperty valueProperty)
		{
			// No duplicate check is made, so adding the same settings property twice produces two
			// entries, and each one is saved.
			m_VariablesToSave.Add(new SaveItemParameters(valueProperty));
		}

		/// <summary>
		/// Removes property by reference equal.
		/// </summary>
		/// <param name="torsaRixSettingsValueProperty"></param>
		internal void RemoveProperty(TorsaRixSettingsValueProperty torsaRixSettingsValueProperty)
		{
			// Matches by reference and removes only the first match. With no match FindIndex
			// returns -1 and nothing changes.
			int index = m_VariablesToSave.FindIndex(sip => ReferenceEquals(sip.TorsaRixSettingsValueProperty, torsaRixSettingsValueProperty));
			if ((index >= 0) && (index < m_VariablesToSave.Count))
				m_VariablesToSave.RemoveAt(index);
		}

		/// <summary>
		/// Returns the next due time, either snapped to a multiple of the granularity or stepped
		/// forward from the last time in whole granularities.
		/// </summary>
		private static DateTime ShiftTime(DateTime utcNow, DateTime last, TimeSpan granularity, bool stickToNextIntervalMultiple)
		{
			if (stickToNextIntervalMultiple)
			{
				// Rounds up to a granularity multiple counted from tick zero. For example, with 60
				// s and 10:15:20, the result is 10:16:00, and a time already on a multiple comes
				// back unchanged. A DateTime built from ticks has Kind Unspecified.
				return new DateTime((long)(granularity.Ticks * Math.Ceiling((double)utcNow.Ticks / (double)granularity.Ticks)));
			}
			else
			{
				// For example, with last 12:00:00, granularity 10 s and now 12:00:25, ceil(2.5) =
				// 3 gives 12:00:30. When now equals last, 0 is raised to 1, giving 12:00:10.
				double tickDiff = Math.Ceiling((double)(utcNow.Ticks - last.Ticks) / (double)granularity.Ticks);
				if (tickDiff == 0)
					tickDiff = 1;
				return last.AddMilliseconds(tickDiff * granularity.TotalMilliseconds);
			}
		}

		internal void FillValueQueue(DateTime utcNow, Queue<ValueRecord> recordsToSave_ReqOwnLock, bool useSourcePropertyTimestamp)
		{
			// Calls before the due time do nothing. Missed periods are not caught up, so each due
			// call produces one batch.
			if (utcNow >= m_NextSaveTime)
			{
				m_NextSaveTime = ShiftTime(utcNow, m_NextSaveTime, m_SavePeriod, stickToNextIntervalMultiple: true);

				for (int itemIx = 0; itemIx < m_VariablesToSave.Count; ++itemIx)
				{
					ValueRecord vr = null;
					// The interval stored in each record is the save period in seconds.
					vr = CreateValueRecord(m_VariablesToSave[itemIx], utcNow, m_SavePeriod.TotalSeconds, useSourcePropertyTimestamp);
					if (vr != null)
					{
						// The lock is taken for each enqueue. Other users of the queue must lock
						// the same queue object to see consistent contents.
						lock (recordsToSave_ReqOwnLock)
						{
							recordsToSave_ReqOwnLock.Enqueue(vr);
						}
					}
				}
			}
		}

		internal static ValueRecord CreateValueRecord(SaveItemParameters sip, DateTime utcNow, double interval, bool useSourcePropertyTimestamp)
		{
			ValueRecord vr = null;

			try
			{
				if (sip.PropertyToSave != null)
				{
					RALROVO.SCADA.Shared.Data.ValuePropertyAttributes vpa = sip.PropertyToSave.GetAttributes();
					// Only values carrying the Good quality bit are recorded; any other value
					// produces no record.
					if ((vpa.Quality & ValuePropertyQuality.Good) == ValuePropertyQuality.Good)
					{
						DateTime timeStampToUse = useSourcePropertyTimestamp ? vpa.TimeStamp : utcNow;

						// The checks run bool, then double, then string, so a property that can
						// provide several types is stored as the first that matches.
						if (sip.PropertyToSave.CanGetType(typeof(bool)))
							vr = new ValueRecord(timeStampToUse, sip.PropertyToSave.GetTypedValue<bool>());
						else if (sip.PropertyToSave.CanGetType(typeof(double)))
						{
							double val = sip.PropertyToSave.GetTypedValue<double>();
							// For example, 2.3456 with 2 places becomes 2.35. A place count
							// outside 0–15 makes Math.Round throw, and the catch turns that into a
							// logged null.
							val = Math.Round(val, sip.TorsaRixSettings.DecimalPlacesForDouble);
							vr = new ValueRecord(timeStampToUse, val);
						}
						else if (sip.PropertyToSave.CanGetType(typeof(string)))
							vr = new ValueRecord(timeStampToUse, sip.PropertyToSave.GetTypedValue<string>());
					}
				}

				if (vr != null)
				{
					// GoodThrough starts equal to the record's own timestamp.
					vr.GoodThrough = vr.UtcTimeStamp;
					vr.Interval = interval;
					vr.Keys = sip.TorsaRixSettings.Keys;
				}
			}
			catch (Exception ex)
			{
				// Any failure drops this one record. The log line uses ?. so that missing parents
				// do not throw again inside the catch.
				vr = null;
				m_Logger?.LogError("CreateValueRecord problem: {0} [dp: {1} project: {2}]", ex, sip.PropertyToSave?.ParentDataPoint?.Id, sip.PropertyToSave?.ParentDataPoint?.ParentProject?.Id);
			}

			return vr;
		}

		#region Enumeration

		/// <summary>
		/// Gets enumerator of the variables to save.
		/// </summary>
		/// <returns></returns>
		public System.Collections.IEnumerator GetEnumerator()
		{
			// Yields the SaveItemParameters structs as copies, so changing an enumerated item does
			// not change the list.
			return m_VariablesToSave.GetEnumerator();
		}

		#endregion

		/// <summary>
		/// Save period UTC time.
		/// </summary>
		private TimeSpan m_SavePeriod;

		/// <summary>
		/// Next time when save procedure should cycle.
		/// </summary>
		private DateTime m_NextSaveTime;

		/// <summary>
		/// List of properties to save.
		/// </summary>
		private List<SaveItemParameters> m_VariablesToSave;
	}

	#endregion
}
namespace RALROVO.SCADA.Data.BasicDPProperties.TorsaRix
{
	/// <summary>
	/// Typecasting class that must be inherited by all type casting classes placed in JalmeDorPropertySettings.
	/// </summary>
	public abstract class TypeCast : RALROVO.Core.Persistence.Serialization.IRalrovoSerializable
	{
		/// <summary>
		/// Default constructor
		/// </summary>
		public TypeCast()
		{
		}

		/// <summary>
		/// Used by serialization to get name of the element.
		/// </summary>
		public virtual string DefaultName { get { return "tc"; } }

		/// <summary>
		/// Gets type id.
		/// </summary>
		public virtual Guid TypeId { get { return RALROVO.Core.Persistence.Serialization.SerializationGuidAttribute.GetTypeGuid(GetType()); } }

		/// <summary>
		/// ModifyRecord rewrites a value item in place, and Clone must return an independent
		/// instance of the same settings.
		/// </summary>
		internal abstract void ModifyRecord(ValueItem valueItem);
		public abstract void ReadFrom(RALROVO.Core.Persistence.Serialization.IReader reader);
		public abstract void WriteTo(RALROVO.Core.Persistence.Serialization.IWriter writer);
		internal abstract TypeCast Clone();
	}

	/// <summary>
	/// Typecasting class that modifies passed record to have destination type data type.
	/// </summary>
	[RALROVO.Core.Persistence.Serialization.SerializationGuidAttribute("6F3671EB-9B45-4C91-8665-78F9F0E411C0")]
	public class SimpleTypeCast : TypeCast
	{
		/// <summary>
		/// A new instance has no conversion action until DestinationType is assigned, so
		/// ModifyRecord leaves items unchanged.
		/// </summary>
		public SimpleTypeCast()
		{
		}

		public HistoryValueType DestinationType
		{
			get { return m_DestinationType_AssignThroughPropertyOnly; }
			set
			{
				m_DestinationType_AssignThroughPropertyOnly = value;
				// TryGetValue sets the action to null when no entry exists, so for example a
				// String destination makes every cast a no-op.
				m_Conversions.TryGetValue(value, out m_CurrentConversionAction);
			}
		}

		#region TypeCast Members

		private static ILogger m_Logger = RALROVO.SCADA.Shared.ScadaServerTraceSource.LoggerFactory?.CreateLogger<SimpleTypeCast>();

		/// <summary>
		/// Does nothing for a null item or a null action. Conversion errors are logged and never
		/// reach the caller.
		/// </summary>
		internal override void ModifyRecord(ValueItem item)
		{
			try
			{
				if (item != null)
				{
					if (m_CurrentConversionAction != null)
						m_CurrentConversionAction(item);
				}
			}
			catch (Exception ex)
			{
				m_Logger?.LogError("Error during JalmeDor DB value conversio: {0}", ex.ToString());
			}
		}

		public override void ReadFrom(RALROVO.Core.Persistence.Serialization.IReader reader)
		{
			// Assigns through the property so that the conversion action is recomputed. A missing
			// attribute falls back to Double.
			DestinationType = reader.ReadValueAsAttribute("http://dev.jalmedor.eu/scada/basic-props", "destType", HistoryValueType.Double);
		}

		public override void WriteTo(RALROVO.Core.Persistence.Serialization.IWriter writer)
		{
			writer.WriteValueAsAttribute("http://dev.jalmedor.eu/scada/basic-props", "destType", m_DestinationType_AssignThroughPropertyOnly);
		}

		internal override TypeCast Clone()
		{
			// Assigning through the property gives the copy its own looked-up action.
			return new SimpleTypeCast() { DestinationType = this.DestinationType };
		}

		#endregion

		public override int GetHashCode()
		{
			return m_DestinationType_AssignThroughPropertyOnly.GetHashCode();
		}

		/// <summary>
		/// Equality depends only on the destination type, which matches GetHashCode. The is check
		/// also accepts derived types.
		/// </summary>
		public override bool Equals(object obj)
		{
			if (!(obj is SimpleTypeCast))
				return false;
			SimpleTypeCast other = (SimpleTypeCast)obj;
			return m_DestinationType_AssignThroughPropertyOnly == other.m_DestinationType_AssignThroughPropertyOnly;
		}

		private static readonly Dictionary<HistoryValueType, Action<ValueItem>> m_Conversions;

		private Action<ValueItem> m_CurrentConversionAction;

		private HistoryValueType m_DestinationType_AssignThroughPropertyOnly;

		/// <summary>
		/// Runs once before first use. Only Int64 and Double destinations have conversions.
		/// </summary>
		static SimpleTypeCast()
		{
			m_Conversions = new Dictionary<HistoryValueType, Action<ValueItem>>();

			m_Conversions[HistoryValueType.Int64] = ConvertToInt64;
			m_Conversions[HistoryValueType.Double] = ConvertToDouble;
		}

		#region Conversion actions

		private static void ConvertToInt64(ValueItem item)
		{
			bool valueConverted = true;

			if (item.HistoryValueType == HistoryValueType.Double)
				item.Int64Value = (long)(item.DoubleValue.GetValueOrDefault());
			else
				valueConverted = false;

			// The type tag changes only after a successful conversion, so unconverted items keep
			// their original type.
			if (valueConverted)
				item.HistoryValueType = HistoryValueType.Int64;
		}

		private static void ConvertToDouble(ValueItem item)
		{
			bool valueConverted = true;

			// For example, Int64 42 becomes 42.0, Boolean true becomes 1.0, and a null source
			// becomes 0.0. Double and String items are left unchanged.
			if (item.HistoryValueType == HistoryValueType.Int64)
				item.DoubleValue = (double)item.Int64Value.GetValueOrDefault();
			else if (item.HistoryValueType == HistoryValueType.Boolean)
				item.DoubleValue = item.BooleanValue.GetValueOrDefault() ? 1.0 : 0.0;
			else
				valueConverted = false;

			if (valueConverted)
				item.HistoryValueType = HistoryValueType.Double;
		}

		#endregion
	}
}
