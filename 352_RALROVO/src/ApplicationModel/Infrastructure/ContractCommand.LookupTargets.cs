/*
 * Keeps a locked, live list of the target contract's lookup entries for a routed command model by
 * subscribing to a key in the global lookup during construction. Lookup change events are replayed
 * onto the local list: additions and removals are mirrored, any other action rebuilds the list
 * from the sender, and a null sender empties it. After each event the optional refresh callback
 * runs outside the lock, and readers take copies through TargetsSnapshot.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Linq;
using System.Windows.Input;
using System.ComponentModel.Composition;
using System.Collections.Specialized;
using RALROVO.Core.Logging;

namespace RALROVO.ApplicationModel.Infrastructure
{
	/// <summary>
	/// Contract-aware command.
	/// </summary>
	/// <typeparam name="TT">Target contract type.</typeparam>
	/// <typeparam name="T">Command parameter type</typeparam>
	internal class ContractCommand<TT, T> : RoutedCommandModel<T>
		where TT : class 
	{
		private static readonly RalrovoTraceSource m_Trace = TraceManager.Get("declaration", "command", "debug");
		internal static readonly TT[] EmptyTargets = new TT[0];

		[Import]
		private LookupManager m_Lookup;
		private IDisposable m_Subscription;

		public TT[] TargetsSnapshot
		{
			get
			{
				TT[] retVal;
				// Copying under the same lock the lookup handler uses keeps a reader from seeing a
				// half-applied reset, and callers get an array they may enumerate freely.
				lock (this.locker)
				{
					retVal = this.m_Targets
						.ToArray();
				}
				return retVal;
			}
		}

		private IList<TT> m_Targets = new System.Collections.ObjectModel.ObservableCollection<TT>();
		private readonly Object locker = new Object();

		internal ContractCommand(string lookupkey, RoutedCommand id, Action<ContractCommand<TT, T>> refresh, Action<T> execute, Action<T> afterexecute, Func<T, Boolean> canExecute, Func<T, Boolean> beforeExecute)
			: base(id, execute, afterexecute, canExecute, beforeExecute)
		{
			// Composition must run before the subscription below, because m_Lookup is only filled
			// by this import.
			AttributedModelServices.ComposeParts(GlobalContext.Container, this);
			m_Subscription = this.m_Lookup.GlobalLookup.Subscribe(lookupkey, (sender, e) =>
			{
				lock (this.locker)
				{
				if (sender != null)
				{
					switch (e.Action)
					{
						case NotifyCollectionChangedAction.Add:
							{
								m_Trace.Debug("{0} refresh = {1} (add entry)", id.Name, refresh != null);
								foreach (Object o in e.NewItems)
									this.m_Targets.Add((TT)o);
								break;
							}
						case NotifyCollectionChangedAction.Remove:
							{
								m_Trace.Debug("{0} refresh = {1} (remove entry)", id.Name, refresh != null);
								foreach (Object o in e.OldItems)
									this.m_Targets.Remove((TT)o);
								break;
							}
						default:
							{
								m_Trace.Debug("{0} refresh = {1} (reset)", id.Name, refresh != null);
								this.m_Targets.Clear();
								foreach (Object o in sender) this.m_Targets.Add((TT)o);
								break;
							}
					}
				}
				else
				{
					this.m_Targets.Clear();
				}
				}
				if (refresh != null) refresh(this);
			});
		}
	}
}
