/*
 * When a controller item is added to the solution, two property-changed handlers are attached to
 * it on the UI thread. The IDisposable subscriptions are kept in transient properties on that
 * item. A change to DeviceId or ConfigurationType refreshes PlatformAndDeviceId. A
 * ConfigurationType change also makes sure that Configuration holds parameters whose TypeId
 * matches the new type, replacing them with an empty set when they do not. During undo or redo,
 * only the refresh runs.
 */
using System;

using RALROVO.ApplicationModel.Definitions.CompositionAttributes;

using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core.Extensions;
using RALROVO.SharkPLC.IDE.Definitions.Events;
using Event = Microsoft.Practices.Composite.Presentation.Events;

namespace RALROVO.SharkPLC.IDE.Definitions.SolutionModel
{
	static class SolutionModelRulesControllerHwTools
	{
		/// <summary>
		/// The property is transient, so the subscription lives only in memory alongside the item.
		/// </summary>
		[ItemDefinition, Definition("controller")]
		static readonly PropertyDefinitionBase<IDisposable> ConfigurationTypeChangedHandlerSubscriptionProperty = PropertyDefinitions.DefineSimple<IDisposable>("ConfigurationTypeChangedHandlerSubscriptionProperty", flags: PropertyFlags.IsTransient);

		[ItemDefinition, Definition("controller")]
		static readonly PropertyDefinitionBase<IDisposable> DeviceIdChangedHandlerSubscriptionProperty = PropertyDefinitions.DefineSimple<IDisposable>("DeviceIdChangedHandlerSubscriptionProperty", flags: PropertyFlags.IsTransient);

		[EventSubscription]
		static readonly IDisposable ControllerAdded = SolutionEvents.ItemAddedEvent.Subscribe(x =>
		{
			ConfigurationTypeChangedHandlerSubscriptionProperty.Set(x, x.AddPropertyChangedHandler(_x =>
			{
				ControllerProperties_Configuration.PlatformAndDeviceId.Refresh(_x);

				// Undo and redo return at this point, after the refresh, so they do not assign a
				// new Configuration themselves.
				if (_x.GetContext().IsPerformingUndoRedo())
				{
					return;
				}

				var newConfigParams = ControllerProperties_Configuration.Configuration.Get(_x);

				// Example: when the type changes from "config.param.Shark" to
				// "config.param.Emulator", the old parameters fail the TypeId check and are
				// replaced by an empty Emulator set.
				if (newConfigParams == null || newConfigParams.TypeId != ControllerProperties_Configuration.ConfigurationType.Get(_x))
				{
					var parameters = new ControllerConfigurationParameters(ControllerProperties_Configuration.ConfigurationType.Get(_x));
					ControllerProperties_Configuration.Configuration.Set(_x, parameters);
				}
				else if (ControllerProperties_Configuration.Configuration.GetLast(_x) == null)
				{
					ControllerProperties_Configuration.Configuration.Set(_x, newConfigParams.Clone());
				}
			}, ControllerProperties_Configuration.ConfigurationType.Name));

			DeviceIdChangedHandlerSubscriptionProperty.Set(x, x.AddPropertyChangedHandler(_x =>
			{
				ControllerProperties_Configuration.PlatformAndDeviceId.Refresh(_x);
			}, ControllerProperties_Configuration.DeviceId.Name));
		}, Event.ThreadOption.UIThread, x => x.IsItem("controller"));
	}
}
