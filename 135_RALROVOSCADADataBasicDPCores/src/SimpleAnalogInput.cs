/*
 * Passes an analog source value straight through to Output on each run and hands alarm checking to
 * AnalogAlarms. CreateDefaultProperties adds five numeric properties, two boolean limit-active
 * flags and the StdVis_V1 visuals; Initialize caches them and reports whether the core can run.
 * LocalRun copies Source into Output with its attributes, then returns the result of
 * AnalogAlarms.Evaluate, which gets both limits and both active flags. No action properties are
 * created here, and Stop clears the cached references, so Initialize has to run before the next
 * LocalRun.
 */
using RALROVO.Core.Persistence.Serialization;
using RALROVO.SCADA.Data.BasicDPProperties;
using RALROVO.SCADA.Data.BasicDPProperties.ActionProperties;
using RALROVO.SCADA.Data.BasicDPProperties.ValueProperties;
using RALROVO.SCADA.Shared;
using RALROVO.SCADA.Shared.Data;
using RALROVO.SCADA.Shared.Events;
using RALROVO.SCADA.Shared.Plugins;
using RALROVO.SCADA.Shared.Plugins.DataPoints;
using RALROVO.SCADA.Shared.Runtime;
using System;


namespace RALROVO.SCADA.Data.BasicDPCores {
    /// <summary>
    /// All values live in the parent data point's properties; the fields only cache references to
    /// them.
    /// </summary>
    [SerializationGuid("74289DDD-B06F-408C-9AF3-48E3499A4BA1")]
    public class SimpleAnalogInput : DPCore {


        public SimpleAnalogInput ( DataPoint parentDataPoint )
            : base ( parentDataPoint )
        {
            ResetHelperFields ();
        }


        /// <summary>
        /// Clears all cached references; called from the constructor and from Stop.
        /// </summary>
        void ResetHelperFields ()
        {
            m_Source = null;
            m_LoAlr = null;
            m_HiAlr = null;
            m_LAlrAct = null;
            m_HAlrAct = null;
            m_HystParm = null;
            m_Output = null;
            m_StandardVisuals = null;
        }


        /// <summary>
        /// Read with DoubleDefaultValues by the same index: Source 0, LAlr 0, HAlr 0, HystParam 1,
        /// Output 0. The creation loop walks this array's length, so a shorter defaults array would
        /// throw.
        /// </summary>
        public static readonly string[] DoublePropertyNames = {
			"Source",
			"LAlr",
			"HAlr",
			"HystParam",
			"Output",
		};


        public static readonly double[] DoubleDefaultValues = {
			0,
			0,
			0,
			1,
			0
		};


        public const string LowAlarmLimitPropertyName = "LAlr";
        public const string HighAlarmLimitPropertyName = "HAlr";

        public const string LowAlarmLimitActivePropertyName = "LAlrAct";
        public const string HighAlarmLimitActivetPropertyName = "HAlrAct";

        public const string HysteresisParamPropertyName = "HystParam";


        /// <summary>
        /// Read with BoolDefaultValues by index; both flags start false, so neither alarm limit is
        /// active on a new data point.
        /// </summary>
        public static readonly string[] BoolPropertyNames = {
            LowAlarmLimitActivePropertyName,
			HighAlarmLimitActivetPropertyName,
		};


        public static readonly bool[] BoolDefaultValues = {
			false,
            false
		};


        /// <summary>
        /// Null before Initialize and after Stop; HystParam and the visuals may stay null after
        /// Initialize because it does not require them.
        /// </summary>
        DPValueProperty m_Source;
        DPValueProperty m_LoAlr;
        DPValueProperty m_HiAlr;
        DPValueProperty m_LAlrAct;
        DPValueProperty m_HAlrAct;
        DPValueProperty m_HystParm;
        DPValueProperty m_Output;
        StandardVisualPropertiesValueProperty m_StandardVisuals;


        /// <summary>
        /// Only the Value flag of propertySelection matters here: it adds the doubles, then the
        /// flags, then StdVis_V1; without it nothing is added.
        /// </summary>
        public override void CreateDefaultProperties ( PropertyTypeSelector propertySelection )
        {
            if ( ( propertySelection & PropertyTypeSelector.Value ) == PropertyTypeSelector.Value ) {
                for ( int index = 0; index < DoublePropertyNames.Length; ++index ) {
                    double newValue = DoubleDefaultValues [ index ];

                    DPValueProperty newProp = new DoubleValueProperty ( DoublePropertyNames [ index ], string.Empty, m_ParentDataPoint );
                    newProp.SetValue ( newValue, ValuePropertyAttributes.NowAndGood,	// set the default value - just now and good quality
                                       false );                                         // set the outgoing direction value - not needed now
                    m_ParentDataPoint.AddValueProperty ( newProp );
                }

                for ( int index = 0; index < BoolPropertyNames.Length; ++index ) {
                    bool newValue = BoolDefaultValues [ index ];

                    DPValueProperty newProp = new BoolValueProperty ( BoolPropertyNames [ index ], string.Empty, m_ParentDataPoint );
                    newProp.SetValue ( newValue, ValuePropertyAttributes.NowAndGood, // set the default value - just now and good quality
                                       false );                                     // set the outgoing direction value - not needed now
                    m_ParentDataPoint.AddValueProperty ( newProp );
                }

                DPValueProperty newPropVisStd = new StandardVisualPropertiesValueProperty ( "StdVis_V1",
                                                                                             m_ParentDataPoint );
                newPropVisStd.SetValue ( StandardVisualPropertiesValue.Empty, ValuePropertyAttributes.NowAndGood, // set the default value - just now and good quality
                                         false );                                                                 // set the outgoing direction value - not needed now
                m_ParentDataPoint.AddValueProperty ( newPropVisStd );
            }
        }


        /// <summary>
        /// Returns true only when Source, LAlr, HAlr, Output, LAlrAct and HAlrAct all exist, the
        /// first three read as double and the two flags as bool; a property of the wrong kind makes
        /// the core fail to start.
        /// </summary>
        public override bool Initialize ( RunCommand runCommand, IServerEnvironment serverEnvironment )
        {
            m_Source = m_ParentDataPoint.GetValueProperty ( "Source" );
            m_LoAlr = m_ParentDataPoint.GetValueProperty ( LowAlarmLimitPropertyName );
            m_HiAlr = m_ParentDataPoint.GetValueProperty ( HighAlarmLimitPropertyName );
            m_HystParm = m_ParentDataPoint.GetValueProperty ( HysteresisParamPropertyName );
            m_Output = m_ParentDataPoint.GetValueProperty ( "Output" );
            m_LAlrAct = m_ParentDataPoint.GetValueProperty ( LowAlarmLimitActivePropertyName );
            m_HAlrAct = m_ParentDataPoint.GetValueProperty ( HighAlarmLimitActivetPropertyName );

            m_StandardVisuals = m_ParentDataPoint.GetValueProperty ( "StdVis_V1" )
                                as StandardVisualPropertiesValueProperty;

            if ( ( m_Source != null ) && ( m_LoAlr != null ) && ( m_HiAlr != null ) && ( m_Output != null ) &&
                 ( m_LAlrAct != null ) && ( m_HAlrAct != null ) ) {
                Type doubleType = typeof(double) ;
                Type boolType = typeof(bool) ;
                return m_Source.CanGetType ( doubleType ) && m_LoAlr.CanGetType ( doubleType ) && m_HiAlr.CanGetType ( doubleType ) &&
                       m_LAlrAct.CanGetType ( boolType ) && m_HAlrAct.CanGetType ( boolType );
            }

            return false;
        }


        /// <summary>
        /// Copies the source to Output with its attributes and raises the alarm while an active limit
        /// is crossed.
        /// </summary>
        public override LocalRunResult LocalRun ( ILocalRunServices localRunServices )
        {
            double value = m_Source.GetTypedValue<double> ( out ValuePropertyAttributes attributes );
            // Output is written before alarm evaluation, and Evaluate receives the same value and
            // attributes together with m_Output.
            m_Output.SetValue ( value, attributes, false );
            return AnalogAlarms.Evaluate ( localRunServices, this, value, attributes, m_Output, m_LoAlr, m_HiAlr, m_LAlrAct, m_HAlrAct );
        }

        /// <summary>
        /// After this LocalRun would dereference null until Initialize runs again.
        /// </summary>
        public override void Stop ()
        {
            ResetHelperFields ();
        }


        public override string DefaultName
        {
            get
            {
                return "SimpleAnalogInput";
            }
        }
    }
}
