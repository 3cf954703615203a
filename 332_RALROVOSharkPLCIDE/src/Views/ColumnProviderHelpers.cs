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
    /// The column half of 332's grid views (IColumnProvider.GetColumns of the variable import tool and the
    /// server variables editor), which never came; written as 424's column providers: the grid's columns made from
    /// the column rules registered for the view (its DataGridRules), each row its own view model; a column that
    /// leaves the list releases what it holds.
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
