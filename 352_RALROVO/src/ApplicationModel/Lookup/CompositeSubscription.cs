/*
 * Re-raises a source's collection changes for a lookup, holding them back while the parent lookup
 * has an open transaction. RaiseIfChanged folds the queued changes into net additions and removals
 * per item and raises the result. Held-back changes appear only when it is called.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using RALROVO.Core.Logging;
using System.Diagnostics;
using RALROVO.Core.Collections;
using System.Collections;

namespace RALROVO.ApplicationModel.Lookup
{
	internal class CompositeSubscription : INotifyCollectionChanged, IEnumerable<object>
	{
		public event NotifyCollectionChangedEventHandler CollectionChanged;

		private static RalrovoTraceSource m_Trace = TraceManager.Get(typeof(LookupBase), new string[] { "lookup", "appmodel", "statistics", "debug" });

		private readonly LookupBase m_Parent;
		private readonly IObservableEnumerable<object> m_Source;

		private readonly List<NotifyCollectionChangedEventArgs> m_Args = new List<NotifyCollectionChangedEventArgs>();

		public CompositeSubscription(LookupBase parent, IObservableEnumerable<object> source)
		{
			m_Parent = parent;
			m_Source = source;

			m_Source.CollectionChanged += (x, args) =>
			{
				if (m_Parent.Transaction == 0)
				{
					// Once anything is queued, later changes queue behind it even outside a
					// transaction, so they are never raised ahead of earlier ones.
					if (m_Args.Count > 0)
					{
						m_Args.Add(args);
					}
					else
					{
						m_Trace.TraceInformation("SubscriptionComposite, raising collection changed");
						var handler = CollectionChanged;
						if (handler != null)
						{
							handler(this, args);
						}
					}
				}
				else
				{
					m_Args.Add(args);
				}
			};

		}

		public void RaiseIfChanged()
		{
			if (m_Args.Count == 0)
				return;

			var processed = ProcessArgs(m_Args);

			using (var processedEnum = processed.GetEnumerator())
			{
				var hasAny = processedEnum.MoveNext();
				// Clearing here is possible because ProcessArgs reads the list only before its
				// first yield. Doing it before handlers run keeps any change a handler queues for
				// the next call.
				m_Args.Clear();

				var changedHandler = CollectionChanged;

				//simple while enough, because we are checking probable null beforehand
				while (hasAny && changedHandler != null)
				{
					//here current must not be null, because of hasAny
					changedHandler(this, processedEnum.Current);
					hasAny = processedEnum.MoveNext();
				}
			}
		}

		private IEnumerable<NotifyCollectionChangedEventArgs> ProcessArgs(List<NotifyCollectionChangedEventArgs> args)
		{
			// Net count per item: each appearance in OldItems subtracts one and each in NewItems
			// adds one. overlap records whether any item appeared more than once.
			var states = new Dictionary<object, int>(args.Count * 2);
			var overlap = false;

			for (int i = 0; i < args.Count; i++)
			{
				if (args[i].Action == NotifyCollectionChangedAction.Reset)
				{
					// Reset carries no item lists, so it cannot be merged; one Reset stands for all queued changes.
					yield return new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset);
					yield break;
				}

				if (args[i].OldItems != null)
				{
					for (int j = 0; j < args[i].OldItems.Count; j++)
					{
						int state;
						overlap |= states.TryGetValue(args[i].OldItems[j], out state);
						states[args[i].OldItems[j]] = state - 1;
					}
				}

				if (args[i].NewItems != null)
				{
					for (int j = 0; j < args[i].NewItems.Count; j++)
					{
						int state;
						overlap |= states.TryGetValue(args[i].NewItems[j], out state);
						states[args[i].NewItems[j]] = state + 1;
					}
				}
			}

			// A lone change that touches no item twice is raised unchanged.
			if (!overlap && args.Count == 1)
			{
				yield return args[0];
				yield break;
			}

			{
				var addedBuffer = new List<object>(states.Count);
				var removedBuffer = new List<object>(states.Count);

				foreach (var kvp in states)
				{
					// Items whose adds and removes cancel out are dropped, so Add X followed by
					// Remove X leaves X at 0 and nothing is raised for it.
					if (kvp.Value == 0)
					{
						continue;
					}
					else if (kvp.Value < 0)
					{
						removedBuffer.Add(kvp.Key);

						if (kvp.Value < -1)
						{
							// This is an overlap
							Debug.Assert(false, "LookupTransaction contains multiple removes for certain item");
							// For a count below -1, the buffered items are flushed as one Replace,
							// and the extra removals follow as single Remove events. For -3 that
							// is a Replace holding X and then two Remove events for X.
							yield return new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Replace, addedBuffer.ToArray(), removedBuffer.ToArray());

							var itemsToRemove = new object[] { kvp.Key };
							for (int i = -1; i >  kvp.Value; i--)
								yield return new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, itemsToRemove);

							removedBuffer.Clear();
							addedBuffer.Clear();
						}
					}
					else
					{
						addedBuffer.Add(kvp.Key);

						if (kvp.Value > 1)
						{
							// This is an overlap
							Debug.Assert(false, "LookupTransaction contains multiple adds for certain item");
							// Same for counts above 1: +3 gives a Replace holding X and then two
							// Add events for X.
							yield return new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Replace, addedBuffer.ToArray(), removedBuffer.ToArray());

							var itemsToAdd = new object[] { kvp.Key };
							for (int i = 1; i < kvp.Value; i++)
								yield return new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, itemsToAdd);

							removedBuffer.Clear();
							addedBuffer.Clear();
						}
					}
				}

				if (addedBuffer.Count > 0 || removedBuffer.Count > 0)
				{
					// The remaining net changes go out as one Replace with additions as new items
					// and removals as old items. Add X and Add Y give new items X and Y and no old
					// items.
					yield return new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Replace, addedBuffer.AsReadOnly(), removedBuffer.AsReadOnly());
				}
			}
		}

		public IEnumerator<object> GetEnumerator()
		{
			return m_Source.GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return this.GetEnumerator();
		}
	}
}
