/*
 * Registers this assembly as an application module whose start-up work is filling the XML
 * serializer's abstract object identification table when the host calls Initialize.
 */
using System.Runtime.CompilerServices;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core.Persistence.Xml;
using RALROVO.SharkPLC.IDE.Definitions.CodeModel;
using RALROVO.SharkPLC.IDE.Definitions.ProjectModel;

namespace RALROVO.SharkPLC.IDE.Definitions
{
	class Module : IModule
	{
		[MethodImpl(MethodImplOptions.NoInlining)]
		public void Initialize()
		{
			RalrovoXmlSerializer.PopulateAbstractObjectIdentificationTable();
		}
	}
}
