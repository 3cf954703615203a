/*
 * Holds one step of a command: an action, optional rendezvous contexts to touch before running and
 * to enter while running, and an optional condition whose context the action is posted to instead
 * of being run directly.
 */
using System;
using System.Linq;
using RALROVO.Core.Extensions;

namespace RALROVO.ApplicationModel.Infrastructure
{
	internal sealed class CommandPart<Tparam>
	{
		private CommandPart() { }

		private RC.WhenRendezvous m_Condition;
		private RC.Rendezvous[] m_Contexts;
		private Action<Tparam> m_Action;

		internal void PrepareExecute(Tparam parameter)
		{
			if (m_Contexts == null)
				return;

			foreach (var c in m_Contexts)
			{
				c.TouchContext();
			}
		}

		internal void Execute(Tparam parameter)
		{
			if (m_Condition == null)
			{
				m_Action(parameter);
			}
			else
			{
				// With a condition, the action is posted through ContinueInContextPost on the
				// condition's context rather than run inline.
				m_Condition.GetContext().ContinueInContextPost(_ => m_Action(parameter));
			}
		}

		internal static CommandPart<Tparam> Create(RC.WhenRendezvous condition, RC.Rendezvous[] contexts, Action<Tparam> action)
		{
			return new CommandPart<Tparam>
			{
				m_Condition = condition,
				m_Contexts = contexts == null || contexts.Length == 0 ? null : contexts,
				m_Action = (Tparam parameter) =>
				{
					if (contexts == null)
					{
						action(parameter);
					}
					else
					{
						// Each rendezvous yields a context at run time. These contexts are added
						// to the current set for the action's duration, and the inner using
						// disposes them before the AddToCurrent scope ends.
						var localContexts = contexts.Select(c => c.GetContext()).ToArray();

						using (ActivityContext.AddToCurrent(localContexts))
						using (localContexts.ToDisposable())
						{
							action(parameter);
						}
					}
				}
			};
		}

		internal static CommandPart<Tparam> Create(RC.WhenRendezvous condition, RC.Rendezvous context)
		{
			return new CommandPart<Tparam>
			{
				m_Condition = condition,
				m_Action = (parameter) => { context.GetContext().Dispose(); }
			};
		}
	}
}
