/*
 * Imports Modbus server datapoints for a device from a delimited text table of either coils or
 * registers. The task entry fills static header and value lookup tables, then parses the file into
 * prototypes, one per data line, and shows an editor dialog on the UI thread. It can create global
 * variables through a refactor, then splits prototypes into updates of existing datapoints or
 * brand-new datapoints according to the import mode, and applies them on the UI thread. The
 * parsing helpers read the static tables, so they only work between SetupLocalizations and
 * RemoveLocalizations. Problems found along the way go to the trace under one shared category.
 */
#region Using Directives

using System;
using System.Buffers;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using ActivityContext = RALROVO.ApplicationModel.ActivityContext;

using RALROVO.ApplicationModel;
using RALROVO.ApplicationModel.Data;
using RALROVO.ApplicationModel.Definitions.CompositionAttributes;
using RALROVO.ApplicationModel.Infrastructure;
using RALROVO.ApplicationModel.Infrastructure.Document;
using RALROVO.ApplicationModel.View.Dialog;
using RALROVO.Core.Collections;
using RALROVO.Core.Extensions;
using RALROVO.Core.Gettext;
using RALROVO.Core.Logging;
using RALROVO.Core.UndoRedo;
using RALROVO.Core.Utility;
using RALROVO.SharkPLC.Compiler.STLib;
using RALROVO.SharkPLC.Compiler.Utilities;
using RALROVO.SharkPLC.ExecutableImage.Communications.Drivers.Server.Modbus;
using RALROVO.SharkPLC.IDE.Definitions.Behavior.Rules;
using RALROVO.SharkPLC.IDE.Definitions.CodeModel;
using RALROVO.SharkPLC.IDE.Definitions.CodeModel.Service;
using RALROVO.SharkPLC.IDE.Definitions.Events;
using RALROVO.SharkPLC.IDE.Definitions.Modbus.TableImportExport;
using RALROVO.SharkPLC.IDE.Definitions.ModbusServerModel;
using RALROVO.SharkPLC.IDE.Definitions.ProjectModel;
using RALROVO.SharkPLC.IDE.Definitions.RefactorModel;
using RALROVO.SharkPLC.IDE.Definitions.SolutionModel;
using RALROVO.SharkPLC.IDE.Infrastructure;
using RALROVO.SharkPLC.IDE.Views.Dialog;
using RALROVO.SharkPLC.IDE.Views.Dialog.ImportModbusTable;

#endregion

namespace RALROVO.SharkPLC.IDE.Definitions.Tasks
{
    /// <summary>
    ///     Imports the datapoints from external CSV file
    /// </summary>
    public static class ImportModbusTableTask
    {
        /// <summary>
        ///     The task key
        /// </summary>
        public const string ImportModbusTableTaskKey = "RALROVO.SharkPLC.IDE.Definitions.Task.ImportModbusTableTask";

        /// <summary>
        ///     The trace category
        /// </summary>
        // ReSharper disable once InconsistentNaming
        private static readonly string TraceCategory = GT._("Modbus Import");

        /// <summary>
        ///     The bundle definition
        /// </summary>
        [TaskBundle]
        // ReSharper disable once InconsistentNaming
        public static readonly TaskBundleDefinition<TaskBundleParameters, object> Bundle = new(ImportModbusTableTaskKey);

        /// <summary>
        ///     Imports the task
        /// </summary>
        /// <param name="parameters">The parameters</param>
        /// <param name="args">The arguments</param>
        // ReSharper disable once InconsistentNaming
        [Task(ImportModbusTableTaskKey)]
        private static void ImportModbusTableImplementation(TaskBundleParameters parameters, ImportModbusTableArgs args)
        {
            // The finally clears the static lookup tables even if parsing, the dialog or the
            // refactor throws. SetupLocalizations must run before ImportModbusTable because every
            // header and value lookup reads those tables.
            try
            {
                SetupLocalizations();
                ImportModbusTable(args);
            }
            finally
            {
                RemoveLocalizations();
            }
        }

        /// <summary>
        /// Runs four gates in order: file path, default module, file parsing, then the
        /// dialog-driven import. A failing gate sets the task result to Failed and returns without
        /// touching the device.
        /// </summary>
        private static void ImportModbusTable(ImportModbusTableArgs args)
        {
            // The path is turned into a FileInfo before anything else. A failure here only marks
            // the task failed and adds no trace entry from this method.
            if (!FilePathHelpers.TryFileToFileInfo(args.Path, out var file))
            {
                TaskInstance.Current.OperationResult = TaskOperationResult.Failed;
                return;
            }

            // The default module is resolved before the file is opened, so a missing module stops
            // the import without reading the file.
            if (!TryRetrieveDefaultModule(args, out var defaultModuleReference))
            {
                TaskInstance.Current.OperationResult = TaskOperationResult.Failed;
                EmitError(args.Device, GT._("Cannot find module"));
                return;
            }

            // TryLoadDataPoints reports its own trace errors or notification dialog, so only the
            // task result is set here.
            if (!TryLoadDataPoints(args.Device, file, args.Target, out var prototypes))
            {
                TaskInstance.Current.OperationResult = TaskOperationResult.Failed;
                return;
            }

            // An empty prototype array marks the task complete, but control still continues into
            // HandleImport below with that empty array.
            if (prototypes.Length == 0)
            {
                TaskInstance.Current.OperationResult = TaskOperationResult.OK;
                TaskInstance.Current.CompletionStatus = 100;
            }

            // HandleImport blocks this thread until the dialog closes and any refactor has been
            // awaited. The final OK status is set only after it returns.
            HandleImport(prototypes, args, defaultModuleReference);

            TaskInstance.Current.OperationResult = TaskOperationResult.OK;
            TaskInstance.Current.CompletionStatus = 100;
        }

        /// <summary>
        ///     Opens dialog with imported datapoint allowing user to add function blocks
        ///     to the application.
        /// </summary>
        /// <param name="prototypes">imported datapoints.</param>
        /// <param name="args">import args</param>
        /// <param name="defaultModuleReference">initialized default module reference</param>
        private static void HandleImport(IModbusItemPrototype[] prototypes, ImportModbusTableArgs args,
            ItemReference defaultModuleReference)
        {
            // Stays null when the user cancels or the dialog throws, and HandleImport then returns
            // without changing anything.
            ImportModbusTableEditorResult? dialogResult = null;

            // The event lets this task thread wait for a dialog whose answer arrives later through
            // callbacks on the UI thread. Every exit path of the dialog sets it.
            using (var mre = new ManualResetEventSlim())
            {
                // The dialog must be built and shown inside the UI context. Show returns before
                // the user answers, which is why the wait below is needed.
                GlobalContext.UIContext.SendInContext(_ =>
                {
                    try
                    {
                        string title = SH.Format(GT._("Import datapoints - {0}"), args.ImportMode.GetLocalized());
                        var dialog = new ImportModbusTableEditor(args.Target, prototypes, args.DefaultModule);
                        // The first callback stores the dialog result before releasing the wait.
                        // The second callback only releases it and leaves the result null.
                        DialogLogicExtension.Show(dialog, title, r =>
                        {
                            dialogResult = r;
                            mre.Set();
                        }, () => mre.Set());
                    }
                    // must handle exception as they will be otherwise lost
                    catch (Exception)
                    {
                        // Without this Set a failure while building or showing the dialog would
                        // leave the Wait below blocked forever.
                        mre.Set();
                    }
                });

                // Blocks the task thread until the result callback, the cancel callback or the
                // catch has set the event.
                mre.Wait();
            }

            if (dialogResult is null)
            {
                return;
            }

            // The default module item is what LinkToCodeUnitUndoRedo searches for the generated
            // code unit.
            var module = defaultModuleReference.Element;
            // Collects one VariableRefactorChunk per variable the user asked to create. They all
            // become children of the single generated code unit.
            List<RefactorChunk>? chunks = new();

            // Variables are created only when the dialog returned at least one new variable. The
            // mappings further down are applied in either case.
            if (dialogResult is {NewVariables.Count: > 0})
            {
                // The key is the variable's full name. The value supplies the type reference and
                // the retain flag, which becomes Retain or NonRetain persistency.
                foreach (var newVariable in dialogResult.NewVariables)
                {
                    chunks.Add(new VariableRefactorChunk
                    {
                        FullName = newVariable.Key,
                        Type = (DeferredReference) newVariable.Value.TypeReference,
                        Persistency = newVariable.Value.Retain
                            ? Variable.Persistency.Retain
                            : Variable.Persistency.NonRetain
                    });
                }

                // Uses the device's context, not the module's, so the recompile undo item lands in
                // the device document's undo history.
                var context = args.Device.GetContext();

                var undoManager = context.UndoManager;
                if (undoManager != null)
                {
                    // TransactionTreatment is called on contexts that support undo transactions,
                    // before the item is added, the same way LinkUndoRedo does.
                    if (context is IUndoTransactionDocumentContext undoTransactionDocumentContext)
                    {
                        undoTransactionDocumentContext.TransactionTreatment();
                    }

                    // The same delegate serves as undo and redo, so stepping either way issues a
                    // recompile of every item registered under the codeproj lookup key with no
                    // delay.
                    UndoItem item = new DelegatedUndoItem(DoUndoRedo, DoUndoRedo);
                    undoManager.AddUndoItem(item);

                    // recompile the project to resolve undo redo issues
                    void DoUndoRedo()
                    {
                        RecompilationManager.Current.IssueRecompile(
                            GlobalContext.LookupManager.GlobalLookup["codeproj"].OfType<Item>(), TimeSpan.Zero);
                    }
                }

                // The returned disposable stays alive across the refactor. If the code unit named
                // imported is created by it, the ItemAdded subscription links that unit's undo
                // history; disposing ends the subscription.
                using (LinkToCodeUnitUndoRedo(module))
                {
                    // Activity contexts are captured on this thread so the refactor factory, which
                    // runs later in the refactor manager, executes under the same contexts.
                    var contexts = ActivityContext.CaptureSupporting(ActivityContext.Current);
                    // Ownership flag for the captured contexts. When the factory runs, its own
                    // using disposes them and it clears this flag; otherwise they are disposed
                    // after the wait.
                    bool clearContext = true;
                    using var mre = new ManualResetEventSlim();
                    // The lambda is async, so the completion signal is the event, which is set
                    // only after the refactor task has been awaited or has thrown, not the return
                    // of SendInContext.
                    GlobalContext.UIContext.SendInContext(async _ =>
                    {
                        try
                        {
                            // The refactor receives a factory instead of ready chunks. The factory
                            // re-enters the captured contexts and disposes them when it returns
                            // its chunk tree.
                            await RefactorManager.AddRefactorTaskAsync(new RefactorManagerData(() =>
                            {
                                using (ActivityContext.MakeCurrent(contexts))
                                using (contexts.ToDisposable())
                                {
                                    clearContext = false;
                                    // Builds one project chunk on the default module containing
                                    // one ST code unit that holds all variable chunks. Its last
                                    // name segment, imported, is the name LinkToCodeUnitUndoRedo
                                    // looks for.
                                    return new[]
                                    {
                                        new ProjectRefactorChunk
                                        {
                                            Original = defaultModuleReference,
                                            Children =
                                            {
                                                new CodeUnitRefactorChunk
                                                {
                                                    // Id and FullName place the unit under Globals. Keep
                                                    // the name in sync with the lookups in
                                                    // LinkToCodeUnitUndoRedo, or the undo linking will
                                                    // not find it.
                                                    Id = "create.global",
                                                    FullName = "Globals/imported",
                                                    Kind = CodeUnitKind.Mixed, // A unit of declarations only (283's Mixed)
                                                    ImplementationLanguage = "st",
                                                    Children = chunks
                                                }
                                            }
                                        }
                                    };
                                }
                            }, null));

                            mre.Set();
                        }
                        // must handle exception as they will be otherwise lost
                        catch (Exception)
                        {
                            mre.Set();
                        }
                        // clear context only if it is needed indicated by @clearContext
                    });

                    // Waits until the refactor task has been queued and awaited, or has failed,
                    // before the captured contexts are checked.
                    mre.Wait();

                    // If the refactor never called the factory, the captured contexts were never
                    // disposed there, so they are released here instead.
                    if (clearContext)
                    {
                        // make sure to release any captured contexts.
                        contexts.ToDisposable().Dispose();
                    }
                }
            }

            // Each mapping names a CSV line, and the prototype parsed from that line gets the
            // chosen variable. The replacement VariablePrototype carries only the reference, so
            // file-parsed RawInput, TypeString and Retain are not kept on it.
            foreach (var mapping in dialogResult.Mappings)
            {
                // Matching is by the 1-based file line stored on each prototype. Each parsed line
                // has its own counter value, and mappings whose line matches no prototype are
                // ignored.
                var index = Array.FindIndex(prototypes, p => p.Line == mapping.Line);
                if (index != -1)
                {
                    prototypes[index].MappedVariable = new VariablePrototype
                    {
                        Reference = mapping.VariableModelReference
                    };
                }
            }

            // Splits the prototypes by import mode into parallel arrays. The new arrays share one
            // index, and the updated arrays share another.
            PrepareChanges(args, prototypes,
                out var newDataPoints, out var newPrototypes, out var newDataPointNames,
                out var updatedDataPoints, out var updatedPrototypes);

            // The device is changed only after every prototype has been paired, and all changes
            // are made on the UI thread.
            ApplyChanges(args.Device, newDataPoints, newPrototypes, newDataPointNames, updatedDataPoints,
                updatedPrototypes);
        }

        /// <summary>
        ///     Registers the necessary undoredo events for generation, compilation and refactoring.
        /// </summary>
        /// <param name="defaultModule">The default module which is searched for dedicated code unit</param>
        /// <returns>Undoredo resource which keeps the linked events alive</returns>
        private static IDisposable LinkToCodeUnitUndoRedo(Item defaultModule)
        {
            // Searches every descendant of the default module for a codeunit item named imported.
            // Only the first match is used.
            var codeUnit = defaultModule.Descendants()
                .FirstOrDefault(i => i is Item item && item.TypeId == "codeunit" &&
                                     item.GetName() == "imported") as Item;

            // An existing unit is linked at once, and a no-op disposable keeps the caller's using
            // block uniform.
            if (codeUnit != null)
            {
                LinkUndoRedo(codeUnit);
                return DefaultDisposable.Instance;
            }

            // Otherwise the unit is linked when the refactor adds it. The handler runs on the
            // publishing thread, and disposing the returned subscription stops further linking.
            return SolutionEvents.ItemAddedEvent.Subscribe(item =>
            {
                if (item.TypeId == "codeunit" && item.GetName() == "imported")
                {
                    LinkUndoRedo(item);
                }
            }, Microsoft.Practices.Composite.Presentation.Events.ThreadOption.PublisherThread, null);
        }

        /// <summary>
        /// Touches both the code unit's document context and its item context. TransactionTreatment
        /// is run on each where supported, and an EmptyUndoItem is pushed onto the document's undo
        /// manager.
        /// </summary>
        private static void LinkUndoRedo(Item codeUnit)
        {
            var document = codeUnit.GetDocument();
            if (document is IDocumentContextAware documentContextAware)
            {
                IDocumentContext? context = documentContextAware.Context;
                if (context != null)
                {
                    var undoManager = context.UndoManager;
                    if (context is IUndoTransactionDocumentContext undoTransactionDocumentContext)
                    {
                        undoTransactionDocumentContext.TransactionTreatment();
                    }

                    undoManager.AddUndoItem(new EmptyUndoItem());
                }
            }

            var dataPointContext = codeUnit.GetContext();
            if (dataPointContext != null)
            {
                _ = dataPointContext.UndoManager;
                if (dataPointContext is IUndoTransactionDocumentContext undoTransactionDocumentContext)
                {
                    undoTransactionDocumentContext.TransactionTreatment();
                }
            }
        }

        /// <summary>
        /// Every change to the device happens inside one UI-context call. Existing datapoints are
        /// updated first, then new ones are named, attached and filled.
        /// </summary>
        private static void ApplyChanges(Item device,
            Item[] newDataPoints, IModbusItemPrototype[] newPrototypes, string[] newDataPointNames,
            Item[] updatedDataPoints, IModbusItemPrototype[] updatedPrototypes)
        {
            GlobalContext.UIContext.SendInContext(_ =>
            {
                // updatedDataPoints and updatedPrototypes come from PrepareChanges with equal
                // length, pairing the same index.
                for (int i = 0; i < updatedDataPoints.Length; i++)
                {
                    SetImportedParameters(updatedDataPoints[i], updatedPrototypes[i]);
                }

                // Additions of new datapoints happen inside a transaction on the global lookup,
                // which ends when the lambda returns.
                using var lookupTransaction =
                    new LookupTransactionContext(GlobalContext.LookupManager.GlobalLookup);
                for (int i = 0; i < newPrototypes.Length; i++)
                {
                    // The name is set before Add so the item joins the device already named.
                    // Parameters are set after Add because warnings read dataPoint.Parent as the
                    // device.
                    ItemProperties.NameProperty.Set(newDataPoints[i], newDataPointNames[i]);
                    device.Children.Add(newDataPoints[i]);
                    SetImportedParameters(newDataPoints[i], newPrototypes[i]);
                }
            });
        }

        /// <summary>
        /// Copies one prototype onto a datapoint's Modbus parameters. The prototype's warnings are
        /// emitted even when the parameters are not Modbus parameters.
        /// </summary>
        private static void SetImportedParameters(Item dataPoint, IModbusItemPrototype prototype)
        {
            if (DataPointProperties.DataPointParameters.Get(dataPoint) is ModbusDataPointParameters prototypeParameters)
            {
                // The file holds 1-based addresses and the stored register is 0-based: Address 1
                // becomes register 0 and Address 40 becomes 39. Address 0 gives -1, which the
                // ushort cast turns into 65535 in an unchecked context.
                ModbusDataPointParameters.RegisterProperty.Set(prototypeParameters, (ushort) (prototype.Address - 1));
                // The reference is null when the file's variable cell was empty or did not resolve
                // and the dialog supplied no mapping.
                ModbusDataPointParameters.MappedVariableProperty.Set(prototypeParameters,
                    prototype.MappedVariable.Reference);
                ModbusDataPointParameters.ModbusFunctionProperty.Set(prototypeParameters, prototype.Function);
                // Only register prototypes carry a simple transform. Coil datapoints keep whatever
                // transform value they already have.
                if (prototype is RegisterItemPrototype registerPrototype)
                {
                    ((PropertyDefinitionBase) ModbusDataPointParameters.SimpleTransformProperty).Set(prototypeParameters,
                        registerPrototype.SimpleTransform);
                }

                // The note is written whenever the parameters are Modbus parameters, replacing any
                // note an updated datapoint had.
                ItemProperties.NoteProperty.Set(dataPoint, prototype.Note);
            }

            // Each warning collected while parsing this line is reported against the device and
            // the datapoint, which also raises the datapoint's HasWarning flag.
            for (int i = 0; i < prototype.Warnings.Count; i++)
            {
                EmitWarning(prototype.Warnings[i], (Item) dataPoint.Parent, dataPoint);
            }
        }

        /// <summary>
        /// Decides which prototypes update an existing datapoint and which create a new one. It
        /// then creates the new datapoint items and picks their names.
        /// </summary>
        private static void PrepareChanges(ImportModbusTableArgs args, IModbusItemPrototype[] prototypes,
            out Item[] newDataPoints,
            out IModbusItemPrototype[] newPrototypes, out string[] newDataPointNames,
            out Item[] updatedDataPoints, out IModbusItemPrototype[] updatedPrototypes)
        {
            switch (args.ImportMode)
            {
                // MergeVariable indexes existing datapoints by mapped variable, each key holding a
                // queue in device child order. Example: two existing points mapped to X and three
                // prototypes mapped to X means the first two prototypes update those points in
                // order and the third becomes new.
                case DeviceImportMode.MergeVariable:
                    // all data points in the imported datapoint list will be mapped to corresponding variables.
                    // Thy can be also mapped to unused datapoints.
                    // used datapoints don't use mapped variable as the identifier.
                {
                    var imports =
                        new Dictionary<VariableModelReference, Queue<Item>>();

                    for (int i = 0; i < args.Device.Children.Count; i++)
                    {
                        if (args.Device.Children[i] is Item dataPoint)
                        {
                            if (DataPointProperties.DataPointParameters.Get(dataPoint) is
                                ModbusDataPointParameters dataPointParameters)
                            {
                                // The empty property pattern matches any non-null reference.
                                // Datapoints with no mapped variable are never indexed, so this
                                // mode never updates them.
                                if (ModbusDataPointParameters.MappedVariableProperty.Get(dataPointParameters) is
                                    {
                                    } mappedVariableReference)
                                {
                                    // GetCreate adds an empty queue the first time a reference is
                                    // seen.
                                    imports.GetCreate(mappedVariableReference, () => new Queue<Item>())
                                        .Enqueue(
                                            dataPoint);
                                }
                            }
                        }
                    }

                    var __newPrototypes = new List<IModbusItemPrototype>();
                    var __updatedPrototypes = new List<IModbusItemPrototype>();
                    var __updatedDataPoints = new List<Item>();

                    for (int i = 0; i < prototypes.Length; i++)
                    {
                        // A prototype without a resolved reference, or whose queue is already
                        // empty, always becomes a new datapoint.
                        if (prototypes[i].MappedVariable?.Reference != null &&
                            imports.TryGetValue(prototypes[i].MappedVariable.Reference, out var importDataPoints) &&
                            importDataPoints.Count > 0)
                        {
                            // store the link between prototype and data point
                            __updatedDataPoints.Add(importDataPoints.Dequeue());
                            __updatedPrototypes.Add(prototypes[i]);
                        }
                        else
                        {
                            // add the datapoint to the list of new data points to be added to the device
                            __newPrototypes.Add(prototypes[i]);
                        }
                    }

                    newPrototypes = __newPrototypes.ToArray();
                    // Only the size is fixed here. The items themselves are created after the
                    // switch for all modes.
                    newDataPoints = new Item[newPrototypes.Length];

                    updatedDataPoints = __updatedDataPoints.ToArray();
                    updatedPrototypes = __updatedPrototypes.ToArray();
                    break;
                }
                // MergeAddress pairs by register number alone; the Modbus function is not part of
                // the key. Example: a prototype with Address 100 looks up key 99 and updates the
                // first unconsumed point stored on register 99.
                case DeviceImportMode.MergeAddress:
                {
                    var imports =
                        new Dictionary<ushort, Queue<Item>>();

                    for (int i = 0; i < args.Device.Children.Count; i++)
                    {
                        if (args.Device.Children[i] is Item dataPoint)
                        {
                            if (DataPointProperties.DataPointParameters.Get(dataPoint) is
                                ModbusDataPointParameters dataPointParameters)
                            {
                                // The key is the stored 0-based register, and the lookup below
                                // converts the 1-based CSV Address to it. Several points on one
                                // register are used in device order.
                                var register = ModbusDataPointParameters.RegisterProperty.Get(dataPointParameters);
                                imports.GetCreate(register, () => new Queue<Item>()).Enqueue(
                                    dataPoint);
                            }
                        }
                    }

                    var __newPrototypes = new List<IModbusItemPrototype>();
                    var __updatedPrototypes = new List<IModbusItemPrototype>();
                    var __updatedDataPoints = new List<Item>();

                    for (int i = 0; i < prototypes.Length; i++)
                    {
                        // Same 1-based to 0-based conversion as SetImportedParameters, so a
                        // matched point keeps its register after the update.
                        if (imports.TryGetValue((ushort) (prototypes[i].Address - 1), out var importDataPoints) &&
                            importDataPoints.Count > 0)
                        {
                            // store the link between prototype and data point
                            __updatedDataPoints.Add(importDataPoints.Dequeue());
                            __updatedPrototypes.Add(prototypes[i]);
                        }
                        else
                        {
                            // add the datapoint to the list of new data points to be added to the device
                            __newPrototypes.Add(prototypes[i]);
                        }
                    }

                    newPrototypes = __newPrototypes.ToArray();
                    newDataPoints = new Item[newPrototypes.Length];

                    updatedDataPoints = __updatedDataPoints.ToArray();
                    updatedPrototypes = __updatedPrototypes.ToArray();
                    break;
                }
                // Add, and any unknown mode, creates a new datapoint for every prototype and
                // leaves existing ones untouched.
                case DeviceImportMode.Add:
                default:
                    newPrototypes = prototypes;
                    newDataPoints = new Item[newPrototypes.Length];

                    updatedDataPoints = Array.Empty<Item>();
                    updatedPrototypes = Array.Empty<IModbusItemPrototype>();
                    break;
            }

            // Each new item is created by the factory under the hw.server.datapoint type id and is
            // not attached until ApplyChanges.
            for (int i = 0; i < newDataPoints.Length; i++)
            {
                newDataPoints[i] = (Item) Factory.Current.Create("hw.server.datapoint");
            }

            // One name per new datapoint, based on Element, computed against the device's current
            // children. The result is indexed the same as newDataPoints.
            newDataPointNames = SolutionRules.DetermineNonCollidingSequencedNewNames(newDataPoints, args.Device, "Element");
        }

        #region Localizations

        /// <summary>
        ///     The localization for reverse search
        /// </summary>
        private static Dictionary<string, string[]>? s_ReverseHeaders;

        /// <summary>
        /// Type and Retain have no property definition here, so plain strings serve as their keys
        /// in the header table.
        /// </summary>
        private static string? s_RetainColumnKey;
        private static string? s_TypeColumnKey;

        /// <summary>
        /// Maps function-column text in both languages to the enum, so lookups need no locale. The
        /// default dictionary comparer is case-sensitive, which is why both capitalisations of the
        /// register names are listed.
        /// </summary>
        private static Dictionary<string, ModbusVariableType>? s_ReverseVariableTypeMappings;

        /// <summary>
        /// Maps transform-column text in both languages to the enum. Note that Identity text maps
        /// to None and Convert to Int text maps to Identity.
        /// </summary>
        private static Dictionary<string, ModbusDataPointSimpleTransform>? s_ReverseSimpleTransformMappings;

        /// <summary>
        ///     Sets the localization.
        /// </summary>
        private static void SetupLocalizations()
        {
            // These keys are used both in the header table below and in the column lists of the
            // format checks, so they must be set first.
            s_RetainColumnKey = "Retain";
            s_TypeColumnKey = "Type";

            var __localizedHeader = new Dictionary<string, string[]>();
            __localizedHeader.Add(ModbusDataPointParameters.RegisterProperty.Name,
                new[] {"Starting Element", "Počáteční prvek"});
            __localizedHeader.Add(ModbusDataPointParameters.SimpleTransformProperty.Name,
                new[] {"Simple Transform", "Prostá transformace"});
            __localizedHeader.Add(ModbusDataPointParameters.ModbusFunctionProperty.Name,
                new[] {"Function", "Funkce"});
            __localizedHeader.Add(ModbusDataPointParameters.MappedVariableProperty.Name,
                new[] {"Mapped Variable", "Mapovaná proměnná"});
            __localizedHeader.Add(s_TypeColumnKey, new[] {"Type", "Typ"});
            __localizedHeader.Add(s_RetainColumnKey, new[] {"Retain", "Retain"});
            __localizedHeader.Add(ItemProperties.NoteProperty.Name, new[] {"Note", "Pozn."});

            s_ReverseHeaders = __localizedHeader;

            // Any text not listed here is not an error. The line parser falls back to a default
            // function and adds a warning.
            s_ReverseVariableTypeMappings = new Dictionary<string, ModbusVariableType>
            {
                {"Vstup", ModbusVariableType.DiscreteInput},
                {"Holding register", ModbusVariableType.HoldingRegister},
                {"Input register", ModbusVariableType.InputRegister},
                {"Coil", ModbusVariableType.Coil},
                {"Input", ModbusVariableType.DiscreteInput},
                {"Holding Register", ModbusVariableType.HoldingRegister},
                {"Input Register", ModbusVariableType.InputRegister},
            };

            s_ReverseSimpleTransformMappings = new Dictionary<string, ModbusDataPointSimpleTransform>
            {
                {"Násobit 100", ModbusDataPointSimpleTransform.Multiple100},
                {"Násobit 10", ModbusDataPointSimpleTransform.Multiple10},
                {"Převést na INT", ModbusDataPointSimpleTransform.Identity},
                {"Identita", ModbusDataPointSimpleTransform.None},
                {"Dělit 10", ModbusDataPointSimpleTransform.Divide10},
                {"Dělit 100", ModbusDataPointSimpleTransform.Divide100},
                {"Multiply by 100", ModbusDataPointSimpleTransform.Multiple100},
                {"Multiply by 10", ModbusDataPointSimpleTransform.Multiple10},
                {"Convert to Int", ModbusDataPointSimpleTransform.Identity},
                {"Identity", ModbusDataPointSimpleTransform.None},
                {"Divide by 10", ModbusDataPointSimpleTransform.Divide10},
                {"Divide by 100", ModbusDataPointSimpleTransform.Divide100},
            };
        }

        /// <summary>
        /// Nulls every table. Afterwards the parsing helpers would dereference null, so they are
        /// only usable inside ImportModbusTableImplementation.
        /// </summary>
        private static void RemoveLocalizations()
        {
            s_ReverseHeaders = null;

            s_ReverseVariableTypeMappings = null;
            s_ReverseSimpleTransformMappings = null;
            s_RetainColumnKey = null;
            s_TypeColumnKey = null;
        }

        #endregion Localizations

        #region File processing

        /// <summary>
        /// Opens the file with shared read access, parses it by target, and returns the prototypes
        /// only when parsing reports success. Any exception reaching the catch shows a notification
        /// and returns false with an empty array.
        /// </summary>
        private static bool TryLoadDataPoints(Item device, FileInfo inputFile, TableTarget target,
            out IModbusItemPrototype[] prototypes)
        {
            prototypes = Array.Empty<IModbusItemPrototype>();
            List<IModbusItemPrototype>? buffer = new();
            bool processingSucceeded = false;
            try
            {
                FileAccessLock.PerformActionSafe(inputFile, stream =>
                {
                    // A missing stream is turned into FileNotFoundException with the user-facing
                    // path so that it reaches the catch below.
                    if (stream is null)
                    {
                        throw new FileNotFoundException(String.Empty, inputFile.GetUserFriendlyPath());
                    }

                    using StreamReader reader = new(stream);

                    switch (target)
                    {
                        case TableTarget.Coils:
                            processingSucceeded = TryProcessCoilsFile(reader, inputFile, device, buffer);
                            break;
                        case TableTarget.Registers:
                            processingSucceeded = TryProcessRegistersFile(reader, inputFile, device, buffer);
                            break;
                        default:
                            // Only Coils and Registers are supported, and any other target is
                            // reported through the same notification path.
                            throw new ArgumentException(nameof(target));
                    }
                }, FileMode.Open, FileAccess.Read, FileShare.Read, GT._("Error while importing modbus server device"),
                    (option, exception) =>
                    {
                        // Rethrows only for the Throw option, keeping the original stack trace.
                        // Other options leave handling to FileAccessLock, and the result then
                        // depends on whether processing had already succeeded.
                        if (option == ExceptionHandlingOption.Throw)
                        {
                            ExceptionDispatchInfo.Capture(exception).Throw();
                        }
                    });
            }
            catch (Exception e)
            {
                // Post, not Send, so the task thread does not wait for the notification. The
                // dialog shows the exception message.
                GlobalContext.UIContext.Post(a =>
                    {
                        DialogLogicExtension.Show(new NotificationDialog(e.Message, null, null), GT._("Import of modbus server device from file failed"), null, null);
                    }, null);
                return false;
            }
            
            // The buffer is copied only on success, so a header error leaves prototypes as the
            // empty array set at the top.
            if (processingSucceeded)
            {
                prototypes = buffer.ToArray();
                return true;
            }

            return false;
        }

        /// <summary>
        /// Reads the header line and checks the register layout first. A header that instead
        /// matches the coil layout gets a specific error naming the wrong target.
        /// </summary>
        private static bool TryProcessRegistersFile(StreamReader reader, FileInfo fileInfo, Item device,
            List<IModbusItemPrototype> prototypes)
        {
            // TrimEnd removes any stray CR or LF left on the header line before it is compared.
            string? __header = reader.ReadLine()?.TrimEnd('\r', '\n');

            if (__header == null)
            {
                EmitError(device, GT._("Unable to process file header"));
                return false;
            }

            // determine appropriate format
            if (TryDetermineRegisterFileFormat(__header, out var format))
            {
                return TryImportRegisters(reader, fileInfo, format, device, prototypes);
            }

            if (TryDetermineCoilFileFormat(__header, out _))
            {
                EmitError(device, GT._("Imported file is intended for importing coils"));
                return false;
            }

            EmitError(device, GT._("Wrong file format"));
            return false;
        }

        private static bool TryImportRegisters(StreamReader reader, FileInfo inputFile, FormatInfo format,
            Item device, List<IModbusItemPrototype> prototypes)
        {
            int lineCounter = 2;

            // Built once per file from all loaded modules and shared by every line's variable
            // resolution.
            var __namespaceMap = CreateNamespaceMap();

            // Reused across lines to avoid allocating per line. ReadColumns clears both before
            // each use.
            List<string>? __columns = new();
            StringBuilder? __buffer = new();

            while (!reader.EndOfStream)
            {
                // A rejected line, including a blank one, only adds a warning and does not stop
                // the loop. Once the header matched, the method always returns true.
                if (TryImportRegisterPrototype(reader.ReadLine().AsSpan(), inputFile, format, __columns,
                    __buffer, lineCounter, __namespaceMap, out var registerPrototype))
                {
                    prototypes.Add(registerPrototype);
                }
                else
                {
                    EmitWarning(FormattableString.Invariant($"{GT._("Failed to import line")} '{lineCounter}'"),
                        device);
                }

                lineCounter++;
            }

            return true;
        }

        /// <summary>
        /// Expects seven cells in order: address, transform, function, variable, type, retain,
        /// note. Only a short row or a bad address rejects the line; bad transform, function or
        /// variable text only adds warnings with defaults.
        /// </summary>
        private static bool TryImportRegisterPrototype(ReadOnlySpan<char> line, FileInfo inputFile, FormatInfo format,
            List<string> columns, StringBuilder buffer,
            int lineIndex, Dictionary<IIdentifier, LibraryElement> namespaceMap,
            out RegisterItemPrototype prototype)
        {
            // 1-based line index
            prototype = new()
            {
                Line = lineIndex
            };

            ReadColumns(line, format, columns, buffer);

            // Fewer than seven cells rejects the line. Cells beyond the seventh are ignored.
            if (columns.Count <= 6)
            {
                return false;
            }

            ushort address;
            // The address must parse as a ushort: 40001 is accepted, while -1, 70000 or an empty
            // cell reject the line.
            if (!ushort.TryParse(columns[0], out var register))
            {
                return false;
            }

            address = register;
            prototype.Address = address;

            // Unknown transform text falls back to Identity and records a warning citing the file
            // path and line.
            if (!s_ReverseSimpleTransformMappings.TryGetValue(columns[1], out var simpleTransform))
            {
                // default value in this case is to be application specific
                // at the moment the default value is simple identity
                prototype.SimpleTransform = ModbusDataPointSimpleTransform.Identity;
                string message =
                    CreateInvalidValueWarning(columns[1], inputFile, lineIndex,
                        ModbusDataPointParameters.SimpleTransformProperty);
                prototype.Warnings.Add(message);
            }
            else
            {
                prototype.SimpleTransform = simpleTransform;
            }

            if (!s_ReverseVariableTypeMappings.TryGetValue(columns[2], out var variableType))
            {
                // Unknown function text on a register line defaults to HoldingRegister, with a
                // warning.
                prototype.Function = ModbusVariableType.HoldingRegister;
                string message =
                    CreateInvalidValueWarning(columns[2], inputFile, lineIndex,
                        ModbusDataPointParameters.ModbusFunctionProperty);
                prototype.Warnings.Add(message);
            }
            else
            {
                prototype.Function = variableType;
            }

            // map variable type
            if (!TryParseVariableReference(columns[3], columns[4], buffer, namespaceMap,
                out var variablePrototype))
            {
                string message =
                    CreateInvalidValueWarning(columns[3], inputFile, lineIndex,
                        ModbusDataPointParameters.MappedVariableProperty);
                prototype.Warnings.Add(message);
            }
            else
            {
                prototype.MappedVariable = variablePrototype;
            }

            // bool.TryParse accepts true or false in any case, with surrounding whitespace. Any
            // other text, such as 1 or yes, gives false.
            prototype.MappedVariable.Retain = bool.TryParse(columns[5], out bool retain) && retain;

            // An empty note cell leaves the prototype's note unset, so an updated datapoint's note
            // is then overwritten with that unset value.
            if (!String.IsNullOrEmpty(columns[6]))
            {
                prototype.Note = columns[6];
            }

            return true;
        }

        /// <summary>
        ///     Determines the appropriate file format as based on comparison the format specified in the file header line
        ///     with the set of known format specifications.
        /// </summary>
        /// <remarks>
        ///     The file format also determines the list of property mappings to be used when processing the imported file.
        /// </remarks>
        /// <param name="line">
        ///     The header line obtained from the imported file.
        /// </param>
        /// <param name="info">
        ///     Format info for the recognized format.
        /// </param>
        private static bool TryDetermineRegisterFileFormat(string line, out FormatInfo info)
        {
            // The order here is the required column order of a register header. It must match the
            // cell indices read in TryImportRegisterPrototype.
            string[] __columns =
            {
                ModbusDataPointParameters.RegisterProperty.Name,
                ModbusDataPointParameters.SimpleTransformProperty.Name,
                ModbusDataPointParameters.ModbusFunctionProperty.Name,
                ModbusDataPointParameters.MappedVariableProperty.Name,
                s_TypeColumnKey!,
                s_RetainColumnKey!,
                ItemProperties.NoteProperty.Name
            };

            return IsHeaderMatch(line, __columns, s_ReverseHeaders, out info);
        }

        /// <summary>
        /// Mirror of TryProcessRegistersFile with the checks swapped: the coil layout is tried
        /// first, and a register header gets the specific wrong-target error.
        /// </summary>
        private static bool TryProcessCoilsFile(StreamReader reader, FileInfo fileInfo, Item device,
            List<IModbusItemPrototype> prototypes)
        {
            string? __header = reader.ReadLine()?.TrimEnd('\r', '\n');

            if (__header == null)
            {
                EmitError(device, GT._("Unable to process file header"));
                return false;
            }

            // determine appropriate format
            if (TryDetermineCoilFileFormat(__header, out var format))
            {
                return TryImportCoils(reader, fileInfo, format, device, prototypes);
            }

            if (TryDetermineRegisterFileFormat(__header, out _))
            {
                EmitError(device, GT._("Imported file is intended for importing registers"));
                return false;
            }

            EmitError(device, GT._("Wrong file format"));
            return false;
        }

        private static bool TryImportCoils(StreamReader reader, FileInfo inputFile, FormatInfo format, Item device,
            List<IModbusItemPrototype> prototypes)
        {
            int lineCounter = 2;

            var __namespaceMap = CreateNamespaceMap();
            var __columns = new List<string>();
            var __buffer = new StringBuilder();

            while (!reader.EndOfStream)
            {
                if (TryImportCoilPrototype(reader.ReadLine().AsSpan(), inputFile, format, __columns,
                    __buffer, lineCounter, __namespaceMap, out var coilPrototype))
                {
                    prototypes.Add(coilPrototype);
                }
                else
                {
                    EmitWarning(FormattableString.Invariant($"{GT._("Failed to import line")} '{lineCounter}'"),
                        device);
                }

                lineCounter++;
            }

            return true;
        }

        /// <summary>
        /// Expects six cells in order: address, function, variable, type, retain, note. Coil rows
        /// have no transform cell, so every later index is one lower than in the register row.
        /// </summary>
        private static bool TryImportCoilPrototype(ReadOnlySpan<char> line, FileInfo inputFile, FormatInfo format,
            List<string> columns, StringBuilder buffer,
            int lineIndex, Dictionary<IIdentifier, LibraryElement> namespaceMap,
            out CoilItemPrototype prototype)
        {
            // 1-based line index
            prototype = new()
            {
                Line = lineIndex
            };

            ReadColumns(line, format, columns, buffer);

            // Fewer than six cells rejects the line, and extra cells are ignored.
            if (columns.Count <= 5)
            {
                return false;
            }

            ushort address;
            if (!ushort.TryParse(columns[0], out ushort register))
            {
                return false;
            }

            address = register;
            prototype.Address = address;

            if (!s_ReverseVariableTypeMappings.TryGetValue(columns[1], out var variableType))
            {
                // Unknown function text on a coil line defaults to Coil, with a warning.
                prototype.Function = ModbusVariableType.Coil;
                string message =
                    CreateInvalidValueWarning(columns[1], inputFile, lineIndex,
                        ModbusDataPointParameters.ModbusFunctionProperty);
                prototype.Warnings.Add(message);
            }
            else
            {
                prototype.Function = variableType;
            }

            // map variable type
            if (!TryParseVariableReference(columns[2], columns[3], buffer, namespaceMap,
                out var variablePrototype))
            {
                string message =
                    CreateInvalidValueWarning(columns[2], inputFile, lineIndex,
                        ModbusDataPointParameters.MappedVariableProperty);
                prototype.Warnings.Add(message);
            }
            else
            {
                prototype.MappedVariable = variablePrototype;
            }

            prototype.MappedVariable.Retain = bool.TryParse(columns[4], out bool retain) && retain;

            if (!String.IsNullOrEmpty(columns[5]))
            {
                prototype.Note = columns[5];
            }

            return true;
        }

        /// <summary>
        /// An empty name means no mapping and yields a prototype with a null reference. Otherwise
        /// the raw text and type are kept even when resolution fails, and the shown code returns
        /// true on both paths.
        /// </summary>
        private static bool TryParseVariableReference(string fullName, string type, StringBuilder buffer,
            Dictionary<IIdentifier, LibraryElement> namespaceMap, out VariablePrototype mappedVariable)
        {
            mappedVariable = new();

            if (String.IsNullOrEmpty(fullName))
            {
                // interpreted as no mapped variable, which is OK!
                return true;
            }

            mappedVariable.TypeString = type;
            mappedVariable.RawInput = fullName;

            // Only the resolved model is used here. The parsed identifier output is discarded.
            if (TryResolveVariableModel(fullName, namespaceMap, buffer, out var _, out var model))
            {
                mappedVariable.Reference = model.GetRef();
            }

            return true;
        }

        /// <summary>
        /// Resolves a textual path to a variable or a field of one, trying stages in order: whole
        /// name, namespace-walk prefix, first identifier, then first three compounds. On every
        /// false return, model is null.
        /// </summary>
        internal static bool TryResolveVariableModel(string fullName, Dictionary<IIdentifier, LibraryElement> namespaceMap,
            StringBuilder buffer, out IIdentifier fullPathIdentifier, out VariableModel? model)
        {
            model = null;
            if (!IdentifierHelpers.TryParse(fullName, out fullPathIdentifier))
            {
                return false;
            }

            // The first stage tries the whole identifier directly as a variable name with no
            // owning item.
            model = VariableManager.Current.Get((ItemReference)null, fullPathIdentifier);
            
            if (model != null)
            {
                return true;
            }

            // The later stages need a compound of at least two parts whose first is an identifier
            // and whose second is an operator.
            if (fullPathIdentifier is not ICompoundIdentifier {Compounds.Length: > 1} compoundIdentifier 
                || compoundIdentifier.Compounds[0] is not IIdentifier 
                || compoundIdentifier.Compounds[1] is not ICompoundOperator)
            {
                return false;
            }

            LibraryElement? element = null;
            int componentEndIndex = 0;
            // The walk extends the prefix while it names a known namespace or program. Example:
            // for A.B.c with A in the map and A.B not, the loop stops with A.B as the variable
            // name and .c as the remaining path.
            ICompoundIdentifier? namespacePrefix = ((IIdentifier) compoundIdentifier.Compounds[componentEndIndex]).AsCompound();
            while (true)
            {
                if (!namespaceMap.TryGetValue(namespacePrefix, out var resolvedElement))
                {
                    break;
                }

                element = resolvedElement;

                // check if there is potential sequence, otherwise fallback to the identifier
                if (compoundIdentifier.Compounds.Length > componentEndIndex + 3 
                    && compoundIdentifier.Compounds[componentEndIndex + 1] is PointCompoundOperator
                    && compoundIdentifier.Compounds[componentEndIndex + 2] is IIdentifier)
                {
                    componentEndIndex += 3;
                    // Created as 332's twin creates it (no case flag; Create has none)
                    namespacePrefix = CasePreservingCompoundIdentifier.Create(
                        compoundIdentifier.Compounds.Take(componentEndIndex));
                    continue;
                }

                // When the longest possible prefix is itself a namespace, no variable part
                // remains, so the prefix is cleared and this stage is skipped.
                namespacePrefix = null;
                break;
            }

            // Runs only when at least one namespace matched and the walk stopped on a prefix that
            // is not a namespace.
            if (namespacePrefix != null && element != null)
            {
                // retrieve the variable based on the last recognized namespace
                model = VariableManager.Current.Get((ItemReference)null, namespacePrefix);
                if (model != null)
                {
                    // at this moment have MappedVariable identifier with subfield - try to resolve the field
                    // The rest's tokens as 332's twin reads them (a partial path; its Original render, the value)
                    IdentifierHelpers.Tokenizer tokenizer = default;
                    // The compounds after the prefix are rendered as value text and tokenized.
                    // SearchForField then walks those fields starting from the variable model.
                    tokenizer.Reset(IdentifierHelpers.Peek(compoundIdentifier.Compounds.AsSpan(componentEndIndex), IdentifierRenderType.Value, false), true);

                    // try to resolve the subfield
                    model = VariableManager.Current.SearchForField(ref tokenizer, model);
                    if (model != null)
                    {
                        // everything OK
                        return true;
                    }
                }
            }

            // try to use identifier as pure identifier (mapped variable)
            // fallback to the first component of the compound
            model = VariableManager.Current.Get((ItemReference)null, (IIdentifier) compoundIdentifier.Compounds[0]);
            if (model != null)
            {
                IdentifierHelpers.Tokenizer tokenizer = default;
                tokenizer.Reset(IdentifierHelpers.Peek(compoundIdentifier.Compounds.AsSpan(1), IdentifierRenderType.Value, false), true);
                model = VariableManager.Current.SearchForField(ref tokenizer, model);
                if (model != null)
                {
                    // everything OK
                    return true;
                }
            }

            // hack MappedVariable name in case that the first component is a namespace
            // use the compounded namespace as the MappedVariable and keep the rest of 
            // the identifier as is!
            // check if there is sufficient length and the form is ns.ns.ns OR ns.ns.fld..fld
            if (compoundIdentifier.Compounds.Length >= 3
                && compoundIdentifier.Compounds[1] is PointCompoundOperator
                && compoundIdentifier.Compounds[2] is IIdentifier)
            {
                CasePreservingCompoundIdentifier fullNamespaceSequence = CasePreservingCompoundIdentifier.Create(
                    compoundIdentifier.Compounds.Take(3));

                // perform resolution again but for updated MappedVariable name
                model = VariableManager.Current.Get((ItemReference)null, fullNamespaceSequence);
                if (model != null)
                {
                    // OK -> same as above
                    // The rest's tokens as 332's twin reads them (a partial path; its Original render, the value)
                    IdentifierHelpers.Tokenizer tokenizer = default;
                    tokenizer.Reset(IdentifierHelpers.Peek(compoundIdentifier.Compounds.AsSpan(3), IdentifierRenderType.Value, false), true);

                    // try to resolve the subfield
                    model = VariableManager.Current.SearchForField(ref tokenizer, model);
                    if (model != null)
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Splits one line on the format separator with double-quote quoting. Example:
        /// 1;"a;b";"x""y" gives the cells 1, a;b and x"y. A quote inside an unquoted cell is
        /// dropped.
        /// </summary>
        private static void ReadColumns(ReadOnlySpan<char> line, FormatInfo format, List<string> columns,
            StringBuilder buffer)
        {
            columns.Clear();
            buffer.Clear();

            // An empty line produces zero cells, which both line parsers reject by their count
            // check.
            if (line.IsEmpty)
            {
                return;
            }

            int lineIndex = 0;

            while (lineIndex < line.Length)
            {
                bool isValueString = false;

                // A leading quote makes the separator literal until a single closing quote
                // appears.
                if (line[lineIndex] == '"')
                {
                    isValueString = true;
                    lineIndex++;
                }

                while (lineIndex < line.Length)
                {
                    if (line[lineIndex] == '"')
                    {
                        lineIndex++;
                        if (isValueString)
                        {
                            // a doubled quote stays in the value, a single one closes the string
                            isValueString = lineIndex < line.Length && line[lineIndex] == '"';
                        }

                        if (!isValueString)
                        {
                            continue;
                        }
                    }
                    else if (line[lineIndex] == format.Separator && !isValueString)
                    {
                        lineIndex++;
                        break;
                    }

                    // Appends the current character, which is either ordinary text or the second
                    // quote of a doubled pair.
                    buffer.Append(line[lineIndex++]);
                }

                // Complete value consumption and start from the begining if another one is present
                var value = buffer.ToString();
                columns.Add(value);
                buffer.Clear();
            }

            // last character is a separator, add defaults
            if (line[line.Length - 1] == format.Separator)
            {
                columns.Add(String.Empty);
            }
        }

        private static bool TryDetermineCoilFileFormat(string header, out FormatInfo info)
        {
            // Required column order of a coil header: the register header without the transform
            // column.
            string[] __columns =
            {
                ModbusDataPointParameters.RegisterProperty.Name,
                ModbusDataPointParameters.ModbusFunctionProperty.Name,
                ModbusDataPointParameters.MappedVariableProperty.Name,
                s_TypeColumnKey!,
                s_RetainColumnKey!,
                ItemProperties.NoteProperty.Name
            };

            return IsHeaderMatch(header, __columns, s_ReverseHeaders, out info);
        }

        /// <summary>
        /// Builds a lookup from full name to every namespace and program in all modules currently
        /// known to TypeManager, used by TryResolveVariableModel.
        /// </summary>
        public static Dictionary<IIdentifier, LibraryElement> CreateNamespaceMap()
        {
            var namespaces = new Dictionary<IIdentifier, LibraryElement>();

            foreach (Library module in TypeManager.Current.Modules)
            {
                RegisterNamespaces(namespaces, module.DefaultNamespace);
            }

            return namespaces;
        }

        /// <summary>
        /// Breadth-first walk from a module's default namespace. The default namespace itself is
        /// not registered, and only Namespace and Program children are descended into. When two
        /// modules share a full name, the first registration wins.
        /// </summary>
        private static void RegisterNamespaces(Dictionary<IIdentifier, LibraryElement> namespaces, Namespace root)
        {
            var queue = new Queue<LibraryElement>();
            queue.Enqueue(root);

            while (queue.Count > 0)
            {
                var element = queue.Dequeue();
                if (element is not Namespace {IsDefault: true})
                {
                    if (!namespaces.ContainsKey(element.FullNameIdentifier))
                    {
                        namespaces.Add(element.FullNameIdentifier, element);
                    }
                }

                for (int i = 0; i < element.Children.Count; i++)
                {
                    if (element.Children[i] is Namespace or Program)
                    {
                        queue.Enqueue(element.Children[i]);    
                    }
                }
            }
        }

        /// <summary>
        /// Detects language and separator from the first column key, then requires the split header
        /// to equal the expected localized texts exactly and in order. Example: Starting
        /// Element;Function;Mapped Variable;Type;Retain;Note matches the coil layout as English
        /// with separator ';'.
        /// </summary>
        private static bool IsHeaderMatch(string header, string[] columnKeys,
            Dictionary<string, string[]> localization, out FormatInfo formatInfo)
        {
            formatInfo = default;

            if (String.IsNullOrEmpty(header))
            {
                return false;
            }

            if (columnKeys == null || columnKeys.Length == 0)
            {
                return false;
            }

            // recognize first key -- see the implementation of the aggregate task
            if (localization == null || !localization.TryGetValue(columnKeys[0], out var combinations))
            {
                return false;
            }

            int combinationIndex = -1;
            char separator = '\0';
            foreach (var combination in combinations)
            {
                // The first localized text the header starts with fixes the language index, and
                // the character right after it is taken as the separator.
                if (header.StartsWith(combination) && header.Length >= combination.Length)
                {
                    combinationIndex = Array.IndexOf(combinations, combination);
                    separator = header[combination.Length];
                    break;
                }
            }

            if (combinationIndex == -1)
            {
                return false;
            }

            // prepare the header based on the found combination
            var columns = columnKeys.Select(key =>
                localization.TryGetValue(key, out var translations) ? translations[combinationIndex] : null)
                .Where(s => s != null).ToArray();

            // seek header matching the selected combination
            var parts = header.Split(separator).AsSpan();
            // The comparison is ordinal and case-sensitive, so an extra, missing or reordered
            // column makes the header unrecognized.
            if (parts.SequenceEqual(columns))
            {
                formatInfo.Separator = separator;
                // Index 0 in each localization array is the English text, and any other index is
                // treated as Czech.
                formatInfo.Locale = combinationIndex == 0 ? Locale.English : Locale.Czech; // CzechRepublic, the enum's Czech
                return true;
            }

            return false;
        }

        #endregion File processing

        #region Reporting

        /// <summary>
        /// Looks up the module named in the arguments among TypeManager's module origins. It fails
        /// both when the name is absent and when the stored reference is null.
        /// </summary>
        private static bool TryRetrieveDefaultModule(ImportModbusTableArgs args,
            out ItemReference moduleReference)
        {
            moduleReference = null;

            if (!TypeManager.Current.ModuleItemOriginsDictionary.TryGetValue(args.DefaultModule,
                out var reference))
            {
                return false;
            }

            moduleReference = reference;
            return moduleReference != null;
        }

        private static void EmitError(Item device, string message)
        {
            // Errors use -1 for line and column because they concern the whole device and not a
            // file position.
            CommonTaskHelpers.EmitError(new()
            {
                Category = TraceCategory,
                Item = device,
                SubItems = new[] {device},
                Message = message,
                Line = -1,
                Column = -1
            });
        }

        /// <summary>
        /// Reports a warning under the validation tag, listing the datapoint alongside the device
        /// when one is given. It also marks that datapoint with HasWarning.
        /// </summary>
        private static void EmitWarning(string text, Item? device, Item? datapoint = null)
        {
            CommonTaskHelpers.EmitWarning(new CommonTraceEntryContent()
            {
                Category = TraceCategory,
                Item = device,
                SubItems = datapoint != null ? new[] {device, datapoint} : new[] {device},
                Message = text,
                Line = 0,
                Column = 0
            }, SharkIdeInfTraceTags.ValidationEngine);

            if (datapoint != null)
            {
                DataPointProperties.HasWarningProperty.Set(datapoint, true);
            }
        }

        /// <summary>
        /// Builds a localized unsupported-value message that quotes the offending cell text, then
        /// adds the location through FormatMessage.
        /// </summary>
        private static string CreateInvalidValueWarning(string value, FileInfo file, int lineCounter,
            PropertyDefinitionBase property)
        {
            var message = SH.Format(GT._("unsupported value '{0}'"), value);
            return FormatMessage(message, file, lineCounter, property);
        }

        private static string FormatMessage(string message, FileInfo file, int lineCounter,
            PropertyDefinitionBase property)
        {
            return
                $"{property.GetMetadataDisplayName()}: {message} {file.GetUserFriendlyPath()}@{lineCounter}";
        }

        #endregion Reporting
    }
}
