/*
 * Builds the live preview of an image gadget. The constructor reads the definition's source
 * reference and resolves it to an image resource through the shared resources manager.
 * InitializeView then places one ImageView inside a layout panel that has the gadget's size,
 * position, name and tooltip. The image takes its stretch, alignment, rotation and mirror settings
 * from the definition.
 */
using RALROVO.SharkPLC.IDE.Definitions.HmiGraphicEditor;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using RALROVO.SharkPLC.IDE.Views.HmiGraphicEditor;

namespace RALROVO.SharkPLC.IDE.HmiGraphicEditor.Definitions.ViewModel.Interaction.LiveGadgets
{
	public sealed class LiveImageGadgetView : LiveGadgetBaseView
	{
		public LiveImageGadgetView(GadgetBase definition, object parent = null)
			: base(definition, parent)
		{
			var source = GadgetProperties.SourceProperty.Get(definition);
			ImageResource = HmiResourcesManager.Current.GetImageResource(source);

			// ImageResource must be assigned before this call, because InitializeView reads it.
			InitializeView();
		}

		public ItemReference Source
		{
			get { return GadgetProperties.SourceProperty.Get(Definition); }
		}

		public ImageRotation Rotation
		{
			get { return GadgetProperties.SourceRotationProperty.Get(Definition); }
		}

		public HmiData.ImageMirror Mirror
		{
			get { return GadgetProperties.SourceMirrorProperty.Get(Definition); }
		}

		public HmiImageResource ImageResource { get; }

		protected override void InitializeView()
		{
			// layout panel
			var panelView = new LayoutPanelView
			{
				Width = Width,
				Height = Height,
				Top = Top,
				Left = Left,
				MetadataName = Name,
				MetadataTooltip = Tooltip,
			};

			var image = new ImageView(new HmiData.Image())
			{
				ImageStretch = GadgetImageStretchHelpers.IsStretch(Stretch),
				HorizontalAlignment = ImageHorizontalAlignment,
				VerticalAlignment = ImageVerticalAlignment,
				Rotation = (int)Rotation,
				Mirror = Mirror,
				ShowAlternateText = false,
				Source = ImageResource?.Source,
			};

			// Sizes the image inside the content area from the resource, stretch mode and
			// rotation. The resource is null when the source did not resolve, and it is passed on
			// that way.
			UpdateImageSize(image, ContentWidth, ContentHeight, ImageResource, Stretch, Rotation);

			panelView.AddChild(image);

			View = panelView;
		}
	}
}
