/*
 * Switches the IDE between the default editing mode and remote debugging for the controllers in
 * the global "controllers" lookup. When leaving remote debug, the command closes each debug
 * channel and publishes a Local debug-mode event. When entering remote debug, it stores which
 * controllers take part in their EnabledInDebug property, publishes a RemoteDebug event and opens
 * channels for the enabled ones. A mode-change subscription removes every controller's overlay
 * icon once the mode is back to Default.
 */
namespace RALROVO.SharkPLC.IDE.Definitions
{
	using System;
	using System.Linq;
	using System.Windows.Input;
	using RALROVO.ApplicationModel.Definitions.Commands;
	using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
	using RALROVO.ApplicationModel.Definitions.Events;
	using RALROVO.ApplicationModel.Infrastructure;
	using RALROVO.ApplicationModel.Infrastructure.Document;
	using RALROVO.ApplicationModel.Infrastructure.Document.ItemProperty;
	using RALROVO.Controls.Wpf;
	using RALROVO.Core.Infrastructure.Events;
	using RALROVO.Core.Extensions;
	using RALROVO.SharkPLC.IDE.Definitions.BuildModel;
	using RALROVO.SharkPLC.IDE.Definitions.CodeModel.Service;
	using RALROVO.SharkPLC.IDE.Definitions.Commands;
	using RALROVO.SharkPLC.IDE.Definitions.CommunicationModel;
	using RALROVO.SharkPLC.IDE.Definitions.CommunicationModel.Codesys;
	using RALROVO.SharkPLC.IDE.Definitions.CommonModel;
	using RALROVO.SharkPLC.IDE.Definitions.CompilationModel;
	using RALROVO.SharkPLC.IDE.Definitions.Events;
	using RALROVO.SharkPLC.IDE.Definitions.MainUiModel;
	using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
	using RALROVO.SharkPLC.IDE.Views.Dialog;
	using RALROVO.Core.Gettext;
	using static RALROVO.Core.Gettext.GT;

	/// <summary>
	/// This part controls the switching to and from debug mode.
	/// </summary>
	static partial class DebugCommandImpl
	{
		/// <summary>
		/// Acts on every mode change whose resulting current mode is Default; the old/new tuple
		/// itself is not inspected.
		/// </summary>
		[EventSubscription]
		static IDisposable m_EditingModeChangedEventSubscription = ApplicationEvents.EditingModeChangedEvent.Subscribe
		(
			(Tuple<ModeIdentity, ModeIdentity> modeChange) =>
			{
				if (ModeManagerExtensions.IsCurrent(EditingModes.Default))
				{
					foreach (var controller in GlobalContext.LookupManager.GlobalLookup["controllers"])
					{
						ItemProperties.OverlayIconProperty.Set(controller, null);
					}
				}
			}
		);

		/// <summary>
		/// The can-execute check accepts any mode other than Default and RemoteDebug, but those two
		/// need at least one entry in the "controllers" lookup, which the single-controller branch
		/// relies on when it calls First().
		/// </summary>
		[CommandImplementation]
		static ICommand m_SwitchEditingContextCommandImplementation = new RoutedCommandModel<ModeIdentity>
		(
			BaseCommands.SwitchEditingContext,
			async newMode =>
			{
				// Sorting by name gives the selection dialog and the published event a stable
				// controller order.
				var itemsIn = ((GlobalContext.LookupManager.GlobalLookup["controllers"]).OfType<Item>().OrderBy(controller => controller.GetName())).ToArray();

				var controllers = (from c in itemsIn
								   select new
								   {
									   plc = c,
									   comm = ControllerProperties_Communication.DebugCommunicationChannelProperty.Get(c)
								   });

				// Materializing reads each channel property once; otherwise every later loop would
				// rerun the query.
				controllers = controllers.ToArray();

				// Only RemoteDebug to Default and Default to RemoteDebug do anything; every other
				// pair of current and requested modes changes nothing.
				if (ModeManagerExtensions.IsCurrent(EditingModes.RemoteDebug) && newMode == EditingModes.Default)
				{
					foreach (var controller in controllers)
					{
						if (controller.comm != null)
						{
							controller.comm.Close();
						}
					}
					#region Event publish
					Core.Extensions.EventExtensions.Publish(DebugEvents.DebugModeEvent, (DebugMode.Local, itemsIn));
					#endregion
				}
				else if (ModeManagerExtensions.IsCurrent(EditingModes.Default) && newMode == EditingModes.RemoteDebug)
				{
					// With several controllers, the dialog starts from each stored EnabledInDebug
					// flag and every row's choice is written back; a lone controller is simply
					// enabled.
					if (controllers.Count() > 1)
					{
						var selectControllerResult = await DialogLogicAsyncExtensions.ShowAsync
						(
							new SelectControllersDialog
							(
								new SelectControllersResult
								{
									DeployItems = itemsIn.Select
									(
										controller => new SelectControllersResultItem
										(
											controller,
											ControllerProperties.EnabledInDebug.Get(controller)
										)
									).ToArray()
								}
							),
							SH.Format(_("Select the controller to debug"), ""),
							null
						).OnResult();

						var UiSettingManager = RALROVO.SharkPLC.IDE.Controls.DataGridSettingsManager.Current.GetSettings("VariableBrowser");

						foreach (var item in selectControllerResult.DeployItems)
						{
							ControllerProperties.EnabledInDebug.Set(item.Controller, item.IncludeInDebug);
						}
					}
					else
					{
						ControllerProperties.EnabledInDebug.Set(controllers.First().plc, true);
					}

					// Pending image values are cleared for enabled controllers before the event is
					// published and before any channel opens.
					foreach (var controller in controllers)
					{
						if (ControllerProperties.EnabledInDebug.Get(controller.plc))
						{
							RuntimeInfoManager.Current.GetImageValues(controller.plc).ClearPendingValues();
						}
					}

					#region Event publish
					Core.Extensions.EventExtensions.Publish(DebugEvents.DebugModeEvent, (DebugMode.RemoteDebug, itemsIn));
					#endregion

					foreach (var controller in controllers)
					{
						if (ControllerProperties.EnabledInDebug.Get(controller.plc))
						{
							CommunicationModel.DebugChannel.Open(controller.plc);
							// Enabled controllers get the "Unknown" overlay as their channel
							// opens; the others get none.
							ItemProperties.OverlayIconProperty.Set(controller.plc, BitmapCache.GetCreate("pack://application:,,,/RALROVO.SharkPLC.IDE.DebugEngine;component/Resources/Images/overlay_Unknown_16_Enabled.png"));
						}
						else
						{
							ItemProperties.OverlayIconProperty.Set(controller.plc, null);
						}
					}
				}
			},
			x => ( x != EditingModes.Default && x != EditingModes.RemoteDebug ) || GlobalContext.LookupManager.GlobalLookup["controllers"].FirstOrDefault() != null
		);
	}
}
