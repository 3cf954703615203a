using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Bindable.Linq;
using RALROVO.ApplicationModel.View;
using RALROVO.Core.Collections;
using RALROVO.Core.Extensions;

namespace RALROVO.SharkPLC.IDE.Views.ModbusServerEditor
{
    public partial class RegistersView
    {
        /// <summary>
        /// (the class's column half never came; written as its sibling column providers, 330's
        /// HistoryLogView and 419's AlarmChannelsView, do it): the grid's columns, made from the column
        /// rules registered for this view (RegistersViewDataGridRules); a column that leaves the list releases
        /// what it holds.
        /// </summary>
        public IObservableEnumerable<DataGridColumn> GetColumns(FrameworkElement view)
        {
            var columns = m_Definition.GetDefinition(this)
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
