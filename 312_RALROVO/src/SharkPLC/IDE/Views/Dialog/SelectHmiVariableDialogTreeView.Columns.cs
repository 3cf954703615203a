using System;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Bindable.Linq;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.ApplicationModel.View;
using RALROVO.Core.Collections;
using RALROVO.Core.Extensions;
using RALROVO.Core.Utility;
using RALROVO.SharkPLC.IDE.Controls;

namespace RALROVO.SharkPLC.IDE.Views.Dialog
{
	public partial class SelectHmiVariableDialogTreeView
	{
		/// <summary>
		/// (the class's column half never came; written from its fields, as 424's variable picker of the same
		/// base makes its columns): the column rules registered for this view, the grid settings kept under
		/// DataGridSessionKey; a column that leaves the list releases what it holds. Each call drops what the
		/// previous one made.
		/// </summary>
		public override IObservableEnumerable<DataGridColumn> GetColumns(FrameworkElement view)
		{
			CleanupColumnData();

			m_CurrentRules = DefinitionManager.Current.GetDefinition(this)
				.Metadata[typeof(EnumeratedSimpleDataGridRulesGenerator).ToString()]
				.OfType<EnumeratedSimpleDataGridRulesGenerator>()
				.SelectMany(generator => generator.GenerateRulesFor(this))
				.AsObservable();
			m_DataGridSession = new DataGridSession(DataGridSettingsManager.Current.GetSettings(DataGridSessionKey), view, true);

			NotifyCollectionChangedEventHandler hnd = (sender, args) =>
			{
				if (args.OldItems != null)
					foreach (Tuple<DataGridColumn, IDisposable> column in args.OldItems)
						column.Item2?.Dispose();
			};
			var columns = m_CurrentRules.AsBindable().Select(rule => m_DataGridSession.CreateColumn(rule, TranslateIdataItem));
			columns.CollectionChanged += hnd;
			m_ColumnsDisposable = new ActionDisposable(() =>
			{
				columns.CollectionChanged -= hnd;
				columns.Dispose();
			});

			return columns.Select(column => column.Item1).AsObservable(false);
		}
	}
}
