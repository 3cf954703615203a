/*
 * Scales a measured analog value into real units and feeds the result to the shared analog alarm
 * evaluation. CreateDefaultProperties builds the double and bool parameter properties from
 * parallel name and default arrays, plus a standard visuals property. Initialize caches references
 * to these properties by name and checks their types. Each LocalRun reads Source and the four
 * range properties, writes the transformed value to Output and returns the alarm evaluation's
 * result. The constructor and Stop clear every cached reference, so Initialize has to run before
 * LocalRun.
 */
using System;
using RALROVO.Core.Extensions;
using RALROVO.SCADA.Shared.Data;
using RALROVO.SCADA.Shared.Runtime;
using RALROVO.Core.Persistence.Serialization;
using RALROVO.SCADA.Data.BasicDPProperties.ValueProperties;
using RALROVO.SCADA.Shared.Plugins.DataPoints;

namespace RALROVO.SCADA.Data.BasicDPCores
{
  [SerializationGuidAttribute("0D8C784C-E7C6-40f9-9833-10D91631526D")]
  public class LinearAnalogInput : DPCore
  {
    public const string LowMeasuredPropertyName = "LMeas";
    public const string HighMeasuredPropertyName = "HMeas";
    public const string LowRealPropertyName = "LReal";
    public const string HighRealPropertyName = "HReal";
    public const string LowAlarmLimitPropertyName = "LAlr";
    public const string HighAlarmLimitPropertyName = "HAlr";
    public const string LowAlarmLimitActivePropertyName = "LAlrAct";
    public const string HighAlarmLimitActivetPropertyName = "HAlrAct";
    public const string HysteresisParamPropertyName = "HystParam";


    /// <summary>
    /// Cached property references, set by Initialize and null before it and after Stop.
    /// </summary>
    private DPValueProperty m_Source;
    private DPValueProperty m_LoMeas;
    private DPValueProperty m_HiMeas;
    private DPValueProperty m_LoReal;
    private DPValueProperty m_HiReal;
    private DPValueProperty m_LoAlr;
    private DPValueProperty m_HiAlr;
    private DPValueProperty m_LAlrAct;
    private DPValueProperty m_HAlrAct;
    private DPValueProperty m_HystParm;
    private DPValueProperty m_Output;
    private StandardVisualPropertiesValueProperty m_StandardVisuals;

    /// <summary>
    /// Parallel to DoubleDefaultValues: entry i of each array belongs together, so both must keep
    /// the same length (nine) and order.
    /// </summary>
    public static readonly string[] DoublePropertyNames = new string[] { "Source", LowMeasuredPropertyName, HighMeasuredPropertyName,
      LowRealPropertyName, HighRealPropertyName, LowAlarmLimitPropertyName, HighAlarmLimitPropertyName, HysteresisParamPropertyName, "Output"  };

    /// <summary>
    /// Defaults give a measured range of 0 to 1, a real range of 0 to 1 and a hysteresis parameter
    /// of 1. Source, both alarm limits and Output default to zero.
    /// </summary>
    public static readonly double[] DoubleDefaultValues = new double[] { 0.0, 0.0, 1.0, 0.0, 1.0, 0.0, 0.0, 1.0, 0.0 };

    public static readonly string[] BoolPropertyNames = new string[] { LowAlarmLimitActivePropertyName, HighAlarmLimitActivetPropertyName };
    /// <summary>
    /// A new bool array is all false, so both limit activation flags start inactive.
    /// </summary>
    public static readonly bool[] BoolDefaultValues = new bool[2];

    public LinearAnalogInput(DataPoint parentDataPoint)
      : base(parentDataPoint)
    {
      ResetHelperFields();
    }

    private void ResetHelperFields()
    {

      m_Source = null;
      m_LoMeas = null;
      m_HiMeas = null;
      m_LoReal = null;
      m_HiReal = null;
      m_LoAlr = null;
      m_HiAlr = null;
      m_LAlrAct = null;
      m_HAlrAct = null;
      m_HystParm = null;
      m_Output = null;
      m_StandardVisuals = null;
    }

    public override void CreateDefaultProperties(PropertyTypeSelector propertySelection)
    {
      if ((propertySelection & PropertyTypeSelector.Value) != 0)
      {
        int i, c;
        for (i = 0, c = DoublePropertyNames.Length; i < c; i++)
        {
          DoubleValueProperty dvp = new DoubleValueProperty(DoublePropertyNames[i], string.Empty, m_ParentDataPoint);
          dvp.SetValue(DoubleDefaultValues[i], ValuePropertyAttributes.NowAndGood, false);
          m_ParentDataPoint.AddValueProperty(dvp);
        }

        for (i = 0, c = BoolPropertyNames.Length; i < c; i++)
        {
          BoolValueProperty bvp = new BoolValueProperty(BoolPropertyNames[i], string.Empty, m_ParentDataPoint);
          bvp.SetValue(BoolDefaultValues[i], ValuePropertyAttributes.NowAndGood, false);
          m_ParentDataPoint.AddValueProperty(bvp);
        }

        StandardVisualPropertiesValueProperty visualPropertiesProperty = new StandardVisualPropertiesValueProperty("StdVis_V1", m_ParentDataPoint);
        visualPropertiesProperty.SetValue(StandardVisualPropertiesValue.Empty, ValuePropertyAttributes.NowAndGood, false);
        m_ParentDataPoint.AddValueProperty(visualPropertiesProperty);
      }
    }

    public override bool Initialize(RALROVO.SCADA.Shared.Data.RunCommand runCommand, RALROVO.SCADA.Shared.Plugins.IServerEnvironment serverEnvironment)
    {
      m_Source = m_ParentDataPoint.GetValueProperty("Source");
      m_LoMeas = m_ParentDataPoint.GetValueProperty(LowMeasuredPropertyName);
      m_HiMeas = m_ParentDataPoint.GetValueProperty(HighMeasuredPropertyName);
      m_LoReal = m_ParentDataPoint.GetValueProperty(LowRealPropertyName);
      m_HiReal = m_ParentDataPoint.GetValueProperty(HighRealPropertyName);
      m_LoAlr = m_ParentDataPoint.GetValueProperty(LowAlarmLimitPropertyName);
      m_HiAlr = m_ParentDataPoint.GetValueProperty(HighAlarmLimitPropertyName);
      m_HystParm = m_ParentDataPoint.GetValueProperty(HysteresisParamPropertyName);
      m_Output = m_ParentDataPoint.GetValueProperty("Output");
      m_LAlrAct = m_ParentDataPoint.GetValueProperty(LowAlarmLimitActivePropertyName);
      m_HAlrAct = m_ParentDataPoint.GetValueProperty(HighAlarmLimitActivetPropertyName);
      // The visuals and hysteresis references are fetched but not required by the check below. The
      // cast yields null if the property has another type.
      m_StandardVisuals = m_ParentDataPoint.GetValueProperty("StdVis_V1") as StandardVisualPropertiesValueProperty;

      // Returns false when any of the ten required properties is missing: Source, the four range
      // values, the two limits, Output and the two flags.
      if (m_Source != null && m_LoMeas != null && m_HiMeas != null &&
        m_LoReal != null && m_HiReal != null && m_LoAlr != null && m_HiAlr != null &&
        m_Output != null && m_LAlrAct != null && m_HAlrAct != null)
      {
        Type tDoubles = typeof(double);
        Type tBools = typeof(bool);

        // The type check covers the seven double inputs and the two bool flags; Output's type is
        // not checked.
        return m_Source.CanGetType(tDoubles) && m_LoMeas.CanGetType(tDoubles) && m_HiMeas.CanGetType(tDoubles) &&
          m_LoReal.CanGetType(tDoubles) && m_HiReal.CanGetType(tDoubles) && m_LoAlr.CanGetType(tDoubles) &&
          m_HiAlr.CanGetType(tDoubles) && m_LAlrAct.CanGetType(tBools) && m_HAlrAct.CanGetType(tBools);
      }
      else
        return false;
    }

    /// <summary>
    /// Reads the four range properties on every call, so edits to a range take effect on the next
    /// run. The value is converted to double first, and LocalRun unboxes the boxed result as
    /// double.
    /// </summary>
    private object ExecuteTransformation(object value)
    {
      return DoubleValueProperty.ComputeLinearTransformation(
        Convert.ToDouble(value), m_LoMeas.GetTypedValue<double>(),
        m_HiMeas.GetTypedValue<double>(), m_LoReal.GetTypedValue<double>(),
        m_HiReal.GetTypedValue<double>());
    }

    /// <summary>
    /// Writes the scaled source to Output with the source's attributes and raises the alarm while
    /// an active limit is crossed, as the time-span input (279) does with its limits.
    /// </summary>
    public override LocalRunResult LocalRun(ILocalRunServices localRunServices)
    {
      // The source's attributes are passed on to Output, so the source's quality and timestamp
      // show on the scaled value.
      double value = (double)ExecuteTransformation(m_Source.GetTypedValue<double>(out ValuePropertyAttributes attributes));
      m_Output.SetValue(value, attributes, false);
      return AnalogAlarms.Evaluate(localRunServices, this, value, attributes, m_Output, m_LoAlr, m_HiAlr, m_LAlrAct, m_HAlrAct);
    }

    public override void Stop()
    {
      // After this, the cached references are null until Initialize runs again.
      ResetHelperFields();
    }

    public override string DefaultName
    {
      get { return "linearAnalogInput"; }
    }
  }

  public class LinearAnalogInputDescription : DPCoreDescription
  {
    public LinearAnalogInputDescription()
      : base("Linear analog input")
    { }

    public override DPCore CreateInstance(params object[] creationParameters)
    {
      // The owning DataPoint must be the first creation parameter; any other object yields a core
      // whose parent is null.
      return new LinearAnalogInput(creationParameters[0] as DataPoint);
    }
  }
}
