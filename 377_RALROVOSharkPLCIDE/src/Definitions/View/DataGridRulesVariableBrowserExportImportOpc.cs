/*
 * Adds to the variable browser one OPC visibility column per controller found in the controllers
 * lookup. Each column shows, filters and sorts rows by whether the variable's metadata lists that
 * controller among those included in the OPC export. A column is shown only while the visibility
 * manager reports visible variables for its controller. The generator rebuilds its columns when
 * CheckArgs sees a controller added, removed or replaced in the solution items lookup, or a reset.
 * Each column also refreshes when the visibility data or the controller's name changes.
 */
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.ApplicationModel.Lookup;
using RALROVO.ApplicationModel.View;
using RALROVO.ApplicationModel.View.Filtering;
using RALROVO.ApplicationModel.View.Sorting;
using RALROVO.Core.Extensions;
using RALROVO.Core.Gettext;
using RALROVO.Core.Utility;
using RALROVO.SharkPLC.IDE.Definitions;
using RALROVO.SharkPLC.IDE.Definitions.CodeModel;
using RALROVO.SharkPLC.IDE.Definitions.LibraryModel;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using RALROVO.SharkPLC.IDE.Definitions.View;
using RALROVO.SharkPLC.IDE.Views;
using RALROVO.SharkPLC.IDE.Views.VariableBrowser;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;

namespace RALROVO.SharkPLC.IDE.Definitions.View
{
    static class DataGridRulesVariableBrowserExportImportOpc
    {
        /// <summary>
        /// Decides whether a solution items change can alter the set of controllers. It returns
        /// true when an added or replacing item, or a removed or replaced item, is a controller,
        /// and on Reset. A Move, or an Add of two non-controller items, gives false, so the columns
        /// are not rebuilt.
        /// </summary>
        private static bool CheckArgs(NotifyCollectionChangedEventArgs args)
        {
            if (args.NewItems != null && (args.Action == NotifyCollectionChangedAction.Add || args.Action == NotifyCollectionChangedAction.Replace))
            {
                for (int i = 0; i < args.NewItems.Count; i++)
                {
                    if (args.NewItems[i].IsItem("controller")) return true;
                }
            }

            if (args.OldItems !=null && (args.Action == NotifyCollectionChangedAction.Remove || args.Action == NotifyCollectionChangedAction.Replace))
            {
                for (int i = 0; i < args.OldItems.Count; i++)
                {
                    if (args.OldItems[i].IsItem("controller")) return true;
                }
            }

            return args.Action == NotifyCollectionChangedAction.Reset;
        }

        static IEnumerable<SimpleDataGridColumnRules> CreateColumns(object arg)
        {
            // The query is deferred, so the controllers lookup is read each time the result is
            // enumerated, and the let gives every column's lambdas their own controller reference.
            IEnumerable<SimpleDataGridColumnRules> columns = from x in GlobalContext.LookupManager.GlobalLookup["controllers"].OfType<Item>()
                                                             let plcRef = x.GetRef()
                                                             select new ResourceColumnDataGridRules("VariableBrowser_OpcVisible")
                                                             {
                                                                 Priority = 799,
                                                                 ComparisonKey = Tuple.Create(plcRef.ItemId, "VariableBrowser_OpcVisible"),
                                                                 VisibilityPredicate = () => OpcVisibleManager.Current.HasVisibleVariables(plcRef),
                                                                 Filter = new EqualFilter<bool>(
                                                                   v => (GetIsOpcVisible(v as VariableView, plcRef), selectable:true), new EnumeratedFilterValue<bool> { Options = new[] { true, false } }),
                                                                 Sort = Sort.Create<bool>((v => (GetIsOpcVisible(v as VariableView, plcRef), true))),
                                                                 Sensitivity = action => {
                                                                     var opcVisibleUpdater = OpcVisibleManager.Current.CreateUpdater(plcRef, action, false);
                                                                     var controller = plcRef.Element;
                                                                     var controllerNameSubscription = controller?.AddPropertyChangedHandler((_) => action(), ItemProperties.NameProperty.Name);
                                                                    // The updater and the name handler are returned
                                                                    // together, so disposing the column's sensitivity
                                                                    // drops both; with no live controller element, only
                                                                    // the updater is returned.
                                                                    if (controllerNameSubscription != null)
                                                                         return CompoundDisposable.Create(opcVisibleUpdater, controllerNameSubscription);
                                                                   return opcVisibleUpdater;
                                                                 },
                                                                 HeaderGenerator = () => SH.Format(GT._("{0} Opc Visible"), plcRef.GetName()),
                                                                 CellViewGenerator = (rowmodel, rowview) => OpcVisibleView.Create((VariableModel)rowmodel, plcRef)
                                                             };

            return columns;
        }

        /// <summary>
        /// Rows that are not variable views, variables without an existing reference and variables
        /// without metadata all count as not visible. Otherwise the controller must appear in the
        /// included-controller array: with [A, B] and plcRef B, IndexOf gives 1, so the result is
        /// true.
        /// </summary>
        private static bool GetIsOpcVisible(VariableView variableView, ItemReference plcRef)
        {
            if (variableView == null)
                return false;

            if (!variableView.WrappedItem.TryGetExistingRef(out var variableRef))
                return false;

            var variableMeta = variableRef.GetMetadata();
            if (variableMeta == null)
                return false;

            return Array.IndexOf(MetadataPropertiesExportImportOpc.IncludePlcInOpcExport.Get(variableMeta), plcRef) > -1;
        }

        [ItemDefinition, Definition(typeof(VariableBrowser))]
        static SimpleDataGridRulesGenerator m_OpcVisibleRules = new EnumeratedSimpleDataGridRulesGenerator
        {
            Rules = CreateColumns,
            Sensitivity = (target, action) => CompoundDisposable.Create(
                GlobalContext.LookupManager.GlobalLookup.Subscribe<Item>
                ("solution_items", (data, args) => { if (CheckArgs(args)) action(); })
            ),
        };
    }
}
