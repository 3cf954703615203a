using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Bindable.Linq;
using RALROVO.ApplicationModel;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.ApplicationModel.View;
using RALROVO.Core.Collections;
using RALROVO.Core.Extensions;

namespace RALROVO.SharkPLC.IDE.Views
{
    /// <summary>
    /// The column half of 357's grid views (IColumnProvider.GetColumns of the resource dialog's tree and the
    /// page's object list), which never came; written as the other modules' column providers (332 keeps the same
    /// internal helper in its own assembly): the grid's columns made from the column rules registered for the view,
    /// each row its own view model; a column that leaves the list releases what it holds.
    /// </summary>
    internal static class ColumnProviderHelpers
    {
        public static IObservableEnumerable<DataGridColumn> GetColumnsFromRules(object target, FrameworkElement view)
        {
            var columns = DefinitionManager.Current.GetDefinition(target)
                .Metadata[typeof(EnumeratedSimpleDataGridRulesGenerator).ToString()]
                .OfType<EnumeratedSimpleDataGridRulesGenerator>()
                .SelectMany(generator => generator.GenerateRulesFor(target))
                .AsBindable()
                .Select(rule => rule.CreateColumn(view, dataItem => new Tuple<object, IViewModel>(dataItem, (IViewModel)dataItem)));

            columns.CollectionChanged += (sender, args) =>
            {
                if (args.OldItems != null)
                    foreach (Tuple<DataGridColumn, IDisposable> column in args.OldItems)
                        column.Item2?.Dispose();
            };

            return columns.Select(column => column.Item1).AsObservable(false);
        }
    }
}
