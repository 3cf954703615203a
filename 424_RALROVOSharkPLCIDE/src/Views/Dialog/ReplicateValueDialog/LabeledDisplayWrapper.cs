/*
 * Supplies the read-only starting-element row of a section's editor list, labeled with a fixed
 * resource string.
 */
namespace RALROVO.SharkPLC.IDE.Views.Dialog.ReplicateValueDialog
{
	using System;

	using RALROVO.ApplicationModel;
	using RALROVO.SharkPLC.IDE.Definitions.ModelAddressView;
	using RALROVO.SharkPLC.IDE.Definitions.ModelAddressView.DataModel;
	using RALROVO.SharkPLC.IDE.Views;

	internal sealed class LabeledDisplayWrapper
		: ILabeledEditor, IViewModel
	{
		// Constructors -------------------------------------------------------
		public LabeledDisplayWrapper()
		{ }
		// Properties ---------------------------------------------------------
		public Int32 StartingElement { get; set; } = (Int32)default;
		// ILabeledEditor members ---------------------------------------------
		public String Label => RALROVO.SharkPLC.IDE.Definitions.Hw.Base.Resources.Strings.StartingElement;
		/// <summary>
		/// Returning itself makes this object both the row and the view model it displays, so
		/// StartingElement is shown directly.
		/// </summary>
		public IViewModel Editor => this;
	}
}
