/*
 * Serves as the MEF-exported event aggregator, holding one event object per event type.
 */
using System;
using System.Collections.Concurrent;
using System.ComponentModel.Composition;
using Microsoft.Practices.Composite.Events;

namespace RALROVO.ApplicationModel.Infrastructure
{
	[Export(typeof(IEventAggregator))]
	internal class EventAggregator : IEventAggregator
	{
		private readonly ConcurrentDictionary<Type, EventBase> m_Events = new ConcurrentDictionary<Type, EventBase>();

		public TEventType GetEvent<TEventType>() where TEventType : EventBase
		{
			// The first request creates the event through its parameterless constructor; later
			// requests return the stored instance.
			return (TEventType)this.m_Events.GetOrAdd(typeof(TEventType), key => (EventBase)Activator.CreateInstance<TEventType>());
		}
	}
}
