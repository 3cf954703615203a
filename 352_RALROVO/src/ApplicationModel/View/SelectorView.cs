/*
 * Shows a selector of Twrapped items as a selector of T items, using the conversion functions it
 * is given. Text and FilterText go straight through to the inner selector, and its change
 * notifications are raised again here. Setting SelectedItem converts the value inward. When the
 * inner selection changes, SyncSelected maps it back, preferring the matching instance already in
 * FilteredItems. Initialize rebuilds the projected item views and the selection; it runs once in
 * the constructor and again each time the inner selector raises Initialized.
 */
using Bindable.Linq;
using RALROVO.Core.Collections;
using RALROVO.Core.Extensions;
using System;
using RALROVO.ApplicationModel.View;

using System.ComponentModel;
using System.Collections.Generic;
using System.Linq;

namespace RALROVO.ApplicationModel.View
{
    public class SelectorView<T, Twrapped> : ViewModelBase, ISelectorView<T>, ISelector<T>, INotifyPropertyChanged, ISelectorNameComparer
		where T : class
		where Twrapped : class
	{
		/// <summary>
		/// Matches converted items against the inner selection using Twrapped's default equality.
		/// </summary>
		private static readonly IEqualityComparer<Twrapped> m_Comparer = EqualityComparer<Twrapped>.Default;
		private Func<T, Twrapped> m_ToInner;
		private Func<Twrapped, T> m_ToOuter;
		private ISelectorView<Twrapped> m_Inner;
        private IObservableList<T> m_SelectedItems = new ObservableCollectionImpl<T>();
		private IObservableEnumerable<T> m_FilteredItems;
		private IObservableEnumerable<T> m_SuggestedItems;
		private IDisposable m_PropertyChangedInnerSubscription;
		private EventHandler m_InitializedHandler;
		private bool m_HandleNullInSelected;
		private object m_SelectedItem;
		public event EventHandler Initialized;
        public string Text
		{
			get
			{
				return this.m_Inner.Text;
			}
			set
			{
				this.m_Inner.Text = value;
			}
		}
        /// <summary>An item's name is compared by the wrapped selector, on the wrapped item.</summary>
        bool ISelectorNameComparer.CompareName(object item, string text, bool exact)
        {
            // Items that are not of type T never match; the rest are converted and judged by the
            // inner selector's own rule.
            return item is T typed && this.m_Inner.CompareName(m_ToInner(typed), text, exact);
        }
        public string FilterText
		{
			get
			{
				return this.m_Inner.FilterText;
			}
			set
			{
				this.m_Inner.FilterText = value;
			}
		}
        public IObservableEnumerable<T> FilteredItems
		{
			get
			{
				return this.m_FilteredItems;
			}
			private set
			{
				base.DoPropertyChange<IObservableEnumerable<T>>(ref this.m_FilteredItems, "FilteredItems", value);
			}
		}
        public IObservableEnumerable<T> SuggestedItems
		{
			get
			{
				return this.m_SuggestedItems;
			}
			private set
			{
				base.DoPropertyChange<IObservableEnumerable<T>>(ref this.m_SuggestedItems, "SuggestedItems", value);
			}
		}
        public object SelectedItem
		{
			get
			{
				return this.m_SelectedItem;
			}
			set
			{
				// Only a T is converted before being passed inward; any other value, including
				// null, is passed on unchanged.
				if (value != null && value is T)
				{
					this.m_Inner.SelectedItem = this.m_ToInner((T)((object)value));
					return;
				}
				this.m_Inner.SelectedItem = value;
			}
		}
        public IObservableEnumerable<T> SelectedItems
		{
			get
			{
				return this.m_SelectedItems;
			}
		}
        public IObservableList<object> SelectedItemsList
		{
			get
			{
				IObservableList<object> result;
				if ((result = (this.m_SelectedItems as IObservableList<object>)) == null)
				{
					result = new ObservableCollectionWrapper<object>
					{
						Wrapped = this.m_SelectedItems
					};
				}
				return result;
			}
		}
        protected internal SelectorView(bool handleNullInSelected, ISelectorView<Twrapped> innerSelector, Func<T, Twrapped> toInner, Func<Twrapped, T> toOuter)
		{
            // The delegates are stored and used for every conversion in both directions.
            this.m_ToInner = ((T outer) => toInner(outer));
            this.m_ToOuter = ((Twrapped inner) => toOuter(inner));
            this.m_Inner = innerSelector;
			this.m_HandleNullInSelected = handleNullInSelected;
            this.m_InitializedHandler = delegate (object x, EventArgs args)
			{
				this.Initialize();
			};
            this.m_Inner.Initialized += this.m_InitializedHandler.AsWeak(null);
            // The three subscriptions are combined into one disposable kept in a field; a change
            // of SelectedItem on the inner selector drives SyncSelected.
            this.m_PropertyChangedInnerSubscription = new IDisposable[]
			{
                this.m_Inner.AddPropertyChangedHandler(delegate(ISelectorView<Twrapped> x)
				{
					this.RaisePropertyChanged("Text");
				}, "Text"),
                this.m_Inner.AddPropertyChangedHandler(delegate(ISelectorView<Twrapped> x)
				{
					this.RaisePropertyChanged("FilterText");
				}, "FilterText"),
                this.m_Inner.AddPropertyChangedHandler(delegate(ISelectorView<Twrapped> x)
				{
					this.SyncSelected();
				}, "SelectedItem")
            }.ToDisposable<IDisposable>();
            // Called directly because the inner selector may already be initialized, in which case
            // its Initialized event is not raised again for this view.
            this.Initialize();
		}
		private void SyncSelected()
		{
            // With handleNullInSelected, a null inner selection also goes through the conversion
            // path. Without it, null falls through and is stored as is.
            if (this.m_Inner.SelectedItem is Twrapped || (this.m_HandleNullInSelected && this.m_Inner.SelectedItem == null))
			{
				Twrapped twrapped = (Twrapped)((object)this.m_Inner.SelectedItem);
                // Reusing an existing filtered element keeps the selected object identical to one
                // in FilteredItems, instead of a fresh result of m_ToOuter.
                T t = FilteredItems.FirstOrDefault((T s) => SelectorView<T, Twrapped>.m_Comparer.Equals(this.m_ToInner(s), twrapped));
				base.DoPropertyChange<object>(ref this.m_SelectedItem, "SelectedItem", (t == null) ? this.m_ToOuter(twrapped) : t);
				return;
			}
			// A selection that is not a Twrapped is stored unconverted.
			base.DoPropertyChange<object>(ref this.m_SelectedItem, "SelectedItem", this.m_Inner.SelectedItem);
		}
		private void SyncSelectedItems()
		{
			// In this class the list is rebuilt only from Initialize, by clearing it and adding a
			// converted copy of each inner selected item.
			this.SelectedItemsList.Clear();
			foreach (Twrapped item in this.m_Inner.SelectedItems)
			{
                this.SelectedItemsList.Add(m_ToOuter(item));
			}
		}
		private void Initialize()
		{
            // Each projection is a live view over the inner collections, replaced as a whole on
            // every Initialize and announced through property change.
            this.FilteredItems = this.m_Inner.FilteredItems.AsBindable<Twrapped>().Select((Twrapped x) => this.m_ToOuter(x)).AsObservable<T>(false);
            this.SuggestedItems = this.m_Inner.SuggestedItems.AsBindable<Twrapped>().Select((Twrapped x) => this.m_ToOuter(x)).AsObservable<T>(false);
            // The selection is synced after FilteredItems is rebuilt, because SyncSelected
            // searches that collection.
            this.SyncSelected();
            this.SyncSelectedItems();
			EventHandler initialized = this.Initialized;
			if (initialized != null)
			{
                initialized(this, new EventArgs());
			}
		}
	}
}
