/*
 * Holds one entry of the gadget library: a name, a description, an image index and the gadget
 * instance passed in as its factory. Name, description and image index stay editable afterwards,
 * but the factory gadget is fixed once the object is built.
 */
namespace RALROVO.JalmeDor.SCADA.Application.Shared.Gadgets
{
	/// <summary>
	/// class desribing gadget's library vizualization
	/// </summary>
	public class GadgetDescription
	{
		string m_name;

		string m_description;

		GadgetBase m_factory_gadget;

		int m_imageIndex;

		public string Name
		{
			get 
			{
				return m_name; 
			}
			set 
			{
				m_name = value;
			}
		}

		public int ImageIndex
		{
			get
			{
				return m_imageIndex;
			}
			set
			{
				m_imageIndex = value;
			}
		}

		public string Description
		{
			get 
			{
				return m_description;
			}
			set 
			{
				m_description = value;
			}
		}

		/// <summary>
		/// There is no setter, so the factory gadget can only be supplied through the constructor.
		/// </summary>
		public GadgetBase FactoryGadget
		{
			get
			{
				return m_factory_gadget;
			}
		}

		public GadgetDescription(string name, string description, GadgetBase factory_gadget, int imageIndex)
		{
			m_name = name;
			m_description = description;
			m_factory_gadget = factory_gadget;
			m_imageIndex = imageIndex;
		}

		/// <summary>
		/// Controls that list these objects through ToString show the Name, or an empty entry when
		/// Name is null.
		/// </summary>
		public override string ToString()
		{
			return this.Name;
		}

	}
}
