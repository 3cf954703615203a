using System.ComponentModel.Composition;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.Core.Persistence.Xml;

namespace RALROVO.SharkPLC.IDE.Definitions
{
	/// <summary>
	/// Module that initializes RaspberryPi platform-related definitions.
	/// </summary>
	internal class Module : IModule
	{
		/// <summary>Called for each time when module loads.</summary>
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		public void Initialize()
		{
			// The serializer's abstract-object identification table is filled first, then this
			// module's definitions are composed into the global container.
			RalrovoXmlSerializer.PopulateAbstractObjectIdentificationTable();

			AttributedModelServices.ComposeParts(GlobalContext.Container, this);
		}
	}
}
