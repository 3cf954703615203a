using System;
using RALROVO.Core.Access.Authentication;
using RALROVO.SCADA.Shared.Data;
using RALROVO.SCADA.Shared.Events;
using RALROVO.SCADA.Shared.Plugins.DPProperties;
using RALROVO.SCADA.Shared.Plugins;
using RALROVO.Core.Persistence.Serialization;

namespace RALROVO.SCADA.Data.LegacyDPProperties.ActionProperties
{
  [SerializationGuid("B4B06B4D-C5D5-43BA-841E-38E960A96362")]
  public class LegacyUserScriptActionProperty
    : DPActionProperty
  {
    public delegate void ExecuteScriptMethodHandler(Guid id);
    /// <summary>
    /// Private backing event; the public accessors below change it only under the parent point's
    /// property lock.
    /// </summary>
    private event ExecuteScriptMethodHandler OnScriptExecuteWorker;
    public event ExecuteScriptMethodHandler OnScriptExecute_LaunchedUnderSyncLockForDPPropertyAccess
    {
      add { lock (this.m_ParentDataPoint.SyncLockForDPPropertyAccess_ForInternalUseOfProperties) this.OnScriptExecuteWorker += value; }
      remove { lock (this.m_ParentDataPoint.SyncLockForDPPropertyAccess_ForInternalUseOfProperties) this.OnScriptExecuteWorker -= value; }
    }

    private string m_ScriptSource;
    public string ScriptSource
    {
      get { return m_ScriptSource; }
    }

    /// <summary>
    /// Guid.Empty when the stored XML has no "id" element.
    /// </summary>
    private Guid m_Id; //identifier of LegacyUserScriptActionProperty instance (obtained from legacy addressing)
    public Guid Id
    {
      get { return m_Id; }
    }

    #region Construction Functions

    public LegacyUserScriptActionProperty(DataPoint parentDataPoint)
      : this("???", parentDataPoint) { }

    /// <summary>
    /// Create action
    /// </summary>
    public LegacyUserScriptActionProperty(string name, DataPoint parentDataPoint)
      : base(name, parentDataPoint)
    {
    }

    /// <summary>
    /// Read from configuration file
    /// </summary>
    /// <param name="name">Action name</param>
    /// <param name="scriptSource">Source script as string</param>
    /// <param name="id">Identifier obtained from legacy addressing</param>
    /// <param name="parentDataPoint">Action's parent</param>
    public LegacyUserScriptActionProperty(string name, string scriptSource, Guid id, DataPoint parentDataPoint)
      : base(name, parentDataPoint)
    {
      this.m_ScriptSource = scriptSource;
      this.m_Id = id;
    }
    #endregion

    #region ITmxPluginDPPropertyDescription Members
    public override bool IsServerProperty
    {
      get { return false; }
    }

    public override bool IsDefinitionProperty
    {
      get { return false; }
    }
    #endregion


    /// <summary>
    /// Creates wrapper in order to parse parameters for configuration form.
    /// </summary>
    /// <returns>Can be null if action has no input parameters.</returns>
    public override ActionParameterSerializationWrapper CreateActionParameterWrapper()
    {
      //Here custom wrapper can be passed to configuration form.
      return null;
    }

    /// <summary>
    /// Performs requested action.
    /// </summary>
    /// <param name="parameter">Already parsed parameters passed to action.</param>        
    /// <param name="principal">Action caller. Used to check action permission.</param>
    /// <param name="eventSystem">Used to log action end.</param>
    /// <param name="executeActions">Register of queued actions; when null the action is executed immediately.</param>
    /// <returns>If parameter <see cref="ExecuteActionResult.LogWritten"/> is true, 
    /// revision 'Done' of this action to log is required. 
    /// Otherwise parameter <see cref="ExecuteActionResult.LogWritten"/> of this function result is set to false and this mean log has not created yet. </returns>
    public override ExecuteActionResult ExecuteActionInDefaultManner(ActionParameterSerializationWrapper parameter, PrincipalBase principal, IEventSystemRegister eventSystem, IActionsRegister executeActions)
    {
      ExecuteActionResult retVal = ExecuteActionResult.ExecutedInDefaultMannerBase;

      // Runs under whatever thread the action register uses when queued, or inline otherwise.
      // Invoking the handler reads OnScriptExecuteWorker at that moment, so subscribers added
      // later still run.
      Action act = () =>
        {
          this.LogResultOfActionInDefaultManner("Executing script action \"{0}\" on \"{1}\"", null, null, principal?.Identity, eventSystem, out retVal.LogWritten);

          if (this.OnScriptExecuteWorker != null)
            this.OnScriptExecuteWorker(this.m_Id);
        };

      // ReqLock jest to SynchLock wlasnego managera akcji. Skoro akcje wykonuja sie asynchronicznie zatem musza byc
      // zabezpieczone przed riwnoczesnym dostepem owym dedykowanym SynchLockiem:
      // http://stackoverflow.com/questions/2491488/is-it-ever-safe-to-lock-this-and-why-what-about-typeof-this#2491504
      if (executeActions != null)
      {
        ActionRegister register = (ActionRegister)executeActions;
        // The register's own list lock guards its queue, because queued actions run asynchronously
        // against it.
        lock (register.m_WaitingPendingActions_ReqLock)
        {
          // Drops any action still waiting for this point, so each point queues at most one script
          // run and the newest wins.
          register.m_WaitingPendingActions_ReqLock.RemoveAll(act2 => (act2.Item1.Id == this.m_ParentDataPoint.Id));
        }

        // AddAction returns false when the register's limit is reached; the action is then not
        // queued and the pending descriptor is not set.
        if (!executeActions.AddAction(act, this.m_ParentDataPoint))
          throw new InvalidOperationException("Too many waiting actions");

        // Marks the point as having one pending action that completes after a single cycle.
        this.m_ParentDataPoint.PendingAction_MustBeSetOrGetButCannotBeModified = new PendingActionDescriptor(this.Name, DateTime.UtcNow, new CycleCountPendingActionManager(1));
      }
      else
        act();

      return retVal;
    }


    #region IRalrovoSerializable Members
    public override string DefaultName
    {
      get
      {
        return "legacyUserScriptAction";
      }
    }

    protected override void ReadContent_AlreadyLockedBySyncLockForDPPropertyAccess(IReader reader)
    {
      base.ReadContent_AlreadyLockedBySyncLockForDPPropertyAccess(reader);
      // A missing element gives an empty script rather than null.
      this.m_ScriptSource = reader.ReadValueAsElement(LegacyPropertiesLibrary.LegacyPropertiesXmlNamespace, "scriptSource", "");
      this.m_Id = reader.ReadValueAsElement(LegacyPropertiesLibrary.LegacyPropertiesXmlNamespace, "id", Guid.Empty);
    }

    protected override void WriteContent_AlreadyLockedBySyncLockForDPPropertyAccess(IWriter writer)
    {
      base.WriteContent_AlreadyLockedBySyncLockForDPPropertyAccess(writer);
      writer.WriteValueAsElement(LegacyPropertiesLibrary.LegacyPropertiesXmlNamespace, "scriptSource", this.m_ScriptSource);
      writer.WriteValueAsElement(LegacyPropertiesLibrary.LegacyPropertiesXmlNamespace, "id", this.m_Id);
    }
    #endregion
  }

  public class LegacyUserScriptActionPropertyDescription
    : DPPropertyDescription
  {
    public LegacyUserScriptActionPropertyDescription()
      : base("Legacy user script")
    { }

    public override bool IsActionProperty
    {
      get { return true; }
    }

    public override DPProperty CreateInstance(params object[] creationParameters)
    {
      // creationParameters must be name then DataPoint, as for the addressing property.
      return new LegacyUserScriptActionProperty((string)creationParameters[0], (DataPoint)creationParameters[1]);
    }
  }
}
