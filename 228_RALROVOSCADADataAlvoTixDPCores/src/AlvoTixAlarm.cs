/*
 * Turns a 64-bit status word read from the Source property into alarm text and alarm-server calls,
 * once per LocalRun cycle. Initialize caches Source and Output and must succeed before LocalRun
 * runs. LocalRun reads Source and writes the texts of all fitting imported mappings to ValidMasks.
 * It then resolves Output through the configured AlarmStateMappings, falling back to the built-in
 * defaults, and raises, cancels, resets or acknowledges the alarm by comparing the new bits with
 * fields kept from the previous cycle. OnAlarmAcknowledged and OnAlarmReset write request values
 * back into Source, AddHistoryValue stores Output history as mapped text, and Stop clears the kept
 * state.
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
  [RALROVO.Core.Persistence.Serialization.SerializationGuid("D316D6A3-0F5C-4E01-BC0D-E6DF9B34A05D")]
  public class AlvoTixAlarm : DPCore
  {
    public const string ValidMasksPropertyName = "ValidMasks";
    public const string ValidMasksSplitter = ";";
    public const char ValidMasksEscapeChar = '\\';

    /// <summary>
    /// 0x0001 and 0x0002 are request values written into Source by the ACK/RESET actions and by
    /// OnAlarmAcknowledged/OnAlarmReset. 0x0100, 0x0200 and 0x0400 are status bits read from
    /// Source. ALARM_OK_BIT_MASK is zero, so OR-ing it into a mask changes nothing.
    /// </summary>
    public const ulong REQ_TO_ACK_BIT_MASK = 0x0001;
    public const ulong REQ_TO_RES_BIT_MASK = 0x0002;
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
    /// Initial value of AlarmStateMappings, and the last fallback in LocalRun and AddHistoryValue.
    /// The second arguments are complements, e.g. ~(0x0100 | 0x0000) = 0xFFFFFFFFFFFFFEFF. Only the
    /// ACTIVE entry passes true as its last argument. The field is static and not readonly, so a
    /// change to it is seen by every instance.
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
    /// Cached by Initialize and null again after Stop; OnAlarmAcknowledged and OnAlarmReset do
    /// nothing to Source while m_Source is null.
    /// </summary>
    private DPValueProperty m_Source = null;
    private DPValueProperty m_Output = null;
    private DPValueProperty m_ValidMasks = null;

    private AlarmState m_LastAlarmState = AlarmState.NotSet;
    /// <summary>
    /// Previous-cycle values that LocalRun compares against to find edges. m_LastAlarmPresent is
    /// true after a cycle with an alarm entry or a non-OK state. m_LastAlarmAckPresent mirrors the
    /// 0x0200 bit and m_LastAlarmMemPresent the 0x0400 bit, which OnAlarmReset also clears.
    /// </summary>
    private bool m_LastAlarmPresent = false;
    private bool m_LastAlarmAckPresent = false;
    private volatile bool m_LastAlarmMemPresent = false;

    /// <summary>
    /// True until the first LocalRun finishes; an ack bit already set on that first cycle is
    /// recorded but does not acknowledge.
    /// </summary>
    private bool m_FirstRun = true;

    public AlvoTixAlarm(DataPoint parentDataPoint) : base(parentDataPoint)
    {
      ResetHelperFields();
    }

    /// <summary>
    /// Called from the constructor and Stop, so after Stop the cached properties stay null until
    /// the next Initialize, and the first-run rule applies again.
    /// </summary>
    private void ResetHelperFields()
    {
      m_Source = null;
      m_Output = null;
      m_ValidMasks = null;
      m_LastAlarmState = AlarmState.NotSet;
      m_LastAlarmPresent = false;
      m_LastAlarmAckPresent = false;
      m_LastAlarmMemPresent = false;

      m_FirstRun = true;
    }

    public override void CreateDefaultProperties(PropertyTypeSelector propertySelection)
    {
      this.CreateDefaultProperties(propertySelection, false);
    }

    /// <summary>
    /// Value properties are created only when the selector contains SelectValueProperties, and
    /// action properties only when it contains SelectActionProperties; a selector with both flags
    /// creates both groups. AlarmStateMappings starts as DefaultAlarmStateMappings and ValidMasks
    /// as an empty string.
    /// </summary>
    public void CreateDefaultProperties(PropertyTypeSelector propertySelection, bool memoryIsAlarmState)
    {
      if ((propertySelection & PropertyTypeSelector.SelectValueProperties) ==
          PropertyTypeSelector.SelectValueProperties)
      {
        m_ParentDataPoint.AddValueProperty(new Int64ValueProperty("Source", string.Empty, m_ParentDataPoint));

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
        CreateDefaultActionProperties(ACTION_ACK_STRING, ACTION_RESET_STRING);
      }
    }

    /// <summary>
    /// Adds two actions that apply a mask to Source: one with AndMask 0x0001 (ack request) and one
    /// with 0x0002 (reset request), each labelled with the given string. The same local is refilled
    /// for the second action.
    /// </summary>
    public void CreateDefaultActionProperties(string ackString, string rstString)
    {
      StateMapping ackAlarmMapping;
      ackAlarmMapping.AlarmState = false;
      ackAlarmMapping.AndMask = REQ_TO_ACK_BIT_MASK;
      ackAlarmMapping.NopMask = ALARM_OK_BIT_MASK;
      ackAlarmMapping.Text = ackString;

      MaskValueActionProperty ackAction = new MaskValueActionProperty(
        ackAlarmMapping.Text,
        "Source",
        ackAlarmMapping,
        m_ParentDataPoint);

      m_ParentDataPoint.AddActionProperty(ackAction);

      ackAlarmMapping.AlarmState = false;
      ackAlarmMapping.AndMask = REQ_TO_RES_BIT_MASK;
      ackAlarmMapping.NopMask = ALARM_OK_BIT_MASK;
      ackAlarmMapping.Text = rstString;

      ackAction = new MaskValueActionProperty(
        ackAlarmMapping.Text,
        "Source",
        ackAlarmMapping,
        m_ParentDataPoint);

      m_ParentDataPoint.AddActionProperty(ackAction);
    }

    public override bool Initialize(RunCommand runCommand, RALROVO.SCADA.Shared.Plugins.IServerEnvironment serverEnvironment)
    {

      m_Source = m_ParentDataPoint.GetValueProperty("Source");
      m_Output = m_ParentDataPoint.GetValueProperty("Output");

      // Failure is returned when Source or Output is missing. LocalRun reads m_Source without
      // a null check.
      if (m_Source == null || m_Output == null) return false;

      // Even when both properties exist, initialization fails unless Source can be read as Int64
      // and Output as String.
      return m_Source.CanGetType(typeof(System.Int64)) && m_Output.CanGetType(typeof(System.String));
    }

    /// <summary>
    /// One evaluation cycle. Edges are found against the m_Last* fields, which are only updated at
    /// the end, so every decision in the middle sees the previous cycle's values.
    /// </summary>
    public override LocalRunResult LocalRun(ILocalRunServices localRunServices)
    {
      LocalRunResult returnValue = new LocalRunResult();
      ValuePropertyAttributes sourceValueAttributes = default(ValuePropertyAttributes);
      // The Source quality attributes captured here are copied to ValidMasks and Output. A
      // negative Source makes Convert.ToUInt64 throw OverflowException before anything is written.
      ulong sourceValue = Convert.ToUInt64(this.m_Source.GetValue(ref sourceValueAttributes));

      bool alarmPresent;
      bool matchesOkState;
      bool matchFound;
      // Example: Source 0x0600 gives 0x0600 & 0x0400 = 0x0400, so the memory bit is set; 0x0600 &
      // 0x0200 = 0x0200 also passes the acknowledge check below.
      bool alarmMemPresent = ((sourceValue & ALARM_MEM_BIT_MASK) == ALARM_MEM_BIT_MASK);

      // ValidMasks gets every fitting imported entry joined with ';'. It gets an empty string when
      // that property is missing or unreadable, or when nothing fits. The flags from this call are
      // overwritten next.
      string outputValue = GetMappingString(sourceValue, false, false, out alarmPresent, AlarmStateImportedMappingsPropertyName, out matchesOkState, out matchFound);
      if (m_ParentDataPoint.GetValueProperty(ValidMasksPropertyName) != null)
      {
        m_ParentDataPoint.GetValueProperty(ValidMasksPropertyName).SetValue(outputValue, sourceValueAttributes, false);
      }

      // Output takes the first configured entry whose AndMask equals Source exactly. Only when
      // none does are the defaults searched with ValueFits, joining all fitting texts.
      // alarmPresent and matchesOkState come from whichever call ran last.
      outputValue = GetMappingString(sourceValue, true, true, out alarmPresent, AlarmStateMappingsPropertyName, out matchesOkState, out matchFound);
      if (matchFound == false)
      {
        outputValue = GetMappingString(sourceValue, false, false, out alarmPresent, DefaultAlarmStateMappings, out matchesOkState, out matchFound);
      }

      m_ParentDataPoint.GetValueProperty("Output").SetValue(outputValue, sourceValueAttributes, false);

      returnValue.CommErrorOnOutputProperty = (ValuePropertyAttributes.CommError == (sourceValueAttributes.Quality & ValuePropertyAttributes.CommError));

      // Raise is called on every cycle while an alarm entry matches, not only on the first.
      if (alarmPresent)
      {
        localRunServices.RaiseAlarm_WillLockSyncLockForAlarmAndBlockAccess(outputValue);
      }
      else
      {
        // A non-OK state without an alarm entry raises once. That includes no match at all, with
        // empty text, since matchesOkState is then false. It sets m_LastAlarmPresent, so the next
        // cycles cancel instead. Going from an alarm to OK cancels once, because
        // m_LastAlarmPresent then turns false.
        if (!m_LastAlarmPresent && !matchesOkState)
        {
          localRunServices.RaiseAlarm_WillLockSyncLockForAlarmAndBlockAccess(outputValue);
        }

        if (m_LastAlarmPresent)
        {
          localRunServices.CancelAlarm_WillLockSyncLockForAlarmAndBlockAccess(outputValue);
        }

        // Reset only on the falling edge of 0x0400. After OnAlarmReset has cleared
        // m_LastAlarmMemPresent, this edge is not seen.
        if (!alarmMemPresent && m_LastAlarmMemPresent)
        {
          localRunServices.ResetAlarm_WillLockSyncLockForAlarmAndBlockAccess("Local run reset", "AlvoTixAlarmDpCore");
        }
      }

      // Acknowledge only on a rising edge of 0x0200 after the first cycle. For example, 0x0100
      // followed by 0x0300 acknowledges once, but 0x0300 already present on the first cycle does
      // not.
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
      // Non-OK states count as present here; the raise-once/cancel behaviour above depends on it.
      m_LastAlarmPresent = alarmPresent || !matchesOkState;

      m_FirstRun = false;

      return returnValue;
    }

    /// <summary>
    /// Looks up a StateMappings property by name and hands its table to the other overload. A
    /// missing property or null Mappings returns an empty string with all outputs false. Any
    /// exception, such as a value that is not a StateMappings, is swallowed, and the outputs keep
    /// whatever they held when it was thrown.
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
    /// Scans entries in order. An entry counts when its AndMask equals sourceValue, or, with
    /// exactMatch false, when ValueFits accepts it. With stopOnFirstValid the first counted text is
    /// returned and only that entry decides alarmPresent. Otherwise all counted texts are escaped
    /// and joined with ';', and any counted entry with AlarmState sets alarmPresent.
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
                mappedString += ValidMasksSplitter;
              }

              mappedString += mappings.Mappings[i].Text.Escape(ValidMasksEscapeChar, ValidMasksSplitter);
            }
          }
        }
      }

      // OK needs at least one counted entry, and every counted entry must have AndMask 0. Under
      // exact matching that holds only for Source 0. An empty table gives false.
      matchesOkState = matchFound && okMask == 0;

      return mappedString;
    }


    public override void Stop()
    {
      ResetHelperFields();
    }

    /// <summary>
    /// Writes 1 to Source with NowAndGood attributes, replacing the whole status word rather than
    /// setting one bit.
    /// </summary>
    public override void OnAlarmAcknowledged()
    {
      if (m_Source != null)
      {
        m_Source.SetValue((long)REQ_TO_ACK_BIT_MASK, ValuePropertyAttributes.NowAndGood, false);
      }
    }

    /// <summary>
    /// Writes 2 to Source and clears m_LastAlarmMemPresent, so the next LocalRun sees no falling
    /// memory edge from the old value.
    /// </summary>
    public override void OnAlarmReset()
    {
      if (m_Source != null)
      {
        m_Source.SetValue((long)REQ_TO_RES_BIT_MASK, ValuePropertyAttributes.NowAndGood, false);
        m_LastAlarmMemPresent = false;
      }
    }

    /// <summary>
    /// Output history arriving as bool, long or double is converted to ulong (true becomes 1) and
    /// stored as text. It tries configured and then imported mappings with exact matching, then the
    /// defaults with ValueFits, and stores UnknownValueString when none matches. Other types and
    /// properties pass through unchanged.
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
      get { return "alvoTixAlarm"; }
    }

  }

  [Serializable]
  public class AlvoTixAlarmDescription : RALROVO.SCADA.Shared.Plugins.DataPoints.DPCoreDescription
  {
    public AlvoTixAlarmDescription()
      : base("AlvoTix Alarm")
    {
    }

    /// <summary>
    /// Expects the DataPoint as the first creation parameter; any other object yields a null
    /// parent, and an empty array throws IndexOutOfRangeException.
    /// </summary>
    public override DPCore CreateInstance(params object[] creationParameters)
    {
      return new AlvoTixAlarm(creationParameters[0] as DataPoint);
    }
  }
}
