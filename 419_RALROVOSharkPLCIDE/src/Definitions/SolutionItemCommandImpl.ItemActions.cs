/*
 * Implements the handlers behind solution-tree item commands: adding a group, detaching a device
 * from its prototype, replacing library devices with their newest prototype version, saving a
 * device as a user prototype, channel and export checks, and copy/paste bookkeeping. The
 * update-from-library flow is split into phases that share state through
 * UpdateFromLibraryCommandContract. A preview handler filters the devices, asks for confirmation
 * and either stores targets or denies. The main action returns early unless the operation is
 * allowed, then rebuilds and re-adds each stored target. Copy/paste preview stores each eligible
 * item's document content on the item as a compressed Base64 string, and the postview handlers
 * unset it again.
 */
using RALROVO.ApplicationModel;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.ApplicationModel.View;
using RALROVO.Controls.Wpf;
using RALROVO.Core.Collections;
using RALROVO.Core.Extensions;
using RALROVO.Core.Gettext;
using RALROVO.SharkPLC.ExecutableImage;
using RALROVO.SharkPLC.IDE.Controls;
using MessageBox = RALROVO.SharkPLC.IDE.Controls.MessageBox;
using RALROVO.SharkPLC.IDE.Definitions.Behavior.Rules;
using RALROVO.SharkPLC.IDE.Definitions.Commands;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using RALROVO.SharkPLC.IDE.Definitions.Tasks;
using RALROVO.SharkPLC.IDE.Views.SolutionTree;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using RALROVO.SharkPLC.IDE.Definitions.ProjectModel;

namespace RALROVO.SharkPLC.IDE.Definitions
{
    static partial class SolutionItemCommandImpl
    {
        #region Add Group

        /// <summary>
        /// Creates a "group" item seeded with the prefix as its name. It then asks SolutionRules
        /// for a name that does not collide, given the new group, the parent x and the prefix.
        /// Finally it adds the group under x and records it with AddCommandContract.SetResult so
        /// later handlers can find the created item.
        /// </summary>
        public static void AddGroupItemAction(RALROVO.ApplicationModel.Infrastructure.Document.Item x, object par)
        {
            string groupNamePrefix = "Group";
            RALROVO.ApplicationModel.Infrastructure.Document.Item group =
                (RALROVO.ApplicationModel.Infrastructure.Document.Item)m_Factory.Create("group",
                    ItemProperties.NameProperty, groupNamePrefix);
            var newName = RALROVO.SharkPLC.IDE.Definitions.Behavior.Rules.SolutionRules.DetermineNonCollidingNewName(
                group, x, groupNamePrefix);
            // The final name is set before the group is added to Children, so the item enters the
            // tree already carrying it.
            group.SetName(newName);

            x.Children.Add(group);
            AddCommandContract.SetResult(x, group);
        }

        #endregion // Add Group

        #region Detach device

        public static void DetachDeviceFromDefinitionAction(RALROVO.ApplicationModel.Infrastructure.Document.Item x, object par)
        {
            // Only the PrototypeRef link is unset. The device and its children stay in place.
            SolutionModel.DeviceProperties.PrototypeRef.Set(x, PropertyDefinitionBase.UnsetValue);
        }

        #endregion

        #region Update devices from HW library

        /*
         * This functionality is designed as a service of hardware library, which means it also implements library
         * user interface
         * 
         * Workflow:
         * 
         * 0) IsOperation allowed
         * 1) Filter devices that are a 'device' and are not generic (can update only not-generic)
         * 2) Ask for confirmation, if denied -> exit
         * 3) Store the resulting device list
         * 4) For each device
         * 5) Retrieve the newest version for this device prototype id
         */

        public static void UpdateItemFromLibraryCanProceedOperationPreviewAction(
            IEnumerable<RALROVO.ApplicationModel.Infrastructure.Document.Item> items, object par)
        {
            // Generic devices are excluded because only non-generic devices are updated. The query
            // is deferred: Count() enumerates it once here, and SetTargets receives the query
            // itself, which is evaluated again whenever it is enumerated later.
            var targets = items.Where(it => it.IsItem("device") && !SolutionModel.DeviceProperties.IsGeneric.Get(it));
            var count = targets.Count();
            if (count == 0)
            {
                // With no eligible device the operation is denied without showing any prompt.
                UpdateFromLibraryCommandContract.DenyOperation();
                return;
            }

            // The prompt text is singular or plural depending on the count. GetValueOrDefault
            // treats a null dialog result the same as No, so both deny.
            if (!MessageBox.Show(count > 1 ? GT._("Update library devices?") : GT._("Update library device?"),  GT._("Confirmation"), MessageBoxButton.YesNo).GetValueOrDefault())
            {
                UpdateFromLibraryCommandContract.DenyOperation();
                return;
            }

            // Stores the filtered devices so UpdateItemFromLibraryAction can fetch them with
            // GetTargets.
            UpdateFromLibraryCommandContract.SetTargets(targets);
        }

        public static async void UpdateItemFromLibraryAction(
            IEnumerable<RALROVO.ApplicationModel.Infrastructure.Document.Item> items, object par)
        {
            // Returns when the preview phase denied the operation, for example after an empty
            // filter or a declined confirmation.
            if (!UpdateFromLibraryCommandContract.IsOperationAllowed())
            {
                return;
            }

            // Asked once for the whole batch. The answer is applied to every replaced device in
            // the loop.
            var preserveParameters = MessageBox.Show(GT._("Preserve device parameters?"),  GT._("Question"), MessageBoxButton.YesNo);

            // Snapshots the stored targets into a list before the loop starts deleting old devices
            // and adding replacements.
            var targets = UpdateFromLibraryCommandContract.GetTargets().ToList();

            foreach (var oldDevice in targets)
            {
                var newestVersionItem = DevicePrototypeFactory.Current.GetNewestVersion(oldDevice);
                // When no newer prototype is found, a warning naming the old PrototypeRef is
                // emitted. That device is left untouched and the loop moves on to the next one.
                if (newestVersionItem == null)
                {
                    CommonTaskHelpers.EmitWarning("", SH.  Format(GT._("Prototype '{0}' not found"), SolutionModel.DeviceProperties.PrototypeRef.Get(oldDevice)));
                    continue;
                }

                // The newest version may only be partly loaded. The prototype id is read from the
                // fully loaded item so that the replacement refers to that version.
                var fullyLoadedItem = DevicePrototypeFactory.Current.ProceedWithFullLoadIfRequired(newestVersionItem);

                var newId = DevicePrototypeProperties.PrototypeIdProperty.Get(fullyLoadedItem);

                // The channel is captured before the old device is deleted, because the
                // replacement is later re-added to it and its view is looked up by this reference.
                var channel = oldDevice.ParentsFirstOrDefault("channel");
                // A deep copy is inserted so the library's prototype item itself never becomes
                // part of the solution tree.
                var replacement = m_Factory.DeepCopyItem(fullyLoadedItem);
               

                // The replacement keeps the new prototype id, the old device's enabled state and
                // its name. The old/new pair is then pushed to the contract.
                SolutionModel.DeviceProperties.PrototypeRef.Set(replacement, newId);
                ItemProperties.EnabledProperty.Set(replacement, ItemProperties.EnabledProperty.Get(oldDevice));
                replacement.SetName(oldDevice.GetName());
                UpdateFromLibraryCommandContract.PushReplacement(oldDevice, replacement);
                if (preserveParameters.GetValueOrDefault())
                {
                    // Copies the old device's parameters only when the user answered Yes.
                    // Otherwise the replacement keeps the parameters from the library copy.
                    SolutionModel.DeviceProperties.DeviceParameters.Set(replacement,
                        SolutionModel.DeviceProperties.DeviceParameters.Get(oldDevice));
                }

                // migrate mappings
                foreach (var oldDp in oldDevice.Children.OfType<RALROVO.ApplicationModel.Infrastructure.Document.Item>().WhereIsItem("datapoint") ?? Enumerable.Empty<RALROVO.ApplicationModel.Infrastructure.Document.Item>())
                {
                    // Datapoints are paired by name with a nested scan. For example, if the old
                    // device has Temp and Hum and the new one has Temp and Press, Temp gets its
                    // three mapping properties copied, Hum's are dropped, and Press keeps the
                    // library values.
                    foreach (var newDp in replacement.Children.OfType<RALROVO.ApplicationModel.Infrastructure.Document.Item>().WhereIsItem("datapoint") ?? Enumerable.Empty<RALROVO.ApplicationModel.Infrastructure.Document.Item>())
                    {
                        if (oldDp.GetName() != newDp.GetName()) continue;
                        SolutionModel.DataPointProperties.MappingDefinition.Set(newDp, SolutionModel.DataPointProperties.MappingDefinition.Get(oldDp));
                        SolutionModel.DataPointProperties.RevMappingDefinition.Set(newDp, SolutionModel.DataPointProperties.RevMappingDefinition.Get(oldDp));
                        SolutionModel.DataPointProperties.TransformParametersProperty.Set(newDp, SolutionModel.DataPointProperties.TransformParametersProperty.Get(oldDp));
                        // Stops at the first same-named new datapoint, so a duplicate name in the
                        // replacement receives the mapping only once.
                        break;
                    }
                }
               
                // Looked up while the old device is still in the tree. First throws if no
                // selectable view wraps the old device. From that view it walks up the parents to
                // the channel view whose item is the captured channel, compared by reference.
                var view = ViewHelpers.Parents(
                    GlobalContext.LookupManager.UIContextLookup["ISelectable"].OfType<SolutionItemView>()
                        .First(v => v.WrappedItem == oldDevice)).
                    OfType<SolutionChannelView>().FirstOrDefault(v => ReferenceEquals(v.WrappedItem, channel));

               
                // Runs on the old device before it is deleted.
                FollowPrototypePropertiesCommandContract.FollowPropertiesUntilNextVersion(oldDevice);
                SolutionRules.Delete(oldDevice);
               

                // Re-adding through the channel's AddDevice command sends the replacement through
                // the same path as a newly added device.
                await channel.Invoke(SolutionItemCommands.AddDevice, replacement);

                // The AddDevice invocation may leave a keyed activity running. Awaiting it makes
                // sure the replacement's view exists before it is searched for below.
                // ConfigureAwait(true) means the code after it resumes on the calling
                // context.
                if (KeyedSingletonActivityContext.TryGet(SolutionItemCommands.AddDevice, out var context))
                {
                    await context.ConfigureAwait(true);
                }

                var channelView = view;
                // channelView is null when no matching channel view was found, and then nothing is
                // selected. Otherwise the replacement's view is flagged to select itself once it
                // loads.
                var deviceView = channelView?.Children.OfType<SolutionDeviceView>().FirstOrDefault(v => v.WrappedItem == replacement);
                if (deviceView != null) deviceView.SelectOnLoad = true;
            }
        }

        public static bool UpdateItemFromLibraryCanExecutePreviewAction(
            IEnumerable<RALROVO.ApplicationModel.Infrastructure.Document.Item> items, object par)
        {
            // Uses the same filter as the preview handler but with Any. The command is therefore
            // enabled when at least one selected device is non-generic, and the preview later
            // narrows the selection to those devices.
            return items.Any(it => it.IsItem("device") && !SolutionModel.DeviceProperties.IsGeneric.Get(it));
        }

        public static void UpdateItemFromLibraryCanProceedOperationAction(RALROVO.ApplicationModel.Infrastructure.Document.Item device, object a)
        {
            // Gathers the identifying properties a device needs before it can be saved as a
            // library prototype.
            var prototype = DevicePrototypeProperties.ModelIdProperty.Get(device);
            var modelName = DevicePrototypeProperties.ModelDisplayNameProperty.Get(device);
            var manufacturerId = DevicePrototypeProperties.ManufacturerIdProperty.Get(device);
            var version = DevicePrototypeProperties.VersionIdProperty.Get(device);
            var codeVersion = DevicePrototypeProperties.PrototypeVersionIdProperty.Get(device);
            var newPrototypeId = DevicePrototypeProperties.PrototypeIdProperty.Get(device);
            // String properties must be non-empty, while the other three only need to be non-null.
            // If any check fails, a message is shown and the operation is denied.
            if (string.IsNullOrEmpty(prototype)
                || manufacturerId == null
                || version == null 
                || string.IsNullOrEmpty(modelName)
                || codeVersion == null)
            {
                MessageBox.Show(
                    GT   ._("The device must have properly set the properties 'model ID', "
                             + "'manufacturer ID', 'version ID', 'prototype version' and 'Model' in order to make it "
                             + "a library"));
                MakeLibraryCommandContract.DenyOperation();
                return;
            }

            // Checks whether a prototype with the same id is already registered. If none exists,
            // the method returns without denying, so the operation proceeds.
            var original = DevicePrototypeFactory.Current.GetDeviceByPrototypeId(newPrototypeId);
            if (original != null)
            {
                // An existing user prototype gets an OK/Cancel overwrite question. An existing
                // system-directory prototype only gets an OK notice asking the user to change the
                // device ID.
                var overwrite = MessageBox.Show(DevicePrototypeProperties.IsUserPrototypeProperty.Get(original)
                        ?  SH.Format(GT._("Device of the same ID '{0}' already exists.\nDo you want to overwrite it?"),
                            newPrototypeId)
                        : SH.Format(GT._("Device of the same ID '{0}' already exists in the " +
                                                 "system directory.\n" +
                                                 "Please change at least one property of the device ID."), newPrototypeId),
                        GT._("HW library import"),
                        DevicePrototypeProperties.IsUserPrototypeProperty.Get(original) ? MessageBoxButton.OKCancel : MessageBoxButton.OK)
                    .GetValueOrDefault();

                // Denies when the user cancels, and also when the existing prototype is not a user
                // prototype even though OK was pressed. For example, a system prototype with OK
                // gives overwrite true and IsUserPrototype false, so the operation is denied.
                if (!overwrite || !DevicePrototypeProperties.IsUserPrototypeProperty.Get(original))
                {
                    MakeLibraryCommandContract.DenyOperation();
                    return;
                }
            }
        }

        /// <param name="device">is factory version of an item created by user and annotated items will be an instance of the factoryprototype</param>
        public static void UpdateItemAction(RALROVO.ApplicationModel.Infrastructure.Document.Item device, object a)
        {
            // Returns when the command was cancelled or the validation phase denied the operation.
            if (CommandContext.CurrentToken.IsCancellationRequested
                || !MakeLibraryCommandContract.IsOperationAllowed())
            {
                return;
            }

            var fp = RALROVO.ApplicationModel.Infrastructure.Document.FactoryPrototype.Create(device);
            // Replaces the Name value in the prototype with the device's model ID. First throws if
            // the prototype has no Name entry.
            fp.Values.First(xx => xx.Property.Equals(ItemProperties.NameProperty)).Value = DevicePrototypeProperties.ModelIdProperty.Get(device);
            // Marking the prototype as a user prototype is what later allows the collision check
            // to offer an overwrite instead of refusing.
            DevicePrototypeProperties.IsUserPrototypeProperty.Set(fp, true);
           
            // Registers the prototype with the running factory first, then hands it to the
            // persistent prototype manager.
            DevicePrototypeFactory.Current.AddPrototypes(new[] { fp });
            PersistentPrototypeManager.Current.AddPrototype(fp);
        }

        /// <summary>
        /// If device in library is not an attribute, it will be copied from the library, but not accepted as a direct method parameter (so the copy of device operation is cancelled)
        /// </summary>
        public static bool UpdateItemFromLibraryCanAcceptItemAction(RALROVO.ApplicationModel.Infrastructure.Document.Item device, object a)
        {
            // Accepts every device except those whose role is Attribute.
            return SolutionModel.DeviceProperties.DeviceRoleProperty.Get(device)
                != SolutionModel.DeviceRole.Attribute;
        }

        #endregion // Update devices from HW library

        #region Item commands

        public static bool ItemCommandCanProceedAction(RALROVO.ApplicationModel.Infrastructure.Document.Item x, object par)
        {
            return true;
        }

        public static void AddResultItemsAction(RALROVO.ApplicationModel.Infrastructure.Document.Item x, object par)
        {
            // Reads the result stored under x as a list of items, with null as the fallback. When
            // no such result exists, nothing is added.
            var results = AddCommandContract.TryGetResult<List<RALROVO.ApplicationModel.Infrastructure.Document.Item>>(x, null);
            if (results != null)
            {
                foreach (var item in results)
                {
                    x.Children.Add(item);
                }
            }
        }

        public static bool ChannelCommandCanExecuteAction(RALROVO.ApplicationModel.Infrastructure.Document.Item x, object par)
        {
            // A channel using DummyProtocol disables the command outright. Every other channel
            // falls back to the general SolutionRules predicate.
            if (SolutionModel.ChannelProperties.CommunicationProtocol.Get(x) is SolutionModel.DummyProtocol)
            {
                return false;
            }

            return SolutionRules.ItemCommandCanExecutePredicate(x, par);
        }

        public static bool ChannelCommandCanAcceptItemAction(RALROVO.ApplicationModel.Infrastructure.Document.Item x, object par)
        {
            return true;
        }

        #endregion // Item commands

        #region Export

        public static  bool ExportItemCanExecutepreviewAction(IEnumerable<RALROVO.ApplicationModel.Infrastructure.Document.Item> items, object par)
        {
           // Every selected item must pass the predicate. Because All is true for an empty
           // sequence, an empty selection also passes.
           return items.All(item => SolutionRules.ItemCommandCanExecutePredicate(item, par));
        }

        #endregion // Export

        #region Copy/Paste

        /// <summary>
        /// Integration with ISelectable view
        /// CopyPasteCommandContract.OperationType relates to 'copypaste' which means that it only relates to ISelectable
        /// items, and it's contract with caller is that it is (as an event) called before the CommandContext.Shared contains
        /// target selection of type 'copypaste' and after the execution of the CommandContext.Shared contains the pasted
        /// target 'copypaste'.
        /// </summary>
        public static void CopyPasteItemPreviewAction(
            IEnumerable<ICopyPaste> targets, object par)
        {
            // Returns when the command was cancelled or the copy/paste operation was denied.
            if (CommandContext.CurrentToken.IsCancellationRequested
                || !CopyPasteCommandContract.IsOperationAllowed())
            {
                return;
            }

            // Expands each unwrapped target to itself and all its descendants, so nested items
            // also get their document content captured.
            foreach (var item in CopyPasteCommandContract.GetUnwrappedTargets()
                .OfType<RALROVO.ApplicationModel.Infrastructure.Document.Item>()
                .SelectMany(x => x.DescendantsAndSelf()).OfType
                    <RALROVO.ApplicationModel.Infrastructure.Document.Item>())
            {
                // Only items that support auto document copy and define the content property are
                // serialized.
                if (ItemProperties.SupportsAutoDocumentContentCopyProperty.Get(item)
                    && ItemProperties.CopyPasteDocumentContentProperty.IsDefinedFor(item))
                {
                    item.Set(ItemProperties.CopyPasteDocumentContentProperty,
                        (item.GetDocument() as IPersistentDocument)
                        .SaveToCompressedBase64String());
                }
            }
        }

        public static bool CopyPasteItemCanProceedOperationAction(
            IEnumerable<ICopyPaste> targets, object par)
        {
            return true;
        }

        public static void CopyPasteItemPostviewAction(object par)
        {
            // Runs after the paste and unsets the temporary content on the same targets, using the
            // same eligibility test as the preview, so the serialized document does not stay on
            // the items.
            foreach (var item in CopyPasteCommandContract.GetUnwrappedTargets()
                .OfType<RALROVO.ApplicationModel.Infrastructure.Document.Item>()
                .SelectMany(x => x.DescendantsAndSelf()).OfType
                    <RALROVO.ApplicationModel.Infrastructure.Document.Item>())
            {
                if (ItemProperties.SupportsAutoDocumentContentCopyProperty.Get(item)
                    && ItemProperties.CopyPasteDocumentContentProperty.IsDefinedFor(item))
                {
                    ItemProperties.CopyPasteDocumentContentProperty.Set(item,
                        PropertyDefinitionBase.UnsetValue);
                }
            }
        }

        public static void CopyPasteActedItemsPostviewAction(object param)
        {
            // Reads the "actedItems" entry from the command workspace. If it is missing or not a
            // sequence of items, nothing is cleared.
            if (CommandContext.Current.Workspace.TryGetValue("actedItems", out var acted)
                && acted is IEnumerable<RALROVO.ApplicationModel.Infrastructure.Document.Item> actedItems)
            {
                foreach (var item in actedItems)
                {
                    // Applies the same test as the other copy/paste handlers, but only to the
                    // acted items themselves and not to their descendants.
                    if (ItemProperties.SupportsAutoDocumentContentCopyProperty.Get(item)
                        && ItemProperties.CopyPasteDocumentContentProperty.IsDefinedFor(item))
                    {
                        ItemProperties.CopyPasteDocumentContentProperty.Set(item,
                            PropertyDefinitionBase.UnsetValue);
                    }
                }
            }
        }

        #endregion // Copy/Paste
    }
}
