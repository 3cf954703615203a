/*
 * Shows a sequence later, through a pool of reusable wrappers. The wrappers live in the control's
 * own ObservableCollection, which is bound as ItemsSource. Setting DeferredItemsSource queues the
 * control in DeferredControlsPool. The pool then calls Update, which matches each source item to a
 * wrapper by position. Update adds wrappers when the source is longer than the pool and collapses
 * the surplus, so the collection only grows.
 */
using System;
using System.Collections;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace RALROVO.Controls.Wpf
{
	public class DeferredBufferredItemsControl : ItemsControl, IDeferredControl
	{
		public static readonly DependencyProperty DeferredBufferredItemsSourceProperty =
			DependencyProperty.Register("DeferredItemsSource", typeof(IEnumerable), typeof(DeferredBufferredItemsControl),
				new UIPropertyMetadata(null, (d, e) =>
				{
					var nw = d as IDeferredControl;

					if (e.NewValue == e.OldValue)
						DeferredControlsPool.Remove(nw);
					else
						DeferredControlsPool.Add(nw);
				}));

		private ObservableCollection<IBufferredItemWrapper> m_WrappedItems;
		private Type m_WrappedItemType;

		public IEnumerable DeferredItemsSource
		{
			get { return (IEnumerable)GetValue(DeferredBufferredItemsSourceProperty); }
			set { SetValue(DeferredBufferredItemsSourceProperty, value); }
		}

		public Type WrappedItemType
		{
			get { return m_WrappedItemType; }
			set { m_WrappedItemType = value; }
		}

		public void Update()
		{
			if (m_WrappedItemType == null)
			{
				throw new ArgumentNullException("WrappedItemType has to be defined!");
			}

			// A null source collapses every existing wrapper but keeps them for reuse. If no
			// wrapper exists yet, nothing happens.
			if (DeferredItemsSource == null)
			{
				if (m_WrappedItems != null)
				{
					foreach (var wrappedItem in m_WrappedItems)
					{
						wrappedItem.Visibility = Visibility.Collapsed;
					}
				}
			}
			else
			{
				// The collection is created and bound on the first non-null source, so later
				// updates change it in place.
				if (m_WrappedItems == null)
				{
					m_WrappedItems = new ObservableCollection<IBufferredItemWrapper>();
					ItemsSource = m_WrappedItems;
				}

				var count = 0;

				foreach (var item in DeferredItemsSource)
				{
					count++;

					// A new wrapper is appended only when the source has more items than the pool
					// holds. For example, with 5 wrappers and 3 items, indexes 0 to 2 are refilled
					// and 3 to 4 are collapsed below. With 7 items after that, two wrappers are
					// appended.
					if (m_WrappedItems.Count < count)
					{
						var wrappedItem = (IBufferredItemWrapper)Activator.CreateInstance(WrappedItemType);

						if (wrappedItem == null)
						{
							throw new ArgumentNullException("WrappedItemType has to implement IBufferredItemWrapper!");
						}

						m_WrappedItems.Add(wrappedItem);
					}

					// Here count is already incremented, so count minus one is the zero-based
					// index of the current item.
					m_WrappedItems[count - 1].Item = item;
					m_WrappedItems[count - 1].Visibility = Visibility.Visible;
				}

				// Wrappers from count upward have no matching item in this pass. They are
				// collapsed, not removed.
				for (var i = count; i < m_WrappedItems.Count; ++i)
				{
					m_WrappedItems[i].Visibility = Visibility.Collapsed;
				}
			}
		}

		#region IDeferredControl Implementation

		Visibility IDeferredControl.Visibility
		{
			get { return Visibility; }
			set { Visibility = value; }
		}

		#endregion
	}
}
