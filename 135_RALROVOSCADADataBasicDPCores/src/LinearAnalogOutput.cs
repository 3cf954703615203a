/*
 * Drives an analog output data point through a linear scaling between a raw Source value and the
 * scaled Output value. CreateDefaultProperties adds the numeric range properties, the StdVis_V1
 * visuals property and three actions to the parent data point. Initialize caches those properties
 * by name and reports whether the core can run. Each LocalRun scales Source into Output and
 * carries Source's attributes across. ExecuteAction turns an operator action on Output into a
 * clamped target, converts it back into Source units and logs the change. Initialize must succeed
 * before LocalRun or ExecuteAction, because both dereference the cached fields that Stop clears
 * again.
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
    /// Holds no values of its own; every value lives in a property of the parent data point, and
    /// the fields below only cache references to those properties.
    /// </summary>
    [SerializationGuid("7B14A032-933B-400a-A7E6-F044274A0111")]
    public class LinearAnalogOutput : DPCore {

        


        /// <summary>
        /// The parent data point owns every property this core reads and writes; the constructor
        /// only starts with all cached references cleared.
        /// </summary>
        public LinearAnalogOutput ( DataPoint parentDataPoint )
            : base ( parentDataPoint )
        {
            ResetHelperFields ();
        }


        /// <summary>
        /// Clears every cached property reference; called from the constructor and from Stop, so
        /// nothing from an earlier run is used again until Initialize looks the properties up anew.
        /// </summary>
        void ResetHelperFields ()
        {
            m_Source = null;
            m_LoMeas = null;
            m_HiMeas = null;
            m_LoReal = null;
            m_HiReal = null;
            m_Min = null;
            m_Max = null;
            m_Output = null;
            m_CheckMin = null;
            m_CheckMax = null;
            m_StandardVisuals = null;
        }



        /// <summary>
        /// Read together with DefaultValues by the same index in CreateDefaultProperties, so an
        /// entry added here needs a matching default there or the loop throws; the defaults give
        /// LMeas 0, HMeas 1, LReal 0, HReal 1, Source 0 and Output 0.
        /// </summary>
        public static readonly string[] ValuePropertyNames = {
            "Source",
            "LMeas",
            "HMeas",
            "LReal",
            "HReal",
            "Output",
        };

        public static readonly double[] DefaultValues = {
            0.0,
            0.0,
            1.0,
            0.0,
            1.0,
            0.0
        };

        /// <summary>
        /// Names of the properties the decrement and increment actions read their step from;
        /// CreateDefaultProperties does not create them, so on a data point without them the step
        /// stays 0 and the action changes nothing.
        /// </summary>
        public const string DecrementValuePropertyName = "Dec";
        public const string IncrementValuePropertyName = "Inc";

        /// <summary>
        /// Optional limits: SetNewValue clamps against Min or Max only when that limit and its
        /// check flag both exist and the flag is true.
        /// </summary>
        public const string MinValuePropertyName = "Min";
        public const string MaxValuePropertyName = "Max";
        public const string CheckMinValuePropertyName = "CheckMin";
        public const string CheckMaxValuePropertyName = "CheckMax";

        /// <summary>
        /// Each entry pairs with BoolDefaultValues at the same index.
        /// </summary>
        public static readonly string[] BoolPropertyNames = {
            CheckMinValuePropertyName,
            CheckMaxValuePropertyName
        };

        public static readonly bool[] BoolDefaultValues = {
            false,
            false
        };

        /// <summary>
        /// Set by Initialize and null before it and after Stop; Min, Max, CheckMin, CheckMax and
        /// the visuals may stay null after Initialize because it does not require them.
        /// </summary>
        DPValueProperty m_Source;
        DPValueProperty m_LoMeas;
        DPValueProperty m_HiMeas;
        DPValueProperty m_LoReal;
        DPValueProperty m_HiReal;
        DPValueProperty m_Min;
        DPValueProperty m_Max;
        DPValueProperty m_Output;
        DPValueProperty m_CheckMin;
        DPValueProperty m_CheckMax;
        StandardVisualPropertiesValueProperty m_StandardVisuals;


        /// <summary>
        /// Adds properties according to the flags in propertySelection: Value adds the six numeric
        /// properties and StdVis_V1, and Action adds the Dec, Inc and INIT actions; with both flags
        /// set, both groups are added, and with neither, nothing is.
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

            // Both step actions target Output, and ExecuteAction adds the value of the property
            // named by DifferencePropertyName as read, so the sign of that value sets the
            // direction of the step.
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
        /// Caches each property by name and returns true only when Source, LMeas, HMeas, LReal,
        /// HReal and Output all exist and the first five can be read as double; the limit, flag and
        /// visual properties are looked up but not required, so a missing one only disables its
        /// clamp.
        /// </summary>
        public override bool Initialize ( RunCommand runCommand, IServerEnvironment serverEnvironment )
        {
            m_Source = m_ParentDataPoint.GetValueProperty ( "Source" );
            m_LoMeas = m_ParentDataPoint.GetValueProperty ( "LMeas" );
            m_HiMeas = m_ParentDataPoint.GetValueProperty ( "HMeas" );
            m_LoReal = m_ParentDataPoint.GetValueProperty ( "LReal" );
            m_HiReal = m_ParentDataPoint.GetValueProperty ( "HReal" );
            m_Min = m_ParentDataPoint.GetValueProperty ( MinValuePropertyName );
            m_Max = m_ParentDataPoint.GetValueProperty ( MaxValuePropertyName );
            m_Output = m_ParentDataPoint.GetValueProperty ( "Output" );
            m_CheckMin = m_ParentDataPoint.GetValueProperty ( CheckMinValuePropertyName );
            m_CheckMax = m_ParentDataPoint.GetValueProperty ( CheckMaxValuePropertyName );

            // A property named StdVis_V1 of another type yields null here rather than an
            // exception, because of the as cast.
            m_StandardVisuals = m_ParentDataPoint.GetValueProperty ( "StdVis_V1" )
                                as StandardVisualPropertiesValueProperty;

            if ( ( m_Source != null ) && ( m_LoMeas != null ) && ( m_HiMeas != null ) &&
                 ( m_LoReal != null ) && ( m_HiReal != null ) && ( m_Output != null ) ) {
                Type doubleType = typeof(double) ;
                return m_Source.CanGetType ( doubleType ) && m_LoMeas.CanGetType ( doubleType ) &&
                       m_HiMeas.CanGetType ( doubleType ) && m_LoReal.CanGetType ( doubleType ) &&
                       m_HiReal.CanGetType ( doubleType );
            }

            return false;
        }


        /// <summary>
        /// Runs once per cycle: reads Source with its attributes plus the four range bounds,
        /// computes the scaled value with ComputeLinearTransformation and writes it to Output with
        /// Source's attributes, so Output's quality and timestamp follow Source.
        /// </summary>
        public override LocalRunResult LocalRun ( ILocalRunServices localRunServices )
        {
            LocalRunResult retVal = new LocalRunResult ();
            ValuePropertyAttributes sourceAttributes;
            double source = m_Source.GetTypedValue<double> ( out sourceAttributes );
            double loMeas = m_LoMeas.GetTypedValue<double> ();
            double hiMeas = m_HiMeas.GetTypedValue<double> ();
            double loReal = m_LoReal.GetTypedValue<double> ();
            double hiReal = m_HiReal.GetTypedValue<double> ();
            double newValue = DoubleValueProperty.ComputeLinearTransformation ( source,
                                                                                loMeas,
                                                                                hiMeas,
                                                                                loReal,
                                                                                hiReal );
            // A bitwise test, so the flag is set whenever CommError is among the quality bits,
            // even if other bits are set too.
            retVal.CommErrorOnOutputProperty = ( ( sourceAttributes.Quality & ValuePropertyQuality.CommError ) == ValuePropertyQuality.CommError );
            m_Output.SetValue ( newValue, sourceAttributes, false );
            return retVal;
        }


        /// <summary>
        /// Step actions add a stored amount to Output's current value, and INIT sets an entered or
        /// fixed value; both go through SetNewValue, which writes Source rather than Output, so
        /// Output shows the change only after the next LocalRun. Any other action, or a step action
        /// aimed at another property, returns ExecuteActionResult.Nothing.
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
            // A null principal gives a null user instead of an exception.
            string user = principal?.Identity.Name;

            {
                IncDecActionProperty incDecAction = action as IncDecActionProperty;
                if ( incDecAction != null ) {
                    if ( incDecAction.TargetPropertyName != "Output" ) {
                        return ExecuteActionResult.Nothing;
                    }

                    // Any failure while reading the step is swallowed and leaves it at 0, which
                    // makes the action write nothing while still reporting Executed.
                    double number = 0.0;
                    try {
                        DPValueProperty defaultDifference = m_ParentDataPoint.GetValueProperty ( incDecAction.DifferencePropertyName );
                        if ( defaultDifference != null )
                            number = defaultDifference.GetTypedValue<double> ();
                    } catch {
                    }

                    // Example: Output 4.0 and an Inc property of 0.5 request 4.5 before clamping;
                    // a step of 0 writes and logs nothing.
                    if ( number != 0.0 ) {
                        double newValue = currValue + number;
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
                        if ( initAction.InteractiveValueInput ) {
                            // A missing parameter still reports the action as executed but writes
                            // and logs nothing.
                            if ( parameter != null ) {
                                // Unboxing needs a boxed double; any other boxed type throws
                                // InvalidCastException, which the catch below turns into
                                // ExecuteActionResult.Nothing.
                                double newValue = (double)parameter.Value;
                                SetNewValue ( action.Name, newValue, currValue, user, serverEnvironment.EventSystemRegister, out result.LogWritten );
                            } else
                                result.LogWritten = false;
                        } else {
                            SetNewValue ( action.Name, initAction.NonInteractiveValue, currValue, user, serverEnvironment.EventSystemRegister, out result.LogWritten );
                        }

                        result.Executed = true;
                        result.DetailedResult = null;
                        return result;
                    } catch {
                        return ExecuteActionResult.Nothing;
                    }
                }
            }

            return ExecuteActionResult.Nothing;
        }


        /// <summary>
        /// Clamps the requested Output value to the enabled limits, converts it into Source units
        /// with ComputeReverseLinearTransformation, writes that to Source stamped now with good
        /// quality, then records an ACTION_EXEC event; logWritten carries what AddNewEvent
        /// returned.
        /// </summary>
        void SetNewValue ( string actionName, double newValue, double currValue, string user, IEventSystemRegister eventSystems, out bool logWritten )
        {
            double source = m_Source.GetTypedValue<double> ();
            double loMeas = m_LoMeas.GetTypedValue<double> ();
            double hiMeas = m_HiMeas.GetTypedValue<double> ();
            double loReal = m_LoReal.GetTypedValue<double> ();
            double hiReal = m_HiReal.GetTypedValue<double> ();

            // The minimum is applied before the maximum, so with both checks on and Min above Max
            // the maximum wins; for example Min 10, Max 5 and a request of 7 give 10 first, then
            // 5.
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


            // The timestamp of these attributes is also passed with the action name to the reread
            // call after the write, so both refer to the same moment.
            ValuePropertyAttributes attrs = ValuePropertyAttributes.NowAndGood;
            m_Source.SetValue (
                DoubleValueProperty.ComputeReverseLinearTransformation ( newValue,
                                                                         loMeas,
                                                                         hiMeas,
                                                                         loReal,
                                                                         hiReal ),
                attrs,
                false );

            m_Source.SetPropertyRereadPendingActionWhenSupported ( actionName, attrs.TimeStamp );

            // The event text shows the clamped value in Output's unit, not the converted Source
            // value that was written; the path names the data point by its place in the default
            // tree.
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
        /// Drops the cached references; Initialize has to run again before LocalRun or
        /// ExecuteAction, which would otherwise dereference null.
        /// </summary>
        public override void Stop ()
        {
            ResetHelperFields ();
        }


        /// <summary>
        /// The same fixed name is returned for every instance.
        /// </summary>
        public override string DefaultName
        {
            get
            {
                return "linearAnalogOutput";
            }
        }
    }
}
