/*
 * Builds HMI export data from a schema gadget: the object wraps a GadgetBase and reads and writes
 * each of its visual properties through the matching GadgetProperties accessor, so the class
 * itself keeps no copy of those values. Subclasses implement GetHmiData and can assemble the
 * result from the protected helpers, which build a positioned layout panel, an image, a text block
 * and background rectangles from values passed in. Editor interaction members are fixed: some
 * return constants and others throw NotSupportedException. Copy and delete are refused, and the
 * preview, export and delete hooks do nothing.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using RALROVO.ApplicationModel;
using RALROVO.Core.Extensions;
using RALROVO.SharkPLC.Compiler.Backend;
using RALROVO.SharkPLC.Compiler.STLib;
using RALROVO.SharkPLC.IDE.Definitions.Hmi.Base;
using RALROVO.SharkPLC.IDE.Definitions.HmiGraphicEditor;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using RALROVO.SharkPLC.IDE.HmiData;
using RALROVO.SharkPLC.IDE.Views.HmiGraphicEditor;
using Color = System.Windows.Media.Color;
using FontFamily = System.Windows.Media.FontFamily;
using HorizontalAlignment = System.Windows.HorizontalAlignment;
using VerticalAlignment = System.Windows.VerticalAlignment;
using Image = RALROVO.SharkPLC.IDE.HmiData.Image;
using TextBlock = RALROVO.SharkPLC.IDE.HmiData.TextBlock;
using Type = RALROVO.SharkPLC.Compiler.STLib.Type;

namespace RALROVO.SharkPLC.IDE.Definitions.Task.SchemasView;

/// <summary>
/// Base for non-interactive gadget views; a subclass passes its gadget to the constructor and
/// supplies GetHmiData.
/// </summary>
public abstract class SchemaGadgetScadaView : ViewModelBase, IGraphicGadgetView
{
	/// <summary>
	/// Assigned only in the constructor and exposed read-only through WrappedItem; every property
	/// accessor below passes it to GadgetProperties.
	/// </summary>
	private GadgetBase m_WrappedItem;

	/// <summary>
	/// Produces the element exported for this gadget; the protected helpers in this class build its
	/// panel, image, text and background parts.
	/// </summary>
	public abstract HmiElement GetHmiData();

	public string Name
	{
		get
		{
			return GadgetProperties.NameProperty.Get(WrappedItem);
		}
		set
		{
			GadgetProperties.NameProperty.Set(WrappedItem, value);
		}
	}

	public string Tooltip
	{
		get
		{
			return GadgetProperties.TooltipProperty.Get(WrappedItem);
		}
		set
		{
			GadgetProperties.TooltipProperty.Set(WrappedItem, value);
		}
	}

	public GadgetBase WrappedItem
	{
		get
		{
			return m_WrappedItem;
		}
	}

	public int Width
	{
		get
		{
			return GadgetProperties.WidthProperty.Get(WrappedItem);
		}
		set
		{
			GadgetProperties.WidthProperty.Set(WrappedItem, value);
		}
	}

	public int Height
	{
		get
		{
			return GadgetProperties.HeightProperty.Get(WrappedItem);
		}
		set
		{
			GadgetProperties.HeightProperty.Set(WrappedItem, value);
		}
	}

	public int MinWidth
	{
		get
		{
			return GadgetProperties.MinWidthProperty.Get(WrappedItem);
		}
		set
		{
			GadgetProperties.MinWidthProperty.Set(WrappedItem, value);
		}
	}

	public int MinHeight
	{
		get
		{
			return GadgetProperties.MinHeightProperty.Get(WrappedItem);
		}
		set
		{
			GadgetProperties.MinHeightProperty.Set(WrappedItem, value);
		}
	}

	public int Top
	{
		get
		{
			return GadgetProperties.TopProperty.Get(WrappedItem);
		}
		set
		{
			GadgetProperties.TopProperty.Set(WrappedItem, value);
		}
	}

	/// <summary>
	/// Derived from Top and Height, never stored; the setter moves Top and keeps Height, e.g.
	/// Height 40 and Bottom = 100 gives Top 60.
	/// </summary>
	public int Bottom
	{
		get
		{
			return Top + Height;
		}
		set
		{
			Top = value - Height;
		}
	}

	public int Left
	{
		get
		{
			return GadgetProperties.LeftProperty.Get(WrappedItem);
		}
		set
		{
			GadgetProperties.LeftProperty.Set(WrappedItem, value);
		}
	}

	/// <summary>
	/// Same scheme as Bottom on the horizontal axis: with Width 30, setting Right = 200 sets Left
	/// to 170.
	/// </summary>
	public int Right
	{
		get
		{
			return Left + Width;
		}
		set
		{
			Left = value - Width;
		}
	}

	public int ZIndex
	{
		get
		{
			return GadgetProperties.ZIndexProperty.Get(WrappedItem);
		}
		set
		{
			GadgetProperties.ZIndexProperty.Set(WrappedItem, value);
		}
	}

	/// <summary>
	/// Inner area left after the capped border is taken from both sides, e.g. Width 100 with border
	/// 5 gives 90; virtual so a subclass can reserve other space.
	/// </summary>
	public virtual int ContentWidth => Width - 2 * CappedBorderThickness;

	public virtual int ContentHeight => Height - 2 * CappedBorderThickness;

	/// <summary>
	/// The view never reports movement, and assigning Moving throws.
	/// </summary>
	public bool Moving
	{
		get
		{
			return false;
		}
		set
		{
			throw new NotSupportedException();
		}
	}

	public Color Background
	{
		get
		{
			return GadgetProperties.BackgroundProperty.Get(WrappedItem);
		}
		set
		{
			GadgetProperties.BackgroundProperty.Set(WrappedItem, value);
		}
	}

	public Color BorderColor
	{
		get
		{
			return GadgetProperties.BorderColorProperty.Get(WrappedItem);
		}
		set
		{
			GadgetProperties.BorderColorProperty.Set(WrappedItem, value);
		}
	}

	public int BorderThickness
	{
		get
		{
			return GadgetProperties.BorderThicknessProperty.Get(WrappedItem);
		}
		set
		{
			GadgetProperties.BorderThicknessProperty.Set(WrappedItem, value);
		}
	}

	/// <summary>
	/// Limits the border to half the smaller side so ContentWidth and ContentHeight cannot go below
	/// zero, e.g. Width 20, Height 10, BorderThickness 8 gives min(8, 10/2) = 5 and a content
	/// height of 0; integer division rounds an odd side down.
	/// </summary>
	public int CappedBorderThickness
	{
		get
		{
			return Math.Min(BorderThickness, Math.Min(Width, Height) / 2);
		}
	}

	public int CornerRadius
	{
		get
		{
			return GadgetProperties.CornerRadiusProperty.Get(WrappedItem);
		}
		set
		{
			GadgetProperties.CornerRadiusProperty.Set(WrappedItem, value);
		}
	}

	/// <summary>
	/// Same half-of-smaller-side cap applied to the radius, e.g. 50 x 30 with CornerRadius 20 gives
	/// 15; a radius already within the cap is returned unchanged.
	/// </summary>
	public int CappedCornerRadius
	{
		get
		{
			int smallerSide = Math.Min(Width, Height);
			int cornerRadius = CornerRadius;
			if (cornerRadius > smallerSide / 2)
			{
				cornerRadius = smallerSide / 2;
			}
			return cornerRadius;
		}
	}

	public string FontFamily
	{
		get
		{
			return GadgetProperties.FontFamilyProperty.Get(WrappedItem);
		}
		set
		{
			GadgetProperties.FontFamilyProperty.Set(WrappedItem, value);
		}
	}

	public int FontSize
	{
		get
		{
			return GadgetProperties.FontSizeProperty.Get(WrappedItem);
		}
		set
		{
			GadgetProperties.FontSizeProperty.Set(WrappedItem, value);
		}
	}

	public bool BoldText
	{
		get
		{
			return GadgetProperties.BoldTextProperty.Get(WrappedItem);
		}
		set
		{
			GadgetProperties.BoldTextProperty.Set(WrappedItem, value);
		}
	}

	public bool ItalicText
	{
		get
		{
			return GadgetProperties.ItalicTextProperty.Get(WrappedItem);
		}
		set
		{
			GadgetProperties.ItalicTextProperty.Set(WrappedItem, value);
		}
	}

	public Color Foreground
	{
		get
		{
			return GadgetProperties.ForegroundProperty.Get(WrappedItem);
		}
		set
		{
			GadgetProperties.ForegroundProperty.Set(WrappedItem, value);
		}
	}

	public VerticalAlignment VerticalAlignment
	{
		get
		{
			return GadgetProperties.VerticalAlignmentProperty.Get(WrappedItem);
		}
		set
		{
			GadgetProperties.VerticalAlignmentProperty.Set(WrappedItem, value);
		}
	}

	public HorizontalAlignment HorizontalAlignment
	{
		get
		{
			return GadgetProperties.HorizontalAlignmentProperty.Get(WrappedItem);
		}
		set
		{
			GadgetProperties.HorizontalAlignmentProperty.Set(WrappedItem, value);
		}
	}

	public VerticalAlignment ImageVerticalAlignment
	{
		get
		{
			return GadgetProperties.ImageVerticalAlignmentProperty.Get(WrappedItem);
		}
		set
		{
			GadgetProperties.ImageVerticalAlignmentProperty.Set(WrappedItem, value);
		}
	}

	public HorizontalAlignment ImageHorizontalAlignment
	{
		get
		{
			return GadgetProperties.ImageHorizontalAlignmentProperty.Get(WrappedItem);
		}
		set
		{
			GadgetProperties.ImageHorizontalAlignmentProperty.Set(WrappedItem, value);
		}
	}

	public GadgetImageStretch Stretch
	{
		get
		{
			return GadgetProperties.StretchProperty.Get(WrappedItem);
		}
		set
		{
			GadgetProperties.StretchProperty.Set(WrappedItem, value);
		}
	}

	public string Format
	{
		get
		{
			return GadgetProperties.FormatProperty.Get(WrappedItem);
		}
		set
		{
			GadgetProperties.FormatProperty.Set(WrappedItem, value);
		}
	}

	public string Unit
	{
		get
		{
			return GadgetProperties.UnitProperty.Get(WrappedItem);
		}
		set
		{
			GadgetProperties.UnitProperty.Set(WrappedItem, value);
		}
	}

	public string Text
	{
		get
		{
			return GadgetProperties.TextProperty.Get(WrappedItem);
		}
		set
		{
			GadgetProperties.TextProperty.Set(WrappedItem, value);
		}
	}

	public ItemReference Source
	{
		get
		{
			return GadgetProperties.SourceProperty.Get(WrappedItem);
		}
		set
		{
			GadgetProperties.SourceProperty.Set(WrappedItem, value);
		}
	}

	public bool AutomatedSpaces
	{
		get
		{
			return GadgetProperties.AutomatedSpacesProperty.Get(WrappedItem);
		}
		set
		{
			GadgetProperties.AutomatedSpacesProperty.Set(WrappedItem, value);
		}
	}

	/// <summary>
	/// Selection, resizing, group selection and the View link are not supported by this view;
	/// reading or writing any of them throws NotSupportedException.
	/// </summary>
	public bool CanBeSelected
	{
		get
		{
			throw new NotSupportedException();
		}
		set
		{
			throw new NotSupportedException();
		}
	}

	/// <summary>
	/// Constant answers for selection: this view is never a selection source and redirects to no
	/// other gadget.
	/// </summary>
	public bool IsSelectionSource => false;

	public IGraphicGadgetView SelectRedirect => null;

	public bool CanBeResized
	{
		get
		{
			throw new NotSupportedException();
		}
		set
		{
			throw new NotSupportedException();
		}
	}

	public Guid ParentGroupId
	{
		get
		{
			return GadgetProperties.ParentGroupIdProperty.Get(WrappedItem);
		}
		set
		{
			GadgetProperties.ParentGroupIdProperty.Set(WrappedItem, value);
		}
	}

	public bool IsParentGroupSelected
	{
		get
		{
			throw new NotSupportedException();
		}
		set
		{
			throw new NotSupportedException();
		}
	}

	public bool HasError
	{
		get
		{
			return GadgetProperties.HasErrorProperty.Get(WrappedItem);
		}
		set
		{
			GadgetProperties.HasErrorProperty.Set(WrappedItem, value);
		}
	}

	public bool HasWarning
	{
		get
		{
			return GadgetProperties.HasWarningProperty.Get(WrappedItem);
		}
		set
		{
			GadgetProperties.HasWarningProperty.Set(WrappedItem, value);
		}
	}

	/// <summary>
	/// Always reports that it is not in preview; StartPreview and CommitPreview do nothing.
	/// </summary>
	public bool IsInPreview => false;

	public IHmiElementView View
	{
		get
		{
			throw new NotSupportedException();
		}
		set
		{
			throw new NotSupportedException();
		}
	}

	/// <summary>
	/// Plain stored value; nothing in this class reads it.
	/// </summary>
	public IParentInfo<object> ParentInfo { get; set; }

	/// <summary>
	/// Stores the gadget without checking it, so a null gadget is handed on to every
	/// GadgetProperties accessor.
	/// </summary>
	protected SchemaGadgetScadaView(GadgetBase gadget)
	{
		m_WrappedItem = gadget;
	}

	/// <summary>
	/// Copying and deleting are refused for every instance.
	/// </summary>
	public bool CanCopy()
	{
		return false;
	}

	public bool CanDelete()
	{
		return false;
	}

	/// <summary>
	/// Resolves the type of the variable a link points to and reduces it to its base type; an
	/// enumerated type is exported as Udint, and an unresolved link yields fallback. E.g. a link to
	/// an enum variable returns Udint, a broken link returns the fallback given.
	/// </summary>
	protected static Type GetVariableTypeOrDefault(HmiLinkBase link, Type fallback)
	{
		Type result = null;
		if (LinkHelpers.TryGetVariableType(link, out var type))
		{
			result = BackendHelpers.GetTypeBaseType(type);
		}
		if (result is EnumeratedType)
		{
			return ElementaryType.Udint;
		}
		return result ?? fallback;
	}

	public void CommitPreview()
	{
	}

	/// <summary>
	/// Panel sized to the gadget and stretched horizontally; its canvas position, gadget type id,
	/// name and tooltip travel as metadata entries rather than panel properties, so readers of the
	/// exported data must look them up by these keys.
	/// </summary>
	protected LayoutPanel CreateDefaultLayoutPanel()
	{
		LayoutPanel layoutPanel = new LayoutPanel();
		layoutPanel.Width = Width;
		layoutPanel.Height = Height;
		layoutPanel.HorizontalAlignment = HorizontalAlignment.Stretch.ToHmiData();
		((MetadataBase)layoutPanel).AddMetadata<int>("canvas.y", Top);
		((MetadataBase)layoutPanel).AddMetadata<int>("canvas.x", Left);
		((MetadataBase)layoutPanel).AddMetadata<string>("gadgetName", WrappedItem.TypeId);
		((MetadataBase)layoutPanel).AddMetadata<string>("name", Name);
		((MetadataBase)layoutPanel).AddMetadata<string>("tooltip", Tooltip);
		return layoutPanel;
	}

	/// <summary>
	/// Returns null when the resource cannot be found or is marked deleted, so callers must handle
	/// a missing image.
	/// </summary>
	protected static Image CreateImage(ItemReference source, int width, int height, GadgetImageStretch stretch, HorizontalAlignment imageHorizontalAlignment, VerticalAlignment imageVerticalAlignment, ImageRotation rotation, ImageMirror mirror)
	{
		HmiImageResource imageResource = HmiResourcesManager.Current.GetImageResource(source);
		if (imageResource == null || imageResource.IsDeleted)
		{
			return null;
		}
		Image image = new Image();
		image.Source = imageResource.Source;
		// Only the stretch mode maps to Fill; every other mode maps to None (the HMI data's two modes), and the
		// final width and height come from the resource size, rotation and stretch below.
		image.Stretch = (GadgetImageStretchHelpers.IsStretch(stretch) ? HmiData.Stretch.Fill : HmiData.Stretch.None);
		image.HorizontalAlignment = imageHorizontalAlignment.ToHmiData();
		image.VerticalAlignment = imageVerticalAlignment.ToHmiData();
		image.Rotation = (int)rotation;
		image.Mirror = mirror;
		// The helper returns the width and height as a two-element array, taking the stretch mode,
		// the target box, the resource and the rotation into account.
		int[] imageSize = GadgetImageStretchHelpers.CalculateSizeForStretch(stretch, width, height, imageResource, rotation);
		image.Width = imageSize[0];
		image.Height = imageSize[1];
		return image;
	}

	/// <summary>
	/// Builds a text element from explicit style values instead of the wrapped gadget, so a caller
	/// can pass any font and color.
	/// </summary>
	protected static TextBlock CreateTextBlock(FontFamily fontFamily, int fontSize, bool bold, bool italic, Color color, HorizontalAlignment horizontalAlignment, VerticalAlignment verticalAlignment)
	{
		TextBlock textBlock = new TextBlock();
		textBlock.FontSize = fontSize;
		// Uses the first family name the font lists; First throws InvalidOperationException if the
		// font lists none.
		textBlock.Font = fontFamily.FamilyNames.Values.First();
		textBlock.Bold = bold;
		textBlock.Italic = italic;
		// The brush's string form is the text color stored in the HMI data.
		textBlock.Color = new SolidColorBrush(color).ToString();
		textBlock.HorizontalAlignment = horizontalAlignment.ToHmiData();
		textBlock.VerticalAlignment = verticalAlignment.ToHmiData();
		return textBlock;
	}

	/// <summary>
	/// Produces either one rectangle or a border and background pair; both outputs start as null,
	/// and borderRectangle stays null when no separate border is drawn.
	/// </summary>
	protected static void CreateBackground(int width, int height, int contentWidth, int contentHeight, int cornerRadius, int borderThickness, Color backgroundColor, Color borderColor, out HmiData.Rectangle borderRectangle, out HmiData.Rectangle backgroundRectangle)
	{
		borderRectangle = null;
		backgroundRectangle = null;
		// When the border and background colors look alike, a single full-size rectangle is
		// enough, because a border in that color would not be seen.
		if (new SolidColorBrush(borderColor).LooksSame(new SolidColorBrush(backgroundColor)))
		{
			backgroundRectangle = new HmiData.Rectangle();
			backgroundRectangle.Fill = backgroundColor.ToString();
			backgroundRectangle.HorizontalAlignment = HmiData.HorizontalAlignment.Left;
			backgroundRectangle.VerticalAlignment = HmiData.VerticalAlignment.Top;
			backgroundRectangle.Width = width;
			backgroundRectangle.Height = height;
			backgroundRectangle.CornerRadius = cornerRadius;
		}
		else
		{
			// The border rectangle fills the whole gadget in the border color; the background
			// rectangle is placed over it at content size.
			borderRectangle = new HmiData.Rectangle();
			borderRectangle.Fill = borderColor.ToString();
			borderRectangle.Width = width;
			borderRectangle.Height = height;
			borderRectangle.CornerRadius = cornerRadius;
			backgroundRectangle = new HmiData.Rectangle();
			backgroundRectangle.Fill = backgroundColor.ToString();
			backgroundRectangle.HorizontalAlignment = HmiData.HorizontalAlignment.Left;
			backgroundRectangle.VerticalAlignment = HmiData.VerticalAlignment.Top;
			backgroundRectangle.Width = contentWidth;
			backgroundRectangle.Height = contentHeight;
			// The inner corner shrinks by the border thickness and is clamped at zero, e.g. radius
			// 10 with thickness 3 gives 7, and radius 4 with thickness 6 gives 0.
			backgroundRectangle.CornerRadius = Math.Max(cornerRadius - borderThickness, 0);
		}
	}

	/// <summary>
	/// Dispose and the export start and finish hooks are empty and virtual, so a subclass can
	/// override them.
	/// </summary>
	public virtual void Dispose()
	{
	}

	public virtual void ExportFinished()
	{
	}

	public virtual void ExportStarted()
	{
	}

	/// <summary>
	/// Deletion and preview notifications have no effect on this view.
	/// </summary>
	public void OnDeleted()
	{
	}

	public void StartPreview()
	{
	}
}
