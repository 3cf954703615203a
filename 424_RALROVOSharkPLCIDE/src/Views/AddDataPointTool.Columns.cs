using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Bindable.Linq;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.ApplicationModel.View;
using RALROVO.Core.Collections;
using RALROVO.Core.Extensions;

namespace RALROVO.SharkPLC.IDE.Views
{
    public partial class AddDataPointTool
    {
        /// <summary>
        /// (the tool's column half never came; written as 424's other column providers do it): the variable
        /// grid's columns, made from the column rules registered for this view; a column that leaves the list
        /// releases what it holds.
        /// </summary>
        public override IObservableEnumerable<DataGridColumn> GetColumns(FrameworkElement view)
        {
            var columns = DefinitionManager.Current.GetDefinition(this)
                .Metadata[typeof(EnumeratedSimpleDataGridRulesGenerator).ToString()]
                .OfType<EnumeratedSimpleDataGridRulesGenerator>()
                .SelectMany(generator => generator.GenerateRulesFor(this))
                .AsBindable()
                .Select(rule => rule.CreateColumn(view, TranslateIdataItem));

            columns.CollectionChanged += (sender, args) =>
            {
                if (args.OldItems != null)
                    foreach (Tuple<DataGridColumn, IDisposable> column in args.OldItems)
                        if (column.Item2 != null)
                            column.Item2.Dispose();
            };

            return columns.Select(column => column.Item1).AsObservable(false);
        }
    }
}
