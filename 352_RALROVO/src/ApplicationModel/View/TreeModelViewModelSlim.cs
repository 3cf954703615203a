/*
 * Wraps a model item and builds its children view on the first read of Children from the virtual
 * GetChildrenSource. Subclasses shape the result by overriding GetChildrenSource,
 * TransformChildren and TransformChildToView. The view is published with
 * Interlocked.CompareExchange, so threads that race on the first read all end up with one
 * instance. A null source uses a shared empty view. RefreshChildren detaches the current view so
 * the next read builds a new one, and empties the detached view.
 */
using System.Collections.Generic;
using RALROVO.Core.Collections;
using Bindable.Linq;
using System.Threading;
using RALROVO.ApplicationModel.Infrastructure.Document;

namespace RALROVO.ApplicationModel.View
{
	public class TreeModelViewModelSlim<T>
		: TreeModelViewModelSlim<T, T>
		where T : class
	{
		protected TreeModelViewModelSlim( string viewname, T wrappedItem )
			: base( viewname, wrappedItem )
		{
		}
	}

	public class TreeModelViewModelSlim<T, Tchildren>
		: ModelViewModel<T>, ICompoundView<IViewModel>
		where T : class
		where Tchildren : class
	{
		/// <summary>
		/// Shared by every instance of the same closed type; its ModelCollection is never set, so
		/// its Children resolve to EmptyViews.
		/// </summary>
		static private readonly ModelCollectionViewModel<Tchildren, IViewModel> m_EmptyChildrenView = new ModelCollectionViewModel<Tchildren, IViewModel>( "" );

		private ModelCollectionViewModel<Tchildren, IViewModel> m_ChildrenView;
		public IObservableEnumerable<IViewModel> Children
		{
			get
			{
				/*
				 * Необходимо, для защиты многопоточной записи в m_ChildrenView
				 */
				ModelCollectionViewModel<Tchildren, IViewModel> localltmpval = m_ChildrenView;
				if( localltmpval == null )
				{
					localltmpval = m_EmptyChildrenView;
					IEnumerable<Tchildren> children = this.GetChildrenSource();
					if (children != null)
					{
						localltmpval = new ModelCollectionViewModel<Tchildren, IViewModel>(this.ViewName, this);
						// Attached before the first Children read below, which is what raises
						// ChildrenCreated.
						localltmpval.ChildrenCreated += this.OnChildrenCreated;
						// Transform and ModelCollection are set while the new view's children do
						// not exist yet, so neither setter rewraps; the wrapping happens on the
						// read below.
						localltmpval.Transform = new ChildrenTransform<Tchildren, IViewModel>(this._Transform);
						localltmpval.ModelCollection = children;
					}

					// Stores the new view only if the field is still null; if another thread got
					// there first, its view is returned and this one is dropped.
					localltmpval = Interlocked.CompareExchange(ref m_ChildrenView, localltmpval, null) ?? localltmpval;
				}

				return localltmpval.Children;
			}
		}

      protected TreeModelViewModelSlim( string viewname, T wrappedItem )
			: base( viewname, wrappedItem )
		{
		}

		#region TryGetChildren + TryGetChildView + UpdateChildrenView + UpdateSelectedChildView + ChildrenTransform

		/// <summary>
		/// Получает дочернюю модель модели `Model`.
		/// </summary>
		/// <returns></returns>
		protected virtual IEnumerable<Tchildren> GetChildrenSource()
		{
			// The default null leaves the node with the shared empty view.
			return null;
		}

		protected virtual IViewModel TransformChildToView(Tchildren child)
		{
			// The default resolves each child through ViewsManager by this node's view name.
			return ViewsManager.GetView(this.ViewName, child);
		}

		/// <summary>
		/// Трансформация дочерних элементов
		/// </summary>
		/// <returns></returns>
		protected virtual IEnumerable<Tchildren> TransformChildren(IEnumerable<Tchildren> input)
		{
			return input;
		}
		#endregion TryGetChildren + TryGetChildView + UpdateChildrenView + UpdateSelectedChildView

		protected virtual void OnChildrenCreated()
		{
		}

		#region OnChildrenRefreshing
		/// <summary>
		/// Не очищать отображение детей тут. Иначе UI не успеет перерисоваться до повторного создания слоя отображения.
		/// </summary>
		protected virtual void OnChildrenRefreshing()
		{
		}
		#endregion OnChildrenRefreshing

		#region Refresh
		protected void RefreshChildren()
		{
			OnChildrenRefreshing();

			#region сбрасывание

			ModelCollectionViewModel<Tchildren, IViewModel> localtmpval = m_ChildrenView;
			// Clears the field only if it still holds the view read above; if another thread
			// replaced it in between, nothing is reset.
			if( Interlocked.CompareExchange<ModelCollectionViewModel<Tchildren, IViewModel>>(ref m_ChildrenView, null, localtmpval ) == localtmpval )
			{
				// Bindings that read Children again trigger a fresh build from GetChildrenSource.
				this.RaisePropertyChanged("Children");
				if( localtmpval != null )
				{
					localtmpval.Transform = null;
					// Setting ModelCollection to null makes the detached view switch to EmptyViews
					// if its children were already built.
					localtmpval.ModelCollection = null;
				}
			}

			#endregion сбрасывание
		}

		#endregion Refresh
		#region _ChildrenViewModelTransform
		private IEnumerable<IViewModel> _Transform( IEnumerable<Tchildren> children )
		{
			return __Transform( this.TransformChildren(children).AsBindable() );
		}

		private IEnumerable<IViewModel> __Transform( IBindableCollection<Tchildren> children )
		{
			// Each child model is turned into a view by TransformChildToView within the bindable
			// Select.
			return children.Select<Tchildren, IViewModel>(t => TransformChildToView(t));
		}
		#endregion _ChildrenViewModelTransform
	}
}
