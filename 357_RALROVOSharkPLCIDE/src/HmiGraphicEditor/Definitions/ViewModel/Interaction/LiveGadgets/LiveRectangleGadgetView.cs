/*
 * Builds a live rectangle gadget as a single RectangleView. It takes the definition's position,
 * size, background fill, capped corner radius, name and tooltip. The view is built once in the
 * constructor and has no bindings or click handling.
 */
using System.Diagnostics.CodeAnalysis;
using RALROVO.SharkPLC.IDE.Definitions.Commands;
using RALROVO.SharkPLC.IDE.Definitions.HmiGraphicEditor;
using RALROVO.SharkPLC.IDE.HmiData;
using RALROVO.SharkPLC.IDE.Views.HmiGraphicEditor;
using RALROVO.Core.Extensions;
using RALROVO.Core.Utility;
using GadgetBase = RALROVO.SharkPLC.IDE.Definitions.HmiGraphicEditor.GadgetBase;

namespace RALROVO.SharkPLC.IDE.HmiGraphicEditor.Definitions.ViewModel.Interaction.LiveGadgets
{
	public sealed class LiveRectangleGadgetView : LiveGadgetBaseView
	{
		public LiveRectangleGadgetView(GadgetBase definition, object parent = null)
			: base(definition, parent)
		{
			InitializeView();
		}

		#region Protected\private Overrides

		[SuppressMessage("ReSharper", "DoNotCallOverridableMethodsInConstructor")]
		protected override void InitializeView()
		{
			// The position and size come from the base class properties, which are read from the
			// definition.
			var view = new RectangleView(new Rectangle())
			{
				Top = Top,
				Left = Left,
				Width = Width,
				Height = Height,
				Fill = Background.GetBrush(),
				CornerRadius = CappedCornerRadius,
				MetadataName = Name,
				MetadataTooltip = Tooltip,
				GadgetName = "rectangle",
			};

			View = view;
		}

		#endregion // Protected\private Overrides
	}
}
