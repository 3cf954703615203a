/*
 * Keeps the breakpoint set in a concurrent dictionary keyed by Breakpoint, each entry paired with
 * its BreakpointParameters. GetCreate, Remove, RemoveRange and Clear change the set and report
 * adds and removals through OnAddRemove, which runs on the UI dispatcher thread and there attaches
 * or detaches each breakpoint's child lookup in the global lookup inside one transaction.
 * Invalidate matches breakpoints against the debug info in each controller's parsed VM image and
 * writes the matching exec uid and offset into the parameters through Update; TryGet later finds a
 * breakpoint by those two values. Current is the first manager exported by the composition
 * container.
 */
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.Controls.DataGrid;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Windows;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using System.Windows.Input;
using RALROVO.ApplicationModel.Lookup;
using System.Threading;
using RALROVO.Core.Collections;
using RALROVO.Core.Extensions;
using RALROVO.SharkPLC.IDE.Definitions.CompilationModel;
using RALROVO.SharkPLC.IDE.Definitions.DocumentModel;
using RALROVO.SharkPLC.IDE.Definitions.Events;
using RALROVO.SharkPLC.IDE.Definitions.IssueModel;
using RALROVO.SharkPLC.IDE.Definitions.Monitoring;
using RALROVO.SharkPLC.IDE.Definitions.ProjectModel;
using RALROVO.SharkPLC.IDE.Definitions.WatcherModel.Service;
using RALROVO.SharkPLC.IDE.Definitions.WatchingModel;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.SharkPLC.ImageParser;

namespace RALROVO.SharkPLC.IDE.Definitions.WatchingModel.Service
{
    [InheritedExport]
    public class BreakpointManager
    {
        public static BreakpointManager Current
        {
            // With no exported manager the array is empty and this throws
            // IndexOutOfRangeException.
            get { return m_DefinedManagers[0]; }
        }

        public IEnumerable<Tuple<Breakpoint, BreakpointParameters>> Breakpoints
        {
            // A live view of the dictionary; callers that change the set while iterating should
            // snapshot it as Invalidate() does.
            get { return m_BreakpointSet.Values; }
        }

        public Tuple<Breakpoint, BreakpointParameters> GetCreate(ItemReference ctrl, ItemReference codeUnit, int line, BreakpointParameters param = null)
        {
            var candidate = Breakpoint.Create(ctrl, codeUnit, line);
            // GetOrAdd finds an equal existing breakpoint by key equality; only for a new key does
            // the factory run, defaulting to enabled parameters when none are passed and storing
            // them on the key.
            var result = m_BreakpointSet.GetOrAdd(candidate, _key =>
            {
                var cparam = param ?? BreakpointParameters.Build().Set(b => b.Enabled = true).GetResult();
                _key.CurrentParameters = cparam;
                return Tuple.Create(_key, cparam);
            });
            // Only when the stored entry holds this candidate was it newly added; then the add is
            // reported and the breakpoint is resolved to an exec location. For an existing
            // breakpoint the passed parameters are not applied.
            if (result.Item1 == candidate)
            {
                OnAddRemove(new[] { candidate }, null);
                Invalidate(result);
            }
            return result;
        }
        public Tuple<Breakpoint, BreakpointParameters> TryGet(ItemReference ctrl, uint execuid, int offset)
        {
            // A linear scan; when no entry matches, the default pair's Value is null, so the
            // caller gets null.
            return m_BreakpointSet.FirstOrDefault(k =>
                k.Value.Item2.ExecUid == execuid &&
                    k.Value.Item2.ExecOffset == offset).Value;
        }
        public bool Remove(Breakpoint br)
        {
            // Only a breakpoint actually present is reported as removed.
            if (m_BreakpointSet.TryRemove(br, out var removed))
            {
                OnAddRemove(null, new[] { removed.Item1 });
                return true;
            }
            return false;
        }

        /// <summary>Removes the breakpoints given (those still set), reported as one change.</summary>
        public void RemoveRange(IEnumerable<Breakpoint> breakpoints)
        {
            // ToArray forces the TryRemove calls once, so only breakpoints that were really
            // removed are reported, and a duplicate in the input is removed once.
            var removed = breakpoints.Where(br => m_BreakpointSet.TryRemove(br, out _)).ToArray();
            if (removed.Length > 0)
                OnAddRemove(null, removed);
        }

        public void Clear()
        {
            // The loop repeats until the set is empty, reporting each pass's snapshot as removed.
            while (!m_BreakpointSet.IsEmpty)
            {
                var updated = m_BreakpointSet.ToArray();
                m_BreakpointSet.Clear();
                // snap-shot because observerables can be called async
                OnAddRemove(null, updated.Select(x => x.Key));
            }
        }

        public void Update(Breakpoint br, BreakpointParameters param)
        {
            // Update never adds: a breakpoint not in the set throws InvalidOperationException. No
            // add or remove is reported.
            m_BreakpointSet.AddOrUpdate(br, _br => { throw new InvalidOperationException(); },
            (_br, _param) =>
            {
                _br.CurrentParameters = param;
                return Tuple.Create(_br, param);
            });
        }

        internal void Invalidate()
        {
            // A snapshot lets Invalidate call Update on the dictionary while walking the
            // breakpoints.
            var snap = Breakpoints.ToArray();
            Invalidate(snap);
        }

        private void OnAddRemoveUI(IEnumerable<Breakpoint> added, IEnumerable<Breakpoint> removed)
        {
            // Null stands for no breakpoints, so callers can pass only the side that changed.
            added = added ?? new Breakpoint[0];
            removed = removed ?? new Breakpoint[0];
            // The transaction groups all child lookup changes on the global lookup.
            using (new LookupTransactionContext(GlobalContext.LookupManager.GlobalLookup))
            {
                foreach (var elem in added)
                {
                    // Each new breakpoint gets its own SingleElementLookup holding it under
                    // "breakpoints"; keeping it on elem.Lookup lets a later removal detach the
                    // same child.
                    var lookup = GlobalContext.LookupManager.GetNewLookup<Breakpoint, SingleElementLookup>(elem,
                        i => new SingleElementLookup(), false);
                    lookup.SetValue("breakpoints", elem);
                    elem.Lookup = lookup;
                    GlobalContext.LookupManager.GlobalLookup.AddChild(lookup);
                }
                foreach (var rem in removed)
                {
                    GlobalContext.LookupManager.GlobalLookup.RemoveChild(rem.Lookup);
                }
            }
        }
        private void OnAddRemove(IEnumerable<Breakpoint> added, IEnumerable<Breakpoint> removed)
        {
            // Lookup changes must happen on the dispatcher thread, so calls from other threads go
            // through GlobalContext.UIContext.Send.
            if (System.Windows.Application.Current.Dispatcher.Thread != Thread.CurrentThread)
            {
                GlobalContext.UIContext.Send(state => OnAddRemoveUI(added, removed), null);
            }
            else
            {
                OnAddRemoveUI(added, removed);
            }
        }
        private void Invalidate(Tuple<Breakpoint, BreakpointParameters> singleItem)
        {
            Invalidate(Enumerable.Repeat(singleItem, 1));
        }
        private void Invalidate(IEnumerable<Tuple<Breakpoint, BreakpointParameters>> currentSet)
        {
            var groupedByController = currentSet.GroupBy(c => c.Item1.ControllerRef).ToArray();

            // Code units whose reference does not resolve are dropped here for all controllers;
            // the query below filters by controller.
            var validCUs = currentSet.GroupBy(b => b.Item1.CodeUnitRef).Where(group => group.Key.IsResolved).ToArray();

            foreach (var item in groupedByController)
            {
                // Breakpoints of an unresolved controller, or one with no parsed image, keep their
                // old parameters.
                if (!item.Key.IsResolved)
                    continue;

                var img = item.Key.Element.Get(CompilationProperties.ParsedVmImageProperty);
                if (img == null)
                    continue;

                // Flattens the debug entries of every ExecSection into file name, line, offset and
                // the owning section.
                var debugInfo = img.Sections.OfType<ExecSection>().SelectMany(exec =>
                      exec.DebugInfos.Select(di => new
                      {
                          File = di.File.Name,
                          Line = di.Line,
                          Offset = di.Offset,
                          Exec = exec
                      })).ToArray();

                var matchedSet = from br2cu in validCUs
                    from br in br2cu
                    where br.Item1.ControllerRef.Equals(item.Key)
                    from di in debugInfo
                    where br.Item1.CodeUnitRef.Element.Get(CodeUnitProperties.FullnameProperty).Contains(di.File) &&
                          br.Item1.Line == di.Line
                    select new
                    {
                        di,
                        br
                    };

                foreach (var matchItem in matchedSet)
                {
                    // Copies the current parameters and sets offset and section UID; when several
                    // entries match one breakpoint, the last Update wins.
                    var param = BreakpointParameters.Build(matchItem.br.Item2).Set(b => b.ExecOffset = (uint)matchItem.di.Offset).Set(b => b.ExecUid = (uint)matchItem.di.Exec.UID).GetResult();
                    Update(matchItem.br.Item1, param);
                }
            }
            // Published once per call, even when nothing matched.
            Events.WatchingModel.BreakpointsInvalidated.Publish(false);  // don't invalidate code editors since their textview is completely update anyway
        }

        /// <summary>
        /// Each value's first item is the key object itself, so keys and values share the same
        /// Breakpoint.
        /// </summary>
        private ConcurrentDictionary<Breakpoint, Tuple<Breakpoint, BreakpointParameters>> m_BreakpointSet =
            new ConcurrentDictionary<Breakpoint, Tuple<Breakpoint, BreakpointParameters>>();

        /// <summary>
        /// Filled once from the composition container when the class is first used.
        /// </summary>
        private static BreakpointManager[] m_DefinedManagers =
            GlobalContext.Container.GetExportedValues<BreakpointManager>().ToArray();
    }
}
