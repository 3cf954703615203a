/*
 * Passes a string value through a data point and sets the data point's alarm state from it.
 * CreateDefaultProperties adds the Source, AlarmStrings and Output string properties, and
 * Initialize caches Source and Output. Each LocalRun then copies Source to Output with the
 * source's attributes and raises or cancels the alarm using the AlarmStrings property. It also
 * reports a communication error taken from the source quality.
 */
using RALROVO.Core;
using RALROVO.Core.Access.Authentication;
using RALROVO.Core.Extensions.Reflection;
using RALROVO.Core.Persistence;
using RALROVO.Core.Persistence.Serialization;

using RALROVO.SCADA.Shared;
using RALROVO.SCADA.Shared.Data;
using RALROVO.SCADA.Shared.Data.Hardware;
using RALROVO.SCADA.Shared.Derivates;
using RALROVO.SCADA.Shared.Events;
using RALROVO.SCADA.Shared.Plugins;
using RALROVO.SCADA.Shared.Plugins.DataPoints;
using RALROVO.SCADA.Shared.Runtime;

using RALROVO.SCADA.Data.BasicDPProperties.ActionProperties;
using RALROVO.SCADA.Data.BasicDPProperties.ValueProperties;

namespace RALROVO.SCADA.Data.BasicDPCores
{
  [SerializationGuid("8F715691-F7D9-4007-8852-EA4F38EA9411")]
  public class StringInput : DPCore
  {
    //-------------------------------------------------------------

    public const string AlarmStringsPropertyName = "AlarmStrings";

    //-------------------------------------------------------------

    private DPValueProperty m_Source;
    private DPValueProperty m_Output;

    //-------------------------------------------------------------

    public StringInput(DataPoint parentDataPoint)
      : base(parentDataPoint)
    { }

    //-------------------------------------------------------------

    public override void CreateDefaultProperties(PropertyTypeSelector propertySelection)
    {
      // Value properties are created only when the selector contains the Values flag; this core
      // adds no other kind of property.
      if ((propertySelection & PropertyTypeSelector.Values) == PropertyTypeSelector.Values)
      {
        m_ParentDataPoint.AddValueProperty(new StringValueProperty("Source", string.Empty, m_ParentDataPoint));
        // The alarm list gets the same empty initial text as the two plain string properties.
        AlarmStringsValueProperty alarmStrings = new AlarmStringsValueProperty(AlarmStringsPropertyName, string.Empty, m_ParentDataPoint);
        m_ParentDataPoint.AddValueProperty(alarmStrings);
        m_ParentDataPoint.AddValueProperty(new StringValueProperty("Output", string.Empty, m_ParentDataPoint));
      }
    }

    public override bool Initialize(RunCommand runCommand, IServerEnvironment serverEnvironment)
    {
      m_Source = m_ParentDataPoint.GetValueProperty("Source");
      m_Output = m_ParentDataPoint.GetValueProperty("Output");

      // A missing Source or Output still counts as a successful initialization; only when both
      // exist must each be readable as a string.
      return m_Source == null || m_Output == null || (m_Source.CanGetType(typeof(string)) && m_Output.CanGetType(typeof(string)));
    }

    public override LocalRunResult LocalRun(ILocalRunServices localRunServices)
    {
      LocalRunResult localRunResult;

      // This matches the lenient Initialize: a data point without Source or Output does nothing on
      // each run and reports no communication error.
      if (m_Source == null || m_Output == null)
      {
        localRunResult.CommErrorOnOutputProperty = false;
        return localRunResult;
      }

      ValuePropertyAttributes attributes;

      string currValue = m_Source.GetTypedValue<string>(out attributes);

      // The alarm list is looked up again on every run instead of being cached, and a missing or
      // differently typed property skips alarm handling entirely.
      AlarmStringsValueProperty alarmStringsProperty = m_ParentDataPoint.GetValueProperty(AlarmStringsPropertyName) as AlarmStringsValueProperty;

      if (alarmStringsProperty != null)
      {
        if (alarmStringsProperty.GetTypedValue<AlarmStrings>().IsAlarm(currValue))
        {
          // The current string itself becomes the alarm text, both when raising and when
          // cancelling.
          localRunServices.RaiseAlarm_WillLockSyncLockForAlarmAndBlockAccess(currValue);
        }
        else
        {
          localRunServices.CancelAlarm_WillLockSyncLockForAlarmAndBlockAccess(currValue);
        }
      }

      // Output receives the source value together with the source's timestamp and quality, so a
      // bad source quality is carried over to the output.
      m_ParentDataPoint.GetValueProperty("Output").SetValue(currValue, attributes, false);
      localRunResult.CommErrorOnOutputProperty = (attributes.Quality & ValuePropertyQualities.CommError) == ValuePropertyQualities.CommError;

      return localRunResult;
    }

    //-------------------------------------------------------------

    public override string DefaultName
    {
      get { return "stringInput"; }
    }

    //-------------------------------------------------------------
  }
}
