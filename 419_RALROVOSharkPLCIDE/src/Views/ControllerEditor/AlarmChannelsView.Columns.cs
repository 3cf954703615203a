using System;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Bindable.Linq;
using RALROVO.ApplicationModel.View;
using RALROVO.Core.Collections;
using RALROVO.Core.Extensions;

namespace RALROVO.SharkPLC.IDE.Views.ControllerEditor
{
    public partial class AlarmChannelsView
    {
        /// <summary>
        /// (the class's other half never came; written from its fields and from the sibling
        /// column providers, e.g. 330's HistoryLogView): the grid's columns, made from the column rules
        /// registered for this view (ControllerMessagingViewMetadata). A column that leaves the list
        /// releases what it holds; Dispose unhooks and drops the query (m_Columns).
        /// </summary>
        public IObservableEnumerable<DataGridColumn> GetColumns(FrameworkElement view)
        {
            var columns = m_Definition.GetDefinition(this)
                .Metadata[typeof(EnumeratedSimpleDataGridRulesGenerator).ToString()]
                .OfType<EnumeratedSimpleDataGridRulesGenerator>()
                .SelectMany(generator => generator.GenerateRulesFor(this))
                .AsBindable()
                .Select(rule => rule.CreateColumn(view, TranslateIdataItem));

            m_ColumnsCollectionChangedHandler = (sender, args) =>
            {
                if (args.OldItems != null)
                    foreach (Tuple<DataGridColumn, IDisposable> column in args.OldItems)
                        if (column.Item2 != null)
                            column.Item2.Dispose();
            };
            columns.CollectionChanged += m_ColumnsCollectionChangedHandler;
            m_Columns = columns;

            return columns.Select(column => column.Item1).AsObservable(false);
        }
    }
}
