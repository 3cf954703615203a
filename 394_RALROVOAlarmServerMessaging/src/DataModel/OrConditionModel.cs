/*
 * Condition node whose terms are its successors in the node graph; AddTerm and RemoveTerm only
 * forward to the base successor add and remove methods.
 */
using RALROVO.Core.Persistence.Serialization;
using RALROVO.DataModel;
using RALROVO.DataModel.UndoRedo;




namespace RALROVO.AlarmServer.Messaging.DataModel 
{
  [Undoable]
  [SerializationGuid("DFC6EB71-E438-4166-87CD-C1949E3EDA54")]
  public class OrConditionModel : ConditionModel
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
