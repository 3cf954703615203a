using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core.Collections;
using RALROVO.Core.Extensions;
using RALROVO.Core.Persistence.Serialization;
using RALROVO.Core.Utility;
using RALROVO.SharkPLC.Compiler.STLib;
using RALROVO.SharkPLC.IDE.Definitions.Hmi.Base;
using RALROVO.SharkPLC.IDE.Definitions.HmiGraphicEditor;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;

namespace RALROVO.SharkPLC.IDE.Definitions.HmiGraphicEditor
{
	[SerializationGuid("FFB78631-B8D2-4F9C-A903-E5558FEAA44A")]
	public class GraphicEditorPage : GraphicEditorPageImpl
	{
		ActivableActionDisposable m_ZindexDisable;

		public GraphicEditorPage()
		{
			Gadgets = new ObservableCollectionImpl<GadgetBase>();
		}

		public GraphicEditorPage(double width, double height)
			: this()
		{
			Width = width;
			HeightWithHeader = height;
		}


		/// <summary>
		/// Nested callers share one disposable. Only the first call installs it, because the
		/// exchange happens only while the field is null. Each call captures it again. When the
		/// last capture is released, the callback clears the field and runs one z-index pass for
		/// all deferred changes.
		/// </summary>
		public IDisposable DeferZIndexUpdate()
		{
			ActivableActionDisposable toUse = null;
			toUse = new ActivableActionDisposable(
				() =>
				{
					// The field is cleared only if it still holds this instance, so an older
					// disposable cannot end a newer deferral.
					if( Interlocked.CompareExchange(ref m_ZindexDisable, null, toUse) == toUse )
						UpdateZIndexes();
				}
			);
			Interlocked.CompareExchange(ref m_ZindexDisable, toUse, null);
			m_ZindexDisable.Capture();
			return m_ZindexDisable;
		}

		/// <summary>
		/// Renumbers z-indexes as 0,1,2... in collection order, so the stacking order is the order
		/// in Gadgets.
		/// </summary>
		protected override void UpdateZIndexes()
		{
			// Skipped while a deferral is active; the pass runs when the deferral is released.
			if( m_ZindexDisable != null )
				return;

			bool hasChange = false;
			int i = 0;
			PropertyChangedEventHandler checkChange = (x, args) =>
				{
					if( args.PropertyName.Equals(GadgetProperties.ZIndexProperty.Name) )
					{
						hasChange = true;
					}
				};
			foreach( var gadget in Gadgets )
			{
				// The checker is attached only until the first real z-index change. The finally
				// block detaches it even if Set throws, so no handler stays on a gadget.
				bool removeChecker = !hasChange;
				try
				{
					if( !hasChange )
						gadget.PropertyChanged += checkChange;
					GadgetProperties.ZIndexProperty.Set(gadget, i++);
				}
				finally
				{
					if( removeChecker )
						gadget.PropertyChanged -= checkChange;
				}
			}
			if( hasChange )
			{
				// Raised once per pass, and only when at least one gadget's z-index actually
				// changed.
				RaisePropertyChanged("ZIndexUpdate");
			}
		}

		protected override void OnPropertyChanged(string propertyName)
		{
			base.OnPropertyChanged(propertyName);
			if( propertyName.Equals(GraphicEditorPageProperties.GadgetStylesProperty.Name) )
			{
				var item = ParentItem;
				// During undo/redo this step is skipped, because the recorded history already
				// restores the gadget styles.
				if( item != null && !item.GetContext().IsPerformingUndoRedo() )
				{
					var referencedStyles = GraphicEditorPageProperties.GadgetStylesProperty.Get(this);
					using( new ChangeContext("GraphicEditorPage-GadgetStyleChange") )
					{
						// Iterates over a copy, because setting a property could change the
						// collection.
						foreach( GadgetBase gadget in Gadgets.ToList() )
						{
							var info = gadget.InheritanceInfo;
							// Only gadgets that take their style from the page receive it; gadgets
							// with their own style are left unchanged.
							if( info != null && info.GetInheritanceInfoForProperty(GadgetProperties.GadgetStylesProperty) == HmiInheritance.FromStyle )
							{
								GadgetProperties.GadgetStylesProperty.Set(gadget, referencedStyles);
							}
						}
					}
				}
			}
			if( propertyName.Equals(GraphicEditorPageBaseProperties.WidthProperty.Name) || propertyName.Equals(GraphicEditorPageBaseProperties.HeightProperty.Name) )
			{
				RearrangeGadgets();
			}
		}

		public override void OnParentItemPropertyChanged(Item parentItem, string propertyName)
		{
			base.OnParentItemPropertyChanged(parentItem, propertyName);
			if( propertyName.Equals(HmiGraphicTemplateItemProperties.HeaderHeightPctProperty.Name) )
			{
				RearrangeGadgets();
			}
		}


		public void ArrangeGadget(GadgetBase gadget)
		{
			// Page sizes are truncated to whole units. Height excludes the header.
			Int32 width = (Int32)Width;
			Int32 height = (Int32)Height;
			var gridSize = GraphicEditorPageProperties.GridSizeProperty.Get(this);

			GraphicEditorPageImpl.ArrangeGadget(
				gadget,
				width,
				height,
				gridSize
			);
		}

		private void RearrangeGadgets()
		{
			var item = ParentItem;
			// Skipped for unclaimed pages and during undo/redo, so arranging does not record new
			// changes or undo restored positions.
			if( item == null || item.GetContext().IsPerformingUndoRedo() )
				return;

			var gadgets = Gadgets.ToArray();
			Int32 width = (Int32)Width;
			Int32 height = (Int32)Height;
			var gridSize = GraphicEditorPageProperties.GridSizeProperty.Get(this);

			for( int i = 0; i < gadgets.Length; i++ )
			{
				// Indexes the live collection by position, and the snapshot supplies only the
				// count. The collection must not change while this loop runs.
				GraphicEditorPageImpl.ArrangeGadget(
					Gadgets[i],
					width,
					height,
					gridSize
				);
			}
		}

		/// <summary>
		/// The rightmost gadget edge, from Left + Width. It is 0 for an empty page, because Max
		/// would throw on an empty sequence.
		/// </summary>
		public override int GetUsedWidth()
		{
			if( Gadgets.Count == 0 )
				return 0;
			return Gadgets.Max(gadget => GadgetProperties.WidthProperty.Get(gadget) + GadgetProperties.LeftProperty.Get(gadget));
		}

		public override int GetUsedHeight()
		{
			if( Gadgets.Count == 0 )
				return 0;
			return Gadgets.Max(gadget => GadgetProperties.HeightProperty.Get(gadget) + GadgetProperties.TopProperty.Get(gadget));
		}

		public override void WriteTo(IWriter writer)
		{
			base.WriteTo(writer);
			writer.WriteListOfObjects("http://dev.vendor.example/shark-ide-2", "Gadgets", Gadgets);
		}


		/// <summary>
		/// Copies the page properties, then clones each gadget. Any gadget whose Id the clone
		/// changed is recorded old → new. ParentGroupId references are then moved to the new ids,
		/// so groups inside the clone point at the cloned group gadgets and not the originals.
		/// </summary>
		public override GraphicEditorPageBase Clone()
		{
			var clone = new GraphicEditorPage();
			RALROVO.ApplicationModel.Infrastructure.Document.Factory.Current.DeepInto(this, clone);

			var updatedGroupIds = new Dictionary<Guid, Guid>();

			var gadgets = Gadgets.ToArray();
			for( int i = 0; i < gadgets.Length; i++ )
			{
				GadgetBase cloned = gadgets[i].Clone();
				if( GadgetProperties.IdProperty.IsDefinedFor(gadgets[i]) )
					updatedGroupIds[GadgetProperties.IdProperty.Get(gadgets[i])] = GadgetProperties.IdProperty.Get(cloned);
				gadgets[i] = cloned;
			}

			if( updatedGroupIds.Count > 0 )
			{
				Guid updatedGroupId;
				for( int i = 0; i < gadgets.Length; i++ )
				{
					// Parent ids that are not in the map are left as they are.
					if( updatedGroupIds.TryGetValue(GadgetProperties.ParentGroupIdProperty.Get(gadgets[i]), out updatedGroupId) )
					{
						GadgetProperties.ParentGroupIdProperty.Set(gadgets[i], updatedGroupId);
					}
				}
			}

			// Gadgets are added only after remapping, so the clone never holds gadgets with stale
			// group links.
			clone.Gadgets.AddRange(gadgets);
			return clone;
		}
	}


	public abstract class GraphicEditorPageBase : PropertyChangedNotifierBase, IRalrovoSerializable, IExposedChangedNotificationMethod, ICloneable
	{
		/// <summary>
		/// Shared across all pages, so error ids are unique within the process.
		/// </summary>
		static int m_GlobalErrorId;
		#region fields

		WeakReference m_ParentItem;
		IDisposable m_ParentItemSubscription;
		WeakReference m_ParentTemplate;
		bool? m_IsInDeviceTemplate;
		bool m_IsDeleted;
		int? m_CurrentErrorId;

		#endregion

		#region Properties
		/// <summary>
		/// Cached through a weak reference. When the reference is empty or collected, it is looked
		/// up again from the parent item's document. A document that is not a template gives null.
		/// </summary>
		public HmiGraphicTemplate ParentTemplate
		{
			get
			{
				HmiGraphicTemplate parentTemplate;
				if( m_ParentTemplate != null && m_ParentTemplate.TryGetTarget(out parentTemplate) && parentTemplate != null )
					return parentTemplate;
				var parentItem = ParentItem;
				if( parentItem != null )
				{
					var template = parentItem.GetDocument() as HmiGraphicTemplate;
					m_ParentTemplate = RALROVO.Core.Extensions.DefferedExtensions.AsWeakRef(template);
					return template;
				}
				return null;
			}
		}

		public Item ParentItem
		{
			get
			{
				Item parentItem;
				if( m_ParentItem != null && m_ParentItem.TryGetTarget(out parentItem) )
					return parentItem;
				return null;
			}
		}

		public bool IsInDeviceTemplate
		{
			get
			{
				// Computed once and cached. ClaimPage resets it when the page moves to another
				// owner.
				if( m_IsInDeviceTemplate.HasValue )
					return m_IsInDeviceTemplate.Value;
				var template = ParentTemplate;
				if( template != null )
					return (bool)(m_IsInDeviceTemplate = (template.TemplateType == HmiTemplateType.GraphicDeviceDefinition || template.TemplateType == HmiTemplateType.GraphicDeviceResourceDefinition));

				return false;
			}
		}

		#region common gadget page thingy

		public Guid Id
		{
			get
			{
				return ItemProperties.IdProperty.Get(this);
			}
		}

		public String Title
		{
			get
			{
				return GraphicEditorPageBaseProperties.TitleProperty.Get(this);
			}
			set
			{
				GraphicEditorPageBaseProperties.TitleProperty.Set(this, value);
			}
		}

		public Double Width
		{
			get
			{
				return GraphicEditorPageBaseProperties.WidthProperty.Get(this);
			}
			set
			{
				GraphicEditorPageBaseProperties.WidthProperty.Set(this, value);
			}
		}
		public Double HeightWithHeader
		{
			get
			{
				return GraphicEditorPageBaseProperties.HeightProperty.Get(this);
			}
			set
			{
				GraphicEditorPageBaseProperties.HeightProperty.Set(this, value);
			}
		}
		public virtual Double Height
		{
			get
			{
				// The usable area is the stored height minus the header height that the parent
				// item defines.
				return HeightWithHeader - HeaderHeight;
			}
		}

		public virtual Double HeaderHeight
		{
			get
			{
				return HmiGraphicTemplateItemProperties.PageHeaderHeight.Get(ParentItem);
			}
		}

		public Boolean IsDeleted
		{
			get
			{
				return m_IsDeleted;
			}
			internal set
			{
				// Only real transitions raise the change and the OnDeleted or OnRestored hook.
				if( m_IsDeleted != value )
				{
					DoPropertyChange(ref m_IsDeleted, "IsDeleted", value);
					if( value )
						OnDeleted();
					else
						OnRestored();
				}
			}
		}

		public Int32 UserGroup
		{
			get
			{
				return GraphicEditorPageBaseProperties.UserGroupProperty.Get(this);
			}
			set
			{
				GraphicEditorPageBaseProperties.UserGroupProperty.Set(this, value);
			}
		}

		public Boolean Visible
		{
			get
			{
				return GraphicEditorPageBaseProperties.VisibleProperty.Get(this);
			}
			set
			{
				GraphicEditorPageBaseProperties.VisibleProperty.Set(this, value);
			}
		}
		#endregion


		#region IItemDocument Members


		public int? ErrorId
		{
			get
			{
				return m_CurrentErrorId;
			}
		}

		public String DefaultName
		{
			get
			{
				return GetType().Name;
			}
		}


		public Guid TypeId
		{
			get
			{
				return SerializationGuidAttribute.GetTypeGuid(GetType());
			}
		}
		#endregion
		#endregion

		#region Methods

		/// <summary>
		/// Keeps the owner and its item only through weak references, then listens for changes on
		/// the parent item. The subscription from any earlier claim is overwritten without being
		/// disposed.
		/// </summary>
		internal void ClaimPage(HmiGraphicTemplate owner)
		{
			m_IsInDeviceTemplate = null;
			var item = owner.ParentItem;
			m_ParentItem = RALROVO.Core.Extensions.DefferedExtensions.AsWeakRef(item);
			m_ParentTemplate = RALROVO.Core.Extensions.DefferedExtensions.AsWeakRef(owner);
			m_ParentItemSubscription = item.AddPropertyChangedHandler(OnParentItemPropertyChanged, String.Empty);
			OnClaimed(owner);
		}

		public virtual void OnParentItemPropertyChanged(Item parentItem, String propertyName)
		{ }

		protected virtual void OnClaimed(HmiGraphicTemplate owner)
		{ }

		protected virtual void OnRestored()
		{ }
		protected virtual void OnDeleted()
		{ }

		public abstract void ClearErrorsAndWarning();

		/// <summary>
		/// Assigns an id the first time it is needed and keeps it afterwards.
		/// </summary>
		public int GetCreateErrorId()
		{
			if( !m_CurrentErrorId.HasValue )
				m_CurrentErrorId = Interlocked.Increment(ref m_GlobalErrorId);
			return m_CurrentErrorId.Value;
		}
		#endregion

		#region IRalrovoSerializable Members


		public virtual void ReadFrom(IReader reader)
		{
			PropertySerializer.ReadProperties(reader, this);
		}

		public virtual void WriteTo(IWriter writer)
		{
			PropertySerializer.WriteProperties(writer, this);
		}
		#endregion
		#region IExposedChangedNotificationMethod Members


		void IExposedChangedNotificationMethod.RaisePropertyChanged(string propertyName)
		{
			RaisePropertyChanged(propertyName);
		}

		#endregion
		#region ICloneable Members

		object ICloneable.Clone()
		{
			return Clone();
		}

		#endregion
		public abstract Boolean IsEmpty { get; }

		public abstract Int32 GetUsedWidth();
		public abstract Int32 GetUsedHeight();
		#region Cloning

		public abstract GraphicEditorPageBase Clone();

		#endregion
	}
}
