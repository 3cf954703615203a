/*
 * Contract for select-variable dialog wrappers that expose an instance model and a type
 * definition.
 */
using RALROVO.SharkPLC.IDE.Definitions.HmiUserDatasetModel;
using RALROVO.SharkPLC.ImageParser.TypeModel;

namespace RALROVO.SharkPLC.IDE.Definitions.SelectVariableDialog.Wrappers
{
    public interface IDialogItemWrapperWithInstanceModel
    {
        InstanceModel Model { get; }
        ITypeDefinition Type { get; }
    }
}
