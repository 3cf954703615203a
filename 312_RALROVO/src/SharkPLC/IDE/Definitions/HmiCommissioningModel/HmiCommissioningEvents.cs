/*
 * Declares one shared event definition whose payload pairs an HMI commissioning mode with an array
 * of items.
 */
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;

namespace RALROVO.SharkPLC.IDE.Definitions.HmiCommissioningModel
{
	public static class HmiCommissioningEvents
	{
		public static readonly EventDefinition<(HmiCommissioningMode Mode, Item[] Items)> HmiCommissioningEvent = new();
	}
}
