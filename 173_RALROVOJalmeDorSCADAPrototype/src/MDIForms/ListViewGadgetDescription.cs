/*
 * A list view row that carries a gadget description; its text and image index come from that
 * description.
 */
using System.Windows.Forms;
using RALROVO.JalmeDor.SCADA.Application.Shared.Gadgets;


namespace RALROVO.JalmeDor.SCADA.Prototype.MDIForms
{
	public class ListViewGadgetDescription : ListViewItem
	{
		private GadgetDescription m_gadgetDescription;
		public GadgetDescription GadgetDescription
		{
			get
			{
				return m_gadgetDescription;
			}
			set
			{
				m_gadgetDescription = value;
			}
		}
		public ListViewGadgetDescription(GadgetDescription gadgetDescription)
			: base(gadgetDescription.ToString(), gadgetDescription.ImageIndex)
		{
			this.m_gadgetDescription = gadgetDescription;
		}
		/// <summary>
		/// Delegates to the description, so the text reflects the description even after the setter
		/// replaces it.
		/// </summary>
		public override string ToString()
		{
			return this.m_gadgetDescription.ToString();
		}
	}
}
