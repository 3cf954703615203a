/*
 * Data point value property that holds one WeatherForecastValue, which is the only type it accepts
 * for get and set. Reads return a clone of the stored struct. A set stores a clone and raises the
 * property-changed notification when either the value or its attributes differ. It is neither a
 * server nor a definition property, and it serializes its value as the child object "v" after the
 * base content.
 */
using RALROVO.Core.Logging;
using RALROVO.SCADA.Shared.Data;
using RALROVO.SCADA.Shared.Plugins.DPProperties;
using System;
using RALROVO.Core.Persistence.Serialization;

namespace RALROVO.SCADA.Data.BasicDPProperties.ValueProperties
{
  [SerializationGuidAttribute("88C0F26C-F8BB-4D63-832F-CA6950CF3283")]
  public class WeatherForecastProperty : DPValueProperty
  {
    private static readonly Type[] m_SupportedGetTypes = new Type[] { typeof(WeatherForecastValue) };
    private static readonly Type[] m_SupportedSetTypes = new Type[] { typeof(WeatherForecastValue) };

    private WeatherForecastValue m_Value;

    /// <summary>
    /// Uses the name "???" when none is given.
    /// </summary>
    public WeatherForecastProperty(DataPoint parentDataPoint)
          : this("???", parentDataPoint)
    {
    }

    public WeatherForecastProperty(string name, DataPoint parentDataPoint)
          : base(name, String.Empty, parentDataPoint)
    {
    }

    public override bool IsServerProperty
    {
      get { return false; }

    }

    public override bool IsDefinitionProperty
    {
      get { return false; }
    }

    public override Type[] SupportedGetTypes
    {
      get { return m_SupportedGetTypes; }
    }

    public override Type[] SupportedSetTypes
    {
      get { return m_SupportedSetTypes; }
    }

    protected override object GetTypedValue_AlreadyLockedBySyncLockForDPPropertyAccess(Type t)
    {
      CheckGetValue(t);
      // Any requested type other than WeatherForecastValue ends in an ApplicationException.
      if (t == typeof(WeatherForecastValue))
        return m_Value.Clone();
      else
        throw new ApplicationException("Unexpected exception in GetTypedValue_AlreadyLockedBySyncLockForDPPropertyAccess.");
    }

    protected override void SetValue_AlreadyLockedBySyncLockForDPPropertyAccess(object value, ValuePropertyAttributes attributes, bool initOnly)
    {
      CheckSetValue(value);
      // Attribute changes are recorded first, so a set with an equal value but new attributes
      // still raises the notification.
      bool propChange = m_ValueAttributes_UseSetAndIndicateChangeForSets.SetAndIndicateChange(attributes, false);
      WeatherForecastValue v = (WeatherForecastValue)value;
      // Equality compares all five fields of the struct; for example, a differing LocalCorrection
      // alone counts as a change.
      if (m_Value != v)
      {
        propChange = true;
        m_Value = v.Clone();
      }
      if (propChange)
        LaunchDPPropertyChanged_MustBeCalledUnderSyncLockForDPPropertyAccess(initOnly);
    }

    protected override object GetValue_AlreadyLockedBySyncLockForDPPropertyAccess()
    {
      return m_Value.Clone();
    }

    /// <summary>
    /// Gets the default name of the item once serialized.
    /// </summary>
    public override string DefaultName { get { return "weatherForecastValueProp"; } }

    protected override void ReadContent_AlreadyLockedBySyncLockForDPPropertyAccess(IReader reader)
    {
      base.ReadContent_AlreadyLockedBySyncLockForDPPropertyAccess(reader);
      // Reads the value under the same namespace and name "v" that WriteContent writes, after the
      // base content, in the same order.
      m_Value = reader.ReadObject<WeatherForecastValue>("http://dev.jalmedor.eu/scada/basic-props", "v");
    }

    protected override void WriteContent_AlreadyLockedBySyncLockForDPPropertyAccess(IWriter writer)
    {
      base.WriteContent_AlreadyLockedBySyncLockForDPPropertyAccess(writer);
      writer.WriteObject("http://dev.jalmedor.eu/scada/basic-props", "v", m_Value);
    }
  }
}
