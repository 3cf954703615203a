/*
 * A SolutionDocumentContext that declares a public TransactionTreatment, which hides the base
 * member and forwards to it.
 */
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core.UndoRedo;

namespace RALROVO.SharkPLC.IDE.Views.VariableBrowser
{
    public class VariableTreeViewUndoContext : SolutionDocumentContext
    {
        public VariableTreeViewUndoContext()
            : base()
        {
        }

        public new void TransactionTreatment()
        {
            base.TransactionTreatment();
        }
    }
}
