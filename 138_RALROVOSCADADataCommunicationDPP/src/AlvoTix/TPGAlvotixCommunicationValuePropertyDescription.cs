using System;

using RALROVO.SCADA.Shared.Data;
using RALROVO.SCADA.Shared.Plugins;

namespace RALROVO.SCADA.Data.CommunicationDPPropertiesRT2.AlvoTix
{
	public class TPGAlvoTixCommunicationValuePropertyDescription : DPProperties.DPPropertyDescription
	{
		public TPGAlvoTixCommunicationValuePropertyDescription()
			: base("TPG AlvoTix RT2 Comm Variable") { }

		/// <summary>
		/// Gets a value indicating whether the property represents processes (actions) or not (values).
		/// </summary>
		public override bool IsActionProperty { get { return false; } }

		public override DPProperty CreateInstance(params object[] creationParameters) {
			// Expects creationParameters[0] to be the name and [1] the data point; the unit is
			// always empty.
			return new TPGAlvoTixCommunicationValueProperty((string)creationParameters[0], String.Empty, (DataPoint)creationParameters[1]);
		}
	}
}
