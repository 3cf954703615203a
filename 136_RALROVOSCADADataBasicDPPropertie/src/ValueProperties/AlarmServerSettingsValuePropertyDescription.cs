/*
 * Describes the "Alarm server settings" property kind and creates AlarmServerSettingsValueProperty
 * instances for it.
 */
using System.Windows;

using RALROVO.Core;
using RALROVO.Core.Persistence;
using RALROVO.SCADA.Shared.Data;
using RALROVO.SCADA.Shared.Plugins;
using RALROVO.SCADA.Shared.Plugins.DPProperties;

namespace RALROVO.SCADA.Data.BasicDPProperties.ValueProperties {

	public class AlarmServerSettingsValuePropertyDescription : DPPropertyDescription {

		public AlarmServerSettingsValuePropertyDescription() : base("Alarm server settings") { }

		public override bool IsActionProperty {
			get { return false; }
		}

		/// <summary>
		/// Expects creationParameters[0] to be the name string and [1] the parent DataPoint; the
		/// new property starts with a default value and null run services.
		/// </summary>
		public override DPProperty CreateInstance(params object[] creationParameters) {
			return new AlarmServerSettingsValueProperty((string) creationParameters[0], (DataPoint) creationParameters[1]);
		}
	}
}
