/*
 * An action that writes a TPGValue into another value property of its parent data point, chosen by
 * name. With interactive input on, CreateActionParameterWrapper hands out a TPGValue wrapper, and
 * that wrapper's value is used at execution. Otherwise no wrapper is created and the stored
 * non-interactive value is written. Execution logs either the value change or, when the named
 * property is absent, a misconfiguration. The three settings are saved and loaded as separate
 * elements after the base content.
 */
using RALROVO.Core.Access.Authentication;
using RALROVO.Core.Persistence.Serialization;

using RALROVO.JalmeDor.SCADA.Runtime.Shared.Data;

using RALROVO.SCADA.Shared.Data;
using RALROVO.SCADA.Shared.Events;

using RALROVO.SCADA.Data.CommunicationDPProperties.ExtensionMethods;

namespace RALROVO.SCADA.Data.CommunicationDPProperties.ActionProperties
{
	/// <summary>
	/// If not stated directly otherwise each method requires to be executed inside lock
	/// held by <see cref="SyncLockForDPPropertyAccess"/>.
	/// </summary>
	[SerializationGuid("616A7E7C-37A5-4D4D-B084-4E7F942F15E6")]
	public class TPGValueSetActionProperty : DPActionProperty
	{
		/// <summary>
		/// Looked up on the parent data point at execution. A name with no matching value property
		/// makes execution log a misconfiguration instead of writing.
		/// </summary>
		private string m_TargetPropertyName;
		private bool m_InteractiveValueInput;
		private TPGValue m_NonInteractiveValue;


		public TPGValue NonInteractiveValue
		{
			get
			{
				return m_NonInteractiveValue;
			}
			set
			{
				m_NonInteractiveValue = value;
			}
		}


		public bool InteractiveValueInput
		{
			get
			{
				return m_InteractiveValueInput;
			}
			set
			{
				m_InteractiveValueInput = value;
			}
		}


		public string TargetPropertyName
		{
			get
			{
				return m_TargetPropertyName;
			}
			set
			{
				m_TargetPropertyName = value;
			}
		}


		public TPGValueSetActionProperty(DataPoint parentDataPoint)
			: this("???", parentDataPoint) { }
		
		
		public TPGValueSetActionProperty(string name, DataPoint parentDataPoint)
			: base(name, parentDataPoint)
		{
			// This constructor leaves interactive input off and the non-interactive value at its
			// type default. Reading content with the default for the interactive element gives
			// true instead.
			m_TargetPropertyName = "Output";
		}


		public TPGValueSetActionProperty(string name, string targetPropertyName, bool interactiveValueInput, TPGValue nonInteractiveValue, DataPoint parentDataPoint)
			: base(name, parentDataPoint)
		{
			m_TargetPropertyName = targetPropertyName;
			m_InteractiveValueInput = interactiveValueInput;
			m_NonInteractiveValue = nonInteractiveValue;
		}


		public override bool IsServerProperty { get { return false; } }


		public override bool IsDefinitionProperty { get { return false; } }


		public override ActionParameterSerializationWrapper CreateActionParameterWrapper()
		{
			// Only interactive actions get a wrapper, and it starts at the minimal well-defined
			// value.
			if (m_InteractiveValueInput)
			{
				return new TPGValueActionParameterSerializationWrapper();
			}
			else
			{
				return null;
			}
		}


		public override ExecuteActionResult ExecuteActionInDefaultManner(ActionParameterSerializationWrapper parameter, PrincipalBase principal, IEventSystemRegister eventSystems, IActionsRegister executeActions)
		{
			ExecuteActionResult result = ExecuteActionResult.ExecutedInDefaultMannerBase;

			var originalProperty = m_ParentDataPoint.GetValueProperty(m_TargetPropertyName);

			if (originalProperty != null)
			{
				// An interactive call with a null parameter falls back to the non-interactive
				// value, just as every non-interactive call does.
				TPGValue newValue = (m_InteractiveValueInput && parameter != null) ? (TPGValue)parameter.Value : m_NonInteractiveValue;
				// The value is written before logging, so the change log entry comes after the
				// property has been updated.
				originalProperty.SetValue(newValue, ValuePropertyAttributes.NowAndGood, false);
				
				result.LogWritten = LogValueChangedByActionInDefaultManner(eventSystems, principal?.Identity, m_TargetPropertyName, "TPG", "N/A", null, "N/A", null);
			}
			else
			{
				result.LogWritten = LogMisconfiguredInDefaultManner(eventSystems, principal?.Identity, m_TargetPropertyName, "TPG");
			}

			return result;
		}


		public override string DefaultName { get { return "tpgSetAction"; } }


		protected override void ReadContent_AlreadyLockedBySyncLockForDPPropertyAccess(IReader reader)
		{
			base.ReadContent_AlreadyLockedBySyncLockForDPPropertyAccess(reader);

			// The third arguments are the defaults: interactive true, the minimal well-defined
			// value as XML, and the target name Output.
			m_InteractiveValueInput = reader.ReadValueAsElement<bool>("http://dev.jalmedor.eu/scada/comm-props", "interactive", true);
			m_NonInteractiveValue = TPGValueExtensions.CreateFromXMLString(reader.ReadValueAsElement<string>("http://dev.jalmedor.eu/scada/comm-props", "nonInteractiveValue", TPGValueExtensions.GetXMLString(TPGValue.CreateMinimalWellDefined())));
			m_TargetPropertyName = reader.ReadValueAsElement<string>("http://dev.jalmedor.eu/scada/comm-props", "target", "Output");
		}


		protected override void WriteContent_AlreadyLockedBySyncLockForDPPropertyAccess(IWriter writer)
		{
			base.WriteContent_AlreadyLockedBySyncLockForDPPropertyAccess(writer);

			writer.WriteValueAsElement<bool>("http://dev.jalmedor.eu/scada/comm-props", "interactive", m_InteractiveValueInput);
			writer.WriteValueAsElement<string>("http://dev.jalmedor.eu/scada/comm-props", "nonInteractiveValue", m_NonInteractiveValue.GetXMLString());
			writer.WriteValueAsElement<string>("http://dev.jalmedor.eu/scada/comm-props", "target", m_TargetPropertyName);
		}
	}
}
