/*
 * A dialog entry backed by a solution Item, exposing both the item and an ItemReference to it.
 */
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;

namespace RALROVO.SharkPLC.IDE.Definitions.SelectVariableDialog.Wrappers
{
	public interface IDialogItemWrapperWithItem : IDialogItemWrapper
	{
		Item Item { get; }
		ItemReference ItemReference { get; }
	}
}
