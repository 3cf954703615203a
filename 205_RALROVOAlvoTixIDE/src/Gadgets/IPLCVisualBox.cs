using System.Xml;

namespace RALROVO.AlvoTix.IDE.Gadgets
{
	/// <summary>
	/// Visual box of a gadget; it points back to its gadget to reach the IO port list.
	/// </summary>
	public interface IPLCVisualBox
	{
		//////////////////////////////////////////////////////////////////////
		// Parent Gadget needs to be accessible for getting the IO Ports list
		//////////////////////////////////////////////////////////////////////
		
		Gadget ParentGadget
		{
			get;
			set;
		}

		//////////////////////////////
		// Event (pseudo-delegate) handling
		//////////////////////////////

		void RegisterEvent(Gadget.EventDelegate p_function);

		//////////////////////////////
		// File system
		//////////////////////////////

		void SaveToXML(XmlTextWriter p_xml_writer);
	}
}
