/*
 * Translates an integer status word from Source into state texts and drives the data point's alarm
 * from it. Each LocalRun maps the value through the imported, configured and default state tables,
 * writing texts to ValidMasks and Output and matched ids to ActiveStates. For good-quality values
 * it then raises, cancels, resets or acknowledges the alarm by comparing the new state with flags
 * kept from the previous run. OnAlarmAcknowledged and OnAlarmReset write 1 into AlarmAcknowledge
 * or AlarmReset, with m_ResetBlock, shared with LocalRun, deciding whether a reset is passed on.
 * AddHistoryValue stores Output history as mapped text.
 */
using RALROVO.Core.Extensions;
using RALROVO.Core.Persistence.Serialization;
using RALROVO.SCADA.Data.BasicDPProperties.ActionProperties;
using RALROVO.SCADA.Data.BasicDPProperties.ValueProperties;
using RALROVO.SCADA.Shared.Authorization;
using RALROVO.SCADA.Shared.Data;
using RALROVO.SCADA.Shared.History;
using RALROVO.SCADA.Shared.Plugins;
using RALROVO.SCADA.Shared.Runtime;
using System;
using System.Globalization;

namespace RALROVO.SCADA.Data.AlvoTixDPCores
{
  [SerializationGuid("71E778C1-4668-4A2C-9EAC-C442312C824D")]
  public class Rt2Alarm : DPCore
  {
    /// <summary>
    /// ValidMasks joins several state texts with the splitter; each text is passed to Escape with
    /// the escape character and the splitter.
    /// </summary>
    public const string ValidMasksPropertyName = "ValidMasks";
    public const string ValidMasksSplitter = ";";
    public const char ValidMasksEscapeChar = '\\';
    public const string ActiveStatesPropertyName = "ActiveStates";

    public const ulong REQ_TO_ACK_BIT_MASK = 0x01;
    public const ulong REQ_TO_RES_BIT_MASK = 0x01;
    /// <summary>
    /// Bits of the Source value. LocalRun tests the acknowledged and memory bits directly, while
    /// whether an alarm is present comes from the AlarmState flag of the matched mappings.
    /// </summary>
    public const ulong ALARM_ACTIVE_BIT_MASK = 0x100;
    public const ulong ALARM_ACK_BIT_MASK = 0x200;
    public const ulong ALARM_MEM_BIT_MASK = 0x400;
    public const ulong ALARM_OK_BIT_MASK = 0;

    public const string ALARM_OK_STATE_STRING = "OK";
    public const string ALARM_ACTIVE_STATE_STRING = "ACTIVE";
    public const string ALARM_ACKNOWLEDGED_STATE_STRING = "ACKNOWLEDGED";
    public const string ALARM_MEMORY_STATE_STRING = "MEMORY";
    public const string ACTION_ACK_STRING = "ACK";
    public const string ACTION_RESET_STRING = "RESET";

    /// <summary>
    /// Names of the configured and imported mapping tables and of the two request properties
    /// written on acknowledge and reset.
    /// </summary>
    public const string AlarmStateMappingsPropertyName = "AlarmStateMappings";
    public const string AlarmStateImportedMappingsPropertyName = "AlarmStateImportedMappings";
    public const string AlarmAcknowledgePropertyName = "AlarmAcknowledge";
    public const string AlarmResetPropertyName = "AlarmReset";

    private DPValueProperty m_Source = null;
    private DPValueProperty m_AlarmAcknowledge = null;
    private DPValueProperty m_AlarmReset = null;
    private DPValueProperty m_Output = null;
    private DPValueProperty m_ValidMasks = null;
    private DPValueProperty m_ActiveStates = null;

    /// <summary>
    /// State from the previous good-quality LocalRun; the memory flag and m_ResetBlock are also
    /// changed by OnAlarmReset.
    /// </summary>
    private bool m_LastAlarmPresent = false;
    private bool m_LastAlarmAckPresent = false;
    private volatile bool m_LastAlarmMemPresent = false;
    private volatile bool m_LastAlarmActive = false;
    /// <summary>
    /// Set when a new alarm starts while the previous one is still latched in memory; while it is
    /// set, OnAlarmReset does not write AlarmReset, and every OnAlarmReset clears it.
    /// </summary>
    private volatile bool m_ResetBlock = false;

    // Default mapping of the original output values and the format function
    public static StateMappings DefaultAlarmStateMappings = new StateMappings()
    {
      Mappings = new StateMapping[]
      {
        new StateMapping
                (
                  ALARM_OK_BIT_MASK,
                  0,
                  ALARM_OK_STATE_STRING,
                  false
                ),
        new StateMapping
                (
                  ALARM_ACTIVE_BIT_MASK,
                  ~ALARM_ACTIVE_BIT_MASK,
                  ALARM_ACTIVE_STATE_STRING,
                  true
                ),
        new StateMapping
                (
                  ALARM_ACK_BIT_MASK,
                  ~ALARM_ACK_BIT_MASK,
                  ALARM_ACKNOWLEDGED_STATE_STRING,
                  false
                ),
        new StateMapping
                (
                  ALARM_MEM_BIT_MASK,
                  ~ALARM_MEM_BIT_MASK,
                  ALARM_MEMORY_STATE_STRING,
                  false
                )
      }
    };

    /// <summary>
    /// Keeps an acknowledge bit already present on the first good run from being reported as a new
    /// acknowledgement.
    /// </summary>
    private bool m_FirstRun = true;

    public override string DefaultName => "Rt2Alarm";

    public Rt2Alarm(DataPoint parentDataPoint)
      : base(parentDataPoint)
    {
      ResetHelperFields();
    }

    /// <summary>
    /// Stop calls this too, so after a restart all edge flags start cleared and the next good run
    /// counts as the first again.
    /// </summary>
    private void ResetHelperFields()
    {
      m_Source = null;
      m_Output = null;
      m_ValidMasks = null;
      m_AlarmAcknowledge = null;
      m_AlarmReset = null;
      m_ActiveStates = null;
      m_LastAlarmPresent = false;
      m_LastAlarmAckPresent = false;
      m_LastAlarmMemPresent = false;
      m_LastAlarmActive = false;
      m_ResetBlock = false;
      m_FirstRun = true;
    }

    public override void CreateDefaultProperties(PropertyTypeSelector propertySelection)
    {
      // The single-argument override passes false for memoryIsAlarmState.
      CreateDefaultProperties(propertySelection, false);
    }

    public void CreateDefaultProperties(PropertyTypeSelector propertySelection, bool memoryIsAlarmState)
    {
      if ((propertySelection & PropertyTypeSelector.Value) == PropertyTypeSelector.Value)
      {
        // Creates Source, the two request properties, the configured mappings preset with the
        // default table, Output and an empty ValidMasks. AlarmStateImportedMappings is not created
        // here, and GetMappingString yields an empty string while it is absent.
        m_ParentDataPoint.AddValueProperty(new Int64ValueProperty("Source", string.Empty, m_ParentDataPoint));
        m_ParentDataPoint.AddValueProperty(new Int64ValueProperty(AlarmAcknowledgePropertyName, string.Empty, m_ParentDataPoint));
        m_ParentDataPoint.AddValueProperty(new Int64ValueProperty(AlarmResetPropertyName, string.Empty, m_ParentDataPoint));

        StateMappingValueProperty stateMappings = new StateMappingValueProperty(AlarmStateMappingsPropertyName, string.Empty, m_ParentDataPoint);
        m_ParentDataPoint.AddValueProperty(stateMappings);
        stateMappings.SetValue(DefaultAlarmStateMappings, ValuePropertyAttributes.NowAndGood);

        m_ParentDataPoint.AddValueProperty(new StringValueProperty("Output", string.Empty, m_ParentDataPoint));

        StringValueProperty validMasks = new StringValueProperty(ValidMasksPropertyName, string.Empty, m_ParentDataPoint);
        validMasks.SetValue("", ValuePropertyAttributes.NowAndGood);
        m_ParentDataPoint.AddValueProperty(validMasks);

        ActiveStatesValueProperty activeStatesProp = new ActiveStatesValueProperty(ActiveStatesPropertyName, string.Empty, m_ParentDataPoint);
        m_ParentDataPoint.AddValueProperty(activeStatesProp);
      }
      if ((propertySelection & PropertyTypeSelector.Action) == PropertyTypeSelector.Action)
      {
        // ACK and RESET each get a mask mapping with AndMask 1; the first action targets
        // AlarmAcknowledge, and the variable is reused below for the one targeting AlarmReset.
        StateMapping stateMapping = new StateMapping()
        {
          AlarmState = false,
          AndMask = REQ_TO_ACK_BIT_MASK,
          NopMask = 0,
          Text = ACTION_ACK_STRING,
          Id = ACTION_ACK_STRING,
          Value = null,
          Type = StateMappingType.Mask
        };
        MaskValueActionProperty ackActionProp = new MaskValueActionProperty(stateMapping.Text, AlarmAcknowledgePropertyName, stateMapping, m_ParentDataPoint);
        m_ParentDataPoint.AddActionProperty(ackActionProp);

        StateMapping resetMapping = new StateMapping()
        {
          AlarmState = false,
          AndMask = REQ_TO_RES_BIT_MASK,
          NopMask = 0,
          Text = ACTION_RESET_STRING,
          Id = ACTION_RESET_STRING,
          Value = null,
          Type = StateMappingType.Mask
        };
        ackActionProp = new MaskValueActionProperty(resetMapping.Text, AlarmResetPropertyName, resetMapping, m_ParentDataPoint);
        m_ParentDataPoint.AddActionProperty(ackActionProp);
      }
    }

    public override bool Initialize(RunCommand runCommand, IServerEnvironment serverEnvironment)
    {
      bool success = true;
      Type mainType = typeof(Int64);
      Type stringType = typeof(string);

      // Source must be Int64 and Output string; one success flag accumulates across all lookups.
      m_Source = m_ParentDataPoint.GetAndCheckValueProperty(ref success, "Source", true, mainType, null, serverEnvironment);
      m_Output = m_ParentDataPoint.GetAndCheckValueProperty(ref success, "Output", true, stringType, null, serverEnvironment);
      m_AlarmAcknowledge = m_ParentDataPoint.GetAndCheckValueProperty(ref success, AlarmAcknowledgePropertyName, true, null, mainType, serverEnvironment);
      m_AlarmReset = m_ParentDataPoint.GetAndCheckValueProperty(ref success, AlarmResetPropertyName, true, null, mainType, serverEnvironment);

      // ActiveStates is added when the data point lacks it, before it is bound.
      if (m_ParentDataPoint.GetValueProperty(ActiveStatesPropertyName) == null)
      {
        m_ParentDataPoint.AddValueProperty(new ActiveStatesValueProperty(ActiveStatesPropertyName, string.Empty, m_ParentDataPoint));
      }
      m_ActiveStates = m_ParentDataPoint.GetAndCheckValueProperty(ref success, ActiveStatesPropertyName, false, typeof(ActiveStateMappings), null, serverEnvironment);

      if (success)
        AssignSourceAttributesToOutput();
      return success;
    }

    public override LocalRunResult LocalRun(ILocalRunServices localRunServices)
    {
      LocalRunResult result;
      ValuePropertyAttributes sourceAttributes;
      // Convert.ToUInt64 throws OverflowException for a negative Source value.
      ulong sourceValue = Convert.ToUInt64(m_Source.GetValue(out sourceAttributes));

      bool alarmPresent = false;
      bool matchesOkState = false;
      bool matchFound = false;

      // The memory bit is read straight from the raw value, not through the mappings.
      bool alarmMemory = ((sourceValue & ALARM_MEM_BIT_MASK) == ALARM_MEM_BIT_MASK);
      // First pass: every imported mapping the value fits, non-exact, joined into ValidMasks when
      // that property exists. All passes write ActiveStates, so it ends up holding the ids from
      // the last pass that ran.
      var outputString = GetMappingString(sourceValue, false, false, out alarmPresent, Rt2Alarm.AlarmStateImportedMappingsPropertyName, out matchesOkState, out matchFound, m_ActiveStates);
      if (m_ParentDataPoint.GetValueProperty(ValidMasksPropertyName) != null)
        m_ParentDataPoint.GetValueProperty(ValidMasksPropertyName).SetValue(outputString, sourceAttributes);
      // Output text is the first exact match in the configured table. If nothing matches there, it
      // is all matches from the default table, joined. alarmPresent and matchesOkState come from
      // whichever pass ran last.
      outputString = GetMappingString(sourceValue, true, true, out alarmPresent, Rt2Alarm.AlarmStateMappingsPropertyName, out matchesOkState, out matchFound, m_ActiveStates);
      if (!matchFound)
        outputString = GetMappingString(sourceValue, false, false, out alarmPresent, Rt2Alarm.DefaultAlarmStateMappings, out matchesOkState, out matchFound, m_ActiveStates);

      // Output is written with the Source attributes, so its quality follows Source.
      m_ParentDataPoint.GetValueProperty("Output").SetValue(outputString, sourceAttributes);

      // The comm-error flag follows the Source quality, not the mapping result.
      result.CommErrorOnOutputProperty = (sourceAttributes.Quality & ValuePropertyQuality.CommError) == ValuePropertyQuality.CommError;

      // Aktivace genericke DP-alarmu
      var genericAlarmName = string.Empty;
      // A generic alarm on the data point also counts as present. Its name is appended to the text
      // with "; " only when both parts are non-empty: "ACTIVE" and "G" give "ACTIVE; G", and an
      // empty text gives "G".
      alarmPresent = alarmPresent || (m_ParentDataPoint.Alarm != null ? m_ParentDataPoint.Alarm.IsAnyGenericAlarmActive(m_ParentDataPoint, out genericAlarmName) : false);

      // Alarm calls and edge flags change only for good-quality values; other values leave all
      // previous-run state as it was.
      if (sourceAttributes.Quality.HasFlag(ValuePropertyQuality.Good))
      {
        if (alarmPresent)
        {
          // m_ResetBlock is set before the reset, so OnAlarmReset does not write AlarmReset until
          // the block is cleared.
          if (!m_LastAlarmActive && m_LastAlarmMemPresent)
          {
            // Pokud je prichozi alarm aktivni a predminuvsi nebyl aktivni (ale existoval jeho zaznam v pameti), 
            // je to novy alarm -> blokuje se reset pros predesly alarm.
            this.m_ResetBlock = true;
            localRunServices.ResetAlarm_WillLockSyncLockForAlarmAndBlockAccess("Local run reset", SystemIdentity.AlvoTixAlarmDpCore);
          }
          // Raise is called on every good run while the alarm is present.
          localRunServices.RaiseAlarm_WillLockSyncLockForAlarmAndBlockAccess(string.Format("{0}{1}{2}", outputString, outputString.Length > 0 && genericAlarmName.Length > 0 ? "; " : "", genericAlarmName));
        }
        else
        {
          // m_LastAlarmPresent is false only after an OK, non-alarm run or after
          // ResetHelperFields, so this fires when a non-OK state appears from there.
          if (!m_LastAlarmPresent && !matchesOkState)
          {
            // Stejny alarm uz je vyvolan, ale byl mezi tim stisknut reset - proto se musi znovu tvorit a registrovat instance alarmu.

            localRunServices.RaiseAlarm_WillLockSyncLockForAlarmAndBlockAccess(string.Format("{0}{1}{2}", outputString, outputString.Length > 0 && genericAlarmName.Length > 0 ? "; " : "", genericAlarmName));
          }
          // m_LastAlarmPresent also stays true for non-OK states without an alarm, so cancel
          // repeats on each run while such a state lasts.
          if (this.m_LastAlarmPresent)
          {
            localRunServices.CancelAlarm_WillLockSyncLockForAlarmAndBlockAccess(string.Format("{0}{1}{2}", outputString, outputString.Length > 0 && genericAlarmName.Length > 0 ? "; " : "", genericAlarmName));
          }

          // The memory bit has fallen after being set while the block is still on, so the alarm is
          // reset here.
          if (!alarmMemory && this.m_LastAlarmMemPresent && m_ResetBlock)
          {
            localRunServices.ResetAlarm_WillLockSyncLockForAlarmAndBlockAccess("Local run reset", SystemIdentity.AlvoTixAlarmDpCore);
          }
        }

        // Reakce na potvrzeni alarmu ze SCADA
        if ((sourceValue & ALARM_ACK_BIT_MASK) == ALARM_ACK_BIT_MASK)
        {
          // Acknowledges only on the rising edge of bit 0x200 and never on the first good run.
          if (!m_FirstRun && !m_LastAlarmAckPresent)
          {
            localRunServices.AcknowledgeAlarm_WillLockSyncLockForAlarmAndBlockAccess("Local run acknowledged", SystemIdentity.Rt2AlarmDpCore);
          }
          m_LastAlarmAckPresent = true;
        }
        else
        {
          m_LastAlarmAckPresent = false;
        }

        this.m_LastAlarmMemPresent = alarmMemory;
        // A non-OK state counts as present for the next run even without an alarm mapping.
        this.m_LastAlarmPresent = (alarmPresent || !matchesOkState);
        this.m_LastAlarmActive = alarmPresent;
        m_FirstRun = false;
      }
      return result;
    }

    /// <summary>
    /// Returns the human readable string of mapped alarm values
    /// </summary>
    /// <param name="stopOnFirstValid">Breaks on first found valid mapping</param>
    /// <param name="exactMatch">The bits in the value has to match 1:1 with the value bits</param>
    /// <returns></returns>
    private string GetMappingString(ulong sourceValue, bool stopOnFirstValid, bool exactMatch, out bool alarmPresent, string mappingPropertyName, out bool matchesOkState, out bool matchFound, DPValueProperty activeStatesProp)
    {
      string result = string.Empty;
      alarmPresent = false;
      matchesOkState = false;
      matchFound = false;
      try
      {
        // A missing property, a value that isn't StateMappings, or any exception from the inner
        // overload is swallowed and leaves the result empty; ActiveStates is then not written by
        // this call.
        DPValueProperty mappingProperty = m_ParentDataPoint.GetValueProperty(mappingPropertyName);
        if (mappingProperty != null)
        {
          StateMappings mappings = (StateMappings)mappingProperty.GetValue();
          if (mappings.Mappings != null)
          {
            result = GetMappingString(sourceValue, stopOnFirstValid, exactMatch, out alarmPresent, mappings, out matchesOkState, out matchFound, activeStatesProp);
          }
        }
      }
      catch { }

      return result;
    }

    /// <summary>
    /// Returns the human readable string of mapped alarm values
    /// </summary>
    /// <param name="stopOnFirstValid">Breaks on first found valid mapping</param>
    /// <param name="exactMatch">The bits in the value has to match 1:1 with the value bits</param>
    /// <returns></returns>
    private string GetMappingString(ulong sourceValue, bool stopOnFirstValid, bool exactMatch, out bool alarmPresent, StateMappings mappings, out bool matchesOkState, out bool matchFound, DPValueProperty activeStatesProp)
    {
      string result = string.Empty;
      alarmPresent = false;
      ulong sum = 0;
      matchFound = false;
      // Ids of every mapping taken, published to ActiveStates at the end.
      System.Collections.Generic.List<ActiveStateMapping> activeMappings = new System.Collections.Generic.List<ActiveStateMapping>();
      if (mappings.Mappings != null)
      {
        for (int i = 0, ii = mappings.Mappings.Length; i < ii; i++)
        {
          // Mappings are checked in table order, so with stopOnFirstValid the earliest fitting
          // entry wins.
          if (mappings.Mappings[i].ValueFits(sourceValue, exactMatch))
          {
            activeMappings.Add(new ActiveStateMapping()
            {
              Id = mappings.Mappings[i].Id
            });
            matchFound = true;
            // ORs the AndMask of each match; matchesOkState needs this to stay 0.
            sum |= mappings.Mappings[i].AndMask;
            if (mappings.Mappings[i].AlarmState && !alarmPresent)
              alarmPresent = true;
            if (stopOnFirstValid)
            {
              // A single text is returned unescaped; only joined texts go through Escape.
              result = mappings.Mappings[i].Text;
              break;
            }
            // Texts are joined with ";", each passed through Escape with '\' and ";"; for example,
            // matches "A" and "B" give "A;B".
            if (result != string.Empty) result += Rt2Alarm.ValidMasksSplitter;
            result += mappings.Mappings[i].Text.Escape(Rt2Alarm.ValidMasksEscapeChar, Rt2Alarm.ValidMasksSplitter);
          }
        }
        // These fallbacks apply when nothing fits, and UnknownState takes precedence over
        // DefaultState. Neither sets matchFound, so callers that check it still move on to their
        // next table.
        if (activeMappings.Count == 0)
        {
          if (mappings.UnknownState != null)
          {
            switch (mappings.UnknownState.Show)
            {
              default:
                break;
              case UnknownMappingStateType.Text:
                result = mappings.UnknownState.Text;
                break;
              // For example, 1280 gives "1280"; any other Show value leaves the text empty but
              // still records the unknown state's id.
              case UnknownMappingStateType.ValToString:
                result = sourceValue.ToString(CultureInfo.InvariantCulture);
                break;
            }
            activeMappings.Add(new ActiveStateMapping()
            {
              Id = mappings.UnknownState.Id
            });
          }
          else if (mappings.DefaultState != null && mappings.DefaultState.StateId != null)
          {
            // If GetState finds no state for the default id, neither text nor id is added.
            var item = mappings.GetState(mappings.DefaultState.StateId);
            if (item != null)
            {
              result = item.Value.Text;
              activeMappings.Add(new ActiveStateMapping()
              {
                Id = item.Value.Id
              });
            }
          }
        }
      }

      // True only when something matched and every matched AndMask is 0; no match gives false.
      matchesOkState = matchFound && sum == 0;

      //Update and notify the active states change
      if (activeStatesProp != null)
      {
        // Written on every call that has a property, even with an empty id array.
        activeStatesProp.SetValue(new ActiveStateMappings()
        {
          ActiveMappings = activeMappings.ToArray()
        }, ValuePropertyAttributes.NowAndGood);
      }
      return result;
    }

    public override void Stop()
    {
      ResetHelperFields();
    }

    /// <summary>
    /// Does nothing while AlarmAcknowledge is unbound, that is before Initialize or after Stop.
    /// </summary>
    public override void OnAlarmAcknowledged()
    {
      // SCADA potvrdila alarm -> nastavi flag pro FEP
      if (m_AlarmAcknowledge != null)
        m_AlarmAcknowledge.SetValue((Int64)1L, ValuePropertyAttributes.NowAndGood);
    }

    public override void OnAlarmReset()
    {
      if (!m_ResetBlock) //reset je zavoral jen pokud neni blokovany (pokud je alarm vzapeti aktivni)
      {
        // SCADA zrusila alarm -> nastavi flag pro FEP
        if (m_AlarmReset != null)
        {
          m_AlarmReset.SetValue((Int64)1L, ValuePropertyAttributes.NowAndGood);
          // With the memory flag cleared, a later alarm is not taken as a new occurrence over a
          // latched memory, and the memory-fall reset in LocalRun doesn't fire.
          m_LastAlarmMemPresent = false;
        }
      }
      m_ResetBlock = false; //vzdy po resetu se odblokuje
    }

    public override void AddHistoryValue<T>(DPValueProperty propertyWithHistory, ValuePropertyHistoryItem historyItem)
    {
      // Only bool, Int64 and double history of Output is rewritten. Convert.ToUInt64 turns true
      // into 1 and rounds a double to the nearest integer. Everything else goes to the base
      // unchanged.
      if (typeof(T) == typeof(bool) || typeof(T) == typeof(Int64) || typeof(T) == typeof(double))
      {
        if (propertyWithHistory != null && propertyWithHistory.Name == "Output")
        {
          bool resultArmPresent = false;
          bool resultMatch_ok = false;
          bool resultMatchFound = false;
          // Tries the first exact match from the configured table, then from the imported table,
          // then all matches from the default table; with no match anywhere the item becomes
          // "unknown". Passing null leaves ActiveStates untouched.
          string resultString = GetMappingString(Convert.ToUInt64(historyItem.Value), true, true, out resultArmPresent, AlarmStateMappingsPropertyName, out resultMatch_ok, out resultMatchFound, null);
          if (!resultMatchFound)
          {
            resultString = GetMappingString(Convert.ToUInt64(historyItem.Value), true, true, out resultArmPresent, AlarmStateImportedMappingsPropertyName, out resultMatch_ok, out resultMatchFound, null);
            if (!resultMatchFound)
            {
              resultString = GetMappingString(Convert.ToUInt64(historyItem.Value), false, false, out resultArmPresent, Rt2Alarm.DefaultAlarmStateMappings, out resultMatch_ok, out resultMatchFound, null);
            }
          }
          historyItem.Value = (resultMatchFound ? resultString : "unknown");
          // Stored as string history; the generic call below is skipped.
          base.AddHistoryValue<string>(propertyWithHistory, historyItem);
          return;
        }
      }
      base.AddHistoryValue<T>(propertyWithHistory, historyItem);
    }
  }
}
