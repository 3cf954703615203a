/*
 * Condition node holding its terms as successors, where AddTerm and RemoveTerm forward to the base
 * methods. The tree view's add command gives it a term only while it has none.
 */
using RALROVO.Core.Persistence.Serialization;
using RALROVO.DataModel;
using RALROVO.DataModel.UndoRedo;




namespace RALROVO.AlarmServer.Messaging.DataModel 
{
  [Undoable]
  [SerializationGuid("824FE309-0FB2-4c5d-933D-2246B79C5CA9")]
  public class NotConditionModel : ConditionModel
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
