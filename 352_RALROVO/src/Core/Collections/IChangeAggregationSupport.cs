/*
 * Aggregate returns an IDisposable; IsAggregating and AggregationBeginEndEvent report the
 * aggregation state.
 */
using System;

namespace RALROVO.Core.Collections
{
    public interface IChangeAggregationSupport
    {
        IDisposable Aggregate();

        bool IsAggregating { get; }

        event Action<bool> AggregationBeginEndEvent;
    }
}
