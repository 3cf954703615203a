/*
 * Wraps a property view holding PiranhaTimerSelector arrays in an editable wrapper, supplying how
 * to copy the value and how to watch it. Clone copies every selector, so edits land on the copies;
 * Subscribe reports a change whenever any selector changes.
 */
using RALROVO.ApplicationModel.View.SimplePropertyGrid;
using System;
using System.Linq;
using RALROVO.Core.Extensions;
using RALROVO.SharkPLC.IDE.Definitions.Hw;

namespace RALROVO.SharkPLC.IDE.Views
{
    public static class PiranhaSelectedTimersPropertyView
    {
        public static EditablePropertyViewWrapper<PiranhaTimerSelector[]> Create(SimplePropertyView<PiranhaTimerSelector[]> view)
        {
            return new EditablePropertyViewWrapper<PiranhaTimerSelector[]>(view, Clone, Subscribe);
        }

        private static PiranhaTimerSelector[] Clone(PiranhaTimerSelector[] timers)
        {
            return timers.Select(t => (PiranhaTimerSelector)t.Clone()).ToArray();
        }

        private static IDisposable Subscribe(PiranhaTimerSelector[] timers, Action reportChangeCallback)
        {
            // Registers one handler per selector; string.Empty is passed as the property name for
            // every selector. The handlers are combined into a single disposable that removes them
            // all.
            return timers.Select(timer =>
                timer.AddPropertyChangedHandler<PiranhaTimerSelector>(_ => reportChangeCallback(), string.Empty)).ToArray().ToDisposable();
        }
    }
}
