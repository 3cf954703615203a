/*
 * Defines a data-point action that writes a TimeSpan into a named value property of the parent
 * data point, plus the description that creates it. The base class holds the target name, the
 * interactive flag and the configured value. CreateActionParameterWrapper decides whether a
 * parameter is requested. ExecuteActionInDefaultManner then applies either that parameter or the
 * configured value and logs the outcome.
 */
using System;
using RALROVO.SCADA.Shared.Data;
using RALROVO.Core;
using RALROVO.Core.Validation;
using RALROVO.Core.Persistence.Serialization;
using RALROVO.Core.Utility;
using RALROVO.Core.Access.Authentication;
using RALROVO.SCADA.Shared.Events;
using RALROVO.SCADA.Shared.Plugins.DPProperties;

namespace RALROVO.SCADA.Data.BasicDPProperties.ActionProperties
{
	/// <summary>
	/// Datovy bod - akcni vlastnost - co se stane pri zpracovani "inicializoval" z planovaciho systemu
	/// </summary>
	[SerializationGuid("CF56EB71-1737-44D1-9C24-73F0728FD58B")]
	public class TimeSpanValueInitActionProperty : ValueInitActionPropertyBase<TimeSpan>
	{
		public TimeSpanValueInitActionProperty(DataPoint parentDataPoint)
			: this("???", parentDataPoint)
		{
		}

		public TimeSpanValueInitActionProperty(string name, DataPoint parentDataPoint)
			: base(name, parentDataPoint)
		{
		}

		public TimeSpanValueInitActionProperty(string name, string targetPropertyName, bool interactiveValueInput, TimeSpan nonInteractiveValue, DataPoint parentDataPoint)
			: base(name, targetPropertyName, interactiveValueInput, nonInteractiveValue, parentDataPoint)
		{
 		}

		/// <summary>
		/// Interactive input asks for a TimeSpan parameter wrapper. Non-interactive input returns
		/// null, and a null parameter makes ExecuteActionInDefaultManner fall back to
		/// m_NonInteractiveValue.
		/// </summary>
		public override ActionParameterSerializationWrapper CreateActionParameterWrapper()
		{
			if (m_InteractiveValueInput)
				return new TimeSpanValueActionParameterSerializationWrapper();
			else
				return null;
		}

		public override ExecuteActionResult ExecuteActionInDefaultManner(ActionParameterSerializationWrapper parameter, Core.Access.Authentication.PrincipalBase principal, IEventSystemRegister eventSystems)
		{
			ExecuteActionResult result = ExecuteActionResult.ExecutedInDefaultMannerBase;
			// The target is looked up by name on every execution. When the lookup returns null,
			// nothing is written and only the misconfigured entry is logged.
			DPValueProperty targetProp = ParentDataPoint.GetValueProperty(m_TargetPropertyName);
			// A null principal is logged with a null name instead of throwing.
			string principalString = principal != null ? principal.Identity.Name : null;
			if (targetProp != null)
			{
				// Without a parameter (non-interactive input) the configured value is used. A
				// parameter must hold a TimeSpan, otherwise the cast throws.
				TimeSpan newValue = parameter != null ? (TimeSpan)parameter.Value : m_NonInteractiveValue;
				// The value is stored with the NowAndGood attributes. For example, a parameter of
				// 00:15:00 sets the target to fifteen minutes, whatever value is configured.
				targetProp.SetValue(newValue, ValuePropertyAttributes.NowAndGood, false);
				LogResultOfActionInDefaultManner("Setting TimeSpan of \"{1}\" by \"{0}\" on target property \"{2}\" to \"{3}\"", m_TargetPropertyName, newValue, principalString, eventSystems, out result.LogWritten);
			}
			else
			{
				LogResultOfActionInDefaultManner("Setting TimeSpan of \"{1}\" by \"{0}\" on property \"{2}\" is misconfigured.", m_TargetPropertyName, null, principalString, eventSystems, out result.LogWritten);
			}
			// result starts as ExecutedInDefaultMannerBase in both branches; the logging call
			// fills only its LogWritten flag.
			return result;
		}

		#region DPActionProperty Members

		public override string DefaultName
		{
			get { return @"timeSpanInitAction"; }
		}

		#endregion
	}


	/// <summary>
	/// Popis akcni property "inicializuj hodnotu"
	/// </summary>
	public class TimeSpanValueInitActionPropertyDescription : DPPropertyDescription
	{
		#region Constructor
		
		public TimeSpanValueInitActionPropertyDescription() : base("TimeSpan init") { }
		
		#endregion
		#region DPPropertyDescription Implementation
		
		public override bool IsActionProperty { get { return true; } }

		/// <summary>
		/// creationParameters must hold the name at index 0 and the parent DataPoint at index 1.
		/// Other types fail the casts, and an array with fewer than two items throws.
		/// </summary>
		public override DPProperty CreateInstance(params object[] creationParameters) 
		{
			return new TimeSpanValueInitActionProperty((string)creationParameters[0], (DataPoint)creationParameters[1]);
		}
		
		#endregion
	}
}
