/*
 * Debounces recompile requests. Callers queue project references and start a 100 ms dispatcher
 * timer. Each tick checks whether the quiet period since the last request has passed, then
 * rebuilds all queued projects in one bundle limited to the declaration, parse and generate
 * phases. All state is static and shared by every instance; Current is the first exported
 * instance. A new build first cancels the running one through a shared token source and is chained
 * after it. Running a compile command cancels the pending recompile.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Threading;
using RALROVO.ApplicationModel;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core.Extensions;
using RALROVO.SharkPLC.Compiler;
using RALROVO.SharkPLC.IDE.Definitions.BuildAndDeploy;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using RALROVO.SharkPLC.IDE.Definitions.Tasks;

namespace RALROVO.SharkPLC.IDE.Definitions.CodeModel.Service
{
    [InheritedExport]
    public class RecompilationManager
    {
        /// <summary>
        /// Throws IndexOutOfRangeException if the container exported no instance.
        /// </summary>
        public static RecompilationManager Current => m_DefinedManagers[0];

        public void IssueRecompile(Item project, TimeSpan? timeHorizon = null)
        {
            if (timeHorizon.HasValue)
            {
                // This can only shorten the horizon. A null stored value counts as MaxValue, so
                // the first request is taken as given. With a stored 3 s, a 1 s request gives 1 s,
                // and a later 5 s request still leaves 1 s. Locking the Lazy wrapper does not
                // create the timer.
                lock (m_Timer)
                {
                    m_TimeHorizon = TimeSpan.FromTicks(Math.Min((m_TimeHorizon ?? TimeSpan.MaxValue).Ticks, timeHorizon
                        .Value.Ticks));
                }
            }

            IssueRecompile_Inner(project);
        }

        public void IssueRecompile(IEnumerable<Item> projects, TimeSpan? timeHorizon = null)
        {
            if (timeHorizon.HasValue)
            {
                lock (m_Timer)
                {
                    m_TimeHorizon = TimeSpan.FromTicks(Math.Min((m_TimeHorizon ?? TimeSpan.MaxValue).Ticks, timeHorizon
                        .Value.Ticks));
                }
            }

            IssueRecompile_Inner(projects);
        }

        /// <summary>
        /// With no build recorded, the action runs at once on the caller's thread and a throwaway
        /// context is returned. Otherwise it is chained after the current build, and that build's
        /// context is returned.
        /// </summary>
        public ActivityContextBase EnqueueOrRunAction(Action action)
        {
            if (m_CurrentRecompileActivity is null)
            {
                using var dummyContext = new DummyContext();
                action();
                return dummyContext;
            }

            m_CurrentRecompileActivity.ContinueInContext(_ => action());
            return m_CurrentRecompileActivity;
        }

        public ActivityContextBase EnqueueOrRunActionPost(Action action)
        {
            if (m_CurrentRecompileActivity is null)
            {
                using var dummyContext = new DummyContext();
                // Unlike EnqueueOrRunAction, this is posted to the UI context rather than run
                // inline.
                GlobalContext.UIContext.PostInContext(_ => action(), null);
                return dummyContext;
            }

            m_CurrentRecompileActivity.ContinueInContextPost(_ => action());
            return m_CurrentRecompileActivity;
        }

        /// <summary>
        /// Setting m_RecompileIssued makes later ticks return early until a new request sets
        /// m_LastChange again. Queued projects stay in m_Projects and are built with the next
        /// recompile.
        /// </summary>
        public void TryCancelRecompile()
        {
            lock (m_Timer)
            {
                TryCancelCurrentRecompileActivity();
                m_RecompileIssued = true;
                m_LastChange = null;
                m_TimeHorizon = null;
            }
        }

        public RecompilationManager()
        {
        }

        /// <summary>
        /// Stamping m_LastChange moves the deadline on the next tick. Start creates the timer on
        /// first use and is harmless if it is already running.
        /// </summary>
        private static void IssueRecompile_Inner(Item project)
        {
            lock (m_Projects)
            {
                m_Projects.Add(project.GetRef());
                m_LastChange = DateTime.Now;
                m_Timer.Value.Start();
            }
        }

        private static void IssueRecompile_Inner(IEnumerable<Item> projects)
        {
            lock (m_Projects)
            {
                foreach (Item p in projects) m_Projects.Add(p.GetRef());
                m_LastChange = DateTime.Now;
                m_Timer.Value.Start();
            }
        }

        /// <summary>
        /// Runs on every timer tick. It returns early until the deadline has passed and a build has
        /// not yet been issued for the current burst of requests.
        /// </summary>
        private static void IssueRecompile()
        {
            TimeSpan timeHorizon = TimeSpan.Zero;
            DateTime? lastChange = null;
            // Last change and horizon are read and cleared together, so each burst moves the
            // deadline only once and the default 3 s applies when no caller asked for less.
            lock (m_Timer)
            {
                timeHorizon = m_TimeHorizon ?? m_DefaultTimeHorizon;
                lastChange = m_LastChange;
                m_LastChange = null;
                m_TimeHorizon = null;
            }

            var activeRootCommand = GlobalContext.LookupManager
                .GlobalLookup["ActiveRootCommand"]
                .OfType<CommandContext>()
                .FirstOrDefault();

            // If a compile command is active, the pending recompile is dropped rather than racing
            // it.
            if ((activeRootCommand?.Command).IsInCategory("BuildCommandsCategory.Compile"))
            {
                Current.TryCancelRecompile();
                return;
            }

            if (lastChange.HasValue)
            {
                // Example: a change at 10:00:00.0 with the default horizon gives a deadline of
                // 10:00:03.0, and ticks every 100 ms wait until then.
                m_NextIssueTime = lastChange.Value + timeHorizon;
                m_RecompileIssued = false;
            }

            if (DateTime.Now < m_NextIssueTime)
            {
                return;
            }

            if (m_RecompileIssued)
            {
                return;
            }

            Action recompileIssueAction = () =>
            {
                Item[] projects;
                lock (m_Projects)
                {
                    // Takes a snapshot of the queue and clears it under the lock. References whose
                    // element is null are skipped.
                    projects = m_Projects.Select(p => p.Element).Where(p => p is not null).ToArray();
                    m_Projects.Clear();
                }

                if (projects.Length == 0)
                {
                    return;
                }

                // Each build gets its own token source so TryCancelCurrentRecompileActivity can
                // cancel just this one.
                var tokenSource = new CancellationTokenSource();
                var compilationParameters = new CompilationParameters
                {
                    DesiredPhases = CompilationPhases.Declarations | CompilationPhases.Parse | CompilationPhases.Generate,
                };
                m_CurrentRecompileActivity = BuildTask.ManyBundle.Invoke(
                        new BuildTaskParameters(tokenSource.Token, compilationParameters,
                            BuildTaskFlags.Rebuild),
                        projects.Distinct().ToArray())
                    .Task
                    .AsActivity();
                // After the build, m_Invoc is run once on the UI context and then cleared.
                m_CurrentRecompileActivity.ContinueInContextPost(_ =>
                {
                    m_Invoc?.Invoke();
                    m_Invoc = null;
                });

                Interlocked.Exchange(ref m_CurrentRecompileTokenSource, tokenSource);
                // Disposes the source only if it is still the published one; if a cancel already
                // swapped it out, it is left alone. Locking the source keeps this from overlapping
                // the cancel in TryCancelCurrentRecompileActivity.
                m_CurrentRecompileActivity.Continue(_ =>
                {
                    lock (tokenSource)
                    {
                        if (Interlocked.CompareExchange(ref m_CurrentRecompileTokenSource, null,
                                tokenSource) ==
                            tokenSource)
                            tokenSource.Dispose();
                    }
                });
            };

            // The running build is cancelled first, and the new one starts after it finishes.
            TryCancelCurrentRecompileActivity();
            if (m_CurrentRecompileActivity is not null)
                m_CurrentRecompileActivity.Continue(_ => recompileIssueAction());
            else
                recompileIssueAction();
            m_RecompileIssued = true;
        }

        /// <summary>
        /// Removes the published source with a compare-exchange before cancelling, so only one
        /// caller cancels a given source. If another thread replaced it meanwhile, the call retries
        /// with the new value.
        /// </summary>
        private static void TryCancelCurrentRecompileActivity()
        {
            var readValue = Volatile.Read(ref m_CurrentRecompileTokenSource);
            if (readValue is not null)
            {
                lock (readValue)
                {
                    if (Interlocked.CompareExchange(ref m_CurrentRecompileTokenSource, null, readValue) == readValue)
                    {
                        readValue.Cancel();
                        return;
                    }

                    TryCancelCurrentRecompileActivity();
                }
            }
        }

        internal bool TryRemoveProjectFromRecompilationQueue(Item x)
        {
            lock (m_Projects)
            {
                // Removes the first matching reference by ItemReference equality and returns false
                // when the project was not queued.
                return m_Projects.Remove(x.GetRef());
            }
        }

        [System.Diagnostics.DebuggerDisplay("dummy_RecompilationManager, act = {m_ActivationCount}")]
        private sealed class DummyContext : ActivityContextBase
        {
            protected override void DisposeCore()
            {
            }

            public override bool ExtendsLifetime => true;

            public override string ToString()
            {
                return
                    $"dummy_{nameof(RecompilationManager)}, act = ??";
            }
        }

        /// <summary>
        /// Pending projects; duplicates are allowed. The list also serves as the lock for queue
        /// changes.
        /// </summary>
        private static readonly List<ItemReference> m_Projects =
            new List<ItemReference>();

        private static RecompilationManager[] m_DefinedManagers =
            GlobalContext.Container.GetExportedValues<RecompilationManager>().ToArray();

        private static readonly TimeSpan m_DefaultTimeHorizon = TimeSpan.FromSeconds(3);

        /// <summary>
        /// Created on the application dispatcher, so ticks and IssueRecompile run on the UI thread.
        /// ExecutionAndPublication ensures only one timer is ever created.
        /// </summary>
        private static readonly Lazy<DispatcherTimer> m_Timer = new Lazy<DispatcherTimer>(() =>
        {
            var timer = new DispatcherTimer(DispatcherPriority.Normal, Application.Current.Dispatcher)
            {
                Interval = TimeSpan.FromMilliseconds(100),
            };
            timer.Tick += (s, args) => { IssueRecompile(); };
            return timer;
        }, LazyThreadSafetyMode.ExecutionAndPublication);

        /// <summary>
        /// True once a build has been issued for the current deadline; reset when a new change
        /// arrives.
        /// </summary>
        private static bool m_RecompileIssued = false;
        private static DateTime? m_LastChange = null;
        private static DateTime m_NextIssueTime;
        private static Action m_Invoc;
        private static TimeSpan? m_TimeHorizon = null;
        private static ActivityContextBase m_CurrentRecompileActivity;
        private static CancellationTokenSource m_CurrentRecompileTokenSource;
    }
}
