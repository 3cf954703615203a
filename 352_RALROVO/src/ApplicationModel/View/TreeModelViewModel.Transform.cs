using Bindable.Linq;

namespace RALROVO.ApplicationModel.View
{
	public partial class TreeModelViewModel<T, Tchildren>
	{
		/// <summary>
		/// The children's views: by ChildToViewTransform when set, else the view registered under
		/// this view's name for each child.
		/// </summary>
		private IBindableCollection<IViewModel> __Transform( IBindableCollection<Tchildren> children )
		{
			return children.Select<Tchildren, IViewModel>( t => m_ChildToViewTransform != null ? m_ChildToViewTransform( t ) : ViewsManager.GetView( ViewName, t ) );
		}
	}
}
