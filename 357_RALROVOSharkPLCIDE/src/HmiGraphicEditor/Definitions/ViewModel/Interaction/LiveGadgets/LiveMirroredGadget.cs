/*
 * Presents a source gadget as a mirrored copy. Its size, position, border, corner radius, font and
 * popup size are scaled by the mirror provider's factors. The constructor first computes the
 * scaled values for the properties the source defines. It then gets, or creates, a dictionary
 * stored on the mirror root and takes a property holder from it under a key built from this
 * instance. Get resolves a property from the scaled values first, then from that holder, then from
 * the source gadget. Set writes to the scaled value and the holder.
 */
using System;
using System.Collections.Generic;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core;
using RALROVO.Core.Extensions;
using RALROVO.SharkPLC.IDE.Definitions.HmiGraphicEditor;
using RALROVO.SharkPLC.IDE.Views.HmiGraphicEditor;

namespace RALROVO.SharkPLC.IDE.HmiGraphicEditor.Definitions.ViewModel.Interaction.LiveGadgets
{
	public sealed class LiveMirroredGadget : GadgetBase, IPropertyDefinitionOverride
	{
		#region Fields

		/// <summary>
		/// One entry for each scaled int property that is defined for the source gadget. Each
		/// entry's Value holds the scaled result.
		/// </summary>
		private readonly List<ScaledPropertyHolder> m_ScaledProperties;
		/// <summary>
		/// Kept in the dictionary stored on MirrorProvider.MirrorRoot, not on the source gadget.
		/// </summary>
		private readonly GadgetMirrorPropertyHolder m_PropertyHolder;

		#endregion // Fields

		#region Constructors

		public LiveMirroredGadget(GadgetBase sourceGadget, ILiveMirrorProvider mirrorProvider)
			: base(sourceGadget.TypeId)
		{
			if (mirrorProvider == null)
				throw new ArgumentNullException(nameof(mirrorProvider));

			SourceGadget = sourceGadget;
			MirrorProvider = mirrorProvider;
			// SourceGadget and MirrorProvider must be assigned before this call, because
			// InitializeOverrides reads both.
			m_ScaledProperties = InitializeOverrides();

			// get or create non persistent propety holder
			var npMirrorset = GadgetMirroringProperties.NonPersistentChildPropertyHoldersProperty.Get(MirrorProvider.MirrorRoot);
			// The first mirror under a root creates the dictionary and stores it on the root, so
			// later mirrors under that root find it.
			if (npMirrorset == null)
			{
				npMirrorset = new Dictionary<NonPersistentMirrorKey, GadgetMirrorPropertyHolder>();
				GadgetMirroringProperties.NonPersistentChildPropertyHoldersProperty.Set(MirrorProvider.MirrorRoot, npMirrorset);
			}

			m_PropertyHolder = npMirrorset.GetCreate(new NonPersistentMirrorKey(this), () => new GadgetMirrorPropertyHolder());
		}

		private List<ScaledPropertyHolder> InitializeOverrides()
		{
			// Horizontal metrics use ScaleX and vertical ones use ScaleY. Border thickness, corner
			// radius and font size use the smaller of the two, so with ScaleX 2 and ScaleY 0.5 a
			// font size of 12 becomes 6.
			var result = new List<ScaledPropertyHolder>
			{
				new ScaledPropertyHolder(GadgetProperties.WidthProperty, MirrorProvider.ScaleX),
				new ScaledPropertyHolder(GadgetProperties.MinWidthProperty, MirrorProvider.ScaleX),
				new ScaledPropertyHolder(GadgetProperties.LeftProperty, MirrorProvider.ScaleX),

				new ScaledPropertyHolder(GadgetProperties.HeightProperty, MirrorProvider.ScaleY),
				new ScaledPropertyHolder(GadgetProperties.MinHeightProperty, MirrorProvider.ScaleY),
				new ScaledPropertyHolder(GadgetProperties.TopProperty, MirrorProvider.ScaleY),

				new ScaledPropertyHolder(GadgetProperties.BorderThicknessProperty, Math.Min(MirrorProvider.ScaleX, MirrorProvider.ScaleY)),
				new ScaledPropertyHolder(GadgetProperties.CornerRadiusProperty, Math.Min(MirrorProvider.ScaleX, MirrorProvider.ScaleY)),
				new ScaledPropertyHolder(GadgetProperties.FontSizeProperty, Math.Min(MirrorProvider.ScaleX, MirrorProvider.ScaleY)),

				new ScaledPropertyHolder(GadgetProperties.PopupWidthProperty, MirrorProvider.ScaleX),
				new ScaledPropertyHolder(GadgetProperties.PopupHeightProperty, MirrorProvider.ScaleY),
			};

			// Walks backwards so that RemoveAt does not shift entries that have not been visited
			// yet.
			for (var i = result.Count - 1; i >= 0; i--)
			{
				var scaledProp = result[i];
				if (!scaledProp.Property.IsDefinedFor(SourceGadget))
				{
					result.RemoveAt(i);
				}
				else
				{
					// Rounds half away from zero. For example, a width of 75 with ScaleX 0.5 gives
					// 37.5, which becomes 38.
					var newValue = (int)Math.Round(scaledProp.Property.Get(SourceGadget) * scaledProp.Scale, 0, MidpointRounding.AwayFromZero);
					// Stores the result in the entry through the base ChangeProperty, under the
					// base property's name, passing the field by ref.
					base.ChangeProperty(ref scaledProp.Value, newValue, scaledProp.Property.BaseProperty.Name);
				}
			}

			return result;
		}

		#endregion // Constructors

		#region Properties

		public GadgetBase SourceGadget { get; }
		public ILiveMirrorProvider MirrorProvider { get; }

		#endregion // Properties

		#region IPropertyDefinitionOverride Implementation

		public object Get(PropertyDefinitionBase prop)
		{
			// The holder is consulted only for definitions that are not
			// IPropertyDefinitionOverrideSource and that are defined for the holder.
			if (IsScaledProperty(prop, out var holder)) return holder.Value;
			if (!(prop is IPropertyDefinitionOverrideSource) && m_PropertyHolder != null && prop.IsDefinedFor(m_PropertyHolder)) return prop.Get(m_PropertyHolder);
			return prop.Get(SourceGadget);
		}

		/// <summary>
		/// Default checks, definition checks and non-default lookups always go to the source
		/// gadget, even for scaled properties.
		/// </summary>
		public bool HasDefaultValue(PropertyDefinitionBase prop)
		{
			return prop.HasDefaultValue(SourceGadget);
		}

		public bool IsDefinedFor(PropertyDefinitionBase prop)
		{
			return prop.IsDefinedFor(SourceGadget);
		}

		public void Refresh()
		{
		}

		public void Set(PropertyDefinitionBase prop, object value)
		{
			// A scaled property expects a boxed int. If the property is also defined for the
			// holder, both branches run and the value is written in both places.
			if (IsScaledProperty(prop, out var holder)) base.ChangeProperty(ref holder.Value, (int)value, prop.Name);
			if (prop.IsDefinedFor(m_PropertyHolder)) prop.Set(m_PropertyHolder, value);
		}

		public bool TryGetNonDefaultValue(PropertyDefinitionBase prop, out object value)
		{
			return prop.TryGetNonDefaultValue(SourceGadget, out value);
		}

		private bool IsScaledProperty(PropertyDefinitionBase prop, out ScaledPropertyHolder holder)
		{
			holder = null;
			for (var i = 0; i < m_ScaledProperties.Count; i++)
			{
				// Matches on the int definition's BaseProperty, because callers pass the untyped
				// definition. The scan covers at most eleven entries.
				if (m_ScaledProperties[i].Property.BaseProperty == prop)
				{
					holder = m_ScaledProperties[i];
					return true;
				}
			}

			return false;
		}

		/// <summary>
		/// A class rather than a struct, so that ChangeProperty's ref to Value updates the instance
		/// held in the list.
		/// </summary>
		private sealed class ScaledPropertyHolder
		{
			public PropertyDefinitionBase<int> Property;
			public double Scale;
			public int Value;

			public ScaledPropertyHolder(PropertyDefinitionBase<int> property, double scale)
			{
				Property = property;
				Scale = scale;
				Value = 0;
			}
		}

		#endregion // IPropertyDefinitionOverride Implementation
	}
}
