/*
 * Drives a data point that follows a time program. Each LocalRun uses the live value of a typed
 * output property when one reports Good quality, and otherwise picks the program entry that
 * applies now, then publishes a readable state string. CreateDefaultProperties builds the string
 * Output, the TPGSetup property that gives the value type and the label table, and three Actual*
 * properties. Initialize caches Source, TPGSetup and Output in fields that Stop clears again.
 * LocalRun writes the chosen entry back into Source as its current value, while ExecuteAction
 * replaces the whole Source value and logs an event.
 */
using System;

using RALROVO.Core.Access.Authentication;
using RALROVO.Core.Alarms;
using RALROVO.Core.Persistence.Serialization;
using RALROVO.Core.Serialization;
using RALROVO.Core.Threading;
using RALROVO.Core.UI;
using RALROVO.Core.Xml;
using RALROVO.JalmeDor.RT2Com.Shared;
using RALROVO.SCADA.Data.BasicDPProperties.ActionProperties;
using RALROVO.SCADA.Data.BasicDPProperties.ValueProperties;
using RALROVO.SCADA.Shared;
using RALROVO.SCADA.Shared.Data;
using RALROVO.SCADA.Shared.Design;
using RALROVO.SCADA.Shared.Events;
using RALROVO.SCADA.Shared.Hierarchy;
using RALROVO.SCADA.Shared.Messaging;
using RALROVO.SCADA.Shared.Plugins;
using RALROVO.SCADA.Shared.Plugins.DataPoints;
using RALROVO.SCADA.Shared.Plugins.Development;
using RALROVO.SCADA.Shared.Runtime;

namespace RALROVO.SCADA.Data.BasicDPCores
{
	[SerializationGuid("D3AD89C7-8321-4B81-A476-5956519743FB")]
	public class BasicTpgInputOutput : DPCore
	{
		public const string BasicTpgSetupPropertyName = "TPGSetup";
		public const string BasicTpgBoolOutputPropertyName = "BoolOutput";
		public const string BasicTpgIntOutputPropertyName = "IntOutput";
		public const string BasicTpgDoubleOutputPropertyName = "DoubleOutput";
		public const string BasicTpgActualBoolValuePropertyName = "ActualBoolValue";
		public const string BasicTpgActualIntValuePropertyName = "ActualIntOutputValue";
		public const string BasicTpgActualDoubleValuePropertyName = "ActualDoubleOutputValue";

		/// <summary>
		/// Index 0 names the Source property that holds the time program; Initialize looks it up by
		/// this name and the SET action is bound to it. BasicTpgDefaultValues is index-aligned with
		/// it.
		/// </summary>
		public static readonly string[] BasicTpgPropertyNames = new string[] { "Source" };
		public static readonly BasicTpgValue[] BasicTpgDefaultValues = new BasicTpgValue[] { BasicTpgValue.CreateMinimalWellDefined() };

		/// <summary>
		/// Names are paired by index with their default arrays: CreateDefaultProperties walks each
		/// name array and reads the default at the same index, so each pair must keep equal length.
		/// </summary>
		public static readonly string[] StringPropertyNames = new string[] { "Output" };
		public static readonly string[] StringDefaultValues = new string[] { "" };
		public static readonly string[] BasicTpgSetupPropertyNames = new string[] { BasicTpgInputOutput.BasicTpgSetupPropertyName };
		public static readonly TPGSetupValue[] TPGSetupDefaultValues = new TPGSetupValue[] { TPGSetupValue.Empty };

		/// <summary>
		/// Cached by Initialize and reset to null by the constructor and by Stop; LocalRun reads
		/// m_Source and m_TpgSetup from here but looks Output up by name on each run.
		/// </summary>
		private DPValueProperty m_Source;
		private DPValueProperty m_TpgSetup;
		private DPValueProperty m_Output;

		public BasicTpgInputOutput(DataPoint parentDataPoint)
			:base(parentDataPoint)
		{
			ResetHelperFields();
		}
		
		private void ResetHelperFields()
		{
			m_Source = null;
			m_TpgSetup = null;
			m_Output = null;
		}
		
		/// <summary>
		/// A group is created only when all of its flag bits are set in propertySelection, so value
		/// and action properties can be requested separately or together.
		/// </summary>
		public override void CreateDefaultProperties(PropertyTypeSelector propertySelection)
		{
			if ((propertySelection & PropertyTypeSelector.ValueProperties) == PropertyTypeSelector.ValueProperties)
			{
				for (int i = 0; i < StringPropertyNames.Length; ++i)
				{
					StringValueProperty currProp = new StringValueProperty(BasicTpgInputOutput.StringPropertyNames[i], string.Empty, m_ParentDataPoint);
					currProp.SetValue(BasicTpgInputOutput.StringDefaultValues[i], ValuePropertyAttributes.NowAndGood);
					m_ParentDataPoint.AddValueProperty(currProp);
				}

				for (int i = 0; i < BasicTpgSetupPropertyNames.Length; ++i)
				{
					TPGSetupValueProperty currProp = new TPGSetupValueProperty(BasicTpgInputOutput.BasicTpgSetupPropertyNames[i], m_ParentDataPoint);
					currProp.SetValue(BasicTpgInputOutput.TPGSetupDefaultValues[i], ValuePropertyAttributes.NowAndGood);
					m_ParentDataPoint.AddValueProperty(currProp);
				}

				// The three Actual* properties start at false, 0 and 0.0; LocalRun later
				// overwrites them with the same current value expressed as bool, Int64 and double.
				BoolValueProperty actualBoolVProp = new BoolValueProperty(BasicTpgActualBoolValuePropertyName, string.Empty, m_ParentDataPoint);
				actualBoolVProp.SetValue(false, ValuePropertyAttributes.NowAndGood);
				m_ParentDataPoint.AddValueProperty(actualBoolVProp);

				Int64ValueProperty actualIntVProp = new Int64ValueProperty(BasicTpgActualIntValuePropertyName, string.Empty, m_ParentDataPoint);
				actualIntVProp.SetValue(0, ValuePropertyAttributes.NowAndGood);
				m_ParentDataPoint.AddValueProperty(actualIntVProp);

				DoubleValueProperty actualDoubleVProp = new DoubleValueProperty(BasicTpgActualDoubleValuePropertyName, string.Empty, m_ParentDataPoint);
				actualDoubleVProp.SetValue(0.0d, ValuePropertyAttributes.NowAndGood);
				m_ParentDataPoint.AddValueProperty(actualDoubleVProp);
			}

			if ((propertySelection & PropertyTypeSelector.ActionProperties) == PropertyTypeSelector.ActionProperties)
			{
				// ExecuteAction answers this action by replacing the whole program value held in
				// Source.
				BasicTpgValueSetActionProperty setActionProperty = new BasicTpgValueSetActionProperty("SET", BasicTpgInputOutput.BasicTpgPropertyNames[0], m_ParentDataPoint);
				m_ParentDataPoint.AddActionProperty(setActionProperty);
			}
		}

		/// <summary>
		/// Caches the three properties. It reports success when any of them is absent; otherwise it
		/// succeeds only when Source and TPGSetup can yield their expected value types, and Output
		/// is not type-checked.
		/// </summary>
		public override bool Initialize(RunCommand runCommand, IServerEnvironment serverEnvironment)
		{
			m_Source = m_ParentDataPoint.GetValueProperty(BasicTpgInputOutput.BasicTpgPropertyNames[0]);
			m_TpgSetup = m_ParentDataPoint.GetValueProperty(BasicTpgInputOutput.BasicTpgSetupPropertyNames[0]);
			m_Output = m_ParentDataPoint.GetValueProperty(BasicTpgInputOutput.StringPropertyNames[0]);
			return (m_Source == null || m_TpgSetup == null || m_Output == null) || (m_Source.CanGetType(typeof(BasicTpgValue)) && m_TpgSetup.CanGetType(typeof(TPGSetupValue)));
		}

		public override RALROVO.SCADA.Shared.Data.LocalRunResult LocalRun(RALROVO.SCADA.Shared.Runtime.ILocalRunServices localRunServices)
		{
			LocalRunResult result = new LocalRunResult();
			ValuePropertyAttributes sourceAttrs;
			// The Source attributes are kept because they are passed on to the Output string and
			// back to Source, and their Bad quality bits set the run's communication error flag.
			BasicTpgValue tpgValue = m_Source.GetTypedValue<BasicTpgValue>(out sourceAttrs);
			BasicTpgValueItem currState = new BasicTpgValueItem();
			string actTpgState = string.Empty;

			// With no TPGSetup property no state is resolved, so Output becomes "unresolved state"
			// and CurrentValue receives a default item.
			if (m_TpgSetup != null)
			{
				TPGSetupValue tpgSetup = m_TpgSetup.GetTypedValue<TPGSetupValue>();
				bool actualStateKnown = false;
				// A live output property of the setup's type takes priority over the program. For
				// example, a Double setup reads DoubleOutput, and if that exists with Good quality
				// its value fills currState and the Actual* properties. Universal and any unlisted
				// type throw NotImplementedException before the program is consulted.
				switch (tpgSetup.Type)
				{
					case (TPGType.Boolean):
						actualStateKnown = GetActualTpgState<bool>(BasicTpgInputOutput.BasicTpgBoolOutputPropertyName, out actTpgState, ref currState);
						break;

					case (TPGType.Double):
						actualStateKnown = GetActualTpgState<double>(BasicTpgInputOutput.BasicTpgDoubleOutputPropertyName, out actTpgState, ref currState);
						break;

					case (TPGType.Int):
						actualStateKnown = GetActualTpgState<Int64>(BasicTpgInputOutput.BasicTpgIntOutputPropertyName, out actTpgState, ref currState);
						break;
					case (TPGType.Universal):
					default:
						throw new NotImplementedException("Get TPG output state for universal TPG not implemented.");
				}

				// Falls back to the time program when no output value was usable.
				if (actualStateKnown == false)
				{
					
					// A program without week items produces the fixed text "Empty" and leaves the
					// Actual* properties unchanged.
					if (tpgValue.WeekItems != null)
					{
						// The entry is chosen by the project's local time rather than by UTC.
						currState = BasicTpgValue.FindItem(this.m_ParentDataPoint.ParentProject.GetProjectLocalTimeFromUtcTime(DateTime.UtcNow), tpgValue);
						actTpgState = GetActualTPGStateFromSetup(currState, tpgSetup, out actualStateKnown);
						// When no setup label matches, the raw value for the setup type is shown
						// instead; for example, an Int setup whose entry holds 3 shows "3". Only
						// the Universal/default branch combines all three fields.
						if (actualStateKnown == false)
						{
							switch (tpgSetup.Type)
							{
								case (TPGType.Boolean) :
									actTpgState = Convert.ToString(currState.BoolValue);
									break;
								case (TPGType.Double) :
									actTpgState = Convert.ToString(currState.Float32Value);
									break;
								case (TPGType.Int) :
									actTpgState = Convert.ToString(currState.Int16Value);
									break;
								case (TPGType.Universal) :
								default :
									actTpgState = string.Format("I: {0} B: {1} F: {2}", currState.Int16Value,
																currState.BoolValue, currState.Float32Value);
									break;
							}
						}
						// On the program path the Actual* properties are updated here; on the
						// output path GetActualTpgState has already written them.
						m_ParentDataPoint.GetValueProperty(BasicTpgActualBoolValuePropertyName).SetValue(currState.BoolValue, ValuePropertyAttributes.NowAndGood);
						m_ParentDataPoint.GetValueProperty(BasicTpgActualIntValuePropertyName).SetValue(Convert.ToInt64(currState.Int16Value), ValuePropertyAttributes.NowAndGood);
						m_ParentDataPoint.GetValueProperty(BasicTpgActualDoubleValuePropertyName).SetValue(Convert.ToDouble(currState.Float32Value), ValuePropertyAttributes.NowAndGood);
					}
					else
					{
						actTpgState = "Empty";
					}
				}
				else
				{
					// An output value is also translated through the setup labels. This overwrites
					// the raw text produced by GetActualTpgState, so a value with no matching
					// label ends as an empty string and then becomes "unresolved state".
					actTpgState = GetActualTPGStateFromSetup(currState, tpgSetup, out actualStateKnown);
				}
			}

			
			// Paths that yield no text, such as a missing TPGSetup or an unlabelled output value,
			// are reported as "unresolved state" instead of an empty Output.
			if (actTpgState == string.Empty)
			{
				actTpgState = "unresolved state";
			}

			m_ParentDataPoint.GetValueProperty(BasicTpgInputOutput.StringPropertyNames[0]).SetValue(actTpgState, sourceAttrs);
			result.CommErrorOnOutputProperty = (sourceAttrs.Quality & ValueQuality.Bad) == ValueQuality.Bad;
			// The resolved entry is stored as CurrentValue, and Source is rewritten with its
			// original attributes, so the program reflects what was applied on this run.
			tpgValue.CurrentValue = currState;
			m_Source.SetValue(tpgValue, sourceAttrs, true);
			return result;
		}

		/// <summary>
		/// Returns true only when the named property exists and its quality has the Good bits set.
		/// In that case the value, converted to string, becomes state, and the same value is
		/// written to the three Actual* properties and into currentTpgValue. A missing or non-Good
		/// property leaves state empty and returns false; CreateDefaultProperties does not create
		/// these output properties.
		/// </summary>
		private bool GetActualTpgState<T>(string outputPropertyName, out string state, ref BasicTpgValueItem currentTpgValue)
		{
			DPValueProperty outputBool = null;
			state = "";
			if ((outputBool = m_ParentDataPoint.GetValueProperty(outputPropertyName)) != null)
			{
				if ((outputBool.GetAttributes().Quality & ValueQuality.Good) == ValueQuality.Good)
				{
					T boolValue = outputBool.GetTypedValue<T>();
					state = Convert.ToString(boolValue);
					m_ParentDataPoint.GetValueProperty(BasicTpgActualBoolValuePropertyName).SetValue(Convert.ToBoolean(boolValue), ValuePropertyAttributes.NowAndGood);
					m_ParentDataPoint.GetValueProperty(BasicTpgActualIntValuePropertyName).SetValue(Convert.ToInt64(boolValue), ValuePropertyAttributes.NowAndGood);
					m_ParentDataPoint.GetValueProperty(BasicTpgActualDoubleValuePropertyName).SetValue(Convert.ToDouble(boolValue), ValuePropertyAttributes.NowAndGood);

					// The Convert calls turn any non-zero number into true and true into 1. A
					// Double output of 3.7 therefore yields BoolValue true, Float32Value 3.7 and,
					// after Convert.ToInt16 rounds to nearest, Int16Value 4.
					currentTpgValue.BoolValue = Convert.ToBoolean(boolValue);
					currentTpgValue.Float32Value = Convert.ToSingle(boolValue);
					// Values outside -32768..32767 are clamped to that range before Convert.ToInt16.
					currentTpgValue.Int16Value = Convert.ToInt16(Math.Max(Int16.MinValue, Math.Min(Int16.MaxValue, Convert.ToDouble(boolValue))));

				}
				else
				{
					outputBool = null;
				}
			}
			return outputBool != null;
		}

		/// <summary>
		/// Scans the setup items in order and returns the label of the first item whose value
		/// matches currentState for the setup type; Universal needs the bool, double and int fields
		/// all to match. A matching item with an empty label does not end the scan. gotIt becomes
		/// true only when a non-empty label is found; otherwise the result is "".
		/// </summary>
		private string GetActualTPGStateFromSetup(BasicTpgValueItem currentState, TPGSetupValue tpgSetup, out bool gotIt)
		{
			string actTpgState = "";
			gotIt = false;
			foreach (TPGSetupValue.TPGSetupItem setupItem in tpgSetup.Items)
			{
				switch (tpgSetup.Type)
				{
					case (TPGType.Boolean):
						if (currentState.BoolValue == setupItem.BoolValue)
						{
							actTpgState = setupItem.Label;
						}
						break;
					case (TPGType.Double):
						if (Convert.ToDouble(currentState.Float32Value) == setupItem.DoubleValue)
						{
							actTpgState = setupItem.Label;
						}
						break;
					case (TPGType.Int):
						if (currentState.Int16Value == setupItem.IntValue)
						{
							actTpgState = setupItem.Label;
						}
						break;
					case (TPGType.Universal):
						if (currentState.BoolValue == setupItem.BoolValue &&
							Convert.ToDouble(currentState.Float32Value) == setupItem.DoubleValue &&
							currentState.Int16Value == setupItem.IntValue)
						{
							actTpgState = setupItem.Label;
						}
						break;
				}
				if (actTpgState.Length > 0)
				{
					gotIt = true;
					break;
				}
			}
			return actTpgState;
		}

		/// <summary>
		/// Clears the cached properties; Initialize fills them again.
		/// </summary>
		public override void Stop()
		{
			ResetHelperFields();
		}

		/// <summary>
		/// Replaces the Source program with Good quality and the current time, then adds an
		/// ACTION_EXEC event naming the data point's path. logWritten carries whatever AddNewEvent
		/// returned.
		/// </summary>
		private void SetNewValue(BasicTpgValue newValue, string user, IEventSystemRegister eventSystems, out bool logWritten)
		{
			m_Source.SetValue(newValue, ValuePropertyAttributes.NowAndGood);
			logWritten = eventSystems.AddNewEvent(m_ParentDataPoint.ParentProject.Id, () => EventRecord.New(user, "ACTION_EXEC", "New TPG se on \"{0}\"", m_ParentDataPoint.ParentProject.DataPointsCollection.GetPathWithDataPointNameOnDefaultTree(m_ParentDataPoint)));
		}

		public override ExecuteActionResult ExecuteAction(DPActionProperty action, ActionParameterSerializationWrapper parameter, PrincipalBase principal, IServerEnvironment serverEnvironment)
		{
			ExecuteActionResult result = new ExecuteActionResult();
			// A missing principal records the event with a null user.
			string user = principal != null ? principal.Identity.Name : null;
			if (action is BasicTpgValueSetActionProperty && parameter != null)
			{

				// A parameter that is not a BasicTpgValue, or any failure while setting or
				// logging, is swallowed, and the method then returns ExecuteActionResult.Nothing,
				// the same result as for other action types.
				try
				{
					this.SetNewValue((BasicTpgValue)parameter.Value, user, serverEnvironment.EventSystemRegister, out result.LogWritten);
					result.DetailedResult = null;
					result.Executed = true;
					return result;
				}
				catch
				{ }
			}
			return ExecuteActionResult.Nothing;
		}

		public override string DefaultName
		{
			get { return "basicTpgInputOutput"; }
		}
	}
	
	public class BasicTpgInputOutputDescription : DPCoreDescription
	{
		public BasicTpgInputOutputDescription()
			: base("Basic TPG input/output")
		{ }
		
		/// <summary>
		/// Expects the owning DataPoint as the first creation parameter; the as cast turns any
		/// other object into null before it reaches the core.
		/// </summary>
		public override DPCore CreateInstance(params object[] creationParameters)
		{
			return new BasicTpgInputOutput(creationParameters[0] as DataPoint);
		}
	}
}
