/*
 * Item-level counterpart of CommandPart that passes a target along with the parameter. It touches
 * its rendezvous contexts before execution and enters their contexts while the action runs. When a
 * condition is set, it posts the action to the condition's context.
 */
using System;
using System.Linq;
using RALROVO.Core.Extensions;

namespace RALROVO.ApplicationModel.Infrastructure
{
	/// <summary>
	/// Part of command to use with ItemCommandPartCollection
	/// Allows to use activity contexts
	/// </summary>
	internal sealed class ItemCommandPart<Ttarget, Tparam> where Ttarget : class
	{
		private ItemCommandPart() { }

		private RC.WhenRendezvous m_Condition;
		private RC.Rendezvous[] m_Contexts;
		private Action<Ttarget, Tparam> m_Action;

		internal void PrepareExecute(Ttarget target, Tparam param)
		{
			if (m_Contexts == null)
				return;

			foreach (var c in m_Contexts)
			{
				c.TouchContext();
			}
		}

		internal void Execute(Ttarget target, Tparam parameter)
		{
			if (m_Condition == null)
			{
				m_Action(target, parameter);
			}
			else
			{
				m_Condition.GetContext().ContinueInContextPost(_ => m_Action(target, parameter));
			}
		}

		internal static ItemCommandPart<Ttarget, Tparam> Create(RC.WhenRendezvous condition, RC.Rendezvous[] contexts, Action<Ttarget, Tparam> action)
		{
			return new ItemCommandPart<Ttarget, Tparam>
			{
				m_Condition = condition,
				m_Contexts = contexts.Length == 0 ? null : contexts,
				m_Action = (Ttarget target, Tparam parameter) =>
				{
					if (contexts == null)
					{
						action(target, parameter);
					}
					else
					{
						var localContexts = contexts.Select(c => c.GetContext()).ToArray();

						using (ActivityContext.AddToCurrent(localContexts))
						using (localContexts.ToDisposable())
						{
							action(target, parameter);
						}
					}
				}
			};
		}

		internal static ItemCommandPart<Ttarget, Tparam> Create(RC.WhenRendezvous condition, RC.Rendezvous context)
		{
			return new ItemCommandPart<Ttarget, Tparam>
			{
				m_Condition = condition,
				m_Action = (_, __) => { context.GetContext().Dispose(); }
			};
		}
	}
}
