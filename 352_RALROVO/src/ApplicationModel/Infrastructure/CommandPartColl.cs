/*
 * Assembles a composite command from a collection-initializer list of actions and synchronisation
 * points. Actions and RC.Rendezvous entries collect into a pending segment; each RC.WhenRendezvous
 * entry closes that segment into a CommandPart and becomes the condition of the next one. Build
 * closes the last segment and gets the command from CommandFactory. Before execution every part
 * touches its rendezvous contexts; on execution the parts run in insertion order, and a part with
 * a condition is posted to that condition's context instead of running inline.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using RALROVO.Core.Extensions;

namespace RALROVO.ApplicationModel.Infrastructure
{
    /// <summary>
    /// колекция частей команд, готовящая фабрику к созданию нового типа команды
    /// </summary>
    /// <typeparam name="T">тип параметра комманды</typeparam>
    public sealed class CommandPartColl<T>:IEnumerable<object>
    {
        /// <summary>
        /// Condition for the segment being gathered; it is null for the first segment, which
        /// therefore runs inline.
        /// </summary>
        private RC.WhenRendezvous m_LastCondition;


        /// <summary>
        /// Together with the other Add overloads and IEnumerable, this allows C#
        /// collection-initializer syntax; actions keep their order within the current segment.
        /// </summary>
        public void Add(Action<T> o)
        {
            m_ActionsStack.Add(o);
        }

        public void Add(RC.Rendezvous cont)
        {
            m_RendsStack.Add(cont);
        }

        /// <summary>
        /// Closes the pending segment before storing cond, so cond governs only entries added after
        /// it. Example: { a1, r1, When(r1), a2 } yields part 1 (no condition, contexts [r1], action
        /// a1) and, at Build, part 2 (condition When(r1), no contexts, action a2).
        /// </summary>
        public void Add(RC.WhenRendezvous cond)
        {
            BuildTail();
            m_LastCondition = cond;
        }

        public ICommand Build(RoutedCommand command, Func<T, bool> canExecuteHandler)
        {
            // A segment is produced even when nothing is pending, so an empty collection builds
            // one part with no actions.
            BuildTail();
            return CommandFactory.Create<T>(command,
                                            p =>
                                                {
                                                    // Parts run in the order their segments were closed.
                                                    foreach (CommandPart habitant in m_CommandParts)
                                                    {
                                                        habitant.Execute(p);
                                                    }
                                                },
                                            null,
                                            canExecuteHandler,
                                            p =>
                                                {
                                                    // Touches every part's rendezvous contexts before
                                                    // any part executes, and returns true so execution
                                                    // is never blocked.
                                                    foreach (CommandPart habitant in m_CommandParts)
                                                    {
                                                        habitant.PrepareExecute(p);
                                                    }
                                                    return true;
                                                });
        }

        private void BuildTail()
        {
            // ToArray copies the pending lists, so clearing them below does not change what the
            // new part runs.
            RC.Rendezvous[] rends = m_RendsStack.ToArray();
            Action<T>[] act = m_ActionsStack.ToArray();
            m_CommandParts.Add(CommandPart.Create(m_LastCondition, rends, p =>
            {
                // All actions of one segment run inside a single LookupTransactionContext on the
                // global lookup, disposed after the loop.
                using (new LookupTransactionContext(GlobalContext.LookupManager.GlobalLookup))
                {
                    foreach (var i in act)
                    {
                        i(p);
                    }
                }
            }));
            // The next segment starts with no condition unless another WhenRendezvous is added.
            m_LastCondition = null;
            m_ActionsStack.Clear();
            m_RendsStack.Clear();
        }

        /// <summary>
        /// отдельная часть команды, которая правильным образом строится в методе build
        /// </summary>
        private sealed class CommandPart
        {
            private RC.WhenRendezvous m_Condition;
            private RC.Rendezvous[] m_Contexts;
            private Action<T> m_Action;

            private CommandPart()
            {
            }

            internal void PrepareExecute(T param)
            {
                // Parts whose segment had no rendezvous store null here and touch nothing.
                if (m_Contexts == null) { return; }
                foreach (var i in m_Contexts)
                {
                    i.TouchContext();
                }
            }

            internal void Execute(T param)
            {
                if (m_Condition == null)
                {
                    m_Action(param);
                }
                else
                {
                    // The action is not run now but handed to ContinueInContextPost on the
                    // condition's context, and Execute returns at once.
                    m_Condition.GetContext().ContinueInContextPost(_ => m_Action(param));
                }
            }

            internal static CommandPart Create(RC.WhenRendezvous cond, RC.Rendezvous[] contexts, Action<T> action)
            {
                return new CommandPart
                       	{
                       		m_Condition = cond,
                       		m_Contexts = contexts.Length == 0 ? null : contexts,
                       		m_Action = a =>
                       		           	{
                       		           		// This tests the contexts argument, not m_Contexts, so
                       		           		// an empty array still takes the context branch below,
                       		           		// with no contexts.
                       		           		if (contexts == null)
                       		           		{
                       		           			action(a);
                       		           			return;
                       		           		}
                       		           		// Each rendezvous context is fetched, being created in
                       		           		// the workspace if absent. It is added to the current
                       		           		// activity context while the action runs, and is
                       		           		// wrapped by ToDisposable in the inner using.
                       		           		var ctx = contexts.Select(c => c.GetContext()).ToArray();
                       		           		using (ActivityContext.AddToCurrent(ctx))
                       		           		{
                       		           			using (ctx.ToDisposable())
                       		           			{
                       		           				action(a);
                       		           			}
                       		           		}
                       		           	},
                       	};
            }

            internal static CommandPart Create(RC.WhenRendezvous cond, RC.Rendezvous context)
            {
                // A part whose action only disposes the named rendezvous context, posted under
                // cond when one is given.
                return new CommandPart
                {
                    m_Condition = cond,
                    m_Action = _ => context.GetContext().Dispose(),
                };
            }
        }

        //список выполняемых команд
        private readonly List<CommandPart> m_CommandParts = new List<CommandPart>();
        //временный стек окружений
        private readonly List<RC.Rendezvous> m_RendsStack = new List<RC.Rendezvous>();
        //временный стек операций
        private readonly List<Action<T>> m_ActionsStack = new List<Action<T>>();


        #region Implementation of IEnumerable

        public IEnumerator<object> GetEnumerator()
        {
            // Enumerates built parts, not pending entries; List<CommandPart>'s enumerator converts
            // to IEnumerator<object> through covariance.
            return m_CommandParts.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return m_CommandParts.GetEnumerator();
        }

        #endregion
    }

    public static class RC
    {
        #region Rendezvous

        [System.Diagnostics.DebuggerDisplay("rendezvous, act = {m_ActivationCount}")]
        private class RendezvousContext : ActivityContextBase
        {
            public override bool ExtendsLifetime
            {
                get
                {
                    // Always true for this context type.
                    const bool b = true;
                    return b;
                }
            }

            #region Overrides of ActivityContextBase

            /// <summary>
            /// Nothing to release on disposal.
            /// </summary>
            protected override void DisposeCore()
            {
            }

            #endregion

            public override string ToString()
            {
                return string.Format("rendezvous, act = {0}", m_ActivationCount);
            }
        }

        public class Rendezvous
        {
            internal string m_Key;

            internal Rendezvous(string id)
            {
                // Workspace key. Lookups go by key, so two instances made from the same name reach
                // the same context.
                m_Key = "RendezvousContext_" + id;
            }

            /// <summary>RC.Get under the name 419's command contracts call it by.</summary>
            public static Rendezvous Get(string name)
            {
                // Returns a new instance on each call; equal names still share one workspace
                // entry.
                return RC.Get(name);
            }

            internal virtual ActivityContextBase GetContext()
            {
                object ctxO;
                if (!CommandContext.CurrentWorkspace.TryGetValue(m_Key, out ctxO))
                {
                    // When the workspace has no entry for the key, a new RendezvousContext is
                    // captured and stored under it; the stored object is what gets returned.
                    using(ActivityContextBase rendCtx = ActivityContext.Capture(new RendezvousContext(), 1)) CommandContext.CurrentWorkspace.Add(m_Key, ctxO = rendCtx);
                }
                return (ActivityContextBase)ctxO;
            }

            internal void TouchContext()
            {
                object ctxO;
                if (!CommandContext.CurrentWorkspace.TryGetValue(m_Key, out ctxO))
                {
                    using (ActivityContextBase rendCtx = ActivityContext.Capture(new RendezvousContext(), 1)) CommandContext.CurrentWorkspace.Add(m_Key, rendCtx);
                }
                else
                {
                    // An existing context is captured again, not replaced.
                    ActivityContext.Capture((ActivityContextBase)ctxO, 1);
                }
            }
        }

        public class WhenRendezvous : Rendezvous
        {
            private Rendezvous m_Inner;

            /// <summary>
            /// Its own key is built from inner's key, so for name x it becomes
            /// RendezvousContext_RendezvousContext_x. GetContext is redirected to inner, while the
            /// inherited TouchContext uses this longer key.
            /// </summary>
            internal WhenRendezvous(Rendezvous inner)
                : base(inner.m_Key)
            {
                m_Inner = inner;
            }

            internal override ActivityContextBase GetContext()
            {
                return m_Inner.GetContext();
            }
        }

        /// <summary>
        /// точка синхронизации всех выполнений в контексте этой команды
        /// создает контекст, если контекста нет, соединяет его с текущим, потребляет его жизнь (не дает умереть) т.е. ты продляет жизнь своего предка на время выполния команды
        /// </summary>
        /// <param name="name">id контекста</param>
        public static Rendezvous Get(string name)
        {
            return new Rendezvous(name);
        }

        /// <summary>
        /// создаёт точку в потоке выполнения команды после которой все параллельные выполнения, получившие контексты from(и их подвыполнения) будут синхронизированы
        /// создает контекст, если контекста нет, соединяет его с текущим, потребляет его жизнь (не дает умереть) т.е. ты продляет жизнь своего предка на время выполния команды
        /// </summary>
        /// <param name="rc1">точка, до которой выполняется первый контекст</param>
        public static WhenRendezvous When(Rendezvous rc1)
        {
            return new WhenRendezvous(rc1);
        }
        #endregion
    }
}
