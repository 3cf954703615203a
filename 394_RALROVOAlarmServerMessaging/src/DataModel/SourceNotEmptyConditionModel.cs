/*
 * Leaf condition that names a source by tree identifier and a path within that tree, plus two
 * State values for active and non-active bits, all undoable and edited through dedicated property
 * views. After the base node data it persists these four values as attributes. Pasting onto it is
 * refused, so the paste command cannot give it child conditions.
 */
using RALROVO.AlarmServer.Messaging.DataModel.HelperClasses;
using RALROVO.AlarmServer.Messaging.DataModel.SpecialViews;
using RALROVO.AlarmServer.Shared.Data;
using RALROVO.Core.Persistence.Serialization;
using RALROVO.DataModel;
using RALROVO.DataModel.PropertyGridViews;
using RALROVO.DataModel.UndoRedo;
using RALROVO.DataModel.Validation;




namespace RALROVO.AlarmServer.Messaging.DataModel 
{
  [Undoable]
  [PropertyView(typeof(StatePropertyView))]
  [SinglePropertyView("TreeId", PropertyViewType = typeof(StringEnumPropertyView))]
  [SinglePropertyView("Path", PropertyViewType = typeof(TreePathPropertyView))]
  [SerializationGuid("8C5BA2CD-F6E3-4a8f-93E6-4195E928E8A0")]
  public class SourceNotEmptyConditionModel : ConditionModel, IStatePropertyTarget, ISourcePathPropertyTarget
  {
    #region Private fields

    private string m_TreeId = "";
    private string m_Path = "";
    private State m_ActiveBits;
    private State m_NonActiveBits;

    #endregion


    #region Public properties

    #region IStatePropertyTarget Members

    [UndoableProperty]
    public State ActiveBits
    {
      get { return m_ActiveBits; }
      set { DoPropertyChange(ref m_ActiveBits, "ActiveBits", value); }
    }


    [UndoableProperty]
    public State NonActiveBits
    {
      get { return m_NonActiveBits; }
      set { DoPropertyChange(ref m_NonActiveBits, "NonActiveBits", value); }
    }

    #endregion


    /// <summary>
    /// TreeId is edited through a StringEnumPropertyView and Path through a TreePathPropertyView,
    /// as the class attributes declare.
    /// </summary>
    [UndoableProperty]
    [PropertyViewInfo("ToolTip", "Identifier of Alarm tree.")]
    [PropertyViewInfo("Name", "Tree identifier")]
    [PropertyValidation(typeof(Validation.TreeIdValidation))]
    public string TreeId
    {
      get { return m_TreeId; }
      set { DoPropertyChange(ref m_TreeId, "TreeId", value); }
    }


    #region ISourcePathPropertyTarget Members

    [UndoableProperty]
    [PropertyViewInfo("ToolTip", "Path in selected tree. Path can cover more than one alarm")]
    [PropertyViewInfo("Name", "Tree path")]
    [PropertyValidation(typeof(Validation.TreePathValidation))]
    public string Path
    {
      get { return m_Path; }
      set { DoPropertyChange(ref m_Path, "Path", value); }
    }

    #endregion

    #endregion


    protected override void ReadFromCore(IReader reader)
    {
      base.ReadFromCore(reader);

      // Missing attributes default to a zero State here and to empty strings for path and tree id.
      NonActiveBits = reader.ReadValueAsAttribute("todo", "nonact", (State)0);
      ActiveBits = reader.ReadValueAsAttribute("todo", "act", (State)0);
      // Path and TreeId are written to the fields directly, bypassing DoPropertyChange, while the
      // two State values go through their setters.
      m_Path = reader.ReadValueAsAttribute("todo", "path", string.Empty);
      m_TreeId = reader.ReadValueAsAttribute("todo", "tid", string.Empty);
    }


    /// <summary>
    /// The attribute names must match those ReadFromCore uses. Renaming only one side leaves saved
    /// values unread, and they fall back to their defaults.
    /// </summary>
    protected override void WriteToCore(IWriter writer)
    {
      base.WriteToCore(writer);
      writer.WriteValueAsAttribute("todo", "nonact", NonActiveBits);
      writer.WriteValueAsAttribute("todo", "act", ActiveBits);
      writer.WriteValueAsAttribute("todo", "path", m_Path);
      writer.WriteValueAsAttribute("todo", "tid", m_TreeId);
    }



    /// <summary>
    /// Overrides the base rule that accepts any condition, so paste is never enabled with this node
    /// selected.
    /// </summary>
    public override bool CanPaste(IRalrovoSerializable o)
    {
      return false;
    }

  }
}
