/*
 * Describes the TorsaRix settings property type and creates its instances.
 */
using RALROVO.Core.Persistence.Serialization;
using RALROVO.SCADA.Shared.Data;
using RALROVO.SCADA.Shared.Plugins.DPProperties;
using RALROVO.SCADA.Shared.Plugins;
using RALROVO.SCADA.Shared.Runtime;

namespace RALROVO.SCADA.Data.HistoryProperties.BasicPack.TorsaRixV2
{
	public class TorsaRixSettingsValuePropertyDescription : DPPropertyDescription
	{
		public TorsaRixSettingsValuePropertyDescription()
			: base("JalmeDor Db Settings")
		{
		}

		public override bool IsActionProperty => false;

		//from DPPropertyDescription
		public override DPProperty CreateInstance(params object[] creationParameters)
		{
			// Expects the property name at index 0 and the parent DataPoint at index 1; arguments
			// of other types fail the casts.
			return new TorsaRixSettingsValueProperty((string)creationParameters[0], (DataPoint)creationParameters[1]);
		}
	}
}
