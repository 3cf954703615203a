/*
 * Document context adding TransactionTreatment for undo transaction handling.
 */
namespace RALROVO.ApplicationModel
{
    public interface IUndoTransactionDocumentContext : IDocumentContext
    {
        void TransactionTreatment();
    }
}
