/*
 * Evaluates a 64-bit Source status word each LocalRun cycle, publishing the fitting imported
 * mapping texts to ValidMasks and the resolved text to Output, and drives the alarm from edges
 * against the previous cycle. Acknowledge and reset requests go to the separate Int64 properties
 * AlarmAcknowledge and AlarmReset instead of Source. Initialize must find and type-check all four
 * properties before LocalRun runs. When a new alarm follows a memory-only state, LocalRun resets
 * first and sets m_ResetBlock, which makes the next OnAlarmReset skip its write. Stop returns all
 * kept state to its starting values.
 */
using System;
using RALROVO.SCADA.Data.BasicDPProperties.ValueProperties;
using RALROVO.SCADA.Shared.Data;
using RALROVO.SCADA.Data.BasicDPProperties.ActionProperties;
using RALROVO.SCADA.Shared.Plugins.DataPoints;
using RALROVO.Core.Helpers;
using RALROVO.Core.Extensions;
using RALROVO.SCADA.Shared.History;
using RALROVO.SCADA.Shared.Runtime;

namespace RALROVO.SCADA.Data.AlvoTixDPCores
{
  [Serializable]
  [RALROVO.Core.Persistence.Serialization.SerializationGuid("71E778C1-4668-4A2C-9EAC-C442312C824D")]
  public class Rt2Alarm : DPCore
  {
    public const string ValidMasksPropertyName = "ValidMasks";
    public const string ValidMasksSplitter = ";";
    public const char ValidMasksEscapeChar = '\\';

    /// <summary>
    /// Both request masks are 1; the acknowledge and reset values go to different properties, so
    /// they are told apart by target rather than by value.
    /// </summary>
    public const ulong REQ_TO_ACK_BIT_MASK = 0x0001;
    public const ulong REQ_TO_RES_BIT_MASK = 0x0001;
    public const ulong ALARM_ACTIVE_BIT_MASK = 0x0100;
    public const ulong ALARM_ACK_BIT_MASK = 0x0200;
    public const ulong ALARM_MEM_BIT_MASK = 0x0400;
    public const ulong ALARM_OK_BIT_MASK = 0x0000;

    public const string ALARM_OK_STATE_STRING = "OK";
    public const string ALARM_ACTIVE_STATE_STRING = "ACTIVE";
    public const string ALARM_ACKNOWLEDGED_STATE_STRING = "ACKNOWLEDGED";
    public const string ALARM_MEMORY_STATE_STRING = "MEMORY";
    public const string ACTION_ACK_STRING = "ACK";
    public const string ACTION_RESET_STRING = "RESET";

    /// <summary>
    /// Initial value of AlarmStateMappings and the final fallback when no configured or imported
    /// entry matches. The complements work out as, for instance, ~0x0200 = 0xFFFFFFFFFFFFFDFF.
    /// Because the field is static and writable, every instance shares it.
    /// </summary>
    public static StateMappings DefaultAlarmStateMappings = new StateMappings()
    {
      Mappings = new StateMapping[]
          {
            new StateMapping(
              ALARM_OK_BIT_MASK,
              ALARM_OK_BIT_MASK,
              ALARM_OK_STATE_STRING,
              false),
            new StateMapping(
              ALARM_ACTIVE_BIT_MASK,
              ~(ALARM_ACTIVE_BIT_MASK | ALARM_OK_BIT_MASK),
              ALARM_ACTIVE_STATE_STRING,
              true),
            new StateMapping(
              ALARM_ACK_BIT_MASK,
              ~(ALARM_ACK_BIT_MASK),
              ALARM_ACKNOWLEDGED_STATE_STRING,
              false),
            new StateMapping(
              ALARM_MEM_BIT_MASK,
              ~(ALARM_MEM_BIT_MASK),
              ALARM_MEMORY_STATE_STRING,
              false)
          }
    };

    public const string AlarmStateMappingsPropertyName = "AlarmStateMappings";

    public const string AlarmStateImportedMappingsPropertyName = "AlarmStateImportedMappings";

    /// <summary>
    /// Initialize fails without these two properties, and the ACK and RESET actions write into
    /// them.
    /// </summary>
    public const string AlarmAcknowledgePropertyName = "AlarmAcknowledge";

    public const string AlarmResetPropertyName = "AlarmReset";

    /// <summary>
    /// Filled by Initialize, cleared by Stop; the Alarm* references are null-checked before
    /// OnAlarmAcknowledged and OnAlarmReset write to them.
    /// </summary>
    private DPValueProperty m_Source = null;
    private DPValueProperty m_AlarmAcknowledge = null;
    private DPValueProperty m_AlarmReset = null;
    private DPValueProperty m_Output = null;
    private DPValueProperty m_ValidMasks = null;

    /// <summary>
    /// Values from the previous cycle. m_LastAlarmPresent also counts non-OK states, while
    /// m_LastAlarmActive counts only a matched alarm entry. m_LastAlarmMemPresent mirrors bit
    /// 0x0400 and OnAlarmReset may clear it.
    /// </summary>
    private bool m_LastAlarmPresent = false;
    private bool m_LastAlarmAckPresent = false;
    private volatile bool m_LastAlarmMemPresent = false;
    private volatile bool m_LastAlarmActive = false;
    /// <summary>
    /// Set by LocalRun just before it issues its own reset; the next OnAlarmReset skips writing
    /// AlarmReset and clears it.
    /// </summary>
    private volatile bool m_ResetBlock = false;

    /// <summary>
    /// Keeps an ack bit seen on the first cycle from acknowledging.
    /// </summary>
    private bool m_FirstRun = true;

    public Rt2Alarm(DataPoint parentDataPoint) : base(parentDataPoint)
    {
      ResetHelperFields();
    }

    /// <summary>
    /// Used by the constructor and Stop, so an instance restarted after Stop needs Initialize again
    /// and starts with no edge history.
    /// </summary>
    private void ResetHelperFields()
    {
      m_Source = null;
      m_Output = null;
      m_ValidMasks = null;
      m_AlarmAcknowledge = null;
      m_AlarmReset = null;
      m_LastAlarmPresent = false;
      m_LastAlarmAckPresent = false;
      m_LastAlarmMemPresent = false;
      m_LastAlarmActive = false;
      m_ResetBlock = false;

      m_FirstRun = true;
    }

    public override void CreateDefaultProperties(PropertyTypeSelector propertySelection)
    {
      this.CreateDefaultProperties(propertySelection, false);
    }

    /// <summary>
    /// Each property group is added only when its selector flag is set. AlarmStateMappings is
    /// seeded with the defaults, and ValidMasks with an empty string.
    /// </summary>
    public void CreateDefaultProperties(PropertyTypeSelector propertySelection, bool memoryIsAlarmState)
    {
      if ((propertySelection & PropertyTypeSelector.SelectValueProperties) ==
          PropertyTypeSelector.SelectValueProperties)
      {
        m_ParentDataPoint.AddValueProperty(new Int64ValueProperty("Source", string.Empty, m_ParentDataPoint));
        m_ParentDataPoint.AddValueProperty(new Int64ValueProperty(AlarmAcknowledgePropertyName, string.Empty, m_ParentDataPoint));
        m_ParentDataPoint.AddValueProperty(new Int64ValueProperty(AlarmResetPropertyName, string.Empty, m_ParentDataPoint));

        StateMappingValueProperty stateMappingsValueProperty = new StateMappingValueProperty(AlarmStateMappingsPropertyName, string.Empty, m_ParentDataPoint);
        m_ParentDataPoint.AddValueProperty(stateMappingsValueProperty);
        stateMappingsValueProperty.SetValue(DefaultAlarmStateMappings, ValuePropertyAttributes.NowAndGood, false);

        m_ParentDataPoint.AddValueProperty(new StringValueProperty("Output", string.Empty, m_ParentDataPoint));

        StringValueProperty validMaskProperty = new StringValueProperty(ValidMasksPropertyName, string.Empty, m_ParentDataPoint);
        validMaskProperty.SetValue(String.Empty, ValuePropertyAttributes.NowAndGood, false);
        m_ParentDataPoint.AddValueProperty(validMaskProperty);
      }

      if ((propertySelection & PropertyTypeSelector.SelectActionProperties) ==
          PropertyTypeSelector.SelectActionProperties)
      {
        // The ACK action targets AlarmAcknowledge with AndMask 0x0001, and the RESET action
        // targets AlarmReset with AndMask 1.
        StateMapping ackAlarmMapping;
        ackAlarmMapping.AlarmState = false;
        ackAlarmMapping.AndMask = REQ_TO_ACK_BIT_MASK;
        ackAlarmMapping.NopMask = ALARM_OK_BIT_MASK;
        ackAlarmMapping.Text = ACTION_ACK_STRING;

        MaskValueActionProperty ackAction = new MaskValueActionProperty(
          ackAlarmMapping.Text,
          AlarmAcknowledgePropertyName,
          ackAlarmMapping,
          m_ParentDataPoint);

        m_ParentDataPoint.AddActionProperty(ackAction);

        StateMapping resetAlarmMapping;
        resetAlarmMapping.AlarmState = false;
        resetAlarmMapping.AndMask = 1;
        resetAlarmMapping.NopMask = ALARM_OK_BIT_MASK;
        resetAlarmMapping.Text = ACTION_RESET_STRING;

        ackAction = new MaskValueActionProperty(
          resetAlarmMapping.Text,
          AlarmResetPropertyName,
          resetAlarmMapping,
          m_ParentDataPoint);

        m_ParentDataPoint.AddActionProperty(ackAction);
      }
    }

    public override bool Initialize(RunCommand runCommand, RALROVO.SCADA.Shared.Plugins.IServerEnvironment serverEnvironment)
    {

      m_Source = m_ParentDataPoint.GetValueProperty("Source");
      m_Output = m_ParentDataPoint.GetValueProperty("Output");
      m_AlarmAcknowledge = m_ParentDataPoint.GetValueProperty(AlarmAcknowledgePropertyName);
      m_AlarmReset = m_ParentDataPoint.GetValueProperty(AlarmResetPropertyName);

      // A missing property returns failure, since LocalRun dereferences m_Source without a null
      // check.
      if (m_Source == null || m_Output == null || m_AlarmAcknowledge == null || m_AlarmReset == null) return false;

      // Besides presence, Source must read as Int64, Output as String, and both request properties
      // must accept Int64 writes.
      return m_Source.CanGetType(typeof(System.Int64)) && m_Output.CanGetType(typeof(System.String)) &&
             m_AlarmAcknowledge.CanSetType(typeof(System.Int64)) && m_AlarmReset.CanSetType(typeof(System.Int64));
    }

    /// <summary>
    /// One cycle. All edge checks compare against the m_Last* fields, which change only at the end
    /// of the method.
    /// </summary>
    public override LocalRunResult LocalRun(ILocalRunServices localRunServices)
    {
      LocalRunResult returnValue = new LocalRunResult();
      ValuePropertyAttributes sourceValueAttributes = default(ValuePropertyAttributes);
      // The captured quality goes to ValidMasks and Output unchanged. A negative Source throws
      // OverflowException in Convert.ToUInt64 before any write.
      ulong sourceValue = Convert.ToUInt64(this.m_Source.GetValue(ref sourceValueAttributes));

      bool alarmPresent;
      bool matchesOkState;
      bool matchFound;
      // Example: Source 0x0700 sets the memory check (0x0700 & 0x0400 = 0x0400) and the ack check
      // (0x0700 & 0x0200 = 0x0200).
      bool alarmMemPresent = ((sourceValue & ALARM_MEM_BIT_MASK) == ALARM_MEM_BIT_MASK);

      // Non-exact scan of the imported mappings, all fitting texts joined with ';'. The result is
      // empty if that property is absent or nothing fits.
      string outputValue = GetMappingString(sourceValue, false, false, out alarmPresent, AlarmStateImportedMappingsPropertyName, out matchesOkState, out matchFound);
      if (m_ParentDataPoint.GetValueProperty(ValidMasksPropertyName) != null)
      {
        m_ParentDataPoint.GetValueProperty(ValidMasksPropertyName).SetValue(outputValue, sourceValueAttributes, false);
      }

      // Exact first match in the configured table. Only on no match are the defaults scanned with
      // ValueFits. The alarm flags used below come from the last call made.
      outputValue = GetMappingString(sourceValue, true, true, out alarmPresent, AlarmStateMappingsPropertyName, out matchesOkState, out matchFound);
      if (matchFound == false)
      {
        outputValue = GetMappingString(sourceValue, false, false, out alarmPresent, DefaultAlarmStateMappings, out matchesOkState, out matchFound);
      }

      m_ParentDataPoint.GetValueProperty("Output").SetValue(outputValue, sourceValueAttributes, false);

      // Set when the Source quality contains the CommError flag.
      returnValue.CommErrorOnOutputProperty = (ValuePropertyAttributes.CommError == (sourceValueAttributes.Quality & ValuePropertyAttributes.CommError));

      if (alarmPresent)
      {
        // A new alarm after a cycle with the memory bit but no active alarm first resets that
        // memory state. m_ResetBlock is set beforehand, so the next OnAlarmReset call skips its
        // AlarmReset write. Raise itself is then called on every cycle the alarm stays.
        if (!m_LastAlarmActive && m_LastAlarmMemPresent)
        {
          m_ResetBlock = true;
          localRunServices.ResetAlarm_WillLockSyncLockForAlarmAndBlockAccess("Local run reset", "AlvoTixAlarmDpCore");
        }
        localRunServices.RaiseAlarm_WillLockSyncLockForAlarmAndBlockAccess(outputValue);
      }
      else
      {
        // A non-OK state without an alarm entry, or no match at all, raises once.
        // m_LastAlarmPresent then stays true, so following cycles cancel. Returning from an alarm
        // to OK cancels once.
        if (!m_LastAlarmPresent && !matchesOkState)
        {
          localRunServices.RaiseAlarm_WillLockSyncLockForAlarmAndBlockAccess(outputValue);
        }

        if (m_LastAlarmPresent)
        {
          localRunServices.CancelAlarm_WillLockSyncLockForAlarmAndBlockAccess(outputValue);
        }

        // Resets only when the 0x0400 bit falls. This is suppressed if OnAlarmReset has already
        // cleared m_LastAlarmMemPresent.
        if (!alarmMemPresent && m_LastAlarmMemPresent)
        {
          localRunServices.ResetAlarm_WillLockSyncLockForAlarmAndBlockAccess("Local run reset", "AlvoTixAlarmDpCore");
        }
      }

      // Rising edge of 0x0200 only, and never on the first cycle. For example, 0x0000 then 0x0200
      // acknowledges once; staying at 0x0200 does not repeat it.
      if ((sourceValue & ALARM_ACK_BIT_MASK) == ALARM_ACK_BIT_MASK)
      {
        if (!m_FirstRun && !m_LastAlarmAckPresent)
        {
          localRunServices.AcknowledgeAlarm_WillLockSyncLockForAlarmAndBlockAccess("Local run acknowledged", "Rt2AlarmDpCore");
        }
        m_LastAlarmAckPresent = true;
      }
      else
      {
        m_LastAlarmAckPresent = false;
      }

      m_LastAlarmMemPresent = alarmMemPresent;
      // Non-OK states count as present, while m_LastAlarmActive records only alarm entries for the
      // reset check above.
      m_LastAlarmPresent = alarmPresent || !matchesOkState;
      m_LastAlarmActive = alarmPresent;

      m_FirstRun = false;

      return returnValue;
    }

    /// <summary>
    /// Reads a StateMappings value by property name and delegates. It returns an empty string with
    /// false flags when the property or its table is missing. All exceptions are swallowed, leaving
    /// the flags as they were at the throw.
    /// </summary>
    private string GetMappingString(
      ulong sourceValue, bool stopOnFirstValid, bool exactMatch,
      out bool alarmPresent, string mappingPropertyName,
      out bool matchesOkState, out bool matchFound)
    {
      string mappedString = string.Empty;
      alarmPresent = false;
      matchesOkState = false;
      matchFound = false;

      try
      {
        DPValueProperty mappingValueProperty = m_ParentDataPoint.GetValueProperty(mappingPropertyName);

        if (mappingValueProperty != null)
        {
          StateMappings mappings = (StateMappings)mappingValueProperty.GetValue();
          if (mappings.Mappings != null)
          {
            mappedString = GetMappingString(sourceValue, stopOnFirstValid, exactMatch, out alarmPresent, mappings, out matchesOkState, out matchFound);
          }
        }
      }
      catch
      {
      }

      return mappedString;
    }

    /// <summary>
    /// Entries count in order when AndMask equals sourceValue, or when ValueFits accepts them with
    /// exactMatch false. stopOnFirstValid returns the first counted text, and only that entry can
    /// set alarmPresent. Otherwise every counted text is escaped and joined with ';', and any
    /// counted alarm entry sets alarmPresent.
    /// </summary>
    private string GetMappingString(
      ulong sourceValue, bool stopOnFirstValid, bool exactMatch,
      out bool alarmPresent, 
      StateMappings mappings,
      out bool matchesOkState,
      out bool matchFound)
    {
      string mappedString = string.Empty;
      alarmPresent = false;
      ulong okMask = 0;
      matchFound = false;

      if (mappings.Mappings != null)
      {
        int length = mappings.Mappings.Length;
        for (int i = 0; i < length; i++)
        {
          if ((!exactMatch && mappings.Mappings[i].ValueFits(sourceValue)) ||
              (mappings.Mappings[i].AndMask == sourceValue))
          {
            matchFound = true;
            okMask |= mappings.Mappings[i].AndMask;

            if (mappings.Mappings[i].AlarmState && !alarmPresent)
            {
              alarmPresent = true;
            }

            if (stopOnFirstValid)
            {
              mappedString = mappings.Mappings[i].Text;
              break;
            }
            else
            {
              if (mappedString != string.Empty)
              {
                mappedString += Rt2Alarm.ValidMasksSplitter;
              }

              mappedString += mappings.Mappings[i].Text.Escape(ValidMasksEscapeChar, ValidMasksSplitter);
            }
          }
        }
      }

      // True only if something matched and all matched entries have AndMask 0; under exact
      // matching this means Source was 0.
      matchesOkState = matchFound && okMask == 0;

      return mappedString;
    }


    /// <summary>
    /// Clears cached properties and the edge history, including a pending m_ResetBlock.
    /// </summary>
    public override void Stop()
    {
      ResetHelperFields();
    }

    /// <summary>
    /// Writes 1 to AlarmAcknowledge with NowAndGood attributes; Source is not touched.
    /// </summary>
    public override void OnAlarmAcknowledged()
    {
      if (m_AlarmAcknowledge != null)
      {
        m_AlarmAcknowledge.SetValue((long)REQ_TO_ACK_BIT_MASK, ValuePropertyAttributes.NowAndGood, false);
      }
    }

    /// <summary>
    /// While blocked, this call only clears the flag. Otherwise it writes 1 to AlarmReset and
    /// clears m_LastAlarmMemPresent, so the next LocalRun raises no reset for the old memory bit.
    /// Either way the block lasts for one call.
    /// </summary>
    public override void OnAlarmReset()
    {
      if (!m_ResetBlock)
      {
        if (m_AlarmReset != null)
        {
          m_AlarmReset.SetValue((long)REQ_TO_RES_BIT_MASK, ValuePropertyAttributes.NowAndGood, false);
          m_LastAlarmMemPresent = false;
        }
      }

      m_ResetBlock = false;
    }

    /// <summary>
    /// Output history values of type bool, long or double are converted to ulong and mapped to
    /// text. It tries configured and then imported mappings exactly, then the defaults with
    /// ValueFits, and stores UnknownValueString when nothing matches. All other history passes
    /// through unchanged.
    /// </summary>
    public override void AddHistoryValue<T>(DPValueProperty propertyWithHistory, ValuePropertyHistoryItem historyItem)
    {
      if ((typeof(T) == typeof(bool)) ||
        (typeof(T) == typeof(long)) ||
        (typeof(T) == typeof(double)))
      {
        if (propertyWithHistory != null && propertyWithHistory.Name == "Output")
        {
          bool alarmPresent;
          bool matchesOkState;
          bool matchFound;

          string outputValue = GetMappingString(Convert.ToUInt64(historyItem.Value), true, true, out alarmPresent, AlarmStateMappingsPropertyName, out matchesOkState, out matchFound);
          if (matchFound == false)
          {
            outputValue = GetMappingString(Convert.ToUInt64(historyItem.Value), true, true, out alarmPresent, AlarmStateImportedMappingsPropertyName, out matchesOkState, out matchFound);
            if (matchFound == false)
            {
              outputValue = GetMappingString(Convert.ToUInt64(historyItem.Value), false, false, out alarmPresent, DefaultAlarmStateMappings, out matchesOkState, out matchFound);
            }
          }

          historyItem.Value = matchFound ? outputValue : UnknownValueString;
          base.AddHistoryValue<string>(propertyWithHistory, historyItem);
          return;
        }
      }

      base.AddHistoryValue<T>(propertyWithHistory, historyItem);
    }

    public override string DefaultName
    {
      get { return "Rt2Alarm"; }
    }

  }

  [Serializable]
  public class Rt2AlarmDescription : RALROVO.SCADA.Shared.Plugins.DataPoints.DPCoreDescription
  {
    public Rt2AlarmDescription()
      : base("Rt2 Alarm")
    {
    }

    /// <summary>
    /// The first creation parameter must be the DataPoint; a different object gives a null parent,
    /// and an empty array throws IndexOutOfRangeException.
    /// </summary>
    public override DPCore CreateInstance(params object[] creationParameters)
    {
      return new Rt2Alarm(creationParameters[0] as DataPoint);
    }
  }
}
