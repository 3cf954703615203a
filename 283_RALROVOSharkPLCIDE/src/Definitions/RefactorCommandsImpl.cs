/*
 * Wires the IDE's refactoring commands: a central Refactor command runs a refactor task bundle
 * over one chunk or a set of chunks and, on success, rebuilds every project the result touched.
 * Rename, RemoveGlobal, CreateGlobal and ChangeDefinition collect input through dialogs, build
 * RefactorChunk objects and hand them to Refactor, so they all share the same task and rebuild
 * path. Make initial value runs in two phases that share a variable list kept in
 * MakeInitialValueCommandContract: per-item collection, then a dialog and a queued RefactorManager
 * task. Both make-initial-value commands turn a variable's current runtime value into an InitVal
 * chunk through the same private helpers. The last few private methods return fixed sets of rename
 * and create chunks for named variables.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using RALROVO.ApplicationModel;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.ApplicationModel.View;
using RALROVO.ApplicationModel.View.Dialog;
using RALROVO.Core.Extensions;
using RALROVO.Core.Gettext;
using RALROVO.Core.Persistence;
using RALROVO.Core.Utility;
using RALROVO.SharkPLC.Compiler;
using RALROVO.SharkPLC.Compiler.STLib;
using RALROVO.SharkPLC.Compiler.Utilities;
using RALROVO.SharkPLC.IDE.Definitions.Behavior.Rules;
using RALROVO.SharkPLC.IDE.Definitions.BuildAndDeploy;
using RALROVO.SharkPLC.IDE.Definitions.Commands;
using RALROVO.SharkPLC.IDE.Definitions.CodeModel;
using RALROVO.SharkPLC.IDE.Definitions.CodeModel.Service;
using RALROVO.SharkPLC.IDE.Definitions.ProjectModel;
using RALROVO.SharkPLC.IDE.Definitions.RefactorModel;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using RALROVO.SharkPLC.IDE.Definitions.Tasks;
using RALROVO.SharkPLC.IDE.Infrastructure;
using RALROVO.SharkPLC.IDE.Infrastructure.HelperStructures;
using RALROVO.SharkPLC.IDE.Infrastructure.Service;
using RALROVO.SharkPLC.IDE.View.Dialog;
using RALROVO.SharkPLC.IDE.Views.CodeModel;
using RALROVO.SharkPLC.IDE.Views.Dialog;
using RALROVO.SharkPLC.IDE.Views.GlobalSearch;
using RALROVO.SharkPLC.ImageParser;
using RALROVO.SharkPLC.ImageParser.Utilities;
using static RALROVO.ApplicationModel.Definitions.Commands.BaseCommands;
using static RALROVO.Core.Gettext.GT;
using CompilationParameters = RALROVO.SharkPLC.Compiler.CompilationParameters;
using Type = RALROVO.SharkPLC.Compiler.STLib.Type;

namespace RALROVO.SharkPLC.IDE.Definitions
{
    /// <summary>
    /// Holds no instance state: every command is a static field tagged with a composition
    /// attribute. The state the commands share lives in the contract classes, managers and current
    /// contexts they call, such as RemoveGlobalCommandContract, MakeInitialValueCommandContract,
    /// RefactorManager and CommandContext.
    /// </summary>
    static class RefactorCommandsImpl
    {
        /// <summary>
        /// Central refactor entry point. Can-execute accepts a single RefactorChunk or any
        /// IEnumerable&lt;RefactorChunk&gt;, and only in the default editing mode. The other
        /// commands here end by invoking it with their chunks.
        /// </summary>
        [CommandImplementation]
        static ICommand m_RefactorCommandImplementation =
            new RoutedCommandModel<object>(RefactorCommands.Refactor,
            async _chunk =>
            {
                // The task bundle needs one root chunk. A single chunk is used as it is, and a
                // sequence is wrapped in a new CompoundRefactorChunk. For example, Rename passes
                // one VariableRefactorChunk that goes straight through, while ChangeDefinition
                // passes a sequence of them that becomes the compound's children.
                var cu = _chunk as RefactorChunk ??
                    new CompoundRefactorChunk().AddChildren(_chunk as IEnumerable<RefactorChunk>);

                // The bundle is built with default TaskBundleParameters around the root chunk.
                var refactorBundle = RefactorTask.RefactorBundle.Build(new TaskBundleParameters(), cu);
                // The bundle is awaited so that OperationResult and Result are final before they
                // are read below.
                await refactorBundle.InvokeAsync().ConfigureAwait().Post();

                if (!(cu is CodeUnitRefactorChunk) && !(cu is ProjectRefactorChunk) && cu is CompoundRefactorChunk && cu.Children != null)
                {
                    cu.Children.All(c => (c is CodeUnitRefactorChunk) || (c is ProjectRefactorChunk));
                }

                // A rebuild follows only a successful refactor. On any other result the command
                // ends here, and no running recompile is cancelled.
                if (refactorBundle.OperationResult == TaskOperationResult.Success)
                {
                    // Each item in the bundle's result is mapped to its "project" parent. Items
                    // with no such parent are dropped, and Distinct builds each project once. For
                    // example, three renamed variables spread over two code units of one project
                    // give a one-element array.
                    var recompiledProjects = refactorBundle.Result.Select(i => i.ParentsFirstOrDefault("project")).Where(p => p != null).Distinct().ToArray();
                    // Requests a full compile of all phases rather than a partial one.
                    CompilationParameters compilationParameters = new CompilationParameters()
                    {
                        DesiredPhases = CompilationPhases.All
                    };
                    // Uses the current command token, so cancelling the command also reaches the
                    // build.
                    BuildTaskParameters buildTaskParameters = new BuildTaskParameters(CommandContext.CurrentToken, compilationParameters, BuildTaskFlags.None);
                    // Any recompile already running is asked to stop before the explicit build of
                    // the collected projects starts.
                    RecompilationManager.Current.TryCancelRecompile();
                    await BuildTask.ManyBundle.InvokeAsync(buildTaskParameters, recompiledProjects);
                }
            }, _chunk => (_chunk is RefactorChunk || _chunk is IEnumerable<RefactorChunk>) && EditingModes.Default.IsCurrent()
            );

        /// <summary>
        /// Rename for one reference. Can-execute demands exactly one resolved reference, the
        /// default editing mode and no routed command active in KeyedSingletonActivityContext.
        /// </summary>
        [CommandImplementation]
        static ICommand m_RenameCommandImplementation =
            new RoutedCommandModel<IEnumerable<DeferredReference>>(RefactorCommands.Rename, async references =>
            {
                // First() cannot fail here, because can-execute already required exactly one
                // element.
                DeferredReference reference = references.First();

                // lambda: Check if library element is valid code unit (if rename will affect code unit too)
                Predicate<DeferredReference> isCodeUnitPredicate = (_ref) =>
                {
                    // Function blocks, functions and programs count as code units. Renaming one of
                    // them renames the code unit, not a variable.
                    if (_ref.Element is FunctionBlockType || _ref.Element is Function || _ref.Element is Program)
                        return true;

                    return false;
                };

                // lambda: Check if global variable name is unique
                Func<string, bool> isGlobalVariableNameUnique = (_name) =>
                {
                    // A non-variable always passes this check, so the validator never blocks
                    // code-unit renames.
                    if (!(reference.Element is Variable))
                        return true;

                    // A global name must be unique in both the base library's default namespace
                    // and the element's parent. Any other variable kind is checked against its
                    // parent only.
                    if ((reference.Element as Variable).VarKind == Variable.Kind.Global)
                    {
                        return VariableHelpers.IsVariableNameUnique(_name, new LibraryElement[]
                        {
                            Library.BaseLibrary.DefaultNamespace,
                            references.First().Element.ParentElement
                        });
                    }
                    else
                    {
                        return VariableHelpers.IsVariableNameUnique(_name, new LibraryElement[]
                        {
                            references.First().Element.ParentElement
                        });
                    }
                };

                // lambda: Check if code unit name is unique
                Func<ItemReference, ItemReference, string, bool> isCUNameUnique = (_project, _codeUnit, _name) =>
                {
                    // Non-code-unit references always pass this check. A code unit whose project
                    // or code unit could not be resolved fails it, so the dialog refuses every
                    // name instead of renaming something it cannot locate.
                    if (isCodeUnitPredicate(reference))
                    {
                        // project and code unit are only neccessary for code unit rename
                        if (_project != null && _project.Element != null && _codeUnit != null && _codeUnit.Element != null)
                        {
                            // The candidate name is expanded into the code unit's full declaration
                            // name, then parsed and turned into a canonical compound identifier.
                            // That identifier is checked for uniqueness on the DeclarationFullName
                            // property among items under the code unit's parent.
                            return SolutionRules.IsUnique(CanonicalCompoundIdentifier.Create(Compiler.Compiler.ParseName(ProjectModelRules.DetermineCodeUnitDeclarationFullName(_codeUnit.Element, _name, null, null, null))),
                                                            CodeUnitProperties.DeclarationFullNameProperty,
                                                            _codeUnit.Element,
                                                            _codeUnit.Element.Parent as Item);
                        }
                        else
                            return false;
                    }
                    else
                        return true;
                };

                // Both stay null for variable renames. The isCUNameUnique closure captures them,
                // which is why they are set before the dialog is created.
                ItemReference project = null;
                ItemReference codeUnit = null;
                if (isCodeUnitPredicate(reference))
                {
                    // The code unit is looked up only when the project resolved to an element.
                    // Otherwise codeUnit stays null and every name fails validation.
                    project = RefactorTask.GetProjectFor(reference);
                    if (project != null && project.Element != null)
                        codeUnit = RefactorTask.GetCodeUnitFor(project, reference);
                }

                // Validators run on the entered text: non-empty, a valid ST name, and then the two
                // uniqueness checks above. Each uniqueness check is paired with the message shown
                // when its bool is false.
                var dialog = ValueDialog<string>.Create(
                    _("New name:"),
                     _name => SolutionRules.ValidateNameNotEmpty(_name),
                     _name => SolutionRules.ValidateStName(_name),
                     _name => Tuple.Create(isGlobalVariableNameUnique(_name), _("Variable with the same name already exists.")),
                     _name => Tuple.Create(isCUNameUnique(project, codeUnit, _name), _("CodeUnit with the same name already exists."))
                    );

                // The dialog starts with the element's current plain name, so the user edits it
                // rather than retyping it.
                if (reference.Element != null)
                    dialog.Value = reference.Element.GetNamePlain();

                // The dialog title carries the reference's full plain name, and the awaited result
                // is the entered name.
                string name = await dialog.ShowAsync(SH.Format(_("Rename {0}"), reference.GetFullNamePlain()))
                        .OnResult();

                // The parsed parts show whether the user typed a qualified name (more than one
                // part) or a bare one.
                string[] nameParts = Compiler.Compiler.ParseName(name);
                // Namespace of the original, in escaped form, used to requalify a bare variable
                // name.
                string ns = reference.GetNamespaceEscaped();

                RefactorChunk refactorChunk = null;
                // Code units store the new name as a case-preserving identifier in escaped form.
                // The Original here is the code unit item found earlier, not the library
                // reference.
                if (isCodeUnitPredicate(reference))
                {
                    refactorChunk = new CodeUnitRefactorChunk()
                    {
                        Original = codeUnit,
                        FullName = CasePreservingIdentifier.Create(name).OptEscapedValue
                    };
                }
                else
                {
                    // A qualified name is used as typed. A bare name stays bare when the original
                    // had no namespace, and otherwise is placed in that namespace as "ns.$name$".
                    // For example, with ns "A.B", typing "x" gives "A.B.$x$", while typing "C.x"
                    // gives "C.x".
                    refactorChunk = new VariableRefactorChunk()
                    {
                        Original = reference,
                        FullName = nameParts.Length > 1 ? name : string.IsNullOrEmpty(ns) ? name : string.Format("{0}.${1}$", ns, nameParts[0])
                    };
                }

                // Goes through the Refactor command, so the rename gets the same task bundle and
                // project rebuild as every other refactor.
                if (refactorChunk != null)
                    await RefactorCommands.Refactor.Invoke(refactorChunk);
            },
            references => references != null && references.Count() == 1 && references.First().IsResolved && !KeyedSingletonActivityContext.AnyKeyOfType<RoutedCommand>() && EditingModes.Default.IsCurrent()
            );

        /// <summary>
        /// Removes global variable definitions. Its parts follow RemoveGlobalCommandContract's
        /// stages in order: targets determined, operation checked, data checked and operation
        /// performed. SetTargets stores the incoming references, and the final part reads them back
        /// through GetTargets. Can-execute needs at least one reference, all of them resolved.
        /// </summary>
        [CommandImplementation]
        static ICommand m_RemoveGlobalCommandImplementation =
                CommandFactory.CreateCompound(RefactorCommands.RemoveGlobal,
                    new CommandPartColl<IEnumerable<DeferredReference>>
                    {
                        RemoveGlobalCommandContract.TargetsDetermined,
                        targets => RemoveGlobalCommandContract.SetTargets(targets),
                        RC.When(RemoveGlobalCommandContract.TargetsDetermined),
                        RemoveGlobalCommandContract.OperationChecked,
                        RC.When(RemoveGlobalCommandContract.OperationChecked),
                        RemoveGlobalCommandContract.DataChecked,
                        RC.When(RemoveGlobalCommandContract.DataChecked),
                        RemoveGlobalCommandContract.OperationPerformed,
                        async references =>
                        {
                            // Token of the current command context, read once and checked before
                            // any dialog or change.
                            CancellationToken _token = CommandContext.CurrentToken;

                            // Nothing is touched if the command was cancelled or the contract
                            // reports the operation as not allowed.
                            if (_token.IsCancellationRequested == false && RemoveGlobalCommandContract.IsOperationAllowed())
                            {
                                // Search results, when the contract holds any, are places that
                                // still use the targets. The user must confirm before removal.
                                if (RemoveGlobalCommandContract.SearchResults.Count > 0)
                                {
                                    // Sorts by scope type text, then path, source object name and
                                    // source object type, giving a stable grouped order for the
                                    // view and the dialog.
                                    var filteredOrderedResults = RemoveGlobalCommandContract.SearchResults.OrderBy(r => r.ScopeTypeText)
                                                                                        .ThenBy(r => r.Path)
                                                                                        .ThenBy(r => r.SourceObjectName)
                                                                                        .ThenBy(r => r.SourceObjectType);

                                    // The same ordered results go to the global search results
                                    // view and into the confirmation dialog.
                                    GlobalSearchResultsView.Current.SetNewSearchResults(filteredOrderedResults);
                                    var dialogResult = await (RemoveGlobalResultsDialog.Create(filteredOrderedResults) as RemoveGlobalResultsDialog).ShowAsync(_("Remove global variable definitions"));

                                    // A dialog with no value means the user backed out, so no
                                    // metadata or definitions are removed.
                                    if (!dialogResult.HasValue)
                                        return;
                                }

                                // The targets stored in the contract are used, not the command
                                // argument. The chunk sequence built from them is lazy and is only
                                // enumerated when Refactor consumes it. Only targets whose element
                                // is a Variable get a RemoveElementRefactorChunk.
                                var definitions = RemoveGlobalCommandContract.GetTargets();

                                // create refactor chunks
                                var chunk = definitions.Where(r => r.Element is Variable).Select(r => new RemoveElementRefactorChunk()
                                {
                                    Original = r
                                });

                                // Variable metadata is removed before the refactor call. Distinct
                                // avoids a second removal when several targets resolve to the same
                                // variable.
                                foreach (var variable in definitions.Select(refer => refer.Element).OfType<Variable>().Distinct())
                                    VariableManager.Current.RemoveLibraryElementMetadata(variable);

                                // The sequence of removal chunks goes to Refactor, which wraps it
                                // in one compound chunk.
                                await RefactorCommands.Refactor.InvokeIfCan(chunk);
                            }
                        }
                    },
                    references => (references != null) && (references.Count() > 0) && (references.All(r => r.IsResolved)) && (!KeyedSingletonActivityContext.AnyKeyOfType<RoutedCommand>() && EditingModes.Default.IsCurrent())
                );

        /// <summary>
        /// Creates a new global variable through a dialog. Unlike the other commands, it may also
        /// run while a routed command is active, as long as InternalActivityContext is active.
        /// </summary>
        [CommandImplementation]
        static ICommand m_CreateGlobalCommandImplementation = new RoutedCommandModel<object>(RefactorCommands.CreateGlobal,
            async reference =>
            {
                // prepare the command for invocation -> forbid unwanted invocations.
                AddItem.FreezeImplementation();

                // The dialog is created empty. Its Result is a chunk tree describing the new
                // variable.
                GlobalVariableDialog globalVariableDialog = GlobalVariableDialog.Create();
                await globalVariableDialog.ShowAsync(_("Create New Variable"));

                // A closed dialog without a result ends the command with nothing created.
                if (globalVariableDialog.HasResult)
                {
                    // The result is passed to Refactor as a single chunk, so no compound wrapping
                    // occurs.
                    var chunk = globalVariableDialog.Result;
                    // Awaited before the AddItem call below. That call takes the Refactored value
                    // of the first VariableRefactorChunk in the tree, or null when the tree holds
                    // none.
                    await RefactorCommands.Refactor.Invoke(chunk);

                    // invoke AddItem for the created variable
                    await AddItem.InvokeIfCan(chunk.Descendants().OfType<VariableRefactorChunk>().Select(v => v.Refactored).FirstOrDefault());
                }
            },
            reference => (!KeyedSingletonActivityContext.AnyKeyOfType<RoutedCommand>() || InternalActivityContext.IsActive) && EditingModes.Default.IsCurrent()
            );

        /// <summary>
        /// Changes persistency, type and initial value of one or more variables, and the name too
        /// when only one is selected. Can-execute requires every reference to be resolved.
        /// </summary>
        [CommandImplementation]
        static ICommand m_ChangeDefinitionCommandImplementation = new RoutedCommandModel<IEnumerable<DeferredReference>>(RefactorCommands.ChangeDefinition,
            async references =>
            {
                // The first reference alone seeds the dialog, even when several variables are
                // selected.
                DeferredReference firstRef = references.First();
                Variable myVar = firstRef.Element as Variable;
                // The dialog model copies the variable's escaped name, persistency, type and
                // initial value. A missing initial value becomes an empty Option instead of a null
                // string.
                VariableRefactorChunk initVarModel = new VariableRefactorChunk()
                {
                    Original = firstRef,
                    FullName = firstRef.GetNameIdentifier().OptEscapedValue,
                    Persistency = myVar.VarPersistency,
                    Type = LibraryElementReference.Create(myVar.Type),
                    InitVal = (myVar.InitialValue != null) ? Option.Create(myVar.InitialValue.ToString()) : Option.Create<String>()
                };

                // The flag is true only for a single reference, and only in that case is the
                // dialog's name applied below.
                var changeDefinitionDialog = GlobalVariableDialog.Create(initVarModel, references.Count() == 1);
                await changeDefinitionDialog.ShowAsync(_("Change Definition"));

                // Without a dialog result, nothing is changed.
                if (changeDefinitionDialog.HasResult)
                {
                    var chunk = changeDefinitionDialog.Result;
                    // Builds one chunk per reference. Persistency, type and initial value come
                    // from the dialog for all of them. The name comes from the dialog only for a
                    // single reference, and otherwise each variable keeps its own escaped name.
                    // For example, selecting three variables and choosing DINT gives three chunks
                    // with their old names and type DINT.
                    var varChunks = references.Select(r => (VariableRefactorChunk)(
                        new VariableRefactorChunk()
                        {
                            Original = (r),
                            FullName = references.Count() == 1 ? (chunk as VariableRefactorChunk).FullName : ((r.Element as Variable).NameIdentifier.OptEscapedValue),
                            Persistency = (chunk as VariableRefactorChunk).Persistency,
                            Type = (chunk as VariableRefactorChunk).Type,
                            InitVal = (chunk as VariableRefactorChunk).InitVal
                        }));
                    // The sequence goes to Refactor, which wraps it in a compound chunk.
                    await RefactorCommands.Refactor.InvokeIfCan(varChunks);
                }
            },
            references => (references != null) && (references.Count() > 0) && (references.All(r => r.IsResolved)) && (!KeyedSingletonActivityContext.AnyKeyOfType<RoutedCommand>() && EditingModes.Default.IsCurrent())
        );

        #region Make initial value command

        /// <summary>
        /// First phase of Make initial value. It runs once per VariableModel item and fills
        /// MakeInitialValueCommandContract's variable list, the only data the second phase
        /// receives. Models with a non-empty FieldPath are skipped here.
        /// </summary>
        [ItemDefinition]
        [Definition(typeof(VariableModel))]
        static IDefinitionChunk m_MakeInitialValueCommandImplementation_Phase1 =
            ItemCommandDefinition.CreateCompound(RefactorCommands.MakeInitialValue,
                new ItemCommandPartColl<VariableModel, object>
                {
                    MakeInitialValueCommandContract.VariableListAssembled,
                    (x, par) =>
                    {
                        //NOTE: Optimalizace - jen skutecne root promenne -> rozvineni se bude provadet ve fazi 2
                        if (String.IsNullOrEmpty(x.FieldPath))
                            MakeInitialValueCommandContract.AddToVariableList(x);
                    }
                },
                (x, par) => (!KeyedSingletonActivityContext.AnyKeyOfType<RoutedCommand>() || InternalActivityContext.IsActive) && EditingModes.Default.IsCurrent());

        /// <summary>
        /// Second phase of the same command, declared after the VariableListAssembled stage and
        /// marking VariableListProcessed. It reads the list phase one filled. Its can-execute
        /// always returns true, so availability is decided by phase one.
        /// </summary>
        [CommandImplementation]
        static ICommand m_MakeInitialValueCommandImplementation_Phase2 =
            CommandFactory.CreateCompound(RefactorCommands.MakeInitialValue,
                new CommandPartColl<object>
                {
                    RC.When(MakeInitialValueCommandContract.VariableListAssembled),
                    MakeInitialValueCommandContract.VariableListProcessed,
                    async par =>
                    {
                        // Asks for the target PLC and whether default values should also become
                        // initial values. Closing without a result ends the command before any
                        // task is queued.
                        var makeInitialValueDialog = new MakeInitialValueDialog();
                        await makeInitialValueDialog.ShowAsync(_("Make initial value dialog")).OnResult();

                        if (!makeInitialValueDialog.HasResult)
                            return;

                        // One resolver instance is shared by every variable in this run.
                        var initialResolver = new InitialValueResolver();

                        // The chunk list is built inside the delegate handed to RefactorManager,
                        // not here. Runtime values are therefore read when the manager runs the
                        // task.
                        await RefactorManager.AddRefactorTaskAsync(new RefactorManagerData(
                        () =>
                        {
                            var chunks = new List<RefactorChunk>();
                            foreach (var variableModel in MakeInitialValueCommandContract.GetVariableList())
                            {
                                // Any variable that is not fully expanded aborts the whole batch:
                                // the delegate returns null instead of a partial list.
                                bool isCanceled;
                                RefactorChunk chunk = MakeInitialValueCommandImplementation_GetRefactorChunk(initialResolver, variableModel, makeInitialValueDialog.Result.SelectedPlc, makeInitialValueDialog.Result.MakeInitDefaultValue, out isCanceled);
                                if (isCanceled) return null;
                                // Variables that yield no initial value (non-ST type, empty value)
                                // just contribute no chunk.
                                if (chunk != null)
                                    chunks.Add(chunk);
                            }
                            return chunks;
                        }));
                    }
                },
                par => true);

        /// <summary>
        /// Variant of Make initial value whose argument already carries the PLC item and the
        /// variable/value pairs. Can-execute only checks that the argument has exactly that tuple
        /// type.
        /// </summary>
        [CommandImplementation]
        static ICommand m_MakeInitialValuesWorkaroundCommandImplementation =
            new RoutedCommandModel<object>(SolutionCommands.MakeInitialValuesWorkaround, async arg =>
            {            
                // The as-cast gives null for any other argument. A missing item or an empty pair
                // array also makes the command do nothing.
                var param = (arg as Tuple<Item, Tuple<VariableModel, Value>[]>);
                if (param != null)
                    if (param.Item1 != null && param.Item2 != null && param.Item2.Length > 0)
                    {
                        // Only the default-value choice is taken from the dialog. The PLC is
                        // always the item carried in the argument.
                        bool makeInitDefaultValue = false;
                        {
                            var makeInitValDialog = new SelectorView<Item>();
                            makeInitValDialog.ItemsSource = new Item[] { param.Item1 };

                            // A dialog without a value ends the command before any task is queued.
                            var dialogResult = await new MakeInitialValueDialog().ShowAsync(_("Make initial value dialog"));
                            if (dialogResult.HasValue == false)
                                return;
                            makeInitDefaultValue = dialogResult.Value.MakeInitDefaultValue;
                        }

                        // One resolver for the whole batch, as in the second phase above.
                        var initialResolver = new InitialValueResolver();

                        await RefactorManager.AddRefactorTaskAsync(new RefactorManagerData(
                        () =>
                        {
                            // The list is pre-sized to the number of pairs, the upper bound on
                            // chunks produced.
                            var chunks = new List<RefactorChunk>(param.Item2.Length);
                            foreach (var varModelAndValue in param.Item2)
                            {
                                // Only the VariableModel of each pair is passed on. The value is
                                // read again through the runtime lookup inside the helper.
                                VariableModel variableModel = varModelAndValue.Item1;

                                bool expandLayerFound;
                                // The PLC passed down is the item from the command argument.
                                RefactorChunk chunk = MakeInitialValueCommandImplementation_GetRefactorChunk(initialResolver, variableModel, param.Item1, makeInitDefaultValue, out expandLayerFound);
                                // The out flag reports incomplete expansion, and returning null
                                // drops the whole batch instead of a partial one.
                                if (expandLayerFound) return null;
                                if (chunk != null && chunk != null)
                                    chunks.Add(chunk);
                            }
                            return chunks;
                        }));
                    }
            },
            arg => arg is Tuple<Item, Tuple<VariableModel, Value>[]> 
        );

        /// <summary>
        /// Produces a chunk that only sets InitVal on the model's variable, or null. isCanceled is
        /// true exactly when some layer of the value was not expanded, after the user has been
        /// notified. During remote debugging, expansion of all children is queued on the UI context
        /// with Post, which does not wait for it to finish.
        /// </summary>
        private static RefactorChunk MakeInitialValueCommandImplementation_GetRefactorChunk(InitialValueResolver initialResolver, VariableModel variableModel, Item selectedPlc, bool makeInitDefaultValue, out bool isCanceled)
        {
            // Cleared up front so every null return without a notification means "no value", not
            // "cancelled".
            isCanceled = false;

            // Only variables whose type is an STLib Type are processed. Any other type falls
            // through to null with isCanceled false.
            if (variableModel.Type is Type stType)
            {
                // as initial existing value is taken the current runtime value (create initial value based on the value of variable from the runtime)

                // if debug is running, it is necessary to wait for updating values in the VariableCollection
                if (EditingModes.RemoteDebug.IsCurrent())
                {
                    // expand all items of the collection that debug is running
                    GlobalContext.UIContext.Post(o => ValueHelpers.ExpandAllChildren(variableModel), null);
                }

                {
                    // Set by the creator when it reaches a part of the value tree that is not
                    // expanded.
                    bool expandLayerFound;

                    // Builds the initial-value text from the runtime values of the selected PLC.
                    string outputValue = MakeInitialValueCommandImplementation_CreateInitialValue(initialResolver, variableModel, selectedPlc, makeInitDefaultValue, out expandLayerFound);

                    // Incomplete expansion takes precedence over any partial output: the user is
                    // told to expand the variables and the caller is told to abort.
                    if (expandLayerFound)
                    {
                        // The notification is shown from inside the delegate, before isCanceled is
                        // set.
                        DialogLogicExtension.Show(new NotificationDialog(_("Some of the selected variables are not fully expanded. Please use the 'Show Variable Collection' command before or expand variables manually."), _("The Make initial value command can not continue."), null),
                                    _("Make initial value"), null, null);

                        isCanceled = true;
                    }
                    else if (!string.IsNullOrEmpty(outputValue))
                    {
                        // The chunk refers to the variable by GetRef and sets only InitVal. An
                        // empty output yields no chunk.
                        return new VariableRefactorChunk() { Original = variableModel.Variable.GetRef(), InitVal = outputValue };
                    }
                }
            }
            // Reached for non-ST types, empty output or cancellation.
            return null;
        }

        /// <summary>
        /// Wires InitialValueCreator with this command's delegates. Runtime info for each model
        /// comes from RuntimeInfoManager for the selected PLC, and values are formatted by
        /// GetSTValue. Elements whose value already equals the initial value are detected through
        /// InitValHelpers, and a missing value counts as not equal. IsVariableForMakeInitialValue
        /// filters variables, and every type is accepted.
        /// </summary>
        static string MakeInitialValueCommandImplementation_CreateInitialValue(InitialValueResolver initialResolver, VariableModel variableModel, Item selectedPlc, bool makeInitDefaultValue, out bool expandLayerFound)
        {
            return InitialValueCreator.CreateInitialValue<VariableRuntimeInfo>(initialResolver, variableModel,
                                                                                varModel => RuntimeInfoManager.Current.Get(selectedPlc, varModel),
                                                                                (varModel, type, valModel, isArrayPoint) => GetSTValue(varModel, valModel),
                                                                                (type, valModel, initVal) => valModel.Value != null ? InitValHelpers.CheckValueIsInitialValue(type, valModel.Value, initVal) : false,
                                                                                IsVariableForMakeInitialValue,
                                                                                (varModel, type) => true,
                                                                                makeInitDefaultValue,
                                                                                out expandLayerFound
                                                                               );
        }

        /// <summary>
        /// Returns (isReady, value). It gives (false, null) when either model is null, the type is
        /// not an STLib Type, there is no runtime value, or the value is NoValue or InvalidValue.
        /// Otherwise it uses SolutionRules' display value for the type.
        /// </summary>
        static (bool isReady, string value) GetSTValue(VariableModel variableModel, VariableRuntimeInfo valueModel)
        {
            (bool, string) retVal = (false, null);

            // Guards every input before the cast and the value comparisons below.
            if (variableModel == null ||
                !(variableModel.Type is Type) ||
                valueModel == null ||
                valueModel.Value == null)
                return retVal;

            {
                Type stType = variableModel.Type as Type;
                Value value = valueModel.Value;

                // NoValue and InvalidValue are sentinel instances compared by reference. Either
                // one means there is nothing to show yet.
                if (value != VariableRuntimeInfo.NoValue && value != VariableRuntimeInfo.InvalidValue && stType != null)
                {
                    // The display value is converted to a value tuple to match the return type.
                    return SolutionRules.GetDisplayValue(stType, value).ToValueTuple();
                }
            }
            return retVal;
        }

        /// <summary>
        /// Selects the variables Make initial value may rewrite. Pointer and reference types are
        /// always excluded. Otherwise a variable qualifies when it is an input, a global or retain,
        /// and null never qualifies. For example, a retained local INT qualifies, while a global
        /// POINTER does not.
        /// </summary>
        static Predicate<Variable> IsVariableForMakeInitialValue = (Variable variable) =>
        {
            if (variable != null)
            {
                return !(variable.Type is PointerType || variable.Type is ReferenceType) && (variable.VarKind == Variable.Kind.Input ||
                                                variable.VarKind == Variable.Kind.Global ||
                                                variable.VarPersistency == Variable.Persistency.Retain);
            }
            return false;
        };

        #endregion

        /// <summary>
        /// Returns ten code-unit chunks, Ids rename.T1 to rename.T10, all with FullName
        /// "CreateUpdateVariables/rename". Each holds four variable renames by project-relative
        /// name. Some keep the qualifier, some drop it and some move the variable to another
        /// qualifier, for example E.F.bool_var to G.H.new_bool_var.
        /// </summary>
        private static RefactorChunk[] m_Project_Createupdatevariables_Rename()
        {
            // The array is created as CodeUnitRefactorChunk[] and stored as RefactorChunk[]. By
            // array covariance, writing a different chunk type into it would throw
            // ArrayTypeMismatchException.
            RefactorChunk[] chunks = new CodeUnitRefactorChunk[]
            {
                new CodeUnitRefactorChunk()
                {
                    // The Ids repeat across methods, for example rename.T1 also appears under
                    // CreateUpdateVariables_References, so Id alone does not identify a chunk
                    // here.
                    Id = "rename.T1",
                    FullName = "CreateUpdateVariables/rename",
                    Children =
                    {
                        new VariableRefactorChunk() { Original = LibraryElementReference.Create("bool_var", "Project"), FullName = "new_bool_var" },
                        new VariableRefactorChunk() { Original = LibraryElementReference.Create("initialized_true_bool_var", "Project"), FullName = "new_initialized_true_bool_var" },
                        new VariableRefactorChunk() { Original = LibraryElementReference.Create("initialized_false_bool_var", "Project"), FullName = "new_initialized_false_bool_var" },
                        new VariableRefactorChunk() { Original = LibraryElementReference.Create("true_bool_var", "Project"), FullName = "new_true_bool_var" }
                    }
                },
                new CodeUnitRefactorChunk()
                {
                    Id = "rename.T2",
                    FullName = "CreateUpdateVariables/rename",
                    Children =
                    {
                        new VariableRefactorChunk() { Original = LibraryElementReference.Create("A.B.bool_var", "Project"), FullName = "A.B.new_bool_var" },
                        new VariableRefactorChunk() { Original = LibraryElementReference.Create("A.B.initialized_true_bool_var", "Project"), FullName = "A.B.new_initialized_true_bool_var" },
                        new VariableRefactorChunk() { Original = LibraryElementReference.Create("A.B.initialized_false_bool_var", "Project"), FullName = "A.B.new_initialized_false_bool_var" },
                        new VariableRefactorChunk() { Original = LibraryElementReference.Create("A.B.true_bool_var", "Project"), FullName = "A.B.new_true_bool_var" }
                    }
                },
                new CodeUnitRefactorChunk()
                {
                    Id = "rename.T3",
                    FullName = "CreateUpdateVariables/rename",
                    Children =
                    {
                        new VariableRefactorChunk() { Original = LibraryElementReference.Create("C.D.bool_var", "Project"), FullName = "new_bool_var" },
                        new VariableRefactorChunk() { Original = LibraryElementReference.Create("C.D.initialized_true_bool_var", "Project"), FullName = "new_initialized_true_bool_var" },
                        new VariableRefactorChunk() { Original = LibraryElementReference.Create("C.D.initialized_false_bool_var", "Project"), FullName = "new_initialized_false_bool_var" },
                        new VariableRefactorChunk() { Original = LibraryElementReference.Create("C.D.true_bool_var", "Project"), FullName = "new_true_bool_var" }
                    }
                },
                new CodeUnitRefactorChunk()
                {
                    Id = "rename.T4",
                    FullName = "CreateUpdateVariables/rename",
                    Children =
                    {
                        new VariableRefactorChunk() { Original = LibraryElementReference.Create("E.F.bool_var", "Project"), FullName = "G.H.new_bool_var" },
                        new VariableRefactorChunk() { Original = LibraryElementReference.Create("E.F.initialized_true_bool_var", "Project"), FullName = "G.H.new_initialized_true_bool_var" },
                        new VariableRefactorChunk() { Original = LibraryElementReference.Create("E.F.initialized_false_bool_var", "Project"), FullName = "G.H.new_initialized_false_bool_var" },
                        new VariableRefactorChunk() { Original = LibraryElementReference.Create("E.F.true_bool_var", "Project"), FullName = "G.H.new_true_bool_var" }
                    }
                },
                new CodeUnitRefactorChunk()
                {
                    Id = "rename.T5",
                    FullName = "CreateUpdateVariables/rename",
                    Children =
                    {
                        new VariableRefactorChunk() { Original = LibraryElementReference.Create("G.H.bool_var", "Project"), FullName = "AA.BB.new_bool_var" },
                        new VariableRefactorChunk() { Original = LibraryElementReference.Create("G.H.initialized_true_bool_var", "Project"), FullName = "AA.BB.new_initialized_true_bool_var" },
                        new VariableRefactorChunk() { Original = LibraryElementReference.Create("G.H.initialized_false_bool_var", "Project"), FullName = "AA.BB.new_initialized_false_bool_var" },
                        new VariableRefactorChunk() { Original = LibraryElementReference.Create("G.H.true_bool_var", "Project"), FullName = "AA.BB.new_true_bool_var" }
                    }
                },
                new CodeUnitRefactorChunk()
                {
                    Id = "rename.T6",
                    FullName = "CreateUpdateVariables/rename",
                    Children =
                    {
                        new VariableRefactorChunk() { Original = LibraryElementReference.Create("A2.B2.bool_var", "Project"), FullName = "A2.B2.new_bool_var" },
                        new VariableRefactorChunk() { Original = LibraryElementReference.Create("A2.B2.initialized_true_bool_var", "Project"), FullName = "A2.B2.new_initialized_true_bool_var" },
                        new VariableRefactorChunk() { Original = LibraryElementReference.Create("A2.B2.initialized_false_bool_var", "Project"), FullName = "A2.B2.new_initialized_false_bool_var" },
                        new VariableRefactorChunk() { Original = LibraryElementReference.Create("A2.B2.true_bool_var", "Project"), FullName = "A2.B2.new_true_bool_var" }
                    }
                },
                new CodeUnitRefactorChunk()
                {
                    Id = "rename.T7",
                    FullName = "CreateUpdateVariables/rename",
                    Children =
                    {
                        new VariableRefactorChunk() { Original = LibraryElementReference.Create("C2.D2.true_bool_var", "Project"), FullName = "new_true_bool_var" },
                        new VariableRefactorChunk() { Original = LibraryElementReference.Create("C2.D2.initialized_false_bool_var", "Project"), FullName = "new_initialized_false_bool_var" },
                        new VariableRefactorChunk() { Original = LibraryElementReference.Create("C2.D2.initialized_true_bool_var", "Project"), FullName = "new_initialized_true_bool_var" },
                        new VariableRefactorChunk() { Original = LibraryElementReference.Create("c2.d2.bool_var", "Project"), FullName = "new_bool_var" }
                    }
                },
                new CodeUnitRefactorChunk()
                {
                    Id = "rename.T8",
                    FullName = "CreateUpdateVariables/rename",
                    Children =
                    {
                        new VariableRefactorChunk() { Original = LibraryElementReference.Create("E2.true_bool_var", "Project"), FullName = "E2.F2.new_true_bool_var" },
                        new VariableRefactorChunk() { Original = LibraryElementReference.Create("E2.initialized_false_bool_var", "Project"), FullName = "E2.F2.new_initialized_false_bool_var" },
                        new VariableRefactorChunk() { Original = LibraryElementReference.Create("E2.initialized_true_bool_var", "Project"), FullName = "E2.F2.new_initialized_true_bool_var" },
                        new VariableRefactorChunk() { Original = LibraryElementReference.Create("E2.bool_var", "Project"), FullName = "E2.F2.new_bool_var" }
                    }
                },
                new CodeUnitRefactorChunk()
                {
                    Id = "rename.T9",
                    FullName = "CreateUpdateVariables/rename",
                    Children =
                    {
                        new VariableRefactorChunk() { Original = LibraryElementReference.Create("G2.H2.true_bool_var", "Project"), FullName = "G2.new_true_bool_var" },
                        new VariableRefactorChunk() { Original = LibraryElementReference.Create("G2.H2.initialized_false_bool_var", "Project"), FullName = "G2.new_initialized_false_bool_var" },
                        new VariableRefactorChunk() { Original = LibraryElementReference.Create("G2.H2.initialized_true_bool_var", "Project"), FullName = "G2.new_initialized_true_bool_var" },
                        new VariableRefactorChunk() { Original = LibraryElementReference.Create("G2.H2.bool_var", "Project"), FullName = "G2.new_bool_var" }
                    }
                },
                new CodeUnitRefactorChunk()
                {
                    Id = "rename.T10",
                    FullName = "CreateUpdateVariables/rename",
                    Children =
                    {
                        new VariableRefactorChunk() { Original = LibraryElementReference.Create("something_to_rename_prg_1.true_bool_var", "Project"), FullName = "something_to_rename_prg_1.new_true_bool_var" },
                        new VariableRefactorChunk() { Original = LibraryElementReference.Create("something_to_rename_prg_1.initialized_false_bool_var", "Project"), FullName = "something_to_rename_prg_1.new_initialized_false_bool_var" },
                        new VariableRefactorChunk() { Original = LibraryElementReference.Create("something_to_rename_prg_1.initialized_true_bool_var", "Project"), FullName = "something_to_rename_prg_1.new_initialized_true_bool_var" },
                        new VariableRefactorChunk() { Original = LibraryElementReference.Create("something_to_rename_prg_1.bool_var", "Project"), FullName = "something_to_rename_prg_1.new_bool_var" }
                    }
                }
            };
            // The array is returned as built, with no copy.
            return chunks;
        }

        /// <summary>
        /// Returns four code-unit chunks under "CreateUpdateVariables/create", Ids create.T1 to
        /// create.T4. Their children have no Original, only a new FullName, a type and sometimes an
        /// InitVal. They describe variables to create rather than existing ones to change.
        /// </summary>
        private static RefactorChunk[] m_Project_Createupdatevariables_Create()
        {
            RefactorChunk[] chunks = new CodeUnitRefactorChunk[]
            {
                new CodeUnitRefactorChunk()
                {
                    // The type is either the elementary Bool or a project type "true_bool"
                    // referenced by name. InitVal is given as the literal text "true" or "false".
                    Id = "create.T1",
                    FullName = "CreateUpdateVariables/create",
                    Children =
                    {
                        new VariableRefactorChunk() { FullName = "create_bool_var", Type = LibraryElementReference.Create(ElementaryType.Bool) },
                        new VariableRefactorChunk() { FullName = "create_initialized_true_bool_var", Type = LibraryElementReference.Create(ElementaryType.Bool), InitVal = "true" },
                        new VariableRefactorChunk() { FullName = "create_initialized_false_bool_var", Type = LibraryElementReference.Create(ElementaryType.Bool), InitVal = "false" },
                        new VariableRefactorChunk() { FullName = "create_true_bool_var", Type = LibraryElementReference.Create("true_bool", "Project") }
                    }
                },
                new CodeUnitRefactorChunk()
                {
                    Id = "create.T2",
                    FullName = "CreateUpdateVariables/create",
                    Children =
                    {
                        new VariableRefactorChunk() { FullName = "A.B.create_bool_var", Type = LibraryElementReference.Create(ElementaryType.Bool) },
                        new VariableRefactorChunk() { FullName = "A.B.create_initialized_true_bool_var", Type = LibraryElementReference.Create(ElementaryType.Bool), InitVal = "true" },
                        new VariableRefactorChunk() { FullName = "A.B.create_initialized_false_bool_var", Type = LibraryElementReference.Create(ElementaryType.Bool), InitVal = "false" },
                        new VariableRefactorChunk() { FullName = "A.B.create_true_bool_var", Type = LibraryElementReference.Create("true_bool", "Project") }
                    }
                },
                new CodeUnitRefactorChunk()
                {
                    Id = "create.T3",
                    FullName = "CreateUpdateVariables/create",
                    Children =
                    {
                        new VariableRefactorChunk() { FullName = "c.d.create_bool_var", Type = LibraryElementReference.Create(ElementaryType.Bool) },
                        new VariableRefactorChunk() { FullName = "c.d.create_initialized_true_bool_var", Type = LibraryElementReference.Create(ElementaryType.Bool) },
                        new VariableRefactorChunk() { FullName = "c.d.create_initialized_false_bool_var", Type = LibraryElementReference.Create(ElementaryType.Bool), InitVal = "false" },
                        new VariableRefactorChunk() { FullName = "c.d.create_true_bool_var", Type = LibraryElementReference.Create("true_bool", "Project") }
                    }
                },
                new CodeUnitRefactorChunk()
                {
                    Id = "create.T4",
                    FullName = "CreateUpdateVariables/create",
                    Children =
                    {
                        new VariableRefactorChunk() { FullName = "e.f.create_bool_var", Type = LibraryElementReference.Create(ElementaryType.Bool) },
                        new VariableRefactorChunk() { FullName = "e.f.create_initialized_true_bool_var", Type = LibraryElementReference.Create(ElementaryType.Bool), InitVal = "false" },
                        new VariableRefactorChunk() { FullName = "e.f.create_initialized_false_bool_var", Type = LibraryElementReference.Create(ElementaryType.Bool), InitVal = "false" },
                        new VariableRefactorChunk() { FullName = "e.create_true_bool_var", Type = LibraryElementReference.Create("true_bool", "Project") }
                    }
                }
            };
            // The array is returned as built, with no copy.
            return chunks;
        }

        /// <summary>
        /// Returns three code-unit chunks under "CreateUpdateVariables_References/rename". The
        /// first renames within one qualifier. The second also moves from xyz to abc. The third
        /// renames compute's variables, and for threshold also sets the type to Dint.
        /// </summary>
        private static RefactorChunk[] m_Project_Createupdatevariables_References_Rename()
        {
            RefactorChunk[] chunks = new CodeUnitRefactorChunk[]
            {
                new CodeUnitRefactorChunk()
                {
                    // Each child's Original names the variable by project-relative qualified name,
                    // with "Project" as the second argument.
                    Id = "rename.T1",
                    FullName = "CreateUpdateVariables_References/rename",
                    Children =
                    {
                        new VariableRefactorChunk() { Original = LibraryElementReference.Create("createupdatevariables_references.bool_var", "Project"), FullName = "createupdatevariables_references.new_bool_var" },
                        new VariableRefactorChunk() { Original = LibraryElementReference.Create("createupdatevariables_references.initialized_true_bool_var", "Project"), FullName = "createupdatevariables_references.new_initialized_true_bool_var" },
                        new VariableRefactorChunk() { Original = LibraryElementReference.Create("createupdatevariables_references.initialized_false_bool_var", "Project"), FullName = "createupdatevariables_references.new_initialized_false_bool_var" },
                        new VariableRefactorChunk() { Original = LibraryElementReference.Create("createupdatevariables_references.true_bool_var", "Project"), FullName = "createupdatevariables_references.new_true_bool_var" }
                    }
                },
                new CodeUnitRefactorChunk()
                {
                    Id = "rename.T2",
                    FullName = "CreateUpdateVariables_References/rename",
                    Children =
                    {
                        new VariableRefactorChunk() { Original = LibraryElementReference.Create("createupdatevariables_references.xyz.bool_var", "Project"), FullName = "createupdatevariables_references.abc.new_bool_var" },
                        new VariableRefactorChunk() { Original = LibraryElementReference.Create("createupdatevariables_references.xyz.initialized_true_bool_var", "Project"), FullName = "createupdatevariables_references.abc.new_initialized_true_bool_var" },
                        new VariableRefactorChunk() { Original = LibraryElementReference.Create("createupdatevariables_references.xyz.initialized_false_bool_var", "Project"), FullName = "createupdatevariables_references.abc.new_initialized_false_bool_var" },
                        new VariableRefactorChunk() { Original = LibraryElementReference.Create("createupdatevariables_references.xyz.true_bool_var", "Project"), FullName = "createupdatevariables_references.abc.new_true_bool_var" }
                    }
                },
                new CodeUnitRefactorChunk()
                {
                    Id = "rename.T3",
                    FullName = "CreateUpdateVariables_References/rename",
                    Children =
                    {
                        new VariableRefactorChunk() { Original = LibraryElementReference.Create("createupdatevariables_references.compute.threshold", "Project"), FullName = "createupdatevariables_references.compute.th", Type = LibraryElementReference.Create(ElementaryType.Dint) },
                        new VariableRefactorChunk() { Original = LibraryElementReference.Create("createupdatevariables_references.compute.state", "Project"), FullName = "createupdatevariables_references.compute.x" },
                        new VariableRefactorChunk() { Original = LibraryElementReference.Create("createupdatevariables_references.compute.current", "Project"), FullName = "createupdatevariables_references.compute.act" }
                    }
                }
            };
            // The array is returned as built, with no copy.
            return chunks;
        }

        /// <summary>
        /// Returns one VariableRefactorChunk with Id renamefbd.T1.V1, renaming renamefbd.ix to zzz
        /// within the same qualifier. The array is typed VariableRefactorChunk[], so only that
        /// chunk type can be stored in it.
        /// </summary>
        private static RefactorChunk[] ProjectCreateupdatevariablesReferencesRenameFbd()
        {
            RefactorChunk[] chunks = new VariableRefactorChunk[]
            {
                new VariableRefactorChunk()
                {
                    Id = "renamefbd.T1.V1",
                    Original = LibraryElementReference.Create("createupdatevariables_references.renamefbd.ix", "Project"),
                    FullName = "createupdatevariables_references.renamefbd.zzz"
                }
            };
            // The array is returned as built, with no copy.
            return chunks;
        }

        /// <summary>
        /// Wraps the references rename set in a ProjectRefactorChunk whose Original is the given
        /// project. Children receives a List built from the array returned by
        /// m_Project_Createupdatevariables_References_Rename.
        /// </summary>
        private static RefactorChunk GenerateRefactorChunk(Item project)
        {
            return new ProjectRefactorChunk()
            {
                Id = "project.createupdatevariables",
                Original = ItemReference.Create(project),
                Children = m_Project_Createupdatevariables_References_Rename().ToList()
            };
        }
    }

}
