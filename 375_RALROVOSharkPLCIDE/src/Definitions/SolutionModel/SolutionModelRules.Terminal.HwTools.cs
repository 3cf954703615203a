/*
 * When a terminal item is added, a handler is attached on the UI thread that refreshes the
 * terminal's PlatformAndDeviceId whenever DeviceId changes. The subscription is stored in a
 * transient property on the item. The property name carries a "Terminal" prefix, so it differs
 * from the controller's property name.
 */
using System;

using RALROVO.ApplicationModel.Definitions.CompositionAttributes;

using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core.Extensions;
using RALROVO.SharkPLC.IDE.Definitions.Events;
using Event = Microsoft.Practices.Composite.Presentation.Events;

namespace RALROVO.SharkPLC.IDE.Definitions.SolutionModel
{
	static class SolutionModelRulesTerminalHwTools
	{
		[ItemDefinition, Definition("terminal")]
		static readonly PropertyDefinitionBase<IDisposable> DeviceIdChangedHandlerSubscriptionProperty = PropertyDefinitions.DefineSimple<IDisposable>("TerminalDeviceIdChangedHandlerSubscriptionProperty", flags: PropertyFlags.IsTransient);

		[EventSubscription]
		static readonly IDisposable TerminalAdded = SolutionEvents.ItemAddedEvent.Subscribe(x =>
		{
			// Unlike the controller rule, nothing here watches a configuration type, and only
			// DeviceId changes trigger the refresh.
			DeviceIdChangedHandlerSubscriptionProperty.Set(x, x.AddPropertyChangedHandler(_x =>
			{
				TerminalProperties_Configuration.PlatformAndDeviceId.Refresh(_x);
			}, TerminalProperties_Configuration.DeviceId.Name));
		}, Event.ThreadOption.UIThread, x => x.IsItem("terminal"));
	}
}
