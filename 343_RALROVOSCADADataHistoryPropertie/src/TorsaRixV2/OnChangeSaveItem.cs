/*
 * Decides, for one on-change history trigger, when the current value of a data point property
 * should become a database record. GetRecordToSave_LaunchedUnderSyncLockForDPPropertyAccess
 * compares each new reading with the previous one using the condition's hysteresis. It saves at
 * once unless the MinChangeRate window is still open; in that case it only marks the change as
 * pending. GetPendingRecordToSave is called later and saves that pending change once the window
 * has passed. Both methods share m_NextChangePossible and m_ValueChanged under one lock.
 */
using System;
using System.Collections.Generic;
using RALROVO.Db.Server.Shared;
using RALROVO.SCADA.Shared.Data;
using RALROVO.SCADA.History.BasicPack;
using RALROVO.SCADA.History.BasicPack.Shared;

namespace RALROVO.SCADA.Data.HistoryProperties.BasicPack.TorsaRixV2
{
	class OnChangeSaveItem
	{
		/// <summary>
		/// Static, so this one lock is shared by every instance of the class, not only by this
		/// item.
		/// </summary>
		private static object m_ValueChangedLock = new object();
		public SaveItemParameters SaveParameters;
		/// <summary>
		/// True until the first GetRecordToSave call, which saves whether or not the value changed.
		/// </summary>
		bool m_FirstRun;
		/// <summary>
		/// Earliest UTC time at which another change may be saved; its default, DateTime.MinValue,
		/// lets the first change through.
		/// </summary>
		DateTime m_NextChangePossible;
		/// <summary>
		/// The last values start at their defaults (false, 0, null), so the first reading is
		/// compared against those.
		/// </summary>
		bool m_LastBoolValue;
		double m_LastDoubleValue;
		string m_LastStringValue;
		/// <summary>
		/// Set when a change was detected but held back by MinChangeRate; GetPendingRecordToSave
		/// saves the change and clears the flag.
		/// </summary>
		bool m_ValueChanged;

		public OnChangeSaveItem(TorsaRixSettingsValueProperty torsaRixSettingsValueProperty,
			TorsaRixProfileAssociation profileAssociation,
			TriggerCondition condition)
		{
			SaveParameters = new SaveItemParameters(torsaRixSettingsValueProperty, profileAssociation, condition);
			m_FirstRun = true;
		}

		/// <summary>
		/// A null against a non-null value counts as a change, and two nulls count as none. With
		/// AnyChange set, any CompareTo difference counts. Otherwise a hysteresis property that can
		/// supply T is needed, and without one the result is false.
		/// </summary>
		private bool HasValueChangedForHysteresis<T>(T currentValue, T lastValue, DPValueProperty hysteresisProperty, OnChangeTriggerCondition.ChangeTriggerHysteresis hysteresisMode) where T : IComparable<T>
		{
			if (lastValue == null && currentValue == null)
				return false;

			if (lastValue == null && currentValue != null || lastValue != null && currentValue == null)
				return true;

			if ((hysteresisMode & OnChangeTriggerCondition.ChangeTriggerHysteresis.AnyChange) == OnChangeTriggerCondition.ChangeTriggerHysteresis.AnyChange)
			{
				return (lastValue.CompareTo(currentValue) != 0);
			}
			else if (hysteresisProperty != null && hysteresisProperty.CanGetType(typeof(T)))
			{
				T hVal = hysteresisProperty.GetTypedValue<T>();

				if ((hysteresisMode & OnChangeTriggerCondition.ChangeTriggerHysteresis.AbsoluteChange) == OnChangeTriggerCondition.ChangeTriggerHysteresis.AbsoluteChange)
				{
					// Absolute mode for doubles: last 10.0, current 10.4 and hysteresis 0.5 give
					// 0.4 < 0.5, so this is not a change.
					if (typeof(T) == typeof(double))
					{
						// tratamento para valores numericos Double/ref-Double
						return (Math.Abs(Convert.ToDouble(currentValue) - Convert.ToDouble(lastValue)) >= Convert.ToDouble(hVal));
					}
					else
					{
						// For other types the hysteresis value serves as a value to compare
						// against: a change counts only if the value moved and is not equal to it.
						return ((lastValue.CompareTo(currentValue) != 0) && (currentValue.CompareTo(hVal) != 0));
					}
				}
				else if ((hysteresisMode & OnChangeTriggerCondition.ChangeTriggerHysteresis.PercentualChange) == OnChangeTriggerCondition.ChangeTriggerHysteresis.PercentualChange)
				{
					// The difference is taken relative to the current value: last 100, current 80
					// and hysteresis 20 give |−20/80|·100 = 25 ≥ 20, which is a change.
					if (typeof(T) == typeof(double) || typeof(T) == typeof(int))
					{
						// Hysterises mode : En pourcentage
						return (Math.Abs((Convert.ToDouble(currentValue) - Convert.ToDouble(lastValue)) / Convert.ToDouble(currentValue)) * 100) >= Convert.ToDouble(hVal);
					}
					else
					{
						return ((lastValue.CompareTo(currentValue) != 0) && (currentValue.CompareTo(hVal) != 0));
					}
				}
			}
			return false;
		}

		internal Db.Server.Shared.ValueRecord GetRecordToSave_LaunchedUnderSyncLockForDPPropertyAccess(TorsaRixProfile dbProfile)
		{
			// Stays false when there is no property to save or its value is not bool, double or
			// string.
			bool? valueChanged = false;
			if (SaveParameters.PropertyToSave != null)
			{
				// The hysteresis reference is another value property of the same data point, named
				// by the condition; it is null when the property has no parent data point.
				DPValueProperty inlineHystDP = (SaveParameters.PropertyToSave.ParentDataPoint != null ? SaveParameters.PropertyToSave.ParentDataPoint.GetValueProperty((SaveParameters.Condition as OnChangeTriggerCondition).NameOfPropertyAsHystReference) : null);

				// Types are tried in the order bool, double, string, and the first one the
				// property can supply is used.
				if (SaveParameters.PropertyToSave.CanGetType(typeof(Boolean)))
				{
					bool currentValue = SaveParameters.PropertyToSave.GetTypedValue<Boolean>();
					valueChanged = HasValueChangedForHysteresis<bool>(currentValue, m_LastBoolValue, inlineHystDP, (SaveParameters.Condition as OnChangeTriggerCondition).Hysteresis);
					// The last value is updated on every call, saved or not, so hysteresis is
					// measured from the previous reading and not from the previous saved value.
					m_LastBoolValue = currentValue;
				}
				else if (SaveParameters.PropertyToSave.CanGetType(typeof(Double)))
				{
					double currentValue = SaveParameters.PropertyToSave.GetTypedValue<Double>();
					valueChanged = this.HasValueChangedForHysteresis<double>(currentValue, m_LastDoubleValue, inlineHystDP, (SaveParameters.Condition as OnChangeTriggerCondition).Hysteresis);
					m_LastDoubleValue = currentValue;
				}
				else if (SaveParameters.PropertyToSave.CanGetType(typeof(String)))
				{
					string currentValue = SaveParameters.PropertyToSave.GetTypedValue<String>();

					valueChanged = this.HasValueChangedForHysteresis<string>(currentValue, m_LastStringValue, inlineHystDP, (SaveParameters.Condition as OnChangeTriggerCondition).Hysteresis);

					m_LastStringValue = currentValue;
				}
			}

			bool saveRecord = false;

			//Check if we need to save the new values based on the MinChangeRate
			lock (m_ValueChangedLock)
			{
				if (m_FirstRun)
				{
					//Save if it's the first run
					saveRecord = true;
					m_FirstRun = false;
				}

				// A change inside the MinChangeRate window is only flagged as pending. With
				// MinChangeRate 5 s, a change 2 s after a save leaves m_ValueChanged true for
				// GetPendingRecordToSave.
				if (valueChanged.Value)
				{
					m_ValueChanged = valueChanged.Value;

					if (m_NextChangePossible <= DateTime.UtcNow)
					{
						//If value has changed
						//And Next Change Possible is lower than now

						saveRecord = true;
						m_NextChangePossible = DateTime.UtcNow + (SaveParameters.Condition as OnChangeTriggerCondition).MinChangeRate;

						m_ValueChanged = false;
					}
				}
			}

			if (saveRecord)
			{
				// The record is stamped with the current UTC time; the third argument is one day
				// in seconds, 86400.
				return TriggeredOnChangeSaveGroup.CreateValueRecord(SaveParameters, DateTime.UtcNow, TimeSpan.FromDays(1).TotalSeconds, dbProfile);
			}
			else
			{
				return null;
			}
		}

		internal void GetPendingRecordToSave(
			 Queue<ValueRecord> recordsToSave_ReqOwnLock
			, TorsaRixProfile dbProfile
			)
		{
			bool saveRecord = false;

			//Check if we need to save the new values based on the MinChangeRate
			lock (m_ValueChangedLock)
			{
				// Saves only a change that was flagged as pending and whose window has passed;
				// saving starts a new window.
				saveRecord = m_ValueChanged && (m_NextChangePossible <= DateTime.UtcNow);
				if (saveRecord)
				{
					m_NextChangePossible = DateTime.UtcNow + (SaveParameters.Condition as OnChangeTriggerCondition).MinChangeRate;
					m_ValueChanged = false;
				}
			}

			if (saveRecord == true)
			{
				ValueRecord newRecord = TriggeredOnChangeSaveGroup.CreateValueRecord(SaveParameters, DateTime.UtcNow, TimeSpan.FromDays(1).TotalSeconds, dbProfile);
				// A null record is dropped; the queue is shared, so it is filled under its own
				// lock, as the parameter name asks.
				if (newRecord != null)
					lock (recordsToSave_ReqOwnLock)
						recordsToSave_ReqOwnLock.Enqueue(newRecord);
			}
		}
	}
}
