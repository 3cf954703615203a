/*
 * Base for filters that test one value read from each target against a FilterValue. The value
 * comes either from a property definition, paired with whether the property is defined for the
 * target, or from a supplied function. The filter counts as active only while its filter value is
 * present and valid. Its property changes are re-raised under the same names.
 */
using System;
using RALROVO.Core.Extensions;
using RALROVO.ApplicationModel.Infrastructure.Document;

namespace RALROVO.ApplicationModel.View.Filtering
{
	public abstract class ValueFilterBase<T> : FilterBase, IValueFilterBase
	{
		private FilterValue<T> m_FilterValue;

		public override string FullName
		{
			get { return Name; }
		}

		public Func<object, Tuple<T, Boolean>> TargetValue { get; private set; }
		public FilterValue<T> FilterValue
		{
			get { return m_FilterValue; }
			private set 
			{ 
				this.DoPropertyChange( ref m_FilterValue, () => FilterValue, value ); 

				if(m_FilterValue != null)
				{
					m_FilterValue.PropertyChanged += FilterValue_PropertyChanged;
				}
			}
		}

		public bool IsFiltering
		{
			get { return m_FilterValue == null ? false : m_FilterValue.Value.IsValid; }
		}

		private void FilterValue_PropertyChanged( object sender, System.ComponentModel.PropertyChangedEventArgs e )
		{
			RaisePropertyChanged( e.PropertyName );
		}

		public ValueFilterBase( PropertyDefinitionBase<T> targetProperty, FilterValue<T> filterValue )
		{
			TargetValue = x => Tuple.Create(targetProperty.Get( x ), targetProperty.IsDefinedFor(x));
			FilterValue = filterValue;
		}

		public ValueFilterBase(Func<object, Tuple<T,bool>> targetValue, FilterValue<T> filterValue)
		{
			TargetValue = targetValue;
			FilterValue = filterValue;
		}
	}
}
