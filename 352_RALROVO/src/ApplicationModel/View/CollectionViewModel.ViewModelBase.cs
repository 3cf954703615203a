/*
 * Turns a collection of model objects into a live collection of view models. The Children getter
 * builds its wrapper on first read, fills it through WrapChildren and then raises ChildrenCreated.
 * WrapChildren passes the model collection through the Transform delegate, or leaves it as is when
 * none is set. It then maps each result to a view: results that are already Tview are kept, and
 * the rest are resolved through ViewsManager with ViewName. Setting Transform or ModelCollection
 * after the first read rebuilds the mapping, and a null ModelCollection shows EmptyViews.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using Bindable.Linq;
using RALROVO.Core.Collections;

namespace RALROVO.ApplicationModel.View
{
	/// <summary>
	/// Обертка для отображения коллекции в вью
	/// </summary>
	/// <typeparam name="Tsource"></typeparam>
	/// <typeparam name="Tview"></typeparam>
	public class ModelCollectionViewModel<Tsource, Tview>
		: CollectionViewModelBase<Tview>
		where Tsource : class
		where Tview : class, IViewModel
	{
		public Action ChildrenCreated { get; set; }

		private IEnumerable<Tsource> m_ModelCollection;
		public ChildrenTransform<Tsource, Tview> Transform
		{
			get { return m_Transform; }
			set
			{
				m_Transform = value;
				this.RaisePropertyChanged("Transform");
				// Before the first read of Children there is nothing to rewrap;
				// TryInitChildrenView does the wrapping then.
				if( base.Children != null )
					this.WrapChildren( );
			}
		}
		private ChildrenTransform<Tsource, Tview> m_Transform;

		public IEnumerable<Tsource> ModelCollection
		{
			get { return m_ModelCollection; }
			set
			{
				m_ModelCollection = value;
				this.RaisePropertyChanged("ModelCollection");
				if (base.Children != null)
					this.WrapChildren();
			}
		}

		/// <summary>
		/// Коллекция дочерних представлений
		/// </summary>
		public override IObservableEnumerable<Tview> Children
		{
			get
			{
				return base.Children ?? TryInitChildrenView( );
			}
		}

		public string ViewName { get; private set; }

		/// <param name="viewname"></param>
		/// <param name="parent"></param>
		public ModelCollectionViewModel(string viewname, object parent)
			: base( parent )
		{
			ViewName = viewname;
		}

		public ModelCollectionViewModel(string viewname)
		{
			ViewName = viewname;
		}

		#region TryGetChildren + TryGetViewForChild

		/// <summary>
		/// Попытка получить детей
		/// </summary>
		/// <returns></returns>
		private IObservableEnumerable<Tview> TryInitChildrenView()
		{
			// The wrapper must be assigned before WrapChildren, which reads Children; with
			// base.Children still null that read would call back into this method.
			Children = new ObservableCollectionWeakWrapper<Tview>();
			WrapChildren( );
			if (ChildrenCreated != null)
				ChildrenCreated();
			return base.Children;
		}
		#endregion TryGetChildren + TryGetViewForChild

		/// <summary>
		/// Расчет вложенных элементов
		/// </summary>
		protected void WrapChildren()
		{
			// Relies on Children being the wrapper created in TryInitChildrenView.
			var Children_wrapper = (IEnumerableWrapper<Tview>)Children;
			if( ModelCollection == null )
			{
				Children_wrapper.Wrapped = EmptyViews;
				return;
			}

			var z = new ObservableCollectionWeakWrapper<Tsource>
			{
              Wrapped = ModelCollection
			};

			// Replaces the wrapper's whole source, so the same Children object carries on after a
			// rewrap.
			Children_wrapper.Wrapped = this._Transform(z).AsBindable().Select<object, Tview>(transformedChild => GetView(transformedChild));
		}

		private Tview GetView(Object transformedChild)
		{
			// With Tview as IViewModel, a transform that already yields view models skips
			// ViewsManager, while raw models get a view by ViewName.
			return ( transformedChild is Tview ) ? (Tview)transformedChild : (Tview)(Object)ViewsManager.GetView( ViewName, transformedChild );
		}

		/// <summary>
		/// Трансформация дочерних элементов
		/// </summary>
		/// <param name="children"></param>
		/// <returns></returns>
		protected virtual IEnumerable<object> _Transform(IEnumerable<Tsource> children)
		{
			if( Transform != null )
				return Transform( children );
			// With no Transform, each model object goes straight to GetView.
			return children;
		}
	}
}
