using System;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Bindable.Linq;
using RALROVO.ApplicationModel;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.ApplicationModel.View;
using RALROVO.Core.Collections;
using RALROVO.Core.Extensions;
using RALROVO.Core.Utility;
using RALROVO.SharkPLC.IDE.Controls;

namespace RALROVO.SharkPLC.IDE.Views.BacnetServerEditor
{
    /// <summary>
    /// The column half of the BACnet server editor's two grids (the variables and the
    /// notification classes) never came; written from their fields (a data-grid session under the
    /// editor's DataGridSessionKey, a column dispose callback, both released by CleanupColumnData).
    /// The columns are the rules registered for the editor's type, made through the session so
    /// their saved layout applies; a column leaving the list releases what it holds.
    /// </summary>
    internal static class BacnetEditorColumns
    {
        public static IObservableEnumerable<DataGridColumn> Create(object editor, FrameworkElement view, string sessionKey,
            Func<object, Tuple<object, IViewModel>> translate, out DataGridSession session, out IDisposable disposeCallback)
        {
            var dataGridSession = new DataGridSession(DataGridSettingsManager.Current.GetSettings(sessionKey), view, true);
            var columns = DefinitionManager.Current.GetDefinition(editor)
                .Metadata[typeof(EnumeratedSimpleDataGridRulesGenerator).ToString()]
                .OfType<EnumeratedSimpleDataGridRulesGenerator>()
                .SelectMany(generator => generator.GenerateRulesFor(editor))
                .AsBindable()
                .Select(rule => dataGridSession.CreateColumn(rule, view, translate));

            NotifyCollectionChangedEventHandler handler = (sender, args) =>
            {
                if (args.OldItems != null)
                    foreach (Tuple<DataGridColumn, IDisposable> column in args.OldItems)
                        column.Item2?.Dispose();
            };
            columns.CollectionChanged += handler;

            session = dataGridSession;
            disposeCallback = new ActionDisposable(() =>
            {
                columns.CollectionChanged -= handler;
                columns.Dispose();
            });
            return columns.Select(column => column.Item1).AsObservable(false);
        }
    }
}
