using System.ComponentModel.Composition;
using System.Runtime.CompilerServices;

using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.Core.Persistence.Xml;

namespace RALROVO.SharkPLC.IDE.Definitions
{
	/// <summary>
	/// Plugin entry point. Initialize puts this plugin's exported parts into the shared
	/// GlobalContext container.
	/// </summary>
	class Module : IModule
	{
		[MethodImpl(MethodImplOptions.NoInlining)]
		public void Initialize()
		{
			// Runs before ComposeParts, so the identification table is already filled when parts
			// are composed.
			RalrovoXmlSerializer.PopulateAbstractObjectIdentificationTable();

			// All plugin classes that are required for DI must be registered
			// here. It is not sufficient for a static field to be marked with
			// the Export attribute: the static field's initializer is not
			// executed at all if nothing references the defining class'
			// members. This means no part of the plugin can be discovered by
			// MEF. This is why the parts need to be explicitly "touched" via
			// ComposeParts().
			AttributedModelServices.ComposeParts(GlobalContext.Container, this);
		}
	}
}
