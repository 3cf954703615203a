/*
 * Module entry point whose initialization fills the XML serializer's table for identifying
 * abstract objects.
 */
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure;

namespace RALROVO.SharkPLC.IDE.Definitions
{
	internal class Module : IModule
	{
	    public void Initialize()
	    {
	        Core.Persistence.Xml.RalrovoXmlSerializer.PopulateAbstractObjectIdentificationTable();
	    }
	}
}
