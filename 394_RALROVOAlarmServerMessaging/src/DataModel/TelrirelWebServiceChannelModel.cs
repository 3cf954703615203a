/*
 * Channel model for a web service endpoint that adds a host and an access code to the inherited
 * Id. Validation requires both to be non-empty, and they appear in the protocol settings group.
 * They are stored as attributes after the base Id. During a copy, the base read returns early with
 * a new Id, but this class still reads host and access code from the reader, so a pasted channel
 * keeps them.
 */
using RALROVO.AlarmServer.Shared.Data;
using RALROVO.Core.Persistence.Serialization;
using RALROVO.DataModel;
using RALROVO.DataModel.PropertyGridViews;
using RALROVO.DataModel.UndoRedo;
using RALROVO.DataModel.Validation;




namespace RALROVO.AlarmServer.Messaging.DataModel 
{
  [Undoable]
  [SinglePropertyView("Host")]
  [SinglePropertyView("AccessCode")]
  [SerializationGuid("E01A341C-5F64-4771-B77D-3A7D50A228D1")]
  public class TelrirelWebServiceChannelModel : ChannelBaseModel
  {
    /// <summary>
    /// Starts empty, so a new channel fails NotEmptyStringValidation until a host is entered.
    /// </summary>
    private string m_Host = string.Empty;

    private string m_AccessCode = string.Empty;


    #region Properties

    [UndoableProperty]
    [PropertyViewInfo("ToolTip", "TelrirelWsHostTooltip", Resources = typeof(DataModel.Resources.PropertyControls))]
    [PropertyViewInfo("Name", "TelrirelWsHost", Resources = typeof(DataModel.Resources.PropertyControls))]
    [PropertyViewInfo("Group", "GroupProtocolSettings", Resources = typeof(DataModel.Resources.PropertyControls))]
    [PropertyValidation(typeof(NotEmptyStringValidation))]
    public string Host
    {
      get { return m_Host; }
      set { DoPropertyChange(ref m_Host, "Host", value); }
    }


    [UndoableProperty]
    [PropertyViewInfo("ToolTip", "TelrirelWsAccessCodeTooltip", Resources = typeof(DataModel.Resources.PropertyControls))]
    [PropertyViewInfo("Name", "TelrirelWsAccessCode", Resources = typeof(DataModel.Resources.PropertyControls))]
    [PropertyViewInfo("Group", "GroupProtocolSettings", Resources = typeof(DataModel.Resources.PropertyControls))]
    [PropertyValidation(typeof(NotEmptyStringValidation))]
    public string AccessCode
    {
      get { return m_AccessCode; }
      set { DoPropertyChange(ref m_AccessCode, "AccessCode", value); }
    }
    #endregion


    protected override void ReadFromCore(IReader reader)
    {
      base.ReadFromCore(reader);

      // Fields are set directly, bypassing DoPropertyChange. A missing attribute gives an empty
      // string.
      m_Host = reader.ReadValueAsAttribute<string>("todo", "host", "");
      m_AccessCode = reader.ReadValueAsAttribute<string>("todo", "accessCode", "");
    }


    protected override void WriteToCore(IWriter writer)
    {
      // The attribute names must match those ReadFromCore reads, or these settings load as empty.
      base.WriteToCore(writer);

      writer.WriteValueAsAttribute("todo", "host", Host);
      writer.WriteValueAsAttribute("todo", "accessCode", AccessCode);
    }

  }
}
