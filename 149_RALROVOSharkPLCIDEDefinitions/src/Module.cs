/*
 * Initializing the module fills the XML serializer's abstract-object identification table.
 */
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.Core.Persistence.Xml;

namespace RALROVO.SharkPLC.IDE.Definitions
{
	class Module : IModule
	{
		public void Initialize()
		{
			RalrovoXmlSerializer.PopulateAbstractObjectIdentificationTable();
		}
	}
}
