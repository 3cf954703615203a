/*
 * Filter value made of a lower and an upper bound filter value. It re-raises every property change
 * of either bound. When a bound's Value changes, it replaces its own Value with a placeholder
 * whose validity says whether at least one bound is valid.
 */
using System.ComponentModel;
using System.Windows;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.Controls.Wpf;

namespace RALROVO.ApplicationModel.View.Filtering
{
	public class RangeFilterValue<T> : FilterValue<T>
	{
		private FilterValue<T> m_FilterValueFrom;
		public FilterValue<T> FilterValueFrom
		{
			get { return m_FilterValueFrom; }
            private set 
			{ 
				// The handler moves from the old bound to the new one, so a replaced bound no
				// longer triggers notifications here.
				if(value != m_FilterValueFrom)
				{
					if (m_FilterValueFrom != null)
						m_FilterValueFrom.PropertyChanged -= Value_PropertyChanged;
				}

				this.DoPropertyChange( ref m_FilterValueFrom, () => FilterValueFrom, value); 

				if (m_FilterValueFrom != null)
				{
					m_FilterValueFrom.PropertyChanged += Value_PropertyChanged;
				}
			}
		}

		private FilterValue<T> m_FilterValueTo;
		public FilterValue<T> FilterValueTo
		{
			get { return m_FilterValueTo; }
            private set 
			{ 
				if(value != m_FilterValueTo)
				{
					if (m_FilterValueTo != null)
						m_FilterValueTo.PropertyChanged -= Value_PropertyChanged;
				}

				this.DoPropertyChange( ref m_FilterValueTo, () => FilterValueTo, value); 

				if (m_FilterValueTo != null)
				{
					m_FilterValueTo.PropertyChanged += Value_PropertyChanged;
				}
			}
		}

		private void Value_PropertyChanged( object sender, PropertyChangedEventArgs e )
		{
			RaisePropertyChanged( e.PropertyName );
			if(e.PropertyName == "Value")
			{
				// Only validity matters here; the content is default(T), and
				// ValueFilterBase.IsFiltering reads this validity.
				Value = new UIValue<T>(default(T), null, FilterValueFrom.Value.IsValid || FilterValueTo.Value.IsValid);
			}
		}

		public RangeFilterValue(FilterValue<T> filterValueFrom, FilterValue<T> filterValueTo)
		{
			FilterValueFrom = filterValueFrom;
			FilterValueTo = filterValueTo;
		}
	}
}
