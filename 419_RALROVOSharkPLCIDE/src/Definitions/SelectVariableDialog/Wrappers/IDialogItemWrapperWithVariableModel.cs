/*
 * A dialog entry exposing a VariableModel, a reference to it and its type; Type is the compiler
 * STLib type through the alias.
 */
using System;
using RALROVO.SharkPLC.Compiler.STLib;
using RALROVO.SharkPLC.IDE.Definitions.CodeModel;
using Type = RALROVO.SharkPLC.Compiler.STLib.Type;

namespace RALROVO.SharkPLC.IDE.Definitions.SelectVariableDialog.Wrappers
{
	public interface IDialogItemWrapperWithVariableModel : IDialogItemWrapper
	{
		VariableModel Model { get; }
		VariableModelReference ModelReference { get; }
		Type Type { get; }
	}
}
