/*
 * Adds simple-mode behaviour to the solution tree's add, autogen, mode-switch and library-update
 * commands. The four add-command finalizers read the items that the add command stored through
 * AddCommandContract. When simple mode is active, they mark each new data point and couple to
 * generate retained variables in the first "codeproj" entry from the global lookup. The couple and
 * code-unit commands create items, attach them to the target and publish them as the command
 * result through the same contract. Set-autogen applies a dialog's settings across the selection,
 * switch-to-full-mode clears the solution's simple-mode flag, and the library-update finalizer
 * carries generation settings over to same-named replacement data points.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using RALROVO.ApplicationModel;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core.Collections;
using RALROVO.Core.Extensions;
using RALROVO.SharkPLC.Compiler.STLib;
using RALROVO.SharkPLC.ExecutableImage;
using RALROVO.SharkPLC.IDE.Definitions.Behavior.Rules;
using RALROVO.SharkPLC.IDE.Definitions.Commands;
using RALROVO.SharkPLC.IDE.Definitions.CodeModel;
using RALROVO.SharkPLC.IDE.Definitions.ProjectModel;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using RALROVO.SharkPLC.IDE.Views.Dialog;
using RALROVO.Core.Gettext;
using RALROVO.ApplicationModel.View.Dialog;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using SimpleModeCommands = RALROVO.SharkPLC.IDE.Definitions.Commands.SolutionItemCommandsSimpleMode;
using FullModeCommands = RALROVO.SharkPLC.IDE.Definitions.Commands.SolutionItemCommands;

namespace RALROVO.SharkPLC.IDE.Definitions
{
    internal static class SolutionItemCommandImpl
    {
        /// <summary>
        /// Read once, when the type is initialized, and used later to build new couple items.
        /// </summary>
        private static Factory m_Factory = Factory.Current;

        /// <summary>
        /// Runs after AddDevice on a channel and reads the single device item that the command
        /// stored as its result.
        /// </summary>
        [ItemDefinition, Definition("channel")]
        static IDefinitionChunk m_AddDeviceCommandImplementation = ItemCommandDefinition.CreateFinalizer<Item, object>(
            FullModeCommands.AddDevice, (channel, par) =>
            {
                // In full mode the finalizer does nothing, so devices added there keep their data
                // points' default generation settings.
                if (!GuiModesSimpleMode.SimpleMode.IsCurrent())
                {
                    return;
                }

                // Only the first entry under the "codeproj" key is used; any further entries are
                // ignored.
                var codeproj = (Item)((IEnumerable<object>)GlobalContext.LookupManager.GlobalLookup["codeproj"]).FirstOrDefault();
                var inputPlc = AddCommandContract.TryGetResult<Item>(channel);
                // Only direct children of the new device are covered, and both plain data points
                // and couples get the same three settings.
                foreach (var dp in inputPlc.Children.WhereIsAnyItemOf("datapoint", "dpcouple"))
                {
                    dp.Set(DataPointPropertiesSimpleMode.GenerateVariables, true);
                    dp.Set(DataPointPropertiesSimpleMode.GenerateVariablesRetain, true);
                    // The project is stored as a reference obtained through GetRef rather than as
                    // the item itself.
                    dp.Set(DataPointPropertiesSimpleMode.GeneratedVariablesTargetProject, codeproj.GetRef());
                }
            });

        /// <summary>
        /// Same as the single-device finalizer, except that the result is an array and every device
        /// in it is processed.
        /// </summary>
        [ItemDefinition, Definition("channel")]
        static IDefinitionChunk m_AddDevicesCommandImplementation = ItemCommandDefinition.CreateFinalizer<Item, object>(
            FullModeCommands.AddDevices, (channel, par) =>
            {
                if (!GuiModesSimpleMode.SimpleMode.IsCurrent())
                {
                    return;
                }

                var codeproj = (Item)((IEnumerable<object>)GlobalContext.LookupManager.GlobalLookup["codeproj"]).FirstOrDefault();
                foreach (var device in AddCommandContract.TryGetResult<Item[]>(channel))
                {
                    foreach (var dp in device.Children.WhereIsAnyItemOf("datapoint", "dpcouple"))
                    {
                        dp.Set(DataPointPropertiesSimpleMode.GenerateVariables, true);
                        dp.Set(DataPointPropertiesSimpleMode.GenerateVariablesRetain, true);
                        dp.Set(DataPointPropertiesSimpleMode.GeneratedVariablesTargetProject, codeproj.GetRef());
                    }
                }
            });

        /// <summary>
        /// The library variant reads a List&lt;Item&gt; result. The null check means nothing is
        /// changed when no list was stored. The settings are written in a different order but with
        /// the same values.
        /// </summary>
        [ItemDefinition, Definition("channel")]
        static IDefinitionChunk m_AddLibraryDeviceCommandImplementation = ItemCommandDefinition.CreateFinalizer<Item, object>(
            FullModeCommands.AddLibraryDevice, (channel, par) =>
            {
                if (!GuiModesSimpleMode.SimpleMode.IsCurrent())
                {
                    return;
                }

                var codeproj = (Item)((IEnumerable<object>)GlobalContext.LookupManager.GlobalLookup["codeproj"]).FirstOrDefault();
                var devices = AddCommandContract.TryGetResult<List<Item>>(channel);
                if (devices != null)
                {
                    foreach (var device in devices)
                    {
                        foreach (var dp in device.Children.WhereIsAnyItemOf("datapoint", "dpcouple"))
                        {
                            dp.Set(DataPointPropertiesSimpleMode.GeneratedVariablesTargetProject, codeproj.GetRef());
                            dp.Set(DataPointPropertiesSimpleMode.GenerateVariables, true);
                            dp.Set(DataPointPropertiesSimpleMode.GenerateVariablesRetain, true);
                        }
                    }
                }
            });

        /// <summary>
        /// On a device, the stored result is the array of new data points themselves, so they are
        /// updated directly instead of through Children.
        /// </summary>
        [ItemDefinition, Definition("device")]
        static IDefinitionChunk  m_AddDataPointCommandImplementation = ItemCommandDefinition.CreateFinalizer<Item, object>(
            FullModeCommands.AddDataPoint, (x, par) =>
            {
                if (!GuiModesSimpleMode.SimpleMode.IsCurrent())
                {
                    return;
                }

                var codeproj = (Item)((IEnumerable<object>)GlobalContext.LookupManager.GlobalLookup["codeproj"]).FirstOrDefault();
                foreach (var dp in AddCommandContract.TryGetResult<Item[]>(x))
                {
                    dp.Set(DataPointPropertiesSimpleMode.GenerateVariables, true);
                    dp.Set(DataPointPropertiesSimpleMode.GenerateVariablesRetain, true);
                    dp.Set(DataPointPropertiesSimpleMode.GeneratedVariablesTargetProject, codeproj.GetRef());
                }
            });

        /// <summary>
        /// The first delegate builds the couple and only stores it as the result. The second
        /// delegate reads it back and adds it to the device, so insertion happens in that second
        /// step. The third delegate allows the command only on generic, non-library devices while
        /// no routed command is active and the default editing mode is current.
        /// </summary>
        [ItemDefinition, Definition("device")]
        static IDefinitionChunk m_AddDataPointCoupleCommandImplementation = ItemCommandDefinition.Create<Item, object>(
            SimpleModeCommands.AddDataPointCouple, (x, par) =>
            {
                // Base name that is later replaced if it collides.
                const String name = "C1";
                // A new couple starts as Bool with the built-in communication value type.
                Item dpcouple = (Item)m_Factory.Create("dpcouple",
                    ItemProperties.NameProperty, name,
                    DataPointProperties.TypeProperty, LibraryElementReference.Create(ElementaryType.Bool),
                    DataPointProperties.CommValueTypeProperty, IOBinaryParsingBaseParameters.VariableType.BuiltIn);

                // Checked against the target device, so a second couple added to the same device
                // does not keep "C1" if that name is already in use.
                var theName = SolutionRules.DetermineNonCollidingNewName(dpcouple, x, name);
                dpcouple.SetName(theName);
                AddCommandContract.SetResult(x, dpcouple);
            }, (x, par) =>
            {
                var dpcouple = AddCommandContract.TryGetResult<Item>(x);
                x.Children.Add(dpcouple);
            },
            (x, par) => DeviceProperties.IsGeneric.Get(x)
                     && DeviceProperties.DeviceRoleProperty.Get(x) != DeviceRole.Library
                     && !KeyedSingletonActivityContext.AnyKeyOfType<RoutedCommand>()
                     && EditingModes.Default.IsCurrent(),
            (x, par) => true
        );

        /// <summary>
        /// Registered for both projects and directories. par.Item1 is passed to ShowAsync, and
        /// par.Item2 preselects the unit kind. The predicate requires par to be non-null because
        /// both are read.
        /// </summary>
        [ItemDefinition, Definition("project")]
        [Definition("directory")]
        static IDefinitionChunk m_AddCodeUnitCommandImplementation = ItemCommandDefinition.Create<Item, Tuple<string, CodeUnitKind>>(
            SimpleModeCommands.AddCodeUnit, async (project, par) =>
            {
                // The dialog is told whether simple mode is current.
                var dialog = NewCodeUnitDialog.Create(project, GuiModesSimpleMode.SimpleMode.IsCurrent());
                dialog.SelectedCodeUnitKind = par.Item2;
                // Preselects the first offered language, or null if the list is empty.
                dialog.SelectedLanguage = dialog.Languages.FirstOrDefault();
                // The dialog yields a FactoryPrototype, which is instantiated into the new code
                // unit before being attached and published as the result.
                Item codeunit = (await ((IDialogLogic<FactoryPrototype>)dialog).ShowAsync(par.Item1).OnResult()).Instantiate<Item>(null, null);
                project.Children.Add(codeunit);
                AddCommandContract.SetResult(project, codeunit);
            }, (x, par) => !KeyedSingletonActivityContext.AnyKeyOfType<RoutedCommand>()
                           && EditingModes.Default.IsCurrent()
                           && par != null);

        /// <summary>
        /// Offered for any selectable views. It is enabled when a selected device or channel has a
        /// "datapoint" descendant or a data point is selected directly; couples alone do not enable
        /// it.
        /// </summary>
        [CommandImplementation]
        static ICommand m_SetAutogenCommandImplementation = CommandFactory.Create<IModelView<Item>, object>(
            "ISelectable", SimpleModeCommands.SetAutogen, async (itemViews, parameter) =>
            {
                // Settings are only applied after the dialog returns its SetAutogenInfo.
                var info = await RALROVO.Core.Extensions.DialogLogicAsyncExtensions.ShowAsync<SetAutogenInfo>((IDialogLogic<SetAutogenInfo>)SetAutogenDialog.Create(), GT._("Set Autogen")).OnResult();
                // Collects every datapoint and dpcouple under selected devices and channels, plus
                // directly selected data points, and keeps only those whose couple reference has
                // no target. A data point that is selected together with its device appears twice
                // and simply receives the same values again.
                var dataPoints = itemViews.Select(itemView => itemView.WrappedItem)
                                          .Where(item => item.IsAnyItemOf("device", "channel"))
                                          .SelectMany(item => item.Descendants().OfType<Item>().WhereIsAnyItemOf("datapoint", "dpcouple"))
                                          .Concat(itemViews.Select(itemView => itemView.WrappedItem).Where(item => item.IsItem("datapoint")))
                                          .Where(dp => DataPointPropertiesSimpleMode.CoupleReferenceProperty.Get(dp).Target == null);
                foreach (var dp in dataPoints)
                {
                    // Data points with the Attribute role are changed only when IncludeAttributes
                    // is set; all other roles are always changed.
                    if (info.IncludeAttributes || DataPointProperties.RoleProperty.Get(dp) != DataPointRole.Attribute)
                    {
                        dp.Set(DataPointPropertiesSimpleMode.GenerateVariables, info.AutogenEnabled);
                        // Disabling only clears GenerateVariables. The retain flag and target
                        // project keep their previous values, so re-enabling later overwrites them
                        // with the new dialog values.
                        if (info.AutogenEnabled)
                        {
                            dp.Set(DataPointPropertiesSimpleMode.GenerateVariablesRetain, info.Retain);
                            dp.Set(DataPointPropertiesSimpleMode.GeneratedVariablesTargetProject, info.TargetProject);
                        }
                    }
                }
            },
            (itemViews, parameter) => !KeyedSingletonActivityContext.AnyKeyOfType<RoutedCommand>()
                                      && EditingModes.Default.IsCurrent()
                                      && (itemViews.Select(itemView => itemView.WrappedItem).Where(item => item.IsItem("device") || item.IsItem("channel")).Any(item => item.Descendants().WhereIsItem("datapoint").Count() > 0)
                                      || itemViews.Select(itemView => itemView.WrappedItem).Any(item => item.IsItem("datapoint")))
        );

        /// <summary>
        /// Enabled only in simple mode, in the default editing mode, with no routed command active,
        /// and when the selection contains a solution item.
        /// </summary>
        [CommandImplementation]
        [Definition("solution")]
        static ICommand m_SwitchToFullModeCommandImplementation = CommandFactory.Create<IModelView<Item>, object>(
            "ISelectable", SimpleModeCommands.SwitchToFullMode, async (itemViews, parameter) =>
            {
                // The confirmation dialog is awaited before anything changes.
                await ((IDialogLogic<object>)new NotificationDialog(GT._("Do you really want to switch to Full Mode?"), GT._("This is a one-way ticket!"), null)).ShowAsync(GT._("Switch to Full Mode")).OnResult();
                // The predicate guarantees that a solution is among the selected items. If several
                // are selected, only the first is switched.
                var solution = itemViews.Select(i => i.WrappedItem).WhereIsItem("solution").FirstOrDefault();
                // No command in this class sets the flag back to true.
                solution.Set(SolutionPropertiesSimpleMode.IsInSimpleMode, false);
            }, (itemViews, parameter) => !KeyedSingletonActivityContext.AnyKeyOfType<RoutedCommand>()
                                         && EditingModes.Default.IsCurrent()
                                         && GuiModesSimpleMode.SimpleMode.IsCurrent()
                                         && itemViews.Select(i => i.WrappedItem).WhereIsItem("solution").FirstOrDefault() != null
        );
        
        /// <summary>
        /// After items are replaced from a library, this copies each old data point's generation
        /// settings onto its replacement.
        /// </summary>
        [CommandImplementation]
        static ICommand m_UpdateFromLibraryCommandFinalizer = CommandFactory.CreateFinalizer<Item>(FullModeCommands.UpdateFromLibrary, _ =>
        {
            // If the contract reports that the operation is not allowed, no settings are copied.
            if (!UpdateFromLibraryCommandContract.IsOperationAllowed())
            {
                return;
            }

            // Each target is paired with its library replacement; targets without a replacement
            // are skipped.
            foreach (Item plc in UpdateFromLibraryCommandContract.GetTargets())
            {
                Item libraryPlc = UpdateFromLibraryCommandContract.GetReplacement(plc);
                if (libraryPlc != null)
                {
                    // Only direct "datapoint" children are matched, by name, so couples are not
                    // carried over.
                    foreach (Item dp in plc.Children.OfType<Item>().WhereIsItem("datapoint") ?? Enumerable.Empty<Item>())
                    {
                        foreach (Item libraryDp in libraryPlc.Children.OfType<Item>().WhereIsItem("datapoint") ?? Enumerable.Empty<Item>())
                        {
                            // For example, an old data point "Temp" with GenerateVariables set to
                            // true gives the library's "Temp" true as well, along with its target
                            // project, variable set, name set and retain flag.
                            if (dp.GetName() == libraryDp.GetName())
                            {
                                libraryDp.Set(DataPointPropertiesSimpleMode.GenerateVariables, dp.Get(DataPointPropertiesSimpleMode.GenerateVariables));
                                libraryDp.Set(DataPointPropertiesSimpleMode.GeneratedVariablesTargetProject, dp.Get(DataPointPropertiesSimpleMode.GeneratedVariablesTargetProject));
                                libraryDp.Set(DataPointPropertiesSimpleMode.GeneratedVariableSet, dp.Get(DataPointPropertiesSimpleMode.GeneratedVariableSet));
                                libraryDp.Set(DataPointPropertiesSimpleMode.GeneratedVariablesNameSet, dp.Get(DataPointPropertiesSimpleMode.GeneratedVariablesNameSet));
                                libraryDp.Set(DataPointPropertiesSimpleMode.GenerateVariablesRetain, dp.Get(DataPointPropertiesSimpleMode.GenerateVariablesRetain));
                                // Only the first library data point with a matching name receives
                                // the settings; later duplicates with that name are left
                                // unchanged.
                                break;
                            }
                        }
                    }
                }
            }
        });

    }
}
