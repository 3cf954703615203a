/*
 * Filters ItemsSource by text and picks out suggested matches. Setting ItemsSource rebuilds two
 * live bindable queries and then raises Initialized. FilteredItems keeps the items whose
 * comparable string contains FilterText, ignoring case. SuggestedItems narrows FilteredItems
 * further by SelectorText and stays empty while that text is empty. Text feeds both texts, while
 * choosing a SelectedItem rewrites Text and SelectorText only. Dispose releases both queries.
 */
using System;
using Bindable.Linq;
using Bindable.Linq.Dependencies.Definitions;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.Core.Collections;
using RALROVO.Core.Extensions;
using RALROVO.Core;

namespace RALROVO.ApplicationModel.View
{
	public class SelectorView<T>
		: ViewModelBase
		, ISelectorView<T>
		, ISelectorNameComparer
		, IDisposable
		where T : class
	{
		/// <summary>
		/// Maps an item to the string that is matched; the parameterless constructor uses ToString.
		/// </summary>
		private readonly Func<T, string> m_ItemToComparableString;

		private string m_Text;
		private string m_FilterText;
		private string m_SelectorText;
		private System.Collections.Generic.IEnumerable<T> m_ItemsSource;
		private IObservableEnumerable<T> m_SuggestedItems;
		private IObservableEnumerable<T> m_FilteredItems;
		private Object m_SelectedItem;

      public System.Collections.Generic.IEnumerable<T> ItemsSource
		{
			get { return m_ItemsSource; }
			set
			{
				this.DoPropertyChange( ref m_ItemsSource, "ItemsSource", value );
				// Each assignment rebuilds both queries, even when the value is the same.
				this.Initialize( );
			}
		}

		public SelectorView( )
			: this( x => x.ToString( ) ) { }

		private IObservableList<T> m_SelectedItems = new ObservableCollectionImpl<T>( );
		public SelectorView( Func<T, string> itemToComparableString )
		{
			m_ItemToComparableString = itemToComparableString;
		}

		private void Initialize( )
		{
			// The dependency makes the where clause run again when FilterText raises a change.
			FilteredItems = ( ( from x in this.ItemsSource.AsBindable( ) where this.CompareName( x, this.FilterText ) select x ) ).WithDependency(new ExternalDependencyDefinition("FilterText", this) ).AsObservable( false );
			// Built on FilteredItems, so suggestions are always a subset. For example, with Apple,
			// Pineapple and Grape, a FilterText of "app" keeps Apple and Pineapple, and a
			// SelectorText of "pine" then suggests Pineapple.
			SuggestedItems = ( from x in ( this.FilteredItems ).AsBindable( ) where string.IsNullOrEmpty( this.SelectorText ) ? false : this.CompareName( x, this.SelectorText ) select x ).WithDependency(new ExternalDependencyDefinition("SelectorText", this)).AsObservable( false );
			if( Initialized != null )
				Initialized( this, new EventArgs( ) );
		}

		private bool CompareName( T item, string comparsionString )
		{
			return CompareName( item, comparsionString, false );
		}

		/// <summary>
		/// (the dialogs of 424, 312, 315 and 332 find the typed item among the filtered ones): as the
		/// filter's match, or with <paramref name="exact"/> the whole name equal to the text, case ignored.
		/// </summary>
		public bool CompareName( T item, string comparsionString, bool exact )
		{
			// Null is treated as empty, and an empty string is contained in every name, so a null
			// or empty FilterText keeps all items.
			comparsionString = ( comparsionString ?? string.Empty ).ToLowerInvariant( );
			var name = ( m_ItemToComparableString( item ) ?? string.Empty ).ToLowerInvariant( );
			// With exact set, "apple" matches an item named "Apple", while "app" matches only
			// without exact.
			return exact ? name == comparsionString : name.Contains( comparsionString );
		}

		bool ISelectorNameComparer.CompareName( object item, string text, bool exact )
		{
			// Items of any other type never match.
			return item is T typed && CompareName( typed, text, exact );
		}

		/// <summary>
		/// (283's and 371's dialogs hold a selector for their lifetime): drops the filtered and suggested
		/// queries, which follow the items and the texts.
		/// </summary>
		public void Dispose( )
		{
			( m_FilteredItems as IDisposable )?.Dispose( );
			( m_SuggestedItems as IDisposable )?.Dispose( );
		}

		#region ISelector<T> Members

		public event EventHandler Initialized;

		public string Text
		{
			get
			{
				return m_Text;
			}
			set
			{
				this.DoPropertyChange( ref m_Text, "Text", value );
				// Typing narrows the filter and the suggestions together.
				this.FilterText = m_Text;
				this.SelectorText = m_Text;
			}
		}

		public string FilterText
		{
			get
			{
				return m_FilterText;
			}
			set
			{
				this.DoPropertyChange( ref m_FilterText, "FilterText", value );
			}
		}

		internal string SelectorText
		{
			get
			{
				return m_SelectorText;
			}
			set
			{
				this.DoPropertyChange( ref m_SelectorText, "SelectorText", value );
			}
		}

		public IObservableEnumerable<T> FilteredItems
		{
			get
			{
				return m_FilteredItems;
			}
         private set
			{
				this.DoPropertyChange( ref m_FilteredItems, "FilteredItems", value );
			}
		}

		public IObservableEnumerable<T> SuggestedItems
		{
			get
			{
				return m_SuggestedItems;
			}
         private set
			{
				this.DoPropertyChange( ref m_SuggestedItems, "SuggestedItems", value );
			}
		}

		public Object SelectedItem
		{
			get
			{
				return m_SelectedItem;
			}
			set
			{
				this.DoPropertyChange( ref m_SelectedItem, "SelectedItem", value );
				if( m_SelectedItem != null && m_SelectedItem is T )
				{
					// Writes m_Text without going through the Text setter, so FilterText keeps its
					// value and the filtered list is not cut down to the chosen item.
					this.DoPropertyChange( ref m_Text, "Text", this.m_ItemToComparableString( m_SelectedItem as T ) );
					this.SelectorText = m_Text;
				}
			}
		}

		public IObservableEnumerable<T> SelectedItems
		{
			get
			{
				return m_SelectedItems;
			}
		}

		public IObservableList<Object> SelectedItemsList
		{
			get
			{
				// Each read returns a new wrapper object around m_SelectedItems.
				return new ObservableCollectionWrapper<Object>() { Wrapped = m_SelectedItems };
			}
		}

		#endregion
	}
}
