/*
 * Runs terminal detection for a "channel" item and adds the detected terminals to the project as
 * devices. A two-stage commissioning dialog runs first: a progress dialog, then a list of the
 * terminals found. Each terminal marked for import becomes a device through ImportModule, which
 * copies the selected prototype and stamps it with the bus position and prototype reference. The
 * devices are then generated on the channel inside a property-store transaction. The link-protocol
 * configuration is switched for the channel before generation and restored afterwards on the UI
 * context.
 */
using RALROVO.ApplicationModel;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.ApplicationModel.View.Dialog;
using RALROVO.Core.Extensions;
using RALROVO.Core.Gettext;
using RALROVO.SharkPLC.IDE.Definitions.Commands;
using RALROVO.SharkPLC.IDE.Definitions.Hw;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using RALROVO.SharkPLC.IDE.Definitions.Tasks;
using RALROVO.SharkPLC.IDE.Views.Dialog;
using System;
using System.Windows.Input;

namespace RALROVO.SharkPLC.IDE.Definitions
{
    internal static class KbusCommandImpl
    {
        private static Factory m_Factory = Factory.Current;

        [ItemDefinition, Definition("channel")]
        static IDefinitionChunk m_DetectTerminalsCommandImplementation =
            ItemCommandDefinition.Create<Item, object>(KbusCommands.DetectTerminals,
                async (x, par) =>
                {
                    DetectTerminalsResult result = new DetectTerminalsResult();
                    result.Endpoint = x;

                    // The stage factory receives the previous dialog. Null starts with the
                    // progress dialog, and the progress dialog leads to the found-terminals
                    // dialog. Any later dialog gets null, so no further stage is offered. The
                    // block below runs only when the commissioning yields a DetectTerminalsResult
                    // whose DetectedTerminals is non-null.
                    if ((await CommandImplCommon.ExecuteAdvancedCommissioningAsync(GT._("Detect terminals"), result, (prev, stageResult) =>
                    {
                        if (prev == null)
                            return PrevNextDialogLogic.CreateStage(new DetectTerminalsProgressDialog(stageResult), true, false, 1, false);
                        if (prev is DetectTerminalsProgressDialog)
                            return PrevNextDialogLogic.CreateStage(new DetectTerminalsFoundDialog(stageResult, false), false, false, 1, false);

                        return null;
                    })).GetValueOrDefault() is DetectTerminalsResult terminalsResult && terminalsResult.DetectedTerminals != null)
                    {
                        PropertyBackingStore ctx = PropertyBackingStore.Current;

                        // Wraps the configuration change, device creation and restore in one
                        // transaction on the current property store.
                        using (ctx.CreateTransaction())
                        {
                            // prevCfg keeps the configuration that was active before the switch,
                            // so the lambda at the end of the block can restore it.
                            Item prevCfg = ConfigurationHelpers.SetConfigurationForProperty(ChannelProperties.LinkProtocol, x);
                            GenerateChannelDevices newDevices = new GenerateChannelDevices();
                            newDevices.Channel = terminalsResult.ItemChannel;

                            foreach (KbusTerminals device in terminalsResult.DetectedTerminals)
                            {
                                // Terminals not flagged for import, or lacking a chosen prototype,
                                // are skipped. A null from ImportModule, caused by a missing
                                // prototype or an exception, also skips that terminal.
                                if (device.Import &&
                                    device.SelectedPrototype != null)
                                {
                                    var deviceItem = ImportModule(device, out var name);

                                    if (deviceItem != null)
                                        newDevices.CompleteDevicesToAdd.Add(new CompleteDevice(name, deviceItem));
                                }
                            }

                            await ChannelHelpers.GenerateChannel(newDevices);

                            // The restore is sent to the UI context only after GenerateChannel has
                            // completed.
                            GlobalContext.UIContext.SendInContext(state =>
                            {
                                ConfigurationHelpers.RestoreBackedUpConfiguration(prevCfg);
                            }, null);
                        }
                    }
                },
                (x, par) => (!KeyedSingletonActivityContext.AnyKeyOfType<RoutedCommand>() || InternalActivityContext.IsActive) && EditingModes.Default.IsCurrent());

        private static Item ImportModule(KbusTerminals terminal, out string deviceName)
        {
            // deviceName stays empty whenever no item is returned.
            deviceName = string.Empty;
            try
            {
                var prototype = DevicePrototypeFactory.Current.ProceedWithFullLoadIfRequired(terminal.SelectedPrototype);
                if (prototype != null)
                {
                    Item item = Factory.Current.DeepCopyItem(prototype);

                    KbusDeviceParameters param = (KbusDeviceParameters)SolutionModel.DeviceProperties.DeviceParameters.Get(item);

                    // The position is padded to two digits, and the name is read from the copied
                    // item. For example, position 3 with a prototype named "DI8" gives "03_DI8".
                    deviceName = $"{terminal.Position:D2}_{ItemProperties.NameProperty.Get(item)}";

                    KbusDeviceParameters.PositionOnBusProperty.Set(param, terminal.Position);

                    SolutionModel.DeviceProperties.PrototypeRef.Set(item, SolutionModel.DevicePrototypeProperties.PrototypeIdProperty.Get(prototype));

                    return item;
                }
                // This error is emitted only when the prototype cannot be obtained. Exceptions are
                // swallowed and return null without any error.
                CommonTaskHelpers.EmitError(GT._("Import kbus terminal"), SH.Format(GT._("Not found device prototype for terminal on position {0}, type {1}"), terminal.Position, terminal.Type));
            }
            catch (Exception)
            {
            }
            return null;
        }
    }
}
