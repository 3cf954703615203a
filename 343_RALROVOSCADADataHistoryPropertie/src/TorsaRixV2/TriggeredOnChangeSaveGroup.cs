/*
 * Writes history when data-point values change. AddProperty wraps each property in an
 * OnChangeSaveItem and subscribes to the change event of its stored value property. When the event
 * fires, the handler asks each matching item for a record and parks the records in
 * m_PendingRecordsToSave. FillValuesToSave later gathers the records the items hold themselves and
 * appends the parked ones, all into the caller's queue. The item list and the pending queue are
 * each guarded by a lock on the collection itself, and each lock is held only for short index,
 * count or transfer steps.
 */
using RALROVO.Db.Server.Shared;
using RALROVO.SCADA.History.BasicPack;
using RALROVO.SCADA.History.BasicPack.Shared;
using RALROVO.SCADA.Shared;
using RALROVO.SCADA.Shared.Data;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;


namespace RALROVO.SCADA.Data.HistoryProperties.BasicPack.TorsaRixV2
{
    internal class TriggeredOnChangeSaveGroup : ITriggeredSaveGroup
    {
        /// <summary>
        /// Profile passed to items from the change handler, which has no profile argument of its
        /// own.
        /// </summary>
        TorsaRixProfile m_DbProfile;
        OnChangeTriggerCondition m_Condition;
        List<OnChangeSaveItem> m_ItemsToSave;
        /// <summary>
        /// Records built by the change handler; they wait here until FillValuesToSave moves them
        /// out.
        /// </summary>
        Queue<ValueRecord> m_PendingRecordsToSave;

        static ILogger m_Logger = ScadaServerTraceSource.LoggerFactory?.CreateLogger<TriggeredOnChangeSaveGroup>();


        public TriggeredOnChangeSaveGroup(OnChangeTriggerCondition condition, TorsaRixProfile dbProfile)
        {
            m_DbProfile = dbProfile;
            m_Condition = condition;
            m_ItemsToSave = new List<OnChangeSaveItem>();
            m_PendingRecordsToSave = new Queue<ValueRecord>();
        }

        /// <summary>
        /// Returns null rather than throwing when the index is past the end, because callers take
        /// the count under a separate lock and RemoveProperty can shrink the list in between.
        /// </summary>
        OnChangeSaveItem GetSaveItem(int index)
        {
            lock (m_ItemsToSave)
            {
                if (m_ItemsToSave.Count > index)
                {
                    return m_ItemsToSave[index];
                }
            }
            return null;
        }

        int GetItemsToSaveCount()
        {
            int itemsToSaveCount;
            lock (m_ItemsToSave)
            {
                itemsToSaveCount = m_ItemsToSave.Count;
            }
            return itemsToSaveCount;
        }


        /// <summary>
        /// The count is read once, then each item is fetched under its own short lock, so item
        /// calls run without holding m_ItemsToSave. Records the items hold pending are queued
        /// first, then the records parked by the change handler. Both queues end up empty.
        /// </summary>
        public void FillValuesToSave(DateTime utcNow, Queue<ValueRecord> recordsToSave, TorsaRixProfile dbProfile)
        {
            Queue<ValueRecord> pendingRecordsToSave = new Queue<ValueRecord>();
            int itemsCount = GetItemsToSaveCount();
            for (int itemsIdx = 0; itemsIdx < itemsCount; itemsIdx++)
            {
                GetSaveItem(itemsIdx)?.GetPendingRecordToSave(pendingRecordsToSave, dbProfile);
            }
            lock (m_PendingRecordsToSave)
            {
                while (pendingRecordsToSave.Count > 0)
                {
                    recordsToSave.Enqueue(pendingRecordsToSave.Dequeue());
                }
                while (m_PendingRecordsToSave.Count > 0)
                {
                    recordsToSave.Enqueue(m_PendingRecordsToSave.Dequeue());
                }
            }
        }


        /// <summary>
        /// The change handler is attached before the item is listed, so a change raised in that gap
        /// finds no matching item and yields no record.
        /// </summary>
        public void AddProperty(TorsaRixSettingsValueProperty valueProperty, TorsaRixProfileAssociation profileAssociation, TriggerCondition condition)
        {
            OnChangeSaveItem itemToSave = new OnChangeSaveItem(valueProperty, profileAssociation, condition);
            if (itemToSave.SaveParameters.PropertyToSave != null)
                itemToSave.SaveParameters.PropertyToSave.DPPropertyChanged_LaunchedUnderSyncLockForDPPropertyAccess += TriggeredOnChangeSaveGroup_DPPropertyChanged_LaunchedUnderSyncLockForDPPropertyAccess;
            lock (m_ItemsToSave)
            {
                m_ItemsToSave.Add(itemToSave);
            }
        }

        /// <summary>
        /// Items are matched by reference to the changed property, so several items storing the
        /// same property each add their own record. Records are gathered in a local queue first, so
        /// the pending-queue lock is held only for the transfer.
        /// </summary>
        void TriggeredOnChangeSaveGroup_DPPropertyChanged_LaunchedUnderSyncLockForDPPropertyAccess(DPProperty property)
        {
            Queue<ValueRecord> pendingRecordsToSave = new Queue<ValueRecord>();
            {
                OnChangeSaveItem item;
                int itemsCount = GetItemsToSaveCount();
                for (int itemsIdx = 0; itemsIdx < itemsCount; itemsIdx++)
                {
                    item = GetSaveItem(itemsIdx);
                    if (item != null && item.SaveParameters.PropertyToSave == property)
                    {
                        var valueRecord = item.GetRecordToSave_LaunchedUnderSyncLockForDPPropertyAccess(m_DbProfile);
                        if (valueRecord != null)
                        {
                            pendingRecordsToSave.Enqueue(valueRecord);
                        }
                    }
                }
            }
            // Appends to any records not yet drained by FillValuesToSave, keeping arrival order.
            lock (m_PendingRecordsToSave)
            {
                while (pendingRecordsToSave.Count > 0)
                {
                    m_PendingRecordsToSave.Enqueue(pendingRecordsToSave.Dequeue());
                }
            }
        }


        public void RemoveProperty(TorsaRixSettingsValueProperty valueProperty, TorsaRixProfileAssociation profileAssociation)
        {
            OnChangeSaveItem itemToRemove;
            lock (m_ItemsToSave)
            {
                // Matches on the settings property plus the stored property name; the cast assumes
                // the provider is DpValuePropertyValueProvider, which SaveItemParameters demands
                // when items are built. The item is found and removed under the same lock.
                itemToRemove = m_ItemsToSave.Find(sip => sip.SaveParameters.DbSettingsValueProperty == valueProperty && sip.SaveParameters.PropertyToSave?.Name == (profileAssociation.ValueProvider as DpValuePropertyValueProvider).NameOfPropertyToStore);
                if (itemToRemove != null)
                    m_ItemsToSave.Remove(itemToRemove);
            }

            // The change handler AddProperty subscribed for the item is unsubscribed with it.
            if (itemToRemove?.SaveParameters.PropertyToSave != null)
                itemToRemove.SaveParameters.PropertyToSave.DPPropertyChanged_LaunchedUnderSyncLockForDPPropertyAccess -= TriggeredOnChangeSaveGroup_DPPropertyChanged_LaunchedUnderSyncLockForDPPropertyAccess;
        }


        /// <summary>
        /// Produces a record only when the property exists and has the Good quality bit set. Its
        /// timestamp is the property's own when the profile asks for the source timestamp,
        /// otherwise utcNow. A forced write type is tried first. If it yields nothing, the first of
        /// bool, double and string that the property can give is used. Any exception is logged and
        /// gives null.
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
                            result = TriggeredSamplingSaveGroup.CreateCorrespondingValueRecord(sip, timestampToSave);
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
                                // Math.Round uses banker's rounding by default. With
                                // DecimalPlacesForDouble 2, 3.14159 becomes 3.14 and 2.125 becomes
                                // 2.12. Doubles from the forced-type path are not rounded.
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
                // GoodThrough equals the timestamp itself, so a record covers a single instant,
                // and Keys comes from the association for this profile.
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
