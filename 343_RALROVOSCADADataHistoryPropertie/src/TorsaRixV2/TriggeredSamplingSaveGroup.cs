/*
 * Writes history at fixed intervals. Each FillValuesToSave call checks whether the next save time
 * has been reached. If so, it moves that time to the following multiple of the trigger interval
 * and turns every registered SaveItemParameters into a ValueRecord for the caller's queue. Record
 * building sits in static helpers. CreateCorrespondingValueRecord, which honours a forced write
 * type, is also called by the on-change group's record builder. Only m_NextSaveTime and the item
 * list hold state between calls.
 */
using RALROVO.Db.Server.Shared;
using RALROVO.SCADA.History.BasicPack;
using RALROVO.SCADA.History.BasicPack.Shared;
using RALROVO.SCADA.Shared;
using RALROVO.SCADA.Shared.Data;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Linq;


namespace RALROVO.SCADA.Data.HistoryProperties.BasicPack.TorsaRixV2
{
    internal class TriggeredSamplingSaveGroup : ITriggeredSaveGroup
    {
        SamplingTriggerCondition m_Condition;
        /// <summary>
        /// Set to the construction time, so the first FillValuesToSave call always saves.
        /// </summary>
        DateTime m_NextSaveTime;
        List<SaveItemParameters> m_VariablesToSave;

        static ILogger m_Logger = ScadaServerTraceSource.LoggerFactory?.CreateLogger<TriggeredSamplingSaveGroup>();


        public TriggeredSamplingSaveGroup(SamplingTriggerCondition condition)
        {
            m_Condition = condition;
            m_NextSaveTime = DateTime.UtcNow;
            m_VariablesToSave = new List<SaveItemParameters>();
        }


        /// <summary>
        /// Calls that arrive before m_NextSaveTime do nothing. Each saved record carries the
        /// interval in seconds, e.g. 60 for a one-minute trigger.
        /// </summary>
        public void FillValuesToSave(DateTime utcNow, Queue<ValueRecord> recordsToSave, TorsaRixProfile dbProfile)
        {
            if (utcNow >= m_NextSaveTime)
            {
                // Passing true aligns the next time to an interval multiple counted from DateTime
                // ticks zero. With a 10 s interval, utcNow 12:00:03 gives 12:00:10, however late
                // the previous save was.
                m_NextSaveTime = ShiftTime(utcNow, m_NextSaveTime, m_Condition.Interval, true);

                for (int index = 0; index < m_VariablesToSave.Count; index++)
                {
                    ValueRecord valueRecord = null;

                    valueRecord = CreateValueRecord(m_VariablesToSave[index], utcNow, m_Condition.Interval.TotalSeconds, dbProfile);

                    if (valueRecord != null)
                    {
                        // Only the output queue is locked here.
                        lock (recordsToSave)
                        {
                            recordsToSave.Enqueue(valueRecord);
                        }
                    }
                }
            }
        }


        public void AddProperty(TorsaRixSettingsValueProperty valueProperty, TorsaRixProfileAssociation profileAssociation, TriggerCondition condition)
        {
            m_VariablesToSave.Add(new SaveItemParameters(valueProperty, profileAssociation, condition));
        }


        /// <summary>
        /// The match uses the settings property plus the stored property name. Only the first match
        /// is removed.
        /// </summary>
        public void RemoveProperty(TorsaRixSettingsValueProperty valueProperty, TorsaRixProfileAssociation profileAssociation)
        {
            int index = m_VariablesToSave.FindIndex(sip => sip.DbSettingsValueProperty == valueProperty && sip.PropertyToSave.Name == (profileAssociation.ValueProvider as DpValuePropertyValueProvider).NameOfPropertyToStore);
            if (index >= 0 && index < m_VariablesToSave.Count)
                m_VariablesToSave.RemoveAt(index);
        }

        /// <summary>
        /// The true branch rounds utcNow up to a multiple of granularity; a utcNow already on a
        /// multiple is returned unchanged. The other branch steps from last by whole intervals, at
        /// least one. With last 12:00:00, granularity 10 s and utcNow 12:00:25, it steps three
        /// times, giving 12:00:30. The DateTime built from raw ticks has Kind Unspecified.
        /// </summary>
        static DateTime ShiftTime(DateTime utcNow, DateTime last, TimeSpan granularity, bool stickToNextIntervalMultiple)
        {
            if (stickToNextIntervalMultiple)
            {
                return new DateTime((long)(granularity.Ticks * Math.Ceiling((double)utcNow.Ticks / granularity.Ticks)));
            }

            double intervalMultiple = Math.Ceiling((double)(utcNow.Ticks - last.Ticks) / granularity.Ticks);
            if (intervalMultiple == 0.0)
                intervalMultiple = 1.0;
            return last.AddMilliseconds(intervalMultiple * granularity.TotalMilliseconds);
        }


        /// <summary>
        /// Returns null when no forced type is set, when the type is not one of these five cases,
        /// or when the property cannot give that type. The caller then falls back to its default
        /// type order. Long and DateTime values are produced only through this path.
        /// </summary>
        internal static ValueRecord CreateCorrespondingValueRecord(SaveItemParameters sip, DateTime timestampToSave)
        {
            if (sip.ForcedWriteValueType != null)
            {
                switch (sip.ForcedWriteValueType)
                {
                    case HistoryValueType.Boolean:
                        if (sip.PropertyToSave.CanGetType(typeof(bool)))
                        {
                            return new ValueRecord(timestampToSave, sip.PropertyToSave.GetTypedValue<bool>());
                        }
                        break;
                    case HistoryValueType.Double:
                        if (sip.PropertyToSave.CanGetType(typeof(double)))
                        {
                            return new ValueRecord(timestampToSave, sip.PropertyToSave.GetTypedValue<double>());
                        }
                        break;
                    case HistoryValueType.Int64:
                        if (sip.PropertyToSave.CanGetType(typeof(long)))
                        {
                            return new ValueRecord(timestampToSave, sip.PropertyToSave.GetTypedValue<long>());
                        }
                        break;
                    case HistoryValueType.ISODateTime:
                        if (sip.PropertyToSave.CanGetType(typeof(DateTime)))
                        {
                            return new ValueRecord(timestampToSave, sip.PropertyToSave.GetTypedValue<DateTime>());
                        }
                        break;
                    case HistoryValueType.String:
                        if (sip.PropertyToSave.CanGetType(typeof(string)))
                        {
                            return new ValueRecord(timestampToSave, sip.PropertyToSave.GetTypedValue<string>());
                        }
                        break;
                }
            }
            return null;
        }


        /// <summary>
        /// Same steps as the on-change group's CreateValueRecord: a Good quality bit is needed, the
        /// forced type is tried first, then bool, rounded double and string. A failure is logged
        /// and gives null.
        /// </summary>
        internal static ValueRecord CreateValueRecord(SaveItemParameters sip, DateTime utcNow, double interval, TorsaRixProfile dbProfile)
        {
            ValueRecord result = null;
            try
            {
                if (sip.PropertyToSave != null)
                {
                    ValuePropertyAttributes valueAttributes = sip.PropertyToSave.GetAttributes();
                    if ((valueAttributes.Quality & ValuePropertyQuality.Good) == ValuePropertyQuality.Good)
                    {
                        DateTime timestampToSave = dbProfile.UseSourcePropertyTimestamp ? valueAttributes.TimeStamp : utcNow;
                        if (sip.ForcedWriteValueType != null)
                        {
                            result = CreateCorrespondingValueRecord(sip, timestampToSave);
                        }

                        if (result == null)
                        {
                            if (sip.PropertyToSave.CanGetType(typeof(bool)))
                            {
                                result = new ValueRecord(timestampToSave, sip.PropertyToSave.GetTypedValue<bool>());
                            }
                            else if (sip.PropertyToSave.CanGetType(typeof(double)))
                            {
                                double valueToStore = sip.PropertyToSave.GetTypedValue<double>();
                                valueToStore = Math.Round(valueToStore, sip.DbProfileAssociation.DetailedParameters.DecimalPlacesForDouble);
                                result = new ValueRecord(timestampToSave, valueToStore);
                            }
                            else if (sip.PropertyToSave.CanGetType(typeof(string)))
                            {
                                result = new ValueRecord(timestampToSave, sip.PropertyToSave.GetTypedValue<string>());
                            }
                        }
                    }
                }
                if (result != null)
                {
                    result.GoodThrough = result.UtcTimeStamp;
                    result.Interval = interval;
                    result.Keys = sip.DbProfileAssociation.GetKeys(dbProfile, false);
                }
            }
            catch (System.Exception ex)
            {
                result = null;
                m_Logger?.LogError("CreateValueRecord problem: {0} [profile: {1} dp: {2} project: {3}]", ex, dbProfile.Id, sip.PropertyToSave?.ParentDataPoint?.Id, sip.PropertyToSave?.ParentDataPoint?.ParentProject?.Id);
            }

            return result;
        }
    }
}
