using System;

using RALROVO.SCADA.Shared.Data;
using RALROVO.SCADA.Shared.Plugins;

namespace RALROVO.SCADA.Data.CommunicationDPPropertiesRT2
{
	public class StringRt2CommunicationValuePropertyDescription: DPProperties.DPPropertyDescription {
		public StringRt2CommunicationValuePropertyDescription()
			: base("String RT 2 Comm Variable") { }

		/// <summary>
		/// Gets a value indicating whether the property represents processes (actions) or not (values).
		/// </summary>
		public override bool IsActionProperty { get { return false; } }

		public override DPProperty CreateInstance(params object[] creationParameters) {
			// Expects creationParameters[0] to be the name and [1] the data point; other shapes
			// throw a cast or index exception.
			return new StringRt2CommunicationValueProperty((string)creationParameters[0], String.Empty, (DataPoint)creationParameters[1]);
		}
	}
}
