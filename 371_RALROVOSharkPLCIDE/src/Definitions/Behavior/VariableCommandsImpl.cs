/*
 * Implements the variable commands of the IDE. These switch manual mode on and off for variables
 * on a controller in remote debug, read variable values back from a controller, upload a saved
 * variables collection, and add or remove variables in saved collections. Manual mode,
 * add-to-collection and delete-from-collection each run in two phases. A per-item part adds each
 * selected VariableModel to the shared ManualModeSetCommandContract list once
 * VariableListAssembled is signalled. A phase-two command then reads that whole list and handles
 * it behind a single dialog.
 */
using RALROVO.ApplicationModel;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.Core.Extensions;
using RALROVO.Core.Gettext;
using RALROVO.Core.Persistence;
using RALROVO.SharkPLC.Compiler;
using RALROVO.SharkPLC.Compiler.Backend;
using RALROVO.SharkPLC.Compiler.STLib;
using RALROVO.SharkPLC.ExecutableImage.VmCode;
using RALROVO.SharkPLC.IDE.BuildEngine;
using RALROVO.SharkPLC.IDE.DebugEngine;
using RALROVO.SharkPLC.IDE.Definitions.Behavior.Rules;
using RALROVO.SharkPLC.IDE.Definitions.CodeModel;
using RALROVO.SharkPLC.IDE.Definitions.CodeModel.Service;
using RALROVO.SharkPLC.IDE.Definitions.CompilationModel;
using RALROVO.SharkPLC.IDE.Definitions.Commands;
using RALROVO.SharkPLC.IDE.Definitions.Menu;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using RALROVO.SharkPLC.IDE.Definitions.Tasks;
using RALROVO.SharkPLC.IDE.View.Dialog;
using RALROVO.SharkPLC.IDE.Views.CodeModel;
using RALROVO.SharkPLC.IDE.Views.Dialog;
using RALROVO.SharkPLC.ImageParser;
using RALROVO.SharkPLC.ImageParser.Utilities;
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Input;
using Document = RALROVO.ApplicationModel.Infrastructure.Document;

namespace RALROVO.SharkPLC.IDE.Definitions.Behavior
{
    static public class VariableCommandsImpl
    {
        /// <summary>
        /// Bool value property used to write the hidden "$en$" member of function block instances
        /// when manual mode is toggled. The cast relies on the helper returning a
        /// PropertyDefinitionBase&lt;bool&gt; for ElementaryType.Bool.
        /// </summary>
        private static readonly PropertyDefinitionBase<bool> m_EnProperty = (PropertyDefinitionBase<bool>)PropertyGridHelpers.GetCreateValueProperty(ElementaryType.Bool);

        /// <summary>
        /// Per-item half of ManualModeSet: every selected VariableModel is queued in the contract
        /// list, so phase two sees the whole selection at once.
        /// </summary>
        [ItemDefinitionAttribute()]
        [DefinitionAttribute(typeof(VariableModel))]
        static private readonly Document.IDefinitionChunk m_ManualModeSetCommandImplementation = Document.ItemCommandDefinition.CreateCompound(
            VariableCommands.ManualModeSet,
            new ItemCommandPartColl<VariableModel, object>()
            {
                ManualModeSetCommandContract.VariableListAssembled,
                (x, par) => ManualModeSetCommandContract.AddToVariableList(x),
            },
            (x, parameter) =>
            {
                // && binds tighter than ||, so this reads (a routed-command activity is keyed and
                // no internal activity is running) or (the current mode is not RemoteDebug);
                // either case disables the command.
                if (KeyedSingletonActivityContext.AnyKeyOfType<RoutedCommand>() && !InternalActivityContext.IsActive || !EditingModes.RemoteDebug.IsCurrent())
                    return false;

                if (x == null)
                    return false;

                return true;
            });

        /// <summary>
        /// Phase two waits for the list to be assembled, marks it processed, and then applies one
        /// dialog choice to every queued variable.
        /// </summary>
        [CommandImplementation]
        static private readonly ICommand m_ManualModeSetCommandImplementation_Phase2 = CommandFactory.CreateCompound(VariableCommands.ManualModeSet,
            new CommandPartColl<object>()
            {
                RC.When(ManualModeSetCommandContract.VariableListAssembled),
                ManualModeSetCommandContract.VariableListProcessed,
                async par =>
                {
                    var dlg = SetVariableManualMode.Create();
                    // OnResult yields the controller the dialog was confirmed for; ManualMode is
                    // read only after the dialog has closed.
                    var controller = await dlg.ShowAsync(GT._("Set Variable Manual Mode")).OnResult();
                    bool enable = dlg.ManualMode;
                    foreach (var vm in ManualModeSetCommandContract.GetVariableList())
                    {
                        var vbt = BackendHelpers.GetTypeBaseType(vm.Type);
                        // Function block instances are switched through their "$en$" member
                        // instead of flags. Enabling manual mode writes false, disabling writes
                        // true. If the member cannot be found, the whole handler returns and the
                        // rest of the list is not processed.
                        if (vbt is FunctionBlockType) // support for static FB manual mode
                        {
                            var enVm = VariableManager.Current.Get(VariableModelReference.Create(vm.GetRef(), ".$en$"));
                            if (enVm != null)
                            {
                                var enRti = RuntimeInfoManager.Current.Get(controller, enVm);
                                if (enRti != null)
                                    m_EnProperty.Set(enRti, !enable);
                            }
                            else
                                return;
                        }

                        // The as cast leaves variable null for models that do not wrap a Variable,
                        // such as array segments and elements.
                        var variable = vm.Variable as Variable;

                        // Valid non-FB variables get bit 2 of their flag word toggled through
                        // ValueToWrite. For example, Value 5 (binary 101) becomes 7 when enabling,
                        // and Value 7 becomes 5 when disabling. All other bits are left as they
                        // were.
                        if (DebugModeMenuPredicates.ValidVariableKindForManualMode(variable))
                        {
                            if (!(BackendHelpers.GetTypeBaseType(variable.Type) is FunctionBlockType))
                            {
                                var vfm = VariableFlagsModel.GetCreate(vm, controller);
                                if (vfm != null)
                                    vfm.ValueToWrite = enable ? (vfm.Value | 2) : (vfm.Value & ~2); //IecMemoryFlags.IecWM_ManualModeFlag
                            }
                        }
                        else if (!(vbt is FunctionBlockType))
                        {
                            // Invalid kinds that are not function blocks produce one error, chosen
                            // by what the model is: a named variable, an array segment or an array
                            // element. Models matching none of these are skipped without a
                            // message.
                            if (variable != null)
                                DeployTask.EmitError(controller, new Document.Item[0], SH.Format(GT._("Variable {0} can not have manual mode"), variable.NameIdentifier.Value));
                            else if (vm.Role is VariableModel.ArraySegmentRole)
                                DeployTask.EmitError(controller, new Document.Item[0], SH.Format(GT._("Array segment can not have manual mode")));
                            else if (vm.Role is VariableModel.ArrayElementRole)
                                DeployTask.EmitError(controller, new Document.Item[0], SH.Format(GT._("Array element {0} can not have manual mode"), vm.Role.FieldName));
                        }
                    }
                },
            },
            par => true);

        /// <summary>
        /// Reads variable values from the given controller. It is enabled only in the Default
        /// editing mode, and only when no routed-command activity is keyed or an internal activity
        /// is running.
        /// </summary>
        [ItemDefinitionAttribute()]
        [DefinitionAttribute("controller")]
        static private readonly Document.IDefinitionChunk m_RetrieveVariablesCommandImplementation = Document.ItemCommandDefinition.Create
        (
            VariableCommands.RetrieveVariables,
            async (controller, par) =>
            {
                // Expansion is posted to the UI context and not awaited, so it runs alongside the
                // retrieve task started below.
                foreach (var child in VariableManager.Current.Children)
                    GlobalContext.UIContext.Post(_ => ((VariableModel)child).ExpandAllChildren(), null);

                // The retrieve task runs under the current command's cancellation token; its
                // bundle result carries the SSCP error code, the values and the remote project
                // status.
                var transfer = await RetrieveVariablesTask.Bundle.InvokeAsync(CommandContext.CurrentToken, controller).ConfigureAwait().Post();
                var result = transfer.TaskBundle.Result;

                // Any code other than success is reported as a deploy error on the controller,
                // with the code's name in the message.
                if (result.ErrorCode != RALROVO.Drivers.SscpParser.ErrorCodes.RALROVO_SSCP_RSP_SUCCESS)
                    DeployTask.EmitError(controller, new Document.Item[0], SH.Format(GT._("Variable retrieve failed {0}"), result.ErrorCode.ToString()));
            },
            (x, par) => (!KeyedSingletonActivityContext.AnyKeyOfType<System.Windows.Input.RoutedCommand>() ||
                InternalActivityContext.IsActive) && EditingModes.Default.IsCurrent()
        );

        /// <summary>
        /// Same retrieval as RetrieveVariables, but on success it opens a dialog that lets the user
        /// apply the retrieved values in several ways.
        /// </summary>
        [ItemDefinitionAttribute()]
        [DefinitionAttribute("controller")]
        static private readonly Document.IDefinitionChunk m_RetrieveVariablesWithWizardCommandImplementation = Document.ItemCommandDefinition.Create
        (
            VariableCommands.RetrieveVariablesWithWizard,
            async (controller, par) =>
            {
                foreach (var child in VariableManager.Current.Children)
                    GlobalContext.UIContext.Post(_ => ((VariableModel)child).ExpandAllChildren(), null);

                var transfer = await RetrieveVariablesTask.Bundle.InvokeAsync(CommandContext.CurrentToken, controller).ConfigureAwait().Post();
                var result = transfer.TaskBundle.Result;

                if (result.ErrorCode != RALROVO.Drivers.SscpParser.ErrorCodes.RALROVO_SSCP_RSP_SUCCESS)
                {
                    DeployTask.EmitError(controller, new Document.Item[0], SH.Format(GT._("Variable retrieve failed {0}"), result.ErrorCode.ToString()));
                    // Without a successful result there are no values to offer, so the dialog is
                    // never shown.
                    return;
                }

                using (var dlg = new RetrieveVariablesDialog(result.RemoteProjectStatus))
                {
                    // The dialog reopens after each action so the user can perform several
                    // operations. The loop ends only when the dialog returns no value.
                    while (true)
                    {
                        var dlgResult = await dlg.ShowAsync(GT._("Select operation"));

                        if (!dlgResult.HasValue)
                            break;

                        switch (dlgResult.Value)
                        {

                            case RetrieveVariablesDialogAction.SaveToVariableCollection:
                                {
                                    // The selector offers only this controller, and
                                    // createNewAllowed: false limits the target to an existing
                                    // collection.
                                    using (var selector = new ApplicationModel.View.SelectorView<Document.Item>())
                                    {
                                        selector.ItemsSource = new[] { controller };
                                        var localVarsSaveDlg = SelectControllerAndVarsCollection.Create(createNewAllowed: false, controllerSelector: selector);
                                        // Module names of code projects that have a compilation
                                        // result. Variables are kept only when their library name
                                        // matches one of these.
                                        string[] projectNames = GlobalContext.LookupManager.GlobalLookup["codeproj"].OfType<Document.Item>()
                                            .Where(project => CompilationProperties.CompilationResultProperty.Get(project) != null)
                                            .Select(CompilationProperties.ModuleNameProperty.Get).ToArray();
                                        // Retrieved pairs are reduced to their VariableModel; the
                                        // values themselves are re-read from runtime info when
                                        // saving.
                                        var vars = result.Values.Select(v => v.Item1).Where(vm => VariableOriginCheck(vm, projectNames)).ToArray();
                                        var collRes = await localVarsSaveDlg.ShowAsync(GT._("Add To Variables Collection"));

                                        // A dismissed dialog (no value) saves nothing and returns
                                        // to the operation dialog.
                                        if (collRes.HasValue)
                                        {
                                            await SaveToVariableCollectionImplementation(collRes.Value, vars);
                                        }
                                    }
                                    break;
                                }
                            case RetrieveVariablesDialogAction.WriteToInitialValues:
                                {
                                    string[] projectNames = GlobalContext.LookupManager.GlobalLookup["codeproj"].OfType<Document.Item>()
                                        .Where(project => CompilationProperties.CompilationResultProperty.Get(project) != null)
                                        .Select(CompilationProperties.ModuleNameProperty.Get).ToArray();

                                    // The filter keeps a retrieved pair only when its variable
                                    // originates from one of the compiled projects.
                                    Func<Tuple<VariableModel, Value>, bool> varsFilter = t => VariableOriginCheck(t.Item1, projectNames);

                                    // The controller is bundled with the filtered (model, value)
                                    // pairs, the shape the MakeInitialValuesWorkaround command
                                    // receives.
                                    var initialValues = Tuple.Create(controller, result.Values.Where(varsFilter).ToArray());

                                    // CanInvoke is checked first, so the write is skipped quietly
                                    // when that command is not available.
                                    if (Commands.SolutionCommands.MakeInitialValuesWorkaround.CanInvoke(initialValues))
                                        await Commands.SolutionCommands.MakeInitialValuesWorkaround.Invoke(initialValues);
                                    break;
                                }
                            case RetrieveVariablesDialogAction.WriteToVariableBrowser:
                                break;
                        }

                    }
                }
            },
            (x, par) => (!KeyedSingletonActivityContext.AnyKeyOfType<System.Windows.Input.RoutedCommand>() ||
                InternalActivityContext.IsActive) && EditingModes.Default.IsCurrent()
        );

        /// <summary>
        /// Uploads a saved variables collection to the controller that owns it. It does nothing
        /// when the collection has no controller ancestor.
        /// </summary>
        [ItemDefinitionAttribute()]
        [DefinitionAttribute("savedvarscollection")]
        static private readonly Document.IDefinitionChunk m_UploadVariablesCollectionCommandImplementation = Document.ItemCommandDefinition.Create
        (
            VariableCommands.UploadVariableCollection,
            async (collection, par) =>
            {
                var project = collection.Parents("controller").FirstOrDefault();

                if (project != null)
                {
                    // Validation runs first. When it reports an error, the result is shown and the
                    // upload then continues once that dialog closes.
                    var result = await ValidateVariableCollectionTask.Bundle.InvokeAsync(CommandContext.CurrentToken, project, collection).ConfigureAwait().Post();
                    var validationResult = result.TaskBundle.Result;

                    if (validationResult.IsError)
                        await new VarsCollectionValidation(validationResult).ShowAsync(GT._("Variables collection validation")).OnResult();

                    // The answer decides the run state after upload. The third parameter is true
                    // only for an explicit No: Yes gives false, and a dialog closed without an
                    // answer (null) also gives false.
                    bool? dlgRes = RALROVO.Controls.Wpf.MessageBox.Show(GT._("Put controller to FullRun after upload (Choose 'yes' if don't know)?"), GT._("Confirmation"), RALROVO.Controls.Wpf.MessageBoxButton.YesNo);

                    var uploadParams = new UploadVariablesParams(project, collection, dlgRes.HasValue && !dlgRes.Value);
                    var tb_result = await UploadVariablesTask.Bundle.InvokeAsync(CommandContext.CurrentToken, uploadParams);

                    // A result code other than success is reported as a deploy error on the
                    // controller.
                    if (tb_result.TaskBundle.Result != RALROVO.Drivers.SscpParser.ErrorCodes.RALROVO_SSCP_RSP_SUCCESS)
                        DeployTask.EmitError(project, new Document.Item[0], SH.Format(GT._("Variable upload failed {0}"), tb_result.TaskBundle.Result.ToString()));
                }
            },
            (x, par) => (!KeyedSingletonActivityContext.AnyKeyOfType<System.Windows.Input.RoutedCommand>() ||
                InternalActivityContext.IsActive) && EditingModes.Default.IsCurrent()
        );

        /// <summary>
        /// Returns true only when the model wraps a variable, that variable has a library, and the
        /// library name equals one of projectNames under ordinal string equality. A null variable
        /// or library gives false.
        /// </summary>
        private static bool VariableOriginCheck(VariableModel variableModel, string[] projectNames)
        {
            var variable = variableModel.Variable;

            if (variable == null)
                return false;

            var lib = variable.Library;

            if (lib == null)
                return false;

            if (projectNames.Any(p => p == lib.Name))
                return true;

            return false;
        }

        /// <summary>
        /// Per-item half of AddToSavedVariablesCollection. Only models whose FieldPath is null or
        /// empty are queued; any other selected model is silently left out.
        /// </summary>
        [ItemDefinitionAttribute()]
        [DefinitionAttribute(typeof(VariableModel))]
        static private readonly Document.IDefinitionChunk m_AddToSVCCommandImplementation = Document.ItemCommandDefinition.CreateCompound(
            VariableCommands.AddToSavedVariablesCollection,
            new ItemCommandPartColl<VariableModel, object>()
            {
                ManualModeSetCommandContract.VariableListAssembled,
                (x, par) =>
                {
                    if (string.IsNullOrEmpty(x.FieldPath))
                        ManualModeSetCommandContract.AddToVariableList(x);
                },
            },
            (x, parameter) =>
            {
                // Same enabling rule as manual mode, except this command requires the Default
                // editing mode instead of RemoteDebug.
                if (KeyedSingletonActivityContext.AnyKeyOfType<RoutedCommand>() && !InternalActivityContext.IsActive || !EditingModes.Default.IsCurrent())
                    return false;

                if (x == null)
                    return false;

                return true;
            });

        /// <summary>
        /// Phase two asks for a controller and a collection, then saves the queued variables into
        /// it.
        /// </summary>
        [CommandImplementation]
        static private readonly ICommand m_AddToSVCCommandImplementation_Phase2 = CommandFactory.CreateCompound(VariableCommands.AddToSavedVariablesCollection,
            new CommandPartColl<object>()
            {
                RC.When(ManualModeSetCommandContract.VariableListAssembled),
                ManualModeSetCommandContract.VariableListProcessed,
                async par =>
                {
                    var localVarsSaveDlg = SelectControllerAndVarsCollection.Create();
                    var collRes = await localVarsSaveDlg.ShowAsync(GT._("Add To Variables Collection")).OnResult();

                    await SaveToVariableCollectionImplementation(collRes, ManualModeSetCommandContract.GetVariableList());
                },
            },
            par => true);


        /// <summary>
        /// Shared by the wizard and the add command. It stores the current runtime value of each
        /// variable into the chosen or newly created collection, then saves that collection.
        /// </summary>
        static private async Task SaveToVariableCollectionImplementation(SelectControllerAndVarsResult res, IEnumerable<VariableModel> variables)
        {
            // A target exists when an existing collection was chosen, or when a new collection is
            // requested with a name other than "".
            bool variablesExist = (!res.CreateNewCollection && res.Collection != null)
                || (res.CreateNewCollection && res.NewCollectionName != "");

            var controller = res.Controller;
            var collection = res.Collection;

            if (controller == null || !variablesExist)
                return;

            SavedVariablesDocument collectionDoc = null;

            // A new collection goes into the controller's "savedvarsgroup" child, which is created
            // with a localized name if it is missing. The collection's name is adjusted so it does
            // not collide with its siblings.
            if (res.CreateNewCollection)
            {
                var collectionGroup = controller.Children.WhereIsItem("savedvarsgroup").FirstOrDefault() as Document.Item;

                if (collectionGroup == null)
                {
                    collectionGroup = Document.FactoryPrototype.Create(
                        "savedvarsgroup",
                        ItemProperties.NameProperty, GT._("Saved Variables")).Instantiate<Document.Item>();

                    if (collectionGroup != null)
                        controller.Children.Add(collectionGroup);
                }

                if (collectionGroup != null)
                {
                    collection = Document.FactoryPrototype.Create(
                    "savedvarscollection",
                    ItemProperties.NameProperty, res.NewCollectionName).Instantiate<Document.Item>();

                    var collectionName = SolutionRules.DetermineNonCollidingNewName(collection, collectionGroup, res.NewCollectionName);

                    collection.SetName(collectionName);

                    collectionGroup.Children.Add(collection);

                    // The await resumes in the current command context, which the document
                    // operations below depend on.
                    await CommandContext.Current.AttachConfigureAwait();
                }
            }

            collectionDoc = ItemProperties.DocumentProperty.Get(collection) as SavedVariablesDocument;

            // Values can only be converted with the controller's parsed VM image. Without it an
            // error is emitted and nothing is stored or saved.
            var image = CompilationProperties.ParsedVmImageProperty.Get(controller);

            if (image == null)
            {
                DeployTask.EmitError(controller, new Document.Item[0], GT._("Unable to add variables to collection without compiled image."));
                return;
            }

            if (collectionDoc != null)
            {
                // ImageToLib builds the type information from the image that GetStVal needs to
                // turn raw runtime values into ST values.
                var imageToLib = new RALROVO.SharkPLC.ImageParser.Utilities.ImageToLib();

                imageToLib.Convert(image);

                foreach (var vm in variables)
                {
                    bool added = false;

                    // Entries are keyed by the full name of the variable's parent (or of the
                    // variable itself), so a member selection stores its owning variable.
                    var varName = vm.VariableParentOrSelf.FullNameIdentifier.Value;
                    var rti = RuntimeInfoManager.Current.Get(controller, vm);

                    if (rti != null && rti.Value != null)
                    {
                        try
                        {
                            // The cast assumes the runtime value's Type is a DataTypeSection from
                            // the parsed image.
                            var value = imageToLib.GetStVal("", (DataTypeSection)rti.Value.Type, rti.Value, true);
                            if (value != null)
                            {
                                collectionDoc.AddVariableValue(vm.VariableParentOrSelf.FullNameIdentifier, value);
                                added = true;
                            }
                            else DeployTask.EmitError(controller, new Document.Item[0], SH.Format(GT._("Failed to add '{0}' variable to collection"), varName));
                        }
                        catch (Exception e)
                        {
                            // Only InvalidEnumValueException gets its own message, giving the raw
                            // value, the path and the enum type. Other exceptions are swallowed
                            // here.
                            if (e is InvalidEnumValueException)
                            {
                                InvalidEnumValueException ex = e as InvalidEnumValueException;
                                DeployTask.EmitError(controller, new Document.Item[0], SH.Format(GT._("Failed to add '{0}' variable to collection, invalid enum value {1} for {2}({3})"), varName, (int)ex.InvalidValue.Data, ex.Path, ex.Type.FullNameIdentifier.OptEscapedValue));
                            }
                        }
                    }

                    // Every variable not stored gets this message too. A null converted value or
                    // an enum failure therefore yields two errors, and a missing runtime value
                    // yields only this one.
                    if (!added)
                        CommonTaskHelpers.EmitError("", SH.Format(GT._("Variable '{0}' without value cannot be added to collection"), varName));
                }
            }

            // The collection is saved whether or not any variable was added.
            await SaveTask.InvokeSaveMany(collection).AsActivity();
        }

        /// <summary>
        /// Per-item half of DelFromSavedVariablesCollection: every selected model is queued, with
        /// no FieldPath filter.
        /// </summary>
        [ItemDefinitionAttribute()]
        [DefinitionAttribute(typeof(VariableModel))]
        static private readonly Document.IDefinitionChunk m_DelFromSVCCommandImplementation = Document.ItemCommandDefinition.CreateCompound(
            VariableCommands.DelFromSavedVariablesCollection,
            new ItemCommandPartColl<VariableModel, object>()
            {
                ManualModeSetCommandContract.VariableListAssembled,
                (x, par) => ManualModeSetCommandContract.AddToVariableList(x),
            },
            (x, parameter) =>
            {
                if (KeyedSingletonActivityContext.AnyKeyOfType<RoutedCommand>() && !InternalActivityContext.IsActive || !EditingModes.Default.IsCurrent())
                    return false;

                if (x == null)
                    return false;

                return true;
            });

        /// <summary>
        /// Phase two asks for a collection (emptySelectError: true) and removes each queued
        /// variable's entry under the same parent-or-self full name used when adding.
        /// </summary>
        [CommandImplementation]
        static private readonly ICommand m_DelFromSVCCommandImplementation_Phase2 = CommandFactory.CreateCompound(VariableCommands.DelFromSavedVariablesCollection,
            new CommandPartColl<object>()
            {
                RC.When(ManualModeSetCommandContract.VariableListAssembled),
                ManualModeSetCommandContract.VariableListProcessed,
                async par =>
                {
                    var localVarsSaveDlg = SelectControllerAndVarsCollection.Create(emptySelectError: true);
                    var result = await localVarsSaveDlg.ShowAsync(GT._("Delete From Variables Collection")).OnResult();

                    // Nothing is removed when no controller was chosen, or when the selected
                    // item's document is not a SavedVariablesDocument.
                    if (result.Controller != null)
                    {
                        var collectionDoc = ItemProperties.DocumentProperty.Get(result.Collection) as SavedVariablesDocument;
                        if (collectionDoc != null)
                        {
                            foreach (var vm in ManualModeSetCommandContract.GetVariableList())
                                collectionDoc.Remove(vm.VariableParentOrSelf.FullNameIdentifier);
                        }
                    }
                },
            },
            par => true);

    }
}
