/*
 * Abstract base for condition nodes that form a tree through successor links, where a node's
 * sub-conditions are its successors. It supplies the copy, paste and delete behaviour that the
 * condition tree commands call. Copy returns the node itself, and Paste appends the pasted
 * condition as a new successor.
 */
using RALROVO.Core.Persistence.Serialization;
using RALROVO.DataModel;
using RALROVO.DataModel.UndoRedo;




namespace RALROVO.AlarmServer.Messaging.DataModel 
{
  [Undoable]
  public abstract class ConditionModel : SerializableNodeBase, ICopyPaste, IDeletableFrom, IDeletable
  {
    public void AddCondition(ConditionModel model)
    {
      AddSuccessor(model);
    }

    #region ICopyPaste Members

    public virtual bool CanCopy()
    {
      return true;
    }


    /// <summary>
    /// Any condition may be pasted under any condition unless a subclass overrides this.
    /// </summary>
    public virtual bool CanPaste(IRalrovoSerializable o)
    {
      return (o is ConditionModel);
    }


    public virtual IRalrovoSerializable Copy()
    {
      return this;
    }


    public virtual void Paste(IRalrovoSerializable o)
    {
      AddSuccessor((ConditionModel)o);
    }
    #endregion


    #region IDeletableFrom Members

    public bool CanDelete(object from)
    {
      if (from is ConditionModel)
      {
        return true;
      }
      return false;
    }


    /// <summary>
    /// Relies on from being a ConditionModel, which CanDelete(from) checks.
    /// </summary>
    public void Delete(object from)
    {
      ((ConditionModel)from).RemoveSuccessor(this);
    }
    #endregion
    protected override string DefaultNameCore
    {
      get { return "cond"; }
    }


    #region IDeletable Members

    /// <summary>
    /// A node with no predecessor, such as the tree root, cannot be deleted.
    /// </summary>
    public bool CanDelete()
    {
      if (PredecessorsCount > 0)
      {
        return true;
      }
      return false;
    }


    /// <summary>
    /// Only the first predecessor loses this node; links from any other predecessors remain.
    /// </summary>
    public void Delete()
    {
      ((ConditionModel)Predecessors[0]).RemoveSuccessor(this);
    }
    #endregion
  }
}
