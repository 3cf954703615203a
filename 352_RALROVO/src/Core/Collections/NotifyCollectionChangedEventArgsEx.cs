/*
 * A Reset notification that also carries the items added by the reset, so handlers can use the new
 * contents directly instead of re-reading the source.
 */
using System.Collections;
using System.Collections.Specialized;

namespace RALROVO.Core.Collections
{
	public class NotifyCollectionChangedEventArgsEx : NotifyCollectionChangedEventArgs
	{
		IEnumerable m_ResetAddedItems;


		public IEnumerable ResetAddedItems
		{
			get { return m_ResetAddedItems; }
			private set { m_ResetAddedItems = value; }
		}

		public NotifyCollectionChangedEventArgsEx(IEnumerable resetAddedItems, int startingIndex)
			: base(NotifyCollectionChangedAction.Reset)
		{
			this.ResetAddedItems = resetAddedItems;		
		}
	}
}
