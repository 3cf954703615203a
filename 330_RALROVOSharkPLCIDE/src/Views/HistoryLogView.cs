/*
 * View model for a history log document shown as a data grid. Rows are timeslices built from the
 * document's timeline, and columns come from rule generators registered for the document type.
 * GetColumns turns those rules into columns and disposes each column's resource when the column
 * leaves the collection. The view also owns a lookup, which it attaches to its parent's lookup on
 * focus and detaches on dispose.
 */
#region Using Directives

using Bindable.Linq;
using RALROVO.ApplicationModel;
using RALROVO.ApplicationModel.ExportableAttributes;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.ApplicationModel.Lookup;
using RALROVO.ApplicationModel.View;
using RALROVO.Core.Collections;
using RALROVO.Core.Extensions;
using RALROVO.SharkPLC.IDE.Definitions;
using RALROVO.SharkPLC.IDE.Definitions.HistoryModel;
using static RALROVO.SharkPLC.IDE.Definitions.ItemProperties;
using RALROVO.SharkPLC.IDE.Definitions.Wpf.Rules;
using RALROVO.SharkPLC.IDE.Services;
using RALROVO.SharkPLC.IDE.Views;
using RALROVO.SharkPLC.ImageParser;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

#endregion

namespace RALROVO.SharkPLC.IDE.Views
{
	public class HistoryLogView : ModelViewModel<HistoryLogDocument>, ISelectable, IFocusable, IActivable, IColumnProvider, IChild<object>, IDisposable
	{
		#region Construction

		private static readonly DefinitionManager m_Definition = DefinitionManager.Current;

		public HistoryLogView(HistoryLogDocument wrappedItem)
			: base("history view", wrappedItem)
		{
			ParentInfo = new ParentInfo();

			m_Lookup = GlobalContext.LookupManager.GetLookup(this, true);

			m_EditedProbeCollectionView = new ModelCollectionViewModel<HistoryLogTimestamp, HistoryTimesliceView>("history view", this);
			m_EditedProbeCollectionView.ModelCollection = base.WrappedItem.Timeline;
			// Each timeline entry becomes a row view that carries only its timestamp; cell values
			// are fetched later through HistoryValueView.
			m_EditedProbeCollectionView.Transform = x => x.AsBindable().Select(y => new HistoryTimesliceView(y.Timestamp));

		}

		#endregion

		#region Override

		protected override void OnWrappedItemPropertyChanged(string propertyName)
		{
		}

		public IObservableEnumerable<HistoryTimesliceView> TimesliceView
		{
			get { return m_EditedProbeCollectionView.Children; }
		}

		#region Selection

		protected override void OnSelected()
		{
		}

		protected override void OnDeselected()
		{
		}

		#endregion

		#endregion

		#region Private
		private Tuple<object, IViewModel> TranslateIdataItem(object dataitem)
		{
			// Passed to CreateColumn to turn a row object into a pair of its timestamp, used as
			// key, and the row view model itself.
			return Tuple.Create<object, IViewModel>(((HistoryTimesliceView)dataitem).Timestamp, (HistoryTimesliceView)dataitem);
		}
		#endregion

		public IObservableEnumerable<DataGridColumn> GetColumns(FrameworkElement view)
		{
			// Gathers the generators stored under the EnumeratedSimpleDataGridRulesGenerator type
			// name in this document's definition metadata, then flattens their rules into one
			// bindable collection.
			IBindableCollection<SimpleDataGridColumnRules> rulesCollection = m_Definition.GetDefinition(WrappedItem)
				.Metadata[typeof(EnumeratedSimpleDataGridRulesGenerator).ToString()]
				.OfType<EnumeratedSimpleDataGridRulesGenerator>()
				.SelectMany(generator => generator.GenerateRulesFor(WrappedItem))
				.AsBindable();

			// Each rule yields a column paired with an optional disposable, and the pair is kept
			// so the handler below can release the resource once that column is removed.
			IObservableEnumerable<Tuple<DataGridColumn, IDisposable>> result = rulesCollection.Select(rule => rule.CreateColumn(view, TranslateIdataItem)).AsObservable(false);

			result.CollectionChanged += (sender, args) =>
				{
					// Only removed items are handled; added or unchanged columns keep their
					// resources.
					if (args.OldItems != null)
					{
						foreach (Tuple<DataGridColumn, IDisposable> col in args.OldItems)
						{
							if (col.Item2 != null) { col.Item2.Dispose(); }
						}
					}
				};

			// The grid is given only the column half of each pair.
			return result.AsBindable().Select(col => col.Item1).AsObservable(false);
		}

		#region Special Focus Handling

		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		protected override void OnFocused()
		{
			// m_Lookup is null after Dispose, so focusing a disposed view attaches nothing.
			if (m_Lookup != null)
			{
				var lookupInfo = this.ParentInfo.Lookup();
				lookupInfo.AddChild(m_Lookup);
			}
		}

		#endregion

		public IParentInfo<object> ParentInfo { get; private set; }

		#region Private Members

		private LookupBase m_Lookup;

		private ModelCollectionViewModel<HistoryLogTimestamp, HistoryTimesliceView> m_EditedProbeCollectionView;

		#endregion

		#region Dispose

		/// <summary>
		/// Detaches the lookup from the parent's lookup and then clears it, so a second call finds
		/// null and does nothing.
		/// </summary>
		void IDisposable.Dispose()
		{
			if (m_Lookup != null)
			{
				var parentInfo = this.ParentInfo.Lookup();
				parentInfo.RemoveChild(m_Lookup);
			}
			m_Lookup = null;
		}

		#endregion
	}
}
