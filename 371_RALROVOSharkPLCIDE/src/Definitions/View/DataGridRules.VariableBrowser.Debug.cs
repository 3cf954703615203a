/*
 * Contributes debug columns to the variable browser grid, one last-communication and one
 * manual-mode column for each controller in the global "controllers" lookup. Controllers are held
 * through weak keys, so accessors check whether the controller still exists and fall back to a
 * default when it does not. The generator's Sensitivity rebuilds the rule set when the editing
 * mode changes or the solution items lookup notifies. Each column's own Sensitivity refreshes it
 * when the editing mode, the controller's name or its debug-enable flag changes. The private
 * helpers turn event and lookup subscriptions into Func<Action, IDisposable> factories that can be
 * combined.
 */
using System;
using System.Linq;
using RALROVO.Core.Gettext;
using RALROVO.Core.Text;

using RALROVO.ApplicationModel;
using RALROVO.ApplicationModel.View;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.Core.Collections;
using RALROVO.ApplicationModel.Lookup;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using RALROVO.ApplicationModel.View.Filtering;
using RALROVO.ApplicationModel.View.Sorting;
using RALROVO.Core.Extensions;
using RALROVO.Core.Utility;
using RALROVO.SharkPLC.IDE.Definitions;
using RALROVO.ApplicationModel.Definitions.Events;
using RALROVO.SharkPLC.IDE.Views.VariableBrowser;
using RALROVO.SharkPLC.IDE.Views.CodeModel;
using CM = RALROVO.SharkPLC.IDE.Definitions.CodeModel;

namespace RALROVO.SharkPLC.IDE.Definitions.View
{
    static class DataGridRulesVariableBrowserDebug
    {
        [ItemDefinition]
        [Definition(typeof(Views.VariableBrowser.VariableBrowser))]
        static IDefinitionChunk m_ValueEditorRules2 = new EnumeratedSimpleDataGridRulesGenerator
        {
            Sensitivity = (target, action) =>
            {
                // Both subscriptions are made with the same action and merged into one disposable,
                // so disposing the result ends both.
                return BuildEventCompoundEventSubscription(
                    BuildEventSubscription(ApplicationEvents.EditingModeChangedEvent),
                    BuildLookupSubscription<Item>(GlobalContext.LookupManager.GlobalLookup, "solution_items")
                    )(action);
            },
            Rules = target =>
            {
                // Each controller yields two columns. Wrapping it in a weak key means the column
                // closures reach it only through Target, which can later be null.
                return GlobalContext.LookupManager.GlobalLookup["controllers"]
                    .OfType<Item>()
                    .Select(x => DefferedExtensions.AsWeakKey(x))
                    .SelectMany(x =>
                    {
                        // Combining the controller Id with the column name gives a key unique per
                        // controller and column. It serves both as this column's comparison key
                        // and as the cell-view cache key on the root row.
                        object lastCommKey = Tuple.Create(ItemProperties.IdProperty.Get(x.Target), "VariableBrowser_LastComm");

                        return
                            new[]
                            {
                                new ResourceColumnDataGridRules("VariableBrowser_LastComm")
                                {
                                    Priority = 799,
                                    ComparisonKey = lastCommKey,
                                    VisibilityPredicate = () => TargetValueOrDefault(x, SolutionModel.ControllerProperties.EnabledInDebug.Get),
                                    Sensitivity = action =>
                                    {
                                        // Read when the subscription is made. If the controller is
                                        // already gone, the array holds null in place of the
                                        // property handler and only the editing-mode subscription
                                        // is active.
                                        var target = x.Target;

                                        return new IDisposable[]
                                        {
                                            BuildEventSubscription(ApplicationEvents.EditingModeChangedEvent)(action),
                                            target?.AddPropertyChangedHandler(_ => action(),
                                                ItemProperties.NameProperty.Name,
                                                SolutionModel.ControllerProperties.EnabledInDebug.Name)
                                        }.ToDisposable();
                                    },
                                    HeaderGenerator = () => SH.Format(GT._("{0} Last Comm"), TargetValueOrDefault(x, ItemProperties.NameProperty.Get, "Unk")),
                                    UseCellViewCache = true,
                                    CellViewGenerator = (rowmodel, rowview) =>
                                    {
                                        // Returns no cell once the controller has been released.
                                        if (!(x.Target is Item plc))
                                            return null;

                                        var rootView = (VariableView)rowview;

                                        // Climbs to the topmost VariableView so nested rows under
                                        // one root use the root's cell view under lastCommKey. For
                                        // a row two levels deep, the loop runs twice before Parent
                                        // is no longer a VariableView.
                                        while (rootView.ParentInfo.Parent is VariableView parentView)
                                            rootView = parentView;

                                        return rootView.GetCellView(lastCommKey,
                                            () => new StampsView(plc, rootView.VariableModel));
                                    },
                                },

                                new ResourceColumnDataGridRules("VariableBrowser_ManualMode")
                                {
                                    Priority = 700,
                                    ComparisonKey = Tuple.Create(ItemProperties.IdProperty.Get(x.Target), "VariableBrowser_ManualMode"),
                                    Filter = EqualFilter.Create(
                                        view => (view is VariableView vv) ? (vv.GetManualModeState(x.Target), true) : (false, false),
                                        new EnumeratedFilterValue<bool> { Options = new[] { true, false } }),
                                    Sort = Sort.Create((VariableView view) => view.GetManualModeState(x.Target)),
                                    HeaderGenerator = () => SH.Format(GT._("{0} ManualMode"), ItemProperties.NameProperty.Get(x.Target)),
                                    UseCellViewCache = true,
                                    CellViewGenerator = (rowmodel, rowview) => new ManualModeView((CM.VariableModel)rowmodel, x.Target, (VariableView)rowview),
                                    VisibilityPredicate = () => TargetValueOrDefault(x, SolutionModel.ControllerProperties.EnabledInDebug.Get),
                                    Sensitivity = action =>
                                    {
                                        // Same refresh triggers and null handling as the
                                        // last-communication column.
                                        var target = x.Target;

                                        return new IDisposable[]
                                        {
                                            BuildEventSubscription(ApplicationEvents.EditingModeChangedEvent)(action),
                                            target?.AddPropertyChangedHandler(_ => action(),
                                                ItemProperties.NameProperty.Name,
                                                SolutionModel.ControllerProperties.EnabledInDebug.Name)
                                        }.ToDisposable();
                                    },
                                }
                            };
                    });
            },
        };

        /// <summary>
        /// Combines several subscription factories into one: the returned factory subscribes every
        /// part with the same action and wraps the resulting handles in one compound disposable.
        /// </summary>
        private static Func<Action, IDisposable> BuildEventCompoundEventSubscription(params Func<Action, IDisposable>[] parts)
        {
            return action =>
            {
                return CompoundDisposable.Create(parts.Select(part => part(action)));
            };
        }

        /// <summary>
        /// Adapts an event to the factory shape by dropping the event argument, so the action runs
        /// on every raise regardless of payload.
        /// </summary>
        private static Func<Action, IDisposable> BuildEventSubscription<T>(EventDefinition<T> @event)
        {
            return action =>
            {
                return @event.Subscribe(oo => action());
            };
        }

        /// <summary>
        /// Produces a factory that subscribes to the global lookup's "solution_items" entry for
        /// items of type T. It calls the action on each notification and ignores the notification
        /// data.
        /// </summary>
        private static Func<Action, IDisposable> BuildLookupSubscription<T>(
            LookupBase lookup, string key)
        {
            return action =>
            {
                return GlobalContext.LookupManager.GlobalLookup.Subscribe<T>("solution_items",
                    (data, args) => action());
            };
        }

        /// <summary>
        /// Reads a value through a weak key: the accessor runs when Target is still a TTarget,
        /// otherwise defaultValue is returned. For example, a released controller makes the
        /// visibility predicate false, which hides its columns, and puts "Unk" in the header where
        /// the name would be.
        /// </summary>
        private static TValue TargetValueOrDefault<TValue, TTarget>(WeakReferenceKey<TTarget> targetRef, Func<TTarget, TValue> accessor, TValue defaultValue = default)
            where TTarget : class
        {
            return targetRef.Target is TTarget target ? accessor(target) : defaultValue;
        }
    }
}
