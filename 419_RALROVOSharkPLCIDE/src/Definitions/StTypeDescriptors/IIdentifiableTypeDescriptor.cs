/*
 * InheritedExport makes every implementer a MEF export; each one lists the ST type identifiers it
 * covers.
 */
using System.Collections.Generic;
using System.ComponentModel.Composition;
using RALROVO.SharkPLC.Compiler.Utilities;

namespace RALROVO.SharkPLC.IDE.Definitions.StTypeDescriptors
{
	[InheritedExport]
	public interface IIdentifiableTypeDescriptor
	{
		IEnumerable<IIdentifier> StTypeIdentifiers { get; }
	}
}
