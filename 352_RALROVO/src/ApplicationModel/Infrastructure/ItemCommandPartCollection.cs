using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.Collections;
using System.Windows.Input;
using System.Windows.Controls;
using RALROVO.ApplicationModel.Infrastructure;

namespace RALROVO.ApplicationModel.Infrastructure
{
	/// <summary>
	/// Chains command parts built from collection-initializer entries: actions and rendezvous
	/// accumulate until a condition or Build closes them into one part. Enumeration yields a
	/// snapshot of the closed parts only.
	/// </summary>
	public sealed class ItemCommandPartCollection<Ttarget, Tparam> : IEnumerable<Object>
		where Ttarget : class
	{
		private readonly
		Object                                m_CommandPartsLocker    = new Object ();

		private List<ItemCommandPart<Ttarget, Tparam>>    m_CommandParts          = new List<ItemCommandPart<Ttarget, Tparam>> ();
		/// <summary>
		/// Pending actions and rendezvous are buffered here until BuildTail closes them; they are
		/// not locked, so adds are expected from one thread.
		/// </summary>
		private List<Action<Ttarget, Tparam>>	          m_ActionsStack          = new List<Action<Ttarget, Tparam>> ();
		private List<RC.Rendezvous>				          m_RendezvousStack       = new List<RC.Rendezvous> ();
		private RC.WhenRendezvous                         m_LastCondition;

		/// <summary>
		/// Adds an action that will be executed as a part of the command.
		/// </summary>
		/// <param name="action">An action to set as the executor.</param>
		public void
		Add (Action<Ttarget, Tparam> action)
		{
			m_ActionsStack.Add (action);
		}

		/// <summary>
		/// Adds a rendezvous which will be imposed to further actions added to this collection.
		/// </summary>
		/// <param name="context">A rendezvous.</param>
		public void
		Add (RC.Rendezvous context)
		{
			m_RendezvousStack.Add (context);
		}

		/// <summary>
		/// Adds a condition to the collection. Previously added actions and rendezvous are closed into a command part, and the condition applies to the next one.
		/// </summary>
		/// <param name="condition">The condition to check.</param>
		public void
		Add (RC.WhenRendezvous condition)
		{
			BuildTail ();
			// The condition is stored after BuildTail, so it gates the actions added next, not the
			// ones just closed.
			m_LastCondition = condition;
		}

		/// <summary>
		/// Closes any pending tail first, so actions added after the last condition still run.
		/// Every closed part runs in add order, both for prepare and for execute.
		/// </summary>
		internal ICommand 
		Build(RoutedCommand command, Ttarget target, Func<Ttarget, Tparam, Boolean> canExecuteHandler)
		{
			/// build the tail of the chain
			BuildTail ();

			// The prepare delegate always returns true after preparing every part in add order.
			return CommandFactory.Create<Ttarget, Tparam>(command, target,
														  (a, parameter) => { lock (m_CommandPartsLocker) { foreach (var action in m_CommandParts) action.Execute (a, parameter); } },
														  null,
														  canExecuteHandler,
														  (b, parameter) => { lock (m_CommandPartsLocker) { foreach (var action in m_CommandParts) action.PrepareExecute (b, parameter); }; return true; });
        }

		private void
		BuildTail()
		{
			// The buffers are copied to arrays so the part's closure keeps its own actions after
			// the lists are cleared.
			var rendezvousArray		= m_RendezvousStack.ToArray ();
			var actionsArray		= m_ActionsStack.ToArray ();
			var lastCondition		= m_LastCondition;

			lock (m_CommandPartsLocker)
			{
				// With nothing pending and no condition no part is added, so calling BuildTail
				// twice in a row adds at most one part.
				if (rendezvousArray.Length > 0 || actionsArray.Length > 0 || lastCondition != null)
				{
					m_CommandParts.Add (ItemCommandPart<Ttarget, Tparam>.Create (lastCondition, 
																				 rendezvousArray,
																				 (target, parameter) =>
																				 {
																					// All actions of one part run inside a single lookup
																					// transaction on the global lookup.
																					using (new LookupTransactionContext (GlobalContext.LookupManager.GlobalLookup))
																					{
																						foreach (var action in actionsArray)
																							action (target, parameter);
																					}
																				 }));
					m_LastCondition = null;
					m_ActionsStack.Clear ();
					m_RendezvousStack.Clear ();
				}
			}
		}

		#region IEnumerable<Object> Members

		public IEnumerator<object> 
		GetEnumerator ()
		{
			lock (m_CommandPartsLocker)
			{
				// Returns an enumerator over a copy, so callers can enumerate without holding the
				// lock while parts are added.
				return m_CommandParts.ToList().GetEnumerator ();
			}
		}

		#endregion

		#region IEnumerable Members

		IEnumerator 
		System.Collections.IEnumerable.GetEnumerator ()
		{
			lock (m_CommandPartsLocker)
			{
				return m_CommandParts.ToList().GetEnumerator ();
			}
		}

		#endregion
	}
}
