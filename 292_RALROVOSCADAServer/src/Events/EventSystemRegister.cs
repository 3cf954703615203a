/*
 * Collects event system providers and record modifiers, and fans each new event record out to
 * every registered provider. The constructor sets static audit defaults, so every record and any
 * other instance share these values. Writing an event builds the record through a callback, stamps
 * the project and data point ids, and runs every modifier in registration order. The record then
 * goes to each provider. The provider map and the modifier list are each guarded by their own
 * lock.
 */
using RALROVO.Audit.Shared;
using RALROVO.SCADA.Shared;
using RALROVO.SCADA.Shared.Events;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Diagnostics;

namespace RALROVO.SCADA.Server.Events
{
    internal class EventSystemRegister:IEventSystemRegister
    {
        private Dictionary<Guid, EventSystemRegisterItem> m_Providers;
        private List<IEventRecordModifier> m_EventRecordModifiers;

        /// <summary>
        /// These assignments change static state, so constructing another instance overwrites the
        /// source type, source id and logger factory for all audit records.
        /// </summary>
        public EventSystemRegister(string sourceType, string sourceId, ILoggerFactory loggerFactory)
        {
            AuditRecord.DefaultSourceType = sourceType;
            AuditRecord.DefaultSourceId = sourceId;
            AuditParameters.SetLoggerFactory(loggerFactory);
            m_Providers = new Dictionary<Guid, EventSystemRegisterItem>();
            m_EventRecordModifiers = new List<IEventRecordModifier>();
        }

        #region IEventSystemsList

        public void Add(EventSystemDescriptor descriptor, IEventSystemProvider provider)
        {
            lock(m_Providers)
            {
                // As with data filters, the first provider for an id wins and later ones with that
                // id are ignored.
                if(!m_Providers.ContainsKey(descriptor.Id))
                {
                    m_Providers.Add(descriptor.Id, new EventSystemRegisterItem(descriptor, provider));
                }
            }
        }

        #endregion

        internal IEventSystemProvider GetProvider(Guid providerId)
        {
            lock (m_Providers)
            {
                EventSystemRegisterItem eventSystemRegisterItem;
                if(m_Providers.TryGetValue(providerId, out eventSystemRegisterItem))
                {
                    return eventSystemRegisterItem.Provider;
                }
            }
            // Returns null when no provider is registered under the id.
            return null;
        }

        /// <summary>
        /// The registered providers, in no particular order.
        /// </summary>
        internal IEventSystemProvider[] GetProviders()
        {
            lock (m_Providers)
            {
                // The array is built inside the lock, so callers can iterate it without holding
                // the lock.
                return m_Providers.Values.Select(item => item.Provider).ToArray();
            }
        }

        #region IEventSystemProvider members

        public bool AddNewEvent(Guid projectId, Func<EventRecord> recordCreator)
        {
            // Passing Guid.Empty leaves the record's DatapointId as the creator set it.
            return AddNewEventOfDatapoint(projectId, Guid.Empty, recordCreator);
        }

        public bool AddNewEventOfDatapoint(Guid projectId, Guid datapointId, Func<EventRecord> recordCreator)
        {
            bool ret = true;

            // Any exception from the creator, a modifier or a provider is traced and turns into a
            // false result. Providers earlier in the loop may already hold the record, and later
            // ones are skipped.
            try
            {
                EventRecord eventRecord = recordCreator();

                // An empty id does not overwrite the record, so a value set by the creator is
                // kept.
                if (projectId != Guid.Empty)
                {
                    eventRecord.ProjectId = projectId;
                }

                if(datapointId != Guid.Empty)
                {
                    eventRecord.DatapointId = datapointId;
                }

                // Modifiers run before any provider sees the record, so every provider receives
                // the same modified object.
                lock (m_EventRecordModifiers)
                {
                    foreach (var item in m_EventRecordModifiers)
                    {
                        item.ModifyRecord_BeforeWrite(eventRecord);
                    }
                }

                lock (m_Providers)
                {
                    foreach(EventSystemRegisterItem registerItem in m_Providers.Values)
                    {
                        // Each provider gets the projectId argument as passed, even when it is
                        // Guid.Empty and the record itself carries a project id from the creator.
                        registerItem.Provider.AddNewEvent(projectId, eventRecord);
                    }
                }
            }
            catch (Exception ex)
            {
                ScadaServerTraceSource.Engine.TraceEvent(TraceEventType.Error, 0, "Exception in writing to log: {0}", ex.ToString());
                ret = false;
            }

            return ret;
        }

        public void AddModifier(IEventRecordModifier eventRecordModifier)
        {
            lock (m_EventRecordModifiers)
            {
                // Duplicates are not checked, so a modifier added twice runs twice per event. It
                // applies only to events written after this call.
                m_EventRecordModifiers.Add(eventRecordModifier);
            }
        }

        #endregion
    }

    /// <summary>
    /// Pairs a provider with its descriptor, and ToString shows only the descriptor.
    /// </summary>
    internal struct EventSystemRegisterItem
    {
        public EventSystemDescriptor Descriptor;
        public IEventSystemProvider Provider;

        public EventSystemRegisterItem(EventSystemDescriptor descriptor, IEventSystemProvider provider)
        {
            Descriptor = descriptor;
            Provider = provider;
        }

        public override string ToString()
        {
            return string.Format("Desc: {0}", Descriptor);
        }
    }
}
