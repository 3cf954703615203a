/*
 * Wraps a model item and shows its children as view models through an inner
 * ModelCollectionViewModel created in the constructor. The ChildrenSource, Transform and
 * ChildToViewTransform setters push into that inner view. The source is evaluated at once into its
 * ModelCollection, and both transforms combine into one view transform. The one-type subclass uses
 * the same type for the item and its children.
 */
using System;
using System.Collections.Generic;
using RALROVO.Core.Collections;
using Bindable.Linq;
using RALROVO.ApplicationModel.Infrastructure.Document;

namespace RALROVO.ApplicationModel.View
{
	public class TreeModelViewModel<T>
		: TreeModelViewModel<T, T>
		where T : class
	{
		protected TreeModelViewModel(string viewname, T wrappedItem, IEnumerable<T> children = null, ChildrenTransform<T, T> transform = null)
			: base(viewname, wrappedItem, children, transform )
		{
		}
	}

	public partial class TreeModelViewModel<T, Tchildren>
		: ModelViewModel<T>, ICompoundView<IViewModel>
		where T : class
		where Tchildren : class
	{
		private Func<IEnumerable<Tchildren>> m_ChildrenSource;
		private ChildrenTransform<Tchildren, Tchildren> m_Transform;
		private Func<Tchildren, IViewModel> m_ChildToViewTransform;
		private ModelCollectionViewModel<Tchildren, IViewModel> m_ChildrenView;

		/// <summary>
		/// Uses +=, so each assignment adds a handler rather than replacing earlier ones.
		/// </summary>
		public Action	ChildrenCreated { set { m_ChildrenView.ChildrenCreated += value; } }

		public ChildrenTransform<Tchildren, Tchildren> Transform
		{
			set
			{
				m_Transform = value;
				m_ChildrenView.Transform = BuildChildrenViewTransform( );
				
				RaisePropertyChanged("Transform");
			}
		}

		public Func<Tchildren, IViewModel>	ChildToViewTransform
		{
			set
			{
				m_ChildToViewTransform = value;
				m_ChildrenView.Transform = BuildChildrenViewTransform( );

				RaisePropertyChanged("ChildToViewTransform");
			}
		}

		public Func<IEnumerable<Tchildren>> ChildrenSource
		{
			set
			{
				// A null source becomes a function returning null, so the inner view falls back to
				// its empty views.
				m_ChildrenSource = value ?? (() => null);
				// The source is called once here, and the inner view sees a new collection only
				// when ChildrenSource is set again.
				m_ChildrenView.ModelCollection = m_ChildrenSource();

				RaisePropertyChanged( "Children" );
			}
		}

		public IObservableEnumerable<IViewModel> Children
		{
			get
			{
				return m_ChildrenView.Children;
			}
		}

		protected TreeModelViewModel( string viewname, T wrappedItem, IEnumerable<Tchildren> children = null, ChildrenTransform<Tchildren, Tchildren> transform = null, Action childrenCreated = null)
			: base( viewname, wrappedItem )
		{
			// Must come before the setters below, which all write to m_ChildrenView.
			m_ChildrenView = new ModelCollectionViewModel<Tchildren, IViewModel>(viewname, this);

			ChildrenSource = () => children;
			Transform = transform;
			if (childrenCreated != null)
				ChildrenCreated = childrenCreated;
		}

		private ChildrenTransform<Tchildren, IViewModel> BuildChildrenViewTransform( )
		{
			// When both transforms are null, the inner view gets no transform and resolves each
			// child by the view name itself.
			if( m_Transform != null || m_ChildToViewTransform != null )
				return new ChildrenTransform<Tchildren, IViewModel>(x => _Transform(x));
			return null;
		}

		private IEnumerable<IViewModel> _Transform( IEnumerable<Tchildren> children )
		{
			// The model-level transform runs first, and its result then goes through the per-child
			// conversion.
			if (m_Transform != null)
				return __Transform(m_Transform(children).AsBindable());

			return __Transform( children.AsBindable( ) );
		}
	}
}
