/*
 * Collects command parts from a collection initializer and turns them into one ICommand. Actions
 * and rendezvous contexts accumulate until a WhenRendezvous condition or Build closes the pending
 * group into a CommandPart, so a condition applies to the items added after it. For example { a1,
 * r1, whenX, a2 } yields a part with no condition, contexts [r1] and actions [a1], then a part
 * with whenX, no contexts and actions [a2].
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using RALROVO.Core.Utility;

namespace RALROVO.ApplicationModel.Infrastructure
{
	public sealed class CommandPartCollection<Tparam> : IEnumerable<Object>
	{
		private readonly object m_CommandPartsLocker = new object();
		private List<CommandPart<Tparam>> m_CommandParts = new List<CommandPart<Tparam>>();

		private List<Action<Tparam>> m_ActionsStack = new List<Action<Tparam>>();

		private List<RC.Rendezvous> m_RendezvousStack = new List<RC.Rendezvous>();
		private RC.WhenRendezvous m_LastCondition;

		public void Add(Action<Tparam> action)
		{
			m_ActionsStack.Add(action);
		}

		public void Add(RC.Rendezvous context)
		{
			m_RendezvousStack.Add(context);
		}

		public void Add(RC.WhenRendezvous condition)
		{
			BuildTail();

			m_LastCondition = condition;
		}

		/// <summary>
		/// Builds typed command using routedCommand and canExecuteHandler as the base,
		/// uses active context collection to build command parts
		/// </summary>
		internal ICommand Build(RoutedCommand command, Func<Tparam, bool> canExecuteHandler)
		{
			BuildTail();

			return CommandFactory.Create<Tparam>(
				command,
				(parameter) =>
				{
					// Parts run in the order they were built, and the lock keeps a concurrent
					// BuildTail from changing the list mid-run.
					lock (m_CommandPartsLocker)
					{
						foreach (var pc in m_CommandParts)
						{
							pc.Execute(parameter);
						}
					}
				},
				null,
				canExecuteHandler,
				(parameter) =>
				{
					// Touches every part's rendezvous contexts before execution and always returns
					// true.
					lock (m_CommandPartsLocker)
					{
						foreach (var pc in m_CommandParts)
						{
							pc.PrepareExecute(parameter);
						}
					}

					return true;
				});
		}

		private void BuildTail()
		{
			var capturedRendezvous = m_RendezvousStack.ToArray();
			var capturedActions = m_ActionsStack.ToArray();
			var capturedLastRendezvous = m_LastCondition;

			lock (m_CommandPartsLocker)
			{
				// A group is built when it holds any action, context or condition, so a condition
				// with no actions still yields a part.
				if (capturedRendezvous.Length != 0 || capturedActions.Length != 0 || capturedLastRendezvous != null)
				{
					m_CommandParts.Add(CommandPart<Tparam>.Create(
						capturedLastRendezvous,
						capturedRendezvous,
						(parameter) =>
						{
							// All actions of one group run inside a single
							// LookupTransactionContext on the global lookup.
							using (new LookupTransactionContext(GlobalContext.LookupManager.GlobalLookup))
							{
								foreach (var a in capturedActions)
								{
									a(parameter);
								}
							}
						}));

					m_LastCondition = null;
					m_ActionsStack.Clear();
					m_RendezvousStack.Clear();
				}
			}
		}

		public IEnumerator<Object> GetEnumerator()
		{
			lock (m_CommandPartsLocker)
			{
				// Returns an enumerator over a copy, so enumeration does not hold the lock.
				return ((IEnumerable<Object>)m_CommandParts.ToList()).GetEnumerator();
			}
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			lock (m_CommandPartsLocker)
			{
				return m_CommandParts.ToList().GetEnumerator();
			}
		}
	}
}
