/*
 * Declares an action property that cannot run through the default execution path. It asks for no
 * parameter and throws when executed in the default manner. It is neither a server nor a
 * definition property. It adds no saved content of its own, only a default name. The description
 * class marks it as an action and builds instances from a name and a parent data point.
 */
using RALROVO.Core.Access.Authentication;
using RALROVO.Core.Persistence.Serialization;
using RALROVO.SCADA.Shared.Data;
using RALROVO.SCADA.Shared.Diagnostics;
using RALROVO.SCADA.Shared.Events;
using RALROVO.SCADA.Shared.Plugins.DPProperties;
using System;

namespace RALROVO.SCADA.Data.BasicDPProperties.ActionProperties
{
	[SerializationGuidAttribute("36FC1C1E-B6C6-4960-AD51-8C91592F1009")]
	public class ApplyChangesActionProperty : RALROVO.SCADA.Shared.Data.DPActionProperty
	{
		#region Properties
		#endregion

		#region Constructor
		public ApplyChangesActionProperty(RALROVO.SCADA.Shared.Data.DataPoint parentDataPoint)
			: this("???", parentDataPoint)
		{
		}

		public ApplyChangesActionProperty(string name, RALROVO.SCADA.Shared.Data.DataPoint parentDataPoint)
			: base(name, parentDataPoint)
		{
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
		/// No input wrapper is offered, so callers send no parameter.
		/// </summary>
		public override RALROVO.SCADA.Shared.Data.ActionParameterSerializationWrapper CreateActionParameterWrapper()
		{
			return null;
		}

		public override RALROVO.SCADA.Shared.Data.ExecuteActionResult ExecuteActionInDefaultManner(
			RALROVO.SCADA.Shared.Data.ActionParameterSerializationWrapper parameter,
			PrincipalBase principal,
			IEventSystemRegister eventSystems, IActionsRegister executeActions)
		{
			// Every default execution ends here. Nothing is logged and no ExecuteActionResult is
			// produced.
			throw new InvalidOperationException("This property cannot be used in default manner.");
		}

		#region Others
		public override string DefaultName
		{
			get { return "applyChangesAction"; }
		}
		#endregion
	}

	public class ApplyChangesActionPropertyDescription : DPPropertyDescription
	{
		public ApplyChangesActionPropertyDescription()
			: base("Apply changes")
		{
		}

		public override bool IsActionProperty
		{
			get { return true; }
		}

		/// <summary>
		/// Expects a string name at index 0 and the parent DataPoint at index 1; other shapes fail
		/// the casts.
		/// </summary>
		public override RALROVO.SCADA.Shared.Data.DPProperty CreateInstance(params object[] creationParameters)
		{
			return new ApplyChangesActionProperty((string)creationParameters[0], (RALROVO.SCADA.Shared.Data.DataPoint)creationParameters[1]);
		}
	}
}
