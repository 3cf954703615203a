/*
 * Renders a switch button gadget in the HMI editor by previewing one of its button state mappings.
 * The ButtonType, IconId, ImageSourceReference and Text overrides all read the cached preview
 * state. UpdateGadget refreshes that state before running the base update, so the base update sees
 * the current mapping.
 */
namespace RALROVO.SharkPLC.IDE.Definitions.HmiGraphicEditor.MK
{
    using RALROVO.SharkPLC.IDE.HmiEditor.MK.Definitions.IconManager;
	using RALROVO.SharkPLC.IDE.Definitions.LibraryModel;
	using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
	using System.Linq;
	using System.Windows.Media;

	public class SwitchButtonGadgetView : ButtonGadgetBaseView
	{
		#region Fields

		/// <summary>
		/// The mapping shown in the editor. It is null when the wrapped item has no mappings, and
		/// then the properties fall back to Icon, icon id 0, and a null image and text.
		/// </summary>
		private ButtonStateMapping m_PreviewState;

		#endregion Fields

		#region Properties

		public override ButtonType ButtonType
		{
			get { return m_PreviewState?.ButtonType ?? ButtonType.Icon; }
		}

		public override uint IconId
		{
			get { return m_PreviewState?.IconId ?? default; }
		}

		public override ItemReference ImageSourceReference
		{
			get { return m_PreviewState?.ImageSource; }
		}

		public override string Text
		{
			get { return m_PreviewState?.Text; }
		}

		#endregion Properties

		#region Constructors

		public SwitchButtonGadgetView(object parent)
			: this(new GadgetBase("ew_SwitchButton"),
				   parent)
		{
		}

		public SwitchButtonGadgetView(GadgetBase gadgetBase,
									  object parent)
			: base(gadgetBase,
				   parent)
		{
		}

		#endregion Constructors

		#region Methods

		protected override void OnWrappedItemPropertyChanged(string propertyName)
		{
			base.OnWrappedItemPropertyChanged(propertyName);

			if (View == null)
			{
				return;
			}

			// Only a change to the state mappings forces a full refresh. Other property names are
			// left to the base handler.
			if (propertyName.Equals(EwMkGadgetProperties.ButtonStateMappingsProperty.Name))
			{
				UpdateGadget();
			}
		}

		private void UpdatePreviewState()
		{
			var buttonStateMappings = EwMkGadgetProperties.ButtonStateMappingsProperty.Get(WrappedItem);
			// The first mapping flagged as default wins, and with none flagged the first mapping
			// is used. For example, [A, B(default)] gives B and [A, B] gives A.
			m_PreviewState = buttonStateMappings?.Where(m => m.IsDefaultState)
												 .FirstOrDefault() ?? buttonStateMappings?.FirstOrDefault();
		}

		protected override void UpdateGadget()
		{
			UpdatePreviewState();
			base.UpdateGadget();
		}

		protected override void UpdateGadget_Text()
		{
			m_Part_TextBlock.Text = Text;
		}

		protected override void UpdateGadget_Icon()
		{
			var ii = IconManager.Current.GetIconInfo(IconId);
			m_Part_Image.SetImageSource(ii?.Image);
			// An unknown icon id clears the image but leaves its previous size in place.
			if (ii != null)
			{
				// The pixel size is grid cells times the grid size, so 3 cells at grid size 8 give
				// 24.
				int width = ii.GridWidth * WrappedItem.GetGridSize();
				int height = ii.GridHeight * WrappedItem.GetGridSize();
				SetSize_Part_Image(width, height);
			}
		}

		#endregion Methods
	}
}
