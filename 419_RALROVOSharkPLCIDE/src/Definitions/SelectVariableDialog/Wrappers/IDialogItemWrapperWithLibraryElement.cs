/*
 * A dialog entry exposing a library element, a reference to it and its type; Type is the compiler
 * STLib type through the alias.
 */
using System;
using RALROVO.SharkPLC.Compiler.STLib;
using RALROVO.SharkPLC.IDE.Definitions.CodeModel;
using Type = RALROVO.SharkPLC.Compiler.STLib.Type;

namespace RALROVO.SharkPLC.IDE.Definitions.SelectVariableDialog.Wrappers
{
	public interface IDialogItemWrapperWithLibraryElement : IDialogItemWrapper
	{
		LibraryElement Element { get; }
		LibraryElementReference ElementReference { get; }
		Type Type { get; }
	}
}
