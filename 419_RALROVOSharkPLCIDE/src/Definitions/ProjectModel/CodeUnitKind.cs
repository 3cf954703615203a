/*
 * Kind of code a unit holds; Mixed is the zero default.
 */
namespace RALROVO.SharkPLC.IDE.Definitions.ProjectModel
{
	public enum CodeUnitKind
	{
		Mixed = 0,
		Program = 1, 
		Function = 2,
		FunctionBlock = 3
	}
}
