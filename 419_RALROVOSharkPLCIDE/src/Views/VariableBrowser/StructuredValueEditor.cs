/*
 * Shows a single root variable as a one-item variable tree and keeps the runtime value info it was
 * opened for in RootValueModel.
 */
using RALROVO.SharkPLC.IDE.Definitions.CodeModel;

namespace RALROVO.SharkPLC.IDE.Views.VariableBrowser
{
    public class StructuredValueEditor : VariableTreeView
    {
        public VariableRuntimeInfo RootValueModel { get; private set; }

        public StructuredValueEditor(VariableRuntimeInfo rootValueModel, VariableModel rootVariableModel) :
            base(new VariableModel[] { rootVariableModel })
        {
            RootValueModel = rootValueModel;
        }
    }
}
