/*
 * Listens to a collection's change events through CollectionChangedEventManager and forwards each
 * one to an action together with the source's items of type T.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;

namespace RALROVO.ApplicationModel.Lookup
{
	internal class Subscription<T> : IWeakEventListener, IDisposable
	{
		private INotifyCollectionChanged m_Source;
		Action<IEnumerable<T>, NotifyCollectionChangedEventArgs> m_Action;

		public Subscription(INotifyCollectionChanged source, Action<IEnumerable<T>, NotifyCollectionChangedEventArgs> action)
		{
			m_Source = source;
			m_Action = action;
		}

		public bool ReceiveWeakEvent(Type managerType, object sender, EventArgs args)
		{
			// Returning false reports the event as not handled when it comes from another source
			// or another manager.
			if (sender != m_Source)
				return false;

			if (managerType != typeof(CollectionChangedEventManager))
				return false;

			// OfType filters lazily, and the sequence is null when the source is not IEnumerable.
			m_Action((sender as IEnumerable)?.OfType<T>(), args as NotifyCollectionChangedEventArgs);
			return true;
		}

		public void Dispose()
		{
			CollectionChangedEventManager.RemoveListener(m_Source, this);
		}
	}
}
