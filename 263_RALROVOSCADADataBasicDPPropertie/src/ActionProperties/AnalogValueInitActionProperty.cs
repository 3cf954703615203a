/*
 * Writes a double into a named value property of the parent data point. The value comes either
 * from a parameter given at execution time or from a preset value. The target name, the
 * interactive flag and the preset come from ValueInitActionPropertyBase<double>. When interactive
 * input is on, callers receive a double wrapper to fill. The write is logged with old and new
 * values and the property's unit, or logged as misconfigured when the target is not found.
 */
using RALROVO.Core.Access.Authentication;
using RALROVO.Core.Persistence.Serialization;
using RALROVO.SCADA.Shared.Data;
using RALROVO.SCADA.Shared.Events;
using RALROVO.SCADA.Shared.Plugins.DPProperties;

namespace RALROVO.SCADA.Data.BasicDPProperties.ActionProperties
{
	[SerializationGuidAttribute("90D4F1B9-C18C-4ce9-9799-D1475D949139")]
	public class AnalogValueInitActionProperty : ValueInitActionPropertyBase<double>
	{
		#region Constructor
		public AnalogValueInitActionProperty(RALROVO.SCADA.Shared.Data.DataPoint parentDataPoint)
			: this("???", parentDataPoint)
		{
		}

		public AnalogValueInitActionProperty(string name, RALROVO.SCADA.Shared.Data.DataPoint parentDataPoint)
			: base(name, parentDataPoint)
		{
		}

		public AnalogValueInitActionProperty(string name, string targetPropertyName,
			bool interactiveValueInput, double nonInteractiveValue, RALROVO.SCADA.Shared.Data.DataPoint parentDataPoint)
			: base(name, targetPropertyName, interactiveValueInput, nonInteractiveValue, parentDataPoint)
		{
		}
		#endregion

		/// <summary>
		/// Only interactive actions ask the caller for a value; null means no parameter is needed.
		/// </summary>
		public override RALROVO.SCADA.Shared.Data.ActionParameterSerializationWrapper CreateActionParameterWrapper()
		{
			if (m_InteractiveValueInput)
				return new DoubleValueActionParameterSerializationWrapper();

			return null;
		}

		public override RALROVO.SCADA.Shared.Data.ExecuteActionResult ExecuteActionInDefaultManner(
			RALROVO.SCADA.Shared.Data.ActionParameterSerializationWrapper parameter,
			PrincipalBase principal,
			IEventSystemRegister eventSystems, IActionsRegister executeActions)
		{
			ExecuteActionResult retval = ExecuteActionResult.ExecutedInDefaultMannerBase;

			// Looks up the target by name on each execution, so a changed target name takes effect
			// on the next run.
			RALROVO.SCADA.Shared.Data.DPValueProperty valueProperty = base.ParentDataPoint.GetValueProperty(m_TargetPropertyName);
			if (valueProperty != null)
			{
				// A non-null parameter wins even when interactive input is off. Its Value is
				// unboxed straight to double. Example: a parameter holding 12.5 writes 12.5; a
				// null parameter with a preset of 3.0 writes 3.0.
				double newValue = parameter != null ? (double)(parameter.Value) : m_NonInteractiveValue;

				// Captured before SetValue so the log records the value that was replaced.
				object oldValue = valueProperty.GetTypedValue<double>();
				valueProperty.SetValue(newValue, RALROVO.SCADA.Shared.Data.ValuePropertyAttributes.NowAndGood, false);

				retval.LogWritten = LogValueChangedByActionInDefaultManner(
					eventSystems, principal?.Identity, m_TargetPropertyName, "Double", oldValue, valueProperty.Unit, newValue, valueProperty.Unit);
			}
			else
			{
				// Reached when no value property has the target name. The value is not written,
				// and the log call's result becomes LogWritten.
				retval.LogWritten = LogMisconfiguredInDefaultManner(eventSystems, principal?.Identity, m_TargetPropertyName, "Double");
			}

			return retval;
		}


		#region Read/Write
		public override string DefaultName
		{
			get { return "analogInitAction"; }
		}
		#endregion
	}

	public class AnalogValueInitActionPropertyDescription : DPPropertyDescription
	{
		public AnalogValueInitActionPropertyDescription()
			: base("Analog init")
		{
		}

		public override bool IsActionProperty
		{
			get { return true; }
		}

		/// <summary>
		/// Index 0 must be the string name and index 1 the parent DataPoint, or the casts throw.
		/// </summary>
		public override RALROVO.SCADA.Shared.Data.DPProperty CreateInstance(params object[] creationParameters)
		{
			return new AnalogValueInitActionProperty((string)creationParameters[0], (RALROVO.SCADA.Shared.Data.DataPoint)creationParameters[1]);
		}
	}
}
