/*
 * Writes a BasicTpgValue, taken from the execution parameter, into a named value property of the
 * parent data point. The target name falls back to "Output" when none is given to the constructor
 * or the saved element is missing. It is saved as an element after the base content.
 * CreateActionParameterWrapper gives callers a BasicTpgValueActionParameterSerializationWrapper to
 * fill, and execution casts that wrapper's Value back to BasicTpgValue. Unlike the analog action,
 * the log records old and new values only as "N/A" with no unit.
 */
using RALROVO.Core.Access.Authentication;
using RALROVO.Core.Persistence.Serialization;
using RALROVO.JalmeDor.RT2Com.Shared;
using RALROVO.SCADA.Shared.Data;
using RALROVO.SCADA.Shared.Events;
using RALROVO.SCADA.Shared.Plugins.DPProperties;

namespace RALROVO.SCADA.Data.BasicDPProperties.ActionProperties
{
	[SerializationGuidAttribute("98D1CA8A-D70C-43AB-A452-37A134FCE4ED")]
	public class BasicTpgValueSetActionProperty : RALROVO.SCADA.Shared.Data.DPActionProperty
	{
		#region Fields
		/// <summary>
		/// Name looked up through GetValueProperty on each execution; changing it redirects later
		/// executions.
		/// </summary>
		private string m_TargetPropertyName;
		#endregion

		#region Properties
		public string TargetPropertyName
		{
			get { return m_TargetPropertyName; }
			set { m_TargetPropertyName = value; }
		}
		#endregion

		#region Constructor
		public BasicTpgValueSetActionProperty(RALROVO.SCADA.Shared.Data.DataPoint parentDataPoint)
			: this("???", parentDataPoint)
		{
		}

		public BasicTpgValueSetActionProperty(string name, RALROVO.SCADA.Shared.Data.DataPoint parentDataPoint)
			: base(name, parentDataPoint)
		{
			m_TargetPropertyName = "Output";
		}

		/// <summary>
		/// Stores targetPropertyName as given, without the "Output" fallback of the two-argument
		/// constructor.
		/// </summary>
		public BasicTpgValueSetActionProperty(string name, string targetPropertyName, RALROVO.SCADA.Shared.Data.DataPoint parentDataPoint)
			: base(name, parentDataPoint)
		{
			m_TargetPropertyName = targetPropertyName;
		}
		#endregion

		#region Read/Write
		public override bool IsServerProperty
		{
			get { return false; }
		}

		public override bool IsDefinitionProperty
		{
			get { return false; }
		}
		#endregion

		/// <summary>
		/// Returns a new wrapper on each call, so every execution carries its own value. The
		/// wrapper starts with the minimal well-defined value until the caller sets one.
		/// </summary>
		public override RALROVO.SCADA.Shared.Data.ActionParameterSerializationWrapper CreateActionParameterWrapper()
		{
			return new BasicTpgValueActionParameterSerializationWrapper();
		}

		public override RALROVO.SCADA.Shared.Data.ExecuteActionResult ExecuteActionInDefaultManner(
			RALROVO.SCADA.Shared.Data.ActionParameterSerializationWrapper parameter,
			PrincipalBase principal,
			IEventSystemRegister eventSystems, IActionsRegister executeActions)
		{
			ExecuteActionResult retval = ExecuteActionResult.ExecutedInDefaultMannerBase;

			RALROVO.SCADA.Shared.Data.DPValueProperty valueProperty = m_ParentDataPoint.GetValueProperty(m_TargetPropertyName);
			if (valueProperty != null)
			{
				// parameter is expected to be the wrapper from CreateActionParameterWrapper. Its
				// Value must be a BasicTpgValue, or the cast throws before anything is written or
				// logged.
				valueProperty.SetValue((BasicTpgValue)(parameter.Value), RALROVO.SCADA.Shared.Data.ValuePropertyAttributes.NowAndGood, false);

				// The TPG content is not rendered: old and new values are passed as "N/A" with
				// null units.
				retval.LogWritten = LogValueChangedByActionInDefaultManner(eventSystems, principal?.Identity, m_TargetPropertyName, "TPG", "N/A", null, "N/A", null);
			}
			else
			{
				// No value property has the target name; nothing is written and only the
				// misconfiguration is logged.
				retval.LogWritten = LogMisconfiguredInDefaultManner(eventSystems, principal?.Identity, m_TargetPropertyName, "TPG");
			}

			return retval;
		}

		#region Read/Write
		public override string DefaultName
		{
			get { return "tpgSetAction"; }
		}

		/// <summary>
		/// Base content is read before the target element, in the same order WriteContent uses. A
		/// missing element gives "Output".
		/// </summary>
		protected override void ReadContent_AlreadyLockedBySyncLockForDPPropertyAccess(IReader reader)
		{
			base.ReadContent_AlreadyLockedBySyncLockForDPPropertyAccess(reader);

			m_TargetPropertyName = reader.ReadValueAsElement<string>("http://dev.jalmedor.eu/scada/basic-props", "target", "Output");
		}

		protected override void WriteContent_AlreadyLockedBySyncLockForDPPropertyAccess(IWriter writer)
		{
			base.WriteContent_AlreadyLockedBySyncLockForDPPropertyAccess(writer);

			writer.WriteValueAsElement("http://dev.jalmedor.eu/scada/basic-props", "target", m_TargetPropertyName);
		}
		#endregion
	}

	public class BasicTpgValueSetActionPropertyDescription : DPPropertyDescription
	{
		public BasicTpgValueSetActionPropertyDescription()
			: base("BasicTpg set")
		{
		}

		public override bool IsActionProperty
		{
			get { return true; }
		}

		public override RALROVO.SCADA.Shared.Data.DPProperty CreateInstance(params object[] creationParameters)
		{
			return new BasicTpgValueSetActionProperty((string)creationParameters[0], (RALROVO.SCADA.Shared.Data.DataPoint)creationParameters[1]);
		}
	}
}
