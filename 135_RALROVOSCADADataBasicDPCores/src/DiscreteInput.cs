/*
 * Turns an integer source into state text. Each run reads Source and picks the first configured
 * state mapping that fits the value. It writes that mapping's text to Output with the source's
 * attributes, records whether the source is non-zero, and raises or cancels the data point's alarm
 * from that mapping's alarm flag. CreateDefaultProperties seeds the Source, Mappings, Output and
 * SourceNonZero properties that Initialize and LocalRun later look up by name. The static mapping
 * lookup is also called by the discrete output core, and numeric history of Output is rewritten to
 * the same text.
 */
using System;
using RALROVO.Core.Extensions;
using RALROVO.SCADA.Shared.Data;
using RALROVO.Core.Persistence.Serialization;
using RALROVO.SCADA.Data.BasicDPProperties.ValueProperties;
using RALROVO.SCADA.Shared.Events;
using RALROVO.Core.Access.Authentication;
using RALROVO.Core.Access.Domain;
using RALROVO.SCADA.Shared.Plugins;
using RALROVO.SCADA.Shared.Plugins.DataPoints;
using RALROVO.SCADA.Shared.Runtime;
using RALROVO.SCADA.Shared.History;

namespace RALROVO.SCADA.Data.BasicDPCores
{
  [SerializationGuidAttribute("2F04D90C-EE95-4cb6-B945-146E33021945")]
  public class DiscreteInput : DPCore
  {
    /// <summary>
    /// GetMappedStateString looks this name up on whatever data point it is given, including a
    /// discrete output's, so the lookup and the stored property must use the same string.
    /// </summary>
    public const string MappingsPropertyName = "Mappings";
    public const string SourceIsNonZeroPropertyName = "SourceNonZero";


    public DiscreteInput(DataPoint parentDataPoint)
      : base(parentDataPoint)
    {
    }

    public override void CreateDefaultProperties(PropertyTypeSelector propertySelection)
    {
      // Only the value bit of the selection creates anything; other selector bits leave this
      // core's properties untouched.
      if ((propertySelection & PropertyTypeSelector.Value) != 0)
      {
        m_ParentDataPoint.AddValueProperty(new Int64ValueProperty("Source", string.Empty, m_ParentDataPoint));
        StateMappingValueProperty mappings = new StateMappingValueProperty(MappingsPropertyName, string.Empty, m_ParentDataPoint);
        m_ParentDataPoint.AddValueProperty(mappings);
        // The default table has two entries: OFF with AndMask 0 and ON with AndMask 1, neither an
        // alarm state. Lookups stop at the first fitting entry, so entry order decides which text
        // wins when both fit.
        StateMappings mappingsValue = new StateMappings();
        mappingsValue.Mappings = new StateMapping[2];
        mappingsValue.Mappings[0].AlarmState = false;
        mappingsValue.Mappings[0].AndMask = 0;
        mappingsValue.Mappings[0].NopMask = 0;
        mappingsValue.Mappings[0].Text = "OFF";
        mappingsValue.Mappings[1].AlarmState = false;
        mappingsValue.Mappings[1].AndMask = 1;
        mappingsValue.Mappings[1].NopMask = 0;
        mappingsValue.Mappings[1].Text = "ON";
        mappings.SetValue(mappingsValue, ValuePropertyAttributes.NowAndGood, false);

        m_ParentDataPoint.AddValueProperty(new StringValueProperty("Output", string.Empty, m_ParentDataPoint));

        // This property is optional at run time, because LocalRun writes it only if it can still
        // be found.
        m_ParentDataPoint.AddValueProperty(new Int64ValueProperty(SourceIsNonZeroPropertyName, string.Empty, m_ParentDataPoint));
      }
    }

    private DPValueProperty m_Source;
    private DPValueProperty m_Output;

    public override bool Initialize(RunCommand runCommand, IServerEnvironment serverEnvironment)
    {
      m_Source = m_ParentDataPoint.GetValueProperty("Source");
      m_Output = m_ParentDataPoint.GetValueProperty("Output");

      return m_Source == null || m_Output == null || m_Source.CanGetType(typeof(Int64)) && m_Output.CanGetType(typeof(string));
    }

    public override LocalRunResult LocalRun(ILocalRunServices localRunServices)
    {
      LocalRunResult retVal;
      bool alarmPresent;
      ValuePropertyAttributes vqt;
      // The Int64 source is reinterpreted as unsigned, so a negative value keeps its bit pattern
      // instead of becoming its magnitude; for example, -1 becomes all 64 bits set. vqt carries
      // the source's attributes to every property written below.
      var value = (ulong)Convert.ToInt64(m_Source.GetValue(out vqt));
      // Passing true returns the first fitting mapping, so alarmPresent reflects only that
      // mapping's alarm flag.
      string stateString = GetMappedStateString(value, out alarmPresent, m_ParentDataPoint, true);

      DPValueProperty sourceNonZero = null;
      if ((sourceNonZero = m_ParentDataPoint.GetValueProperty(SourceIsNonZeroPropertyName)) != null)
        sourceNonZero.SetValue(value == 0 ? 0 : 1, vqt, false);

      // An alarm call is made on every run, raising or cancelling with the current state text.
      if (alarmPresent)
      {
        localRunServices.RaiseAlarm_WillLockSyncLockForAlarmAndBlockAccess(stateString);
      }
      else
      {
        localRunServices.CancelAlarm_WillLockSyncLockForAlarmAndBlockAccess(stateString);
      }

      m_ParentDataPoint.GetValueProperty("Output").SetValue(stateString, vqt, false);
      // A communication failure is reported whenever the source quality has the COMMFAIL bit set,
      // whatever the mapping result.
      retVal.CommErrorOnOutputProperty = (vqt.Quality & ValueQuality.COMMFAIL) == ValueQuality.COMMFAIL;
      return retVal;
    }

    /// <summary>
    /// Scans the mapping table in order. It returns an empty string with no alarm when the Mappings
    /// property is missing, its array is null or no entry fits. With onlyFirstValid false, it joins
    /// every fitting text with ", " and sets alarmPresent if any of them is an alarm state; for
    /// example, fitting entries A and B give "A, B".
    /// </summary>
    internal static string GetMappedStateString(ulong sourceValue, out bool alarmPresent, DataPoint parentDataPoint, bool onlyFirstValid)
    {
      string retVal = string.Empty;

      if (parentDataPoint.GetValueProperty(MappingsPropertyName) != null)
      {
        StateMappings mappings = (StateMappings)parentDataPoint.GetValueProperty(MappingsPropertyName).GetValue();
        alarmPresent = false;

        if (mappings.Mappings != null)
          for (int i = 0, c = mappings.Mappings.Length; i < c; i++)
            if (mappings.Mappings[i].ValueFits(sourceValue))
            {
              if (mappings.Mappings[i].AlarmState && !alarmPresent)
                alarmPresent = true;

              if (onlyFirstValid)
                return mappings.Mappings[i].Text;

              if (retVal != string.Empty)
                retVal += ", ";

              retVal += mappings.Mappings[i].Text;
            }
      }
      else
        alarmPresent = false;

      return retVal;
    }
    public override void AddHistoryValue<T>(DPValueProperty propertyWithHistory, ValuePropertyHistoryItem historyItem)
    {
      if (typeof(T) == typeof(bool) ||
        typeof(T) == typeof(long) ||
        typeof(T) == typeof(double))
      {
        // Only numeric history of Output is converted: the stored raw number becomes the first
        // fitting mapping's text and is kept as string history. A bool converts to 0 or 1 first,
        // and all other history passes through unchanged.
        if (propertyWithHistory != null && propertyWithHistory.Name == "Output")
        {
          bool b;
          historyItem.Value = GetMappedStateString(Convert.ToUInt64(historyItem.Value), out b, m_ParentDataPoint, true);
          base.AddHistoryValue<string>(propertyWithHistory, historyItem);
          return;
        }
      }
      base.AddHistoryValue<T>(propertyWithHistory, historyItem);
    }

    public override string DefaultName
    {
      get { return "discreteInput"; }
    }
  }

  public class DiscreteInputDescription : DPCoreDescription
  {
    public DiscreteInputDescription()
      : base("Discrete input")
    { }

    public override DPCore CreateInstance(params object[] creationParameters)
    {
      // The owning DataPoint must be the first creation parameter; any other object yields a core
      // whose parent is null.
      return new DiscreteInput(creationParameters[0] as DataPoint);
    }
  }
}
