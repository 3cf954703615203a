/*
 * Declares the static command slots for the solution tree. Most are IDefinitionChunk fields tagged
 * [ItemDefinition], with one or more [Definition] tags that name item kinds such as "codeunit",
 * "project", "deploy" or "channel", or the Item type itself. A few are ICommand fields tagged
 * [CommandImplementation]. The class also holds a shared Factory and two case-sensitive regular
 * expressions. The one method, AddDevicePrototype, builds a device from a prototype under the
 * channel's LinkProtocol configuration, queues it in a caller-owned list and names it so it does
 * not clash with devices already on the channel or already queued.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

using System.IO;
using System.Windows;

using System.Windows.Input;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core;
using RALROVO.Core.Collections;
using RALROVO.Core.Extensions;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;

using RALROVO.SharkPLC.IDE.Definitions.Behavior.Rules;
using RALROVO.SharkPLC.IDE.Definitions.Behavior;
using System.Windows.Input;

namespace RALROVO.SharkPLC.IDE.Definitions
{
    static partial class SolutionItemCommandImpl
    {

        #region CreateVersionCommand
        [ItemDefinition]
        [Definition("codeunit")]
        private static IDefinitionChunk m_CreateVersionCommandImplementation;
        
        #endregion CreateVersionCommand

        #region RenameItemCommand

        /// <summary>
        /// Three rename slots split by phase suffix. Phase 1 is tagged only for "codeunit", while
        /// phases 3 and 7 are tagged for both "codeunit" and "project".
        /// </summary>
        [ItemDefinition]
        [Definition("codeunit")]
        private static IDefinitionChunk m_RenameItemCommandImplementation_phase1_cu;
        
        [ItemDefinition]
        [Definition("codeunit")]
        [Definition("project")]
        private static IDefinitionChunk m_RenameItemCommandImplementation_phase3_cu;

        [ItemDefinition]
        [Definition("codeunit")]
        [Definition("project")]
        private static IDefinitionChunk m_RenameItemCommandImplementation_phase7;

        /// <summary>
        /// This one Factory instance is shared by every caller in the class; AddDevicePrototype
        /// uses it through DeepCopyItem.
        /// </summary>
        static Factory m_Factory = new Factory();
        #endregion RenameItemCommand

        #region CollapseAll/ExpandAll
        /// <summary>
        /// Collapse and expand are tagged with the Item type rather than a kind string.
        /// </summary>
        [ItemDefinition]
        [Definition(typeof(Item))]
        private static IDefinitionChunk m_CollapseAllCommandImplementation;

        [ItemDefinition]
        [Definition(typeof(Item))]
        private static IDefinitionChunk m_ExpandAllCommandImplementation;
        #endregion CollapseAll/ExpandAll

        #region RenameItemCommand

        [ItemDefinition]
        [Definition(typeof(Item))]
        private static IDefinitionChunk m_RenameItemCommandImplementation;

        /// <summary>
        /// A second rename slot, tagged only for "terminalAssignedDevice" items.
        /// </summary>
        [ItemDefinition]
        [Definition("terminalAssignedDevice")]
        private static IDefinitionChunk m_RenameItemCommandImplementation2;
        #endregion RenameItemCommand

        #region RenameItemWithoutRefactorCommand

        /// <summary>
        /// Rename without refactoring has one slot tagged for four kind strings and a second slot
        /// tagged for the Item type.
        /// </summary>
        [ItemDefinition]
        [Definition("solution")]
        [Definition("project")]
        [Definition("codeunit")]
        [Definition("savedvarscollection")]
        private static IDefinitionChunk m_RenameItemWithoutRefactorCommandImplementation;

        [ItemDefinition]
        [Definition(typeof(Item))]
        private static IDefinitionChunk m_RenameItemWithoutRefactorCommandImplementation2;

        #endregion RenameItemCommand

        #region AddExecCommand
        [ItemDefinition]
        [Definition("solution")]
        private static IDefinitionChunk m_AddExecCommandImplementation;
        #endregion

        #region AddLibraryProjectCommand
        [ItemDefinition]
        [Definition("solution")]
        private static IDefinitionChunk m_AddLibraryCommandImplementation;
        #endregion

        #region AddNewProgramCommand
        /// <summary>
        /// Tagged for both "project" and "directory", like the existing-item, function block,
        /// function and directory slots below.
        /// </summary>
        [ItemDefinition]
        [Definition("project")]
        [Definition("directory")]
        private static IDefinitionChunk m_AddProgramCommandImplementation;

        /// <summary>
        /// Matches the lowercase 8-4-4-4-12 hex form of a GUID and must match the whole string. No
        /// IgnoreCase option is given, so a GUID written with uppercase letters does not match. For
        /// example, "0f8fad5b-d9cb-469f-a165-70867728950e" matches, but the same text with "D9CB"
        /// does not.
        /// </summary>
        static Regex m_GuidExpression = new Regex(@"^[a-f0-9]{8}-([a-f0-9]{4}-){3}[a-f0-9]{12}$");

        #endregion AddNewProgramCommand

        #region AddExistingCommand

        /// <summary>
        /// Matches only a bare extension with its leading dot, such as ".mod" or ".gcl". Matching
        /// is case-sensitive, so ".MOD" fails. A full file name like "a.mod" also fails because of
        /// the anchors.
        /// </summary>
        static Regex m_ExtensionExpression = new Regex(@"^(\.mod|\.exe|\.gcl|\.gdi|\.foo)$");

        [ItemDefinition]
        [Definition("project")]
        [Definition("directory")]
        private static IDefinitionChunk m_AddExistingCommandImplementation;

        #endregion AddExistingCommand

        #region AddFunctionBlockCommand

        [ItemDefinition]
        [Definition("project")]
        [Definition("directory")]
        private static IDefinitionChunk m_AddFunctionBlockCommandImplementation;

        #endregion AddFunctionBlockCommand

        #region AddFunctionCommand

        [ItemDefinition]
        [Definition("project")]
        [Definition("directory")]
        private static IDefinitionChunk m_AddFunctionCommandImplementation;

        #endregion AddFunctionCommand

        #region AddDirectoryCommand

        [ItemDefinition]
        [Definition("project")]
        [Definition("directory")]
        private static IDefinitionChunk m_AddDirectoryCommandImplementation;

        #endregion AddDirectoryCommand

        #region OpenEditorCommand
        [ItemDefinition]
        [Definition(typeof(Item))]
        private static IDefinitionChunk m_OpenEditorCommandImplementation;
        #endregion OpenEditorCommand

        #region AddControllerCommand

        /// <summary>
        /// Controller, terminal and data source slots all share the "deploy" tag.
        /// </summary>
        [ItemDefinition]
        [Definition("deploy")]
        private static IDefinitionChunk m_AddControllerCommandImplementation;

        #endregion AddControllerCommand

        #region AddTerminalCommand

        [ItemDefinition]
        [Definition("deploy")]
        private static IDefinitionChunk m_AddTerminalCommandImplementation;

        #endregion AddTerminalCommand

        #region AddDataSourceCommand

        [ItemDefinition]
        [Definition("deploy")]
        private static IDefinitionChunk m_AddDataSourceCommandImplementation;

        #endregion AddDataSourceCommand

        #region AddChannelCommand

        [ItemDefinition]
        [Definition("controller")]
        private static IDefinitionChunk m_AddChannelCommandImplementation;

        #endregion AddChannelCommand

        #region AddTerminalChannelCommand

        [ItemDefinition]
        [Definition("terminal")]
        private static IDefinitionChunk m_AddTerminalChannelCommandImplementation;

        #endregion AddTerminalChannelCommand

        #region AssignDeviceToTerminalCommand

        [ItemDefinition]
        [Definition("terminalChannel")]
        private static IDefinitionChunk m_AssignDeviceToTerminalCommandImplementation;

        #endregion AssignDeviceToTerminalCommand

        #region AddSavedVariablesCollectionCommand

        [ItemDefinition]
        [Definition("savedvarsgroup")]
        private static IDefinitionChunk m_AddSavedVariablesCollectionCommandImplementation;

        #endregion AddSavedVariablesCollectionCommand

        #region ShowSavedVariablesCommand

        [ItemDefinition]
        [Definition("savedvarscollection")]
        private static IDefinitionChunk m_ShowSavedVariablesCommandImplementation;

        #endregion ShowSavedVariablesCommand

        #region AddDeviceCommand
        [ItemDefinition]
        [Definition("channel")]
        private static IDefinitionChunk m_AddDeviceCommandImplementation;
        #endregion AddDeviceCommand

        #region AddDevicesCommand
        [ItemDefinition]
        [Definition("channel")]
        private static IDefinitionChunk m_AddDevicesCommandImplementation;

        /// <summary>
        /// Callers in a batch pass the same devicesToAdd list on every call. Each new device is
        /// added to that list, so later calls take its name into account. The device is returned
        /// through newDevice, and the name it was given through resultName.
        /// </summary>
        private static void AddDevicePrototype(Item channel, List<Item> devicesToAdd, Item prototype, out Item newDevice, out string resultName, string desiredName = null)
        {
            // Sets the channel's LinkProtocol configuration and keeps the previous one. The
            // prototype load and copy below run under that setting, and the previous configuration
            // is put back once the copy exists.
            var oldConfiguration = ConfigurationHelpers.SetConfigurationForProperty(SolutionModel.ChannelProperties.LinkProtocol, channel);

            // The name is chosen in order: the explicit desiredName, then the prototype's own
            // name, then its model id if the name is null or empty. For example, no desiredName, a
            // prototype name of "" and a model id "M1" give "M1".
            desiredName = desiredName ?? prototype.GetName();
            if (String.IsNullOrEmpty(desiredName))
            {
                desiredName = SolutionModel.DevicePrototypeProperties.ModelIdProperty.Get(prototype);
            }

            newDevice = m_Factory.DeepCopyItem(SolutionModel.DevicePrototypeFactory.Current.ProceedWithFullLoadIfRequired(prototype));
            // A PrototypeRef holding the prototype's id is written only when the prototype is
            // flagged IsPrototype. Otherwise the new device carries no reference back to it.
            if (SolutionModel.DeviceProperties.IsPrototype.Get(prototype))
            {
                SolutionModel.DeviceProperties.PrototypeRef.Set(newDevice, SolutionModel.DevicePrototypeProperties.PrototypeIdProperty.Get(prototype));
            }

            // The configuration is restored before the names are checked. The name check reads
            // only names, not configuration-dependent data.
            ConfigurationHelpers.RestoreBackedUpConfiguration(oldConfiguration);

            // Only items of kind "device" count, both in the pending list and among the channel's
            // direct children. Other child kinds never block a name.
            var newDevicesToAddNames = devicesToAdd.WhereIsItem("device").Select(a => a.GetName()).ToList();
            var channelSubtreeNames = channel.Children.WhereIsItem("device").Select(a => a.GetName()).ToList();
            var existingNames = newDevicesToAddNames.Concat(channelSubtreeNames);
            // Pending names are placed before the channel's names in the list passed here. For
            // example, adding "Pump" twice in one batch makes the second call see the first "Pump"
            // even though the channel does not yet contain it.
            resultName = SolutionRules.DetermineNonCollidingNewName(desiredName, existingNames.ToArray());

            // Adding the device to the list before naming it leaves the list ready for the next
            // call's collision check. The name is set straight after, so the entry already carries
            // resultName when the method returns.
            devicesToAdd.Add(newDevice);
            newDevice.SetName(resultName);
        }
        #endregion AddDevicesCommand

        #region AddConfigurationCommand
        /// <summary>
        /// Adding a configuration is tagged for both "configuration" and "deploy" items, while a
        /// derived configuration is tagged only for "configuration".
        /// </summary>
        [ItemDefinition]
        [Definition("configuration")]
        [Definition("deploy")]
        private static IDefinitionChunk m_AddConfigurationCommandImplementation;
        #endregion AddConfigurationCommand

        #region AddDerivedConfigurationCommand
        [ItemDefinition]
        [Definition("configuration")]
        private static IDefinitionChunk m_AddDerivedConfigurationCommandImplementation;
        #endregion AddDerivedConfigurationCommand

        #region SetActiveConfigurationCommand
        [ItemDefinition]
        [Definition("configuration")]
        private static IDefinitionChunk m_SetActiveConfigurationCommandImplementation;
        #endregion SetActiveConfigurationCommand

        #region AddDataPointCommand
        // (m_DefaultAddDataPointParameter, the names AddDataPoint takes without parameters, is the one
        // in SolutionItemCommandImpl.AddItemCallbacks.cs that its callback reads; a second declaration here, read by nothing, was dropped)

        [ItemDefinition]
        [Definition("device")]
        private static IDefinitionChunk m_AddDataPointCommandImplementation;
        #endregion AddDataPointCommand

        #region AddGroupCommand
        [ItemDefinition]
        [Definition("device")]
        private static IDefinitionChunk m_AddGroupCommandImplementation;
        #endregion AddGroupCommand

        #region MakeCustomCommand
        [ItemDefinition]
        [Definition("device")]
        private static IDefinitionChunk m_MakeCustomCommandImplementation;
        #endregion MakeCustomCommand

        #region UpdateFromLibraryCommand
        /// <summary>
        /// Unlike the tagged chunks, this is an ICommand marked [CommandImplementation] with no
        /// kind tag.
        /// </summary>
        [CommandImplementation]
        private static ICommand m_UpdateFromLibraryCommandImplementation;
        #endregion UpdateFromLibraryCommand

        #region MakeLibraryCommand
        /// <summary>
        /// This field is readonly, so the language allows it to be set only in a static initializer
        /// or the static constructor. The other slots here are plain static fields.
        /// </summary>
        [ItemDefinition]
        [Definition("device")]
        private static readonly IDefinitionChunk s_MakeLibraryCommand;
        #endregion MakeLibraryCommand

        #region ExportCommand
        /// <summary>
        /// Export is tagged for "channel" items, while import below is tagged for "controller"
        /// items.
        /// </summary>
        [ItemDefinition]
        [Definition("channel")]
        private static IDefinitionChunk m_ExportCommandImplementation;
        #endregion ExportCommand

        #region ImportCommand
        [ItemDefinition]
        [Definition("controller")]
        private static IDefinitionChunk m_ImportCommandImplementation;
        #endregion ImportCommand

        #region AddLibraryDeviceCommand
        [ItemDefinition]
        [Definition("channel")]
        private static IDefinitionChunk m_AddLibraryDeviceCommandImplementation;
        #endregion AddLibraryDeviceCommand

        #region ExportItemCommand
        [CommandImplementation]
        private static ICommand m_ExportItemCommandImplementation;
        #endregion ExportItemCommand

        #region CopyCommand

        /// <summary>
        /// The copy implementation and the copy and paste finalizers are three separate ICommand
        /// slots, all tied to document content.
        /// </summary>
        [CommandImplementation]
        private static ICommand m_CopyCommandImplementation_CopyPasteDocumentContent;

        #endregion CopyCommand

        #region CopyCommand

        [CommandImplementation]
        private static ICommand m_CopyCommandFinalizer_CopyPasteDocumentContent;

        #endregion CopyCommand

        #region PasteCommand
        [CommandImplementation]
        private static ICommand m_PasteCommandFinalizer_CopyPasteDocumentContent;
        #endregion PasteCommand
    }
}
