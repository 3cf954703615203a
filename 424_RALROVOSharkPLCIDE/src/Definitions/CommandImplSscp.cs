/*
 * Implements the SSCP "add variable" command over the selected items. Each selection is resolved
 * to its distinct devices under SSCP channels, and those devices are grouped by the controller or
 * data source their parameters reference. For each group, a variable picker built from that
 * source's variable tree is shown. Data points named after the chosen variables are added to every
 * device in the group, and each new data point is then patched with its type, value kind and
 * variable reference. A single captured command context links the successive device invocations.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Input;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core.Extensions;
using RALROVO.Core.Gettext;
using RALROVO.Core.Utility;
using RALROVO.SharkPLC.Compiler.STLib;
using RALROVO.SharkPLC.Compiler.Utilities;
using RALROVO.SharkPLC.ExecutableImage;
using RALROVO.SharkPLC.IDE.Definitions.Commands;
using RALROVO.SharkPLC.IDE.Definitions.CodeModel;
using RALROVO.SharkPLC.IDE.Definitions.SelectVariableDialog;
using RALROVO.SharkPLC.IDE.Definitions.SelectVariableDialog.Wrappers;
using RALROVO.SharkPLC.IDE.Definitions.Hw;
using RALROVO.SharkPLC.IDE.Definitions.Behavior.Rules;
using RALROVO.SharkPLC.IDE.Views;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using static RALROVO.SharkPLC.IDE.Definitions.SolutionModel.DataPointProperties;
using static RALROVO.Core.Gettext.GT;
using static RALROVO.SharkPLC.IDE.Definitions.Commands.AddCommandContract;

namespace RALROVO.SharkPLC.IDE.Definitions
{
    internal static class CommandImplSscp
    {
        /// <summary>
        /// Each target is mapped to its nearest "device" in the parent chain; targets with none are
        /// dropped. Duplicates are removed, so two targets under the same device yield one entry.
        /// Only devices whose parent is a channel using the SSCP protocol are kept.
        /// </summary>
        private static Item[] FindDevices(IEnumerable<Item> targets)
        {
            return targets
                   .Select(t => t.ParentsAndSelfFirstOrDefault("device"))
                   .Where(d => d != null)
                   .Distinct()
                   .Where(d => d.Parent.IsItem("channel") &&
                               ChannelProperties.CommunicationProtocol.Get(d.Parent) == SscpProtocol.Key)
                   .ToArray();
        }

        //-----------------------------------
        private static String GetNameFromReference(VariableModelReference variableReference)
        {
            // Returns only the last segment of the full path. For example, a compound identifier
            // with parts a, b and c gives "c", while a simple identifier is returned whole.
            IIdentifier fullPathIdent = variableReference.GetFullPathIdent();
            if (fullPathIdent is ICompoundIdentifier)
            {
                return (fullPathIdent as ICompoundIdentifier).Value.Last();
            }
            else
            {
                return fullPathIdent.Value;
            }
        }
        //-----------------------------------
        private static Item GetSourceController(Item device)
        {
            // Null is returned when the device is null, when its parameters are not SSCP
            // parameters, or when no controller element is referenced. Callers treat null as "no
            // source".
            if (device is null)
            {
                return null;
            }

            SscpDeviceParameters deviceProperties = DeviceProperties.DeviceParameters.Get(device) as SscpDeviceParameters;

            if (deviceProperties is null)
            {
                return null;
            }

            return SscpDeviceParameters.ControllerProperty.Get(deviceProperties)?.Element as Item;
        }
        //-----------------------------------

        [CommandImplementation]
        private static ICommand m_AddVariableCommandImplementation = CommandFactory.Create<Item, object>
             (
                 "ISelectable",
                 SscpCommands.AddVariable,
                 async (targets, par) =>
                 {
                     var devices = FindDevices(targets);
                     if (devices.Length == 0)
                     {
                         return;
                     }

                     // GroupBy accepts a null key, so devices without a source form their own
                     // group. That group is skipped inside the loop.
                     var grouped = devices
                         .GroupBy(GetSourceController);

                     // Only the first device invocation of the whole command skips re-attaching
                     // the context; every later device, in any group, re-attaches it.
                     Boolean firstEntry = true;

                     // Captured before any await, so that later invocations can be re-attached to
                     // the same command context.
                     var commandContext = CommandContext.Current;

                     foreach (IGrouping<Item, Item> entry in grouped)
                     {
                         Item controller = entry.Key;

                         IEnumerable<IDialogItemWrapper> rootNodeChildren = null;

                         if (controller == null)
                         {
                             continue;
                         }

                         String typeId = controller.TypeId;
                         // Type ids other than "controller" and "dataSource" leave the children
                         // null. The dialog then receives an empty tree.
                         if (typeId == "controller")
                         {
                             rootNodeChildren = ((BaseChildWrapper)VariableDialogManager.Current.BuildCategoricalVariableTreeForController(controller)).Children;
                         }
                         else if (typeId == "dataSource")
                         {
                             rootNodeChildren = ((BaseChildWrapper)VariableDialogManager.Current.BuildCategoricalVariableTreeForDataSource(controller, null)).Children;
                         }

                         // One dialog is shown per source group, with extended selection so that
                         // several variables can be picked. Each returned pair holds the variable
                         // reference and its optional library type.
                         Option<IEnumerable<Tuple<VariableModelReference, LibraryElementReference>>> result = await AddDataPointDialog.Create
                         (
                             rootNodeChildren ?? Enumerable.Empty<IDialogItemWrapper>(),
                             null,
                             DataGridSelectionMode.Extended,
                             null,
                             null,
                             DefferedExtensions.GetRefSafe(controller)
                         ).ShowAsync(SH.Format(_("Select variables (from {0})"), controller == null ? "NULL" : controller.GetName()), null, null, false);

                         if (!result.HasValue)
                         {
                             continue; //User did not select something or canceled we are done
                         }
                         // Materialised once, because the same array supplies the names for every
                         // device in the group and the per-index patching.
                         Tuple<VariableModelReference, LibraryElementReference>[] data = result.Value.ToArray();

                         if (data.Length == 0)
                         {
                             continue; //User did not select something or canceled we are done
                         }

                         //Finally we have what we want; at least one variable

                         foreach (Item device in entry)
                         {
                             if (firstEntry)
                             {
                                 firstEntry = false;
                             }
                             else
                             {
                                 // Each later device re-attaches the context captured at the start
                                 // before invoking its own command.
                                 await commandContext.AttachConfigureAwait();
                             }

                             // The names passed are the last path segments of the selected
                             // variables, in selection order. The same list is used for every
                             // device in the group.
                             await device.Invoke(
                                 SolutionItemCommands.AddDataPoint,
                                 data.Select(v => GetNameFromReference(v.Item1)).ToArray());

                             // The patch loop indexes newItems by the same position as data. It
                             // therefore relies on the add command returning one new item per
                             // name, in the same order.
                             Item[] newItems = TryGetResult<Item[]>(device, null);
                             //after we have create some variables we want to patch some other properties. We could do that faster if we had a command to add batches.
                             for (Int32 i = 0; i < data.Length; i++)
                             {
                                 LibraryElementReference typeref = data[i].Item2;
                                 VariableModelReference variable = data[i].Item1;
                                 LibraryElement type = null;
                                 if (typeref != null)
                                 {
                                     type = typeref.Element;
                                 }
                                 // A null type reference is still written, which leaves the data
                                 // point without a type.
                                 TypeProperty.Set(newItems[i], typeref);

                                 // Array types store their overall element count, cast to uint,
                                 // and use the Array value kind. Every other type, including a
                                 // missing one, is set to Bit.
                                 if (type is ArrayType arrayType)
                                 {
                                     ArrayTypeLength.Set(newItems[i], (uint)(arrayType.OverallElementCount));
                                     CommValueTypeProperty.Set(newItems[i], IOBinaryParsingBaseParameters.VariableType.Array);
                                 }
                                 else
                                 {
                                     CommValueTypeProperty.Set(newItems[i], IOBinaryParsingBaseParameters.VariableType.Bit);
                                 }
                                 SolutionModel.DataPointParameters dataPointParameters = DataPointProperties.DataPointParameters.Get(newItems[i]);
                                 // The variable reference is written only when the data point has
                                 // parameters that define the SSCP variable property.
                                 if (dataPointParameters != null && SscpDataPointParameters.VariableProperty.IsDefinedFor(dataPointParameters))
                                 {
                                     SscpDataPointParameters.VariableProperty.Set(dataPointParameters, variable);
                                 }
                             }
                         }
                     }
                 }
                 , (targets, arg) =>
                 {
                     // This check is stricter than the handler. The handler skips devices without
                     // a source, but here a single device without a source, or one failing the
                     // solution rule, disables the whole command. An empty device set also
                     // disables it.
                     Item[] devices = FindDevices(targets);
                     if (devices.Length == 0)
                     {
                         return false;
                     }

                     return devices.All(device => GetSourceController(device) != null && SolutionRules.ItemCommandCanExecutePredicate(device, arg));
                 }
             );
    }
}
