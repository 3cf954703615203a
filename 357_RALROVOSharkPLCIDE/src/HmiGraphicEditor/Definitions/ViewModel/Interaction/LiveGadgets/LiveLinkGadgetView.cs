/*
 * Builds the live preview of a link gadget. A layout panel holds a full-size border rectangle, a
 * centred background rectangle of content size, an image and a text block, in that order. The
 * panel is wrapped in an InteractionWrapper whose Click command runs an action chosen from the
 * definition's link action type. A page link selects the matching page in the enclosing graphic
 * editor, and a URL link starts a process for the URL.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.SharkPLC.IDE.Definitions.Commands;
using RALROVO.SharkPLC.IDE.Definitions.HmiGraphicEditor;
using RALROVO.SharkPLC.IDE.HmiGraphicEditor.Definitions.ViewModel.Interaction.Wrappers;
using RALROVO.SharkPLC.IDE.Views.HmiGraphicEditor;

namespace RALROVO.SharkPLC.IDE.HmiGraphicEditor.Definitions.ViewModel.Interaction.LiveGadgets
{
	public sealed class LiveLinkGadgetView : LiveGadgetBaseView
	{
		public LiveLinkGadgetView(GadgetBase definition, object parent = null)
			: base(definition, parent)
		{
			Text = GadgetProperties.TextProperty.Get(definition);
			var source = GadgetProperties.SourceProperty.Get(definition);
			ImageResource = HmiResourcesManager.Current.GetImageResource(source);

			InitializeView();
		}

		public string Text { get; }
		public HmiImageResource ImageResource { get; }

		protected override void InitializeView()
		{
			// layout panel
			var gadgetView = new LayoutPanelView(new HmiData.LayoutPanel())
			{
				Width = Width,
				Height = Height,
				HorizontalAlignment = HorizontalAlignment.Stretch,
				Top = Top,
				Left = Left,
				GadgetName = "button",
				MetadataTooltip = Tooltip,
			};

			// border
			var border = new RectangleView(new HmiData.Rectangle())
			{
				Fill = GetBrush(BorderColor),
				Width = Width,
				Height = Height,
				CornerRadius = CappedCornerRadius,
			};

			// background panel in top
			var backgroundRectangle = new RectangleView(new HmiData.Rectangle())
			{
				Fill = GetBrush(Background),
				HorizontalAlignment = HorizontalAlignment.Center,
				VerticalAlignment = VerticalAlignment.Center,
				Width = ContentWidth,
				Height = ContentHeight,
				CornerRadius = Math.Max(CappedCornerRadius - CappedBorderThickness, 0),
			};

			// image
			var image = new ImageView(new HmiData.Image())
			{
				ImageStretch = GadgetImageStretchHelpers.IsStretch(Stretch),
				HorizontalAlignment = ImageHorizontalAlignment,
				VerticalAlignment = ImageVerticalAlignment,
				ShowAlternateText = false,
				Source = ImageResource?.Source,
			};

			// Rotation is fixed at zero degrees here, unlike the image gadget, which takes
			// rotation from the definition.
			UpdateImageSize(image, ContentWidth, ContentHeight, ImageResource, Stretch, ImageRotation.Degrees0);

			// text
			var textBlock = new TextBlockView(new HmiData.TextBlock())
			{
				Width = ContentWidth,
				Height = ContentHeight,
				FontSize = FontSize,
				FontFamily = HmiGraphicTemplateManager.Current.GetFontFamily(FontFamily),
				FontWeight = BoldText ? FontWeights.Bold : FontWeights.Normal,
				FontStyle = ItalicText ? FontStyles.Italic : FontStyles.Normal,
				Color = GetBrush(Foreground),
				HorizontalAlignment = HorizontalAlignment,
				VerticalAlignment = VerticalAlignment,
				Text = Text,
			};

			// Children are added in drawing order. The centred background is smaller than the
			// border rectangle, so the border colour shows around it, and the image and text are
			// drawn on top.
			gadgetView.AddChildren(new IHmiElementView[] { border, backgroundRectangle, image, textBlock });

			// The can-execute predicate always returns true. The click action is created once, at
			// build time.
			View = new InteractionWrapper(gadgetView, new RoutedCommandModel<object>(HmiInteractionCommands.Click, CreateAction(Definition), _ => true));
		}

		/// <summary>
		/// Creates an action to execute on a click.
		/// </summary>
		/// <param name="definition">Button definition to create action from.</param>
		/// <returns>Action to execute on button click.</returns>
		private Action<object> CreateAction(GadgetBase definition)
		{
			// The action type, page id and URL are read when the view is built and captured by the
			// returned closures.
			var actionType = GadgetProperties.LinkActionTypeProperty.Get(definition);

			if (actionType == LinkActionType.Page)
			{
				var targetPageId = GadgetProperties.PageIdProperty.Get(definition);
				return _ =>
				{
					// Walks two levels up the parent chain. If that parent is not an
					// HmiGraphicTemplateEditorView, or no page has the target id, the click does
					// nothing.
					var parentGraphic = ParentInfo.Parent?.ParentInfo?.Parent as HmiGraphicTemplateEditorView;
					var page = parentGraphic?.Pages.FirstOrDefault(p => p.Id == targetPageId);
					if (page == null) return;

					// Clears every page's selection first, so after the click only the target page
					// is selected.
					foreach (var p in parentGraphic.Pages)
						p.IsSelected = false;

					page.IsSelected = true;
				};
			}

			if (actionType == LinkActionType.Url)
			{
				var url = GadgetProperties.UrlProperty.Get(definition);
				var info = new ProcessStartInfo(url);
				return _ =>
				{
					// Any exception from Process.Start is caught and discarded, so a failed launch
					// does not leave the click handler.
					try
					{
						Process.Start(info);
					}
					catch (Exception)
					{
					}
				};
			}

			// Action types other than Page and Url get no action, and null is passed to the
			// command.
			return null;
		}
	}
}
