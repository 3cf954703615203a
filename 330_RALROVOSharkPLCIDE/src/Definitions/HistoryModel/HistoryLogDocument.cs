using System;
using System.Collections.Generic;
using System.Linq;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core.Collections;
using RALROVO.Core.Extensions;
using RALROVO.SharkPLC.ImageParser;

namespace RALROVO.SharkPLC.IDE.Definitions.HistoryModel
{
    /// <summary>
    /// One time of a history log's timeline (a row of the log's view).
    /// </summary>
    public class HistoryLogTimestamp
    {
        public HistoryLogTimestamp(DateTime timestamp)
        {
            Timestamp = timestamp;
        }

        public DateTime Timestamp { get; private set; }
    }

    /// <summary>
    /// The document of a history log item (never came; written from its callers in 330):
    /// the log's probes (<see cref="Probeset"/>, following the item's
    /// <see cref="HistoryLogProperties.Probes"/>) and the values recorded for them while debugging,
    /// by time. A value for a probe the log doesn't have is not kept. The first value at a new
    /// time adds that time to <see cref="Timeline"/> (the log's view and the chart series follow it).
    /// Values are not saved with the solution.
    /// </summary>
    public class HistoryLogDocument : IDocument
    {
        private readonly object m_Lock = new object();
        private readonly Dictionary<DateTime, Dictionary<VariableProbe, Value>> m_Values = new Dictionary<DateTime, Dictionary<VariableProbe, Value>>();
        private readonly ObservableCollectionImpl<VariableProbe> m_Probeset = new ObservableCollectionImpl<VariableProbe>();
        private readonly ObservableCollectionImpl<HistoryLogTimestamp> m_Timeline = new ObservableCollectionImpl<HistoryLogTimestamp>();
        private readonly IDisposable m_ProbesSubscription;

        public HistoryLogDocument(Item parent)
        {
            Parent = parent;
            UpdateProbes();
            if (parent != null)
                m_ProbesSubscription = parent.AddPropertyChangedHandler(x => UpdateProbes(), HistoryLogProperties.Probes.Name);
        }

        /// <summary>The history log item.</summary>
        public Item Parent { get; private set; }

        public IObservableList<VariableProbe> Probeset => m_Probeset;

        public IObservableList<HistoryLogTimestamp> Timeline => m_Timeline;

        /// <summary>
        /// Takes the log's probes again from its item: removed ones leave the set, new ones join it.
        /// </summary>
        public void UpdateProbes()
        {
            var probes = (Parent == null ? null : HistoryLogProperties.Probes.Get(Parent)) ?? Enumerable.Empty<VariableProbe>();
            var set = new HashSet<VariableProbe>(probes, VariableProbeEqualityComparer.Current);

            foreach (var removed in m_Probeset.Where(p => !set.Contains(p)).ToArray())
                m_Probeset.Remove(removed);

            foreach (var probe in set)
                if (!m_Probeset.Contains(probe, VariableProbeEqualityComparer.Current))
                    m_Probeset.Add(probe);
        }

        /// <summary>
        /// Records the value of a probe at a time; false when the log doesn't have the probe.
        /// </summary>
        public bool TryAddValue(DateTime timestamp, VariableProbe probe, Value value)
        {
            if (probe == null || !m_Probeset.Contains(probe, VariableProbeEqualityComparer.Current))
                return false;

            bool newTime;
            lock (m_Lock)
            {
                newTime = !m_Values.TryGetValue(timestamp, out var values);
                if (newTime)
                {
                    values = new Dictionary<VariableProbe, Value>(VariableProbeEqualityComparer.Current);
                    m_Values.Add(timestamp, values);
                }
                values[probe] = value;
            }

            if (newTime)
                m_Timeline.Add(new HistoryLogTimestamp(timestamp));

            return true;
        }

        /// <summary>The value of a probe at a time, or null when none was recorded.</summary>
        public Value GetValueOrNull(DateTime timestamp, VariableProbe probe)
        {
            lock (m_Lock)
            {
                if (probe != null && m_Values.TryGetValue(timestamp, out var values) && values.TryGetValue(probe, out var value))
                    return value;
            }
            return null;
        }

        /// <summary>Forgets every recorded value (the probes stay).</summary>
        public void ClearValues()
        {
            lock (m_Lock)
            {
                m_Values.Clear();
            }
            m_Timeline.Clear();
        }
    }
}
