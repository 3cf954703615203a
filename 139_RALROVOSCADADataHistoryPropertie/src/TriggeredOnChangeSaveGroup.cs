/*
 * Saves history records when a data point value changes. An OnChangeSaveItem watches one source
 * value property for one profile association. It compares each new value with the previous one
 * under the configured hysteresis and allows at most one save per MinChangeRate, remembering a
 * throttled change as pending. TriggeredOnChangeSaveGroup subscribes to the source properties'
 * change events: its handler asks the matching items for a record and buffers it, and the periodic
 * FillValuesToSave call collects throttled changes that are now due and drains every buffered
 * record into the caller's queue.
 */
using RALROVO.Core.Collections;
using RALROVO.Db.Server.Shared;

using RALROVO.SCADA.Data.HistoryProperties.BasicPack.Shared;
using RALROVO.SCADA.History.BasicPack;
using RALROVO.SCADA.History.BasicPack.Shared;
using RALROVO.SCADA.Shared;
using RALROVO.SCADA.Shared.Data;
using RALROVO.SCADA.Shared.Plugins.DPProperties;

using System;
using System.Collections.Generic;
using System.Diagnostics;

using static RALROVO.SCADA.History.BasicPack.OnChangeTriggerCondition;

namespace RALROVO.SCADA.Data.HistoryProperties.BasicPack.TorsaRixV2
{
    /// <summary>
    /// The same item is reached from both the change handler and the periodic fill, so the pending
    /// flag and the next-save time are guarded by a lock.
    /// </summary>
    internal class OnChangeSaveItem
    {
        public SaveItemParameters SaveParameters;
        /// <summary>
        /// True until the first evaluation, which saves regardless of any change so the history
        /// starts with a value.
        /// </summary>
        bool m_FirstRun;
        /// <summary>
        /// Earliest UTC time at which another save is allowed. Its default, DateTime.MinValue, lets
        /// the first real change through.
        /// </summary>
        DateTime m_NextChangePossible;
        /// <summary>
        /// Static, so a single lock is shared by every item in every group.
        /// </summary>
        static object m_ValueChangedLock = new object();

        /// <summary>
        /// Previous value per supported type, starting at false, 0 and null. Only the field
        /// matching the type branch taken in GetRecordToSave is updated.
        /// </summary>
        bool m_LastBoolValue;
        double m_LastDoubleValue;
        string m_LastStringValue;

        //Tu sa ukladá aj čakajúca value z poslednej doby čakania, ked sa value zmenila
        //pred tým ako doubehla jeho dĺžka - musí sa uloziť táto value
        bool m_ValueChanged;

        public OnChangeSaveItem(TorsaRixSettingsValueProperty torsaRixSettingsValueProperty, TorsaRixProfileAssociation profileAssociation, TriggerCondition condition)
        {
            SaveParameters = new SaveItemParameters(torsaRixSettingsValueProperty, profileAssociation, condition);
            m_FirstRun = true;
        }

        /// <summary>
        /// For bool and double the null checks below never match, because T is a value type; they
        /// matter only for strings.
        /// </summary>
        private bool HasValueChangedForHysteresis<T>(T currentValue, T lastValue, DPValueProperty hysteresisProperty, ChangeTriggerHysteresis hysteresisMode) where T : IComparable<T>
        {
            //Neukladáme ak sú hodnoty nullové
            if (lastValue == null && currentValue == null)
                return false;

            //Pri prvom uložení (alebo po reštarte aplikácie) sa vždy uloží prvá hodnota
            //aby sme nemuseleli počkať na zmenu samotnú ale hneď sa po komparácii uloží
            if (lastValue == null && currentValue != null || lastValue != null && currentValue == null)
                return true;

            // When the None flag is set, any difference found by CompareTo counts as a change,
            // whatever the threshold.
            if ((hysteresisMode & ChangeTriggerHysteresis.None) == ChangeTriggerHysteresis.None)
                return lastValue.CompareTo(currentValue) != 0;

            else if (hysteresisProperty != null && hysteresisProperty.CanGetType(typeof(T)))
            {
                // The threshold is read from the hysteresis property as the same type as the
                // value.
                var forceThreshold = hysteresisProperty.GetTypedValue<T>();

                if((hysteresisMode & ChangeTriggerHysteresis.Absolute) == ChangeTriggerHysteresis.Absolute)
                {
                    // For absolute hysteresis on doubles, the difference must reach the threshold.
                    // Example: last 10.0, current 10.4 and threshold 0.5 give a difference of 0.4,
                    // which is no change.
                    if(typeof(T) == typeof(double))
                        return Math.Abs(Convert.ToDouble(currentValue) - Convert.ToDouble(lastValue)) >= Convert.ToDouble(forceThreshold);

                    // Other types count as changed when the value differs from the last one and is
                    // not equal to the threshold value.
                    return lastValue.CompareTo(currentValue) != 0 && currentValue.CompareTo(forceThreshold) != 0;
                }
                else if ((hysteresisMode & ChangeTriggerHysteresis.Relative) == ChangeTriggerHysteresis.Relative)
                {
                    // For relative hysteresis, the difference as a percentage of the current value
                    // must reach the threshold. Example: last 100, current 110 and threshold 5
                    // give 10 / 110 * 100, about 9.1, which is a change. A current value of 0
                    // gives infinity after a non-zero last value (a change), or NaN after 0, which
                    // compares false.
                    if (typeof(T) == typeof(double) || typeof(T) == typeof(int))
                        return Math.Abs((Convert.ToDouble(currentValue) - (double)Convert.ToDouble(lastValue)) / (double)Convert.ToDouble(currentValue)) * 100 >= Convert.ToDouble(forceThreshold);

                    return lastValue.CompareTo(currentValue) != 0 && currentValue.CompareTo(forceThreshold) != 0;
                }
            }
            
            // With a mode other than None and no hysteresis property readable as T, nothing counts
            // as a change.
            return false;
        }

        /// <summary>
        /// Called from the change handler. Reads the source value as the first type it supports, in
        /// the order bool, double, string, and compares it with the value from the previous call.
        /// The stored last value is replaced on every call, so hysteresis compares consecutive
        /// notifications rather than the last saved value.
        /// </summary>
        internal ValueRecord GetRecordToSave_LaunchedUnderSyncLockForDPPropertyAccess(TorsaRixProfile dbProfile)
        {
            //v utc
            bool valueChanged = false;
            if (SaveParameters.PropertyToSave != null)
            {
                // The condition is cast with as, so it must be an OnChangeTriggerCondition. The
                // hysteresis reference is another value property of the same data point.
                var hysteresisProperty = SaveParameters.PropertyToSave.ParentDataPoint?.GetValueProperty((SaveParameters.Condition as OnChangeTriggerCondition).NameOfPropertyAsHystReference);
                
                if (SaveParameters.PropertyToSave.CanGetType(typeof(bool)))
                {
                    var currentBoolValue = SaveParameters.PropertyToSave.GetTypedValue<bool>();
                    valueChanged = HasValueChangedForHysteresis(currentBoolValue, m_LastBoolValue, hysteresisProperty, (SaveParameters.Condition as OnChangeTriggerCondition).Hysteresis);
                    m_LastBoolValue = currentBoolValue;
                }
                else if (SaveParameters.PropertyToSave.CanGetType(typeof(double)))
                {
                    var currentDoubleValue = SaveParameters.PropertyToSave.GetTypedValue<double>();
                    valueChanged = HasValueChangedForHysteresis(currentDoubleValue, m_LastDoubleValue, hysteresisProperty, (SaveParameters.Condition as OnChangeTriggerCondition).Hysteresis);
                    m_LastDoubleValue = currentDoubleValue;
                }
                else if (SaveParameters.PropertyToSave.CanGetType(typeof(string)))
                {
                    var currentStringValue = SaveParameters.PropertyToSave.GetTypedValue<string>();
                    valueChanged = HasValueChangedForHysteresis(currentStringValue, m_LastStringValue, hysteresisProperty, (SaveParameters.Condition as OnChangeTriggerCondition).Hysteresis);
                    m_LastStringValue = currentStringValue;
                }
            }

            //Pri prvom uloženi chceme value ulozit bez casového dopytu
            var doSave = false;

            // Example with MinChangeRate 5 s: a change at 0 s saves and sets the next possible
            // time to 5 s. A change at 2 s only sets the pending flag, which
            // GetPendingRecordToSave turns into a save of the then-current value at or after 5 s.
            lock (m_ValueChangedLock)
            {
                if (m_FirstRun)
                {
                    doSave = true;
                    m_FirstRun = false;
                }

                if (valueChanged)
                {
                    m_ValueChanged = valueChanged;

                    if (m_NextChangePossible <= DateTime.UtcNow)
                    {
                        doSave = true;
                        m_NextChangePossible = DateTime.UtcNow + (SaveParameters.Condition as OnChangeTriggerCondition).MinChangeRate;
                        m_ValueChanged = false;
                    }
                }
            }

            // Records carry the current UTC time and an interval of one day in seconds, 86400.
            if (doSave)
                return TriggeredOnChangeSaveGroup.CreateValueRecord(
                    SaveParameters, DateTime.UtcNow, TimeSpan.FromDays(1).TotalSeconds, dbProfile);

            return null;
        }

        /// <summary>
        /// Called from FillValuesToSave for every item. The queue passed in belongs to that call
        /// and is locked before each enqueue.
        /// </summary>
        internal void GetPendingRecordToSave(Queue<ValueRecord> recordsToSave_ReqOwnLock, TorsaRixProfile dbProfile)
        {
            bool doSave = false;

            lock (m_ValueChangedLock)
            {
                //Pokial je value property zmenená ale este nenastal čas ukladania...
                //vnútri locku appendneme požiadavku na save v minimálnej frekvencii identifikácie zmeny
                //ak nastal čas na ukladanie a value sa nezmenila, tak to nemá význam - aj tak to bude to isté, takže nepridáme na queu ďalší save
                doSave = m_ValueChanged && m_NextChangePossible <= DateTime.UtcNow;

                if (doSave)
                {
                    m_NextChangePossible = DateTime.UtcNow + (SaveParameters.Condition as OnChangeTriggerCondition).MinChangeRate;
                    m_ValueChanged = false;
                }
            }

            if (doSave)
            {
                //CreateValueRecord nemuzeme volat pod lockom - lebo ak je trigger OnAssociate tak by nam to uzamklo property
                var vr = TriggeredOnChangeSaveGroup.CreateValueRecord(SaveParameters, DateTime.UtcNow, TimeSpan.FromDays(1).TotalSeconds, dbProfile);
                // CreateValueRecord returns null for a missing source, a quality without Good, or
                // a failure. The pending flag is already cleared by then, so that change is not
                // tried again.
                if (vr != null)
                {
                    lock (recordsToSave_ReqOwnLock)
                        recordsToSave_ReqOwnLock.Enqueue(vr);
                }
            }
        }
    }

    /// <summary>
    /// Groups the items that share one on-change condition and profile, and buffers the records
    /// waiting to be handed to the caller.
    /// </summary>
    internal class TriggeredOnChangeSaveGroup : ITriggeredSaveGroup
    {
        TorsaRixProfile m_DbProfile;
        OnChangeTriggerCondition m_Condition;
        /// <summary>
        /// Also serves as its own lock.
        /// </summary>
        List<OnChangeSaveItem> m_ItemsToSave;
        /// <summary>
        /// Filled by the change handler and drained by FillValuesToSave; also serves as its own
        /// lock.
        /// </summary>
        Queue<ValueRecord> m_PendingRecordsToSave;

        public TriggeredOnChangeSaveGroup(
            OnChangeTriggerCondition condition,
            TorsaRixProfile dbProfile)
        {
            m_DbProfile = dbProfile;
            m_Condition = condition;
            m_ItemsToSave = new List<OnChangeSaveItem>();
            m_PendingRecordsToSave = new Queue<ValueRecord>();
        }

        /// <summary>
        /// Items here are evaluated against the dbProfile argument, while the change handler uses
        /// the profile given to the constructor.
        /// </summary>
        public void FillValuesToSave(DateTime utcNow, Queue<ValueRecord> recordsToSave, TorsaRixProfile dbProfile)
        {
            Queue<ValueRecord> recordsToSave_ReqOwnLock = new Queue<ValueRecord>();

            // Items are copied under the m_ItemsToSave lock and read outside it. The output goes into a local queue
            // first, so m_PendingRecordsToSave is never held while items are read.
            OnChangeSaveItem[] items;
            lock (m_ItemsToSave)
            {
                items = m_ItemsToSave.ToArray();
            }

            for (int i = 0; i < items.Length; i++)
            {
                items[i].GetPendingRecordToSave(recordsToSave_ReqOwnLock, dbProfile);
            }

            // Throttled records collected in this call are enqueued before the records buffered by
            // the change handler.
            lock (m_PendingRecordsToSave)
            {
                while (recordsToSave_ReqOwnLock.Count > 0)
                {
                    recordsToSave.Enqueue(recordsToSave_ReqOwnLock.Dequeue());
                }

                while (m_PendingRecordsToSave.Count > 0)
                {
                    recordsToSave.Enqueue(m_PendingRecordsToSave.Dequeue());
                }
            }
        }

        public void AddProperty(TorsaRixSettingsValueProperty valueProperty, TorsaRixProfileAssociation profileAssociation, TriggerCondition condition)
        {
            var toSaveItem = new OnChangeSaveItem(valueProperty, profileAssociation, condition);
            // The item's constructor throws if the association's value provider is not a
            // DpValuePropertyValueProvider. An item without a source property is still listed but
            // never receives change events.
            if (toSaveItem.SaveParameters.PropertyToSave != null)
                toSaveItem.SaveParameters.PropertyToSave.DPPropertyChanged_LaunchedUnderSyncLockForDPPropertyAccess += TriggeredOnChangeSaveGroup_DPPropertyChanged_LaunchedUnderSyncLockForDPPropertyAccess;
            lock (m_ItemsToSave)
                m_ItemsToSave.Add(toSaveItem);
        }

        /// <summary>
        /// Runs inside the source property's sync lock. Several items can reference the same
        /// property, and each matching item is asked for its own record.
        /// </summary>
        private void TriggeredOnChangeSaveGroup_DPPropertyChanged_LaunchedUnderSyncLockForDPPropertyAccess(DPProperty property)
        {
            Queue<ValueRecord> recordsToSave = new Queue<ValueRecord>();

            lock (m_ItemsToSave)
            {
                for (int i = 0; i < m_ItemsToSave.Count; i++)
                {
                    if (m_ItemsToSave[i].SaveParameters.PropertyToSave == property)
                    {
                        var vr = m_ItemsToSave[i].GetRecordToSave_LaunchedUnderSyncLockForDPPropertyAccess(m_DbProfile);
                        if (vr != null)
                        {
                            lock (m_PendingRecordsToSave)
                            {
                                recordsToSave.Enqueue(vr);
                            }
                        }
                    }
                }
            }

            // Records are moved into the shared buffer only after the item lock has been released.
            lock (m_PendingRecordsToSave)
            {
                while (recordsToSave.Count > 0)
                {
                    m_PendingRecordsToSave.Enqueue(recordsToSave.Dequeue());
                }
            }
        }

        public void RemoveProperty(TorsaRixSettingsValueProperty valueProperty, TorsaRixProfileAssociation profileAssociation)
        {
            lock (m_ItemsToSave)
            {
                // An item matches by its settings property and by the source property name taken
                // from the association's value provider; only the first match is removed.
                var index = m_ItemsToSave.FindIndex((sip) => sip.SaveParameters.DbSettingsValueProperty == valueProperty && sip.SaveParameters.PropertyToSave?.Name == (profileAssociation.ValueProvider as DpValuePropertyValueProvider).NameOfPropertyToStore);
                if (index >= 0 && index < m_ItemsToSave.Count)
                    m_ItemsToSave.RemoveAt(index);
            }
        }

        /// <summary>
        /// Builds a record only when the source exists and its quality includes Good. Any
        /// exception, including a null DetailedParameters when a double is rounded, is traced and
        /// turns into null.
        /// </summary>
        internal static ValueRecord CreateValueRecord(SaveItemParameters sip, DateTime utcNow, double interval, TorsaRixProfile dbProfile)
        {
            ValueRecord dr = null;

            try
            {
                if (sip.PropertyToSave != null)
                {
                    var av = sip.PropertyToSave.GetAttributes();
                    if ((av.Quality & ValuePropertyQuality.Good) == ValuePropertyQuality.Good)
                    {
                        DateTime recordTime;
                        // The profile chooses between the source property's own timestamp and the
                        // caller's time.
                        if (dbProfile.UseSourcePropertyTimestamp)
                            recordTime = av.TimeStamp;
                        else
                            recordTime = utcNow;

                        if (sip.PropertyToSave.CanGetType(typeof(bool)))
                            dr = new ValueRecord(recordTime, sip.PropertyToSave.GetTypedValue<bool>());
                        else if (sip.PropertyToSave.CanGetType(typeof(double)))
                        {
                            double value = sip.PropertyToSave.GetTypedValue<double>();
                            // Math.Round here rounds midpoints to even; with 2 decimal places,
                            // 12.3456 is stored as 12.35.
                            value = Math.Round(value, sip.DbProfileAssociation.DetailedParameters.DecimalPlacesForDouble);
                            dr = new ValueRecord(recordTime, value);
                        }
                        else if (sip.PropertyToSave.CanGetType(typeof(string)))
                            dr = new ValueRecord(recordTime, sip.PropertyToSave.GetTypedValue<string>());
                    }
                }

                if (dr != null)
                {
                    // GoodThrough equals the record time, and the keys come from the association
                    // combined with this profile.
                    dr.GoodThrough = dr.UtcTimeStamp;
                    dr.Interval = interval;

                    dr.Keys = sip.DbProfileAssociation.GetKeys(dbProfile, false);
                }
            }
            catch (Exception ex)
            {
                dr = null;
                ScadaServerTraceSource.Engine.TraceEvent(TraceEventType.Error, 0, "CreateValueRecord problem: {0}", ex);
            }

            return dr;
        }
    }

    /// <summary>
    /// Resolves the source property once. The association's value provider must be a
    /// DpValuePropertyValueProvider or the constructor throws, and an empty or null property name
    /// leaves PropertyToSave null.
    /// </summary>
    internal struct SaveItemParameters
    {
        public TorsaRixSettingsValueProperty DbSettingsValueProperty;
        public DPValueProperty PropertyToSave;
        public TorsaRixProfileAssociation DbProfileAssociation;
        public TriggerCondition Condition;

        public SaveItemParameters(
            TorsaRixSettingsValueProperty torsaRixSettingsValueProperty,
            TorsaRixProfileAssociation profileAssociation,
            TriggerCondition condition)
        {
            DbSettingsValueProperty = torsaRixSettingsValueProperty;
            DbProfileAssociation = profileAssociation;
            Condition = condition;

            PropertyToSave = null;
            if(!(profileAssociation.ValueProvider is DpValuePropertyValueProvider))
                throw new ApplicationException($"RcwDbV2: History value provider of DP: {torsaRixSettingsValueProperty.ParentDataPoint.Id} is not of required type.");
            string pn = (profileAssociation.ValueProvider as DpValuePropertyValueProvider).NameOfPropertyToStore;
            if (!string.IsNullOrEmpty(pn))
                PropertyToSave = torsaRixSettingsValueProperty.ParentDataPoint.ValueProperties[pn];
        }
    }
}
