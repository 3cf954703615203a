/*
 * An activable item exposing the VariableModel it is bound to.
 */
using RALROVO.ApplicationModel;

namespace RALROVO.SharkPLC.IDE.Definitions.CodeModel
{
	public interface IPriorityDebugItem : IActivable
	{
		VariableModel VariableModel { get; }
	}
}
