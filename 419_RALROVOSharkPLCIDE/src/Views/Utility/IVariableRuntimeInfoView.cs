/*
 * Lets a view receive runtime value changes for a variable, given its controller, its variable
 * model and its value node.
 */
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.SharkPLC.IDE.Definitions.CodeModel;
using RALROVO.SharkPLC.IDE.Definitions.CodeModel.Service;

namespace RALROVO.SharkPLC.IDE.Views.Utility
{
    public interface IVariableRuntimeInfoView
    {
        void OnVariableValueNodeChanged(Item controller, VariableModel variableModel, VariableValueNode node);
    }
}
