/*
 * Base model for a channel node that carries one string Id, persists it as an attribute and takes
 * part in editor copy and delete. When the node is read as part of a copy, a fresh GUID replaces
 * the stored Id, so a pasted channel does not repeat an Id that the uniqueness validation checks.
 * Copy hands back the instance itself, and nothing can be pasted into a channel.
 */
using System;
using RALROVO.AlarmServer.Messaging.DataModel.SpecialViews;
using RALROVO.Core.Persistence.Serialization;
using RALROVO.DataModel;
using RALROVO.DataModel.PropertyGridViews;
using RALROVO.DataModel.UndoRedo;
using RALROVO.DataModel.Validation;




namespace RALROVO.AlarmServer.Messaging.DataModel 
{
  [Undoable]
  [SinglePropertyView("Id", PropertyViewType = typeof(IdPropertyView))]
  public class ChannelBaseModel : SerializableNodeBase, IDeletable, ICopyPaste
  {
    /// <summary>
    /// Starts empty, which the property view reports through the ValueEmpty hint.
    /// </summary>
    private string m_Id = string.Empty;


    #region Properties

    [UndoableProperty]
    [PropertyViewInfo("ToolTip", "EngineIdTooltip", Resources = typeof(DataModel.Resources.PropertyControls))]
    [PropertyViewInfo("Name", "EngineId", Resources = typeof(DataModel.Resources.PropertyControls))]
    [PropertyViewInfo("Group", "GroupIdentification", Resources = typeof(DataModel.Resources.PropertyControls))]
    [PropertyValidation(typeof(Validation.UniquenessValidation), Parameters = new object[] { "channel context" })]
    [PropertyViewInfo("InvalidTypeHint", "ValueEmpty", Resources = typeof(Resources.Messages))]
    [PropertyViewInfo("ValidationHint", "NotUnique", Resources = typeof(Resources.Messages))]
    public string Id
    {
      get { return m_Id; }
      set { DoPropertyChange(ref m_Id, "Id", value); }
    }
    #endregion


    protected override void ReadFromCore(IReader reader)
    {
      if (CopyHelper.IsCopying(reader))
      {
        // The return skips the stored attribute entirely, so a copy never keeps the source
        // channel's Id.
        Id = Guid.NewGuid().ToString();
        return;
      }

      // A missing eid attribute yields an empty Id.
      Id = reader.ReadValueAsAttribute<string>("todo", "eid", "");
    }


    /// <summary>
    /// The attribute name must match the one ReadFromCore reads, or saved Ids are lost on load.
    /// </summary>
    protected override void WriteToCore(IWriter writer)
    {
      writer.WriteValueAsAttribute("todo", "eid", Id);
    }

    #region ICopyPaste Members

    public virtual IRalrovoSerializable Copy()
    {
      return this;
    }


    public virtual bool CanCopy()
    {
      return true;
    }


    public void Paste(IRalrovoSerializable o)
    {
    }


    public bool CanPaste(IRalrovoSerializable o)
    {
      return false;
    }
    #endregion


    #region IDeletable Members

    public void Delete()
    {
      // Detaches this node from every predecessor, which takes it out of the tree that holds it.
      RemovePredecesors(Predecessors);
    }


    public bool CanDelete()
    {
      return true;
    }
    #endregion
  }
}
