/*
 * Filter that delegates to its current child filter and accepts every target while no child is
 * set. It also holds a list of filters and announces when that list is replaced.
 */
using System.Collections.Generic;
using RALROVO.Core.Extensions;
using RALROVO.ApplicationModel.Infrastructure;

namespace RALROVO.ApplicationModel.View.Filtering
{
	public class SelectorFilter : ChildFilterBase
	{
		private IEnumerable<FilterBase> m_Filters;
		public IEnumerable<FilterBase> Filters
		{
			get { return m_Filters; }
			private set 
			{ 
				m_Filters = value;
				RaisePropertyChanged( () => Filters );
			}
		}

		public SelectorFilter()
			:this( null )
		{
		}

		public SelectorFilter(IEnumerable<FilterBase> filters)
			: base( null )
		{
			m_Name = "SELECTOR";
			Filters = filters;
		}

		public override bool Filter( object target )
		{
			return Child == null || Child.Filter( target );
		}
	}
}
