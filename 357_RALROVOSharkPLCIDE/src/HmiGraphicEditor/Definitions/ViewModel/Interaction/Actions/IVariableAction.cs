/*
 * A variable action with a CanExecute test and an Execute step.
 */
namespace RALROVO.SharkPLC.IDE.HmiGraphicEditor.Definitions.ViewModel.Interaction.Actions
{
    public interface IVariableAction
    {
        bool CanExecute();
        void Execute();
    }
}
