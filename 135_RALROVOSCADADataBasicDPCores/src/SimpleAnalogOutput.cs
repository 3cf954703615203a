/*
 * Operates an analog output data point whose Output mirrors Source one to one, with no scaling.
 * CreateDefaultProperties adds Source, Output, the StdVis_V1 visuals and the Dec, Inc and INIT
 * actions. Initialize caches them and requires only Source and Output. LocalRun copies Source into
 * Output with its attributes each cycle. ExecuteAction writes an operator's clamped target into
 * Source, so Output follows on the next run. Stop clears the cached references, so Initialize has
 * to run before LocalRun or ExecuteAction.
 */
using RALROVO.Core.Persistence.Serialization;
using RALROVO.SCADA.Data.BasicDPProperties;
using RALROVO.SCADA.Data.BasicDPProperties.ActionProperties;
using RALROVO.SCADA.Data.BasicDPProperties.ValueProperties;
using RALROVO.SCADA.Shared;
using RALROVO.SCADA.Shared.Data;
using RALROVO.SCADA.Shared.Events;
using RALROVO.SCADA.Shared.Plugins;
using RALROVO.SCADA.Shared.Runtime;
using System;


namespace RALROVO.SCADA.Data.BasicDPCores {
    /// <summary>
    /// All values live in the parent data point's properties; the fields only cache references to
    /// them.
    /// </summary>
    [SerializationGuid("FFDEBC6E-11FC-4BCB-949D-04C05DABC6D5")]
    public class SimpleAnalogOutput : DPCore {


        public SimpleAnalogOutput ( DataPoint parentDataPoint )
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
            m_Min = null;
            m_Max = null;
            m_Output = null;
            m_CheckMin = null;
            m_CheckMax = null;
            m_StandardVisuals = null;
        }


        /// <summary>
        /// Read with DefaultValues by the same index, so both arrays must keep the same length.
        /// </summary>
        public static readonly string[] ValuePropertyNames = {
            "Source",
            "Output"
        };

        public static readonly double[] DefaultValues = {
            0.0,
            0.0
        };

        /// <summary>
        /// Names of the properties the step actions read their amount from; they are not created
        /// here, so without them the step stays 0 and nothing changes.
        /// </summary>
        public const string DecrementValuePropertyName = "Dec";
        public const string IncrementValuePropertyName = "Inc";

        /// <summary>
        /// Optional limits: clamping happens only when a limit and its check flag both exist and
        /// the flag is true.
        /// </summary>
        public const string MinValuePropertyName = "Min";
        public const string MaxValuePropertyName = "Max";
        public const string CheckMinValuePropertyName = "CheckMin";
        public const string CheckMaxValuePropertyName = "CheckMax";

        public static readonly string[] BoolPropertyNames = {
            CheckMinValuePropertyName,
            CheckMaxValuePropertyName
        };

        public static readonly bool[] BoolDefaultValues = {
            false,
            false
        };

        /// <summary>
        /// Null before Initialize and after Stop; the limits, flags and visuals may stay null after
        /// Initialize because it does not require them.
        /// </summary>
        DPValueProperty m_Source;
        DPValueProperty m_Min;
        DPValueProperty m_Max;
        DPValueProperty m_Output;
        DPValueProperty m_CheckMin;
        DPValueProperty m_CheckMax;
        StandardVisualPropertiesValueProperty m_StandardVisuals;


        /// <summary>
        /// The Value flag adds Source, Output and StdVis_V1, and the Action flag adds the Dec, Inc
        /// and INIT actions, all aimed at Output; with neither flag set nothing is added.
        /// </summary>
        public override void CreateDefaultProperties ( PropertyTypeSelector propertySelection )
        {
            if ( ( propertySelection & PropertyTypeSelector.Value ) == PropertyTypeSelector.Value ) {
                for ( int index = 0; index < ValuePropertyNames.Length; ++index ) {
                    double newValue = DefaultValues [ index ];

                    DPValueProperty newProp = new DoubleValueProperty ( ValuePropertyNames [ index ], string.Empty, m_ParentDataPoint );
                    newProp.SetValue ( newValue, ValuePropertyAttributes.NowAndGood,	// set the default value - just now and good quality
                                       false );                                         // set the outgoing direction value - not needed now
                    m_ParentDataPoint.AddValueProperty ( newProp );
                }

                DPValueProperty newPropVisStd = new StandardVisualPropertiesValueProperty ( "StdVis_V1",
                                                                                             m_ParentDataPoint );
                newPropVisStd.SetValue ( StandardVisualPropertiesValue.Empty, ValuePropertyAttributes.NowAndGood, // set the default value - just now and good quality
                                         false );                                                                 // set the outgoing direction value - not needed now
                m_ParentDataPoint.AddValueProperty ( newPropVisStd );
            }

            if ( ( propertySelection & PropertyTypeSelector.Action ) == PropertyTypeSelector.Action ) {
                {
                    DPActionProperty decAction = new IncDecActionProperty ( "-", DecrementValuePropertyName, "Output",
                                                                            m_ParentDataPoint );
                    m_ParentDataPoint.AddActionProperty ( decAction );
                }

                {
                    DPActionProperty incAction = new IncDecActionProperty ( "+", IncrementValuePropertyName, "Output",
                                                                            m_ParentDataPoint );
                    m_ParentDataPoint.AddActionProperty ( incAction );
                }

                {
                    DPActionProperty initAction = new AnalogValueInitActionProperty ( "INIT", "Output", true, 0.0,
                                                                                      m_ParentDataPoint );
                    m_ParentDataPoint.AddActionProperty ( initAction );
                }

            }
        }


        /// <summary>
        /// Returns true only when Source and Output exist and Source can be read as double; the
        /// other lookups are optional.
        /// </summary>
        public override bool Initialize ( RunCommand runCommand, IServerEnvironment serverEnvironment )
        {
            m_Source = m_ParentDataPoint.GetValueProperty ( "Source" );
            m_Min = m_ParentDataPoint.GetValueProperty ( MinValuePropertyName );
            m_Max = m_ParentDataPoint.GetValueProperty ( MaxValuePropertyName );
            m_Output = m_ParentDataPoint.GetValueProperty ( "Output" );
            m_CheckMin = m_ParentDataPoint.GetValueProperty ( CheckMinValuePropertyName );
            m_CheckMax = m_ParentDataPoint.GetValueProperty ( CheckMaxValuePropertyName );

            m_StandardVisuals = m_ParentDataPoint.GetValueProperty ( "StdVis_V1" )
                                as StandardVisualPropertiesValueProperty;

            if ( ( m_Source != null ) && ( m_Output != null ) ) {
                Type doubleType = typeof(double) ;
                return m_Source.CanGetType ( doubleType );
            }

            return false;
        }

        public override LocalRunResult LocalRun ( ILocalRunServices localRunServices )
        {
            LocalRunResult retVal = new LocalRunResult ();
            ValuePropertyAttributes sourceAttributes;
            double source = m_Source.GetTypedValue<double> ( out sourceAttributes );
            // A bitwise test: any quality that includes the CommError bit sets the flag.
            retVal.CommErrorOnOutputProperty = ( ( sourceAttributes.Quality & ValuePropertyQuality.CommError ) == ValuePropertyQuality.CommError );
            m_Output.SetValue ( source, sourceAttributes, false );
            return retVal;
        }


        /// <summary>
        /// Step actions add a stored amount to Output's current value, and INIT sets an entered or
        /// fixed value; both write Source through SetNewValue, so Output changes on the next
        /// LocalRun. Unknown actions and step actions aimed at another property return Nothing.
        /// </summary>
        public override ExecuteActionResult ExecuteAction ( DPActionProperty action,
                                                            ActionParameterSerializationWrapper parameter,
                                                            Core.Access.Authentication.PrincipalBase principal,
                                                            IServerEnvironment serverEnvironment,
                                                            ILocalRunServices localRunServices )
        {
            ExecuteActionResult result = new ExecuteActionResult ();
            // The value before the action: the base for a step and the old value in the event
            // text.
            double currValue = m_Output.GetTypedValue<double> ();

            {
                IncDecActionProperty incDecAction = action as IncDecActionProperty;
                if ( incDecAction != null ) {
                    if ( incDecAction.TargetPropertyName != "Output" ) {
                        return ExecuteActionResult.Nothing;
                    }

                    // Failures while reading the step are swallowed and leave it at 0; the action
                    // then writes nothing but still reports Executed.
                    double number = 0.0;
                    try {
                        DPValueProperty defaultDifference = m_ParentDataPoint.GetValueProperty ( incDecAction.DifferencePropertyName );
                        if ( defaultDifference != null )
                            number = defaultDifference.GetTypedValue<double> ();
                    } catch {
                    }

                    // Example: Output 2.0 and a Dec property of -0.5 request 1.5, since the value
                    // is added as read.
                    if ( number != 0.0 ) {
                        double newValue = currValue + number;
                        string user = principal?.Identity.Name;
                        SetNewValue ( action.Name, newValue, currValue, user, serverEnvironment.EventSystemRegister, out result.LogWritten );
                    } else {
                        result.LogWritten = false;
                    }

                    result.Executed = true;
                    result.DetailedResult = null;
                    return result;
                }
            }


            {
                AnalogValueInitActionProperty initAction = action as AnalogValueInitActionProperty;
                if ( initAction != null ) {
                    try {
                        string user = principal?.Identity.Name;
                        if ( initAction.InteractiveValueInput ) {
                            if ( parameter != null ) {
                                // Unboxing needs a boxed double; any other boxed type throws
                                // InvalidCastException and lands in the catch below.
                                double newValue = (double)parameter.Value;
                                SetNewValue ( action.Name, newValue, currValue, user, serverEnvironment.EventSystemRegister, out result.LogWritten );
                            } else
                                result.LogWritten = false;
                        } else {
                            SetNewValue ( action.Name, initAction.NonInteractiveValue, currValue, user, serverEnvironment.EventSystemRegister, out result.LogWritten );
                        }

                        result.DetailedResult = null;
                        result.Executed = true;
                        return result;
                    } catch ( Exception ex ) {
                        ScadaServerTraceSource.Engine.TraceEvent (
                            System.Diagnostics.TraceEventType.Critical, 0,
                            "Problem with action {0} on DP id {1} in the project id {2}: {3}",
                            action.Name, action.ParentDataPoint.Id, action.ParentDataPoint.ParentProject.Id, ex.ToString () );
                        return ExecuteActionResult.Nothing;
                    }
                }
            }

            return ExecuteActionResult.Nothing;
        }


        /// <summary>
        /// Clamps the request to the enabled limits, writes it unchanged to Source stamped now with
        /// good quality, passes the action name and that timestamp to the reread call, then records
        /// an ACTION_EXEC event whose result becomes logWritten.
        /// </summary>
        void SetNewValue ( string actionName, double newValue, double currValue, string user, IEventSystemRegister eventSystems, out bool logWritten )
        {
            // Min is applied before Max, so with Min above Max the result ends at Max: Min 10, Max
            // 5 and a request of 7 give 10, then 5.
            if ( ( m_CheckMin != null ) && ( m_Min != null ) ) {
                bool checkMin = m_CheckMin.GetTypedValue<bool> ();
                if ( checkMin ) {
                    double min = m_Min.GetTypedValue<double> ();
                    if ( newValue < min ) {
                        newValue = min;
                    }
                }
            }

            if ( ( m_CheckMax != null ) && ( m_Max != null ) ) {
                bool checkMax = m_CheckMax.GetTypedValue<bool> ();
                if ( checkMax ) {
                    double max = m_Max.GetTypedValue<double> ();
                    if ( newValue > max ) {
                        newValue = max;
                    }
                }
            }

            ValuePropertyAttributes attrs = ValuePropertyAttributes.NowAndGood;
            m_Source.SetValue ( newValue, attrs, false );

            m_Source.SetPropertyRereadPendingActionWhenSupported ( actionName, attrs.TimeStamp );

            // The event shows the old Output value, the clamped new value and Output's unit, with
            // the data point named by its path on the default tree.
            logWritten = eventSystems.AddNewEvent (
                m_ParentDataPoint.ParentProject.Id,
                () => EventRecord.New ( user,
                                        "ACTION_EXEC",
                                        "Value of \"{0}\" changed from {1} to {2} {3}",
                                        m_ParentDataPoint.ParentProject.DataPointsCollection.GetPathWithDataPointNameOnDefaultTree ( m_ParentDataPoint ),
                                        currValue,
                                        newValue,
                                        m_Output.Unit ) );
        }


        /// <summary>
        /// After this LocalRun or ExecuteAction would dereference null until Initialize runs again.
        /// </summary>
        public override void Stop ()
        {
            ResetHelperFields ();
        }

        public override string DefaultName
        {
            get
            {
                return "SimpleAnalogOutput";
            }
        }
    }
}
