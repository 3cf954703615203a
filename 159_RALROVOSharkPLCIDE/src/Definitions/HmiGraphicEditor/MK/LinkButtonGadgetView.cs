/*
 * Editor view for the ew_LinkButton gadget. All building and property handling come from
 * ButtonGadgetBaseView; this class only supplies the type id.
 */
using RALROVO.Core.Extensions;
using RALROVO.SharkPLC.IDE.Definitions;
using RALROVO.SharkPLC.IDE.Hmi.Base;
using System.Windows;
using System.Windows.Controls;
using RALROVO.SharkPLC.IDE.ValueEditors.Base;
using System.Windows.Markup;


namespace RALROVO.SharkPLC.IDE.Definitions.HmiGraphicEditor.MK
{
    public class LinkButtonGadgetView : ButtonGadgetBaseView
	{
		#region Constructors and Initialization

		/// <summary>
		/// Creates a new GadgetBase with type id ew_LinkButton and passes it to the other
		/// constructor.
		/// </summary>
		public LinkButtonGadgetView(object parent)
		: this(new GadgetBase("ew_LinkButton"), parent)
		{
        }

		public LinkButtonGadgetView(GadgetBase gadgetBase, object parent)
		: base(gadgetBase, parent)
		{
		}

		#endregion
	}
}
