/*
 * Condition node whose terms are its successors in the node graph; AddTerm and RemoveTerm only
 * forward to the base successor methods.
 */
using RALROVO.Core.Persistence.Serialization;
using RALROVO.DataModel;
using RALROVO.DataModel.UndoRedo;




namespace RALROVO.AlarmServer.Messaging.DataModel 
{
  [Undoable]
  [SerializationGuid("9E235E2C-EC43-4311-A760-3CDF6746EBF7")]
  public class AndConditionModel : ConditionModel
  {
    #region Public methods

    public void AddTerm(ConditionModel model)
    {
      AddSuccessor(model);
    }


    public void RemoveTerm(ConditionModel model)
    {
      RemoveSuccessor(model);
    }
    #endregion
  }
}
