/*
 * Runs the registered commands that pass ShouldExecute as one guarded batch. Each IGuardedCommand
 * may veto in BeforeExecute, and commands run only if none vetoed. AfterExecute calls go to
 * ContinueInContextPost with the activity contexts captured at entry, inside a lookup transaction.
 */
using RALROVO.Core;
using RALROVO.Core.Extensions;
using Microsoft.Practices.Composite.Presentation.Commands;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Windows.Input;

namespace RALROVO.ApplicationModel.Infrastructure
{
    public sealed class CompositeCommand : Microsoft.Practices.Composite.Presentation.Commands.CompositeCommand
    {
        public override void Execute(object parameter)
        {
            #region optimization

            // Materialized once so the before, execute and after passes all walk the same command
            // list.
            List<ICommand> commands =
                RegisteredCommands
                .Where(ShouldExecute)
                .ToList();

            // Taken before any command runs, so the contexts reflect the state at entry.
            ActivityContextBase[] contexts =
                ActivityContext.Supporting(ActivityContext.Current)
                .ToArray();

            bool canQueryExecute = true;

            #endregion

            using (var cc = new DummyContext())
            {
                // --- Before
                for (int i = 0; i < commands.Count; ++i)
                {
                    var rc = commands[i] as IGuardedCommand;
                    // The non-short-circuit &= calls every BeforeExecute even after a veto;
                    // results true, false, true leave false. Commands without the guard interface
                    // never veto.
                    canQueryExecute &= rc == null || rc.BeforeExecute(parameter);
                }

                if (canQueryExecute)
                {
                    for (int i = 0; i < commands.Count; ++i)
                    {
                        commands[i].Execute(parameter);
                    }
                }

                // Reached whether or not the batch executed, so AfterExecute follows every
                // BeforeExecute.
                cc.ContinueInContextPost(contexts, cc1 =>
                {
                    using (new LookupTransactionContext(GlobalContext.LookupManager.GlobalLookup))
                    {
                        for (int i = 0; i < commands.Count; ++i)
                        {
                            var rc = commands[i] as IGuardedCommand;
                            if (rc != null)
                                rc.AfterExecute(parameter);
                        }
                    }
                });
            }
        }


        /// <summary>
        /// Context with no-op disposal that reports ExtendsLifetime as true.
        /// </summary>
        [DebuggerDisplay("dummy, act = {m_ActivationCount}")]
        sealed class DummyContext : ActivityContextBase
        {
            protected override void DisposeCore()
            {
            }

            public override bool ExtendsLifetime
            {
                get
                {
                    return true;
                }
            }

            public override string ToString()
            {
                return string.Format("dummy, act = {0}", m_ActivationCount);
            }
        }
    }
}
