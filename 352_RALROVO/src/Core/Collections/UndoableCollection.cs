/*
 * An observable collection whose default view is a ListCollectionViewEx, which WPF creates through
 * ICollectionViewFactory when a binding asks for a view.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using RALROVO.Core.UndoRedo;

namespace RALROVO.Core.Collections
{
	[UndoAttribute]
	public class UndoableCollection<T> : ObservableCollection<T>, IObservableList<T>, IObservableEnumerable<T>, ICollectionViewFactory
	{
		public UndoableCollection()
			: base()
		{
		}

		public ICollectionView CreateView()
		{
			return new ListCollectionViewEx(this);
		}
	}
}
