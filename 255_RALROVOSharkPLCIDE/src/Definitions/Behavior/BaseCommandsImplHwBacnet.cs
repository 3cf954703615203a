/*
 * Extends the shared Delete and GoTo commands with BACnet server handling. When a delete removes
 * controllers, or server devices under a channel whose protocol is BACnet, an extra contract step
 * removes the matching BACnet variable instances from every project's variable metadata. It then
 * raises property change notices and records undo items that restore the removed settings. GoTo
 * reads a trace entry, finds a server device item and a variable among its sub items, opens and
 * focuses the device's editor, and asks that editor to select the variable. Both command objects
 * are built once, in the static constructor.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using RALROVO.ApplicationModel.Definitions.Commands;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.SharkPLC.IDE.Definitions.CodeModel;
using RALROVO.SharkPLC.IDE.Definitions.Commands;
using RALROVO.SharkPLC.IDE.Definitions.LibraryModel;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using RALROVO.SharkPLC.IDE.Definitions.Tasks;
using RALROVO.SharkPLC.IDE.Definitions.View;
using System;
using RALROVO.ApplicationModel;
using RALROVO.Core.Extensions;
using RALROVO.Core.UndoRedo;
using RALROVO.SharkPLC.IDE.Definitions.Behavior.Rules;
using RALROVO.SharkPLC.IDE.Definitions.BacnetServerModel;
using RALROVO.SharkPLC.IDE.Views.VariableBrowser;

namespace RALROVO.SharkPLC.IDE.Definitions.Behavior
{
    internal static class BaseCommandsImplHwBacnet
    {

        [CommandImplementation] static ICommand m_DeleteCommandImplementation;
        [CommandImplementation] static ICommand m_GoToCommandImplementation;

        /// <summary>
        /// Records an undo item for one removed instance in the undo manager of the source item's
        /// document context; nothing is recorded when there is no context or no undo manager. Undo
        /// turns the controller-specific BACnet visible flag back on and restores the assigned
        /// device and notification class from previousValue; redo turns the flag off again.
        /// </summary>
        private static void CreateUndoRedoAction(Item source, VariableModel target, BacnetVariableInstance previousValue)
        {
            var ctx = source.GetContext();
            if (ctx == null) return;

            var undoManager = ctx.UndoManager;
            if (undoManager == null) return;

            if (ctx is IUndoTransactionDocumentContext)
                (ctx as IUndoTransactionDocumentContext).TransactionTreatment();

            undoManager.AddUndoItem(VariableBrowserUndoHelpers.CreateWeakUndoItem(target, variable =>
            {
                // The property definitions are looked up per controller reference, so each restore
                // writes the properties that belong to the controller of the removed instance.
                var varInfo = PropertyGridRulesBacnetProperties.GetBacnetVisible(previousValue.ControllerReference);
                var servDev = PropertyGridRulesBacnetProperties.GetBacnetAssignedDevice(previousValue.ControllerReference);
                var noCls = PropertyGridRulesBacnetProperties.GetBacnetNotificationClass(previousValue.ControllerReference);

                varInfo.Set(variable, true);
                servDev.Set(variable, previousValue.AssignedDevice);
                noCls.Set(variable, previousValue.NotificationClass);
            }, variable =>
            {
                var varInfo = PropertyGridRulesBacnetProperties.GetBacnetVisible(previousValue.ControllerReference);
                varInfo.Set(variable, false);
            }));
        }

        /// <summary>
        /// Walks the removed items recursively and collects references to controllers and to BACnet
        /// server devices in the two shared sets. Objects that are not Items are ignored. A server
        /// device's children are not scanned, but a controller's children are. The result is true
        /// when either set holds anything, including entries added by earlier recursive calls.
        /// </summary>
        private static bool TryFindBacnetRelated(
            IEnumerable<object> removedItems,
            HashSet<ItemReference> bacnetDevices,
            HashSet<ItemReference> controllers)
        {
            foreach (var curr in removedItems)
            {
                if (curr is Item)
                {
                    var item = (Item)curr;

                    if (item.IsItem("controller"))
                        controllers.Add(item.GetRef());

                    if (item.IsItem("hw.server.device"))
                    {
                        var channel = item.ParentsFirstOrDefault("hw.server.channel");
                        // A server device counts only if its nearest server channel uses the
                        // BACnet protocol key; devices with no channel are skipped.
                        if ((channel != null) && (ChannelProperties.CommunicationProtocol.Get(channel) == BacnetServerProtocol.Key))
                        {
                            bacnetDevices.Add(item.GetRef());
                        }
                    }
                    else
                    {
                        TryFindBacnetRelated(item.Children, bacnetDevices, controllers);
                    }
                }
            }

            return (controllers.Count > 0) || (bacnetDevices.Count > 0);
        }

        /// <summary>
        /// Builds both commands. The delete contract parts go in order: the checked condition, the
        /// standard delete, then the BACnet cleanup below.
        /// </summary>
        static BaseCommandsImplHwBacnet()
        {
            const string DSelArg = "ISelectable";
            RoutedCommand DRCmd = BaseCommands.Delete;
            var DCont = new ContractCommandPartColl<IDeletable, object>();

            DCont.Add(
                RC.When(DeleteCommandContract.OperationChecked)
            );

            DCont.Add(DeleteCommandContract.OperationPerformed);

            DCont.Add((x, parameter) =>
            {
                var ct = CommandContext.CurrentToken;

                // Cleanup runs only when the delete was neither cancelled nor refused.
                if (ct.IsCancellationRequested || !DeleteCommandContract.IsOperationAllowed())
                    return;

                var controllers = new HashSet<ItemReference>();
                var bacnetDevices = new HashSet<ItemReference>();
                if (!TryFindBacnetRelated(DeleteCommandContract.GetUnwrappedTargets(), bacnetDevices, controllers))
                    return;

                // Flattens the metadata key/value pairs of every project item in the global code
                // project lookup; only keys that are variable references with a live element are
                // handled.
                var mds = GlobalContext.LookupManager.GlobalLookup["codeproj"]
                    .WhereIsItem("project").OfType<RALROVO.ApplicationModel.Infrastructure.Document.Item>()
                    .Select(p => p.Get(LibraryModel.MetadataProperties.Metadata))
                    .SelectMany(m => m);

                // These lists are reused for each variable and cleared before use. handledVars
                // holds matching instance indices in ascending order, and the second list keeps,
                // at the same position, the controller or device reference that matched.
                var handledVars = new List<int>();
                var handledVarsParentCtrls = new List<ItemReference>();

                foreach (var curr in mds)
                {
                    var varRef = curr.Key as VariableModelReference;
                    if (varRef == null) continue;

                    var varVal = varRef.Element;
                    if (varVal == null) continue;

                    var varMeta = curr.Value;

                    var instances = MetadataPropertiesBacnet.BacnetVariableInstancesProperty.Get(varMeta);

                    if (instances == null) continue;

                    handledVars.Clear();
                    handledVarsParentCtrls.Clear();

                    ItemReference parentCtrl;
                    for (int i = 0; i < instances.Length; i++)
                    {
                        // HashSet.TryGetValue yields the stored reference. A controller match is
                        // checked first, so an instance matched by its assigned device records the
                        // device reference instead.
                        if (controllers.TryGetValue(instances[i].ControllerReference, out parentCtrl) || bacnetDevices.TryGetValue(instances[i].AssignedDevice, out parentCtrl))
                        {
                            handledVars.Add(i);
                            handledVarsParentCtrls.Add(parentCtrl);
                        }
                    }

                    if (handledVars.Count > 0)
                    {
                        // When every instance matches, the property is unset rather than set to an
                        // empty array.
                        if (handledVars.Count == instances.Length)
                        {
                            MetadataPropertiesBacnet.BacnetVariableInstancesProperty.Set(varMeta, PropertyDefinitionBase.UnsetValue);
                        }
                        else
                        {
                            // Copies the instances that remain, walking handledVars with s because
                            // its indices ascend. Example: 5 instances with handled [1,3] give
                            // newArr of length 3 holding instances 0, 2 and 4.
                            var newArr = new BacnetVariableInstance[instances.Length - handledVars.Count];

                            int o = 0, s = 0;

                            for (int i = 0; i < instances.Length; i++)
                            {
                                if (s != handledVars.Count && i == handledVars[s])
                                {
                                    s++;
                                }
                                else
                                {
                                    newArr[o++] = instances[i];
                                }
                            }

                            MetadataPropertiesBacnet.BacnetVariableInstancesProperty.Set(varMeta, newArr);
                        }

                        // Notifications and undo items use the original instances array, not the
                        // rebuilt one. Instances without a controller reference get neither.
                        for (int i = 0; i < handledVars.Count; i++)
                        {
                            if (instances[handledVars[i]].ControllerReference != null)
                            {
                                varVal.RaisePropertyChanged(PropertyGridRulesBacnetProperties.GetBacnetVisible(instances[handledVars[i]].ControllerReference).Name);
                                var parentItm = handledVarsParentCtrls[i].Element;
                                // Undo is recorded only when the matched controller or device
                                // still resolves to an element, and it goes to that element's
                                // document context.
                                if (parentItm != null)
                                    CreateUndoRedoAction(parentItm, varVal, instances[handledVars[i]]);
                            }
                        }
                    }
                }
            });

            // The compound command is keyed on the selectable argument and the routed Delete
            // command; its can-execute check always returns true.
            m_DeleteCommandImplementation = CommandFactory.CreateCompound<IDeletable>(DSelArg, DRCmd, DCont, (x, parameter) => true);

            m_GoToCommandImplementation = new RoutedCommandModel<CommonTraceEntryContent>(
                     BaseCommands.GoTo,
                     async trace =>
                     {
                         Item ctrlRef = null;
                         VariableModel varRef = null;

                         // Takes the first server device item and the first variable model among
                         // the sub items, and stops early once both are found.
                         foreach (object curr in trace.SubItems)
                         {
                             if (ctrlRef != null && varRef != null) break;

                             if (ctrlRef == null && curr is Item && ((curr as Item)).IsItem("hw.server.device"))
                                 ctrlRef = curr as Item;
                             else if (varRef == null)
                             {
                                 var varCheckRef = curr as VariableModel;
                                 if (varCheckRef != null)
                                     varRef = varCheckRef;
                             }
                         }

                         // Without both a device and a variable there is nothing to navigate to.
                         if (ctrlRef == null || varRef == null) return;

                         // The editor is opened and awaited first, so the lookup below can find
                         // it.
                         await ctrlRef.Invoke(SolutionItemCommands.OpenEditor);

                         var editor = OpenEditorCommandContract.TryGetEditor(ctrlRef);

                         var focusable = editor as IFocusable;
                         if (focusable != null)
                             focusable.IsFocused = true;

                         var cmdable = editor as ICommandable;
                         // A focusable editor that cannot take commands stays focused, but no
                         // selection is made.
                         if (cmdable == null) return;

                         cmdable.InvokeIfCan(BacnetServerCommands.SelectElement, varRef);
                     },
                     SolutionRules.GlobalSolutionCommandCanExecuteAnyModePredicate);
        }
    }
}
