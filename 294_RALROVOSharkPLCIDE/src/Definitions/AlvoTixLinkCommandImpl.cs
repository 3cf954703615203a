/*
 * Registers two AlvoTixLink command implementations: one adds variables picked from a dialog as
 * data points on the selected devices, and one is a command definition on channel items.
 * FindDevices turns a selection into devices that sit directly under a channel using the
 * AlvoTixLink protocol. The add command shows the variable dialog once and then, device by device,
 * invokes AddDataPoint with the chosen full names. It reads back the created items and fills in
 * their type, communication value type and, where the parameters support it, the GUID and full
 * name. Its can-execute check needs at least one such device, and every one must pass the solution
 * rule.
 */
using System;
using System.Windows.Controls;
using System.Windows.Input;
using System.Linq;
using System.Collections.Generic;

using RALROVO.ApplicationModel;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core.Extensions;
using RALROVO.Core.Gettext;
using RALROVO.Core.IO;
using RALROVO.Core.Utility;
using RALROVO.SharkPLC.ExecutableImage;
using RALROVO.SharkPLC.IDE.Definitions.Behavior.Rules;
using RALROVO.SharkPLC.IDE.Definitions.Commands;
using RALROVO.SharkPLC.IDE.Definitions.Hw;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using RALROVO.SharkPLC.IDE.Views.Dialog;
using RALROVO.SharkPLC.IDE.Definitions.CodeModel;

namespace RALROVO.SharkPLC.IDE.Definitions
{
    static internal class AlvoTixLinkCommandImpl
    {
        /// <summary>
        /// Each target is mapped to its device, duplicates are dropped, and only devices on a
        /// channel using the AlvoTixLink protocol are kept.
        /// </summary>
        private static Item[] FindDevices(IEnumerable<Item> targets)
        {
            // Targets with no device ancestor map to null, and OfType<Item> removes those nulls,
            // so an empty or unrelated selection gives an empty array.
            return targets.Select(t => t.ParentsAndSelfFirstOrDefault("device")).OfType<Item>().Distinct().Where(d => d.Parent.IsItem("channel") && ChannelProperties.CommunicationProtocol.Get(d.Parent) == AlvoTixLinkProtocol.Key).ToArray();
        }

        /// <summary>
        /// Registered under the ISelectable type name, so the delegates receive the current
        /// selection as targets.
        /// </summary>
        [CommandImplementation]
        private static ICommand m_AddVariableCommandImplementation = CommandFactory.Create<Item, object>(
            typeof(ISelectable).Name,
            AlvoTixLinkCommands.AddVariable
            , async delegate(IEnumerable<Item> targets, object par)
            {
                Item[] devices = FindDevices(targets);

                if (devices.Length > 0)
                {
                    VariableGuidFromAlvoTixProjDialog dialog = new VariableGuidFromAlvoTixProjDialog(DataGridSelectionMode.Extended);
                    // The context is captured before the first await so that later iterations can
                    // attach to the same command context again.
                    CommandContext context = CommandContext.Current;
                    // From the way the result is used, each tuple holds the variable's full name,
                    // its GUID and its library element reference, in that order.
                    Option<IEnumerable<Tuple<string, Guid, LibraryElementReference>>> selection = await dialog.ShowAsync(GT._("Select variables"));
                    
                    if (selection.HasValue)
                    {
                        Tuple<string, Guid, LibraryElementReference>[] result = selection.Value.ToArray();
                        if (result.Length > 0)
                        {
                            // The first device runs in the context that is still current, and each
                            // later device re-attaches the captured context first, because the
                            // previous device.Invoke was awaited.
                            bool first = true;
                            foreach (Item device in devices)
                            {
                                if (first == false)
                                {
                                    await context.AttachConfigureAwait();
                                }
                                else
                                {
                                    first = false;
                                }
                                // Only the full names are passed to AddDataPoint, and the created
                                // data points are then read back from the device's command result.
                                await device.Invoke(SolutionItemCommands.AddDataPoint, result.Select(v => v.Item1).ToArray());
                                Item[] added = AddCommandContract.TryGetResult<Item[]>(device, null);
                                // This loop requires the returned items to follow the order of the
                                // names passed in, so that added[iii] belongs to result[iii].
                                for(int iii = 0; iii < result.Length; iii++)
                                {
                                    DataPointProperties.TypeProperty.Set(added[iii], result[iii].Item3);
                                    DataPointProperties.CommValueTypeProperty.Set(added[iii], IOBinaryParsingBaseParameters.VariableType.BuiltIn);   // Should be intitialized since "Generic" needs it.                                
                                    DataPointParameters addedParameters = DataPointProperties.DataPointParameters.Get(added[iii]);
                                    // The GUID and full name are written only when the data point
                                    // has parameters that define the GUID property, and other
                                    // parameter kinds keep their defaults.
                                    if (addedParameters != null && AlvoTixLinkDataPointParameters.GuidOfSplcVariableProperty.IsDefinedFor(addedParameters))
                                    {
                                        AlvoTixLinkDataPointParameters.GuidOfSplcVariableProperty.Set(addedParameters, result[iii].Item2);
                                        AlvoTixLinkDataPointParameters.FullNameOfSplcVariableProperty.Set(addedParameters, result[iii].Item1);
                                    }
                                }
                            }
                        }
                    }
                }

            }
            , delegate(IEnumerable<Item> targets, object arg)
            {
                Item[] devices = FindDevices(targets);
                if (devices.Length == 0)
                    return false;
                // One device that fails the solution rule disables the command for the whole
                // selection.
                return devices.All(device => SolutionRules.ItemCommandCanExecutePredicate(device, arg));
            }
        );

        [ItemDefinition]
        [Definition("channel")]
        static private IDefinitionChunk m_CreateAlvoTixLinkDeviceCommandImplementation =
            ItemCommandDefinition.Create<Item, object>(
            AlvoTixLinkCommands.CreateAlvoTixLinkDevice
            , delegate (Item x, object par)
            {
            }
            , delegate (Item x, object par)
            {
                // This is true only in the default editing mode, and only if no RoutedCommand
                // keyed activity is running or an internal activity is active.
                return
                    (!KeyedSingletonActivityContext.AnyKeyOfType<RoutedCommand>() || InternalActivityContext.IsActive) &&
                    EditingModes.Default.IsCurrent();
            }
        );
    }
}
