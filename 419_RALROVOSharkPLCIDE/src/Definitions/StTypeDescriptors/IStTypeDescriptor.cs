/*
 * InheritedExport exports every implementer to MEF; Match tells whether a descriptor handles a
 * given ST type.
 */
using System;
using System.ComponentModel.Composition;
using RALROVO.SharkPLC.Compiler.STLib;
using Type = RALROVO.SharkPLC.Compiler.STLib.Type;

namespace RALROVO.SharkPLC.IDE.Definitions.StTypeDescriptors
{
	[InheritedExport]
	public interface IStTypeDescriptor
	{
		bool Match(Type type);
	}
}
