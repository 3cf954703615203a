/*
 * Builds a live HMI gadget that draws a bordered button with text and, when clicked, toggles a
 * popup showing the first editor page of a linked graphic template. The constructor reads the
 * definition's properties, resolves the source page and the predecessor links, builds the button
 * view, and then works out where the popup fits on the page. A click flips m_IsShowing and sends a
 * PopupRequest, carrying the precomputed position, through the page view. CreatePopupView builds
 * the popup content once and caches it, wrapping each source gadget in a LiveMirroredGadget tied
 * to this instance. Dispose releases those children.
 */
using HorizontalAlignment = System.Windows.HorizontalAlignment;
using VerticalAlignment = System.Windows.VerticalAlignment;
using System;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using RALROVO.Core.Extensions;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.SharkPLC.IDE.Definitions;
using RALROVO.SharkPLC.IDE.Definitions.Commands;
using RALROVO.SharkPLC.IDE.Definitions.HmiGraphicEditor;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using RALROVO.SharkPLC.IDE.HmiData;
using RALROVO.SharkPLC.IDE.HmiGraphicEditor.Definitions.ViewModel.Interaction.Popups;
using RALROVO.SharkPLC.IDE.HmiGraphicEditor.Definitions.ViewModel.Interaction.Wrappers;
using RALROVO.SharkPLC.IDE.Views.HmiGraphicEditor;
using RALROVO.SharkPLC.IDE.HmiGraphicEditor.Definitions.ViewModel.Interaction.Elements;
using RALROVO.SharkPLC.IDE.Definitions.Hmi.Base;

using GadgetBase = RALROVO.SharkPLC.IDE.Definitions.HmiGraphicEditor.GadgetBase;


namespace RALROVO.SharkPLC.IDE.HmiGraphicEditor.Definitions.ViewModel.Interaction.LiveGadgets
{
	public sealed class LivePopupGadgetView : LiveGadgetBaseView, IPopupProvider
	{
		/// <summary>
		/// Fixed at construction and returned by CreateMirroringHash. When the definition is itself
		/// a LiveMirroredGadget, the hash XORs the source gadget's hash with its provider's
		/// mirroring hash, so the value folds in the provider it was mirrored through. Otherwise it
		/// is the definition's own hash.
		/// </summary>
		private readonly int m_MirroringHash;
		private readonly IHmiGadgetViewFactory<ILiveGadgetView> m_Factory;

		/// <summary>
		/// The visibility this gadget last requested. Each click toggles it, and nothing else in
		/// this class resets it.
		/// </summary>
		private bool m_IsShowing;
		/// <summary>
		/// Cache for CreatePopupView. Once it is set, later calls return the same view without
		/// rebuilding the children.
		/// </summary>
		private IHmiElementView m_PopupView;

		public LivePopupGadgetView(GadgetBase definition, IHmiPageView parent, IHmiGadgetViewFactory<ILiveGadgetView> factory)
			: base(definition, parent)
		{
			m_Factory = factory;
			m_MirroringHash = definition is LiveMirroredGadget mirrored
				? mirrored.SourceGadget.GetHashCode() ^ mirrored.MirrorProvider.CreateMirroringHash()
				: definition.GetHashCode();

			// These values are read before InitializeView, which copies Text into the text block.
			Text = GadgetProperties.TextProperty.Get(Definition);
			Variable = GadgetProperties.VariableProperty.Get(Definition);
			TemplateLink = GadgetProperties.TemplateProperty.Get(Definition);
			PopupWidth = GadgetProperties.PopupWidthProperty.Get(Definition);
			PopupHeight = GadgetProperties.PopupHeightProperty.Get(Definition);
			// Must be resolved before InitializePopupDimensions, which divides by SourcePage.Width
			// and Height; a null page (unresolved template) leaves the scale unset.
			SourcePage = ResolvePageOrNull();
			MirrorPredecessor = PopupService.FindMirrorPredecessor(Definition);
			PopupPredecessor = PopupService.FindPopupPredecessor(Definition);
			MirrorRoot = PopupService.FindMirrorRoot(Definition);
			// InitializeView must run after Text is assigned. InitializePopupDimensions must run
			// after SourcePage is assigned, because it reads the page size.
			InitializeView();
			InitializePopupDimensions();

		}

		#region Public Interface

		/// <summary>
		/// PopupWidth and PopupHeight are the desired sizes from the definition. PopupX and PopupY
		/// are the computed position on the page.
		/// </summary>
		public int PopupWidth { get; }
		public int PopupHeight { get; }
		public int PopupX { get; private set; }
		public int PopupY { get; private set; }

		private int m_VisibleWidth;
		/// <summary>
		/// The part of the desired popup size that fits on the page, as clipped by
		/// CalculateContentArea. It can be smaller than PopupWidth. The outer popup panel uses it,
		/// while the background and the child canvas keep the full popup size.
		/// </summary>
		public int VisibleWidth
		{
			get { return m_VisibleWidth; }
			set { ChangeProperty(ref m_VisibleWidth, value); }
		}

		private int m_VisibleHeight;
		public int VisibleHeight
		{
			get { return m_VisibleHeight; }
			set { ChangeProperty(ref m_VisibleHeight, value); }
		}

		#endregion // Public Interface

		public string Text { get; }
		public HmiLinkBase Variable { get; }
		private GraphicTemplateLink TemplateLink { get; }
		private GraphicEditorPage SourcePage { get; }
		/// <summary>
		/// Null until CreatePopupView first runs, and null again after Dispose.
		/// </summary>
		private ILiveGadgetView[] Children { get; set; }

		public IPopupProvider PopupPredecessor { get; }
		public ILiveMirrorProvider MirrorPredecessor { get; }

		public GadgetBase MirrorRoot { get; }

		private double m_ScaleX;
		/// <summary>
		/// The ratio of the popup size to the source page size. It stays 0 when no source page was
		/// resolved.
		/// </summary>
		public double ScaleX
		{
			get { return m_ScaleX; }
			set { ChangeProperty(ref m_ScaleX, value); }
		}

		private double m_ScaleY;
		public double ScaleY
		{
			get { return m_ScaleY; }
			set { ChangeProperty(ref m_ScaleY, value); }
		}

		

		/// <summary>
		/// The distance from the gadget's absolute position to the popup's top-left corner. It is
		/// negative on an axis where the popup opens before the gadget.
		/// </summary>
		public int ChildrenOffsetX { get; protected set; }
		public int ChildrenOffsetY { get; protected set; }

		public int CreateMirroringHash()
		{
			return m_MirroringHash;
		}

		/// <summary>
		/// Disposes only the children that implement IDisposable, then clears the array. A second
		/// call does nothing, because Children is already null.
		/// </summary>
		public void Dispose()
		{
			if (Children != null)
			{
				foreach (var disposable in Children.OfType<IDisposable>())
				{
					disposable.Dispose();
				}

				Children = null;
			}
		}

		/// <summary>
		/// Layers a full-size border rectangle under a centered background of content size, so the
		/// border thickness shows as the margin between them. The inner corner radius is the outer
		/// radius minus the border thickness, clamped at 0; for example, radius 4 with border 6
		/// gives 0.
		/// </summary>
		protected override void InitializeView()
		{
			var rootView = new LayoutPanelView(new LayoutPanel())
			{
				Width = Width,
				Height = Height,
				HorizontalAlignment = HorizontalAlignment.Stretch,
				Top = Top,
				Left = Left,
				GadgetName = "popup",
				MetadataTooltip = Tooltip,
			};

			var borderRectangleView = new RectangleView(new Rectangle())
			{
				Fill = BorderColor.GetBrush(),
				Width = Width,
				Height = Height,
				CornerRadius = CappedCornerRadius,
			};

			var backgroundRectangleView = new RectangleView(new Rectangle())
			{
				Fill = Background.GetBrush(),
				HorizontalAlignment = HorizontalAlignment.Center,
				VerticalAlignment = VerticalAlignment.Center,
				Width = ContentWidth,
				Height = ContentHeight,
				CornerRadius = Math.Max(CappedCornerRadius - CappedBorderThickness, 0),
			};

			rootView.AddChildren(borderRectangleView, backgroundRectangleView);

			var textView = new TextBlockView(new TextBlock())
			{
				FontSize = FontSize,
				FontFamily = HmiGraphicTemplateManager.Current.GetFontFamily(FontFamily),
				FontWeight = BoldText ? FontWeights.Bold : FontWeights.Normal,
				FontStyle = ItalicText ? FontStyles.Italic : FontStyles.Normal,
				Color = Foreground.GetBrush(),
				HorizontalAlignment = HorizontalAlignment,
				VerticalAlignment = VerticalAlignment,
				Text = Text,
			};
			rootView.AddChild(textView);

			// The click command can always execute.
			View = new InteractionWrapper(rootView, new RoutedCommandModel<object>(
				HmiInteractionCommands.Click,
				_ =>
				{
					// The flag is toggled before the request is built, so the request carries the
					// new state: the first click asks to show the popup, the second asks to hide
					// it.
					m_IsShowing = !m_IsShowing;
					// PopupX and PopupY were fixed in the constructor, so every request uses the
					// same position.
					var request = new PopupRequest(this, PopupPredecessor, PopupX, PopupY, m_IsShowing);
					PageView.Invoke(HmiInteractionCommands.PopupRequest, request);
				},
				_ => true));
		}

		/// <summary>
		/// The panel is placed at the popup position with the visible size. It receives an optional
		/// background fill, an optional centered background image, and then a canvas of mirrored
		/// children at the full popup size.
		/// </summary>
		public IHmiElementView CreatePopupView()
		{
			if (m_PopupView != null)
			{
				return m_PopupView;
			}

			var popupView = new LayoutPanelView(new LayoutPanel())
			{
				Left = PopupX,
				Top = PopupY,
				Width = VisibleWidth,
				Height = VisibleHeight,
			};

			// As in the image lookup below, a null SourcePage (unresolved template) gives no
			// background.
			var backgroundBrush = SourcePage == null ? null : GraphicEditorPageProperties.BackgroundProperty.Get(SourcePage).GetBrush();
			
				// The fill rectangle is added only when the page background brush is visible.
				if (backgroundBrush.IsVisible())
				{
					var backgroundView = new RectangleView(new Rectangle())
					{
						Width = PopupWidth,
						Height = PopupHeight,
						Fill = backgroundBrush
					};

					popupView.AddChild(backgroundView);
				}

				var backgroundImageSource = SourcePage?.Get(GraphicEditorPageProperties.BackgroundImageSourceProperty);
				if (backgroundImageSource != null)
				{
					// If the image resource lookup returns null, no image view is added.
					var backgroundImageResource = HmiResourcesManager.Current.GetImageResource(backgroundImageSource);
					if (backgroundImageResource != null)
					{
						var imageStretch = SourcePage.Get(GraphicEditorPageProperties.BackgroundImageStretchProperty);

						var backgroundImageView = new ImageView(new Image())
						{
							HorizontalAlignment = HorizontalAlignment.Center,
							VerticalAlignment = VerticalAlignment.Center,
							ImageStretch = imageStretch.IsStretch(),
							ShowAlternateText = false,
							Source = backgroundImageResource.Source
						};

						// Sized against the popup size.
						UpdateImageSize(backgroundImageView, PopupWidth, PopupHeight, backgroundImageResource, imageStretch, ImageRotation.Degrees0);

						popupView.AddChild(backgroundImageView);
					}
				}

				// The children are created here rather than in the constructor, so mirrored
				// gadgets exist only after the popup is first built.
				Children = InitializeChildren();

				var popupCanvas = new LiveTemplateCanvasView(Children)
				{
					Width = PopupWidth,
					Height = PopupHeight,
				};

				popupView.AddChild(popupCanvas);

				m_PopupView = popupView;
			

			return m_PopupView;
		}

		[SuppressMessage("ReSharper", "UseNegatedPatternInIsExpression")]
		[SuppressMessage("ReSharper", "ConvertIfDoToWhile")]
		GraphicEditorPage ResolvePageOrNull()
		{
			var reference = TemplateLink?.TemplateReference;
			// Returns a page only when the link has a reference, the reference is resolved, and
			// its document is an HmiGraphicTemplate. The first GraphicEditorPage among that
			// template's editor pages is used.
			if (reference != null && reference.IsResolved && reference.Element.GetDocument() is HmiGraphicTemplate template)
			{
				return template.EditorPages.OfType<GraphicEditorPage>().FirstOrDefault();
			}

			return null;
		}

		private ILiveGadgetView[] InitializeChildren()
		{
			// Having no page or no gadget list gives an empty array, so Children is never null
			// after CreatePopupView.
			var children = SourcePage?.Gadgets?.Select(definition => CreateMirroredInstance(definition))?.ToArray();
			return children ?? Array.Empty<ILiveGadgetView>();
		}

		private ILiveGadgetView CreateMirroredInstance(GadgetBase def)
		{
			// Passing this links each mirrored gadget back to this popup; its mirroring hash is
			// what folds into a child's m_MirroringHash.
			var mirrored = new LiveMirroredGadget(def, this);

			return m_Factory.CreateGadgetView(mirrored, PageView);
		}

		private void InitializePopupDimensions()
		{
			var rect = CalculateContentArea(PopupWidth, PopupHeight, PageView);

			if (SourcePage != null)
			{
				// For example, a PopupWidth of 200 on a source page 400 wide gives a ScaleX of
				// 0.5.
				ScaleX = (double)PopupWidth / SourcePage.Width;
				ScaleY = (double)PopupHeight / SourcePage.Height;
			}
			ChildrenOffsetX = rect.Left - GetAbsoluteLeft(Definition);
			ChildrenOffsetY = rect.Top - GetAbsoluteTop(Definition);

			VisibleWidth = rect.Width;
			VisibleHeight = rect.Height;

			PopupX = rect.Left;
			PopupY = rect.Top;
		}

		/// <summary>
		/// Picks, for each axis separately, the side of the gadget's content box with more room on
		/// the page. For example, on an 800x600 page with content at left 100 and top 500, sized
		/// 80x40: the bottom margin is 60 and the top margin is 500, so a 300-high popup goes above
		/// at Top 200. The right margin is 620 and the left margin is 100, so a 200-wide popup
		/// starts at Left 100 with Width 200.
		/// </summary>
		private (int Left, int Top, int Width, int Height) CalculateContentArea(int desiredWidth, int desiredHeight, IHmiPageView page)
		{
			var area = default((int Left, int Top, int Width, int Height));
			var content = default((int Top, int Left, int Bottom, int Right));
			content.Top = GetAbsoluteTop(Definition) + CappedBorderThickness;
			content.Left = GetAbsoluteLeft(Definition) + CappedBorderThickness;
			content.Bottom = content.Top + ContentHeight;
			content.Right = content.Left + ContentWidth;

			var margins = (
				Left: content.Left,
				Top: content.Top,
				Right: page.Width - content.Right,
				Bottom: page.Height - content.Bottom);

			if (margins.Top > margins.Bottom)
			{
				// Above: the popup's bottom edge meets the content top, and Top is clamped at 0,
				// which shrinks the height. For example, content top 100 with a desired height of
				// 300 gives Top 0 and Height 100.
				area.Top = Math.Max(0, content.Top - desiredHeight);
				area.Height = content.Top - area.Top;
			}
			else
			{
				// Below: the popup starts at the content bottom, and its height is capped by the
				// room left down to the page edge.
				area.Top = content.Bottom;
				area.Height = Math.Min(desiredHeight, margins.Bottom);
			}

			if (margins.Left > margins.Right)
			{
				// Left: the popup's right edge aligns with the content's right edge and extends
				// leftward, clamped at 0.
				area.Left = Math.Max(0, content.Right - desiredWidth);
				area.Width = content.Right - area.Left;
			}
			else
			{
				// Right: the popup's left edge aligns with the content's left edge, and its width
				// is capped by the right margin.
				area.Left = content.Left;
				area.Width = Math.Min(desiredWidth, margins.Right);
			}

			return area;
		}
	}
}
